using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable so the name, parameter list and id can be set in the inspector.
/// </summary>
[System.Serializable]
public struct method_Call{ // This is an easy way to store a method call in the form of a monobehaviour.

	public string methodName;
	public List<ScriptableObject> parameters;
	public int id;

	[TextArea] public string comments;
}
