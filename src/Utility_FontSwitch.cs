/*
 * Keeps one shared TMP font for every text object that carries this component, picked from the
 * saved locale and loaded from Resources by name. SwitchFontLocale reloads only when the resolved
 * name differs from the last one loaded, and then raises "updateFonts" so each listening instance
 * assigns the shared font. Instances also reapply the font when enabled. "forceUpdateFonts"
 * re-resolves the name without broadcasting. The static fields are shared by all instances.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class Utility_FontSwitch : MonoBehaviour
{
    static string prevFont;
    static int currentLocale;

    static TMP_FontAsset currentFont;

    /// <summary>
    /// The type argument has no effect on the name, so a reload happens only when the locale or the
    /// accessible-font setting changes the result. For example, locale 3 and locale 0 with
    /// AccessibleFont 0 resolve to the same name, so switching between them loads nothing and
    /// raises no event.
    /// </summary>
    public static TMP_FontAsset SwitchFontLocale(int localeOrder, string type)
    {
        if (currentLocale != localeOrder)
        {
            currentLocale = localeOrder;
        }

        if (prevFont != GetFontName(currentLocale, type))
        {
            currentFont = Resources.Load<TMP_FontAsset>(GetFontName(currentLocale, type));
            prevFont = GetFontName(currentLocale, type);

            EventManager.TriggerEvent("updateFonts");
        }

        return currentFont;
    }

    private void Start()
    {
        // The first instance to start loads the saved locale's font for all others; each instance
        // then takes it, as its own broadcast came before it listened.
        SwitchFontLocale(System_Scriptable_Data_Library.instance.UI_PlayerSave.GetLocale(), "fontSwitch");
        UpdateFont();

        EventManager.StartListening("updateFonts", UpdateFont);
        EventManager.StartListening("forceUpdateFonts", ForceUpdateFont);
    }

    private void OnEnable()
    {
        UpdateFont();
    }

    void UpdateFont()
    {
        GetComponent<TextMeshProUGUI>().font = currentFont;
    }

    /// <summary>
    /// Reloads the font without raising updateFonts; each listening instance sets itself.
    /// </summary>
    void ForceUpdateFont()
    {
        if (prevFont != GetFontName(currentLocale, "null"))
        {
            currentFont = Resources.Load<TMP_FontAsset>(GetFontName(currentLocale, "null"));
            prevFont = GetFontName(currentLocale, "null");
        }

        UpdateFont();
    }

    private void OnDestroy()
    {
        EventManager.StopListening("updateFonts", UpdateFont);
        EventManager.StopListening("forceUpdateFonts", ForceUpdateFont);
    }

    /// <summary>
    /// Only index 0 reads AccessibleFont. Any index outside 0 to 4 falls back to the same name as
    /// index 0's default.
    /// </summary>
    static string GetFontName(int localeOrder, string type)
    {
        string fontName = "";

        // Guide to find the correct locale order

        switch (localeOrder)
        {
            case 0:

                if (System_Scriptable_Data_Library.instance.UI_LocalSave.AccessibleFont == 0)
                    fontName += "Yorkten Slab Bold Game";
                else fontName += "OpenDyslexic-Bold";
                break;

            case 1:
                fontName += "Noto Sans CHT";
                break;

            case 2:
                fontName += "Noto Sans CHS";
                break;

            case 3: // French
                fontName += "Yorkten Slab Bold Game";
                break;

            case 4: // Japanese
                fontName += "MPLUS1p-Bold SDF";
                break; 

            default:
                fontName += "Yorkten Slab Bold Game";
                break;
        }

        return fontName;
    }
}
