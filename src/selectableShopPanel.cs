/*
 * A shop entry that turns gold when selected or hovered and black when deselected or left,
 * reporting its index to the owning StorePanel each time. Clicks go to one of two open calls on
 * that panel. Init must run first, since it sets parent and Index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class selectableShopPanel : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    bool select;
    StorePanel parent;
    int Index;
    public void Init(StorePanel p, int i)
    {
        try
        {
            // Removing the listener before adding it keeps repeated Init calls from stacking click
            // handlers.
            GetComponent<Button>().onClick.RemoveListener(OnClick);
        }
        catch { }
        GetComponent<Button>().onClick.AddListener(OnClick);
        parent = p; 
        Index = i;
    }

    public void OnSelect(BaseEventData eventData)
    {

        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {

        Unhighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Unhighlight();
    }

    void Highlight()
    {
        Color col;
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        gameObject.GetComponent<Image>().color = col;
        parent.OnSelected(Index);
    }

    void Unhighlight()
    {
        gameObject.GetComponent<Image>().color = Color.black;
        parent.OnDeselected(Index);
    }

    public void OnClick()
    {
        // Index 0 opens item 1, and any other index opens item 2.
        if(Index == 0)
        {
            parent.OpenItem1();
        }
        else
        {
            parent.OpenItem2();
        }
    }

}
