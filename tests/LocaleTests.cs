using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;

// The language on start (LocalizationInitializer) and labels filled from string tables (Text_Resrouces).
public class LocaleTests : EngineTest
{
    readonly PlayerSaveObj save;

    public LocaleTests()
    {
        save = SceneWiring.Build<System_Scriptable_Data_Library>("Data Library").UI_PlayerSave;
        SceneWiring.Shared[typeof(PlayerSaveObj)] = save;
    }

    static string Selected => LocalizationSettings.SelectedLocale.Identifier.Code;

    void Start()
    {
        SceneWiring.Build<LocalizationInitializer>("Localization");
        Engine.Step(2);
    }

    [Fact]
    public void TheFirstRunTakesTheSystemLocaleAndASavedOneIsAppliedOnStart()
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Start();
        }
        finally { CultureInfo.CurrentUICulture = before; }
        Assert.Equal(("fr", 3), (Selected, save.GetLocale()));
        save.SetLocale(4);
        EventManager.TriggerEvent("switchLocale");
        Engine.Step(2);
        Assert.Equal("ja", Selected);
        save.WriteFile();

        Engine.Reset();
        var again = SceneWiring.Build<System_Scriptable_Data_Library>("Data Library").UI_PlayerSave;
        again.TryLoadFromFile();
        Start();
        Assert.Equal("ja", Selected);
    }

    [Fact]
    public void ASavedLocaleOutOfRangeLeavesTheLocale()
    {
        string before = Selected;
        save.SetLocale(7);
        Start();
        Assert.IsType<ArgumentOutOfRangeException>(Assert.Single(Engine.Exceptions));
        Assert.Equal((before, 7), (Selected, save.GetLocale()));
    }

    [Theory]
    [InlineData(false, 0f)]
    [InlineData(true, 1f)]
    public void ALabelIsFilledFromItsTableWithArgumentsAndTheFade(bool fade, float alpha)
    {
        var strings = SceneWiring.Build<Text_Resrouces>("Panel");
        var label = SceneWiring.Build<TextMeshProUGUI>("Label", l => l.gameObject.AddComponent<CanvasGroup>().alpha = 0);
        strings.Get_String("MenuStringTable", "BONUS_REWARD_POINT_METER",
            new object[] { new Dictionary<string, string> { { "rewardPointValue", "40" }, { "rewardPointTotal", "100" } } }, label, fade);
        Engine.RunFor(0.5f);
        Assert.Equal("40 / 100", label.text);
        Assert.Equal(alpha, label.GetComponent<CanvasGroup>().alpha);
        strings.Get_String("MenuStringTable", "POPUP_TITLE_WELCOME", label);
        Engine.Step();
        Assert.Equal("Welcome", label.text);
    }
}
