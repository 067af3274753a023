/*
 * Tracks hover and selection for one card button and plays its highlight. On select, if the Button
 * is still enabled, the outline and arrow fade in, the outline, shadow and mask grow to 1.1, and a
 * nonzero variation asks the UI_Trial_Sulpicius three parents up to show its tooltip. Deselect
 * reverses this and hides the tooltip; UI_Trial_Sulpicius also calls it directly when a card is
 * taken.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_Trial_Sulpicius_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    bool isMoused;
    /// <summary>
    /// Lets the select sound play only on a change from unselected to selected.
    /// </summary>
    bool isSelected;
    [SerializeField]
    CanvasGroup outline;
    [SerializeField]
    CanvasGroup arrow;
    [SerializeField]
    GameObject shadow;
    [SerializeField]
    GameObject mask;

    /// <summary>
    /// Set by UI_Trial_Sulpicius from the spell's UI ID; 0 means no tooltip on select.
    /// </summary>
    public int variation;

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!isSelected)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_ProfileIcon_Select_Play", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        isSelected = true;
        // A taken card has its Button disabled, so it gets no highlight, tooltip or pass-by sound,
        // though isSelected is still set.
        if (gameObject.GetComponent<Button>().enabled == true)
        {
            LeanTween.cancel(outline.gameObject);
            LeanTween.cancel(arrow.gameObject);
            LeanTween.cancel(shadow.gameObject);
            LeanTween.cancel(mask.gameObject);

            LeanTween.alphaCanvas(outline, 1, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(arrow, 1, 0.3f).setEaseOutExpo();
            LeanTween.scale(outline.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
            LeanTween.scale(shadow.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
            LeanTween.scale(mask.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();

            if (variation != 0)
            {
                gameObject.transform.parent.parent.parent.GetComponent<UI_Trial_Sulpicius>().Show_Tooltip(variation);
            }
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_PassbyCard_Play", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Deselect();
    }

    public void Deselect()
    {
        isSelected = false;
        // Cancelling first stops a running select tween from overriding the return to normal.
        LeanTween.cancel(outline.gameObject);
        LeanTween.cancel(arrow.gameObject);
        LeanTween.cancel(shadow.gameObject);
        LeanTween.cancel(mask.gameObject);

        LeanTween.alphaCanvas(outline, 0, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(arrow, 0, 0.3f).setEaseOutExpo();
        LeanTween.scale(outline.GetComponent<RectTransform>(), new Vector3(1, 1, 1), 0.5f).setEaseOutExpo();
        LeanTween.scale(shadow.GetComponent<RectTransform>(), new Vector3(1, 1, 1), 0.5f).setEaseOutExpo();
        LeanTween.scale(mask.GetComponent<RectTransform>(), new Vector3(1, 1, 1), 0.5f).setEaseOutExpo();

        // The panel is found three parents up, so the card must sit exactly that deep below it.
        gameObject.transform.parent.parent.parent.GetComponent<UI_Trial_Sulpicius>().Hide_Tooltip();
    }
}
