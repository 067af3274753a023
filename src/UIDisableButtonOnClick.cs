/*
 * Makes a button usable once per activation: a left click turns interactable off, and enabling the
 * object again turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class UIDisableButtonOnClick : MonoBehaviour, IPointerClickHandler {

    private void OnEnable() {
        gameObject.GetComponent<Button>().interactable = true;
    }
    public void OnPointerClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            gameObject.GetComponent<Button>().interactable = false;
        }
    }
}
