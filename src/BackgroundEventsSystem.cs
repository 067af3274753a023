/*
 * Refreshes the friend list through the assigned FriendsListManager once, at Start.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundEventsSystem : MonoBehaviour
{
   
    [SerializeField] private FriendsListManager friendManager;
    void Start()
    {
        friendManager.RefreshFriendList();
    }
}
