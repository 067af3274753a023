using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Display
{
    /// <summary>
    /// The rules stepper's screen: holds the selection Run's buttons act on and the result of the
    /// last Play, and rewrites its text from StateMachine.CurrentStates whenever DisplayChecker is
    /// raised.
    /// </summary>
    public class TextUI : MonoBehaviour
    {
        public static int Selected_Card_ID;
        public static int Selected_Player;
        public static int Play_Button_condition;

        public Text text;

        void Update()
        {
            var states = StateMachine.CurrentStates;
            if (!states.DisplayChecker) return;
            states.DisplayChecker = false;
            var sb = new StringBuilder();
            sb.AppendLine("Phase " + states.CurrentPhase + "  Play " + Play_Button_condition);
            sb.AppendLine("Deck " + string.Join(",", states.Deck) + "  Trial " + string.Join(",", states.TrialPool) + "  Discard " + string.Join(",", states.Discard));
            foreach (var p in states.PlayerTable)
                sb.AppendLine("Player " + p.PlayerID + " side " + p.side + " hand " + string.Join(",", p.Hand) + " energy " + string.Join(",", p.Energy_Player) + (p.Marker_Played ? " played" : ""));
            text.text = sb.ToString();
        }
    }
}
