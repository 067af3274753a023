/*
 * Plays a one-shot glow on a UI Image. After a short delay it plays a sound and renders the main
 * camera once into a texture, which it gives to the shockwave material as _GrabScreen. It then
 * starts an optional particle system and fades _glowLerp from 1 to 0. Start must run before
 * DoAnimate, because it builds the material copy and the camera-sized textures that the coroutine
 * uses.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BgGlowFX : MonoBehaviour
{
    [Header("setup")]
    public Image img;
    public ParticleSystem delayParticle;
    public Material shockwaveMat;

    [Header("do not touch")]
    public Material mat;

    private Texture2D screentex;
    private RenderTexture rt;

    public void Start() 
    {
        if (img == null) 
            img = transform.GetComponentInParent<Image>();

        // Copies the shared material so that setting _glowLerp changes only this image.
        img.material = new Material(mat);
        rt = new RenderTexture((int)Camera.main.pixelWidth, (int)Camera.main.pixelHeight, 24, RenderTextureFormat.ARGB32);
        screentex = new Texture2D(Camera.main.pixelWidth, Camera.main.pixelHeight, TextureFormat.ARGB32, false);
    }

    [ContextMenu("DoAnimate")]
    public void DoAnimate() 
    {
        StartCoroutine(DoAnimate_C());
    }

    IEnumerator DoAnimate_C() 
    {
        // The wait uses real time, so the delay still passes when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(0.25f);

        AudioControlSystem.PlayClip("event:/SFX_Menu/Seldazo_Sfx_MonsterStatueGlow");

        RenderTexture.active = rt;
        Camera.main.targetTexture = rt;
        yield return new WaitForEndOfFrame();
        Camera.main.Render();

        // The read rectangle follows the camera viewport: the whole screen when the viewport
        // starts at the origin, otherwise a band set by its x or y bounds.
        if (Camera.main.rect.yMin == 0 && Camera.main.rect.xMin == 0)
            screentex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        else if (Camera.main.rect.yMin == 0)
            screentex.ReadPixels(new Rect(Screen.width / 100 * (Camera.main.rect.xMin * 100), 0, Screen.width / 100 * (Camera.main.rect.xMax * 100), Screen.height), 0, 0);
        else
            screentex.ReadPixels(new Rect(0, Screen.height / 100 * (Camera.main.rect.yMin * 100), Screen.width, Screen.height / 100 * (Camera.main.rect.yMax * 100)), 0, 0);

        screentex.Apply();
        Camera.main.targetTexture = null;
        RenderTexture.active = null;

        if (shockwaveMat != null)
            shockwaveMat.SetTexture("_GrabScreen", screentex);

        yield return new WaitForEndOfFrame();

        if (delayParticle != null) 
            delayParticle.Play();

        // Mathf.Lerp clamps t to 0..1, and the timer runs from -0.5 to 1.5. So the glow holds at 1
        // for about half a second, falls to 0 over one second, then holds at 0 for half a second.
        float timer = -0.5f; 

        while (timer < 1.5f) 
        {
            float value = Mathf.Lerp(1, 0, timer);
            img.material.SetFloat("_glowLerp", value);
            timer += Time.smoothDeltaTime;
            yield return null;
        }
    }
}
