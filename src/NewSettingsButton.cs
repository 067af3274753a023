/*
 * Drives one row of a settings menu: a title, a description and one control, which may be a
 * slider, an on/off toggle, up to four selection buttons, a list with previous and next arrows, or
 * the row itself as a button. Each Init overload stores the details and a callback, then calls
 * SetUpDisplay, which wires up the matching child control and leaves it locked in a white look.
 * Clicking the row marks it active, sets the static submenuIsActive, fires "changeMenu" and calls
 * ActivateSubmenu. ActivateButton and DeactivateButton switch the control between its usable black
 * look and its locked white look. Changes are reported through the float, bool or int event, or
 * through the plain action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CG;

public partial class NewSettingsButton : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// Holds a setting's texts, their numeric ids, and which control to show. Being a struct, it is
    /// copied into optionDetails by each Init.
    /// </summary>
    public struct settingBase
    {
        public string title;
        public string description;
        /// <summary>
        /// SetUpDisplay copies this into the public titleNo field.
        /// </summary>
        public int titleNo;
        public int descriptionNo;
        /// <summary>
        /// Selects which child control SetUpDisplay turns on. Button has no case in ActivateButton
        /// or DeactivateButton.
        /// </summary>
        public enum settingType { slider, toggle, selection, list, button }
        public settingType type;

        public settingBase(string title, string description, int titleNo, int descriptionNo, settingType type)
        {
            this.title = title;
            this.description = description;
            this.titleNo = titleNo;
            this.descriptionNo = descriptionNo;
            this.type = type;
        }
    }

    [SerializeField]private GameObject SelectionImage;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private GameObject slider;
    [SerializeField] private GameObject toggle;
    [SerializeField] private GameObject selection;
    [SerializeField] private GameObject list;
    [SerializeField] private GameObject description;
    
    /// <summary>
    /// The stored copy that SetUpDisplay, ActivateButton and DeactivateButton switch on.
    /// </summary>
    settingBase optionDetails;

    /// <summary>
    /// Labels indexed by currentPosition. For a toggle, index 0 is shown for false and index 1 for
    /// true.
    /// </summary>
    List<string> valuesToDisplay;
    /// <summary>
    /// Ids written as the names of the selection children. It needs at least as many entries as
    /// valuesToDisplay when the selection type is used.
    /// </summary>
    List<int> textNo;

    /// <summary>
    /// The slider value, or the index into valuesToDisplay for toggle, selection and list. It is
    /// kept as a float and cast to int whenever it is used as an index.
    /// </summary>
    float currentPosition;
    float settingPosition;
    public int titleNo, descriptionNo;

    /// <summary>
    /// Checks if any settings are in the active state
    /// </summary>
    public static bool submenuIsActive;
    /// <summary>
    /// While true, ListInput and WaitForSelect keep looping, and OnSelect and OnDeselect skip their
    /// highlight changes.
    /// </summary>
    public bool active;

    FloatUnityEvent floatEvent;
    BoolUnityEvent boolEvent;
    IntUnityEvent intEvent;
    UnityAction buttonEvent;

    /// <summary>
    /// Kept up to date by the pointer handlers. SelectCheck reads isMoused to skip scrolling when
    /// the pointer is over the row.
    /// </summary>
    bool isMoused, isSelected;

    /// <summary>
    /// Initialise slider setting button
    /// </summary>
    /// <param name="optionDetails">Setting title and description</param>
    /// <param name="eventToCall">Method to run on change of setting</param>
    /// <param name="startPosition">The current position of the setting</param>
    public void Init(settingBase optionDetails, UnityAction<float> eventToCall, float startPosition)
    {
        // Only the slider overload resets the static flag and active.
        submenuIsActive = false;
        active = false;

        this.optionDetails = optionDetails;

        floatEvent = new FloatUnityEvent();

        floatEvent.AddListener(eventToCall);
        optionDetails.type = settingBase.settingType.slider;
        // SetUpDisplay applies this start value to the Slider.
        currentPosition = startPosition;

        SetUpDisplay();
    }

    /// <summary>
    /// Initialise setting with two name options
    /// </summary>
    /// <param name="optionDetails">Setting title and description</param>
    /// <param name="eventToCall">Method to run on change of setting</param>
    /// <param name="valuesToDisplay">List of the options to be displayed, starting with an 'off' equivalent</param>
    /// <param name="start">Which value the settings should start off as</param>
    public void Init(settingBase optionDetails, UnityAction<bool> eventToCall, List<string> valuesToDisplay, bool start)
    {
        this.optionDetails = optionDetails;

        boolEvent = new BoolUnityEvent();

        boolEvent.AddListener(eventToCall);
        optionDetails.type = settingBase.settingType.toggle;
        this.valuesToDisplay = valuesToDisplay;
        // The bool becomes index 0 or 1, so false shows valuesToDisplay[0] and true shows
        // valuesToDisplay[1].
        if (!start)
            currentPosition = 0;
        else
            currentPosition = 1;

        SetUpDisplay();
    }

    /// <summary>
    /// Initialise setting with either selection buttons (if less than four options), of with a selection button wheel if more options are given
    /// </summary>
    /// <param name="optionDetails">Setting title and description</param>
    /// <param name="eventToCall">Method to run on change of setting </param>
    /// <param name="valuesToDisplay">List of the options to be displayed</param>
    /// <param name="startPosition">Starting position within the list of setting array</param>
    /// <param name="setPosition">Retrieved position of setting if one has been previously selected</param>
    public void Init(settingBase optionDetails, UnityAction<int> eventToCall, List<string> valuesToDisplay, float startPosition, float setPosition, List<int> tNo)
    {
        this.optionDetails = optionDetails;

        intEvent = new IntUnityEvent();

        intEvent.AddListener(eventToCall);
        // The number of values picks the control: 3 values give selection buttons, and 6 give the
        // list with arrows. The selection container needs at least as many children as there are
        // values.
        if (valuesToDisplay.Count <= 4)
            this.optionDetails.type = settingBase.settingType.selection;
        else
            this.optionDetails.type = settingBase.settingType.list;
        this.valuesToDisplay = valuesToDisplay;
        textNo = tNo;
        currentPosition = startPosition;

        SetUpDisplay();
    }

    /// <summary>
    /// The type inside optionDetails is used as passed. SetUpDisplay attaches UpdateButton only
    /// when that type is button.
    /// </summary>
    public void Init(settingBase optionDetails, UnityAction eventToCall)
    {
        this.optionDetails = optionDetails;

        buttonEvent = eventToCall;

        SetUpDisplay();
    }

    public void SetUpDisplay()
    {
        title.text = optionDetails.title;
        // Underscores become line breaks, so "A_B" is shown on two lines.
        string description = optionDetails.description.Replace("_", "\n");
        this.description.GetComponent<TextMeshProUGUI>().text = description;
        titleNo = optionDetails.titleNo;
        descriptionNo = optionDetails.descriptionNo;
        // The row's listeners are cleared first so that calling SetUpDisplay again does not stack
        // OnClick, which is added back at the end.
        transform.GetComponent<Button>().onClick.RemoveAllListeners();

        switch (optionDetails.type)
        {
            case settingBase.settingType.slider:
                slider.SetActive(true);
                // The listener is attached before the start value is assigned. If that value
                // differs from the slider's current one, the assignment raises onValueChanged,
                // which runs UpdateSlider and floatEvent.
                slider.GetComponent<Slider>().onValueChanged.AddListener(UpdateSlider);

                // set starting value
                slider.GetComponent<Slider>().value = currentPosition;

                // Every control starts locked, and ActivateButton unlocks it later.
                slider.GetComponent<Slider>().interactable = false;
                InactiveSlider();
                break;

            case settingBase.settingType.toggle:
                toggle.SetActive(true);
                // Child 0 of the toggle holds both the label and the button.
                toggle.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = valuesToDisplay[((int)currentPosition)];
                toggle.transform.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
                toggle.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(UpdateToggle);
                toggle.transform.GetChild(0).GetComponent<Button>().interactable = false;

                InactiveToggle();
                break;

            case settingBase.settingType.selection:
                selection.SetActive(true);

                // Only the first valuesToDisplay.Count children are set up and shown. Any further
                // children are left untouched.
                for (int i = 0; i < valuesToDisplay.Count; i++)
                {
                    selection.transform.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                    selection.transform.GetChild(i).gameObject.SetActive(true);
                    selection.transform.GetChild(i).GetComponent<Button>().interactable = false;
                    selection.transform.GetChild(i).GetComponent<TextMeshProUGUI>().text = valuesToDisplay[i];

                    selection.transform.GetChild(i).gameObject.name = textNo[i].ToString();

                    // The index is copied so that each lambda captures its own value. A for-loop
                    // variable is shared across iterations, so capturing i would hand every button
                    // the final count.
                    int val = i;

                    selection.transform.GetChild(i).GetComponent<Button>().onClick.AddListener(() => UpdateSelection(val));
                    // Navigation wraps around the buttons. With 3 buttons, left from 0 goes to 2,
                    // and right from 2 goes to 0.
                    if (i == 0)
                    {
                        Navigation tempNav = new Navigation()
                        {
                            selectOnLeft = selection.transform.GetChild(valuesToDisplay.Count - 1).GetComponent<Button>(),
                            selectOnRight = selection.transform.GetChild(i + 1).GetComponent<Button>()
                        };
                        tempNav.mode = UnityEngine.UI.Navigation.Mode.Explicit;
                        selection.transform.GetChild(0).GetComponent<Button>().navigation = tempNav;
                    }
                    else if (i == valuesToDisplay.Count - 1)
                    {
                        Navigation tempNav = new Navigation()
                        {
                            selectOnLeft = selection.transform.GetChild(i - 1).GetComponent<Button>(),
                            selectOnRight = selection.transform.GetChild(0).GetComponent<Button>()
                        };
                        tempNav.mode = UnityEngine.UI.Navigation.Mode.Explicit;
                        selection.transform.GetChild(valuesToDisplay.Count - 1).GetComponent<Button>().navigation = tempNav;
                    }
                    else
                    {
                        Navigation tempNav = new Navigation()
                        {
                            selectOnLeft = selection.transform.GetChild(i - 1).GetComponent<Button>(),
                            selectOnRight = selection.transform.GetChild(i + 1).GetComponent<Button>()
                        };
                        tempNav.mode = UnityEngine.UI.Navigation.Mode.Explicit;
                        selection.transform.GetChild(i).GetComponent<Button>().navigation = tempNav;
                    }
                }

                InactiveSelection();
                break;

            case settingBase.settingType.list:
                list.SetActive(true);
                // The list children are 0 for the previous arrow, 1 for the value text and 2 for
                // the next arrow.
                list.transform.GetChild(0).GetComponent<Button>().interactable = false;
                list.transform.GetChild(2).GetComponent<Button>().interactable = false;
                list.transform.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
                list.transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();

                list.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = valuesToDisplay[(int)currentPosition];
                list.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => UpdateList(false));
                list.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => UpdateList(true));

                InactiveList();
                break;

            // The row itself becomes the control. Because OnClick is appended afterward, a click
            // runs both UpdateButton and OnClick.
            case settingBase.settingType.button:
                transform.GetComponent<Button>().interactable = true;
                transform.GetComponent<Button>().onClick.RemoveAllListeners();
                transform.GetComponent<Button>().onClick.AddListener(UpdateButton);
                break;
        }

        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Run by the slider onValueChanged
    /// </summary>
    /// <param name="value">Current value of slider</param>
    public void UpdateSlider(float value)
    {
        floatEvent.Invoke(value);
    }

    public void UpdateToggle()
    {
        // Flips the index between 0 and 1 and reports the new bool, then the label is refreshed
        // from the new index.
        if (currentPosition == 0)
        {
            currentPosition = 1;
            boolEvent.Invoke(true);
        }
        else
        {
            currentPosition = 0;
            boolEvent.Invoke(false);
        }

        toggle.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = valuesToDisplay[((int)currentPosition)];
    }

    /// <summary>
    /// Stores the index that ActiveSelection and InactiveSelection use to dim the other options.
    /// The colours are not refreshed here.
    /// </summary>
    public void UpdateSelection(int value)
    {
        currentPosition = value;
        intEvent.Invoke(value);
    }

    public void UpdateList(bool next)
    {
        if (next)
        {
            if (valuesToDisplay.Count < 1)
            {
                currentPosition = 0;
            }

            // Steps forward and wraps. With 3 values, index 2 goes to 0.
            currentPosition = (currentPosition + 1) % valuesToDisplay.Count;
            intEvent.Invoke((int)currentPosition);

            LeanTween.cancel(list.transform.GetChild(2).gameObject);
            // Cancelling first stops rapid presses from stacking tweens. This arrow's scale keeps
            // a negative x, so it stays mirrored while it pulses to 1.1 and back.
            LeanTween.scale(list.transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(-1.1f, 1.1f, 1.1f), 0.25f).setEaseOutExpo().setOnComplete(delegate { LeanTween.scale(list.transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(-1f, 1f, 1f), 0.25f).setEaseOutExpo(); });
        }
        else
        {
            if (valuesToDisplay.Count < 1)
            {
                currentPosition = 0;
            }

            // Wrapping backward: from index 0 with 3 values, the position becomes 3, and the
            // subtraction below gives 2.
            if (currentPosition - 1 < 0)
            {
                currentPosition = valuesToDisplay.Count;
            }

            currentPosition = (currentPosition - 1) % valuesToDisplay.Count;
            intEvent.Invoke((int)currentPosition);

            LeanTween.cancel(list.transform.GetChild(0).gameObject);
            LeanTween.scale(list.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), 0.25f).setEaseOutExpo().setOnComplete(delegate { LeanTween.scale(list.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutExpo(); });
        }

        // The label always shows the entry at the updated index.
        list.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = valuesToDisplay[(int)currentPosition];
    }

    public void UpdateButton()
    {
        buttonEvent();
    }

    /// <summary>
    /// The locked look: a white track at 20% alpha, with the two nested images fully opaque.
    /// </summary>
    void InactiveSlider()
    {
        slider.GetComponent<Slider>().enabled = false;
        slider.GetComponent<Slider>().interactable = false;

        Color col = Color.white;
        col.a = 0.2f;

        slider.transform.GetChild(0).GetComponent<Image>().color = col;

        col.a = 1f;

        slider.transform.GetChild(1).GetChild(0).GetComponent<Image>().color = col;
        slider.transform.GetChild(2).GetChild(0).GetComponent<Image>().color = col;
    }

    /// <summary>
    /// The usable look uses the same layout in black and gives the slider focus.
    /// </summary>
    void ActiveSlider()
    {
        slider.GetComponent<Slider>().enabled = true;
        slider.GetComponent<Slider>().interactable = true;
        slider.GetComponent<Slider>().Select();

        Color col = Color.black;
        col.a = 0.2f;

        slider.transform.GetChild(0).GetComponent<Image>().color = col;

        col.a = 1f;

        slider.transform.GetChild(1).GetChild(0).GetComponent<Image>().color = col;
        slider.transform.GetChild(2).GetChild(0).GetComponent<Image>().color = col;
    }

    void InactiveToggle()
    {
        toggle.transform.GetChild(0).GetComponent<Button>().interactable = false;
        toggle.transform.GetChild(0).GetComponent<Button>().enabled = false;

        Color col = Color.white;
        toggle.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = col;
    }

    void ActiveToggle()
    {
        toggle.transform.GetChild(0).GetComponent<Button>().interactable = true;
        toggle.transform.GetChild(0).GetComponent<Button>().enabled = true;
        toggle.transform.GetChild(0).GetComponent<Button>().Select();

        toggle.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
    }

    void InactiveSelection()
    {
        for (int i = 0; i < valuesToDisplay.Count; i++)
        {
            selection.transform.GetChild(i).GetComponent<Button>().interactable = false;
            selection.transform.GetChild(i).GetComponent<Button>().enabled = false;

            Color col = Color.white;

            // Options other than the current one are drawn at 50% alpha in both looks, so the
            // chosen value stands out.
            if (i != currentPosition)
                col.a = 0.5f;

            selection.transform.GetChild(i).GetComponent<TextMeshProUGUI>().color = col;
        }
    }

    void ActiveSelection()
    {
        for (int i = 0; i < valuesToDisplay.Count; i++)
        {
            selection.transform.GetChild(i).GetComponent<Button>().interactable = true;
            selection.transform.GetChild(i).GetComponent<Button>().enabled = true;

            Color col = Color.black;

            if (i == currentPosition)
            {
                // Focus goes to the current option, so navigation starts from the chosen value.
                selection.transform.GetChild(i).GetComponent<Button>().Select();
            }
            else
                col.a = 0.5f;

            selection.transform.GetChild(i).GetComponent<TextMeshProUGUI>().color = col;
        }
    }

    void InactiveList()
    {
        list.transform.GetChild(0).GetComponent<Button>().interactable = false;
        list.transform.GetChild(2).GetComponent<Button>().interactable = false;
        list.transform.GetChild(0).GetComponent<Button>().enabled = false;
        list.transform.GetChild(2).GetComponent<Button>().enabled = false;

        Color col = Color.white;
        list.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = col;

        col.a = 0.5f;

        list.transform.GetChild(0).GetComponent<Image>().color = col;
        list.transform.GetChild(2).GetComponent<Image>().color = col;
    }

    void ActiveList()
    {
        list.transform.GetChild(0).GetComponent<Button>().interactable = true;
        list.transform.GetChild(2).GetComponent<Button>().interactable = true;
        list.transform.GetChild(0).GetComponent<Button>().enabled = true;
        list.transform.GetChild(2).GetComponent<Button>().enabled = true;

        Color col = Color.black;
        list.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = col;

        list.transform.GetChild(0).GetComponent<Image>().color = col;
        list.transform.GetChild(2).GetComponent<Image>().color = col;

        // ListInput polls each frame for as long as active stays true.
        StartCoroutine(ListInput());
    }

    IEnumerator ListInput()
    {
        while(active)
        {
            // Left and right input invoke the arrows' onClick, which has the same effect as
            // clicking them.
            if (Input_Master.instance.GetLeftButton())
            {
                list.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
            }
            else if(Input_Master.instance.GetRightButton())
            {
                list.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called by submenu when it is active and the settings menu is activated, and initially have start type settings cannot be changed, but can be selected
    /// </summary>
    public void ActivateButton()
    {
        // A button-type setting matches no case here, so nothing changes.
        switch (optionDetails.type)
        {
            case settingBase.settingType.slider:
                ActiveSlider();
                break;
            case settingBase.settingType.selection:
                ActiveSelection();
                break;
            case settingBase.settingType.list:
                ActiveList();
                break;
            case settingBase.settingType.toggle:
                ActiveToggle();
                break;
        }
    }

    /// <summary>
    /// Used to deactivate the selection of active potential values on a setting 
    /// </summary>
    public void DeactivateButton()
    {
        switch (optionDetails.type)
        {
            case settingBase.settingType.slider:
                InactiveSlider();
                break;
            case settingBase.settingType.selection:
                InactiveSelection();
                break;
            case settingBase.settingType.list:
                InactiveList();
                break;
            case settingBase.settingType.toggle:
                InactiveToggle();
                break;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        isMoused = false;
    }

    /// <summary>
    /// The selection state is recorded even while active. Otherwise the title turns black, the
    /// selection image appears, and the description fades in over 0.5 s after any running tweens
    /// are cancelled.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
        if (active)
            return;

        LeanTween.cancel(description);
        LeanTween.cancel(title.gameObject);
        title.color = Color.black;
        SelectionImage.SetActive(true);

        LeanTween.alphaCanvas(description.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        // SelectCheck decides whether the list scrolls to this row.
        StartCoroutine(SelectCheck());
    }
    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if (active)
            return;

        LeanTween.cancel(description);
        LeanTween.cancel(title.gameObject);
        title.color = Color.white;
        SelectionImage.SetActive(false);


        // The fade-out takes 0.3 s, and the tweens are cancelled first so it does not fight a
        // fade-in still running.
        LeanTween.alphaCanvas(description.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
    }

    IEnumerator SelectCheck()
    {
        // isMoused is sampled before and after one frame. Only if the pointer was over the row
        // neither time is CenterOnItem called. That call goes to the ScrollRectEnsureVisible found
        // five parents up, so it depends on this hierarchy depth.
        bool check = isMoused;

        yield return null;

        if (!check && !isMoused)
        {
            this.transform.parent.transform.parent.transform.parent.transform.parent.transform.parent.GetComponent<ScrollRectEnsureVisible>().CenterOnItem(this.transform.parent.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Turns raycast blocking for the selection group on or off.
    /// </summary>
    public void OptionsRaycastToggle(bool activate)
    {
        selection.GetComponent<CanvasGroup>().blocksRaycasts = activate;
    }

    #region Pointer
    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
    }

    /// <summary>
    /// Repeat clicks are ignored while active. The static flag is set before "changeMenu" fires,
    /// and then ActivateSubmenu runs.
    /// </summary>
    public void OnClick()
    {
        if (active)
            return;

        active = true;
        submenuIsActive = active;

        EventManager.TriggerEvent("changeMenu");
        ActivateSubmenu();
    }

    /// <summary>
    /// Focus returns to the row's own button before InactiveSubmenu runs.
    /// </summary>
    public void SelfDeactivate()
    {
        transform.gameObject.GetComponent<Button>().Select();
        InactiveSubmenu();
    }

    IEnumerator WaitForSelect()
    {
        while(active)
        {
            // Each cancel press fires "listSelected" and then "changeMenu", and reselects the row.
            if(Input_Master.instance.GetCancelButton())
            {
                EventManager.TriggerEvent("listSelected");

                EventManager.TriggerEvent("changeMenu");
                gameObject.GetComponent<Button>().Select();
            }

            yield return null;
        }
    }

    void SetColour(Image img, Color col)
    {
        img.color = col;
    }

    void SetColour(Text txt, Color col)
    {
        txt.color = col;
    }
    #endregion
}

/// <summary>
/// A concrete, serializable subclass of UnityEvent&lt;float&gt;, used as the type of floatEvent.
/// </summary>
[System.Serializable]
public class FloatUnityEvent : UnityEvent<float> { }
