// Stand-in for Unity's Debug (to the console, and Application.logMessageReceived), Application, PlayerPrefs
// (in memory), and the enums they use (LogType, RuntimePlatform, SystemLanguage, NetworkReachability).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Always false here, whereas Unity reports true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        static readonly object gate = new object();

        internal static void Write(LogType type, string message, string stack, string console = null)
        {
            lock (gate) Console.WriteLine(console ?? (type == LogType.Log ? message : type + ": " + message));
            Application.Raise(message, stack ?? "", type);
        }
        static string S(object o) => o == null ? "Null" : o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : o.ToString();
        public static void Log(object message) => Write(LogType.Log, S(message), null);
        public static void LogWarning(object message) => Write(LogType.Warning, S(message), null);
        /// <summary>
        /// context is ignored here, whereas Unity uses it to highlight the object in the Editor
        /// console.
        /// </summary>
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, S(message), null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message, exception?.StackTrace, exception == null ? null : "Exception: " + exception);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
    }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian,
        Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static event Func<bool> wantsToQuit;
        static readonly object gate = new object();
        internal static void Raise(string message, string stack, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(message, stack, type);
            var h = logMessageReceived;
            if (h == null || !Engine.OnMainThread) return; // as Unity: only messages logged on the main thread
            lock (gate) h(message, stack, type);
        }
        public static string persistentDataPath { get { System.IO.Directory.CreateDirectory(Engine.PersistentDataPath); return Engine.PersistentDataPath; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isFocused { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void Quit() => Quit(0);
        /// <summary>
        /// Unlike Unity, this ignores the exit code, never asks the wantsToQuit handlers and does
        /// not end the process; it only sets QuitRequested and sends OnApplicationQuit and
        /// quitting.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.QuitMessages();
            Engine.Safe(() => quitting?.Invoke());
        }
        /// <summary>
        /// Records the URL instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Engine.OpenedUrls.Add(url);
        internal static void Reset()
        {
            quitting = null; focusChanged = null; wantsToQuit = null;
            platform = RuntimePlatform.WindowsPlayer; isFocused = true; targetFrameRate = -1;
            systemLanguage = SystemLanguage.English; internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    /// <summary>
    /// Holds strings only, in memory, and Engine.Reset clears them, whereas Unity's PlayerPrefs
    /// also stores ints and floats and writes them to disk.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetString(string key, string value) { lock (values) values[key] = value ?? ""; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (values) return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { lock (values) return values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (values) values.Remove(key); }
        public static void DeleteAll() { lock (values) values.Clear(); }
    }
}
