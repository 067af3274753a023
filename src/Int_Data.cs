/*
 * Int data asset; because int is a value type, deepCopy just returns value.
 */
using System;
using UnityEngine;

[Serializable]
public class CopyableInt : CopyableType<int>
{
    public int value;
    public int deepCopy()
    {
        return value;
    }
}

[CreateAssetMenu(menuName = "System/Int Data")]
public class Int_Data : DataUnit<CopyableInt, int>
{
}
