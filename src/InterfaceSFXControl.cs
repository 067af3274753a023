/*
 * Plays UI sound effects for pointer enter and exit, selection and clicks through
 * AudioControlSystem.SFXSwitchBoard, using the configured names and type. A name that is empty or
 * the literal Null turns that sound off, and Inactive turns all of them off. PlaySound blocks
 * further sounds for two frames, so hover and select arriving together play once. Clicks also send
 * nameTrigger to ParameterSwitchBoard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//Dont delete it is needed in sound interface oppost to a bacic event system
public class InterfaceSFXControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public bool Inactive = false;
    public string type;
    public string nameExit;
    public string nameEnter;
    public string nameClick;
    public string nameTrigger;
    /// <summary>
    /// Cleared by PlaySound and set again two frames later by PlayDelay.
    /// </summary>
    bool CanPlay = true;

    private void OnEnable()
    {
        // Disabling the object stops PlayDelay, so CanPlay is reset here or it could stay false.
        CanPlay = true;
    }

    private void Start()
    {
        Button btn = gameObject.GetComponent<Button>();
        if (btn != null)
        {
            try
            {
                // Remove then add leaves exactly one OnClick registration.
                btn.onClick.RemoveListener(OnClick);
            }
            catch { }
            btn.onClick.AddListener(OnClick);
        }

        // Adds HighlightFix when missing and logs the object's name.
        if(gameObject.GetComponent<HighlightFix>() == null)
        {
            gameObject.AddComponent<HighlightFix>();
            Debug.Log("Add a HighlightFix component to this button" + gameObject.name);
        }
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        if(nameExit!= "Null" && !string.IsNullOrEmpty(nameExit) && !Inactive)
        {
            PlaySound(nameExit, type);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

        if (nameEnter != "Null" && !string.IsNullOrEmpty(nameEnter) && !Inactive)
        {
            PlaySound(nameEnter, type);
        }
        else if (!Inactive)
        {
            // With no enter sound, hovering re-registers OnClick; remove then add keeps a single
            // registration.
            try
            {
                GetComponent<Button>().onClick.RemoveListener(OnClick);
            }
            catch { }
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

    }
    public void OnSelect(BaseEventData eventData)
    {
        if (nameEnter != "Null" && !string.IsNullOrEmpty(nameEnter) && !Inactive)
        {
            PlaySound(nameEnter, type);
        }
        else if (!Inactive)
        {
            try
            {
                GetComponent<Button>().onClick.RemoveListener(OnClick);
            }
            catch { }
            GetComponent<Button>().onClick.AddListener(OnClick);
        }
    }
    public void OnDeselect(BaseEventData eventData)
    {
        if (nameExit != "Null" && !string.IsNullOrEmpty(nameExit) && !Inactive)
        {
            PlaySound(nameExit, type);
        }
    }
    public void OnClick()
    {
        if (nameClick != "Null" && !string.IsNullOrEmpty(nameClick) && !Inactive)
        {
             PlaySound(nameClick, type);
        }
        // nameTrigger is sent only when a click sound is configured; an empty trigger is ignored
        // by ParameterSwitchBoard.
        if (nameClick != "Null" && !string.IsNullOrEmpty(nameClick) && !Inactive)
        {
            AudioControlSystem.ParameterSwitchBoard(nameTrigger);
        }
    }
    public void ToggleSound()
    {
        AudioControlSystem.SFXSwitchBoard("ProfileIcon_Select", "Menu");
    }
    public void PlaySound(string name, string type)
    {
        // Drops the call if a sound played in the last two frames.
        if (CanPlay)
        {
            AudioControlSystem.SFXSwitchBoard(name, type);
            CanPlay = false;
            StartCoroutine(PlayDelay());
        }
    }
    IEnumerator PlayDelay()
    {
        yield return null;
        yield return null; //a little extra delay to help be cautious
        CanPlay = true;
    }
}
