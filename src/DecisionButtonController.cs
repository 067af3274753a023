/*
 * Controls one option button in a decision list or a pause menu. Hovering or selecting enlarges
 * it, lights its backing image and raises its opacity, and leaving reverses this unless it has
 * been clicked. In decision mode a valid click raises "Selection_" plus its id and then the shared
 * "SelectionMade" event. Every button set up with Init hears that event once and uses it to lock
 * itself, keeping the chosen button lit and fading the rest. In pause mode clicks stop after the
 * sound, and the show and hide callbacks run alongside the animations.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;

public class DecisionButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public bool clicked;
    public bool playSound = true;
    private bool selectable = true;
    private bool selection;
    private string optionName;
    private int id;

    private Color start;
    private Color end;

    private bool isPause;
    private UnityAction show;
    private UnityAction hide;

    private bool pointer;

    private void Start()
    {
        //Set colours
        ColorUtility.TryParseHtmlString("#E2BF68", out start);
        // A six-digit colour parses with full alpha, so end is the opaque highlight and start is
        // the same colour fully transparent.
        end = start;
        start.a = 0f;

        gameObject.transform.GetChild(0).GetComponent<Image>().color = start;
    }

    public void Init(string optionName, int id, bool selectable)
    {
        clicked = false;
        selection = false;
        this.optionName = optionName;
        this.id = id;
        this.selectable = selectable;

        if (selectable)
        {
            gameObject.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = optionName;
        }
        else
        {
            gameObject.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = optionName + " <sprite=33>";
        }
        // Each Init subscribes once, and OnSelectionMade removes the subscription when it fires.
        EventManager.StartListening("SelectionMade", OnSelectionMade);

        // Starts invisible; the parent's fade-in brings it to 0.5, the resting level that
        // Hide_Anim returns to.
        gameObject.GetComponent<CanvasGroup>().alpha = 0f;

        gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
    }

    public void Pause_Init(UnityAction show, UnityAction hide)
    {
        isPause = true;

        this.show = show;
        this.hide = hide;

        clicked = false;
        selection = false;

        gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        // Pause buttons begin at the resting level straight away, with no fade-in.
        gameObject.GetComponent<CanvasGroup>().alpha = 0.5f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointer = false;

        Hide_Anim();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        pointer = true;

        Show_Anim();

    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!isPause)
        {
            // Expects the grandparent to hold a ScrollRectEnsureVisible, which scrolls the list to
            // keep this button centred.
            gameObject.transform.parent.transform.parent.GetComponent<ScrollRectEnsureVisible>().CenterOnItem(GetComponent<RectTransform>());
        }

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Select_Tab_Play");

        Show_Anim();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Hide_Anim();
    }

    public void Show_Anim()
    {
        if (!clicked)
        {
            LeanTween.cancel(gameObject);

            LeanTween.scale(gameObject, new Vector3(1.1f,1.1f,1f), 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            
            LeanTween.value(gameObject, gameObject.transform.GetChild(0).GetComponent<Image>().color, end, 0.5f).setEaseOutExpo().setOnUpdate((Color val) =>
            {
                gameObject.transform.GetChild(0).GetComponent<Image>().color = val;
            });
        }

        // The callback runs whether or not the button has been clicked.
        if (show != null)
        {
            show();
        }
    }

    public void Hide_Anim()
    {
        if (!clicked)
        {
            LeanTween.cancel(gameObject);

            LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();

            LeanTween.value(gameObject, gameObject.transform.GetChild(0).GetComponent<Image>().color, start, 0.5f).setEaseOutExpo().setOnUpdate((Color val) =>
            {
                gameObject.transform.GetChild(0).GetComponent<Image>().color = val;
            });
        }
        else
        {
            // A clicked button is put back to its lit look instead, so losing focus, for example
            // from the deselect in Clicked, leaves the chosen option highlighted.
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

            LeanTween.value(gameObject, gameObject.transform.GetChild(0).GetComponent<Image>().color, end, 0.5f).setEaseOutExpo().setOnUpdate((Color val) =>
            {
                gameObject.transform.GetChild(0).GetComponent<Image>().color = val;
            });
        }

        if (hide != null)
        {
            hide();
        }
    }

    /// <summary>
    /// An unselectable option is never chosen; it plays a refusal sound when sounds are on.
    /// </summary>
    public void Clicked()
    {
        if (playSound)
        {
            if (selectable)
            {
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Decision_Select_Play");
            }
            else
            {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_CardCannotbeUsed3");
                return;
            }
        }
        else if (!selectable)
        {
            return;
        }

        // Pause buttons stop here after the sound and raise no selection events.
        if (isPause)
        {
            return;
        }

        // The per-option event fires before the broadcast, so the listener for this id runs before
        // any button, this one included, handles SelectionMade.
        if (!clicked && !selection)
        {
            clicked = true;
            selection = true;

            EventManager.TriggerEvent("Selection_" + id);
            EventManager.TriggerEvent("SelectionMade");

            LockButton();

            // Clearing the selection triggers OnDeselect, which keeps this button lit because
            // clicked is already set.
            EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
        }
    }

    public void OnSelectionMade()
    {
        // Every button that heard the broadcast is locked, so no second choice can be made from
        // the same list.
        clicked = true;
        LockButton();

        EventManager.StopListening("SelectionMade", OnSelectionMade);

        // selection is true only on the button that was clicked; the others fade to alpha 0, and
        // the clicked one stays enlarged and lit.
        if (!selection)
        {
            LeanTween.cancel(gameObject);

            LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();

            LeanTween.value(gameObject, gameObject.transform.GetChild(0).GetComponent<Image>().color, start, 0.5f).setEaseOutExpo().setOnUpdate((Color val) =>
            {
                gameObject.transform.GetChild(0).GetComponent<Image>().color = val;
            });
        }
        else
        {
            LeanTween.cancel(gameObject);

            LeanTween.scale(gameObject, new Vector3(1.1f,1.1f,1f), 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

            LeanTween.value(gameObject, gameObject.transform.GetChild(0).GetComponent<Image>().color, end, 0.5f).setEaseOutExpo().setOnUpdate((Color val) =>
            {
                gameObject.transform.GetChild(0).GetComponent<Image>().color = val;
            });
        }
    }

    private void LockButton()
    {
        // Stops pointer clicks and keyboard or controller activation while the button stays
        // visible.
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
        gameObject.GetComponent<CanvasGroup>().interactable = false;
    }
}
