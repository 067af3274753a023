using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the menu prefabs hold beyond SceneWiring's fill: children reached by index, labels
/// inside buttons of their own, private settings.</summary>
static class MenuParts
{
    const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

    public static T Get<T>(object o, string field) => (T)Field(o, field).GetValue(o is Type ? null : o);
    public static void Set(object o, string field, object value) => Field(o, field).SetValue(o is Type ? null : o, value);
    static FieldInfo Field(object o, string name) => (o as Type ?? o.GetType()).GetField(name, AnyField);

    public static GameObject Node(Component parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>Puts the label inside a button of its own, as a page button holds its label.</summary>
    public static void InButton(TMP_Text label)
    {
        GameObject button = Node(label.transform.parent, label.name + " Button", typeof(Image), typeof(Button));
        label.transform.SetParent(button.transform, false);
    }

    public static void Click(Component c) => c.GetComponent<Button>().onClick.Invoke();

    /// <summary>The action widgets a friend row shows.</summary>
    public static string[] Actions(Transform row) => Array.FindAll(new[] { "joinGameButton", "addDenyFriendButtonGroup", "pendingNoticeText", "sendRequestButton", "removeFriendButton" },
        part => row.Find(part).gameObject.activeSelf);
}
