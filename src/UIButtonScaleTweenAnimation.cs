/*
 * Gives a UI element a scale response: it grows to 1.05 on hover or selection, returns to 1 on
 * exit or deselection, and on a click pulses down to 0.98 and back. Only one scale tween runs at a
 * time, because each new one cancels the one recorded in tweenID. The click pulse is hooked
 * through both the Button's onClick and the pointer click handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/* Allows a UI element to scale when hovered and clicked */
public class UIButtonScaleTweenAnimation : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

    // Private
    private bool isSelection = false;
    /// <summary>
    /// Stays -1 until the first tween starts, so cancel is skipped before then.
    /// </summary>
    private int tweenID = -1;

    void Start() {
        // Removing before adding keeps ButtonHit registered once. The catch blocks absorb the
        // exception raised when there is no Button component.
        try {
            GetComponent<Button>().onClick.RemoveListener(ButtonHit);
        }
        catch {
           //Ok to do nothing
        }
        try {
            GetComponent<Button>().onClick.AddListener(ButtonHit);
        }
        catch {
            //Ok to do nothing
        }
    }

    #region UI Interfaces

    public void OnSelect(BaseEventData eventData) {
        Highlight();
        isSelection = true;
    }

    public void OnDeselect(BaseEventData eventData) {
        UnHighlight();
        isSelection = false;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData) {
        UnHighlight();
    }

    public void OnPointerClick(PointerEventData eventData) {
        ButtonHit();
    }

    #endregion

    #region Private Methods

    private void Highlight() {
        try {
            GetComponent<Button>().onClick.RemoveListener(ButtonHit);
        }
        catch {
            //Ok to do nothing
        }

        // Re-registered on every highlight, with the removal above avoiding duplicates. Unlike
        // Start, this line throws if there is no Button.
        GetComponent<Button>().onClick.AddListener(ButtonHit);

        // Cancels any animations on the button
        if (tweenID != -1) {
            LeanTween.cancel(tweenID);
        }

        // Animation
        tweenID = LeanTween.scale(gameObject, new Vector3(1.05f, 1.05f, 1.05f), 0.5f).setEaseOutExpo().id;
    }

    private void UnHighlight() {
        // Cancels any animations on the button
        if (tweenID != -1) {
            LeanTween.cancel(tweenID);
        }

        // Animation
        tweenID = LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo().id;
    }

    private void ButtonHit() {
        if (tweenID != -1) {
            LeanTween.cancel(tweenID);
        }
        // ButtonReturn runs when the 0.05 s press finishes, so a full click animation takes 0.1 s.
        tweenID = LeanTween.scale(gameObject, new Vector3(0.98f, 0.98f, 0.98f), 0.05f).setEaseOutExpo().setOnComplete(ButtonReturn).id;
    }

    private void ButtonReturn() {
        if (tweenID != -1) {
            LeanTween.cancel(tweenID);
        }
        tweenID = LeanTween.scale(gameObject, Vector3.one, 0.05f).setEaseOutExpo().id;
    }

    #endregion
}
