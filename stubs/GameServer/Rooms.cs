// Stand-in for the game's server: the rooms. A room is hosted (NewRoom), found by quick play
// (FindFirstRoom, which hosts a public room when none fits) or by its code or id (FindRoomByID),
// filled with players and bots, made public, private or friends-only, started, and left; friends are
// invited to it. A connection's RoomId names its room (0 for none), and the room's members hear each
// change: RoomReady (the room's details) to whoever arrives, PlayerJoinedRoom (the ids, host first)
// and PlayerLeftRoom (the leaver's id) to every member, HostLeft (the new host's id) when the host goes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed class Room
    {
        public int Id;
        public string Code = "";
        /// <summary>As the client's ROOM_TYPES: 0 public, 1 private, 2 friends only.</summary>
        public int Type;
        /// <summary>As the client's GAME_TYPE: 0 standard, 1 takeover.</summary>
        public int GameType;
        public int MaxPlayers;
        /// <summary>The expansion numbers the room plays with.</summary>
        public List<int> Expansions = new List<int>();
        /// <summary>Player ids, the host first; bots have negative ids.</summary>
        public readonly List<int> Members = new List<int>();
        public bool Started;

        public int Host { get { return this.Members.FirstOrDefault(id => id > 0); } }

        // id&code&type&GAME_TYPE&max&host&EX1|EX2 (Sydavik_methodProcessing_Interface.setRoomDetails).
        public string Details()
        {
            return string.Join("&", this.Id, this.Code, this.Type, this.GameType == 1 ? "TAKEOVER" : "STANDARD", this.MaxPlayers, this.Host,
                string.Join("|", this.Expansions.Select(e => "EX" + e)));
        }
    }

    public sealed partial class StandInServer
    {
        public readonly Dictionary<int, Room> Rooms = new Dictionary<int, Room>();
        /// <summary>Invitations not yet answered: (from, to, room id).</summary>
        public readonly List<(int From, int To, int Room)> Invites = new List<(int, int, int)>();
        readonly Random codes = new Random();

        public Room RoomOfConnection(Connection c)
        {
            return this.Rooms.TryGetValue(c.RoomId, out Room room) ? room : null;
        }

        void RegisterRooms()
        {
            // type&max&gameType&EX1&EX2...
            Handlers[PacketKind.NewRoom] = (c, text) =>
            {
                string[] f = text.Split('&');
                this.Join(c, this.NewRoom(int.Parse(f[0]), int.Parse(f[2]), int.Parse(f[1]), f.Skip(3)));
            };
            // max&gameType&EX1&EX2...: the first public room of that kind with room left, else a new one.
            Handlers[PacketKind.FindFirstRoom] = (c, text) =>
            {
                string[] f = text.Split('&');
                int max = int.Parse(f[0]), gameType = int.Parse(f[1]);
                List<int> expansions = Numbers(f.Skip(2));
                Room room = this.Rooms.Values.FirstOrDefault(r => r.Type == 0 && !r.Started && r.GameType == gameType && r.Members.Count < r.MaxPlayers
                    && r.Expansions.SequenceEqual(expansions));
                this.Join(c, room ?? this.NewRoom(0, gameType, max, f.Skip(2)));
            };
            // A room's code (or, from an invitation, its id); a refusal comes back as FindRoomByID.
            Handlers[PacketKind.FindRoomByID] = (c, text) =>
            {
                Room room = this.Rooms.Values.FirstOrDefault(r => !r.Started && (r.Code == text.ToUpperInvariant() || r.Id.ToString() == text));
                if (room == null || room.Type == 2 && this.Relation(c.Account, this.Accounts.FirstOrDefault(a => a.Id == room.Host)) != 3)
                    c.Send(PacketKind.FindRoomByID, "");
                else if (room.Members.Count >= room.MaxPlayers) c.Send(PacketKind.FindRoomByID, "ROOM_FULL");
                else if (room.Expansions.Any(e => !c.Account.Unlocks.Contains("EX" + e))) c.Send(PacketKind.FindRoomByID, "WRONG_EXPANSIONS");
                else this.Join(c, room);
            };
            Handlers[PacketKind.RoomReady] = (c, text) => { Room room = this.RoomOfConnection(c); if (room != null) c.Send(PacketKind.RoomReady, room.Details()); };
            Handlers[PacketKind.PlayerJoinedRoom] = (c, text) => { Room room = this.RoomOfConnection(c); if (room != null) c.Send(PacketKind.PlayerJoinedRoom, string.Join("/", room.Members)); };
            // ids ','-separated: their user records, '&'-separated; a bot's is marked as one.
            Handlers[PacketKind.GetUsers] = (c, text) => c.Send(PacketKind.GetUsers, string.Join("&", text.Split(',').Select(id =>
            {
                Account a = this.Accounts.FirstOrDefault(x => x.Id.ToString() == id);
                return a == null ? id + "|Bot||0|0|1||1" : string.Join("|", a.Id, a.Username, a.Icon, a.Rank, a.Exp, a.LightSkin ? 1 : 0, a.Title);
            })));
            Handlers[PacketKind.GetInfo] = (c, text) => { };  // the client's answer to the server's GetInfo: its id
            // &0 friends only, &1 private, &2 public; the host's change goes to every member as the room's details.
            Handlers[PacketKind.ChangeRoomState] = (c, text) =>
            {
                Room room = this.RoomOfConnection(c);
                if (room == null || c.Account == null || room.Host != c.Account.Id) return;
                room.Type = 2 - int.Parse(text.Split('&').Last());
                this.ToRoom(room, PacketKind.ChangeRoomState, room.Details());
            };
            Handlers[PacketKind.AddBotToRoom] = (c, text) =>
            {
                Room room = this.RoomOfConnection(c);
                if (room == null || room.Started || room.Members.Count >= room.MaxPlayers || !int.TryParse(text, out int bot) || bot >= 0 || room.Members.Contains(bot)) return;
                room.Members.Add(bot);
                this.ToRoom(room, PacketKind.PlayerJoinedRoom, string.Join("/", room.Members));
            };
            Handlers[PacketKind.StartRoom] = (c, text) =>
            {
                Room room = this.RoomOfConnection(c);
                if (room == null || room.Started || c.Account == null || room.Host != c.Account.Id) return;
                room.Started = true;
                this.ToRoom(room, PacketKind.GameStart, "");
            };
            // A player in a lobby room leaves it; one in a match only (no lobby room) leaves the match.
            Handlers[PacketKind.PlayerLeftRoom] = (c, text) => { if (this.RoomOfConnection(c) != null) this.Leave(c); else if (c.Account != null) this.Drop(this.MatchRoomOf(c), c.Account.Id); };
            Handlers[PacketKind.HostLeft] = (c, text) => this.Leave(c);
            // A friend's id: the invitation (room id&game type&the host's user record) goes to them when they are online.
            Handlers[PacketKind.InviteFriend] = (c, text) =>
            {
                Room room = this.RoomOfConnection(c);
                Connection friend = this.connections.FirstOrDefault(m => m.Account != null && m.Account.Id.ToString() == text);
                if (room == null || friend == null || this.Relation(c.Account, friend.Account) != 3) return;
                this.Invites.Add((c.Account.Id, friend.Account.Id, room.Id));
                friend.Send(PacketKind.InviteFriend, this.Invitation(c.Account, room));
            };
            Handlers[PacketKind.GetFriendInvites] = (c, text) => c.Send(PacketKind.GetFriendInvites, string.Join("\n", this.Invites
                .Where(i => c.Account != null && i.To == c.Account.Id && this.Rooms.ContainsKey(i.Room))
                .Select(i => this.Invitation(this.Accounts.First(a => a.Id == i.From), this.Rooms[i.Room]))));
            // A declined invitation (its room id): the inviter hears who declined.
            Handlers[PacketKind.RespondToFriendInvite] = (c, text) =>
            {
                foreach (var i in this.Invites.Where(i => c.Account != null && i.To == c.Account.Id && i.Room.ToString() == text).ToList())
                {
                    this.Invites.Remove(i);
                    foreach (Connection m in this.connections.Where(m => m.Account != null && m.Account.Id == i.From)) m.Send(PacketKind.RespondToFriendInvite, c.Account.Id.ToString());
                }
            };
            // players signed in|standard games|takeover games|open standard rooms|open takeover rooms.
            Handlers[PacketKind.GetNumberOfOnlinePlayers] = (c, text) => c.Send(PacketKind.GetNumberOfOnlinePlayers, string.Join("|",
                this.connections.Count(m => m.Account != null),
                this.Rooms.Values.Count(r => r.Started && r.GameType == 0), this.Rooms.Values.Count(r => r.Started && r.GameType == 1),
                this.Rooms.Values.Count(r => !r.Started && r.Type == 0 && r.GameType == 0), this.Rooms.Values.Count(r => !r.Started && r.Type == 0 && r.GameType == 1)));
        }

        Room NewRoom(int type, int gameType, int max, IEnumerable<string> expansions)
        {
            string code;
            do code = new string(Enumerable.Range(0, 5).Select(i => (char)('A' + this.codes.Next(26))).ToArray());
            while (this.Rooms.Values.Any(r => r.Code == code));
            var room = new Room { Id = this.Rooms.Count == 0 ? 1 : this.Rooms.Keys.Max() + 1, Code = code, Type = type, GameType = gameType, MaxPlayers = max, Expansions = Numbers(expansions) };
            this.Rooms[room.Id] = room;
            return room;
        }

        static List<int> Numbers(IEnumerable<string> expansions)
        {
            return expansions.Where(e => e.Length > 2).Select(e => int.Parse(e.Substring(2))).OrderBy(e => e).ToList();
        }

        void Join(Connection c, Room room)
        {
            if (c.Account == null) return;
            this.Leave(c);
            c.RoomId = room.Id;
            room.Members.Add(c.Account.Id);
            c.Send(PacketKind.RoomReady, room.Details());
            this.ToRoom(room, PacketKind.PlayerJoinedRoom, string.Join("/", room.Members));
        }

        // The leaver hears its own id too; a host's leaving hands the room to the next player, and a
        // room left without players is closed.
        void Leave(Connection c)
        {
            Room room = this.RoomOfConnection(c);
            if (room == null) return;
            int host = room.Host;
            this.ToRoom(room, PacketKind.PlayerLeftRoom, c.Account.Id.ToString());
            room.Members.Remove(c.Account.Id);
            c.RoomId = 0;
            if (room.Host == 0) this.Rooms.Remove(room.Id);
            else if (host == c.Account.Id)
            {
                int next = room.Host;
                room.Members.Remove(next);
                room.Members.Insert(0, next);
                this.ToRoom(room, PacketKind.HostLeft, next.ToString());
            }
        }

        string Invitation(Account from, Room room)
        {
            return room.Id + "&" + room.GameType + "&" + string.Join("|", from.Id, from.Username, from.Icon, from.Rank, from.Exp, from.LightSkin ? 1 : 0, from.Title);
        }

        void ToRoom(Room room, PacketKind kind, string text)
        {
            foreach (Connection m in this.connections.Where(m => m.RoomId == room.Id)) m.Send(kind, text);
        }
    }
}
