/*
 * Localizes a deck-menu option's text on start and swaps its colors and icon scale whenever it
 * gains or loses focus, from either the pointer or the event system. Select and pointer-enter both
 * go to Highlight, and deselect and pointer-exit both go to Unhighlight. The two styles are exact
 * opposites, kept together in one pair of methods.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_Deck_Option_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image icon;
    public TextMeshProUGUI title;
    public TextMeshProUGUI subtitle;
    public TextMeshProUGUI extra;

    [Header("Values")]
    public string titleKey;
    public string subtitleKey;
    public string extraKey;

    void Start()
    {
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", titleKey, title);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", subtitleKey, subtitle);

        // extra is optional; only the title and subtitle labels have to be assigned.
        if (extra != null)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", extraKey, extra);
        }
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

    private void Highlight()
    {
        Color col;
        // The parsed highlight color becomes the button background here, while Unhighlight gives
        // the same color to the title and icon instead.
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        gameObject.GetComponent<Image>().color = col;
        title.color = Color.black;

        // One black color is reused: alpha 0.8 for the subtitle and extra, then lowered to 0.25
        // for the icon.
        Color newCol = Color.black;
        newCol.a = 0.8f;
        subtitle.color = newCol;

        if (extra != null)
        {
            extra.color = newCol;
        }

        newCol.a = 0.25f;
        icon.color = newCol;

        // Cancelling first stops a half-finished grow or shrink from fighting the new 0.5 second
        // scale tween.
        LeanTween.cancel(icon.gameObject);
        LeanTween.scale(icon.GetComponent<RectTransform>(), new Vector3(1.3f, 1.3f, 1.0f), 0.5f).setEaseOutExpo();
    }

    private void Unhighlight()
    {
        gameObject.GetComponent<Image>().color = Color.black;
        subtitle.color = Color.white;

        if (extra != null)
        {
            extra.color = Color.white;
        }

        Color col;
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        title.color = col;

        icon.color = col;

        LeanTween.cancel(icon.gameObject);
        LeanTween.scale(icon.GetComponent<RectTransform>(), new Vector3(1.0f, 1.0f, 1.0f), 0.5f).setEaseOutExpo();
    }
}
