// Stand-in for the game's server: the main menu's packets (the player's own info, a store item bought
// with coins, the reward points exchange), answered from the signed-in account.
using System.Collections.Generic;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Coin prices of the store items sold for coins, by description id.</summary>
        public readonly Dictionary<string, int> CoinPrices = new Dictionary<string, int>();

        void RegisterMainMenu()
        {
            // id|name|icon|rank|exp|side|title, as SignIn's user record.
            this.Handlers[PacketKind.getMyPlayerInfo] = (c, text) => c.Send(PacketKind.getMyPlayerInfo, c.Account == null ? "" :
                string.Join("|", c.Account.Id, c.Account.Username, c.Account.Icon, c.Account.Rank, c.Account.Exp, c.Account.LightSkin ? 1 : 0, c.Account.Title));
            // The item is bought when it is priced, not yet owned and affordable; the reply is the cloud save either way.
            this.Handlers[PacketKind.UnlockedReward] = (c, text) =>
            {
                if (c.Account == null) return;
                if (this.CoinPrices.TryGetValue(text, out int price) && !c.Account.Unlocks.Contains(text) && c.Account.Coins >= price)
                {
                    c.Account.Coins -= price;
                    c.Account.Unlocks.Add(text);
                }
                c.Send(PacketKind.UnlockedReward, CloudSaveReply(c.Account));
            };
            // EXCHANGE_POINTS|points|coins: points above the monthly cap buy ExchangeReturn coins per ExchangeMinimum points; "" when too few.
            this.Handlers[PacketKind.ClaimReward] = (c, text) =>
            {
                if (c.Account == null || text != "EXCHANGE_POINTS") return;
                if (c.Account.RewardPoints - this.MonthlyPointsCap < this.ExchangeMinimum)
                {
                    c.Send(PacketKind.ClaimReward, "");
                    return;
                }
                c.Account.RewardPoints -= this.ExchangeMinimum;
                c.Account.Coins += this.ExchangeReturn;
                c.Send(PacketKind.ClaimReward, "EXCHANGE_POINTS|" + c.Account.RewardPoints + "|" + c.Account.Coins);
            };
        }
    }
}
