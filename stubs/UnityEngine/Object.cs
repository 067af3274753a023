// Stand-in for Unity's UnityEngine.Object: Unity's null rules (a destroyed object == null), names, instance ids,
// Instantiate (clones the hierarchy, see Serializer.cs), Destroy at the end of the frame, FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal string objectName = "";
        static int nextId = 1;
        internal static int NewId() => System.Threading.Interlocked.Increment(ref nextId);
        [NonSerialized] internal int instanceId = NewId();

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => instanceId;

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = Alive(a), bAlive = Alive(b);
            if (!aAlive || !bAlive) return !aAlive && !bAlive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.KeepOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, true, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, false, null, null);

        public static T FindObjectOfType<T>() where T : Object => (T)Engine.FindObjects(typeof(T), false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    // Stand-in for Unity's ScriptableObject: CreateInstance applies the serializer's defaults, then Awake and OnEnable.
    public class ScriptableObject : Object
    {
        [NonSerialized] internal bool soEnabled;
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => Create(type, null);
        /// <summary>As Unity's loader makes an asset: defaults, then the stored data (fill), OnAfterDeserialize, Awake, OnEnable.</summary>
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.objectName = "";
            Serializer.ApplyDefaults(so);
            if (fill != null) { fill(so); Serializer.ApplyDefaults(so); }
            Serializer.AfterDeserialize(so);
            Engine.StartAsset(so);
            return so;
        }
    }
}
