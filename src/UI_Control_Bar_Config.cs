/*
 * Tells the shared control bar, on Start and on each enable, either to show the title for key or
 * to hide itself. If the bar instance is missing, it retries the same method 0.1 seconds later.
 */
using UnityEngine;

public class UI_Control_Bar_Config : MonoBehaviour
{
    public bool button;
    public bool hideBar;
    public string key;


    void OnEnable()
    {
        if (ControlBarRemaster.instance != null)
        {
            if (!hideBar)
            {
                ControlBarRemaster.instance.DisplayTitle(key);
            }
            else
            {
                ControlBarRemaster.instance.HideBar();
            }
        }
        else
        {
            Debug.LogWarning("Control bar not initalised in time.");
            // Cancelling first leaves at most one pending retry on this object, so a Start retry
            // and an OnEnable retry replace each other. It also stops any other tween on this
            // object.
            LeanTween.cancel(gameObject);
            LeanTween.delayedCall(gameObject, 0.1f, OnEnable);
        }
    }
    void Start()
    {
        if (ControlBarRemaster.instance != null)
        {
            if (!hideBar)
            {
                ControlBarRemaster.instance.DisplayTitle(key);
            }
            else
            {
                ControlBarRemaster.instance.HideBar();
            }
        }
        else
        {
            Debug.LogWarning("Control bar not initalised in time.");
            LeanTween.cancel(gameObject);
            LeanTween.delayedCall(gameObject, 0.1f, Start);
        }
    }
}
