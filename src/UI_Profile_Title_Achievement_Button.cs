/*
 * Shows one title as an entry in a list. Init works out whether the title is locked, unlocked or
 * equipped, fills in its localized texts, animates a progress bar and loads an optional image.
 * Selecting the entry or hovering over it highlights it. Clicking an unlocked entry equips the
 * title: it writes the title to the shared save, sends a profile packet and raises "updateTitle".
 * Every listening entry that is not highlighted and was equipped then falls back to unlocked. Init
 * must run before any interaction, and OnDestroy removes the listener.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using TMPro;

public class UI_Profile_Title_Achievement_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    // References
    [SerializeField] private GameObject barParent;
    [SerializeField] private Image image;
    [SerializeField] private CanvasGroup gradient;
    [SerializeField] private TextMeshProUGUI title_text;
    [SerializeField] private TextMeshProUGUI unlock_description;
    [SerializeField] private CanvasGroup buttonGraphic;
    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private GameObject arrow;
    [SerializeField] private GameObject endDivider;

    // Variables
    private PlayerSaveObj playerSave;
    /// <summary>
    /// Each state decides which label the button shows and how Highlight and UnHighlight restyle
    /// it.
    /// </summary>
    public enum state { locked, unlocked, equipped }
    private state currentState;
    /// <summary>
    /// Set by Highlight and cleared by UnHighlight. ChangeState uses it to skip a highlighted
    /// entry, such as the one just clicked.
    /// </summary>
    private bool isSelected;
    /// <summary>
    /// Holds the title ID kept by Init, which OnClick writes to the save and sends in the packet.
    /// </summary>
    private int title;
    private Title_Data data;

    // Functions
    public void Init(PlayerSaveObj playerSave, Title_Data data, string imgKey)
    {
        this.playerSave = playerSave;
        this.data = data;

        title = data.titleID;

        // Subscribes so that equipping a different title can reset this entry; OnDestroy must stop
        // this listener.
        EventManager.StartListening("updateTitle", ChangeState);

        GetComponent<Button>().onClick.AddListener(this.OnClick);

        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1, 0.5f);
        // The background colour depends on the player's skin setting.
        if (playerSave.lightSkin) { ColorUtility.TryParseHtmlString("#330000", out Color light); GetComponent<Image>().color = light; }
        else { ColorUtility.TryParseHtmlString("#301D36", out Color dark); GetComponent<Image>().color = dark; }

        Text_Resrouces text = GetComponent<Text_Resrouces>();

        text.Get_String("TitleText", data.titleID.ToString(), this.title_text);
        text.Get_String("TitleText", data.DescriptionKey, unlock_description);

        // Update States
        if (data.titleID == playerSave.playerTitle.value) 
        { currentState = state.equipped; } 
        else if (data.currentProgress >= data.totalToUnlock) 
        { currentState = state.unlocked; } 
        else if (data.currentProgress != data.totalToUnlock) 
        { currentState = state.locked; }
        
        // The image is shown only for titles the player has earned, and it loads only when a
        // non-empty key is given.
        if (currentState == state.unlocked || currentState == state.equipped)
        {
            image.gameObject.SetActive(true);

            if (imgKey != "")
            {
                UpdateImageAsync(Resource_Master.Get_Graphic(imgKey), image);
            }
        }
        else { image.gameObject.SetActive(false); }

        // Starts the button graphic half faded, which matches the resting look UnHighlight tweens
        // back to.
        buttonGraphic.alpha = 0.5f;

        switch (currentState)
        {
            // Locked titles show raw progress, for example "3/10".
            case state.locked: 
                this.buttonText.text = data.currentProgress.ToString() + "/" + data.totalToUnlock.ToString(); 
                break;
            case state.unlocked: 
                GetComponent<Text_Resrouces>().Get_String("TitleText", "COMPLETE_TEXT", this.buttonText); 
                break;
            case state.equipped: 
                GetComponent<Text_Resrouces>().Get_String("TitleText", "EQUIPPED_TEXT", this.buttonText); 
                break;
        }

        // Gives the fraction of progress toward unlocking, clamped to 0..1, so over-completed
        // titles show a full bar.
        float progress = (float)data.currentProgress / (float)data.totalToUnlock;
        progress = Mathf.Clamp(progress, 0f, 1f);

        // Tweens the bar's right value from where it is now to 1070 minus progress times 1070. For
        // example, 3/4 progress gives 267.5, full progress gives 0 and no progress gives 1070.
        LeanTween.value(this.barParent, SetBarPos, barParent.GetComponent<RectTransform>().GetRight(), 1070 - (progress*1070), 1f).setEaseOutExpo();

        // The end divider is shown only once some progress exists.
        if (progress > 0) { endDivider.SetActive(true); }
    }
    private void Highlight()
    {
        arrow.SetActive(true);

        // Cancels the running fade first, so a quick hover in and out does not leave two tweens
        // fighting over the same alpha.
        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 1, 0.5f).setEaseOutExpo();
        
        ColorUtility.TryParseHtmlString("#E9C668", out Color mainColor);
        title_text.color = mainColor;
        
        LeanTween.cancel(buttonGraphic.gameObject);
        LeanTween.alphaCanvas(buttonGraphic, 1, 0.5f).setEaseOutExpo();

        // Unlocked titles show a gold button with an equip prompt. Equipped ones keep their
        // equipped label in the same style. Locked entries keep their progress count.
        switch (currentState)
        {
            case state.unlocked:
                buttonGraphic.GetComponent<Image>().color = mainColor;
                GetComponent<Text_Resrouces>().Get_String("TitleText", "EQUIP_TEXT", this.buttonText);
                this.buttonText.color = Color.black;
                break;
            case state.equipped:
                buttonGraphic.GetComponent<Image>().color = mainColor;
                GetComponent<Text_Resrouces>().Get_String("TitleText", "EQUIPPED_TEXT", this.buttonText);
                this.buttonText.color = Color.black;
                break;
            case state.locked: break;
        }

        isSelected = true;
    }
    private void UnHighlight()
    {
        arrow.SetActive(false);
        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 0, 0.5f).setEaseOutExpo();

        title_text.color = Color.white;
        buttonGraphic.GetComponent<Image>().color = Color.black;
        LeanTween.cancel(buttonGraphic.gameObject);
        LeanTween.alphaCanvas(buttonGraphic, 0.5f, 0.5f).setEaseOutExpo();

        // Restores the resting labels in white, undoing the gold-and-black styling that Highlight
        // applies.
        switch (currentState)
        {
            case state.unlocked:
                GetComponent<Text_Resrouces>().Get_String("TitleText", "COMPLETE_TEXT", this.buttonText);
                this.buttonText.color = Color.white;
                break;
            case state.equipped:
                GetComponent<Text_Resrouces>().Get_String("TitleText", "EQUIPPED_TEXT", this.buttonText);
                this.buttonText.color = Color.white;
                break;
            case state.locked: break;
        }

        isSelected = false;
    }

    public void OnSelect(BaseEventData eventData) { Highlight(); }
    public void OnDeselect(BaseEventData eventData) { UnHighlight(); }

    public void OnPointerEnter(PointerEventData eventData) { Highlight(); }
    public void OnPointerExit(PointerEventData eventData) { UnHighlight(); }

    private void SetBarPos(float value) { barParent.GetComponent<RectTransform>().SetRight(value); }

    public void OnClick()
    {
        // Only an unlocked title can be equipped; clicks on locked or already-equipped entries do
        // nothing.
        if (currentState == state.unlocked)
        {
            currentState = state.equipped;
            System_Scriptable_Data_Library.instance.UI_PlayerSave.playerTitle.value = title;

            // Sends the profile update with a "3&" prefix before the title ID.
            PacketMaker.me.makePacket(PacketType.UpdateProfile, "3&" + title.ToString());

            // Raising the event makes other entries reset themselves. Calling Highlight afterwards
            // restyles this entry with its new equipped label.
            EventManager.TriggerEvent("updateTitle");
            Highlight();
        }
    }

    private void ChangeState()
    {
        // Only entries that are not highlighted and are still equipped fall back to unlocked. This
        // leaves the one being interacted with untouched.
        if (!isSelected)
        {
            if (currentState == state.equipped)
            {
                currentState = state.unlocked;
                UnHighlight();
            }
        }
    }

    private void OnDestroy() { EventManager.StopListening("updateTitle", ChangeState); }

    /// <summary>
    /// Hides the image's parent group while the sprite loads, then assigns the sprite and fades the
    /// group in. Init does not await this.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        img.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        Sprite asset = await task;
        img.sprite = asset;
        LeanTween.alphaCanvas(img.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }
}
