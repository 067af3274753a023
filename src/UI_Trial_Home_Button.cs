/*
 * Gives a menu button hover, selection and click feedback. Pointer enter and UI selection both
 * grow the button to 102% and switch to the highlighted palette, and pointer exit and deselection
 * undo both. A click plays a short press-in and release bounce. Every animation first cancels the
 * tweens running on this game object, so the latest input always decides the final scale. The
 * colours are built in Awake, before any handler uses them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_Trial_Home_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] Image coreImage;
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI subtitle;


    Color black;
    Color whiteAlpha;
    Color yellow;
    Color blackAlpha;


    private void Awake()
    {
        black = Color.black;

        whiteAlpha = Color.white;
        // White at 70% opacity, used for the subtitle in the unhighlighted state.
        whiteAlpha.a = .7f;

        blackAlpha = black;
        // Black at 70% opacity, used for the subtitle while highlighted, when the background turns
        // yellow.
        blackAlpha.a = .7f;

        ColorUtility.TryParseHtmlString("#E9C668", out yellow);
    }


    public void OnSelect(BaseEventData eventData)
    {
        // Clears any running scale tween, including a click bounce, so two tweens never fight over
        // the scale.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1.02f, 1.02f, 1.02f), .5f).setEaseOutExpo();

        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), .5f).setEaseOutExpo();

        Unhighlight();
    }



    public void OnPointerEnter(PointerEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1.02f, 1.02f, 1.02f), .5f).setEaseOutExpo();

        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), .5f).setEaseOutExpo();

        Unhighlight();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ButtonHit();
    }



    void ButtonHit()
    {
        LeanTween.cancel(gameObject);
        // The press shrinks to 0.98 in 0.05 s, and ButtonReturn then restores 1.0 in another 0.05
        // s. It ends at 1.0, not at the 1.02 hover scale.
        LeanTween.scale(gameObject, new Vector3(.98f, .98f, .98f), .05f).setEaseOutExpo().setOnComplete(ButtonReturn);
    }
    void ButtonReturn()
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), .05f).setEaseOutExpo();
    }
    void Highlight()
    {
        // The two palettes swap roles: here the yellow fill sits behind black text, and in
        // Unhighlight black sits behind yellow text.
        coreImage.color = yellow;
        title.color = black;
        subtitle.color = blackAlpha;
    }

    void Unhighlight()
    {
        coreImage.color = black;
        title.color = yellow;
        subtitle.color = whiteAlpha;
    }
}
