using System;
using UnityEngine;
using UnityEngine.Events;

public class Seal_Stage : MonoBehaviour
{

    public bool godSide = true;
    public IntList_Reference lightHerosActivated;
    public IntList_Reference darkHerosActivated;
    public int sealCount;
    public Int_Reference maxSeals;
    public UnityEvent noWin;
    public static Seal_Stage me;
    public Int_Reference sideThatWon;
    public Int_Reference GameType;
    [SerializeField]
    private PacketMaker packetMaker;
    [SerializeField]
    private Int_Reference GameTurn;

    [SerializeField]
    private PlayerList_Reference playersInGame;
    
    public void Start()
    {
        me = this;
    }

    public void flipSeal(bool lightSide)
    {
        if (godSide == lightSide)
        {
            sealCount++;
            int barpos = 0;
            // Bar 1 is the god side's half and bar 2 the dark side's, picked from the current
            // holder before any handover.
            if (godSide)
            {
                barpos = 1;
            }
            else
            {
                barpos = 2;
            }

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(barpos);

            //Will NOT trigger if seal count is 0
            if (sealCount >= maxSeals.value)
            {
                if (godSide)
                {
                    godWins();
                }
                else
                {
                    darkWins();
                }
            }
        }
        else
        {
            sealCount--;
            int barpos = 0;
            if (godSide)
            {
                barpos = 1;
            }
            else
            {
                barpos = 2;
            }

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(barpos);

            // Zero or below means the holding side lost its last seal; the acting side takes over
            // with a count of 1, so the track never rests at zero outside GameType 0.
            if (sealCount <= 0)
            {
                //godSide just gets flipped in this if statement
                godSide = lightSide;
                if (godSide)
                {
                    barpos = 1;
                }
                else
                {
                    barpos = 2;
                }
                sealCount = 1;
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(barpos);
            }

            
        }
    }

    public void flipSeal(Int_Data heroVar)
    {
        // A hero counts as light only when its runtime value is in lightHerosActivated; any other
        // hero, including one in neither list, is treated as dark.
        bool lightSide = lightHerosActivated.value.Contains(heroVar.runtimeValue);
        if (GameType.value == 1)
        {
            //evaluating if the activated hero matches the current side
            if (lightSide)
            {
                //activated a light hero
                if (godSide)
                {
                    // Increment happens before the draw and the win check, so with maxSeals 3 the
                    // third matching activation wins the match.
                    sealCount++;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
                    if (sealCount >= maxSeals.value)
                    {
                        if (godSide)
                        {
                            godWins();
                        }
                        else
                        {
                            darkWins();
                        }
                    }
                }
                else
                {
                    // The dark side holds the track here, so a light activation takes one seal
                    // back from the dark half before any handover.
                    sealCount--;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(2);
                    if (sealCount <= 0)
                    {
                        // Count drained to zero: the track passes to the light side and starts at
                        // one seal, drawn on the light half.
                        godSide = true;
                        sealCount = 1;
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
                    }
                }

                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().UpdateHealth(true, true, 1);
            }
            else
            {
                if (godSide)
                {
                    sealCount++;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
                    if (sealCount >= maxSeals.value)
                    {
                        if (godSide)
                        {
                            godWins();
                        }
                        else
                        {
                            darkWins();
                        }
                    }
                }
                else
                {
                    sealCount--;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(2);
                    if (sealCount <= 0)
                    {
                        // When godSide is false and a dark hero is activated, the count still
                        // drops and the track ends up with the dark side, mirroring the light
                        // branch above it.
                        godSide = false;
                        sealCount = 1;
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
                    }
                }

                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().UpdateHealth(true, true, 1);
            }
        }
        else if (GameType.value == 0)
        {
            Debug.Log("Hero flip seal.");
            // GameType 0 always counts toward the god side, whichever hero was activated;
            // lightSide is not used on this path.
            godSide = true;
            sealCount++;
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
            if (sealCount >= maxSeals.value)
            {
                if (godSide)
                {
                    godWins();
                }
                else
                {
                    darkWins();
                }
            }
        }
        else
        {
            Debug.LogError("Seal_Stage calling a part that probably shouldn't be called.");
            int abar = 0;
            if (godSide)
            {
                abar = 1;
            }
            else
            {
                abar = 2;
            }

            if (godSide == lightSide)
            {
                sealCount++;
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(abar);

                //Will NOT trigger if seal count is 0
                if (sealCount >= maxSeals.value)
                {
                    if (godSide)
                    {
                        godWins();
                    }
                    else
                    {
                        darkWins();
                    }
                }
            }
            else
            {
                // Never true here, since this branch only runs when GameType is neither 0 nor 1.
                if (GameType.value == 0)
                {
                    sealCount++;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(abar);
                    return;
                }
                sealCount--;
                int barpos = 0;
                if (godSide)
                {
                    barpos = 1;
                }
                else
                {
                    barpos = 2;
                }

                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(barpos);

                if (sealCount <= 0)
                {
                    // Also never true for the same reason; the handover below always runs on this
                    // path.
                    if(GameType.value == 0)
                    {
                        sealCount = 0;
                        return;
                    }
                    //godSide just gets flipped in this if statement
                    godSide = lightSide;
                    if (godSide)
                    {
                        barpos = 1;
                    }
                    else
                    {
                        barpos = 2;
                    }
                    sealCount = 1;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(barpos);
                }
            }
        }
    }

