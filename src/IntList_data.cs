/*
 * Int list data asset; deepCopy returns an independent list of the same ints, or an empty list
 * when value is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyableIntList : CopyableType<List<int>>
{
    public List<int> value;
    public List<int> deepCopy()
    {
        if (value != null)
            return new List<int>(value);
        else return new List<int>();
    }
}

[CreateAssetMenu(menuName = "System/Int List Data")]
public class IntList_data : DataUnit<CopyableIntList, List<int>>
{
}
