/*
 * Displays one manual entry as a button with a title, a read/unread colour marker and a localized
 * tag that fades in only when an unread entry is highlighted. Init must run first, since it sets
 * the read flag that Highlight checks. Pointer hover and selection events both route to Highlight
 * and UnHighlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Manual_Entry_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] Image readImg;
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI readTag;
    string value;

    /// <summary>
    /// Stays false until Init runs.
    /// </summary>
    bool read = false;

    public void Init(string text,bool read,string value)
    {
        this.value = value;
        this.read = read;
        // SetReadStatus only recolours the image and leaves the read field unchanged, so calling
        // it alone later does not change whether Highlight shows the tag.
        SetReadStatus(read);
        title.text = text;

        GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "MANUAL_NEW", readTag, false);
    }

    public void SetReadStatus(bool read)
    {
        Color c;
        if (read == true)
        {
            c = Color.black;
            c.a = 0.5f;
            readImg.color = c;
        }
        else
        {
            ColorUtility.TryParseHtmlString("#E9C668", out c);
            readImg.color = c;
        }
    }

    public void OnPointerExit(PointerEventData eventData) 
    {
        UnHighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Highlighting the new button
        Highlight();
    }

    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        UnHighlight();
    }

    public void Highlight()
    {
        Color c;
        ColorUtility.TryParseHtmlString("#E9C668", out c);
        gameObject.GetComponent<Image>().color = c;

        title.color = Color.black;

        if (read == false)
        {
            // Cancelling first stops an earlier fade from still changing the alpha when quick
            // enter and exit events overlap.
            LeanTween.cancel(readTag.gameObject);
            LeanTween.alphaCanvas(readTag.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(readTag.gameObject);
            LeanTween.alphaCanvas(readTag.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setEaseOutExpo();
        }
    }

    public void UnHighlight()
    {
        title.color = Color.white;

        gameObject.GetComponent<Image>().color = Color.black;

        LeanTween.cancel(readTag.gameObject);
        // Unhighlighted entries always hide the tag, whether read or not.
        LeanTween.alphaCanvas(readTag.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setEaseOutExpo();
    }
}
