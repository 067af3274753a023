// Stand-in for Unity's serializer as the loader and Instantiate use it: serialized fields get Unity's defaults
// ("" strings, empty arrays/lists, new [Serializable] instances), ISerializationCallbackReceiver runs, and Instantiate
// copies serialized fields of a hierarchy and its events' persistent calls, re-pointing references inside the clone to their clones.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver { void OnBeforeSerialize(); void OnAfterDeserialize(); }

    internal static class Serializer
    {
        /// <summary>
        /// Nesting of serializable objects stops after 7 levels here, while Unity's serializer
        /// allows a depth of 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform), typeof(GameObject), typeof(object), typeof(ValueType) };
        static readonly Assembly engineAssembly = typeof(Engine).Assembly;

        static bool Builtin(Type t) => t.Assembly == engineAssembly;
        static bool IsDelegate(Type t) => typeof(Delegate).IsAssignableFrom(t);

        /// <summary>Fields Unity would serialize (user types) or that hold a built-in component's state (stand-in types).</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var l = new List<FieldInfo>();
                for (var t = type; t != null && !coreTypes.Contains(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || IsDelegate(f.FieldType)) continue;
                        if (Builtin(t) ? !f.FieldType.IsValueType && !IsSerializable(f.FieldType) && !f.IsDefined(typeof(SerializeReference))
                                       : f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))) || !(IsSerializable(f.FieldType) || f.IsDefined(typeof(SerializeReference))))
                            continue;
                        l.Add(f);
                    }
                return fieldCache[type] = l.ToArray();
            }
        }

        static bool IsPlainSerializable(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface
            && !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t) && !IsDelegate(t);
        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && IsSerializable(e);
            return IsPlainSerializable(t) || (t.IsValueType && Builtin(t));
        }
        static Type ElementType(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                try { return Activator.CreateInstance(t, true); } catch (TargetInvocationException e) { Engine.LogException(e.InnerException); return null; }
            }
            return null;
        }

        // ---------- defaults ----------
        internal static void ApplyDefaults(object target) => ApplyDefaults(target, 0);
        static void ApplyDefaults(object target, int depth)
        {
            if (target == null || depth > MaxDepth) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (f.IsDefined(typeof(SerializeReference)) || f.IsInitOnly || Builtin(f.DeclaringType)) continue; // stand-in types set their own defaults
                var ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || typeof(Object).IsAssignableFrom(ft)) continue;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray && ElementType(ft) != null) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ElementType(ft) != null) v = New(ft);
                    else if (IsPlainSerializable(ft) && depth < MaxDepth) { v = New(ft) ?? RuntimeHelpers.GetUninitializedObject(ft); ApplyDefaults(v, depth + 1); }
                    else continue;
                    f.SetValue(target, v);
                }
                else if (ft.IsValueType ? IsPlainSerializable(ft) && !Builtin(ft) : IsPlainSerializable(v.GetType()))
                {
                    ApplyDefaults(v, depth + 1);
                    if (ft.IsValueType) f.SetValue(target, v);
                }
            }
        }

        internal static void AfterDeserialize(object target) => AfterDeserialize(target, 0);
        static void AfterDeserialize(object target, int depth)
        {
            if (target == null || depth > MaxDepth) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsPrimitive || f.FieldType == typeof(string) || Builtin(f.DeclaringType)) continue;
                var v = f.GetValue(target);
                if (v is IList list && !(v is Array a && a.Rank != 1)) { foreach (var x in list) if (x != null && !(x is Object) && IsPlainSerializable(x.GetType())) AfterDeserialize(x, depth + 1); }
                else if (v != null && !(v is Object) && IsPlainSerializable(v.GetType())) AfterDeserialize(v, depth + 1);
            }
            if (target is ISerializationCallbackReceiver r)
            {
                try { r.OnAfterDeserialize(); } catch (Exception e) { Engine.LogException(e); }
            }
        }

        // ---------- Instantiate ----------
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).go;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                bool asset = parent != null && parent.go.isAsset;
                var root = CloneTree(src, map, asset);
                root.objectName = src.objectName + "(Clone)";
                var pairs = map.Where(kv => kv.Key is Component && !(kv.Key is Transform)).ToList();
                foreach (var kv in pairs) CopyFields(kv.Key, kv.Value, map, 0);
                // Only OnAfterDeserialize runs here, on each clone after defaults fill nulls.
                // OnBeforeSerialize is never called on the original, although Unity's Instantiate
                // calls it before copying.
                foreach (var kv in pairs) { ApplyDefaults(kv.Value); AfterDeserialize(kv.Value); }
                Transform t = root.transformField, st = src.transformField;
                if (parent != null)
                {
                    t.parentField = parent; parent.children.Add(t);
                    if (worldStays) { t.rotation = st.rotation; t.position = st.position; }
                }
                else if (st.parentField != null) { t.lr = st.rotation; t.ls = st.lossyScale; t.localPosition = st.position; }
                if (rot.HasValue) t.rotation = rot.Value;
                if (pos.HasValue) t.position = pos.Value;
                if (!asset) Engine.Activate(root);
                return map[original];
            }
            var type = original.GetType();
            var clone = (Object)(New(type) ?? RuntimeHelpers.GetUninitializedObject(type));
            if (clone.instanceId == 0) clone.instanceId = Object.NewId();
            clone.objectName = original.objectName + "(Clone)";
            CopyFields(original, clone, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = clone }, 0);
            if (clone is ScriptableObject so)
            {
                ApplyDefaults(so); AfterDeserialize(so); Engine.StartAsset(so);
            }
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, bool asset)
        {
            var g = new GameObject(src.objectName, src.transformField is RectTransform, asset)
            { activeSelfField = src.activeSelfField, tag = src.tag, layer = src.layer, isStatic = src.isStatic, hideFlags = src.hideFlags };
            Transform t = g.transformField, st = src.transformField;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            if (t is RectTransform r && st is RectTransform sr) { r.ap = sr.ap; r.z = sr.z; r.sd = sr.sd; r.amin = sr.amin; r.amax = sr.amax; r.pv = sr.pv; }
            map[src] = g; map[st] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)(New(c.GetType()) ?? RuntimeHelpers.GetUninitializedObject(c.GetType()));
                if (nc.instanceId == 0) nc.instanceId = Object.NewId();
                nc.go = g;
                if (nc is Behaviour b) b.enabledField = ((Behaviour)c).enabledField;
                g.components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in st.children)
            {
                if (ch.go.destroyed) continue;
                var cg = CloneTree(ch.go, map, asset);
                cg.transformField.parentField = t; t.children.Add(cg.transformField);
            }
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsArray)
            {
                var a = (Array)v; if (a.Rank != 1) return a.Clone();
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(CloneValue(x, map, depth));
                return l;
            }
            if (t.IsValueType && (Builtin(t) || !IsPlainSerializable(t))) return v;
            if (!IsPlainSerializable(t)) return map == null ? v : null;
            if (depth >= MaxDepth) return null;
            var n = New(t) ?? RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            // An event's persistent calls (the inspector's joins) are serialized too: a call on an object of the clone goes to its clone.
            if (v is Events.UnityEventBase e && map != null)
                ((Events.UnityEventBase)n).persistent = e.persistent.Select(d => d.Target is Object o && map.TryGetValue(o, out var c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d).ToList();
            return n;
        }
    }
}
