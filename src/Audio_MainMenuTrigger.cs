/*
 * Starts the "main" menu music transition each time this object is enabled.
 */
using UnityEngine;

public class Audio_MainMenuTrigger : MonoBehaviour
{
    private void OnEnable()
    {
        AudioControlSystem.MainMenuTransitionInitializer("main");
    }
}
