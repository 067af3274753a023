/*
 * Shows a summary button for one section of the title menu. Init_Button counts the section's
 * unlocked titles to get a completion fraction and writes it as "unlocked/total". It also finds
 * whether the player's current title belongs to the section and, if so, shows that title's name.
 * Highlighting grows the title group and fills a bar to match the fraction; un-highlighting
 * reverses this. A click stores this button's ID on the parent menu and opens its list view, and
 * UpdateValues refreshes only the equipped-title display after a change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UI_Profile_Title_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    //Variables
    public PlayerSaveObj playerSave;

    private UI_Profile_Title_Menu parent;
    /// <summary>
    /// Kept so that UpdateValues can re-scan the same titles later.
    /// </summary>
    private UI_Profile_Title_Menu.Sections sectionData;
    private int ID;

    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI subtitle;

    private const int barWidth = 405;
    /// <summary>
    /// The fraction of titles in the section that are unlocked. Highlight uses it to size the bar.
    /// </summary>
    private float percentage;

    [SerializeField] private TextMeshProUGUI equip_text;
    [SerializeField] private TextMeshProUGUI current_title;
    private bool isEquipped;

    [SerializeField] private Image icon;

    [SerializeField] private CanvasGroup topBar;
    [SerializeField] private CanvasGroup gradient;
    [SerializeField] private CanvasGroup barParent;
    [SerializeField] private RectTransform titleGroup;
    [SerializeField] private CanvasGroup equipParent;

    public void Init_Button(PlayerSaveObj playerSave, UI_Profile_Title_Menu parent, UI_Profile_Title_Menu.Sections data, int id)
    {
        this.playerSave = playerSave;
        this.parent = parent;

        // Shown by default, then hidden at the end of the loop if no title in this section is
        // equipped.
        equipParent.alpha = 1;

        ID = id;
        sectionData = data;

        if (playerSave.lightSkin) { ColorUtility.TryParseHtmlString("#330000", out Color light); GetComponent<Image>().color = light; }
        else { ColorUtility.TryParseHtmlString("#301D36", out Color dark); GetComponent<Image>().color = dark; }

        GetComponent<Button>().onClick.AddListener(this.OnClick);

        // Add data to objects
        Text_Resrouces text = GetComponent<Text_Resrouces>();

        text.Get_String("TitleText", data.title, this.title);
        text.Get_String("TitleText", data.subtitle, this.subtitle);

        isEquipped = false;

        int unlocked = 0;

        // One pass both finds the equipped title and counts unlocked ones. A title counts as
        // unlocked when its progress is at least its total.
        for (int i = 0; i < data.titles.Count; i++)
        {
            if (data.titles[i].titleID == playerSave.playerTitle.value)
            {
                isEquipped = true;
                text.Get_String("TitleText", "EQUIP_TITLE", this.equip_text);
                text.Get_String("TitleText", data.titles[i].titleID.ToString(), this.current_title);
                equipParent.alpha = 1;
            }

            if (data.titles[i].totalToUnlock <= data.titles[i].currentProgress) { unlocked++; }
        }

        if (!isEquipped) { equipParent.alpha = 0; }


        // An empty section gives 0 rather than dividing by zero. For example, 3 of 8 unlocked
        // gives 0.375.
        if (data.titles.Count > 0)
        {
            this.percentage = (float)unlocked / data.titles.Count;
        }
        else {
            this.percentage = 0;
        }

        Mathf.Clamp(this.percentage, 0, 1);

        // Localization
        text.Get_String("TitleText", "PROGRESS_TEXT", barParent.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>());
        // Depends on the bar's hierarchy: under child 1, child 0 is the count text and child 1 is
        // the localized label.
        barParent.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = unlocked + "/" + data.titles.Count;

        // Past half completion, the label's pivot moves to its right edge, it sits 15 units in,
        // and both texts turn black.
        if (this.percentage > 0.5f)
        {
            barParent.transform.GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
            barParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector2(-15, 0);

            barParent.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            barParent.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
        }

        // The icon loads only when the section has a non-empty graphic key.
        if (data.graphicKey != "")
        {
            UpdateImageAsync(Resource_Master.Get_Graphic(data.graphicKey), icon);
        }
    }

    /// <summary>
    /// Re-checks only which title is equipped. The progress count and bar keep the values set at
    /// init.
    /// </summary>
    public void UpdateValues()
    {
        Text_Resrouces text = GetComponent<Text_Resrouces>();

        isEquipped = false;

        for (int i = 0; i < sectionData.titles.Count; i++)
        {
            if (sectionData.titles[i].titleID == playerSave.playerTitle.value)
            {
                isEquipped = true;
                text.Get_String("TitleText", "EQUIP_TITLE", this.equip_text);
                text.Get_String("TitleText", sectionData.titles[i].titleID.ToString(), this.current_title);
                equipParent.alpha = 1;
            }

        }

        if (!isEquipped) { equipParent.alpha = 0; }

    }
    public void Highlight()
    {
        // Cancels the earlier tweens on all three targets before starting new ones, so a quick
        // hover in and out does not stack animations.
        LeanTween.cancel(this.titleGroup);
        LeanTween.cancel(gradient.gameObject);
        LeanTween.cancel(barParent.gameObject);

        LeanTween.alphaCanvas(this.gradient, 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(this.titleGroup, new Vector3(1.05f, 1.05f, 1f), 2f).setEaseOutExpo();
        LeanTween.alphaCanvas(this.barParent, 1, 0.5f).setEaseOutExpo();
        // Fills the bar to 405 minus percentage times 405. With 0.375 this is 253.125, and a full
        // section reaches 0.
        LeanTween.value(barParent.gameObject, this.SetBarPos, barParent.GetComponent<RectTransform>().GetRight(), 405 - (percentage * 405), 1f).setEaseOutExpo();
        this.topBar.alpha = 1;

        this.equip_text.color = Color.black;
    }

    public void UnHighlight()
    {
        LeanTween.cancel(this.titleGroup);
        LeanTween.cancel(gradient.gameObject);
        LeanTween.cancel(barParent.gameObject);

        LeanTween.alphaCanvas(this.gradient, 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(this.titleGroup, new Vector3(1f, 1f, 1f), 2f).setEaseOutExpo();
        LeanTween.alphaCanvas(this.barParent, 0, 0.5f).setEaseOutExpo();
        // Empties the bar back to 405 while fading it out.
        LeanTween.value(barParent.gameObject, this.SetBarPos, barParent.GetComponent<RectTransform>().GetRight(), 405, 1f).setEaseOutExpo();
        this.topBar.alpha = 0;

        ColorUtility.TryParseHtmlString("#E9C668", out Color mainColor);
        // Gold text for the resting state, in contrast to black while highlighted.
        this.equip_text.color = mainColor;
    }

    public void OnSelect(BaseEventData eventData) { Highlight(); }
    public void OnDeselect(BaseEventData eventData) { UnHighlight(); }

    public void OnPointerEnter(PointerEventData eventData) { Highlight(); }
    public void OnPointerExit(PointerEventData eventData) { UnHighlight(); }

    private void SetBarPos(float value) { barParent.GetComponent<RectTransform>().SetRight(value); }

    public void OnClick()
    {
        // The parent reads openId to know which section's list to show, so it must be set before
        // Open_Menu.
        this.parent.openId = ID;
        this.parent.Open_Menu(UI_Profile_Title_Menu.OpenType.list);
    }

    /// <summary>
    /// Hides the icon's parent group, awaits the sprite, assigns it and fades the group in;
    /// Init_Button does not wait for it.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        img.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        Sprite asset = await task;
        img.sprite = asset;
        LeanTween.alphaCanvas(img.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }
}
