/*
 * Builds and drives one row of a settings menu from a SettingsObj. Init shows the panel for the
 * row's type (list, slider, button or toggle), checks tempValue against displayList, creates one
 * marker per entry and wires the arrow or row buttons. For list, slider and toggle rows, each edit
 * writes the new index into objRef.tempValue, calls objRef.onChange, raises "ChangeMade", raises
 * "AskChanges" when testRequired is set, and plays a menu clip. Hover and UI selection set the
 * selected flag before Highlight runs. Highlight broadcasts "HighlightOption", and every listening
 * row that is not selected animates back to its plain look through Unhighlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UI_Settings_Option : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {

    /// <summary>
    /// Setting shown by this row, set in Init; its tempValue is the index into displayList that
    /// every handler reads and writes.
    /// </summary>
    private SettingsObj objRef;
    /// <summary>
    /// Called at the start of every Highlight, before the other rows are told to unhighlight.
    /// </summary>
    private UnityAction parentAction;

    public CanvasGroup selectionImage;
    public TextMeshProUGUI titleText;

    [Header("List")]
    public GameObject list_parent;
    public TextMeshProUGUI list_value;
    public GameObject list_index_parent;
    public GameObject list_index;
    public Button list_left;
    public Button list_right;

    [Header("Slider")]
    public GameObject slider_parent;
    public TextMeshProUGUI slider_value;
    public GameObject slider_index_parent;
    public GameObject slider_index;
    public Button slider_left;
    public Button slider_right;

    [Header("Button")]
    public GameObject button_parent;
    public GameObject button_button_parent;
    
    [Header("Toggle")]
    public GameObject toggle_parent;
    public TextMeshProUGUI toggle_offText;
    public TextMeshProUGUI toggle_onText;
    public GameObject toggle_group;


    // Internal
    private bool slidePos = false; //False == off, True == on

    /// <summary>
    /// True while the pointer is over the row or the row holds UI selection. While it is set,
    /// Unhighlight and DeSelect do nothing, so the current row ignores its own HighlightOption
    /// broadcast.
    /// </summary>
    private bool selected = false;

    private bool isActive = false;

    /// <summary>
    /// Subscribes to HighlightOption for the row's lifetime; OnDestroy removes the same handler.
    /// </summary>
    void Start() {
        EventManager.StartListening("HighlightOption", Unhighlight);

        EventManager.TriggerEvent("updateFonts");
    }


    /// <summary>
    /// Must run before any pointer or selection event, since Highlight and Unhighlight read
    /// objRef.type. The title is looked up from titleKey in the SettingText table.
    /// </summary>
    public void Init(SettingsObj objRef, UnityAction parentAction) {
        this.objRef = objRef;
        this.parentAction = parentAction;
        GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.titleKey, titleText);

        switch (objRef.type) {
            case SettingsObj.SettingType.list:
                list_parent.SetActive(true);
                // An out-of-range stored value is clamped to the nearest valid index, and onChange
                // is called so the owner sees the corrected value; for example tempValue 5 with 3
                // entries becomes 2.
                if (objRef.tempValue >= objRef.displayList.Count) {
                    Debug.LogError("Invalid Value for setting " + objRef.titleKey + " defaulting to max bounds");
                    objRef.tempValue = objRef.displayList.Count-1;
                    if (objRef.onChange != null) objRef.onChange();
                }
                else if (objRef.tempValue < 0) {
                    Debug.LogError("Invalid Value for setting " + objRef.titleKey + " defaulting to min bounds");
                    objRef.tempValue = 0;
                    if (objRef.onChange != null) objRef.onChange();
                }

                //Currently takes a list of language keys to because list doesnt support arguments
                if (!objRef.displayList[objRef.tempValue].Contains(" ")) //Arguments are represented by spaces
                    GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[objRef.tempValue], list_value);
                else {
                    list_value.text = objRef.displayList[objRef.tempValue];
                }

                // This is integer division: with 4 entries, 270 / 4 is 67, so each marker is 62
                // wide.
                float size_list = (270) / objRef.displayList.Count - 5;
                //Sets the modulator for the indecies
                for (int i = 0; i < objRef.displayList.Count; i++) {
                    // Each marker is a copy of the list_index template, parented without keeping
                    // its world position and activated only after it is styled.
                    GameObject index = Instantiate(list_index);
                    index.transform.SetParent(list_index_parent.transform, false);

                    // Only the current entry's marker is fully opaque; the rest sit at half alpha.
                    if (i == objRef.tempValue) index.GetComponent<CanvasGroup>().alpha = 1f;
                    else index.GetComponent<CanvasGroup>().alpha = 0.5f;

                    index.GetComponent<LayoutElement>().preferredWidth = size_list;

                    index.SetActive(true);
                }

                // Left steps back and right steps forward, and both wrap around in UpdateList.
                list_left.onClick.AddListener(() => UpdateList(false));
                list_right.onClick.AddListener(() => UpdateList(true));
            break;
            case SettingsObj.SettingType.slider:
                slider_parent.SetActive(true);
                // Same clamping as the list case, with onChange called when the value is
                // corrected.
                if (objRef.tempValue >= objRef.displayList.Count) {
                    Debug.LogError("Invalid Value for setting " + objRef.titleKey + " defaulting to max bounds");
                    objRef.tempValue = objRef.displayList.Count - 1;
                    if (objRef.onChange != null) objRef.onChange();
                }
                else if (objRef.tempValue < 0) {
                    Debug.LogError("Invalid Value for setting " + objRef.titleKey + " defaulting to min bounds");
                    objRef.tempValue = 0;
                    if (objRef.onChange != null) objRef.onChange();
                }

                // Slider labels are always looked up as keys, with no literal-text path.
                GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[objRef.tempValue], slider_value);

                //Sets the modulator for the indecies
                for (int i = 0; i < objRef.displayList.Count; i++) {
                    GameObject index = Instantiate(slider_index);
                    index.transform.SetParent(slider_index_parent.transform, false);
                    
                    // Markers up to and including the current index are tall and opaque, and later
                    // ones are short and faded; with tempValue 2, the first three markers are 30
                    // high.
                    if (i > objRef.tempValue) {
                        index.GetComponent<CanvasGroup>().alpha = 0.5f;
                        index.GetComponent<RectTransform>().sizeDelta = new Vector2(5, 10);
                    }
                    else {
                        index.GetComponent<CanvasGroup>().alpha = 1f;
                        index.GetComponent<RectTransform>().sizeDelta = new Vector2(5, 30);
                    }

                    index.SetActive(true);
                }

                slider_left.onClick.AddListener(() => UpdateSlider(false));
                slider_right.onClick.AddListener(() => UpdateSlider(true));
            break;
            case SettingsObj.SettingType.button:
                button_parent.SetActive(true);
                // displayList[0] is the label key for the text in the first child of the button.
                GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[0], button_button_parent.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                if (objRef.onChange != null) {
                    // The row's own Button calls onChange directly; no ChangeMade or AskChanges
                    // event is raised for this type.
                    GetComponent<Button>().onClick.AddListener(() => objRef.onChange());
                }

                GetComponent<InterfaceSFXControl>().nameClick = "Valid";
            break;
            case SettingsObj.SettingType.toggle:
                toggle_parent.SetActive(true);
                // Values other than 0 and 1 leave the switch where the prefab placed it, with
                // slidePos still false.
                switch (objRef.tempValue) {
                    case 0: SetToggle(false); break;
                    case 1: SetToggle(true); break;
                }

                // Clicking anywhere on the row flips the switch.
                GetComponent<Button>().onClick.AddListener(SlideToggle);

                // displayList[0] labels the off side and displayList[1] labels the on side.
                GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[0], toggle_offText);
                GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[1], toggle_onText);

            break;
        }

        // Starts transparent and fades in over 0.3 seconds.
        GetComponent<CanvasGroup>().alpha = 0;
        
        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
    
    }

    /// <summary>
    /// Only clears the flag; the row stays highlighted until another row broadcasts HighlightOption
    /// or DeSelect runs.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) {
        selected = false;
    }

    /// <summary>
    /// selected is set before Highlight so that this row skips its own HighlightOption handler.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        selected = true;
        Highlight();
    }

    public void OnSelect(BaseEventData eventData) {
        selected = true;
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData) {
        selected = false;
    }

    /// <summary>
    /// The broadcast comes before the tween cancels. Unhighlight on other rows starts their
    /// fade-out, and if this row were not selected, its own fade-out tweens would be cancelled by
    /// the lines that follow.
    /// </summary>
    public void Highlight() {
        if (parentAction != null) parentAction();


        //If you are an option in the Highlight Event, and you are not the highlight (i.e before this) then unhighlight.
        EventManager.TriggerEvent("HighlightOption");

        LeanTween.cancel(selectionImage.gameObject);
        LeanTween.cancel(titleText.gameObject);
        LeanTween.alphaCanvas(selectionImage, 1, 0.5f).setEaseOutExpo();
        LeanTween.moveX(titleText.GetComponent<RectTransform>(), 90f, 0.5f).setEaseOutExpo();

        Color highlightGreen;
        // The parsed colour tints the title and the type-specific arrows or controls below.
        ColorUtility.TryParseHtmlString("#E9C668", out highlightGreen);
        titleText.color = highlightGreen;

        switch (objRef.type) {
            case SettingsObj.SettingType.list:
                LeanTween.cancel(list_value.gameObject);
                LeanTween.moveY(list_value.GetComponent<RectTransform>(), 5f, 0.5f).setEaseOutExpo();

                LeanTween.cancel(list_index_parent);
                LeanTween.alphaCanvas(list_index_parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

                list_left.transform.GetChild(0).GetComponent<Image>().color = highlightGreen;
                list_right.transform.GetChild(0).GetComponent<Image>().color = highlightGreen;
            break;
            case SettingsObj.SettingType.slider:
                slider_left.transform.GetChild(0).GetComponent<Image>().color = highlightGreen;
                slider_right.transform.GetChild(0).GetComponent<Image>().color = highlightGreen;
            break;
            case SettingsObj.SettingType.button:
                button_button_parent.GetComponent<Image>().color = highlightGreen;
                // The button label turns black against the tinted button background.
                button_button_parent.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;

                LeanTween.cancel(button_button_parent.gameObject);
                LeanTween.alphaCanvas(button_button_parent.transform.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            break;
            case SettingsObj.SettingType.toggle:
                // Child 1 of toggle_group is the knob that SlideToggle moves; child 0 gets the
                // same tint at quarter alpha.
                toggle_group.transform.GetChild(1).GetComponent<Image>().color = highlightGreen;
                Color temp = highlightGreen;
                temp.a = 0.25f;
                toggle_group.transform.GetChild(0).GetComponent<Image>().color = temp;
            break;
        }
    }

    /// <summary>
    /// Reverses Highlight with shorter 0.3 second tweens. The title slides back to x 30, the arrows
    /// return to half-transparent white, and the list markers or the button fade out. Slider
    /// markers are left as they are.
    /// </summary>
    public void Unhighlight() {
        if (selected == false) {
            LeanTween.cancel(selectionImage.gameObject);
            LeanTween.cancel(titleText.gameObject);
            LeanTween.alphaCanvas(selectionImage, 0, 0.3f).setEaseOutExpo();
            LeanTween.moveX(titleText.GetComponent<RectTransform>(), 30f, 0.3f).setEaseOutExpo();

            titleText.color = Color.white;

            Color arrowOff = Color.white;
            arrowOff.a = 0.5f;
            Color indOff = Color.white;
            indOff.a = 0.25f;

            switch (objRef.type) {
                case SettingsObj.SettingType.list:
                    LeanTween.cancel(list_value.gameObject);
                    LeanTween.moveY(list_value.GetComponent<RectTransform>(), 0f, 0.3f).setEaseOutExpo();

                    LeanTween.cancel(list_index_parent);
                    LeanTween.alphaCanvas(list_index_parent.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

                    list_left.transform.GetChild(0).GetComponent<Image>().color = arrowOff;
                    list_right.transform.GetChild(0).GetComponent<Image>().color = arrowOff;
                break;
                case SettingsObj.SettingType.slider:
                    slider_left.transform.GetChild(0).GetComponent<Image>().color = arrowOff;
                    slider_right.transform.GetChild(0).GetComponent<Image>().color = arrowOff;
                break;
                case SettingsObj.SettingType.button:
                    LeanTween.cancel(button_button_parent.gameObject);
                    LeanTween.alphaCanvas(button_button_parent.transform.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
                break;
                case SettingsObj.SettingType.toggle:
                    toggle_group.transform.GetChild(1).GetComponent<Image>().color = Color.white;
                    toggle_group.transform.GetChild(0).GetComponent<Image>().color = indOff;
                break;
            }
        }
    }

    /// <summary>
    /// Acts only while the row is hovered or selected.
    /// </summary>
    public void Select() {
        if (selected) {
            isActive = true;
            Highlight();
        }
    }

    /// <summary>
    /// Logs the flag, then resets the row only when it is neither hovered nor selected.
    /// </summary>
    public void DeSelect() {
        Debug.Log("Deselect" + selected);
        if (selected == false) {
            isActive = false;
            Unhighlight();
        }
    }

    /// <summary>
    /// The marker for entry i is child i + 1 of list_index_parent, so the container must hold
    /// exactly one child ahead of the markers that Init adds.
    /// </summary>
    void UpdateList(bool increase) {

        list_index_parent.transform.GetChild(objRef.tempValue+1).GetComponent<CanvasGroup>().alpha = 0.5f;

        if (increase) {
            // Wraps around: with 3 entries, increasing from 2 sets -1 and then 0, and decreasing
            // from 0 sets 3 and then 2.
            if (objRef.tempValue+1 >= objRef.displayList.Count) objRef.tempValue = -1;
            objRef.tempValue++;
        }
        else {
            if (objRef.tempValue-1 < 0) objRef.tempValue = objRef.displayList.Count;
            objRef.tempValue--;
        }

        list_index_parent.transform.GetChild(objRef.tempValue+1).GetComponent<CanvasGroup>().alpha = 1f;



        //Currently takes a list of language keys to because list doesnt support arguments
        if (!objRef.displayList[objRef.tempValue].Contains(" ")) //Arguments are represented by spaces
            GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[objRef.tempValue], list_value);
        else {
            list_value.text = objRef.displayList[objRef.tempValue];
        }

        // Every accepted change notifies the owner, raises ChangeMade, asks for confirmation
        // through AskChanges when testRequired is set, and then plays the select clip.
        if (objRef.onChange != null) objRef.onChange();
        EventManager.TriggerEvent("ChangeMade");
        if (objRef.testRequired)
            EventManager.TriggerEvent("AskChanges");
        AudioControlSystem.PlayClip("event:/SFX_Menu/Seldazo_Sfx_Menu_ProfileIcon_Select_Play");
    }

    /// <summary>
    /// Clamps instead of wrapping: at either end a refusal clip plays, and the method returns
    /// before any value, label or event changes.
    /// </summary>
    void UpdateSlider(bool increase) {

        if (increase) {
            if (objRef.tempValue+1 >= objRef.displayList.Count) {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Menu_CardCannotbeUsed3"); 
                return;
            }
            objRef.tempValue++;
            // On increase, the newly reached marker grows; with 5 entries and tempValue 2, the
            // value becomes 3 and child 4 is raised to height 30.
            slider_index_parent.transform.GetChild(objRef.tempValue+1).GetComponent<CanvasGroup>().alpha = 1f;
            slider_index_parent.transform.GetChild(objRef.tempValue+1).GetComponent<RectTransform>().sizeDelta = new Vector2(5, 30);
        }
        else {
            if (objRef.tempValue-1 < 0) {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Menu_CardCannotbeUsed3");
                return;
            }
            // On decrease, the current marker shrinks before the index drops, using the same child
            // offset of one.
            slider_index_parent.transform.GetChild(objRef.tempValue+1).GetComponent<CanvasGroup>().alpha = 0.5f;
            slider_index_parent.transform.GetChild(objRef.tempValue+1).GetComponent<RectTransform>().sizeDelta = new Vector2(5, 10);
            objRef.tempValue--;
        }

        GetComponent<Text_Resrouces>().Get_String("SettingText", objRef.displayList[objRef.tempValue], slider_value);

        if (objRef.onChange != null) objRef.onChange();
        EventManager.TriggerEvent("ChangeMade");
        if (objRef.testRequired)
            EventManager.TriggerEvent("AskChanges");
        AudioControlSystem.PlayClip("event:/SFX_Menu/Seldazo_Sfx_Menu_ProfileIcon_Select_Play");
    }

    /// <summary>
    /// Flips slidePos and stores it as tempValue 1 for on or 0 for off. It then tweens the knob to
    /// x 20 or -20 and dims the inactive label.
    /// </summary>
    void SlideToggle() { 
        slidePos = !slidePos;

        LeanTween.cancel(toggle_group);


        int pos = -20;
        if (slidePos) {
            pos = 20;
            toggle_offText.GetComponent<CanvasGroup>().alpha = 0.5f;
            toggle_onText.GetComponent<CanvasGroup>().alpha = 1f;
            
            objRef.tempValue = 1;
        }
        else {
            pos = -20;
            toggle_offText.GetComponent<CanvasGroup>().alpha = 1f;
            toggle_onText.GetComponent<CanvasGroup>().alpha = 0.5f;
            objRef.tempValue = 0;
        }

        LeanTween.cancel(toggle_group.transform.GetChild(1).gameObject);
        LeanTween.moveX(toggle_group.transform.GetChild(1).GetComponent<RectTransform>(), pos, 0.5f).setEaseOutExpo();

        if (objRef.onChange != null) objRef.onChange();
        EventManager.TriggerEvent("ChangeMade");
        if (objRef.testRequired)
            EventManager.TriggerEvent("AskChanges");
        AudioControlSystem.PlayClip("event:/SFX_Menu/Seldazo_Sfx_Menu_ProfileIcon_Select_Play");
    }

    /// <summary>
    /// Used by Init to show the stored value. It places the knob directly at x 20 or -20 and syncs
    /// slidePos; unlike SlideToggle, it does not tween, call onChange or raise events.
    /// </summary>
    void SetToggle(bool slide) {
        int pos = -20;
        if (slide) {
            pos = 20;
            toggle_offText.GetComponent<CanvasGroup>().alpha = 0.5f;
            toggle_onText.GetComponent<CanvasGroup>().alpha = 1f;
        }
        else {
            pos = -20;
            toggle_offText.GetComponent<CanvasGroup>().alpha = 1f;
            toggle_onText.GetComponent<CanvasGroup>().alpha = 0.5f;
        }

        toggle_group.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector2(pos, 0);
        slidePos = slide;
    }

    void OnDestroy() {
        EventManager.StopListening("HighlightOption", Unhighlight);
    }
}
