/*
 * A coroutine that adds up frame times until they reach time seconds and then raises TimeUp. It
 * must be started with StartCoroutine.
 */
using Ink.Runtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class WaitThenInvoke_System : MonoBehaviour
{
    public UnityEvent TimeUp;

    public float time;

    public IEnumerator StartCountDown()
    {
        float timer = 0;
        while (timer < time)
        {
            // Uses scaled time, so a Time.timeScale of 0 stalls the countdown.
            timer += Time.deltaTime;
            yield return null;
        }
        TimeUp.Invoke();
    }
}
