using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


// This script is used to make objects highlight when the player hovers over them. Takes 4 colour values
/*
 * BaseColor: The colour of the image element BEFORE the element is hovered over or selected
 * BaseSecond: The colour of the text element BEFORE the element is hovered over or selected
 * AlternativeColor: The colour of the image element AFTER the element is hovered over or selected
 * AlternativeSecond: The colour of the text element AFTER the element is hovered over or selected
 * */
public class UI_HoverOver_ColorShift : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    public Image CoreImage;                        //These are the core image and text that are being changed. Can just use 1, so just use CoreImage and CoreText instead.
    public Image ContentImage;
    public TextMeshProUGUI CoreText;
    public Color BaseColor;
    public Color BaseSecond;
    public Color AlternativecColor;                //This is what the image changes colour into when you hover over or select the element
    public Color AlternativeSecond;                 //This is what text changes into when you hover/select over the element.

    [Header("Hover Image Extention")]
    public Image hoverImage;                       // Optional image that is recoloured and scaled on hover
    public Color BaseHoverCol;
    public Color AlternativeHoverColour;


    // Initial button setup
    void Start()
    {
        // Removes before adding, so setup never leaves a duplicate Select listener.
        try
        {
            GetComponent<Button>().onClick.RemoveListener(Select);
        }
        catch
        {
        }
        GetComponent<Button>().onClick.AddListener(Select);                                              // Add new event listening for our buttons
        Unhighlight();
    }

    // Hover over
    #region Mouse and Hover Over
    public void OnPointerExit(PointerEventData eventData)
    {
        Unhighlight();
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
    #endregion 

    // Selection
    #region Selection
    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
    }
    public void OnDeselect(BaseEventData eventData)
    {
        Unhighlight();
    }
    #endregion

    /// <summary>
    /// -1 means no scale tween has been started yet.
    /// </summary>
    private int hoverScale = -1;

    // Highlight our object
    private void Highlight()
    {
        try
        {
            GetComponent<Button>().onClick.RemoveListener(Select);                                       // Remove our listener
        }
        catch
        {
            // Catch if non exists
        }
        GetComponent<Button>().onClick.AddListener(Select);                                              // Add new event listening for our buttons
        if (CoreImage != null)
            CoreImage.color = AlternativecColor;                                                        // Change the Colour
        if (CoreText != null)
            CoreText.color = AlternativeSecond;                                                         // Change the Text's colour

        // Plain
        if (ContentImage != null)
            ContentImage.color = AlternativeSecond;

        if (hoverImage != null)
        {
            hoverImage.color = AlternativeHoverColour;
            // The running scale tween is stopped so the hover and unhover tweens do not fight.
            if (hoverScale != -1)
                LeanTween.cancel(hoverScale);
            // Grows the hover image to 1.2 in x and y over 0.5 seconds.
            hoverScale = LeanTween.scale(hoverImage.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1.0f), 0.5F).setEaseOutExpo().id;
        }

    }
    // Unhighlight
    private void Unhighlight()
    {
        if (CoreText != null)
            CoreText.color = BaseSecond;

        // Plain
        if (ContentImage != null)
            ContentImage.color = BaseSecond;

        // Button
        if (CoreImage != null)
            CoreImage.color = BaseColor;

        // Panel
        if (hoverImage != null)
        {
            hoverImage.color = BaseHoverCol;
            if (hoverScale != -1)
                LeanTween.cancel(hoverScale);
            // Shrinks the hover image back to normal size.
            hoverScale = LeanTween.scale(hoverImage.GetComponent<RectTransform>(), Vector3.one, 0.5F).setEaseOutExpo().id;
        }

    }

    // Logic
    void Select()
    {

    }
}
