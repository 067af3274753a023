// Stand-in for the game's server: the deck slots and hero skin choices of an account.
using System;
using System.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        void RegisterDecks()
        {
            // "slot|card,card,..." keeps the slot's deck; the answer is the deck list (LoadAllDecks' shape).
            Handlers[PacketKind.SaveDeck] = (c, text) =>
            {
                if (c.Account == null) return;
                string[] parts = text.Split('|');
                c.Account.Decks[int.Parse(parts[0])] = parts[1];
                c.Send(PacketKind.SaveDeck, DeckList(c.Account));
            };
            Handlers[PacketKind.SetActiveDeck] = (c, text) => { if (c.Account != null) c.Account.ActiveDeck = int.Parse(text); };
            // The skin keys '|'-separated; answered with the keys kept.
            Handlers[PacketKind.PushSkinSettings] = (c, text) =>
            {
                if (c.Account == null) return;
                c.Account.SkinSettings = text.Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
                c.Send(PacketKind.PushSkinSettings, string.Join("|", c.Account.SkinSettings));
            };
        }

        /// <summary>One "slot|card,card,..." line a saved deck.</summary>
        public static string DeckList(Account account)
        {
            return string.Join("\n", account.Decks.Select(d => d.Key + "|" + d.Value));
        }
    }
}
