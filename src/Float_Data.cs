using System;
using UnityEngine;

[Serializable]
public class CopyableFloat : CopyableType<float>
{
    public float value;
    //the copyableFloat has no members so this is just value type copy
    public float deepCopy()
    {
        return value;
    }
}
[CreateAssetMenu(menuName = "System/Float Data")]
public class Float_Data : DataUnit<CopyableFloat, float>
{

}
