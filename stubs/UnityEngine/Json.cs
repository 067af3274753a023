// Stand-in for Unity's JsonUtility, handing the work to Newtonsoft.Json with Unity's field rules: public fields and
// [SerializeField] private fields (not properties, not [NonSerialized], not static); references to UnityEngine.Object are skipped.
#pragma warning disable SYSLIB0050
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var l = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                            l.Add(f);
                return l;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Ignored = true;
                else if (p.ValueProvider != null && !p.PropertyType.IsValueType) p.ValueProvider = new NullAsEmpty(p.ValueProvider, p.PropertyType);
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    c.DefaultCreator = () => objectType.IsValueType ? Activator.CreateInstance(objectType) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return c;
            }
        }
        /// <summary>Unity writes a null string as "", a null array or list as [] and a null [Serializable] object as its defaults.</summary>
        sealed class NullAsEmpty : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public NullAsEmpty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
                if ((type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && !(type.Namespace ?? "").StartsWith("System"))
                { var o = Activator.CreateInstance(type); Serializer.ApplyDefaults(o); return o; }
                return null;
            }
        }
        /// <summary>
        /// A field that refers back to an object already being written is left out here. Unity
        /// instead writes nested plain serializable classes only down to a depth limit of 10
        /// levels.
        /// </summary>
        static JsonSerializerSettings Settings(bool pretty) => new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            Formatting = pretty ? Formatting.Indented : Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
        };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, obj.GetType(), Settings(prettyPrint));
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var r = JsonConvert.DeserializeObject(json, type, Settings(false));
            if (r != null) Serializer.ApplyDefaults(r);
            return r;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings(false));
        }
    }
}
