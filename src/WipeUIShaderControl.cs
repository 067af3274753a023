/*
 * Animates a wipe on a UI Image through its own material copy. The coroutine sets _UpDown and
 * _FadePow once, then updates _Wipe and _InvertWipe each frame until its timer passes 1.5. Start
 * must run first to create the material copy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(Image))]
public class WipeUIShaderControl : MonoBehaviour
{
    Image img;

    [Header("RUNTIME: Right click on this script and select (WipeIn) or (WipeOut)")]
    [Tooltip("false: left to right | true right to left")]
    public bool changeWipeDirection;
    [Space]
    [Range(0.1f, 10f)]
    public float speed = 1;

    public bool upAndDown;

    [Range(1, 5)]
    public float alphaScale = 3;

    [Header("do not touch")]
    public Material mat;

    public void Start()
    {
        img = GetComponent<Image>();
        img.material = new Material(mat);
    }

    [ContextMenu("WipeIn")]
    public void DoWipeIn()
    {
        StartCoroutine(DoWipe_c(true));
    }

    [ContextMenu("WipeOut")]
    public void DoWipeOut()
    {
        StartCoroutine(DoWipe_c(false));
    }

    IEnumerator DoWipe_c(bool _WipeIn)
    {
        img.material.SetInt("_UpDown", upAndDown == true ? 1 : 0);
        img.material.SetFloat("_FadePow", alphaScale);

        // The timer goes from -0.5 to 1.5 at speed units per second, so speed 2 takes one second.
        // For a wipe-in, Mathf.Lerp clamps, so _Wipe holds at 1, falls to 0, then holds at 0. A
        // wipe-out passes the raw timer, from -0.5 to 1.5.
        float timer = -0.5f;

        while (timer < 1.5f)
        {
            if (_WipeIn)            
                img.material.SetFloat("_Wipe", Mathf.Lerp(1, 0, timer));            
            else            
                img.material.SetFloat("_Wipe", timer);

            // changeWipeDirection swaps _InvertWipe: by default it is 1 for wipe-in and 0 for
            // wipe-out.
            if (!changeWipeDirection)
                img.material.SetInt("_InvertWipe", (_WipeIn == true ? 1 : 0));
            else
                img.material.SetInt("_InvertWipe", (_WipeIn == true ? 0 : 1));

            timer += (Time.smoothDeltaTime * speed);
            yield return null;
        }
    }
}
