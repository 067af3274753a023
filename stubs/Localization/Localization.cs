// Stand-in for Unity's Localization package (UnityEngine.Localization, .Settings, .Components, .Tables).
// Locales, in the order the game indexes them (font switch, story columns, saved locale index):
//   0 en (English), 1 zh-TW (Chinese Traditional), 2 zh-CN (Chinese Simplified), 3 fr (French), 4 ja (Japanese).
// String tables: a table named T is read from the TextAsset "Localization/T" (Resources.Load, i.e. the file
// src/Resources/Localization/T.csv). Plain CSV, comma separated, fields may be double-quoted ("" for a quote,
// line breaks allowed inside quotes). The first row is the header: "key" then one locale code per column, e.g.
//   key,en,zh-TW,zh-CN,fr,ja
//   LOBBY_START_BUTTON,Start,開始,开始,Démarrer,開始
// An entry that is missing, or empty for the selected locale, gives "No text for '<key>' in table <T> (<code>)",
// as Unity gives its "no translation found" text. With Arguments, "{name}" takes the value of that key from any
// dictionary argument and "{0}", "{1}"... the arguments themselves; other placeholders stay as they are.
// Lookups and the initialisation complete at once. Asset tables are not shipped: a LocalizedAsset loads null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] string m_Code;
        public LocaleIdentifier(string code) { m_Code = code; }
        public string Code => m_Code;
        public bool Equals(LocaleIdentifier other) => m_Code == other.m_Code;
        public override bool Equals(object obj) => obj is LocaleIdentifier o && Equals(o);
        public override int GetHashCode() => m_Code?.GetHashCode() ?? 0;
        public override string ToString() => m_Code;
        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public int SortOrder { get; set; }
        public string LocaleName { get; set; }

        public static Locale CreateLocale(string code, string localeName, int sortOrder)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.LocaleName = localeName;
            locale.SortOrder = sortOrder;
            locale.name = localeName;
            return locale;
        }

        public override string ToString() => LocaleName;
    }

    /// <summary>A reference to an entry of a string table.</summary>
    [Serializable]
    public class LocalizedString
    {
        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
        public IList<object> Arguments { get; set; }

        public AsyncOperationHandle<string> GetLocalizedString() =>
            new AsyncOperationHandle<string>(Operation.Done(StringTables.Lookup(TableReference.TableCollectionName, TableEntryReference.Key, Arguments)));

        public override string ToString() => TableReference + "/" + TableEntryReference;
    }

    /// <summary>A reference to an entry of an asset table. No asset tables are shipped, so it loads null.</summary>
    [Serializable]
    public class LocalizedAsset<TObject> where TObject : Object
    {

        public AsyncOperationHandle<TObject> LoadAssetAsync() => new AsyncOperationHandle<TObject>(Operation.Done(null));
    }

    /// <summary>Reads the string tables shipped as Resources/Localization/&lt;table&gt;.csv (format above).</summary>
    internal static class StringTables
    {
        static readonly Dictionary<string, Dictionary<string, string[]>> tables = new Dictionary<string, Dictionary<string, string[]>>();
        static readonly Dictionary<string, string[]> headers = new Dictionary<string, string[]>();

        static StringTables() { Engine.Resetting += () => { tables.Clear(); headers.Clear(); }; }

        public static string Lookup(string table, string key, IList<object> arguments)
        {
            string code = LocalizationSettings.SelectedLocale?.Identifier.Code;
            string text = Find(table ?? "", key ?? "", code);
            if (string.IsNullOrEmpty(text)) return "No text for '" + key + "' in table " + table + " (" + code + ")";
            return arguments == null || arguments.Count == 0 ? text : Format(text, arguments);
        }

        static string Find(string table, string key, string code)
        {
            if (!tables.TryGetValue(table, out var rows)) Load(table, out rows);
            if (code == null || !rows.TryGetValue(key, out var row)) return null;
            int column = Array.IndexOf(headers[table], code);
            return column > 0 && column < row.Length ? row[column] : null;
        }

        static void Load(string table, out Dictionary<string, string[]> rows)
        {
            rows = new Dictionary<string, string[]>();
            var asset = Resources.Load<TextAsset>("Localization/" + table);
            var parsed = asset == null ? new List<string[]>() : ParseCsv(asset.text);
            headers[table] = parsed.Count > 0 ? parsed[0] : new string[0];
            for (int i = 1; i < parsed.Count; i++) rows[parsed[i][0]] = parsed[i];
            tables[table] = rows;
        }

        static List<string[]> ParseCsv(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row.ToArray()); }
                    row.Clear(); field.Clear(); any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row.ToArray()); }
            return rows;
        }

        static readonly Regex placeholder = new Regex(@"\{([^{}:]+)(?::[^{}]*)?\}");

        static string Format(string text, IList<object> arguments) => placeholder.Replace(text, m =>
        {
            string name = m.Groups[1].Value.Trim();
            if (int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out int index))
                return index < arguments.Count ? Convert.ToString(arguments[index], CultureInfo.CurrentCulture) : m.Value;
            foreach (var argument in arguments)
                if (argument is IDictionary dictionary && dictionary.Contains(name))
                    return Convert.ToString(dictionary[name], CultureInfo.CurrentCulture);
            return m.Value;
        });
    }
}

