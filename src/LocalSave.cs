using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The device's settings, shown by the settings screen as tabs of options and kept in
/// LocalSave.json under Application.persistentDataPath (each option's titleKey with its value).
/// The file is read the first time the settings are used; loadStatus tells whether there was one.
/// </summary>
[CreateAssetMenu(fileName = "LocalSave", menuName = "GameData/LocalSave")]
public class LocalSave : ScriptableObject
{
    [Serializable]
    public class SettingsTab
    {
        public string titleKey;
        public SettingsObj[] options;
    }

    /// <summary>
    /// The platform this build runs on; picks platform pictures in notices.
    /// </summary>
    public Platforms Platform_Type;

    [NonSerialized] private SettingsTab[] tabList;
    [NonSerialized] private bool fileFound;

    public SettingsTab[] tabs { get { EnsureLoaded(); return tabList; } }

    /// <summary>
    /// False until a settings file has been read or written on this device.
    /// </summary>
    public bool loadStatus { get { EnsureLoaded(); return fileFound; } }

    /// <summary>
    /// 0 the game font, 1 the accessible one.
    /// </summary>
    public int AccessibleFont => Value("SETTING_FONT");
    /// <summary>
    /// Story skipping: 0 as the story allows, 1 always, 2 never.
    /// </summary>
    public int SkipMode => Value("SETTING_SKIP");
    /// <summary>
    /// Auto-advance speed: 0 normal, 1 fast, 2 slow.
    /// </summary>
    public int AutoMode => Value("SETTING_AUTO");
    /// <summary>
    /// Seconds added to each auto-advance wait.
    /// </summary>
    public int AutoAdjustment => Value("SETTING_AUTO_ADJUST");

    private static readonly string[] AudioKeys = { "SETTING_MUSIC", "SETTING_SOUND" };

    private static string FilePath => Path.Combine(Application.persistentDataPath, "LocalSave.json");

    /// <summary>
    /// Audio setting 0 is the music volume, 1 the sound volume, each 0 to 10.
    /// </summary>
    public int GetAudioSetting(int index)
    {
        return Value(AudioKeys[index]);
    }

    /// <summary>
    /// The option with this title key, or null.
    /// </summary>
    public SettingsObj GetSetting(string key)
    {
        foreach (SettingsTab tab in tabs)
        {
            foreach (SettingsObj option in tab.options)
            {
                if (option.titleKey == key)
                    return option;
            }
        }
        return null;
    }

    private int Value(string key)
    {
        return GetSetting(key).value;
    }

    /// <summary>
    /// Sets every option back to its default (live and edited values), without applying or
    /// writing them.
    /// </summary>
    public void Init()
    {
        EnsureLoaded();
        foreach (SettingsTab tab in tabList)
        {
            foreach (SettingsObj option in tab.options)
            {
                option.value = option.defaultValue;
                option.tempValue = option.value;
            }
        }
    }

    /// <summary>
    /// Puts every option's live value into effect.
    /// </summary>
    public void ApplySettings()
    {
        foreach (SettingsTab tab in tabs)
        {
            foreach (SettingsObj option in tab.options)
            {
                option.onApply.Invoke();
            }
        }
    }

    /// <summary>
    /// Defaults everywhere, put into effect and written.
    /// </summary>
    public void ApplyDefaults()
    {
        Init();
        ApplySettings();
        WriteFile();
    }

    /// <summary>
    /// The first start on this device: the defaults are applied and written.
    /// </summary>
    public void FirstRun()
    {
        ApplyDefaults();
    }

    public void WriteFile()
    {
        Dictionary<string, int> values = new Dictionary<string, int>();
        foreach (SettingsTab tab in tabs)
        {
            foreach (SettingsObj option in tab.options)
            {
                values[option.titleKey] = option.value;
            }
        }
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        fileFound = true;
    }

    /// <summary>
    /// Builds the options with their defaults the first time, then reads the file over them.
    /// </summary>
    private void EnsureLoaded()
    {
        if (tabList != null)
            return;
        tabList = DefaultTabs();
        if (!File.Exists(FilePath))
            return;
        Dictionary<string, int> values = JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath));
        foreach (SettingsTab tab in tabList)
        {
            foreach (SettingsObj option in tab.options)
            {
                if (values.TryGetValue(option.titleKey, out int value))
                    option.value = option.tempValue = value;
            }
        }
        fileFound = true;
    }

    #region Default options

    private static SettingsTab[] DefaultTabs()
    {
        return new[]
        {
            Tab("SETTING_TAB_AUDIO",
                Option("SETTING_MUSIC", SettingsObj.SettingType.slider, 10, Steps(10),
                    v => Volume(v, "Music Menu", "Music Trial", "Sound Story")),
                Option("SETTING_SOUND", SettingsObj.SettingType.slider, 10, Steps(10),
                    v => Volume(v, "Sound Menu", "Sound Trial", "New Line Sound"))),
            Tab("SETTING_TAB_GRAPHICS",
                Option("SETTING_AA", SettingsObj.SettingType.toggle, 1, OffOn(),
                    v => EventManager.TriggerEvent("UpdateAA"))),
            Tab("SETTING_TAB_STORY",
                Option("SETTING_SKIP", SettingsObj.SettingType.list, 0,
                    new List<string> { "SETTING_SKIP_DEFAULT", "SETTING_SKIP_ALWAYS", "SETTING_SKIP_HOLD" }, null),
                Option("SETTING_AUTO", SettingsObj.SettingType.list, 0,
                    new List<string> { "SETTING_AUTO_NORMAL", "SETTING_AUTO_FAST", "SETTING_AUTO_SLOW" }, null),
                Option("SETTING_AUTO_ADJUST", SettingsObj.SettingType.slider, 0, Steps(5), null)),
            Tab("SETTING_TAB_ACCESSIBILITY",
                Option("SETTING_FONT", SettingsObj.SettingType.toggle, 0, OffOn(),
                    v => EventManager.TriggerEvent("forceUpdateFonts")))
        };
    }

    private static SettingsTab Tab(string titleKey, params SettingsObj[] options)
    {
        return new SettingsTab { titleKey = titleKey, options = options };
    }

    /// <summary>
    /// One option; apply, if given, receives the live value when the settings are applied.
    /// </summary>
    private static SettingsObj Option(string titleKey, SettingsObj.SettingType type, int defaultValue, List<string> displayList, Action<int> apply)
    {
        SettingsObj option = CreateInstance<SettingsObj>();
        option.name = titleKey;
        option.titleKey = titleKey;
        option.descKey = titleKey + "_DESC";
        option.type = type;
        option.defaultValue = option.value = option.tempValue = defaultValue;
        option.displayList = displayList;
        if (apply != null)
            option.onApply.AddListener(() => apply(option.value));
        return option;
    }

    private static List<string> Steps(int max)
    {
        List<string> steps = new List<string>();
        for (int i = 0; i <= max; i++)
            steps.Add(i.ToString());
        return steps;
    }

    private static List<string> OffOn()
    {
        return new List<string> { "SETTING_OFF", "SETTING_ON" };
    }

    /// <summary>
    /// A stored 7 is a volume of 0.7, as AudioControlSystem reads it at start.
    /// </summary>
    private static void Volume(int value, params string[] vcas)
    {
        foreach (string vca in vcas)
            AudioControlSystem.SetVCAVolume(vca, value / 10f);
    }

    #endregion
}
