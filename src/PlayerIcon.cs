/*
 * Turns a glow object on while the pointer is over this UI element and off when it leaves. Start
 * also fetches the main camera's PlayerAction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject glow;
    public PlayerAction action;

    public void Start()
    {
        action = Camera.main.GetComponent<PlayerAction>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        glow.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        glow.SetActive(false);
    }
}
