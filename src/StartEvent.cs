using UnityEngine;
using UnityEngine.Events;

public class StartEvent : MonoBehaviour
{
    // Invokes the event in Start, so it runs after every Awake has finished and the objects are set up.
    public UnityEvent startEvent;
    void Start()
    {
        try
        {
            // An exception from one listener is logged, and the listeners after it do not run.
            startEvent?.Invoke();
        }catch(System.Exception e)
        {
            Debug.LogError("Something went wrong in start: " + e);
        }
    }
}