namespace UnityEngine.Localization.Tables
{
    /// <summary>Names a table; a string converts to it.</summary>
    [Serializable]
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
        public static implicit operator string(TableReference reference) => reference.TableCollectionName;
        public override string ToString() => TableCollectionName;
    }

    /// <summary>Names an entry of a table by key; a string converts to it.</summary>
    [Serializable]
    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
        public static implicit operator string(TableEntryReference reference) => reference.Key;
        public override string ToString() => Key;
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Equals(id));
    }

    /// <summary>Picks the available locale matching the system's UI culture (or its parent), else null.</summary>
    public class SystemLocaleSelector
    {
        public Locale GetStartupLocale(ILocalesProvider availableLocales)
        {
            for (var culture = CultureInfo.CurrentUICulture; !string.IsNullOrEmpty(culture?.Name); culture = culture.Parent)
            {
                var locale = availableLocales.GetLocale(new LocaleIdentifier(culture.Name));
                if (locale != null) return locale;
            }
            return null;
        }
    }

    public class LocalizationSettings : ScriptableObject
    {
        static LocalizationSettings instance;
        LocalesProvider locales;
        Locale selected;

        static LocalizationSettings() { Engine.Resetting += () => { instance = null; SelectedLocaleChanged = null; }; }

        public static LocalizationSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CreateInstance<LocalizationSettings>();
                    instance.locales = new LocalesProvider();
                    instance.locales.Locales.Add(Locale.CreateLocale("en", "English (en)", 0));
                    instance.locales.Locales.Add(Locale.CreateLocale("zh-TW", "Chinese (Traditional) (zh-TW)", 1));
                    instance.locales.Locales.Add(Locale.CreateLocale("zh-CN", "Chinese (Simplified) (zh-CN)", 2));
                    instance.locales.Locales.Add(Locale.CreateLocale("fr", "French (fr)", 3));
                    instance.locales.Locales.Add(Locale.CreateLocale("ja", "Japanese (ja)", 4));
                    instance.selected = new SystemLocaleSelector().GetStartupLocale(instance.locales) ?? instance.locales.Locales[0];
                }
                return instance;
            }
        }

        public static LocalizationSettings GetInstanceDontCreateDefault() => Instance;

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            new AsyncOperationHandle<LocalizationSettings>(Operation.Done(Instance));

        public static ILocalesProvider AvailableLocales => Instance.locales;

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => Instance.selected;
            set
            {
                var settings = Instance;
                if (ReferenceEquals(settings.selected, value)) return;
                settings.selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public Locale GetSelectedLocale() => selected;
        public AsyncOperationHandle<Locale> GetSelectedLocaleAsync() => new AsyncOperationHandle<Locale>(Operation.Done(selected));
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>Loads the referenced asset when enabled and when the locale changes, and passes a loaded (non-null) asset to OnUpdateAsset.</summary>
    public class LocalizedAssetEvent<TObject, TReference, TEvent> : MonoBehaviour
        where TObject : Object
        where TReference : LocalizedAsset<TObject>, new()
        where TEvent : UnityEvent<TObject>, new()
    {
        [SerializeField] TReference m_LocalizedAssetReference = new TReference();
        [SerializeField] TEvent m_UpdateAsset = new TEvent();

        protected virtual void OnEnable() { LocalizationSettings.SelectedLocaleChanged += Refresh; Refresh(null); }
        protected virtual void OnDisable() => LocalizationSettings.SelectedLocaleChanged -= Refresh;

        void Refresh(Locale _)
        {
            var asset = m_LocalizedAssetReference?.LoadAssetAsync().Result;
            if (asset != null) m_UpdateAsset?.Invoke(asset);
        }
    }
}
