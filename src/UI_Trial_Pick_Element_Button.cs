using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One element slot of the pick screen (UI_Trial_Pick, children of elementParent). A click counts
/// one pick on the pick screen as an element selection, then runs the action given to Init.
/// </summary>
public class UI_Trial_Pick_Element_Button : MonoBehaviour
{
    public UI_Trial_Pick.elements element;
    public UnityEvent OnClickEvent = new UnityEvent();
    private UI_Trial_Pick pick_parent;
    private bool isActive;

    public void Init(UI_Trial_Pick.elements element, UI_Trial_Pick p)
    {
        this.element = element;
        pick_parent = p;
        isActive = true;
        OnClickEvent.RemoveAllListeners();
    }

    public void Init(UI_Trial_Pick.elements element, UI_Trial_Pick p, UnityAction clickAction)
    {
        Init(element, p);
        OnClickEvent.AddListener(clickAction);
    }

    public void OnClick()
    {
        if (!isActive || pick_parent.picksLeft <= 0)
        {
            return;
        }
        pick_parent.PerformFunction(-1, 0, UI_Trial_Distribute_Cards_Button.highlightType.none, UI_Trial_Distribute_Cards_Button.selectionFunction.select, UI_Trial_Pick.selectionType.element);
        OnClickEvent.Invoke();
    }
}
