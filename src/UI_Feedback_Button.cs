/*
 * Opens the feedback panel from a menu button and fades the button between full and half opacity
 * as focus comes and goes. The moused and selected flags keep the pass-by sound from playing twice
 * when pointer hover and selection happen together.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_Feedback_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    bool moused;
    bool selected;

    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(OpenMenu);
    }

    private void OnEnable()
    {
        // Relocalizes the label each time the object is enabled, not only on first start.
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FEEDBACK_OPEN", transform.GetChild(0).GetComponent<TextMeshProUGUI>());
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        moused = true;
        if (!selected)
        {
            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Passby_Tab_Play");
        }
        Hover();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        moused = false;
        UnHover();
    }

    public void OnSelect(BaseEventData eventData)
    {
        // selected only becomes true when focus arrives without the pointer over the button; it
        // then silences pointer-enter's sound until deselect.
        if (!moused)
        {
            selected = true;
            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Passby_Tab_Play");
        }
        Hover();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        selected = false;
        UnHover();
    }

    private void Hover()
    {
        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1.0f, 0.5f).setEaseOutExpo();
    }

    private void UnHover()
    {
        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
    }

    public async void OpenMenu()
    {
        // Resource_Master loads the prefab before it is instantiated, so the select sound plays
        // only after that load finishes.
        Instantiate(await Resource_Master.Get_GameObject("UI_Feedback")).SetActive(true);

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Select_Tab_Play");
    }
}
