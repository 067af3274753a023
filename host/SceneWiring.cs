using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the scene's part for a component: fills each reference field the scene would have set and
/// left empty here. A component or GameObject field gets a child object of its own (with a
/// RectTransform, a CanvasGroup and an Image, as the UI pieces the scripts fetch from each other);
/// a data asset field gets the asset of that type and field name, shared by every component that
/// names it; a reference to a data asset gets that asset; a picture gets a blank placeholder.
/// Objects are built inactive and woken once wired, as a loaded scene wakes them.
/// </summary>
public static class SceneWiring
{
    /// <summary>Objects the scene shares by type (the save, the client, the queues...).</summary>
    public static readonly Dictionary<Type, Object> Shared = new Dictionary<Type, Object>();
    static readonly Dictionary<(Type, string), ScriptableObject> assets = new Dictionary<(Type, string), ScriptableObject>();

    static SceneWiring() { Engine.Resetting += () => { Shared.Clear(); assets.Clear(); }; }

    /// <summary>A new active object holding T, wired, with set applied before it wakes.</summary>
    public static T Build<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T component = Wire(go.AddComponent<T>());
        set?.Invoke(component);
        // The scene holds one of each system: later components that name the type get this one.
        if (!(Shared.TryGetValue(typeof(T), out Object kept) && kept)) Shared[typeof(T)] = component;
        go.SetActive(true);
        return component;
    }

    /// <summary>A prefab holding T, registered under key: it stays out of the scene until instantiated.</summary>
    public static T Prefab<T>(string key, Action<T> set = null) where T : Component
    {
        GameObject go = Engine.NewPrefab(key, typeof(RectTransform), typeof(CanvasGroup));
        T component = Wire(go.AddComponent<T>());
        set?.Invoke(component);
        Engine.RegisterAsset(key, go);
        return component;
    }

    /// <summary>A row of a scene's reply table: the reply queued under id calls each handler in turn.</summary>
    public static void Row(List<Method_Processor_Syetem.Method_Event> table, int id, string name, params Action<object>[] handlers)
    {
        var e = new Method_Processor_Syetem.ObjectEvent();
        foreach (Action<object> h in handlers) e.AddListener(o => h(o));
        table.Add(new Method_Processor_Syetem.Method_Event { id = id, name = name, someEvent = e });
    }

    /// <summary>Sets a field as the scene's inspector would.</summary>
    public static void Set(Object owner, string field, object value) =>
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);

    /// <summary>Reads a field as the scene's inspector holds it.</summary>
    public static T Get<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

    public static T Asset<T>(string name) where T : ScriptableObject => (T)Asset(typeof(T), name);

    static ScriptableObject Asset(Type type, string name)
    {
        if (Shared.TryGetValue(type, out Object shared) && shared) return (ScriptableObject)shared;
        if (!assets.TryGetValue((type, name), out ScriptableObject asset))
        {
            asset = ScriptableObject.CreateInstance(type);
            asset.name = name;
            assets[(type, name)] = asset;
        }
        return asset;
    }

    public static T Wire<T>(T component, int depth = 2) where T : Component
    {
        for (Type t = component.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) continue;
                object value = Fill(component, field.FieldType, field.Name, field.GetValue(component), depth);
                if (value != null) field.SetValue(component, value);
            }
        return component;
    }

    static object Fill(Component owner, Type type, string name, object value, int depth)
    {
        if (typeof(Object).IsAssignableFrom(type) && value is Object o && o) return null;
        if (typeof(Object).IsAssignableFrom(type) && Shared.TryGetValue(type, out Object shared) && shared) return shared;
        if (type == typeof(GameObject)) return Child(owner, name).gameObject;
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(owner, name);
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
        {
            RectTransform child = Child(owner, name, !typeof(Graphic).IsAssignableFrom(type));
            Component c = child.GetComponent(type) ?? child.gameObject.AddComponent(type);
            if (depth > 0) Wire(c, depth - 1);
            return c;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return Asset(type, name);
        if (type == typeof(Texture2D)) return new Texture2D(32, 32);
        if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        // A reference to a data asset (BaseReference<,,>) that uses no constant.
        FieldInfo data = type.GetField("data"), useConstant = type.GetField("UseConstant");
        if (value != null && data != null && useConstant != null && !(bool)useConstant.GetValue(value) && data.GetValue(value) == null)
            data.SetValue(value, Asset(data.FieldType, name));
        return null;
    }

    static RectTransform Child(Component owner, string name, bool image = true)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        if (image) go.AddComponent<Image>();
        go.transform.SetParent(owner.transform, false);
        return (RectTransform)go.transform;
    }
}
