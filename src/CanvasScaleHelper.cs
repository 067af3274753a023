/*
 * Sets the CanvasScaler's width-or-height match on this object from the shared "CanvasScale"
 * float. It refreshes on start, on each enable and on every "ResolutionChanged" event.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScaleHelper : MonoBehaviour
{

    public Float_Refrence canvas_scale;

    public bool invert;

    void Start()
    {
        UpdateScaler();
        EventManager.StartListening("ResolutionChanged", UpdateScaler);

    }

    private void OnEnable()
    {
        UpdateScaler();
    }

    private void OnDestroy()
    {
        EventManager.StopListening("ResolutionChanged", UpdateScaler);
    }

    public void UpdateScaler()
    {
        // The data library may not exist yet, so the method reschedules itself with a very short
        // delayed call and retries until it does.
        if (System_Scriptable_Data_Library.instance == null)
        {
            LeanTween.delayedCall(0.001f, UpdateScaler);
            return;
        }

        canvas_scale = System_Scriptable_Data_Library.instance.Get_Float_Data("CanvasScale");

        CanvasScaler scaler;
        TryGetComponent(out scaler);

        if (scaler != null)
        {
            if (!invert)
            {
                scaler.matchWidthOrHeight = canvas_scale.value;
            }
            else
            {
                // Inverted mode maps exactly 0 to 1 and every other value to 0; for example, 0.5
                // gives 0.
                if(canvas_scale.value == 0)
                    scaler.matchWidthOrHeight = 1;
                else
                    scaler.matchWidthOrHeight = 0;
            }
        }
        else
        {
            Debug.LogWarning("Canvas Scale Helper script attached to a game object without a canvas scaler." + gameObject.name);
            // Removes only this component, and its OnDestroy then stops listening for resolution
            // changes.
            Destroy(this);
        }
    }
}
