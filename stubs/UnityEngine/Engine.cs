// Stand-in only (no Unity counterpart): the frame loop that Unity's player would run, called by the host and tests.
// It keeps every live object, calls the MonoBehaviour messages in Unity's order on a simulated clock, runs coroutines,
// Invoke timers and end-of-frame destroys, loads scenes and holds the asset registry (prefabs, Resources keys).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameTime = 1f / 60f;
        public static event Action Resetting;
        public static event Action Ticking;
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
        /// <summary>Scene names by build index (SceneManager.LoadScene(int)); kept across Reset, like build settings.</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        /// <summary>What each scene holds: when a scene of that name loads, its builder runs. Cleared by Reset.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        /// <summary>Exceptions thrown by game code inside engine callbacks (logged as Unity does, and kept here). Cleared by Reset.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool InFrame { get; private set; }
        static int mainThread;
        /// <summary>The thread that last called Step or Reset is the main thread (Application.logMessageReceived is raised only there).</summary>
        internal static bool OnMainThread => mainThread == 0 || mainThread == Environment.CurrentManagedThreadId;

        internal static readonly List<GameObject> objects = new List<GameObject>();       // every live GameObject (scene, kept, assets)
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // awoken, live, in the scene
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();
        static readonly List<(Object obj, double time)> destroyQueue = new List<(Object, double)>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // ---------- the frame loop ----------
        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
            return condition();
        }
        public static void RunFor(float seconds)
        {
            double end = Time.unscaledTimeField + seconds - FrameTime * 0.001f;
            while (Time.unscaledTimeField < end) Frame();
        }

        static void Frame()
        {
            if (InFrame) throw new InvalidOperationException("Engine.Step called inside a frame");
            mainThread = Environment.CurrentManagedThreadId;
            MainThreadContext.Install();
            InFrame = true;
            try
            {
                Time.Advance(FrameTime);
                SceneManager.ProcessPending();
                DriveCanvases();
                Coroutines.RunFixed();
                RunStarts();
                RunMessage(1);
                Coroutines.RunInvokes();
                Coroutines.RunFrame();
                MainThreadContext.RunPosted();
                if (Ticking != null) foreach (Action t in Ticking.GetInvocationList()) Safe(t);
                RunStarts();
                RunMessage(2);
                Coroutines.RunEndOfFrame();
                ProcessDestroys();
                Input.EndFrame();
            }
            finally { InFrame = false; }
        }

        static readonly Dictionary<Type, MethodInfo[]> frameMessages = new Dictionary<Type, MethodInfo[]>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        /// <summary>
        /// Only Update and LateUpdate are looked up, so unlike Unity no FixedUpdate message is ever
        /// sent, and Coroutines.RunFixed resumes WaitForFixedUpdate waits once per frame rather
        /// than once per physics step.
        /// </summary>
        static void RunMessage(int which) // 1 Update, 2 LateUpdate
        {
            foreach (var mb in behaviours.ToArray())
            {
                var t = mb.GetType();
                if (!frameMessages.TryGetValue(t, out var ms)) frameMessages[t] = ms = new[] { null, FindMethod(t, "Update", 0), FindMethod(t, "LateUpdate", 0) };
                if (ms[which] != null && mb.started && mb.isActiveAndEnabled) Call(mb, ms[which], null);
            }
        }
        static void RunStarts()
        {
            if (toStart.Count == 0) return;
            foreach (var mb in toStart.ToArray())
                if (mb.destroyed || mb.started) toStart.Remove(mb);
                else if (mb.isActiveAndEnabled)
                {
                    toStart.Remove(mb);
                    mb.started = true;
                    var m = FindMethod(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    var r = Call(mb, m, null);
                    if (r is System.Collections.IEnumerator e && mb.isActiveAndEnabled) Coroutines.Start(mb, e, "Start");
                }
        }

        static void DriveCanvases()
        {
            foreach (var g in objects.ToArray())
                if (!g.isAsset && !g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.components) if (c is Canvas cv && !c.destroyed) cv.Drive();
        }

        // ---------- input (nothing is pressed unless a test presses it) ----------
        /// <summary>Holds a key down: GetKeyDown is true during the next frame (or this one, if called inside a frame).</summary>
        public static void PressKey(KeyCode key) { if (Input.held.Add(key)) Input.downFrame[key] = Input.FrameOfInput; }
        public static void ReleaseKey(KeyCode key) { if (Input.held.Remove(key)) Input.upFrame[key] = Input.FrameOfInput; }

        // ---------- reset ----------
        /// <summary>Starts Random's numbers again from a fixed seed, so a run can be repeated.</summary>
        public static void SeedRandom(int seed) => Random.Reset(seed);

        public static void Reset()
        {
            mainThread = Environment.CurrentManagedThreadId;
            MainThreadContext.Install(); MainThreadContext.Clear();
            foreach (var g in objects.Where(g => g.transformField.parentField == null).ToArray()) Safe(() => DestroyGameObject(g, true));
            foreach (var a in assets.ToArray()) a.destroyed = true;
            objects.Clear(); behaviours.Clear(); toStart.Clear(); assets.Clear(); registry.Clear(); destroyQueue.Clear();
            Coroutines.Clear();
            SceneBuilders.Clear(); Exceptions.Clear(); OpenedUrls.Clear(); QuitRequested = false;
            Time.Reset(); PlayerPrefs.DeleteAll(); Input.Reset(); Screen.Reset(); Random.Reset(); Cursor.Reset();
            Application.Reset(); SceneManager.Reset(); Resources.Reset(); Camera.Reset(); EventStandIn.Reset();
            if (Resetting != null) foreach (Action r in Resetting.GetInvocationList()) Safe(r);
            Exceptions.Clear();
        }
        internal static void QuitMessages() { foreach (var mb in behaviours.ToArray()) if (!mb.destroyed && FindMethod(mb.GetType(), "OnApplicationQuit", 0) != null) CallMessage(mb, "OnApplicationQuit"); }

        // ---------- assets ----------
        public static void RegisterAsset(string key, Object asset)
        {
            registry[key] = asset;
            if (asset is GameObject g) MakeAsset(g);
            else if (asset is Component c && c.go != null) MakeAsset(c.go.transform.root.go);
        }
        public static bool TryGetAsset(string key, out Object asset) { asset = null; return key != null && registry.TryGetValue(key, out asset) && asset != null; }
        public static IEnumerable<KeyValuePair<string, Object>> Assets => registry;
        /// <summary>Makes a GameObject a prefab: out of the scene, no life cycle, not found by Find/FindObjectOfType.</summary>
        public static void MakeAsset(GameObject g)
        {
            foreach (var t in All(g.transform))
            {
                if (t.go.isAsset) continue;
                if (t.go.activeInHierarchy) Deactivate(t.go, false);
                t.go.isAsset = true;
                foreach (var c in t.go.components) if (c is MonoBehaviour mb) { behaviours.Remove(mb); toStart.Remove(mb); }
            }
        }
        /// <summary>Makes a ScriptableObject as Unity's loader does for an asset: serializer defaults, then the stored field values
        /// (set here by the caller), OnAfterDeserialize, Awake, OnEnable.</summary>
        public static T CreateAsset<T>(Action<T> fields) where T : ScriptableObject => (T)ScriptableObject.Create(typeof(T), so => fields?.Invoke((T)so));
        /// <summary>A new GameObject that is a prefab from the start (no Awake ever runs on it); children added under it are too.</summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            var g = new GameObject(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)), true);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) g.AddComponent(t);
            return g;
        }

        // ---------- objects ----------
        internal static void Register(GameObject g) { g.sceneName = SceneManager.activeName; objects.Add(g); }
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToArray();
        internal static List<Transform> RootList(Transform t) => objects.Where(g => g.transformField.parentField == null && !g.isAsset).Select(g => g.transformField).ToList();
        internal static IEnumerable<Transform> All(Transform t) { yield return t; foreach (var c in t.children.ToArray()) foreach (var d in All(c)) yield return d; }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var res = new List<Object>();
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
                foreach (var g in SceneObjects())
                    if (includeInactive || g.activeInHierarchy)
                        res.AddRange(g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
            if (type == typeof(GameObject) || type == typeof(Object))
                res.AddRange(SceneObjects().Where(g => includeInactive || g.activeInHierarchy));
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                res.AddRange(assets.Where(a => !a.destroyed && type.IsInstanceOfType(a)));
            return res;
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (g == null || g.destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) { Debug.LogError($"AddComponent asking for invalid type {type}"); return null; }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(g.transformField is RectTransform)) SwapToRect(g);
                return g.transformField;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && g.GetComponent(type) != null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && g.GetComponent(req) == null)
                        AddComponent(g, req.IsAbstract ? type.Assembly.GetTypes().Concat(req.Assembly.GetTypes()).FirstOrDefault(t => req.IsAssignableFrom(t) && !t.IsAbstract) ?? req : req);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
            c.go = g;
            g.components.Add(c);
            Serializer.ApplyDefaults(c);
            Serializer.AfterDeserialize(c);
            if (c is MonoBehaviour mb && !g.isAsset && g.activeInHierarchy) Awaken(mb);
            if (c is Canvas cv) cv.Drive();
            // The project renders with URP, which gives every camera its additional camera data.
            if (c is Camera) AddComponent(g, typeof(Rendering.Universal.UniversalAdditionalCameraData));
            return c;
        }
        static void SwapToRect(GameObject g)
        {
            var old = g.transformField; var r = new RectTransform { go = g, lr = old.lr, ls = old.ls, parentField = old.parentField };
            r.z = old.lp.z; r.ap = old.lp; // anchoredPosition from the old local position (anchors at the parent's centre)
            r.children.AddRange(old.children); foreach (var ch in r.children) ch.parentField = r;
            if (old.parentField != null) old.parentField.children[old.parentField.children.IndexOf(old)] = r;
            g.components[g.components.IndexOf(old)] = r; g.transformField = r; old.destroyed = true;
        }

        // ---------- life cycle ----------
        static void Awaken(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true; behaviours.Add(mb); toStart.Add(mb);
                CallMessage(mb, "Awake");
            }
            if (mb.enabledField && !mb.onEnableCalled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }
        internal static void Activate(GameObject g)
        {
            if (g.isAsset || g.destroyed || !g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed) Awaken(mb);
                if (g.destroyed || !g.activeInHierarchy) return;
            }
            foreach (var ch in g.transformField.children.ToArray()) if (ch.go.activeSelfField) Activate(ch.go);
        }
        internal static void Deactivate(GameObject g) => Deactivate(g, true);
        static void Deactivate(GameObject g, bool callbacks)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (!mb.onEnableCalled) continue;
                    mb.onEnableCalled = false;
                    if (callbacks) CallMessage(mb, "OnDisable");
                }
            foreach (var ch in g.transformField.children.ToArray()) if (ch.go.activeSelfField) Deactivate(ch.go, callbacks);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.go == null || mb.go.isAsset || mb.destroyed) return;
            if (mb.enabledField) { if (mb.go.activeInHierarchy && mb.awoken && !mb.onEnableCalled) { mb.onEnableCalled = true; CallMessage(mb, "OnEnable"); } }
            else if (mb.onEnableCalled) { mb.onEnableCalled = false; CallMessage(mb, "OnDisable"); }
        }
        internal static void ParentChanged(GameObject g, bool wasActive)
        {
            var p = g.transformField.parentField;
            if (p != null && p.go.isAsset && !g.isAsset) { MakeAsset(g); return; }
            if (p != null && !p.go.isAsset && g.isAsset) { foreach (var t in All(g.transformField)) t.go.isAsset = false; wasActive = false; }
            if (p == null && g.keepOnLoad == false && g.sceneName == null) g.sceneName = SceneManager.activeName;
            bool now = g.activeInHierarchy;
            if (!wasActive && now) Activate(g); else if (wasActive && !now) Deactivate(g);
            CallMessageTree(g, "OnTransformParentChanged");
        }
        static void CallMessageTree(GameObject g, string message)
        {
            foreach (var t in All(g.transformField))
                foreach (var c in t.go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && FindMethod(mb.GetType(), message, 0) != null) CallMessage(mb, message);
        }
        /// <summary>Starts a ScriptableObject's life: Awake then OnEnable (CreateInstance, Instantiate).</summary>
        internal static void StartAsset(ScriptableObject so)
        {
            assets.Add(so);
            CallMessage(so, "Awake");
            so.soEnabled = true;
            CallMessage(so, "OnEnable");
        }

        // ---------- destroy ----------
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            destroyQueue.Add((obj, t <= 0 ? double.NegativeInfinity : Time.timeField + t));
        }
        static void ProcessDestroys()
        {
            var due = destroyQueue.Where(d => d.time <= Time.timeField).ToList();
            destroyQueue.RemoveAll(d => d.time <= Time.timeField);
            foreach (var d in due) DestroyNow(d.obj);
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            switch (obj)
            {
                case GameObject g: DestroyGameObject(g, false); break;
                case Transform t: if (t.go == null) t.destroyed = true; else Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    if (so.soEnabled) { so.soEnabled = false; CallMessage(so, "OnDisable"); }
                    CallMessage(so, "OnDestroy"); so.destroyed = true; assets.Remove(so); break;
                default: obj.destroyed = true; break;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableCalled) { mb.onEnableCalled = false; CallMessage(mb, "OnDisable"); }
                Coroutines.StopAll(mb); Coroutines.CancelInvoke(mb, null);
                if (mb.awoken) CallMessage(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.go?.components.Remove(c);
        }
        static void DestroyGameObject(GameObject g, bool resetting)
        {
            if (g.destroyed) return;
            var all = All(g.transformField).Select(t => t.go).ToList();
            if (g.activeInHierarchy && !g.isAsset) Deactivate(g, true);
            foreach (var x in all)
                foreach (var c in x.components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.onEnableCalled) { mb.onEnableCalled = false; CallMessage(mb, "OnDisable"); }
                        Coroutines.StopAll(mb); Coroutines.CancelInvoke(mb, null);
                        if (mb.awoken && !mb.destroyed) CallMessage(mb, "OnDestroy");
                    }
            foreach (var x in all)
            {
                foreach (var c in x.components) { c.destroyed = true; if (c is MonoBehaviour mb) behaviours.Remove(mb); }
                x.destroyed = true;
                objects.Remove(x);
            }
            g.transformField.parentField?.children.Remove(g.transformField);
            if (!resetting) foreach (var kv in registry.Where(kv => ReferenceEquals(kv.Value, g)).ToList()) registry.Remove(kv.Key);
        }
        internal static void KeepOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g == null) return;
            if (g.transformField.parentField != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.keepOnLoad = true;
        }
        /// <summary>Scene change (single mode): destroys every scene object not kept with DontDestroyOnLoad.</summary>
        internal static void UnloadSceneObjects()
        {
            foreach (var g in objects.Where(g => !g.isAsset && !g.destroyed && g.transformField.parentField == null && !g.keepOnLoad).ToArray())
                DestroyGameObject(g, false);
            destroyQueue.RemoveAll(d => !Object.Alive(d.obj));
        }

        // ---------- reflection calls ----------
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            lock (methodCache)
            {
                if (!methodCache.TryGetValue(type, out var byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
                string key = argc == 0 ? name : name + "/" + argc;
                if (byName.TryGetValue(key, out var m)) return m;
                for (var t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                {
                    var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                    m = argc == 0 ? ms.FirstOrDefault(x => x.GetParameters().Length == 0)
                      : argc == 1 ? ms.FirstOrDefault(x => x.GetParameters().Length == 1) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0)
                      : ms.FirstOrDefault(x => x.GetParameters().Length == 0) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 1);
                }
                byName[key] = m;
                return m;
            }
        }
        internal static void CallMessage(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m != null) Call(target, m, null);
        }
        internal static object Call(Object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException ex) { LogException(ex.InnerException ?? ex); return null; }
        }
        internal static void Safe(Action a) { try { a(); } catch (Exception e) { LogException(e); } }
        internal static void LogException(Exception e) { Exceptions.Add(e); Debug.LogException(e); }
    }
}
