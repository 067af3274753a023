/*
 * Drives one selectable entry in the player-icon menu. Initalise stores the icon key and side,
 * localises the label, hides the parent group and outlines the entry if it matches the saved icon.
 * FinishImages then receives the light and dark sprites, fades the entry in, enables the button
 * once the fade ends and subscribes to the "updateIcon" and "updateSkin" events. A click saves a
 * key through PlayerSaveObj and raises "updateIcon", so each listening entry reruns CheckIcon and
 * the outline moves. Hover and selection enlarge the icon and fade in its label.
 */
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Globalization;

public class UIIconMenuIconElement : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    // Public
    public GameObject icon;
    public GameObject outline;
    public GameObject selected;
    public TextMeshProUGUI text;

    // Scriptable Objects
    [SerializeField] private PlayerSaveObj playerSave;

    // Private
    private Sprite lightSkin, darkSkin, current;
    private string image;
    /// <summary>
    /// When side is true the light sprite is used, and when false the dark one. isSelection stops a
    /// pointer exit from undoing a selection.
    /// </summary>
    private bool side, isSelection;
    private Task<Sprite> AsyncIconLoad;

    #region Initialise

    /// <summary>
    /// Must run before FinishImages, which relies on image and side being set.
    /// </summary>
    public void Initalise(string image, bool side, string name) {
        // Load Scriptable Objects
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        this.image = image;
        this.side = side;

        // Setup Text Renderer
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", name, text);
        // Hide Element
        transform.parent.GetComponent<CanvasGroup>().alpha = 0;

        // Check if selected
        if (playerSave.playerIcon.value == image) {
            outline.SetActive(true);
        }

    }

    // Called when icon images have been loaded from the addressables
    public void FinishImages(Sprite lightSkin, Sprite darkSkin) {
        // Save the Loaded Sprites
        this.lightSkin = lightSkin;
        this.darkSkin = darkSkin;

        // Set Current Skin
        current = lightSkin;
        if (!side) {
            current = darkSkin;
        }

        // Reveal Element
        StartCoroutine(WaitForLoad());


        // Start Listening for Events
        CheckIcon();

        // Subscribing only after the sprites arrive means SwapIcon always has both skins to switch
        // between.
        EventManager.StartListening("updateIcon", CheckIcon);
        EventManager.StartListening("updateSkin", SwapSkin);

        // Load on click
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);

    }

    private IEnumerator WaitForLoad() {
        // Put the image in
        icon.GetComponent<Image>().sprite = current;
        // Show it slowly
        LeanTween.alphaCanvas(transform.parent.GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo().setOnComplete(LoadCompleted);

        // A single yield; the fade itself runs in LeanTween, not in this coroutine.
        yield return null;

    }

    private IEnumerator SwapIcon() {

        // Change skin bool
        side = !side;

        // Get Current Sprite
        if (side) {
            current = lightSkin;
        }
        else {
            current = darkSkin;
        }

        // The clone keeps the old sprite, and SetParent places it last under the same parent, so
        // it draws on top. The original gets the new sprite while the clone fades out over 0.5 s
        // and destroys itself. This gives a crossfade and needs a CanvasGroup on the icon object.
        GameObject duplicate = Instantiate(icon);
        duplicate.transform.SetParent(icon.transform.parent, false);

        // Set Image
        icon.GetComponent<Image>().sprite = current;

        // Fade out duplicate
        LeanTween.alphaCanvas(duplicate.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo().setDestroyOnComplete(true);

        yield return null;

    }

    private void LoadCompleted() {
        gameObject.GetComponent<Button>().interactable = true;
    }

    #endregion

    #region Pointer

    public void OnSelect(BaseEventData eventData) {
        // Cancel Animations
        LeanTween.cancel(icon);
        LeanTween.cancel(text.gameObject);
        // Scale animation
        LeanTween.scale(icon, new Vector3(1.1f, 1.1f, 1.1f), 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(text.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

        // If we are inverted across to the right side of the screen
        if (transform.parent.GetComponent<RectTransform>().anchoredPosition.x > 1200) {
            text.horizontalAlignment = HorizontalAlignmentOptions.Right;
            text.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(80, -115);
        }

        isSelection = true;
        selected.SetActive(true);
    }

    public void OnDeselect(BaseEventData eventData) {
        // Cancel Animations
        LeanTween.cancel(icon);
        LeanTween.cancel(text.gameObject);
        // Scale animation
        LeanTween.scale(icon, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(text.GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();

        isSelection = false;
        selected.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // Cancel Animations
        LeanTween.cancel(icon);
        LeanTween.cancel(text.gameObject);
        // Scale animation
        LeanTween.scale(icon, new Vector3(1.1f, 1.1f, 1.1f), 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(text.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

        // If we are inverted across to the right side of the screen
        if (transform.parent.GetComponent<RectTransform>().anchoredPosition.x > 1200) {
            text.horizontalAlignment = HorizontalAlignmentOptions.Right;
            text.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(80, -115);
        }

        selected.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData) {
        // Cancel Animations
        if (!isSelection) {
            LeanTween.cancel(icon);
            LeanTween.cancel(text.gameObject);
            // Scale animation
            LeanTween.scale(icon, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(text.GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();

            selected.SetActive(false);
        }
    }

    public void OnClick() {
        string val;

        // Replace wit lowest has rarity variant ( is downgrade variant )
       string[] split = image.Split('_');
        int variant = int.Parse(split[1], new CultureInfo("en-US"));
        if(variant %2 == 0) {

            variant--;

            val = split[0] + "_" + variant + "_" + split[2];
        }
        else {
            val = image;
        }
        
        playerSave.ChangeSaveIcon(val);
        ButtonHit();
    }

    #endregion

    private void ButtonHit() {
        // Raising updateIcon refreshes the outline on every listening entry, including this one.
        EventManager.TriggerEvent("updateIcon");
        LeanTween.cancel(transform.parent.gameObject);
        LeanTween.scale(transform.parent.gameObject, new Vector3(0.98f, 0.98f, 0.98f), 0.05f).setEaseOutExpo().setOnComplete(ButtonReturn);
    }

    private void ButtonReturn() {
        LeanTween.cancel(transform.parent.gameObject);
        LeanTween.scale(transform.parent.gameObject, Vector3.one, 0.05f).setEaseOutExpo();
    }

    private void OnDestroy() {
        // Unsubscribing stops the event manager from calling into a destroyed entry.
        EventManager.StopListening("updateIcon", CheckIcon);
        EventManager.StopListening("updateSkin", SwapSkin);
    }

    private void SwapSkin() { StartCoroutine(SwapIcon()); }

    public void CheckIcon() {
        if(playerSave.playerIcon.value == image) {
            outline.SetActive(true);
        }
        else {
            outline.SetActive(false);
        }
    }
}
