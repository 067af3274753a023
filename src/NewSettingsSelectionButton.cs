/*
 * Drives one text option inside a settings selection list: the label turns black while selected
 * and fades back when deselected. A clicked option stays locked at higher opacity until another
 * option is clicked, which is signalled through the shared "listSelected" event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using TMPro;
using UnityEngine.Localization.Settings;
using FMODUnity;

public class NewSettingsSelectionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{

    private bool isMoused;
    private bool isSelected;

    private bool colourLock;

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
        if (gameObject.GetComponent<Button>().interactable == true)
        {
            gameObject.GetComponent<TextMeshProUGUI>().color = Color.black;
        }
    }

    /// <summary>
    /// Waits one frame, then clicks the button only if the pointer is not over it.
    /// </summary>
    private IEnumerator WaitToInvoke()
    {
        yield return null;
        if (!isMoused)
        {
            gameObject.GetComponent<Button>().onClick.Invoke();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if (gameObject.GetComponent<Button>().interactable == true)
        {
            // Deselected text is black at 0.9 alpha if this is the clicked option, otherwise at
            // 0.5.
            Color c = Color.black;
            if (colourLock == true)
            {
                c.a = 0.9f;
            }
            else
            {
                c.a = 0.5f;
            }
            gameObject.GetComponent<TextMeshProUGUI>().color = c;
        }
    }



    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
    }

    /// <summary>
    /// Broadcasts "listSelected" before subscribing, so the broadcast resets the previously clicked
    /// option but not this one; this option then waits for the next broadcast.
    /// </summary>
    public void OnClick()
    {
        colourLock = true;
        AudioControlSystem.SFXSwitchBoard("ProfileIcon_Select", "Menu");
        EventManager.TriggerEvent("listSelected");
        EventManager.StartListening("listSelected", ResetColourLock);
        gameObject.GetComponent<TextMeshProUGUI>().color = Color.black;
    }

    private void ResetColourLock()
    {
        // Unsubscribes first so each click's lock is released only once.
        EventManager.StopListening("listSelected", ResetColourLock);
        Color c = gameObject.GetComponent<TextMeshProUGUI>().color;
        c.a = 0.5f;
        gameObject.GetComponent<TextMeshProUGUI>().color = c;
        colourLock = false;
    }

    private void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }
}
