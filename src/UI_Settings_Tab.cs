/*
 * Colours a settings tab on or off and keeps one tab active. Hovering or UI selection sets
 * selected and applies the on colours. A click runs the tab's action and broadcasts "tabClicked",
 * so every tab that is not hovered or selected drops its active state; this tab is then marked
 * active. Unhighlight leaves an active tab in its on colours.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UI_Settings_Tab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {

    public Image image;
    public TextMeshProUGUI text;
    public Color offImage;
    public Color onImage;
    public Color offText;
    public Color onText;


    private bool isActive = false;
    private bool selected = false;

    public int index;

    private UnityAction action;

    void Awake() {
        Unhighlight();
        
        // Removing before adding keeps a single Select subscription from this component, since
        // Highlight adds it again on every call.
        try {
            GetComponent<Button>().onClick.RemoveListener(Select);
        }
        catch {}
        GetComponent<Button>().onClick.AddListener(Select);

        Unhighlight();
    }

    void Start() {
        EventManager.StartListening("tabClicked", DeSelect);
    }


    public void Init(int index, UnityAction action) {
        this.index = index;
        this.action = action;
    }

    public void OnPointerExit(PointerEventData eventData) {
        // A tab that still holds EventSystem selection keeps its highlight and selected flag when
        // the pointer leaves.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) return;
        Unhighlight();
        selected = false;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        selected = true;
        Highlight();
    }

    public void OnSelect(BaseEventData eventData) {
        selected = true;
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData) {
        Unhighlight();
        selected = false;
    }

    /// <summary>
    /// tabClicked reaches this tab too, but its DeSelect does nothing because selected is still
    /// true.
    /// </summary>
    public void Select() {
        if (selected) {
            if (action != null) action();
            EventManager.TriggerEvent("tabClicked");
            isActive = true;
            Highlight();
        }
    }

    public void DeSelect() {
        if (selected == false) {
            isActive = false;
            Unhighlight();
        }
    }

    public void Highlight() {
        // Just in case
        try {
            GetComponent<Button>().onClick.RemoveListener(Select);
        }
        catch {}
        GetComponent<Button>().onClick.AddListener(Select);

        image.color = onImage;
        text.color = onText;
    }

    public void Unhighlight() {
        // The active tab keeps its on colours.
        if (isActive) return;
        image.color = offImage;
        text.color = offText;
    }

    void OnDestroy() {
        EventManager.StopListening("tabClicked", DeSelect);
    }
}
