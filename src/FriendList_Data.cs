/*
 * Friends-list data asset whose runtime list is rebuilt from the stored one after deserialization.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
[Serializable]
public class CopyableFriendList : CopyableType<List<FriendInfo>>
{
    public List<FriendInfo> value;
    /// <summary>
    /// Returns a new list with the same elements, so runtime additions or removals leave the stored
    /// list alone; null gives an empty list.
    /// </summary>
    public List<FriendInfo> deepCopy()
    {
        if (value != null)
        {
            return new List<FriendInfo>(value);
        }
        return new List<FriendInfo>();
    }
}


[CreateAssetMenu(fileName = "friendsList",menuName = "System/Friends List")]
public class FriendsList_Data : DataUnit<CopyableFriendList, List<FriendInfo>>
{

}
