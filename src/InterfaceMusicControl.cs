/*
 * Forwards clicks to AudioControlSystem.MusicSwitchBoard; on enable with nameEnable Shop it sets
 * global MenuTransition to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InterfaceMusicControl : MonoBehaviour, IPointerClickHandler
{
    public string type;
    public string nameClick;
    public string nameEnable;
    public List<string> parameters;

    public void OnEnable()
    {
        switch(nameEnable)
        {
            case "Shop":
                AudioControlSystem.MusicSwitchBoard("MenuTransition", "Velocity", new List<string>() { "1" });
                break;
            default:
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The literal Null turns click handling off.
        if(nameClick != "Null")
        {
            AudioControlSystem.MusicSwitchBoard(nameClick, type, parameters);
        }
    }
}
