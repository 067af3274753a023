/*
 * Asset created from the GameData menu that holds key-to-time pairs, plus a comment field that is
 * never read at runtime.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Timer_Definition", menuName = "GameData/Timer_Definition")]
public class Timer_Definition : ScriptableObject
{
	[Header("The comments are not used at runtime, but is a comment for us to know what this component is for.")]
	[TextArea]
	public string Comments;
	[System.Serializable]
	public struct def
    {
		public string key;
		public int time;
    }
	public def[] definitions;
}
