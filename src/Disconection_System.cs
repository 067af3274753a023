/*
 * Handles a player leaving an online match so the game can continue without them. host_Left_Game
 * and player_Left_Game find the leaver's id and mark that PlayerInfo disconnected. They move the
 * host role when needed and declare a winner when at most one connected player, or no light-side
 * player, remains. They then branch on gameState to a stage handler that, mostly on the new host
 * only, drops the leaver from waiting lists or fills in their pending choice, and finally settle
 * countdowns that were waiting on them. PlayerIsTimingOut and DisplayPlayerTimeout separately show
 * or hide a possible-disconnect mark on a player icon.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Disconection_System : MonoBehaviour
{
    public PlayerList_Reference playersInGame;
    public Int_Reference gameState;
    public IntList_Reference playersActing;
    public Disconection_System me;
    public Int_Reference hostID;
    public Int_Reference amHost;
    public Hero_Stage hero_stage;
    public Deck_System deckSys;
    [SerializeField]
    private Int_Reference mainMenuOpen;

    /// <summary>
    /// Ids arrive as strings and are parsed with a fixed culture, so the result does not depend on
    /// the device's locale.
    /// </summary>
    private static readonly CultureInfo parseCulture = new CultureInfo("en-US");

    public void Start()
    {
        me = this;
        // Looked up by key at Start, replacing whatever was assigned to the serialized field.
        mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
    }

    /// <summary>
    /// Outside gameState 12 the argument is ignored and the leaver is taken to be the current
    /// hostID, so this has to run before anything else changes hostID.
    /// </summary>
    public void host_Left_Game(object o)
    {
        if (gameState.value != 12)
        {
            int leftId = hostID.value;
            show_Disconnect(leftId);
            // Order matters: update_playerInfo marks the old host disconnected before change_Host
            // picks the first player still connected, so the leaver cannot be chosen again.
            update_playerInfo(leftId);
            change_Host();
            check_conectedPlayersSide();
            // Only a client that is host after the change restarts an interrupted card draw.
            if (amHost.value == 1)
            {
                checkCardDraw();
            }

            if (gameState.value == 13)
            {
                handle_Disconect_Side_Pick(leftId);
            }
            else if (gameState.value != 1)
            {
                if (gameState.value == 5 || gameState.value == 4)
                {
                    handle_Disconect_Hero_Stage(leftId);
                }
                else if (gameState.value == 11)
                {
                    handle_Post_Hero(leftId);
                }
                else if (gameState.value == 0)
                {
                    return_To_Main_Menu();
                }
                else if (gameState.value == 10 && amHost.value == 1)
                {
                    send_Open_Point(leftId);
                }
            }

            // Keys are copied into a list so entries can be written back into the table while
            // looping.
            foreach (string key in new List<string>(Trial_Timer_System.me.timers.Keys))
            {
                Trial_Timer_System.countdownData timer = Trial_Timer_System.me.timers[key];
                if (timer.waitForPlayers.Contains(leftId))
                {
                    // Dropping the leaver from the wait list can let a countdown finish now.
                    // Example: waiting {1,2,3}, done {2,3}; host 1 leaves, so 2 ≤ 2 and the action
                    // runs once, guarded by done.
                    timer.waitForPlayers.Remove(leftId);
                    // countdownData is a struct: the copy with done set goes back into the table.
                    if (timer.waitForPlayers.Count <= timer.playersDone.Count && !timer.done)
                    {
                        timer.action.Invoke();
                        timer.done = true;
                        Trial_Timer_System.me.timers[key] = timer;
                    }
                }
            }
        }
        else
        {
            // In gameState 12 the string argument carries the leaver's id, and only Victory_System
            // is told; there is no host change or stage handling.
            int leftId = int.Parse((string)o, parseCulture);
            Victory_System.me.playerLeftEarly(leftId);
        }
    }

    /// <summary>
    /// Unlike host_Left_Game, the leaver's id comes from the string argument, and the host role
    /// moves only if that id equals hostID.
    /// </summary>
    public void player_Left_Game(object o)
    {
        Debug.Log("player left the game");
        if (gameState.value != 12)
        {
            int leftId = int.Parse((string)o, parseCulture);
            show_Disconnect(leftId);
            update_playerInfo(leftId);
            // This runs after update_playerInfo so change_Host skips the leaver; the card draw is
            // rechecked only when the host changed.
            if (check_host_left(leftId))
            {
                checkCardDraw();
            }
            check_conectedPlayersSide();
            Debug.Log("game state: " + gameState.value);

            if (gameState.value == 13)
            {
                handle_Disconect_Side_Pick(leftId);
            }
            else if (gameState.value == 2)
            {
                if (amHost.value == 1)
                {
                    // In gameState 2 the host ends the leaver's trial timer and posts their id to
                    // the trial done point on their behalf.
                    Trial_Timer_System.me.sendTimerEnd("TrialStage", leftId);
                    GameplayTrial.me.doneNet.data = leftId;
                }
            }
            else if (gameState.value != 1)
            {
                if (gameState.value == 5 || gameState.value == 4)
                {
                    handle_Disconect_Hero_Stage(leftId);
                }
                else if (gameState.value == 11)
                {
                    handle_Post_Hero(leftId);
                }
                else if (gameState.value == 0)
                {
                    EventManager.TriggerEvent("FinishLoading");
                    return_To_Main_Menu();
                }
                else if (gameState.value == 10 && amHost.value == 1)
                {
                    send_Open_Point(leftId);
                }
            }

            foreach (string key in new List<string>(Trial_Timer_System.me.timers.Keys))
            {
                Trial_Timer_System.countdownData timer = Trial_Timer_System.me.timers[key];
                foreach (int waiting in timer.waitForPlayers)
                {
                    Debug.Log(waiting);
                }
                if (timer.waitForPlayers.Contains(leftId))
                {
                    // Here the leaver is counted as done instead of being removed. Example:
                    // waiting {1,2,3}, done {2}; player 3 leaves, done becomes {2,3}, and since 3
                    // > 2 nothing fires yet.
                    timer.playersDone.Add(leftId);
                    if (timer.waitForPlayers.Count <= timer.playersDone.Count && !timer.done)
                    {
                        timer.action.Invoke();
                        timer.done = true;
                        Trial_Timer_System.me.timers[key] = timer;
                    }
                }
            }
        }
        else
        {
            int leftId = int.Parse((string)o, parseCulture);
            Victory_System.me.playerLeftEarly(leftId);
        }
    }

    private void show_Disconnect(int id)
    {
        // Both the manager and the players menu may be absent, for example outside the trial
        // scene, so the mark is then skipped.
        if (UI_Trial_Manager.me != null && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players) != null)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).ShowDisconnect();
        }
    }

    private void return_To_Main_Menu()
    {
        // Sets the menu panel value, switches the audio, and starts the loading screen one second
        // after creating its canvas.
        mainMenuOpen.value = 3;
        AudioControlSystem.ParameterSwitchBoard("ToMenu");
        GameObject loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        LeanTween.delayedCall(1f, () =>
        {
            loadingCanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1, false);
        });
    }

    private void send_Open_Point(int id)
    {
        // The payload [id, 0, 0] is written to the deck system's open point for the leaver.
        List<int> openData = new List<int>();
        openData.Add(id);
        openData.Add(0);
        openData.Add(0);
        deckSys.openPoint.data = openData;
    }

    private void send_Hero_Open_Point(int id)
    {
        // The payload is just [id], written to the hero stage's web point.
        List<int> openData = new List<int>();
        openData.Add(id);
        hero_stage.openWebPoint.data = openData;
    }

    private void update_playerInfo(int id)
    {
        // Only the first PlayerInfo whose parsed id matches is marked; if none matches, nothing
        // changes.
        foreach (PlayerInfo player in playersInGame.value)
        {
            if (id == int.Parse(player.id, parseCulture))
            {
                Debug.Log("palyer disconected: " + player.name);
                player.disconected = true;
                return;
            }
        }
    }

    /// <summary>
    /// Restarts drawing from the player with the most cards still to draw. Ties keep the earliest
    /// index because the comparison is strict: cardsToDraw [2,3,3] gives index 1 with 3 cards.
    /// </summary>
    private void restartDraw()
    {
        int mostCards = 0;
        int playerIndex = 0;
        for (int i = 0; i < playersInGame.value.Count; i++)
        {
            if (playersInGame.value[i].cardsToDraw > mostCards)
            {
                playerIndex = i;
                mostCards = playersInGame.value[i].cardsToDraw;
            }
        }
        if (amHost.value == 1)
        {
            StartCoroutine(deckSys.cardPhase(mostCards, playerIndex, 0));
        }
    }

    /// <summary>
    /// When sulpiciusValue is 1 during active heroes, the host first signals that drawing is done.
    /// Then any player, connected or not, with cards left to draw restarts the draw.
    /// </summary>
    private void checkCardDraw()
    {
        if (deckSys.sulpiciusValue.value == 1)
        {
            Debug.Log("sul on");
            if (hero_stage.herosActive && amHost.value == 1)
            {
                Debug.Log("Push Continu");
                deckSys.cardsDrawDone.Invoke();
            }
        }
        for (int i = 0; i < playersInGame.value.Count; i++)
        {
            if (playersInGame.value[i].cardsToDraw > 0)
            {
                restartDraw();
                return;
            }
        }
    }

    /// <summary>
    /// Only connected players count. With 0 or 1 left, a lone dark player gives darkWins, and
    /// anything else, including nobody, gives godWins. Two or more left with no light player gives
    /// darkWins; for example 1 dark and 1 light keeps the game going.
    /// </summary>
    private void check_conectedPlayersSide()
    {
        int darkCount = 0;
        int lightCount = 0;
        foreach (PlayerInfo player in playersInGame.value)
        {
            if (!player.disconected)
            {
                if (player._Dark_DO_NOT_USE)
                {
                    darkCount++;
                }
                else
                {
                    lightCount++;
                }
            }
        }

        if (darkCount + lightCount <= 1)
        {
            Debug.Log("only 1 player left");
            if (darkCount > 0)
            {
                Seal_Stage.me.darkWins();
            }
            else
            {
                Seal_Stage.me.godWins();
            }
            return;
        }

        if (lightCount == 0)
        {
            Debug.Log("no light players left");
            Seal_Stage.me.darkWins();
            return;
        }
        Debug.Log("players still in game");
    }

    /// <summary>
    /// The first connected player in list order becomes host. amHost is set to 1 only if that entry
    /// is the local player and is never reset here; if nobody is connected, hostID is left
    /// unchanged.
    /// </summary>
    private void change_Host()
    {
        for (int i = 0; i < playersInGame.value.Count; i++)
        {
            if (!playersInGame.value[i].disconected)
            {
                hostID.value = int.Parse(playersInGame.value[i].id, parseCulture);
                if (playersInGame.value[i].player)
                {
                    amHost.value = 1;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Returns true only when the leaver was the host, after moving the role.
    /// </summary>
    private bool check_host_left(int id)
    {
        if (id == hostID.value)
        {
            change_Host();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A leaver who already picked a side keeps their pick; otherwise they are removed from the
    /// candidates and the side count is rechecked.
    /// </summary>
    private void handle_Disconect_Side_Pick(int id)
    {
        if (!Selection_Stage.me.pickedList.value.Contains(id))
        {
            Selection_Stage.me.playerList.value.Remove(id);
            Selection_Stage.me.checkSideCount();
        }
    }

    private void handle_Disconect_Hero_Stage(int id)
    {
        // With heroes active, nothing happens unless HeroProcessing is waiting on player input.
        if (hero_stage.herosActive)
        {
            Debug.Log("Hero Activation stage");
            if (hero_stage.myID == hero_stage.kingId)
            {
                Debug.Log("I am the current King");
            }
            if (!HeroProcessing.me.wait)
            {
                return;
            }
            Debug.Log("Hero Processing is waiting for player actions");
            bool isHost = amHost.value == 1;
            int heroId = HeroProcessing.me.currentHeroID.value;

            if (id == hero_stage.kingId.value)
            {
                // The king role passes to hostID, which the leave handlers have already moved to a
                // connected player.
                hero_stage.kingId.value = hostID.value;
                Debug.Log("king left during: " + heroId);
                // Each case lets the host finish the departed king's pending choice for the
                // current heroId; other clients only update the king id.
                switch (heroId)
                {
                    case 1:
                        Debug.Log("The king left mid makariHari");
                        if (isHost)
                        {
                            hero_stage.auto_MakariHari();
                        }
                        break;
                    case 0:
                    case 16:
                        if (isHost)
                        {
                            send_Hero_Open_Point(id);
                        }
                        break;
                    case 2:
                        if (isHost)
                        {
                            hero_stage.auto_Herclaus(2);
                        }
                        break;
                    case 7:
                        Debug.Log("auto Timatios");
                        if (isHost)
                        {
                            hero_stage.auto_Timaios();
                        }
                        break;
                    case 9:
                    case 17:
                        if (isHost)
                        {
                            // While elementSelected is still -1 the host auto-picks an element;
                            // any other value sends the leaver's id instead.
                            if (hero_stage.elementSelected.value == -1)
                            {
                                hero_stage.auto_elementPick();
                            }
                            else
                            {
                                send_Hero_Open_Point(id);
                            }
                        }
                        break;
                    case 11:
                        if (isHost)
                        {
                            handle_Varius_King_Left();
                        }
                        break;
                    case 13:
                        if (isHost)
                        {
                            Debug.Log("auto Energy handout");
                            Trial_To_UI.me.auto_Hand_Out_Cards_As_Energy();
                        }
                        break;
                    default:
                        if (isHost)
                        {
                            hero_stage.auto_skip();
                        }
                        break;
                }
            }
            else if (heroId == 0 || heroId == 4)
            {
                if (isHost)
                {
                    Debug.Log("sending id");
                    send_Hero_Open_Point(id);
                }
            }
            else if (heroId == 13)
            {
                Debug.Log("sending ID and card");
                if (isHost)
                {
                    // The payload is [id, 0], written to the card submission point.
                    List<int> cardData = new List<int>();
                    cardData.Add(id);
                    cardData.Add(0);
                    Trial_To_UI.me.cardSubmitedWebPoint.data = cardData;
                }
            }
            else if (heroId == 5)
            {
                if (isHost)
                {
                    Debug.Log("try to handle zerm");
                    Handle_Zermes();
                }
            }
            else if (heroId == 16 && isHost)
            {
                send_Hero_Open_Point(id);
            }
        }
        else
        {
            // With heroes not active, the leaver is dropped from readyToEnd. If turnOrderInt is 1
            // the hero stage restarts at once. Otherwise it restarts only once every remaining
            // dark player is ready: 3 dark with 2 ready, and one unready dark leaving, gives 2 ≥
            // 2.
            if (hero_stage.readyToEnd.value.Contains(id))
            {
                hero_stage.readyToEnd.value.Remove(id);
            }
            if (hero_stage.turnOrderInt.value == 1)
            {
                if (hero_stage.lightPlayers.value.Contains(id))
                {
                    hero_stage.lightPlayers.value.Remove(id);
                }
                hero_stage.refund_and_start_hero();
                return;
            }
            if (hero_stage.darkPlayers.value.Contains(id))
            {
                hero_stage.darkPlayers.value.Remove(id);
            }
            if (hero_stage.readyToEnd.value.Count >= hero_stage.darkPlayers.value.Count)
            {
                hero_stage.refund_and_start_hero();
            }
        }
    }

    /// <summary>
    /// Counts connected players on the side opposite VariusSide. With none, it just continues.
    /// Otherwise it compares how many of Varius's side heroes sit at VariusMaxE energy with
    /// VariusHeroCountAtMax to decide whether a hero pick is still pending before handing out
    /// energy.
    /// </summary>
    private void handle_Varius_King_Left()
    {
        int opponentsLeft = 0;
        foreach (PlayerInfo player in playersInGame.value)
        {
            if (player._Dark_DO_NOT_USE != hero_stage.VariusSide && !player.disconected)
            {
                opponentsLeft++;
            }
        }
        Debug.Log(opponentsLeft);

        if (opponentsLeft <= 0)
        {
            HeroProcessing.me.sendContinue();
            return;
        }

        List<int> heroes = new List<int>();
        if (hero_stage.VariusSide)
        {
            heroes.AddRange(hero_stage.darkHeros.value);
        }
        else
        {
            heroes.AddRange(hero_stage.lightHeros.value);
        }

        int heroesAtMax = 0;
        UI_Trial_Mat mat = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        foreach (int hero in heroes)
        {
            if (mat.Get_Hero((MainMenuHeroScoll.Heroes)hero).energy == hero_stage.VariusMaxE)
            {
                heroesAtMax++;
            }
        }
        Debug.Log("max hero: " + heroesAtMax + " maxE: " + hero_stage.VariusMaxE);

        if (heroesAtMax == hero_stage.VariusHeroCountAtMax)
        {
            Debug.Log("no hero picked?");
            hero_stage.Varius_Auto_Pick_Hero();
            if (hero_stage.VariusMaxE > 0)
            {
                hero_stage.Varius_Auto_EnergyHandOut();
            }
        }
        else
        {
            Debug.Log("hand out energy");
            hero_stage.Varius_Auto_EnergyHandOut();
        }
    }

    /// <summary>
    /// A connected player still discarding takes priority and resumes discarding. Otherwise the
    /// first connected player with a nonzero ZermesStage resumes the draw phase, starting on light
    /// if hero 5 is among the light heroes. Only if no player needs it does hero processing
    /// continue.
    /// </summary>
    public void Handle_Zermes()
    {
        bool someoneDiscarding = false;
        foreach (PlayerInfo player in playersInGame.value)
        {
            if (player.cardsToDiscard > 0 && !player.disconected)
            {
                someoneDiscarding = true;
                break;
            }
        }
        if (someoneDiscarding)
        {
            StartCoroutine(deckSys.discardContinue());
            return;
        }

        bool zermesStarted = false;
        for (int i = 0; i < playersInGame.value.Count; i++)
        {
            PlayerInfo player = playersInGame.value[i];
            if (player.ZermesStage != 0 && !player.disconected)
            {
                bool onLight = hero_stage.lightHeros.value.Contains(5);
                Debug.Log(onLight ? "start on light" : "start on dark");
                StartCoroutine(deckSys.Continu_zermesDrawPhase(onLight, i, false));
                zermesStarted = true;
                break;
            }
            Debug.Log("player does not need zermes");
        }
        if (!zermesStarted)
        {
            HeroProcessing.me.sendContinue();
        }
    }

    /// <summary>
    /// Does nothing unless heroes are active; only heroId 16 and 15 need action.
    /// </summary>
    public void handle_Post_Hero(int id)
    {
        Debug.Log("In post hero");
        if (!hero_stage.herosActive)
        {
            return;
        }
        if (HeroProcessing.me.currentHeroID.value == 16)
        {
            if (amHost.value == 1)
            {
                send_Hero_Open_Point(id);
            }
        }
        else if (HeroProcessing.me.currentHeroID.value == 15)
        {
            // With AlkaiosStatus nonzero, cards are auto-handed out only if the leaver was the
            // king; with zero, the host sends a delayed continue.
            if (hero_stage.AlkaiosStatus.value != 0)
            {
                if (id == Trial_To_UI.me.kingId.value && amHost.value == 1)
                {
                    Trial_To_UI.me.auto_hand_out_cards();
                }
            }
            else if (amHost.value == 1)
            {
                StartCoroutine(HeroProcessing.me.sendDelayedContinue());
            }
        }
    }

    /// <summary>
    /// The message is a sign followed by an id: "+3" marks player 3 as timing out, and any other
    /// first character, as in "-3", clears it. The UI update is queued onto the main thread, and a
    /// failure while queuing is logged.
    /// </summary>
    public void PlayerIsTimingOut(object o)
    {
        string message = o.ToString();
        bool isTimingOut = message[0] == '+';
        int playerID = int.Parse(message.Substring(1), parseCulture);
        Debug.LogError("Player timing out " + message);
        try
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                DisplayPlayerTimeout(isTimingOut, playerID);
            });
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// A missing players menu or unknown id only logs an error, and any exception is swallowed so a
    /// bad message cannot break the caller.
    /// </summary>
    public void DisplayPlayerTimeout(bool isTimingOut, int playerID)
    {
        try
        {
            UI_Trial_PlayerIcon icon = null;
            if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players) != null)
            {
                icon = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(playerID);
            }

            if (icon != null)
            {
                if (isTimingOut)
                {
                    icon.ShowMaybeDisconnect();
                }
                else
                {
                    icon.HideMaybeDisconnect();
                }
            }
            else
            {
                Debug.LogError("DisplayPlayerTimeout: Sent wrong playerID." + playerID);
            }
        }
        catch
        {
        }
    }
}
