/*
 * Shows the outline and arrow objects while the pointer is over this UI element and hides both
 * when it leaves, using the EventSystem's pointer enter and exit callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_CardMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{   
    public GameObject outline;
    public GameObject arrow;

    public void OnPointerEnter(PointerEventData eventData)
    {
        outline.SetActive(true);
        arrow.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        outline.SetActive(false);
        arrow.SetActive(false);
    }

}
