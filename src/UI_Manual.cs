/*
 * Builds a clickable list of manual entries from a CSV asset and shows the chosen entry's title
 * and text. OpenMenu has to run before ReadEntry, because it fills entries and the id-to-button
 * map that ReadEntry searches and updates. Read ids sit in the data library's shared Manual_Read
 * list, so a mark made here is what later openings see. Open_Anim fades and scales the panel in,
 * and Close_Menu fades it out and then destroys this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// The game manual: lists the entries of Resources/Manual_Text (id, title, text; row 0 is the header),
// each new or read as the Manual_Read list has it, and shows one. Reading an entry marks it read
// here and on the server (AddManualFlag).
public class UI_Manual : MonoBehaviour
{
    [SerializeField] private GameObject animationParent;
    [SerializeField] private Button closeButton;
    [SerializeField] private Transform entryList;
    [SerializeField] private UI_Manual_Entry_Button entryPrefab;
    [SerializeField] private TextMeshProUGUI entryTitle;
    [SerializeField] private TextMeshProUGUI entryText;

    private Csv entries;
    private readonly Dictionary<string, UI_Manual_Entry_Button> buttons = new Dictionary<string, UI_Manual_Entry_Button>();

    // Lists the entries; with showEntry, the entry of that id is opened at once.
    public void OpenMenu(bool showEntry, string entry)
    {
        Csv.TryReadFromFile(Resources.Load<TextAsset>("Manual_Text"), 3, out entries);
        List<string> read = System_Scriptable_Data_Library.instance.Get_String_List("Manual_Read").value;
        for (int i = 1; i < entries.NRow; i++)
        {
            string id = entries[i, 0];
            UI_Manual_Entry_Button button = Instantiate(entryPrefab, entryList);
            button.Init(entries[i, 1], read.Contains(id), id);
            // id is declared inside the loop, so each listener captures its own row's id rather
            // than the last one.
            button.GetComponent<Button>().onClick.AddListener(() => ReadEntry(id));
            // A duplicate id overwrites the earlier button here, so ReadEntry later relabels only
            // the last one.
            buttons[id] = button;
        }
        closeButton.onClick.AddListener(Close_Menu);
        if (showEntry)
            ReadEntry(entry);
    }

    public void ReadEntry(string id)
    {
        // This is a linear search from row 1. An id missing from the file leaves row equal to NRow
        // and the panel unchanged.
        int row = 1;
        while (row < entries.NRow && entries[row, 0] != id)
            row++;
        if (row == entries.NRow)
            return;
        entryTitle.text = entries[row, 1];
        entryText.text = entries[row, 2];

        List<string> read = System_Scriptable_Data_Library.instance.Get_String_List("Manual_Read").value;
        // For an entry already read, the text is shown but no packet is sent again.
        if (read.Contains(id))
            return;
        read.Add(id);
        buttons[id].Init(entries[row, 1], true, id);
        // The body is the account id and entry id joined by '|', so account 42 reading entry intro
        // sends "42|intro".
        PacketMaker.me.makePacket(PacketType.AddManualFlag, System_Scriptable_Data_Library.instance.Get_Int("DataBaseId").value + "|" + id);
    }

    public void Open_Anim()
    {
        animationParent.GetComponent<CanvasGroup>().alpha = 0.0f;
        // Stops any running tween, including a pending close, before fading in.
        LeanTween.cancel(animationParent);
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setEaseOutExpo();
        // Starts at 110% and eases to full size over 0.4 s.
        animationParent.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector2.one, 0.4f).setEaseOutExpo();
    }

    public void Close_Menu()
    {
        LeanTween.cancel(animationParent);
        animationParent.GetComponent<CanvasGroup>().interactable = false;
        // Input stops at once, and the object is destroyed only when the 0.3 s fade finishes.
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setEaseOutExpo().setOnComplete(() => Destroy(gameObject));
    }
}
