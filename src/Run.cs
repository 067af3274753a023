/*
 * Drives one round of a card game from UI buttons. Initialize passes a four-card hand and an empty
 * played list to a new StateMachine; after that every button works on the static
 * StateMachine.CurrentStates and the Display.TextUI selection, and sets DisplayChecker after
 * changing them. Button_Proceed steps CurrentPhase forward from 0 to 5, while Button_Play and
 * Button_Fold act only in the phases they check. Game and Functions are created fresh in each
 * handler rather than kept as fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class Run : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Initialize();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Card IDs 0 to 3 form the starting hand. Only the static CurrentStates is used afterwards, so
    /// the local StateMachine is not kept.
    /// </summary>
    public void Initialize()
    {
        List<int> hand = new List<int>();

        hand.Add(0);
        hand.Add(1);
        hand.Add(2);
        hand.Add(3);

        List<int> PlayedHand = new List<int>();

        StateMachine sm = new StateMachine();

        sm.InitialStates(hand, PlayedHand);

        StateMachine.CurrentStates.DisplayChecker = true;
    }

    public void Button_Shuffle()
    {
        Game g = new Game();

        g.Shuffle();

        Debug.Log("Deck Shuffled.");

        StateMachine.CurrentStates.DisplayChecker = true;
    }

    public void Button_Reset()
    {
        // Initialize runs first, then the phase is forced to 0 so the next Proceed deals again.
        Initialize();

        StateMachine.CurrentStates.CurrentPhase = 0;
        StateMachine.CurrentStates.DisplayChecker = true;
    }

    /// <summary>
    /// Play_Button_condition is left in Display.TextUI as the result: 0 at the start of each
    /// handled phase, 1 on a successful play, -1 when a spell is refused.
    /// </summary>
    public void Button_Play()
    {
        Functions cf = new Functions();
        Game g = new Game();


        //play spell
        if (StateMachine.CurrentStates.CurrentPhase == 3)
        {

            Display.TextUI.Play_Button_condition = 0;
            // SpellType 3 or higher is refused; for example SpellType 2 reaches UseSpell and sets
            // 1, while SpellType 3 sets -1 and nothing is used.
            if (StateMachine.CurrentStates.CardTable[Display.TextUI.Selected_Card_ID].SpellType > 2)
            {
                Display.TextUI.Play_Button_condition = -1;
            }
            else
            {
                //use spell on player >:)
                g.UseSpell(Display.TextUI.Selected_Card_ID, Display.TextUI.Selected_Player);
                Display.TextUI.Play_Button_condition = 1;
            }



            // This log line runs whether or not the spell was used.
            Debug.Log(StateMachine.CurrentStates.PlayerTable[Display.TextUI.Selected_Player].PlayerID.ToString() + " plays " + StateMachine.CurrentStates.CardTable[Display.TextUI.Selected_Card_ID].CardName);


            StateMachine.CurrentStates.DisplayChecker = true;

        }


        //play trial
        if (StateMachine.CurrentStates.CurrentPhase == 4)
        {
            Display.TextUI.Play_Button_condition = 0;

            // Play and its log run once for each trial card whose suit matches the selected card;
            // with no match the condition stays 0.
            foreach (int thiscard in StateMachine.CurrentStates.TrialPool)
            {
                if (cf.CompareSuit(StateMachine.CurrentStates.CardTable[thiscard], StateMachine.CurrentStates.CardTable[Display.TextUI.Selected_Card_ID]) == true)
                {
                    Display.TextUI.Play_Button_condition = 1;
                    g.Play(Display.TextUI.Selected_Card_ID, Display.TextUI.Selected_Player);

                    Debug.Log(StateMachine.CurrentStates.PlayerTable[Display.TextUI.Selected_Player].PlayerID.ToString() + " plays " + StateMachine.CurrentStates.CardTable[Display.TextUI.Selected_Card_ID].CardName);

                }
                StateMachine.CurrentStates.DisplayChecker = true;

            }

        }


        if (StateMachine.CurrentStates.CurrentPhase == 5)
        {
            Display.TextUI.Play_Button_condition = 0;
        }




    }

    public void Button_Fold()
    {
        Game g = new Game();

        // Folding is only possible in phase 4; in any other phase the button does nothing.
        if (StateMachine.CurrentStates.CurrentPhase == 4)
        {
            g.Fold(StateMachine.CurrentStates.PlayerTable[Display.TextUI.Selected_Player]);
            Debug.Log(StateMachine.CurrentStates.PlayerTable[Display.TextUI.Selected_Player].PlayerID.ToString() + "folds.");
            StateMachine.CurrentStates.DisplayChecker = true;
        }


    }


    public void Button_Proceed()
    {
        Game g = new Game();

        switch (StateMachine.CurrentStates.CurrentPhase)
        {
            case 0:

                //deal

                for (int i = 0; i<4;i++)
                {
                    g.Distribute();
                }

                StateMachine.CurrentStates.DisplayChecker = true;
                StateMachine.CurrentStates.CurrentPhase = 1;


                break;

            case 1:
                //throw trial

                g.Trial();


                StateMachine.CurrentStates.DisplayChecker = true;
                StateMachine.CurrentStates.CurrentPhase = 2;

                break;

            case 2:

                //ready for spell

                StateMachine.CurrentStates.DisplayChecker = true;
                StateMachine.CurrentStates.CurrentPhase = 3;

                break;

            case 3:
                //ready to lie

                foreach (Fields.Player ThisPlayer in StateMachine.CurrentStates.PlayerTable)
                {
                    // Each player's Marker_Played is cleared before phase 4 opens for plays.
                    ThisPlayer.Marker_Played = false;
                }

                StateMachine.CurrentStates.DisplayChecker = true;
                StateMachine.CurrentStates.CurrentPhase = 4;
                break;

            case 4:
                //finish against trial

                int play_condition = g.SettlePlay();

                // SettlePlay returning 0 keeps the round in phase 4 so Proceed can be pressed
                // again; 1 moves on to phase 5; any other value changes nothing.
                if (play_condition == 0)
                {
                    Debug.Log("Player Unfinished!");
                }

                if (play_condition == 1)
                {
                    StateMachine.CurrentStates.DisplayChecker = true;
                    StateMachine.CurrentStates.CurrentPhase = 5;

                }

                break;




            // Phase 5 and any unknown phase are ignored, so only Button_Reset returns the round to
            // phase 0.
            default:


                break;
        }






    }


}
