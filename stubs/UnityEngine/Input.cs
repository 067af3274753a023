// Stand-in for Unity's Input (nothing pressed unless a test presses it through Engine), KeyCode, Screen,
// Resolution, Cursor, the IMGUI Event/EventType and GUIUtility. Nothing reads real devices.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>(), upFrame = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static int FrameOfInput => Engine.InFrame ? Time.frameCount : Time.frameCount + 1;
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static string inputString { get; internal set; } = "";
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => upFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        internal static void EndFrame() { inputString = ""; mouseScrollDelta = Vector2.zero; }
        internal static void Reset() { held.Clear(); downFrame.Clear(); upFrame.Clear(); axes.Clear(); mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero; inputString = ""; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        /// <summary>
        /// The size starts at 1920 by 1080 and changes only through SetResolution or Reset. Unity
        /// reports the size of the real window or display.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// The list holds six fixed sizes, all at 60 Hz. Unity lists the modes the monitor actually
        /// supports.
        /// </summary>
        public static Resolution[] resolutions { get; set; } = DefaultResolutions();
        static Resolution[] DefaultResolutions() => new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080), (2560, 1440), (3840, 2160) }.Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();
        /// <summary>
        /// Width, height and full-screen mode change at once here. Unity applies a resolution
        /// switch only after the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        internal static void Reset() { width = 1920; height = 1080; dpi = 96; fullScreenMode = FullScreenMode.FullScreenWindow; resolutions = DefaultResolutions(); }
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static Texture2D texture { get; private set; }
        /// <summary>
        /// Only the texture is kept, and the hotspot and cursor mode are ignored. Unity uses both
        /// to place and draw the cursor.
        /// </summary>
        public static void SetCursor(Texture2D tex, Vector2 hotspot, CursorMode mode) { texture = tex; }
        internal static void Reset() { visible = true; lockState = CursorLockMode.None; texture = null; }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21, TouchDown = 30, TouchUp = 31, TouchMove = 32, TouchEnter = 33, TouchLeave = 34, TouchStationary = 35 }
    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public Event() { }
    }
    internal static class EventStandIn { internal static void Reset() { Event.current = null; GUIUtility.systemCopyBuffer = ""; } }

    public static class GUIUtility
    {
        /// <summary>
        /// The copy buffer is a plain string held in memory, not the system clipboard that Unity
        /// reads and writes.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
        Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe, RightCurlyBracket, Tilde,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
    }
}
