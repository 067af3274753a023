// Stand-in for the game's server: the friends list, player search, friend requests and removal,
// answered from the accounts, who is connected and the requests between players.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Friend requests as (from, to) account ids; a request each way makes two players friends.</summary>
        public readonly HashSet<(int From, int To)> FriendRequests = new HashSet<(int, int)>();

        void RegisterFriends()
        {
            Handlers[PacketKind.GetFriendsList] = (c, text) => c.Send(PacketKind.GetFriendsList, FriendRows(c.Account, Accounts.Where(a => Relation(c.Account, a) != 0)));
            Handlers[PacketKind.FindFriend] = (c, text) => c.Send(PacketKind.FindFriend, FriendRows(c.Account,
                Accounts.Where(a => a != c.Account && text != "" && a.Username.Contains(text, StringComparison.OrdinalIgnoreCase))));
            Handlers[PacketKind.AddFriend] = (c, text) => ChangeFriend(c, PacketKind.AddFriend, text);
            Handlers[PacketKind.RemoveFriend] = (c, text) => ChangeFriend(c, PacketKind.RemoveFriend, text);
        }

        // AddFriend sends (or accepts) a request; RemoveFriend drops the requests both ways (decline or
        // remove). The answer is the other player's row as it now stands.
        void ChangeFriend(Connection c, PacketKind kind, string text)
        {
            Account other = Accounts.FirstOrDefault(a => a.Id.ToString() == text);
            if (c.Account == null || other == null || other == c.Account) { c.Send(kind, ""); return; }
            if (kind == PacketKind.AddFriend) FriendRequests.Add((c.Account.Id, other.Id));
            else FriendRequests.RemoveWhere(r => r == (c.Account.Id, other.Id) || r == (other.Id, c.Account.Id));
            c.Send(kind, FriendRows(c.Account, new[] { other }));
        }

        /// <summary>As the client's FRIEND_LIST_STATUS: 0 none, 1 request sent, 2 request received, 3 friends.</summary>
        public int Relation(Account me, Account other)
        {
            if (me == null || other == me) return 0;
            return (FriendRequests.Contains((me.Id, other.Id)) ? 1 : 0) + (FriendRequests.Contains((other.Id, me.Id)) ? 2 : 0);
        }

        // A line a player: id|name|icon|elo|exp|side|title|online|relation.
        string FriendRows(Account me, IEnumerable<Account> players)
        {
            return string.Join("\n", players.Select(a => string.Join("|", a.Id, a.Username, a.Icon, a.Rank, a.Exp, a.LightSkin ? 1 : 0, a.Title,
                this.connections.Any(c => c.Account == a) ? 1 : 0, Relation(me, a))));
        }
    }
}
