/*
 * Holds one friend or search-result row as parsed from a server reply; the fields are public and
 * serializable so they show in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class FriendInfo
{
    public int id;
    public string username;
    public string icon;
    public string rank;
    public string title;
    public int elo;
    public int exp;
    public int side;
    public bool isOnline;
    public FRIEND_LIST_STATUS relation;

    /// <summary>
    /// The parameter order differs from the field order: relation comes fifth, and exp comes before
    /// elo.
    /// </summary>
    public FriendInfo(int id, string username, string icon, string rank, FRIEND_LIST_STATUS relation, int exp, int elo, string title, int side, bool isOnline)
    {
        this.id = id;
        this.username = username;
        this.icon = icon;
        this.rank = rank;
        this.relation = relation;
        this.exp = exp;
        this.elo = elo;
        this.title = title;
        this.side = side;
        this.isOnline = isOnline;
    }

    /// <summary>
    /// Copies each field one by one, so later changes to the copy's fields don't change the source
    /// object.
    /// </summary>
    public FriendInfo(FriendInfo friend)
    {
        id = friend.id;
        username = friend.username;
        icon = friend.icon;
        rank = friend.rank;
        relation = friend.relation;
        exp = friend.exp;
        elo = friend.elo;
        title = friend.title;
        side = friend.side;
        isOnline = friend.isOnline;
    }
}
