// Stand-in for Unity's UnityEngine.SceneManagement: scenes are not written; a scene holds what its builder
// (Engine.SceneBuilders) or the host/test puts in it. Loading (single) destroys what DontDestroyOnLoad does not keep.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly string sceneName;
        readonly int index;
        readonly bool valid;
        internal Scene(string name, int buildIndex, bool valid) { sceneName = name; index = buildIndex; this.valid = valid; }
        public string name => sceneName ?? "";
        public int handle => valid ? name.GetHashCode() : 0;
        /// <summary>
        /// Equality checks only validity and name, and handle is the name's hash, so two loads of
        /// one scene count as the same scene; Unity compares handles, which differ per loaded
        /// scene.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) => a.valid == b.valid && a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public bool Equals(Scene o) => this == o;
        public override bool Equals(object o) => o is Scene s && this == s;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        internal static string activeName = "";
        static int activeIndex = -1;
        class Pending { public string name; public int index; public LoadSceneMode mode; public SceneLoadOperation op; }
        static readonly List<Pending> pending = new List<Pending>();
        public static Scene GetActiveScene() => new Scene(activeName, activeIndex, true);

        /// <summary>
        /// A name missing from Engine.BuildScenes gives index -1 but is still queued and loaded
        /// here, unlike Unity, which logs an error and loads nothing.
        /// </summary>
        static (string, int) Resolve(string name) { int i = Engine.BuildScenes.IndexOf(name); return (name, i); }
        /// <summary>
        /// An index outside the build list still loads, named by its digits, whereas Unity logs an
        /// error instead.
        /// </summary>
        static (string, int) Resolve(int index) => (index >= 0 && index < Engine.BuildScenes.Count ? Engine.BuildScenes[index] : index.ToString(), index);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { var (n, i) = Resolve(sceneName); Queue(n, i, mode, null); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { var (n, i) = Resolve(sceneBuildIndex); Queue(n, i, mode, null); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { var (n, i) = Resolve(sceneBuildIndex); var op = new SceneLoadOperation(); Queue(n, i, mode, op); return op; }

        static void Queue(string name, int index, LoadSceneMode mode, SceneLoadOperation op)
        {
            if (op != null) op.startFrame = Time.frameCount;
            pending.Add(new Pending { name = name, index = index, mode = mode, op = op });
        }

        /// <summary>Called at the start of each frame: a plain LoadScene happens in the next frame, an async one when
        /// allowSceneActivation lets it (at least one frame later, progress 0.9 while held).</summary>
        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null)
                {
                    if (Time.frameCount <= p.op.startFrame + 1) { p.op.SetProgress(0.5f); continue; }
                    if (!p.op.allowSceneActivation) { p.op.SetProgress(0.9f); continue; }
                }
                pending.Remove(p);
                Load(p.name, p.index, p.mode);
                p.op?.Finish();
            }
        }

        static void Load(string name, int index, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                Engine.UnloadSceneObjects();
                Engine.Safe(() => sceneUnloaded?.Invoke(old));
                activeName = name; activeIndex = index;
                Time.levelLoadTime = Time.timeField;
            }
            if (Engine.SceneBuilders.TryGetValue(name, out var build)) Engine.Safe(build);
            var scene = new Scene(name, index, true);
            Engine.Safe(() => sceneLoaded?.Invoke(scene, mode));
            if (mode == LoadSceneMode.Single) Engine.Safe(() => activeSceneChanged?.Invoke(old, scene));
        }

        /// <summary>Engine.Reset: the active scene becomes build scene 0 (or an unnamed scene) and nothing is pending.</summary>
        internal static void Reset()
        {
            pending.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; // handlers of destroyed objects go with them
            activeName = Engine.BuildScenes.Count > 0 ? Engine.BuildScenes[0] : "";
            activeIndex = Engine.BuildScenes.Count > 0 ? 0 : -1;
        }
    }

    internal sealed class SceneLoadOperation : AsyncOperation
    {
        internal int startFrame;
        internal void SetProgress(float p) => progress = p;
        internal void Finish() => Complete();
    }
}
