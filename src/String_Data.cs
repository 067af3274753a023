/*
 * String data asset; deepCopy turns null into an empty string and otherwise builds a new string
 * from value's characters.
 */
using System;
using UnityEngine;



[Serializable]
public class CopyableString : CopyableType<string>
{
    public string value;
    public string deepCopy()
    {
        if (value == null)
            return "";
        char[] charArray = value.ToCharArray();
        string returnString = new string(charArray);
        return returnString;
    }
}

[CreateAssetMenu(menuName = "System/String Data")]
public class String_Data : DataUnit<CopyableString, string>
{
}
