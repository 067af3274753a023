/*
 * Makes mouse hover drive the EventSystem selection, and clears a Selectable's hover state when
 * the pointer leaves or the selection moves elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public class HighlightFix : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler {
    public void OnPointerEnter (PointerEventData eventData) {
        // Skipped while the EventSystem is already changing the selection, so no nested selection
        // change starts.
        if (!EventSystem.current.alreadySelecting) {		
		    EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public void OnPointerExit (PointerEventData eventData) {
        // RequireComponent guarantees that GetComponent finds the Selectable here and in
        // OnDeselect.
        GetComponent<Selectable>().OnPointerExit(null);
    }

    public void OnDeselect (BaseEventData eventData) {
        GetComponent<Selectable>().OnPointerExit(null);
    }
}
