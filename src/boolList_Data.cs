/*
 * Bool list data asset; deepCopy returns a new list of the same bools, or an empty list when value
 * is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyableBoolList : CopyableType<List<bool>>
{
    public List<bool> value;
    public List<bool> deepCopy()
    {
        if (value != null)
            return new List<bool>(value);
        else return new List<bool>();
    }
}

[CreateAssetMenu(fileName = "booList", menuName = "System/Bool List")]
public class boolList_Data : DataUnit<CopyableBoolList, List<bool>>
{

}
