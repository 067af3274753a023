using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// One log entry; fades between 1 and 0.7 opacity with its arrow shown on selection.
/// </summary>
public class UI_Story_Log_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField]
    private TextMeshProUGUI charName;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private CanvasGroup arrow;

    //Need to find parent to center the selection
    private ScrollRectEnsureVisible visibilityParent;

    /// <summary>
    /// The parent must be stored before the button listener is added, because DirectSelect reads
    /// it.
    /// </summary>
    public void Init(string name, string description, ScrollRectEnsureVisible parent)
    {
        //Pass over reference first
        visibilityParent = parent;

        //Set strings
        charName.text = name;
        this.description.text = description;

        //Add onclick listener for direct selections
        gameObject.GetComponent<Button>().onClick.AddListener(DirectSelect);

    }





    /// <summary>
    /// Sound plays only for event-system selection, not pointer hover.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Passby_SubTab_Play", 0, -1);
        ActiveAnim();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        InactiveAnimn();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ActiveAnim();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        InactiveAnimn();
    }




    private void ActiveAnim()
    {
        // Cancelling first stops an unfinished fade from fighting the new one.
        LeanTween.cancel(gameObject);
        //Flash Opacity
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();

        //Flash Arrow
        LeanTween.cancel(arrow.gameObject);
        LeanTween.alphaCanvas(arrow, 1f, 0.3f).setEaseOutExpo();

    }

    private void InactiveAnimn()
    {
        //Flash Opacity
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.7f, 0.3f).setEaseOutExpo();

        //Flash Arrow
        LeanTween.cancel(arrow.gameObject);
        LeanTween.alphaCanvas(arrow, 0f, 0.3f).setEaseOutExpo();
    }


    //Only used for mouse
    public void DirectSelect()
    {
        //Manually set center parent as this are not set by the event system
        //But as of the new system, is required for scroll
        if (visibilityParent != null)
        {
            // Relies on the hierarchy entry → layout → viewport → UI_Story_Log; a different
            // nesting makes the lookup fail.
            visibilityParent.CenterOnItem(gameObject.GetComponent<RectTransform>());

            //Also update the the log list script selection index
            gameObject.transform.parent.parent.parent.GetComponent<UI_Story_Log>().SelectionIndex = gameObject.transform.GetSiblingIndex();
        }
        //Anim
        ActiveAnim();
    }

    //First Load
    public void Make_Selected()
    {
        // Select goes first so the event-system selection also matches the keyboard index set
        // here.
        gameObject.GetComponent<Button>().Select();
        ActiveAnim();
        DirectSelect();
    }

}
