/*
 * Applies the player's saved locale once Unity Localization finishes initializing, and applies it
 * again whenever the "switchLocale" event fires. When no locale is saved (index -1), it takes the
 * system startup locale, falls back to the first available locale if there is none, and writes the
 * chosen index back to the save.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

public class LocalizationInitializer : MonoBehaviour
{
    public PlayerSaveObj playerSave;

    private UnityAction switchLocaleAction;

    private void Start()
    {
        StartCoroutine(SetLoc());
        switchLocaleAction = delegate ()
        {
            StartCoroutine(SetLoc());
        };
        EventManager.StartListening("switchLocale", switchLocaleAction);
    }
    private void OnDestroy()
    {
        // Removes the listener only if Start ran and created the delegate, and passes that same
        // delegate so the removal matches the registration.
        if (switchLocaleAction != null)
            EventManager.StopListening("switchLocale", switchLocaleAction);
    }

    private IEnumerator SetLoc()
    {
        if(System_Scriptable_Data_Library.instance!=null)
            playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        if (!LocalizationSettings.InitializationOperation.IsDone)
        { 
            yield return LocalizationSettings.InitializationOperation;
        }

        // The saved value is an index into AvailableLocales, so 2 selects the third locale in the
        // list.
        if (playerSave.GetLocale() != -1)
            LocalizationSettings.SelectedLocale = LocalizationSettings.
                AvailableLocales.Locales[playerSave.GetLocale()];
        else
        {
            Debug.Log("Resetting to default locale.");
            //Grab the system locale to use
            var l = new UnityEngine.Localization.Settings.SystemLocaleSelector().GetStartupLocale(LocalizationSettings.AvailableLocales);

            if (l == null)
                l = LocalizationSettings.AvailableLocales.Locales[0];

            LocalizationSettings.SelectedLocale = l;

            playerSave.SetLocale(LocalizationSettings.AvailableLocales.Locales.IndexOf(LocalizationSettings.SelectedLocale));
        }
        Debug.Log("Setting Locale: " + LocalizationSettings.SelectedLocale);
    }
}
