/*
 * Animates a summon button's scale with LeanTween tweens on its RectTransform in response to
 * hover, keyboard or controller selection, and clicks. Entering or selecting grows it to 1.1 on X
 * and Y, and exiting or deselecting returns it to 1. Each handler first cancels the tweens running
 * on the object, so a new scale never competes with an older one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UI_Mat_Summon_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    //=======================================INFO==============================================
    private int variationID;
    private int energy;

    bool isMoused;
    bool isSelected;
    bool highlited;

    // Start is called before the first frame update
    public void Start()
    {
        // Registers OnClick with the sibling Button at runtime, so the object needs a Button
        // component or this line throws.
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;

        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutExpo();
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;

        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutExpo();
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;

        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutExpo();
    }
    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;

        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutExpo();
    }

    /// <summary>
    /// Plays an FMOD sound event and pulses the button. It eases back to normal size, and on
    /// completion it grows to 1.1 again, so it ends at the highlighted size after a click.
    /// </summary>
    public void OnClick()
    {
        LeanTween.cancel(gameObject);
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_OpenSummon", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutExpo().setOnComplete(() => {
            LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutExpo();
        });
    }
}
