/*
 * Holds inspector references to menu UI pieces; Start, LoginWrapper and connectionAnimation have
 * empty bodies, so calling them does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuUI_Interface : MonoBehaviour
{
    public UI_Animation_System UIAnimationSystem;

    public GameObject loadIcon;
    public GameObject connectionBG;
    public GameObject connectionLogoRing;
    public GameObject darkGod;
    public GameObject LightGod;
    public Slideing_UI playerInfoUI;
    public void Start()
    {
        
    }

    public void LoginWrapper()
    {
        
    }

    public void connectionAnimation()
    {

    }
}
