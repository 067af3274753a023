using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UI_HoverOver_TextPrompt : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public TextMeshProUGUI textObj;
    public bool LeftAlign;              //When the text pops up, is it left or right aligned
    public string textToShow;           //Key in the string table of the text to display when it pops up

    public Vector2 position;            //Anchored position of the text when it pops up

    public void OnPointerExit(PointerEventData eventData)
    {
        //Hide the prompt gameobject
        textObj.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the text object's CanvasGroup and Text_Resrouces; both must be present.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        //Show the prompt gameobject
        this.textObj.gameObject.SetActive(true);

        //Sets the alpha to 0, so the text is invisible while it is loaded and prepared.
        textObj.GetComponent<CanvasGroup>().alpha = 0;

        //Looks up textToShow in the string table and sets the text to it
        textObj.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", textToShow, this.textObj, true);

        //Set the ANCHORED position of the text to be displayed
        this.textObj.GetComponent<RectTransform>().anchoredPosition = position;

        //IF left align is checked in the inspector, set the alignment to left ELSE set it to right

        //Depending on the anchor of the text being displayed (like which corner) and the pivot point (where it rotates around itself) it can actually have no
        //      change, just remember to check this. 
        if (LeftAlign)
            textObj.alignment = TextAlignmentOptions.CaplineLeft;
        else
            textObj.alignment = TextAlignmentOptions.CaplineRight;
    }

    /// <summary>
    /// Clicking hides the prompt, just as leaving does.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        //Hide the prompt gameobject
        textObj.gameObject.SetActive(false);
    }
}
