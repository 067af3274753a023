/*
 * Static image helpers: ResampleAndCrop scales a texture to fill a target size, trimming the
 * overflow evenly from both sides and blending neighbouring pixels; toTexture2D copies a
 * RenderTexture into a new texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Texture_Tool : MonoBehaviour {

    public static Texture2D ResampleAndCrop(Texture2D source, int targetWidth, int targetHeight) {

        int sourceWidth = source.width;
        int sourceHeight = source.height;
        float sourceAspect = (float)sourceWidth / sourceHeight;
        float targetAspect = (float)targetWidth / targetHeight;
        int xOffset = 0;
        int yOffset = 0;
        float factor = 1;

        // Source 200x100 to target 100x100: aspect 2 > 1, factor 1, xOffset (200 - 100) * 0.5 =
        // 50, keeping columns 50 to 149.
        if (sourceAspect > targetAspect) { 
            factor = (float)targetHeight / sourceHeight;
            xOffset = (int)((sourceWidth - sourceHeight * targetAspect) * 0.5f);
        } else { 
            factor = (float)targetWidth / sourceWidth;
            yOffset = (int)((sourceHeight - sourceWidth / targetAspect) * 0.5f);
        }

        Color32[] data = source.GetPixels32();
        Color32[] data2 = new Color32[targetWidth * targetHeight];

        for (int y = 0; y < targetHeight; y++) {
            for (int x = 0; x < targetWidth; x++) {
                // Maps each target pixel back into the source, clamped so the Ceil lookups stay
                // inside the array.
                var p = new Vector2(Mathf.Clamp(xOffset + x / factor, 0, sourceWidth - 1), Mathf.Clamp(yOffset + y / factor, 0, sourceHeight - 1));
                Color32 c0 = data[Mathf.FloorToInt(p.x) + sourceWidth * Mathf.FloorToInt(p.y)];
                Color32 c1 = data[Mathf.FloorToInt(p.x) + sourceWidth * Mathf.CeilToInt(p.y)];
                Color32 c2 = data[Mathf.CeilToInt(p.x) + sourceWidth * Mathf.FloorToInt(p.y)];
                Color32 c3 = data[Mathf.CeilToInt(p.x) + sourceWidth * Mathf.CeilToInt(p.y)];
                var f = new Vector2(Mathf.Repeat(p.x, 1f), Mathf.Repeat(p.y, 1f));

                // Blends the four neighbours by the fractional position, along y then x.
                data2[x + y * targetWidth] = Color.Lerp(Color.Lerp(c0, c1, f.y), Color.Lerp(c2, c3, f.y), f.x);
            }
        }

        Texture2D texture = new(targetWidth, targetHeight);
        texture.SetPixels32(data2);
        texture.Apply(true);

        return texture;
    }

    public static Texture2D toTexture2D(RenderTexture rTex) {
        Texture2D tex = new(rTex.width, rTex.height, TextureFormat.RGB24, false);
        // ReadPixels reads the active RenderTexture, so it is set first; the copy has no alpha or
        // mipmaps.
        RenderTexture.active = rTex;

        tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
        tex.Apply();
        return tex;
    }
}
