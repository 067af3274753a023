/*
 * Each frame, the button's child Text shows the event name of Core_Hook_System's current game
 * state. ForwardState steps the state index up by one until 6, then wraps 6 back to 2.
 */
using UnityEngine;

public class ChangeStateButton : MonoBehaviour
{
    public GameObject coreLoop;
    void Update()
    {
        int i = coreLoop.GetComponent<Core_Hook_System>().CurrentGameState.value;
        gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = coreLoop.GetComponent<Core_Hook_System>().gameStatesList[i].eventName;
    }

    public void ForwardState()
    {
        int i = coreLoop.GetComponent<Core_Hook_System>().CurrentGameState.value;
        if (i < 6)
        { 
            coreLoop.GetComponent<Core_Hook_System>().changeState(i + 1);
        }
        else if (i == 6)
        {
            coreLoop.GetComponent<Core_Hook_System>().changeState(2);
        }
    }
}
