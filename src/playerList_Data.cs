/*
 * Player list data asset. deepCopy returns a new list with the same entries, without passing them
 * through PlayerInfo's copy constructor as CopyablePlayer does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyablePlayerList : CopyableType<List<PlayerInfo>>
{
    public List<PlayerInfo> value;
    public List<PlayerInfo> deepCopy()
    {
        if (value != null)
            return new List<PlayerInfo>(value);
        else return new List<PlayerInfo>();
    }
}


[CreateAssetMenu(fileName = "playerList" , menuName = "System/Player List")]
public class playerList_Data : DataUnit<CopyablePlayerList, List<PlayerInfo>>
{
}
