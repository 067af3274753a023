// Stand-in for the game's server: the profile's packets. UpdateProfile keeps a field of the signed-in
// account (0 icon, 1 side, 2 story save slot, 3 title; no reply), getMyPlayerInfo answers its user record and
// GetPlayerStats its stats in the '$' sections PlayerStats.updateStats reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>One player's match stats. The per-id tables map an id to its count for (standard, takeover).</summary>
    public sealed class PlayerStatsRecord
    {
        public int StandardGames, StandardGamesWon, TakeOverGames, TakeOverGamesWon;
        public int StandardEnergy, TakeOverEnergy;
        public int StandardTrials, StandardTrialsWon, TakeOverTrials, TakeOverTrialsWon;
        public readonly Dictionary<int, (int standard, int takeOver)> HeroSummoned = new Dictionary<int, (int, int)>(),
            SpellsUsed = new Dictionary<int, (int, int)>(), HeroUsed = new Dictionary<int, (int, int)>(), HeroFlipped = new Dictionary<int, (int, int)>();
    }

    public sealed partial class StandInServer
    {
        /// <summary>Stats by account id; an account with none has all zero.</summary>
        public readonly Dictionary<int, PlayerStatsRecord> Stats = new Dictionary<int, PlayerStatsRecord>();

        public PlayerStatsRecord StatsOf(Account a)
        {
            lock (this.Sync)
            {
                if (!this.Stats.TryGetValue(a.Id, out PlayerStatsRecord s)) this.Stats[a.Id] = s = new PlayerStatsRecord();
                return s;
            }
        }

        void RegisterProfile()
        {
            this.Handlers[PacketKind.UpdateProfile] = (c, text) =>
            {
                string[] f = text.Split(new[] { '&' }, 2);
                if (c.Account == null || f.Length < 2) return;
                string value = Uri.UnescapeDataString(f[1]);
                if (f[0] == "0") c.Account.Icon = value;
                else if (f[0] == "1") c.Account.LightSkin = value == "1";
                else if (f[0] == "2") c.Account.StorySlot = value;
                else if (f[0] == "3") c.Account.Title = value;
            };
            this.Handlers[PacketKind.getMyPlayerInfo] = (c, text) =>
            {
                Account a = c.Account;
                if (a != null) c.Send(PacketKind.getMyPlayerInfo, string.Join("|", a.Id, a.Username, a.Icon, a.Rank, a.Exp, a.LightSkin ? 1 : 0, a.Title));
                if (a != null) c.Send(PacketKind.SaveDeck, DeckList(a));  // then the decks the menu loads (Decks.cs)
            };
            this.Handlers[PacketKind.GetPlayerStats] = (c, text) =>
            {
                if (c.Account != null) c.Send(PacketKind.GetPlayerStats, StatsReply(c.Account.Id, this.StatsOf(c.Account)));
            };
        }

        // id|takeOverWon|takeOver|standardWon|standard $ summoned $ spells $ used $ flipped (each "id,count,mode" '|'-separated,
        // mode 0 standard, 1 takeover) $ standardEnergy|takeOverEnergy $ standardTrialsWon,standardTrials|takeOverTrialsWon,takeOverTrials
        static string StatsReply(int id, PlayerStatsRecord s)
        {
            string Table(Dictionary<int, (int standard, int takeOver)> t) => string.Join("|", t.SelectMany(e => new[] { (e.Key, e.Value.standard, 0), (e.Key, e.Value.takeOver, 1) })
                .Where(e => e.Item2 != 0).Select(e => e.Item1 + "," + e.Item2 + "," + e.Item3));
            return string.Join("$", id + "|" + s.TakeOverGamesWon + "|" + s.TakeOverGames + "|" + s.StandardGamesWon + "|" + s.StandardGames,
                Table(s.HeroSummoned), Table(s.SpellsUsed), Table(s.HeroUsed), Table(s.HeroFlipped),
                s.StandardEnergy + "|" + s.TakeOverEnergy,
                s.StandardTrialsWon + "," + s.StandardTrials + "|" + s.TakeOverTrialsWon + "," + s.TakeOverTrials);
        }
    }
}
