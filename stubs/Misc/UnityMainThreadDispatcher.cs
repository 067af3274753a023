// Stand-in for the open-source UnityMainThreadDispatcher (global namespace): a MonoBehaviour that runs work queued
// from any thread on the main thread, in its Update, each item as a coroutine. As in the original, one must be in
// the scene (the host or a test adds it); Instance() throws when there is none.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static readonly Queue<Action> queue = new Queue<Action>();
    static UnityMainThreadDispatcher instance;

    static UnityMainThreadDispatcher() { Engine.Resetting += () => { lock (queue) queue.Clear(); }; }

    public static bool Exists() => instance != null;

    public static UnityMainThreadDispatcher Instance()
    {
        if (!Exists())
            throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object. Please ensure you have added it to your scene.");
        return instance;
    }

    public void Enqueue(IEnumerator action)
    {
        lock (queue) queue.Enqueue(() => StartCoroutine(action));
    }

    public void Enqueue(Action action) => Enqueue(ActionWrapper(action));

    IEnumerator ActionWrapper(Action a)
    {
        a();
        yield return null;
    }

    void Update()
    {
        lock (queue)
            while (queue.Count > 0) queue.Dequeue().Invoke();
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
