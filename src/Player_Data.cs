/*
 * Player data asset; deepCopy uses PlayerInfo's copy constructor, or returns PlayerInfo with two
 * empty strings when value is null.
 */
using System;
using UnityEngine;

[Serializable]
public class CopyablePlayer : CopyableType<PlayerInfo>
{
    public PlayerInfo value;
    public PlayerInfo deepCopy()
    {
        if (value != null)
            return new PlayerInfo(value);
        else
            return new PlayerInfo("", "");
    }
}

[CreateAssetMenu(fileName = "player" , menuName = "System/Player")]
public class Player_Data : DataUnit<CopyablePlayer, PlayerInfo>
{
}
