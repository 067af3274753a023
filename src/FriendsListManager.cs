/*
 * Keeps the friends list and the friend search results up to date from server replies. Start gets
 * the two list references from the shared data library and registers ParsePlayers and
 * FriendSearchResultCallback with the method processor under IDs 15 and 13. Requests go out
 * through PacketMaker; when a reply is dispatched under those IDs, it is parsed into FriendInfo
 * rows, stored in the matching list and passed on through a UnityEvent. hasFriendRequest is
 * recomputed on every parse, whether the reply came from a refresh or a search.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FriendsListManager : MonoBehaviour
{
    #region VARS
    public PacketMaker packetMaker;
    [SerializeField] FriendsList_Reference friendsList;
    [SerializeField] FriendsList_Reference friendSearchList;
    public static int METHOD_QUEUE_GET_FRIENDS_LIST_ID = 15;
    public static int METHOD_QUEUE_SEARCH_FRIENDS_ID = 13;
    public UnityEvent<List<FriendInfo>> searchCallbackEvent;
    public UnityEvent<List<FriendInfo>> refreshCallbackEvent;
    public bool hasFriendRequest;
    #endregion
    private void Start()
    {
        friendSearchList = System_Scriptable_Data_Library.instance.friendSearchList;
        friendsList = System_Scriptable_Data_Library.instance.friendsList;
        packetMaker = PacketMaker.me;
        Method_Processor_Syetem processor = FindObjectOfType<Method_Processor_Syetem>() ;
        AddMethodCallback(processor, ParsePlayers, METHOD_QUEUE_GET_FRIENDS_LIST_ID);
        AddMethodCallback(processor, FriendSearchResultCallback, METHOD_QUEUE_SEARCH_FRIENDS_ID);
        hasFriendRequest = false;
    }

    /// <summary>
    /// Reuses the processor's event entry for methodID if one exists and creates and registers one
    /// if not, so both IDs get a single shared entry that listeners are appended to.
    /// </summary>
    private void AddMethodCallback(Method_Processor_Syetem processor, UnityAction<object> listener,int methodID)
    {
        var some = processor.methodEvents.FindIndex(thisEvent => thisEvent.id == methodID);
        Method_Processor_Syetem.Method_Event myVar;
        if (some < 0) //NEW EVENT
        {
            myVar = new Method_Processor_Syetem.Method_Event();
            myVar.id = methodID;
            myVar.name = "Get friends list (automatically generated via FriendsListManager.cs)";
            myVar.someEvent = new Method_Processor_Syetem.ObjectEvent();
            processor.methodEvents.Add(myVar); //ADD TO THE LIST
        }
        else // EVENT FOUND
        {
            myVar = processor.methodEvents[some];
        }
        myVar.someEvent.AddListener(listener);
    }

    public void RefreshFriendList()
    {
        packetMaker = PacketMaker.me;
        var message = "";
        packetMaker.makePacket(PacketType.GetFriendsList, message);
    }

    public void SearchForFriend(string searchString, UnityAction<List<FriendInfo>> callback)
    {
        packetMaker.makePacket(PacketType.FindFriend, searchString);
        // The callback is added after the request is sent and stays until the next search result
        // arrives. If several searches are pending, every queued callback receives that first
        // result.
        searchCallbackEvent.AddListener(callback);
    }

    /// <summary>
    /// Splits the reply into lines and each line into '|' fields. Lines with fewer than 9 fields
    /// are skipped. Parsed values, in order: id, username, icon, elo, exp, side, title, online
    /// flag, relation.
    /// </summary>
    private List<FriendInfo> ParsePlayerString(string friendsListStr)
    {
        List<FriendInfo> f = new List<FriendInfo>();
        //breakout entrys
        string[] tempSplit = friendsListStr.Split('\n');
        // Reset before parsing, so the flag reflects only the latest reply of either kind.
        hasFriendRequest = false;
        foreach (var s in tempSplit)
        {
            var information = s.Split('|');
            // Blank lines, such as one left by a trailing newline, produce fewer than 9 fields and
            // are skipped. A non-numeric number field makes int.Parse throw, which aborts the
            // whole parse.
            if (information.Length >= 9)
            {
                //Row format idString|username|icon
                var id = int.Parse(information[0]);
                var username = information[1];
                var icon = information[2];
                var elo = int.Parse(information[3]);
                // The rank is not sent in the row; it is derived from elo through System_Rewards.
                var rank = System_Rewards.me.Get_Rank_String(System_Rewards.GetRank(elo));
                var exp = int.Parse(information[4]);
                var side = int.Parse(information[5]);
                var title = information[6];
                var isOnlineTemp = information[7];
                // Only the exact text "1" counts as online; "true" or " 1" count as offline.
                var isOnline = (isOnlineTemp=="1")?true:false;
                // Example row "7|Ann|icon3|1200|50|1|Champion|1|2" gives id 7, elo 1200, exp 50,
                // side 1, online true and relation (FRIEND_LIST_STATUS)2, which sets
                // hasFriendRequest.
                var mySide = int.Parse(information[8]);
                if (mySide == 2) hasFriendRequest = true;
                f.Add(new FriendInfo(id, username, icon,rank,(FRIEND_LIST_STATUS)mySide,exp,elo,title,side,isOnline));
            }



        }
        return f;
    }
    public void ParsePlayers(object o)
    {
        friendsList.value = ParsePlayerString((string)o);
        refreshCallbackEvent.Invoke(friendsList.value);
    }
    public void FriendSearchResultCallback(object o)
    {
        friendSearchList.value = ParsePlayerString((string)o);
        print(searchCallbackEvent);
        searchCallbackEvent.Invoke(friendSearchList.value);
        // Clearing the listeners makes each callback passed to SearchForFriend run at most once.
        searchCallbackEvent.RemoveAllListeners();
    }

    public void RemoveFriend(int friendID)
    {
        packetMaker.makePacket(PacketType.RemoveFriend, friendID.ToString());
    }

    public void RemoveFriend(FriendInfo friend)
    {
        RemoveFriend(friend.id);
    }

    public void AddFriend(int friendID)
    {
        packetMaker.makePacket(PacketType.AddFriend, friendID.ToString());
    }

    public void AddFriend(FriendInfo friend)
    {
        AddFriend(friend.id);
    }

    public void SendFriendInvite(int friendID)
    {
        packetMaker.makePacket(PacketType.InviteFriend, friendID.ToString());
    }
}
