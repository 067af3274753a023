/*
 * Fits the camera viewport to a 16:9 reference by letterboxing or pillarboxing, redoes this when
 * the window size changes, and sets antialiasing from a saved setting. With nonStandardRes,
 * aspects from 4:3 to 16:9 fill the screen, others are fitted to the nearer limit, and
 * canvas_scale reports 0 or 1 for the result.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CameraAspect : MonoBehaviour
{
    public bool nonStandardRes;
    /// <summary>
    /// Set to 1 when pillarboxed under nonStandardRes, otherwise 0; untouched without
    /// nonStandardRes.
    /// </summary>
    public Float_Refrence canvas_scale;
    private int width;
    private int  height;


    // Use this for initialization
    private void Awake()
    {
        UpdateAspect();
        width = Screen.width;
        height = Screen.height;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            UpdateAspect();
        }

        // Polled each frame; a size change recomputes the viewport and broadcasts
        // ResolutionChanged.
        if (width != Screen.width || height != Screen.height)
        {
            width = Screen.width;
            height = Screen.height;
            UpdateAspect();
            EventManager.TriggerEvent("ResolutionChanged");
        }
    }

    public void UpdateAspect()
    {
        float widthStandard = 16f / 9f;
        float widthLimitation = 16f / 9f;
        float heightLimitation = 4f / 3f;

        float windowAspect = (float)Screen.width / (float)Screen.height;
        // Example: 1920x1200 gives 1.6 / 1.778 = 0.9, so the viewport is full width, 0.9 high and
        // raised 0.05 from the bottom.
        float scaleheight = windowAspect / widthStandard;

        if (nonStandardRes)
        {
            // Compared rounded to 3 decimals; inside the range the reference equals the window, so
            // scaleheight is 1 and the camera fills the screen.
            if (Math.Round(windowAspect, 3) >= Math.Round(heightLimitation, 3) && Math.Round(windowAspect, 3) <= Math.Round(widthLimitation, 3))
            {
                widthStandard = windowAspect;
                canvas_scale.value = (float)0;
                scaleheight = windowAspect / widthStandard;
            }
            else
            {
                float upScale = Math.Abs(windowAspect - widthLimitation);
                float lowScale = Math.Abs(windowAspect - heightLimitation);

                // Otherwise the nearer limit becomes the reference: 21:9 (about 2.333) picks 16:9
                // and is pillarboxed to width about 0.762 with canvas_scale 1; 5:4 picks 4:3 and
                // is letterboxed to height 0.9375 with canvas_scale 0.
                if (upScale == lowScale)
                {
                    widthStandard = 0;
                }
                else if (upScale < lowScale)
                {
                    widthStandard = widthLimitation;
                }
                else
                {
                    widthStandard = heightLimitation;
                }
                scaleheight = windowAspect / widthStandard;
                if (scaleheight < 1f)
                {
                    canvas_scale.value = (float)0;
                }
                else
                {
                    canvas_scale.value = (float)1;
                }
                
            }
        }
       
        
        Camera cam = GetComponent<Camera>();
        if (scaleheight < 1f)
        {
            Rect rect = cam.rect;
            rect.width = 1f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1f - scaleheight) / 2f;
            cam.rect = rect;
        }
        else
        {

            float scalewidth = 1f / scaleheight;
            Rect rect = cam.rect;
            rect.width = scalewidth;
            rect.height = 1f;
            rect.x = (1f - scalewidth) / 2f;
            rect.y = 0;
            cam.rect = rect;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        if (EventManager.instance != null)
        {
            EventManager.StartListening("UpdateAA", UpdateAA);
        }

        // Applied once at start even when no EventManager exists to listen.
        UpdateAA();
    }

    private void OnDestroy()
    {
        EventManager.StopListening("UpdateAA", UpdateAA);
    }
    private void UpdateAA()
    {
        // SETTING_AA value 1 selects SMAA and any other value none; without the library or the
        // setting the camera is left unchanged.
        if (System_Scriptable_Data_Library.instance != null)
        {
            SettingsObj aa = System_Scriptable_Data_Library.instance.UI_LocalSave.GetSetting("SETTING_AA");

            if (aa != null)
            {
                if (aa.value == 1)
                {
                    GetComponent<UniversalAdditionalCameraData>().antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                }
                else
                {
                    GetComponent<UniversalAdditionalCameraData>().antialiasing = AntialiasingMode.None;
                }
            }
        }
        
    }
}
