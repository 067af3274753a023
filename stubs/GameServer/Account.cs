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
        public int Coins;
        public int RewardPoints;
        public List<string> Unlocks = new List<string>();
        /// <summary>The GetCloudSave reply as sent; when null it is built from Coins, RewardPoints and Unlocks.</summary>
        public string CloudSave;
    }
}
