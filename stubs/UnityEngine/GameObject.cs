// Stand-in for Unity's GameObject: name, tag, layer, active state (with OnEnable/OnDisable/Awake on the hierarchy),
// components (AddComponent honours [RequireComponent]), GetComponent(s)[InChildren|InParent], Find by name/tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfField = true, isAsset, keepOnLoad;
        [NonSerialized] internal Transform transformField;
        [NonSerialized] internal string sceneName;
        string tagField = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            objectName = name ?? "";
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformField = rect ? new RectTransform() : new Transform();
            transformField.go = this;
            this.components.Add(transformField);
            Engine.Register(this);
            if (components != null) foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool asset) // used by Instantiate: no life cycle yet
        {
            objectName = name ?? ""; isAsset = asset;
            transformField = rect ? new RectTransform() : new Transform();
            transformField.go = this;
            components.Add(transformField);
            Engine.Register(this);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        /// <summary>
        /// Any non-empty string is stored as the tag here, and null or empty becomes "Untagged".
        /// Unity instead raises an error when the tag is not defined in the tag manager.
        /// </summary>
        public string tag { get => tagField; set => tagField = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => tagField == tag;
        /// <summary>
        /// Any int is stored as the layer here. Unity only accepts layers 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get { for (var t = transformField; t != null; t = t.parentField) if (!t.go.activeSelfField) return false; return true; }
        }
        public void SetActive(bool value)
        {
            // A destroyed object silently ignores SetActive here. Unity throws
            // MissingReferenceException when a destroyed GameObject is used.
            if (activeSelfField == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);
        static bool Is(Component c, Type t) => !c.destroyed && t.IsInstanceOfType(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in components) if (Is(c, type)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => Is(c, type)).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transformField.children.ToArray())
                foreach (var g in child.go.SelfAndDescendants(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.components.Where(c => Is(c, type))).ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentsInParent(typeof(T), includeInactive).FirstOrDefault();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            for (var t = transformField; t != null; t = t.parentField)
                if (includeInactive || t.go.activeInHierarchy) l.AddRange(t.go.components.Where(c => Is(c, type)));
            return l.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var path = name.TrimStart('/').Split('/');
            foreach (var g in Engine.SceneObjects())
            {
                if (g.transformField.parentField != null || g.objectName != path[0] || !g.activeInHierarchy) continue;
                if (path.Length == 1) return g;
                var t = g.transformField.Find(string.Join("/", path.Skip(1)));
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            if (path.Length == 1 && !name.StartsWith("/"))
                foreach (var g in Engine.SceneObjects()) if (g.objectName == name && g.activeInHierarchy) return g;
            if (path.Length > 1 && !name.StartsWith("/"))
                foreach (var g in Engine.SceneObjects())
                {
                    if (g.objectName != path[0] || !g.activeInHierarchy) continue;
                    var t = g.transformField.Find(string.Join("/", path.Skip(1)));
                    if (t != null && t.go.activeInHierarchy) return t.go;
                }
            return null;
        }
        /// <summary>
        /// A tag that was never defined just gives an empty array here. Unity throws a
        /// UnityException for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects().Where(g => g.tagField == tag && g.activeInHierarchy).ToArray();
    }
}
