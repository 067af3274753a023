// Stand-in for the game's server: one player's account as the stand-in keeps it in memory.
using System.Collections.Generic;

namespace GameServer
{
    public sealed class Account
    {
        public int Id;
        public string Username = "";
        public string Email = "";
        public string Password = "";
        public string LoginToken = "";
        public string Icon = "";
        public int Rank;
        public int Exp;
        public bool LightSkin = true;
        /// <summary>Whether the player takes the game's e-mails (asked at sign-up).</summary>
        public bool OptIn;
        public string Title = "";
        /// <summary>The story save slot the player chose, as UpdateProfile sent it; "" when none.</summary>
        public string StorySlot = "";
        public int Coins;
        public int RewardPoints;
        public List<string> Unlocks = new List<string>();
        /// <summary>The uuids of the daily and monthly rewards claimed (Store.cs).</summary>
        public List<string> ClaimedRewards = new List<string>();
        /// <summary>The Steam id bound to the account; "" when none.</summary>
        public string SteamId = "";
        /// <summary>The GetCloudSave reply as sent; when null it is built from Coins, RewardPoints and Unlocks.</summary>
        public string CloudSave;
        /// <summary>Saved decks by slot, each the comma-joined card numbers as SaveDeck sent them; the equipped slot.</summary>
        public SortedDictionary<int, string> Decks = new SortedDictionary<int, string>();
        public int ActiveDeck;
        public List<string> SkinSettings = new List<string>();
    }
}
