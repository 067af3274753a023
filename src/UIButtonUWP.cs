using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>A notice button: a click runs baseAction.</summary>
public class UIButtonUWP : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent baseAction = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData) => baseAction.Invoke();
}
