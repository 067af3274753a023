/*
 * Tab button for one of the deck slots. On Start it labels itself A, B or C, listens for tab and
 * equip events, and shows an equipped marker when the stored current slot matches. Select loads
 * the slot into the parent list and broadcasts TabHit, so the other tabs drop their selection, and
 * then marks itself selected. Hover and select events highlight it, but the selected tab stays lit
 * until another tab takes over.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_Deck_Custom_Slot_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Re-fetched from the data library on each equip check, so it always reads the stored current
    /// slot.
    /// </summary>
    public Int_Reference currentDeckSlot;
    public UI_Deck_Custom parent;
    public int slot;

    /// <summary>
    /// While true, UnHighlight does nothing, so the open tab keeps its highlight when the pointer
    /// leaves.
    /// </summary>
    public bool selected;

    private void Start()
    {
        currentDeckSlot = System_Scriptable_Data_Library.instance.Get_Int("CurrentDeckSlot");

        EventManager.StartListening("TabHit", OtherHit);
        EventManager.StartListening("DeckEquipped", EquipCheck);
      
        // Slots 0, 1 and 2 get the letters A, B and C; any other value keeps the label set in the
        // scene.
        switch (slot)
        {
            case 0:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "A";
                break;
            case 1:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "B";
                break;
            case 2:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "C";
                break;
            default:
                break;
        }

        //Try Equip Check
        EquipCheck();
    }

    #region Mouse Events
    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        UnHighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UnHighlight();
    }
    #endregion

    public void Highlight()
    {
        //Slots
        Color textYellow; ColorUtility.TryParseHtmlString("#E9C668", out textYellow);

        GetComponent<Image>().color = textYellow;
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
        transform.GetChild(1).GetComponent<Image>().color = Color.black;
    }

    private void UnHighlight()
    {
        if (selected) { return; }

        GetComponent<Image>().color = Color.black;
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        transform.GetChild(1).GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// The selected check comes before the broadcast, so clicking the tab that is already open
    /// skips reloading parent.Init.
    /// </summary>
    public void Select()
    {
        if (!selected)
        {
            parent.Init(slot);
        }

        // Tells every listening tab to clear its selection through OtherHit before this one marks
        // itself.
        EventManager.TriggerEvent("TabHit");

        // Flag and highlight are set after the broadcast, so this tab ends up the only one marked
        // selected.
        if (selected) { return; }

        selected = true;
        Highlight();
    }

    private void OtherHit()
    {
        if (selected)
        {
            selected = false;
            UnHighlight();
        }
    }

    /// <summary>
    /// Child 1 is the equipped marker, shown only on the tab whose slot equals the stored current
    /// slot, e.g. slot 1 when CurrentDeckSlot is 1.
    /// </summary>
    private void EquipCheck()
    {
        currentDeckSlot = System_Scriptable_Data_Library.instance.Get_Int("CurrentDeckSlot");

        if(currentDeckSlot.value == slot)
        {
            transform.GetChild(1).gameObject.SetActive(true);
        }
        else
        {
            transform.GetChild(1).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Removes both listeners, so the event manager stops calling this button after it is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.StopListening("TabHit", OtherHit);
        EventManager.StopListening("DeckEquipped", EquipCheck);
    }
}
