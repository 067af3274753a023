// Stand-in for the game's server: the end of a match and what follows it. At FINISH each signed-in
// member gets its reward line (GetEndOfGameStats: "exp|elo|points|coins|bonus", then the unlocks)
// worked out from the match's summary events within the daily caps, and its account is credited;
// rematch votes go to every member and a rematch restarts the room once every player has voted;
// a member who leaves or drops goes to the others as PlayerLeftRoom (HostLeft for the host).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Each account's coins and points earned in matches on its last day (UTC).</summary>
        public readonly Dictionary<int, (string Day, int Coins, int Points)> Today = new Dictionary<int, (string, int, int)>();
        /// <summary>The rematch votes of each match room.</summary>
        public readonly Dictionary<MatchRoom, HashSet<int>> RematchVotes = new Dictionary<MatchRoom, HashSet<int>>();

        void RegisterMatchEnd()
        {
            this.Handlers[PacketKind.playerWantsRematch] = (c, text) =>
            {
                MatchRoom room = this.MatchRoomOf(c);
                if (!this.RematchVotes.TryGetValue(room, out HashSet<int> votes)) this.RematchVotes[room] = votes = new HashSet<int>();
                votes.Add(c.Account.Id);
                foreach (Connection m in this.Members(room)) m.Send(PacketKind.playerWantsRematch, c.Account.Id.ToString());
            };
            // "id&id&": the voters. The room starts again only when every player of it voted.
            this.Handlers[PacketKind.Rematch] = (c, text) =>
            {
                MatchRoom room = this.MatchRoomOf(c);
                this.RematchVotes.TryGetValue(room, out HashSet<int> votes);
                if (votes == null || room.Members.Any(id => id > 0 && !votes.Contains(id))) return;
                this.RematchVotes.Remove(room);
                room.Started = false;
                room.Events.Clear();
                foreach (Connection m in this.Members(room)) m.Send(PacketKind.PlayerJoinedRoom, string.Join("/", room.Members));
            };
        }

        /// <summary>Called for RecordGameEvent "FINISH&amp;side&amp;" (1: the light side won).</summary>
        void FinishMatch(MatchRoom room, string text)
        {
            bool lightWon = text.Split('&')[1] == "1";
            string[] sides = room.Sides.Split('&');
            var dark = sides.Length > 1 ? sides[1].Split('|') : new string[0];
            foreach (Connection m in this.Members(room))
            {
                Account a = m.Account;
                bool won = dark.Contains(a.Id.ToString()) != lightWon;
                int trials = Stat(room, "EOGTRIAL", a.Id), energy = Stat(room, "EOGENERGY", a.Id);
                string day = DateTime.UtcNow.ToString("yyyy-MM-dd");
                if (!this.Today.TryGetValue(a.Id, out var today) || today.Day != day) today = (day, 0, 0);
                int exp = (won ? 40 : 20) + 5 * trials;
                int elo = Math.Max(won ? 20 : -10, -a.Rank);
                int points = Math.Max(0, Math.Min(won ? 1 : 0, this.DailyRewardCap - today.Points));
                int coins = Math.Max(0, Math.Min((won ? 60 : 30) + 5 * energy, this.DailyMoneraCap - today.Coins));
                int bonus = won && today.Coins == 0 ? 50 : 0;  // the day's first win
                this.Today[a.Id] = (day, today.Coins + coins, today.Points + points);
                a.Exp += exp; a.Rank += elo; a.RewardPoints += points; a.Coins += coins + bonus;
                m.Send(PacketKind.GetEndOfGameStats, exp + "|" + elo + "|" + points + "|" + coins + "|" + bonus + "\n" + string.Join("|", a.Unlocks));
            }
        }

        /// <summary>A player's value in the match's "EOG...&amp;0&amp;id,value|id,value" event.</summary>
        static int Stat(MatchRoom room, string name, int id)
        {
            string e = room.Events.LastOrDefault(x => x.StartsWith(name + "&"));
            string pair = e?.Split('&')[2].Split('|').FirstOrDefault(p => p.StartsWith(id + ","));
            return pair == null ? 0 : int.Parse(pair.Split(',')[1]);
        }

        /// <summary>The signed-in connections of the room's players.</summary>
        List<Connection> Members(MatchRoom room) =>
            this.connections.Where(m => m.Account != null && room.Members.Contains(m.Account.Id)).ToList();

        /// <summary>A player (or a bot) leaves or drops out of a match: the others are told, the host's leaving as HostLeft.</summary>
        public void Drop(int id)
        {
            lock (this.Sync) this.Drop(this.MatchRooms.Values.First(r => r.Members.Contains(id)), id);
        }

        void Drop(MatchRoom room, int id)
        {
            if (!room.Members.Contains(id)) return;
            PacketKind kind = room.Members[0] == id ? PacketKind.HostLeft : PacketKind.PlayerLeftRoom;
            foreach (Connection m in this.Members(room).Where(m => m.Account.Id != id)) m.Send(kind, id.ToString());
            room.Members.Remove(id);
            if (!room.Members.Any(m => m > 0)) foreach (int key in this.MatchRooms.Where(p => p.Value == room).Select(p => p.Key).ToList()) this.MatchRooms.Remove(key);
        }

        /// <summary>Tells the room of a player that the player is timing out ("+id") or back ("-id").</summary>
        public void TimingOut(int id, bool timingOut)
        {
            lock (this.Sync)
                foreach (Connection m in this.Members(this.MatchRooms.Values.First(r => r.Members.Contains(id))))
                    m.Send(PacketKind.PlayerIsTimingOut, (timingOut ? "+" : "-") + id);
        }
    }
}
