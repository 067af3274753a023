/*
 * Serializable state entry pairing a name and id with start and end UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct Game_State{
	public string eventName;
	public int id;
	public UnityEvent OnStateStart;
	public UnityEvent OnStateEnd;
}
