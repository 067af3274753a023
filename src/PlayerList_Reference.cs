/*
 * Serializable reference to playerList_Data assets holding List<PlayerInfo> values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerList_Reference : BaseReference<playerList_Data, List<PlayerInfo>, CopyablePlayerList>
{
}
