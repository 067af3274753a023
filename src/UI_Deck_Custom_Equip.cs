/*
 * Colours an equip button on hover or selection: the highlight colour sets the button background
 * and turns its first two text children black, and the reverse restores a black background with
 * white text. It needs TextMeshProUGUI on children 0 and 1.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_Deck_Custom_Equip : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    #region Mouse Events
    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        UnHighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UnHighlight();
    }
    #endregion

    /// <summary>
    /// The colour is parsed on each call, so nothing is cached between highlights.
    /// </summary>
    private void Highlight()
    {
        Color textYellow; ColorUtility.TryParseHtmlString("#E9C668", out textYellow);

        GetComponent<Image>().color = textYellow;
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
    }

    private void UnHighlight()
    {
        GetComponent<Image>().color = Color.black;
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.white;
    }
}
