/*
 * Serializable reference to FriendsList_Data assets holding List<FriendInfo> values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FriendsList_Reference : BaseReference<FriendsList_Data, List<FriendInfo>, CopyableFriendList>
{
}
