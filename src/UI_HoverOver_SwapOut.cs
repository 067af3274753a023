using UnityEngine;
using UnityEngine.EventSystems;


// This script is used to make GameObjects that are attached to display ONLY when you hover over the object it is attached to

public class UI_HoverOver_SwapOut : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject[] ModeA;          //Items in Mode A will be displayed BEFORE you hover  [set to false]

    public GameObject[] ModeB;          //Items in Mode B will be displayed once you hover over [set to true]


    /// <summary>
    /// Mode A is hidden before Mode B is shown, so when an object is in both lists it ends up
    /// visible on hover.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        //When you pointer enter object, disable all the elements in Mode A
        //Then enable all the elements in Mode B
        foreach (GameObject obj in ModeA)
        {
            obj.SetActive(false);
        }
        foreach (GameObject obj in ModeB)
        {
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// The reverse order on exit, so an object in both lists ends up visible again.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        
        //When you point EXIT object, disable all the elements in Mode B
        //Then enable all the elements in Mode A
        foreach (GameObject obj in ModeB)
        {
            obj.SetActive(false);
        }
        foreach (GameObject obj in ModeA)
        {
            obj.SetActive(true);
        }
    }
}
