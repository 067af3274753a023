// Stand-in for the game's server: the story save slots and story flags each player keeps (StorySave, Sydavik_ClientSetup_Interface).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Each player's save slots in order: slot id and the save string last pushed (id|bookmark|persistent|game|count).</summary>
        public readonly Dictionary<object, List<KeyValuePair<string, string>>> StorySlots = new Dictionary<object, List<KeyValuePair<string, string>>>();
        /// <summary>Each player's story flag text as last pushed.</summary>
        public readonly Dictionary<object, string> StoryFlags = new Dictionary<object, string>();

        // A signed-in player keeps slots on the account; a guest keeps them for the connection.
        static object Owner(Connection c) => (object)c.Account ?? c;

        List<KeyValuePair<string, string>> SlotsOf(Connection c)
        {
            if (!this.StorySlots.TryGetValue(Owner(c), out var slots)) this.StorySlots[Owner(c)] = slots = new List<KeyValuePair<string, string>>();
            return slots;
        }

        void RegisterStorySlots()
        {
            this.Handlers[PacketKind.getSaveSlotList] = (c, text) => c.Send(PacketKind.getSaveSlotList, string.Join("|", this.SlotsOf(c).Select(s => s.Key)));
            // A new empty slot; the reply is the whole list again.
            this.Handlers[PacketKind.makeNewSaveSlot] = (c, text) =>
            {
                string id = Guid.NewGuid().ToString();
                this.SlotsOf(c).Add(new KeyValuePair<string, string>(id, id + "||||0"));
                c.Send(PacketKind.makeNewSaveSlot, string.Join("|", this.SlotsOf(c).Select(s => s.Key)));
            };
            this.Handlers[PacketKind.getSaveSlotData] = (c, text) => c.Send(PacketKind.getSaveSlotData, this.SlotsOf(c).FirstOrDefault(s => s.Key == text).Value ?? "");
            // Kept only for a slot of this player; the reply is the slot id ("" when refused).
            this.Handlers[PacketKind.pushSaveSlotData] = (c, text) =>
            {
                var slots = this.SlotsOf(c);
                int i = slots.FindIndex(s => s.Key == text.Split('|')[0]);
                if (i >= 0) slots[i] = new KeyValuePair<string, string>(slots[i].Key, text);
                c.Send(PacketKind.pushSaveSlotData, i >= 0 ? slots[i].Key : "");
            };
            this.Handlers[PacketKind.PushStoryFlag] = (c, text) => this.StoryFlags[Owner(c)] = text;
            this.Handlers[PacketKind.GetStoryFlag] = (c, text) => c.Send(PacketKind.GetStoryFlag, this.StoryFlags.TryGetValue(Owner(c), out var f) ? f : "");
        }
    }
}
