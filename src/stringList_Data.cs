/*
 * Defines an asset type, created from the System menu, that holds a string list; its deep copy is
 * a new list, or an empty list when value is null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "System/String List Data")]
public class stringList_Data : DataUnit<CopyableStringList,List<string>>
{

}

public class CopyableStringList : CopyableType<List<string>>
{
    public List<string> value;
    public List<string> deepCopy()
    {
        if (value != null)
        {
            return new List<string>(value);
        }
        return new List<string>();
    }
}
