using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;

// The language set on start by the boot's LocalizationInitializer: the system's on a first start, the
// stored one after.
public class LocaleTests : MenuTest
{
    static string Selected => LocalizationSettings.SelectedLocale.Identifier.Code;

    /// <summary>Boots to the splash with the system language given and a stored save with this locale (none for -2).</summary>
    void Boot(string system, int stored)
    {
        StartServer();
        if (stored != -2)
        {
            var save = ScriptableObject.CreateInstance<PlayerSaveObj>();
            save.SetLocale(stored);
        }
        CultureInfo before = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo(system);
            Scene = BootScene.Load(Address);
            Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }

    [Theory]
    [InlineData(-2, "fr", 3)]
    [InlineData(4, "ja", 4)]
    public void TheFirstStartTakesTheSystemLanguageAndALaterOneTheStoredOne(int stored, string language, int locale)
    {
        Boot("fr-FR", stored);
        Assert.Equal((language, locale), (Selected, Save.GetLocale()));
        // The save keeps it for the next start.
        var next = ScriptableObject.CreateInstance<PlayerSaveObj>();
        Assert.True(next.TryLoadFromFile());
        Assert.Equal(locale, next.GetLocale());
    }

    [Fact]
    public void AStoredLocaleOutOfRangeLeavesTheLanguage()
    {
        Boot("fr-FR", 7);
        Assert.Contains(Engine.Exceptions, e => e is ArgumentOutOfRangeException);
        // The language stays the Localization package's own choice at start, the stored locale as it was.
        Assert.Equal(("fr", 7), (Selected, Save.GetLocale()));
    }
}
