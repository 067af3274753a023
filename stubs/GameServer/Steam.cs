// Stand-in for the game's server: the game pass and Steam purchases. SteamLinkUserAcount's session ticket is
// checked with Steam's web side (the Steamworks stand-in) and answered with the account's pass state by name
// (SteamAcountStatusResponse); BindSteamToUser binds a Steam id to the account; SteamInitMTX starts an order
// with Steam, and SteamConfirmMTX unlocks the item only when Steam finalises the order as authorised.
using System.Collections.Generic;
using System.Linq;
using Steamworks;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Each Steam user's open order: its number and the item's store id.</summary>
        readonly Dictionary<string, KeyValuePair<ulong, string>> steamOrders = new Dictionary<string, KeyValuePair<ulong, string>>();
        ulong lastOrder;

        void RegisterSteam()
        {
            this.Handlers[PacketKind.SteamLinkUserAcount] = (c, text) =>
            {
                if (c.Account != null) c.Send(PacketKind.SteamAcountStatusResponse, this.PassState(c.Account, SteamWebApi.AuthenticateUserTicket(text)));
            };
            this.Handlers[PacketKind.BindSteamToUser] = (c, text) =>
            {
                bool steam = c.Account != null && text != "" && text != "0";
                if (steam) c.Account.SteamId = text;
                c.Send(PacketKind.BindSteamToUser, steam ? "bound" : "unbound_steamFail");
            };
            // "steamid&language&storeID"
            this.Handlers[PacketKind.SteamInitMTX] = (c, text) =>
            {
                string[] parts = text.Split('&');
                if (c.Account == null || !ulong.TryParse(parts[0], out ulong steamId)) return;
                this.steamOrders[parts[0]] = new KeyValuePair<ulong, string>(++this.lastOrder, parts[2]);
                SteamWebApi.InitTxn(steamId, this.lastOrder);
            };
            // "steamid&1&" when the user authorised the order, "steamid&0&" when not.
            this.Handlers[PacketKind.SteamConfirmMTX] = (c, text) =>
            {
                string[] parts = text.Split('&');
                if (c.Account == null || !this.steamOrders.Remove(parts[0], out KeyValuePair<ulong, string> order)) return;
                if (parts[1] == "1" && SteamWebApi.FinalizeTxn(order.Key) && this.ShopWhitelist.Contains(order.Value) && !c.Account.Unlocks.Contains(order.Value))
                    c.Account.Unlocks.Add(order.Value);
            };
        }

        // A ticket Steam did not make fails; otherwise the account is bound to this Steam user, or can be bound
        // (neither bound elsewhere), or not.
        string PassState(Account account, ulong steamId)
        {
            if (steamId == 0) return "unbound_authFail";
            string id = steamId.ToString();
            if (account.SteamId == id) return "bound";
            return account.SteamId == "" && !this.Accounts.Any(a => a.SteamId == id) ? "unbound_valid" : "unbound_invalid";
        }
    }
}
