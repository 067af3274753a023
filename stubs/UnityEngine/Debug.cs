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
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }
        public static ILogger unityLogger { get; } = new Logger();
        static readonly object gate = new object();

        internal static void Write(LogType type, string message, string stack, string console = null)
        {
            lock (gate) Console.WriteLine(console ?? (type == LogType.Log ? message : type + ": " + message));
            Application.Raise(message, stack ?? "", type);
        }
        static string S(object o) => o == null ? "Null" : o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : o.ToString();
        public static void Log(object message) => Write(LogType.Log, S(message), null);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, S(message), null);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, S(message), null);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message, exception?.StackTrace, exception == null ? null : "Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, S(message), null);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, S(message), null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args), null); }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public interface ILogger { bool logEnabled { get; set; } LogType filterLogType { get; set; } void Log(object message); void Log(LogType logType, object message); }
    class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(object message) { if (logEnabled) Debug.Log(message); }
        public void Log(LogType logType, object message) { if (!logEnabled) return; if (logType == LogType.Warning) Debug.LogWarning(message); else if (logType == LogType.Log) Debug.Log(message); else Debug.LogError(message); }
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
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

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
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => System.IO.Path.GetTempPath();
        public static string consoleLogPath => "";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string identifier { get; set; } = "com.company.game";
        public static string unityVersion => "2021.3.0f1";
        public static string buildGUID => "";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isConsolePlatform => false;
        public static bool isFocused { get; set; } = true;
        public static bool isBatchMode => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
        public static string absoluteURL => "";
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.QuitMessages();
            Engine.Safe(() => quitting?.Invoke());
        }
        public static void OpenURL(string url) => Engine.OpenedUrls.Add(url);
        internal static void Reset()
        {
            quitting = null; focusChanged = null; wantsToQuit = null;
            platform = RuntimePlatform.WindowsPlayer; isFocused = true; targetFrameRate = -1;
            systemLanguage = SystemLanguage.English; internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetString(string key, string value) { lock (values) values[key] = value ?? ""; }
        public static void SetInt(string key, int value) { lock (values) values[key] = value; }
        public static void SetFloat(string key, float value) { lock (values) values[key] = value; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (values) return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (values) return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (values) return values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static bool HasKey(string key) { lock (values) return values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (values) values.Remove(key); }
        public static void DeleteAll() { lock (values) values.Clear(); }
        public static void Save() { }
    }
}