    public void closeSeal(bool lightSide)
    {
        int barpos = 0;
        if (godSide)
        {
            barpos = 1;
        }
        else
        {
            barpos = 2;
        }

        if (godSide == lightSide)
        {
            sealCount--;
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(barpos);

            if (sealCount <= 0)
            {
                // Closing a seal on the holder's own side can hand the track to the other side;
                // the new holder starts with one seal.
                godSide = !lightSide;
                if (godSide)
                {
                    barpos = 1;
                }
                else
                {
                    barpos = 2;
                }
                sealCount = 1;
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(barpos);
            }
        }
        else
        {
            // Closing a seal against the other side counts toward the current holder and can end
            // the match.
            sealCount++;
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(barpos);

            if (sealCount >= maxSeals.value)
            {
                if (godSide)
                {
                    godWins();
                }
                else
                {
                    darkWins();
                }
            }
        }
    }
    
    public void closeSeal(Int_Data heroVar)
    {
        bool lightSide = lightHerosActivated.value.Contains(heroVar.runtimeValue);
        if (GameType.value == 1)
        {
            if (lightSide)
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().UpdateHealth(false, true, 1);
                if (godSide)
                {
                    sealCount--;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(1);
                    if(sealCount <= 0)
                    {

                        // Track changes hands when the god side's count drains to zero: it
                        // restarts at one on the dark half, so sealCount stays at least 1 after a
                        // handover.
                        sealCount = 1;
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(2);
                        godSide = false;
                    }
                }
                else
                {
                    sealCount++;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(2);
                }
            }
            else
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().UpdateHealth(true, true, 1);

                if (godSide)
                {
                    sealCount++;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
                }
                else
                {
                    sealCount--;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(2);
                    if (sealCount <= 0)
                    {
                        sealCount = 1;
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(1);
                        godSide = true;
                    }
                }
            }

           
            // In GameType 1 the win check runs once after both branches, so a handover that resets
            // sealCount to 1 only triggers a win when maxSeals.value is 1 or less.
            if (sealCount >= maxSeals.value)
            {
                if (godSide)
                {
                    godWins();
                }
                else
                {
                    darkWins();
                }
            }
        }
        else if (GameType.value == 0)
        {
            // In GameType 0 the count never goes below zero and the side never changes, so closing
            // a seal on an empty track does nothing.
            if(sealCount > 0) {
                sealCount--;
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(1);
                return;
            }
            //otherwise do nothing
        }
        else
        {
            int bar = 0;
            if (godSide)
            {
                bar = 1;
            }
            else
            {
                bar = 2;
            }

            if (godSide == lightSide)
            {
                sealCount--;

                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Return_Seal_Card(bar);

                if (sealCount <= 0)
                {
                    if (GameType.value == 0)
                    {
                        sealCount = 0;
                        return;
                    }
                    godSide = !lightSide;
                    if (godSide)
                    {
                        bar = 1;
                    }
                    else
                    {
                        bar = 2;
                    }
                    sealCount = 1;
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(bar);
                }
            }
            else
            {
                sealCount++;

                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Seal_Card(bar);

                if (sealCount >= maxSeals.value)
                {
                    if (godSide)
                    {
                        godWins();
                    }
                    else
                    {
                        darkWins();
                    }
                }
            }
        }
    }

    public void startSealStage()
    {

        // Both activation lists are emptied each stage so light/dark lookups only see heroes
        // activated in the current stage.
        if (this.lightHerosActivated.value.Count > 0)
        {
            this.lightHerosActivated.value.Clear();
        }
        if (this.darkHerosActivated.value.Count > 0)
        {
            this.darkHerosActivated.value.Clear();
        }
        // A track already full at stage start ends the match for the god side only, even if the
        // dark side holds it.
        if (this.sealCount >= this.maxSeals.value)
        {
            this.godWins();
        }
        else
        {
            this.noWin.Invoke();
        }
    }

    public void SendGameSummaryData()
    {
        // Update Rounds values, must be same for each player
        string rounds = "";
        string causesUsed = "";
        PlayerInfo myPlayerInfo = null;
        foreach (PlayerInfo playerInfo in playersInGame.value)
        {
            // Entries are "id,value" pairs joined by "|", e.g. players 7 and 9 with 2 and 3 trials
            // give "7,2|9,3"; the first entry gets no leading separator.
            rounds = rounds + (rounds == "" ? "" : "|") + playerInfo.id + "," + playerInfo.trailsPassed;
            causesUsed = causesUsed + (causesUsed == "" ? "" : "|") + playerInfo.id + "," + playerInfo.playerEnergyUsed;
        
            // myPlayerInfo stays null when no player id matches this client's id; the log below
            // reads its fields.
            if (Hero_Stage.me.myID.value == int.Parse(playerInfo.id))
            {
                myPlayerInfo = playerInfo;
            }

        }

        // The three summary packets go out before the FINISH packet sent by godWins or darkWins.
        packetMaker.makePacket(PacketType.RecordGameEvent, "EOGROUNDS&0&" + GameTurn.value);
        packetMaker.makePacket(PacketType.RecordGameEvent, "EOGTRIAL&0&" + rounds);
        packetMaker.makePacket(PacketType.RecordGameEvent, "EOGENERGY&0&" + causesUsed);
        Debug.LogError("Player Summary Sent | Rounds: " + GameTurn.value + " | Trials Passed: " + myPlayerInfo.trailsPassed + " | Energy Used: " + myPlayerInfo.playerEnergyUsed);


    }

    public void godWins()
    {
        // The gameOver guard makes the ending run once; a later call from another flip or close is
        // ignored.
        if (!HeroProcessing.me.gameOver)
        {
            HeroProcessing.me.gameOver = true;
            HeroProcessing.me.stopHero = true;

            // Closing of Timer System prevents seal stage from regenerating after game ends
            Trial_Timer_System.me.Stop_All_Timers(true);
            
            SendGameSummaryData();

            // Listening for rewards starts before FINISH is sent, so a quick server reply is not
            // missed.
            SetReadyForGameResultsFeedback();
            
            packetMaker.makePacket(PacketType.RecordGameEvent, "FINISH&1&");
            Debug.LogError("God wins called");
            // 1 marks a god win; darkWins sets 0, matching the flag in the FINISH packet.
            sideThatWon.value = 1;
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Win).GetComponent<UI_Trial_Win>().Show_Anim(true, 4, delegate {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Win).GetComponent<UI_Trial_Win>().Hide_Anim(delegate {
                    // The state change runs only after the win animation shows and then hides.
                    Core_Hook_System.me.changeState(12);
                });
            });
            
        }
    }

    public void darkWins()
    {
        if (!HeroProcessing.me.gameOver)
        {
            HeroProcessing.me.gameOver = true;
            HeroProcessing.me.stopHero = true;

            // Closing of Timer System prevents seal stage from regenerating after game ends
            Trial_Timer_System.me.Stop_All_Timers(true);

            SendGameSummaryData();

            SetReadyForGameResultsFeedback();            
            packetMaker.makePacket(PacketType.RecordGameEvent, "FINISH&0&");
            Debug.LogError("Devil wins called");
            sideThatWon.value = 0;
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Win).GetComponent<UI_Trial_Win>().Show_Anim(false, 4, delegate {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Win).GetComponent<UI_Trial_Win>().Hide_Anim(delegate {
                    Core_Hook_System.me.changeState(12);
                });
            });
        }
    }

    private void SetReadyForGameResultsFeedback()
    {
        Victory_System.me.StartListenForRewardsFromServer();
    }

    public void deactivateHeroAbility(int heroID)
    {
        UI_Trial_Mat matUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        // The hero id is cast to the MainMenuHeroScoll.Heroes enum; an id with no card on the mat
        // only logs an error.
        UI_Mat_Card activatedHero = matUI.Get_Hero((MainMenuHeroScoll.Heroes)heroID);
        if (activatedHero != null)
        {
            activatedHero.Hide_Ability_Token();
        }
        else
        {
            Debug.LogError("Failed to Decactivate Hero Activation Token, ID: " + heroID);
        }
    }
}
