/*
 * Stores each camera that carries this component in one of two static slots chosen by its
 * inspector type. Other code then reaches the UI or scene camera through GetUICam and GetSceneCam.
 */
using UnityEngine;
public class CameraManager : MonoBehaviour
{
    public static Camera UICamera;
    public static Camera SceneCamera;

    public cameraType type;     //To participate in a specific event, please select the option type in inspector
    public enum cameraType
    {
        UI,
        Scene
    }

    private void Awake()
    {

        // Each Awake overwrites its slot, so when several cameras share a type, the last one to
        // wake is kept.
        if (type == cameraType.UI)
        {
            UICamera = gameObject.GetComponent<Camera>();
        }
        else
        {
            SceneCamera = gameObject.GetComponent<Camera>();
        }
    }

    /// <summary>
    /// Logs an error and returns null when no UI camera has registered.
    /// </summary>
    public static Camera GetUICam()
    {
        if (UICamera != null)
        {
            return UICamera;
        }

        Debug.LogError("UI camera requested but no UI camera is present in the scene");
        return null;
    }

    public static Camera GetSceneCam()
    {
        if (SceneCamera != null)
        {
            return SceneCamera;
        }

        Debug.LogError("Scene camera requested but no UI camera is present in the scene");
        return null;
    }
}
