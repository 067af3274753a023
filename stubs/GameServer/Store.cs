// Stand-in for the game's server: the store and rewards. A coin purchase (UnlockedReward, the item's
// description id) is paid from the account's coins; the day's and the month's rewards are pending
// until claimed (GetPendingRewards, ClaimReward with the uuid); points above the monthly cap are
// exchanged for coins (ClaimReward "EXCHANGE_POINTS").
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed class Offer
    {
        public int Price;
        public string Key = "";
    }

    public sealed partial class StandInServer
    {
        /// <summary>The coin-priced store items, by description id.</summary>
        public readonly Dictionary<string, Offer> Offers = new Dictionary<string, Offer>();
        public int DailyRewardCoins = 50;
        /// <summary>Points spent (above the monthly cap) and coins given by one exchange: UI_Bonus_Unlock's 600 and its x100.</summary>
        public int ExchangePoints = 600;
        public int ExchangeCoins = 100;

        void RegisterStore()
        {
            // The store's catalogue, as the game ships its items (src/Resources/Store): every item on
            // sale, and the coin-priced ones by description id.
            this.ShopWhitelist.AddRange(new[] { "EX1", "PIC_EX1", "SKIN_MUKAKI_2", "TRIAL_SKIN_1", "PAWPRINT" });
            this.Offers["4"] = new Offer { Price = 100, Key = "PIC_EX1" };
            this.Offers["5"] = new Offer { Price = 300, Key = "SKIN_MUKAKI_2" };
            this.Offers["6"] = new Offer { Price = 200, Key = "TRIAL_SKIN_1" };
            this.Handlers[PacketKind.UnlockedReward] = (c, text) => { if (c.Account != null) c.Send(PacketKind.UnlockedReward, this.Buy(c.Account, text)); };
            this.Handlers[PacketKind.GetPendingRewards] = (c, text) =>
            {
                if (c.Account != null) c.Send(PacketKind.GetPendingRewards, string.Join("\n", this.PendingRewards(c.Account).Select(r => r.Key + "|" + r.Value)));
            };
            this.Handlers[PacketKind.ClaimReward] = (c, text) => { if (c.Account != null) c.Send(PacketKind.ClaimReward, this.Claim(c.Account, text)); };
        }

        // The cloud save after the purchase; unchanged when the item is unknown, owned or too dear.
        string Buy(Account account, string id)
        {
            if (this.Offers.TryGetValue(id, out Offer offer) && !account.Unlocks.Contains(offer.Key) && account.Coins >= offer.Price)
            {
                account.Coins -= offer.Price;
                account.Unlocks.Add(offer.Key);
            }
            return CloudSaveReply(account);
        }

        // code -> uuid: today's reward (UTC day), and the month's once the points reach the cap.
        Dictionary<string, string> PendingRewards(Account account)
        {
            DateTime now = DateTime.UtcNow;
            var rewards = new Dictionary<string, string>
            {
                ["DAILY_" + now.ToString("yyyy-MM-dd")] = "daily-" + account.Id + "-" + now.ToString("yyyy-MM-dd"),
            };
            if (account.RewardPoints >= this.MonthlyPointsCap)
                rewards["MONTHLY_" + now.ToString("yyyy-MM")] = "monthly-" + account.Id + "-" + now.ToString("yyyy-MM");
            return rewards.Where(r => !account.ClaimedRewards.Contains(r.Value)).ToDictionary(r => r.Key, r => r.Value);
        }

        // "EXCHANGE_POINTS|points|coins" for an exchange; "code|uuid" for a reward claimed; "EXPIRED"
        // for a reward of another day; "" when refused.
        string Claim(Account account, string text)
        {
            if (text == "EXCHANGE_POINTS")
            {
                if (account.RewardPoints - this.MonthlyPointsCap < this.ExchangePoints) return "";
                account.RewardPoints -= this.ExchangePoints;
                account.Coins += this.ExchangeCoins;
                return "EXCHANGE_POINTS|" + account.RewardPoints + "|" + account.Coins;
            }
            KeyValuePair<string, string> reward = this.PendingRewards(account).FirstOrDefault(r => r.Value == text);
            if (reward.Key == null)
                return text.StartsWith("daily-" + account.Id + "-") && !account.ClaimedRewards.Contains(text) ? "EXPIRED" : "";
            account.ClaimedRewards.Add(text);
            if (reward.Key.StartsWith("DAILY_")) account.Coins += this.DailyRewardCoins;
            else if (this.MonthlySkin != "" && !account.Unlocks.Contains(this.MonthlySkin)) account.Unlocks.Add(this.MonthlySkin);
            return reward.Key + "|" + text;
        }
    }
}
