/*
 * ScriptableObject holding a serialized initial value and a runtime working value. After each
 * deserialization runtimeValue is reset to initialValue.deepCopy(); a null initialValue leaves
 * runtimeValue as loaded.
 */
using UnityEngine;

public class DataUnit<T, T_BASE> : ScriptableObject, ISerializationCallbackReceiver where T : CopyableType<T_BASE>
{
    [Header("The comments are not used at runtime, but is a comment for us to know what this component is for.")]
    [TextArea]
    public string Comments;
    public T initialValue;
    public T_BASE runtimeValue;
    public void OnAfterDeserialize()
    {
        if (initialValue != null)
        {
            runtimeValue = initialValue.deepCopy();
        }
    }
    public void OnBeforeSerialize() { }
}
