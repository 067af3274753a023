/*
 * Switches the first child canvas between two layouts based on the shared "CanvasScale" float. A
 * zero value makes the scaler match height and shows the grandchild at index 1. Any other value
 * matches width and shows index 0. The layout is applied on Start and again on every OnEnable.
 */
using UnityEngine;

using UnityEngine.UI;

// Controls whether a background should be shown;
// Key name: CanvasScale
public class UI_Camera_Background : MonoBehaviour
{

    public Float_Refrence canvas_scale;
    public bool invert;

    // Apply the background on start;
    void Start()
    {
        Update_Background();
    }

    // Called when set active;
    void OnEnable()
    {
        Update_Background();
    }

    // Changes background status according to screen size and orientation;
    private void Update_Background()
    {
        if (System_Scriptable_Data_Library.instance == null)
        {
            // The data library may not exist yet, so this retries after a tiny tween delay, with
            // no limit on attempts.
            LeanTween.delayedCall(0.001f, Update_Background);
            return;
        }
        else
        {
            canvas_scale = System_Scriptable_Data_Library.instance.Get_Float_Data("CanvasScale");

            float value = canvas_scale.value;

            // Inversion maps 0 to 1 and any other value, such as 0.5, to 0.
            if (invert)
            {
                if (value == 0)
                {
                    value = 1;
                }
                else
                {
                    value = 0;
                }
            }
            
            if (value == 0)
            {
                transform.GetChild(0).GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
                transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                transform.GetChild(0).GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
                transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
            }
        }
    }
}
