// Stand-in for the game's server: the packet kinds of a match (the sides and the game's events
// recorded; bots are added and the room started in Rooms.cs). ReceiveGameData is passed on to every member
// of the room in StandInServer. The room of a connection without one (RoomId 0) is its own.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>A room's match as the stand-in keeps it.</summary>
    public sealed class MatchRoom
    {
        /// <summary>Player ids in joining order (the first is the host); bots have negative ids.</summary>
        public readonly List<int> Members = new List<int>();
        public bool Started;
        /// <summary>The last UpdateGameInfo body: Dark&amp;ids&amp;Light&amp;ids.</summary>
        public string Sides = "";
        public readonly List<string> Events = new List<string>();
    }

    public sealed partial class StandInServer
    {
        public readonly Dictionary<int, MatchRoom> MatchRooms = new Dictionary<int, MatchRoom>();

        public MatchRoom MatchRoomOf(Connection c)
        {
            int key = c.RoomId == 0 ? -c.Id : c.RoomId;
            if (!this.MatchRooms.TryGetValue(key, out MatchRoom room))
            {
                room = new MatchRoom();
                foreach (Connection m in this.RoomOf(c)) if (m.Account != null) room.Members.Add(m.Account.Id);
                this.MatchRooms[key] = room;
            }
            return room;
        }

        void RegisterMatch()
        {
            this.Handlers[PacketKind.UpdateGameInfo] = (c, text) => this.MatchRoomOf(c).Sides = text;
            this.Handlers[PacketKind.RecordGameEvent] = (c, text) => { this.MatchRoomOf(c).Events.Add(text); if (text.StartsWith("FINISH&")) this.FinishMatch(this.MatchRoomOf(c), text); };
        }
    }
}
