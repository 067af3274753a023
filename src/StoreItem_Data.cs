/*
 * Store item asset; each deserialization resets RuntimeValue to InitialValue.
 */
using UnityEngine;

[CreateAssetMenu]
public class StoreItem_Data : ScriptableObject, ISerializationCallbackReceiver
{
	public StoreItem InitialValue;
	public StoreItem RuntimeValue;
	public void OnAfterDeserialize()
	{
		RuntimeValue = InitialValue;
	}
	public void OnBeforeSerialize()
	{
	}
}
