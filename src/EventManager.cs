using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Named events, kept across scenes. A listener without an argument hears TriggerEvent(name); one
/// taking an object hears TriggerEvent(name, arg). Listeners are removed by delegate equality, so a
/// new lambda never removes an earlier one; StopListeningString drops every listener of a name.
/// </summary>
public class EventManager : MonoBehaviour
{
    static EventManager current;
    readonly Dictionary<string, UnityAction> events = new Dictionary<string, UnityAction>();
    readonly Dictionary<string, UnityAction<object>> argEvents = new Dictionary<string, UnityAction<object>>();

    /// <summary>The one manager; made on first use when the scene holds none.</summary>
    public static EventManager instance
    {
        get
        {
            if (current == null)
                new GameObject("EventManager").AddComponent<EventManager>();
            return current;
        }
    }

    void Awake()
    {
        if (current != null && current != this)
        {
            Destroy(gameObject);
            return;
        }
        current = this;
        DontDestroyOnLoad(gameObject);
    }

    public static void StartListening(string eventName, UnityAction listener)
    {
        instance.events.TryGetValue(eventName, out UnityAction listeners);
        instance.events[eventName] = listeners + listener;
    }

    public static void StartListening(string eventName, UnityAction<object> listener)
    {
        instance.argEvents.TryGetValue(eventName, out UnityAction<object> listeners);
        instance.argEvents[eventName] = listeners + listener;
    }

    // Stopping never makes a manager, so it is safe while objects are torn down.
    public static void StopListening(string eventName, UnityAction listener)
    {
        if (current != null && current.events.TryGetValue(eventName, out UnityAction listeners))
            current.events[eventName] = listeners - listener;
    }

    public static void StopListening(string eventName, UnityAction<object> listener)
    {
        if (current != null && current.argEvents.TryGetValue(eventName, out UnityAction<object> listeners))
            current.argEvents[eventName] = listeners - listener;
    }

    public static void StopListeningString(string eventName)
    {
        if (current == null) return;
        current.events.Remove(eventName);
        current.argEvents.Remove(eventName);
    }

    // As Unity's UnityEvent does, a listener whose object has been destroyed is skipped.
    public static void TriggerEvent(string eventName)
    {
        if (current != null && current.events.TryGetValue(eventName, out UnityAction listeners) && listeners != null)
            foreach (UnityAction listener in listeners.GetInvocationList())
                if (!(listener.Target is Object target) || target != null) listener();
    }

    public static void TriggerEvent(string eventName, object arg)
    {
        if (current != null && current.argEvents.TryGetValue(eventName, out UnityAction<object> listeners) && listeners != null)
            foreach (UnityAction<object> listener in listeners.GetInvocationList())
                if (!(listener.Target is Object target) || target != null) listener(arg);
    }
}
