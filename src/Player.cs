using System.Collections.Generic;

namespace Fields
{
    /// <summary>
    /// One seat of the prototype's rules stepper, held in StateMachine.CurrentStates.PlayerTable.
    /// </summary>
    public class Player
    {
        public int PlayerID;
        public int side;
        public List<int> Energy_Player = new List<int>();
        public List<int> Hand = new List<int>();
        public List<int> Hand_Eligible = new List<int>();
        public bool Marker_Played;
        public bool Marker_AskSpell;

        public enum PlayerName { player, opponent }
    }
}

/// <summary>
/// The same player under the global name PlayerListener and the rules files use.
/// </summary>
public class Player : Fields.Player { }
