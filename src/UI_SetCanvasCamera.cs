/*
 * On Awake and on each enable, gives the Canvas the main camera when none is assigned, but only if
 * SetMain is set.
 */
using UnityEngine;

public class UI_SetCanvasCamera : MonoBehaviour
{
    public bool SetMain;

    void Awake()
    {
        if (gameObject.GetComponent<Canvas>().worldCamera == null)
        {
            SetCanvasCam();
        }
    }

    void OnEnable()
    {
        if (gameObject.GetComponent<Canvas>().worldCamera == null)
        {
            SetCanvasCam();
        }
    }

    public void SetCanvasCam()
    {
        if (SetMain) { gameObject.GetComponent<Canvas>().worldCamera = Camera.main; }
    }
}
