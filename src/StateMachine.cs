using System.Collections.Generic;

/// <summary>
/// The rules stepper's whole state. Game, Functions and Run act on the static CurrentStates;
/// card IDs are positions in CardTable, player numbers positions in PlayerTable.
/// </summary>
public class StateMachine
{
    public static StateMachine CurrentStates = new StateMachine();

    public List<Player> PlayerTable = new List<Player>();
    public List<CardData> CardTable = new List<CardData>();
    public List<int> Deck = new List<int>();
    public List<int> Discard = new List<int>();
    public List<int> TrialPool = new List<int>();
    public List<int> PlayersinGame = new List<int>();
    public bool DisplayChecker;
    public int CurrentPhase;

    /// <summary>
    /// Starts a round: the deck, one empty seat per player ID with sides dealt by
    /// Functions.DetermineSide, no discard and no trial. The card table and the phase stay.
    /// </summary>
    public void InitialStates(List<int> Deck, List<int> Players)
    {
        var states = CurrentStates;
        states.Deck = new List<int>(Deck);
        states.Discard.Clear();
        states.TrialPool.Clear();
        states.PlayerTable.Clear();
        states.PlayersinGame.Clear();
        for (int i = 0; i < Players.Count; i++)
        {
            states.PlayerTable.Add(new Player { PlayerID = Players[i] });
            states.PlayersinGame.Add(i);
        }
        var functions = new Functions();
        var sides = functions.DetermineSide(Players);
        functions.RegisterSide(sides, 0);
        functions.RegisterSide(sides, 1);
    }
}
