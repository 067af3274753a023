/*
 * Runs the trial phase of a card game round: it picks who takes part, draws the trial card, takes
 * the cards that human players and bots submit, resolves spell cards one at a time through a
 * queue, and scores the round once every participant has ended their turn. State is shared through
 * scriptable reference objects (id lists, the card deck, counters) and through
 * New_SOLTERIO_WebData points: assigning a point's data hands values onward, and values come back
 * through OnDataRecived listeners or through the reciveSpell and playerDone entry points. sideIn
 * builds participatingList and then calls DrawTrial, while spells arrive through reciveSpell and
 * are routed by SpellType to spellA through spellE. playerDone closes the trial when the number of
 * done players reaches the number of participants, then chooses an ending by currentStage. On the
 * host, a coroutine also plays each bot on a half-second cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DALVELOR_Input;
using System.Globalization;
public class GameplayTrial : MonoBehaviour
{
    /// <summary>
    /// currentStage is read only in playerDone, where the values 5 and 4 each pick their own ending
    /// and any other value takes the default ending.
    /// </summary>
    [Header("Core Loop Related")]
    [SerializeField] private Int_Reference currentStage;

    /// <summary>
    /// participatingList holds the parsed integer ids of the players in the current trial. allIn
    /// and sideIn rebuild it, playerDone removes disconnected players from it, and playersPassed
    /// replaces it with an empty list.
    /// </summary>
    [Header("Player Related")]

    public IntList_Reference participatingList;
    /// <summary>
    /// Every PlayerInfo keeps its id as a string, so each comparison against the integer lists
    /// parses it with the en-US culture first.
    /// </summary>
    [SerializeField] private PlayerList_Reference playerFullList;


    /// <summary>
    /// playersDone holds the ids that have ended their trial turn, each id added at most once. The
    /// trial ends when its count reaches the count of participatingList.
    /// </summary>
    [SerializeField] private IntList_Reference playersDone;
    /// <summary>
    /// passList holds the ids that have pushed at least one card into the trial through spellE. At
    /// scoring time, a participant missing from this list counts against their side.
    /// </summary>
    [SerializeField] private IntList_Reference passList;


    [Header("Deck Section")]
    [SerializeField] private CardList_Reference cardDeck;
    /// <summary>
    /// deckOrder[cardCount] gives the next index into cardDeck to draw. tickCardCount moves the
    /// cursor forward after each draw is received.
    /// </summary>
    [SerializeField] private IntList_Reference deckOrder;



    [SerializeField] private Int_Reference cardCount;

    [Header("Trial Use")]
    [SerializeField] private CardList_Reference trialCards;
    /// <summary>
    /// heroOnTrialDone is invoked by every ending branch of playerDone, unlike onTrialDone, which
    /// only the default stage branch invokes.
    /// </summary>
    [HideInInspector] public UnityEvent heroOnTrialDone = new UnityEvent();

    public UnityEvent onTrailDraw;
    public UnityEvent<int> onEnergyRecived;
    public UnityEvent onTrialDone;


    public Int_Reference playerID;
    /// <summary>
    /// Holds the cardDeck index the local player chose. The value -1 means no card: startTiral sets
    /// it to -1 and processTrialCard refuses it.
    /// </summary>
    public Int_Reference submitedCard;
    /// <summary>
    /// Card ids the local player has added to the current trial through spellE.
    /// ChangeTrialSpellFinish sends them back through cardGivePoint when a spell replaces the
    /// trial.
    /// </summary>
    public IntList_Reference submitedList;
    /// <summary>
    /// Counts the energy the local player has gained in this trial, one per accepted card.
    /// ChangeTrialSpellFinish subtracts it again and clearEnergy resets it.
    /// </summary>
    public Int_Reference energyChange;

    /// <summary>
    /// Each of these three points carries its data out: trialCardDataLink takes [playerId,
    /// cardIndex] for a non-spell card, trialSpell takes the same pair for a spell card, and
    /// doneNet takes the id of a player ending their turn.
    /// </summary>
    public New_SOLTERIO_WebData trialCardDataLink;
    public New_SOLTERIO_WebData trialSpell;
    public New_SOLTERIO_WebData doneNet;

    /// <summary>
    /// Each queued entry is [casterId, cardIndex]. Entries are handled one at a time, and
    /// spellProcessing stays true while one of them is in progress.
    /// </summary>
    [Header("Card Queue")]
    public Queue<int[]> spellQueue = new Queue<int[]>();

    public PlayerInfo myPlayerInfo;

    [SerializeField] private HeroList_Reference heroList;
    [SerializeField] private IntList_Reference lightHeros;
    [SerializeField] private IntList_Reference darkHeros;

    public Hero_Stage heroStage;
    public New_SOLTERIO_WebData cardDropPoint;
    public bool spellProcessing;

    /// <summary>
    /// Counts local cards sent but not yet confirmed by spellE. The buffer is added to cardsPlayed
    /// in limit checks, so quick repeated submissions cannot pass cardMax. For example, with
    /// cardMax 2, cardsPlayed 1 and buffer 1, the check 1+1&lt;2 fails and the card is refused.
    /// </summary>
    public int cardsPlayedBuffer;
    public UnityEvent<CardData, int> onTrialCard;


    public bool timerEnabled = true;

    /// <summary>
    /// Set to false for 0.25 seconds after spellA or spellB changes the trial. During that window,
    /// playerDone shows the turn controls again instead of counting the player as done.
    /// </summary>
    public bool canEndTrialTurn = true;

    /// <summary>
    /// Receives the list whose first element is the drawn card index. DrawTrial attaches the one
    /// listener that reads it.
    /// </summary>
    public New_SOLTERIO_WebData openWebPoint;
    /// <summary>
    /// After a stage-5 trial ends, only the client whose player id equals this value calls
    /// HeroProcessing.me.sendContinue.
    /// </summary>
    public Int_Reference kingId;

    [Header("Hero Specific")]
    public Int_Reference drususActive;
    [Header("Game Stuff")]
    public Int_Reference roomType;

    /// <summary>
    /// Assigned in Start, so the instance that started most recently is the one reached through me.
    /// </summary>
    public static GameplayTrial me;
    /// <summary>
    /// Receives slash-separated log strings that record the caster and the target of spells C and
    /// D.
    /// </summary>
    public New_SOLTERIO_WebData popupWebpoint;

    /// <summary>
    /// Set to true by sideIn and startTiral, and to false by playerDone when the trial closes.
    /// spellC, spellD, spellE and both card-submit paths check it before acting.
    /// </summary>
    public bool trialActive;

    public void Start()
    {
        me = this;
    }
    /// <summary>
    /// Prepares a new trial card: it resets the UI mode, empties trialCards and locks the hand.
    /// Every client then picks a card index, but only the host assigns it to openWebPoint; the card
    /// is added to trialCards when the OnDataRecived listener runs.
    /// </summary>
    public void DrawTrial()
    {
        Trial_To_UI.me.mode.value = 0;
        trialCards.value.Clear();
        UI_Trial_Hand.me.lockHand();
        // The listeners are removed before one is added, so repeated draws do not stack handlers
        // that would add the same card several times.
        openWebPoint.OnDataRecived.RemoveAllListeners();
        openWebPoint.OnDataRecived.AddListener(delegate {
             // add to trial cards
            int o = ((List<int>)openWebPoint.data)[0];
            trialCards.value.Add(cardDeck.value[o]);

            // The cursor advances on every client that receives the draw, which keeps
            // deckOrder[cardCount] moving together across clients.
            tickCardCount();
            onTrailDraw.Invoke();
        });

        int w = 0;
        // Extra cards take priority over the shuffled order. The last entry is taken and then
        // removed from the list.
        if(Deck_System.me.extraCards.value.Count>0)
        {
            w = Deck_System.me.extraCards.value[Deck_System.me.extraCards.value.Count-1];
            Deck_System.me.extraCards.value.Remove(Deck_System.me.extraCards.value[Deck_System.me.extraCards.value.Count-1]);
        }
        else
        {
            // If cardCount has run past the end of deckOrder, the index throws. After
            // Deck_System.me.resetDeck() the same lookup is tried once more, and a second failure
            // is not caught.
            try
            {
            w = deckOrder.value[cardCount.value];
            }
            catch
            {
                Deck_System.me.resetDeck();
                w = deckOrder.value[cardCount.value];
            }

        }

        // Only the host publishes its pick, so all clients end up adding the same card from the
        // host's choice.
        if (Deck_System.me.isHost.value == 1)
        {

        
        openWebPoint.data = new List<int>() {w};
        }

        
    }

    /// <summary>
    /// Starts the turn part of a trial. It clears the per-trial lists, looks up the local player,
    /// opens the trial menu if it is not already open and shows the trial cards. It then enables
    /// the hand only for participants, starts the stage timer, and on the host starts the bot loop.
    /// </summary>
    public void startTiral()
    {
        // Reset Bot stuff
        Trial_Bot_Hand.instance.TrialReset();

        // Clears any submit-card handlers left from an earlier trial before the new trial is
        // shown.
        Trial_To_UI.me.clearSubmitCardEvents();
        // reset trial stuff
        playersDone.value.Clear();
        submitedList.value.Clear();
        submitedCard.value = -1;

        // Get the current player's information
        myPlayerInfo = getMyPlayerData();

        // The trial is marked active before the timer or the bots start, since spells and card
        // plays are ignored while trialActive is false.
        trialActive = true;

        // UI manager needs to manage the trial menu
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial) == null)
        {
            // The menu is opened only when Get_Menu returns null, so a second call does not open a
            // second copy.
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial);
        }
        // now send the current trial card data to the UI system to display them.
        Trial_To_UI.me.sendTrialToUI();

        // Non-participants get a locked hand. Participants get focus and the tooltip that invites
        // them to play or pass.
        if (participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))
        {
            UI_Trial_Hand.me.Set_Hand_Focus(true);
            UI_Trial_Hand.me.ShowTrialTooltip();
        }
        else
        {
            UI_Trial_Hand.me.lockHand();
        }

        if (timerEnabled)
        {


            // The timer is given only the connected participants. When it runs out, its callback
            // calls passTurn for the local player.
            List<int> ids = new List<int>();

            foreach(PlayerInfo p in System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame").value)
            {
                if(!p.disconected && participatingList.value.Contains(int.Parse(p.id, new CultureInfo("en-US", false))))
                {
                    ids.Add(int.Parse(p.id, new CultureInfo("en-US", false)));
                }
            }

        // All running timers are stopped first, so only the new TrialStage timer can end this
        // trial.
        Trial_Timer_System.me.Stop_All_Timers(true);
            Trial_Timer_System.me.Start_Timer("TrialStage",
            delegate {Debug.Log("EndTrialStageTimer");passTurn(); }
            , true, true, ids);
        }

        // Start Bot
        if (Deck_System.me.isHost.value == 1)
        {
            // Only the host runs bots; bot results reach other clients through the same network
            // points that human players use.
            StartCoroutine(HostRunBot());
            Debug.Log("Running trial bots as host.");
        }

    }
    /// <summary>
    /// Returns at once when no bot is active. Otherwise, while trialActive stays true, it asks each
    /// bot for a move every 0.5 real-time seconds. A result of -2 passes the turn, 0 or more plays
    /// that card, and -1 does nothing.
    /// </summary>
    private IEnumerator HostRunBot()
    {
        if(!Trial_Bot_Hand.instance.isBotActive())
        {
            yield break;
        }
        while(trialActive)
        {
            // Evaluate the bot hands every half second until the trial has ended.
            foreach(PlayerInfo p in playerFullList.value)
            {
                if(p.bot)
                {
                    int botCardResult = -1;
                        // A bot whose end-turn flag is set keeps a result of -1 and is skipped.
                        // BotPassTurn sets the flag, and playerDone clears it if the pass arrives
                        // during the cooldown.
                        if(!Trial_Bot_Hand.instance.GetBotEndTurn(p.id))
                        {
                            botCardResult = Trial_Bot_Hand.instance.PickTrialCard(p.id, trialCards.value);
                        }
                    if(botCardResult == -2) // Pass
                    {

                        BotPassTurn(int.Parse(p.id, new CultureInfo("en-US", false)));
                    }
                    else if(botCardResult >= 0) // Card index
                    {
                        ProcessBotTrialCard(int.Parse(p.id, new CultureInfo("en-US", false)), botCardResult);
                    }

                    if(botCardResult != -1)
                    {
                        Debug.Log("bot is acting: " + p.id + ", result : " + botCardResult);
                    }
                }
            }

            // Realtime waiting keeps the bot cycle at half a second even when Time.timeScale
            // changes.
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }
    public void InitiateTrial()
    {
    }

    /// <summary>
    /// Makes every connected player a participant, whatever side they are on. Unlike sideIn, it
    /// neither draws a card nor starts anything.
    /// </summary>
    public void allIn()
    {
        // A new list is assigned instead of clearing the old one, so any code still holding the
        // previous list object keeps its contents.
        participatingList.value = new List<int>();

        foreach(PlayerInfo p in playerFullList.value)
        {
            if(!p.disconected)
            {
            participatingList.value.Add(int.Parse(p.id, new CultureInfo("en-US", false)));
            }
        }
    }

    // 0 is light
    public void sideIn(int side, int count)
    {
        // Keeps connected players whose _Dark_DO_NOT_USE flag is false when side is 0, and those
        // whose flag is true for any other side. A count of 1 or 0 picks a popup for a local
        // player left out of the trial; any other count shows no popup.
        participatingList.value = new List<int>();
        if (side == 0)
        {
            foreach(PlayerInfo p in playerFullList.value)
            {
                if (p._Dark_DO_NOT_USE)
                continue;

                if(!p.disconected)
                {
                participatingList.value.Add(int.Parse(p.id, new CultureInfo("en-US", false)));

                }
            }
        }
        else
        {
            foreach(PlayerInfo p in playerFullList.value)
            { 
                if (!p._Dark_DO_NOT_USE)
                continue;

                if(!p.disconected)
                {
                participatingList.value.Add(int.Parse(p.id, new CultureInfo("en-US", false)));

                }
            }
        }
        if(myPlayerInfo == null)
        {
            myPlayerInfo = getMyPlayerData();
        }


        // With no eligible players, control passes straight to HeroProcessing. No card is drawn
        // and trialActive is left unchanged.
        if (participatingList.value.Count == 0)
        {
            // End Trial, This is due to not have any valid players.
            HeroProcessing.me.continue_Hero();
            return;
        }
        // Played-card counts are reset for every player before the draw, so cardMax limits apply
        // fresh in this trial.
        foreach(PlayerInfo p in playerFullList.value)
        {
            p.cardsPlayed = 0;
        }
        // Reset Bot stuff
        Trial_Bot_Hand.instance.TrialReset();

        trialActive = true;
        DrawTrial();
        // Only a local player who is outside the trial sees the explanatory popup.
        if(!participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))

        {
            if(count==1)
            {

            Hero_Stage.me.Display_Popup("POPUP_DRUSUS_TRIAL_1", false);
            }
            else if(count==0)
            {

            Hero_Stage.me.Display_Popup("POPUP_DRUSUS_TRIAL_2", false);
            }

        }
    }

    public void tickCardCount()
    {
        cardCount.value+=1;
    }

    public void replaceTrial(int cardID)
    {
    }

    #region "Process Spells"
    /// <summary>
    /// Replaces the whole trial with a new single-card list holding cardDeck[data[1]], then clears
    /// the played counts so that all players can submit again. The catch still runs
    /// ChangeTrialSpellFinish, so a failure does not stop the spell queue.
    /// </summary>
    public void spellA(int[] data)
    {
        try{
        myPlayerInfo.cardsPlayed = 0;
            Trial_Bot_Hand.instance.ClearBotCardsPlayed();

        List<CardData> newTrail = new List<CardData>();
        newTrail.Add(cardDeck.value[data[1]]);
        trialCards.value = newTrail;
        ChangeTrialSpellFinish(data);
        }catch(Exception e){
            Debug.LogError("Something wrong in Spell A.");
            Debug.LogError(e);
            ChangeTrialSpellFinish(data);

            
        }
    }
    /// <summary>
    /// Adds cardDeck[data[1]] as an extra trial card alongside the current ones, resets played
    /// counts as spellA does, and finishes the same way.
    /// </summary>
    public void spellB(int[] data)
    {
        try{
        myPlayerInfo.cardsPlayed = 0;
            Trial_Bot_Hand.instance.ClearBotCardsPlayed();

            trialCards.value.Add(cardDeck.value[data[1]]);
            ChangeTrialSpellFinish(data);
        }catch(Exception e){
            Debug.LogError("Something wrong in Spell B.");
            Debug.LogError(e);
            ChangeTrialSpellFinish(data);
        }
    }
    /// <summary>
    /// Shared ending for spellA and spellB. It reopens play for participants, returns already
    /// submitted cards, removes the energy they gave, and clears all pass, done and submit state.
    /// It then sends the new trial to the UI and arms a one-time handler that continues the spell
    /// queue. If anything throws, processSpellQue runs directly so the queue keeps moving.
    /// </summary>
    public void ChangeTrialSpellFinish(int[] data){

        try{
        int TrialCardID = data[1];
        Players_To_UI.me.ClearIconNotices(true, true, false);

        // Check to see if the current player is in the trial.
        if (participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))
        {
            UI_Trial_Hand.me.HideEndTurn();
            UI_Trial_Hand.me.DisplayEndTurn();
            UI_Trial_Hand.me.ShowTrialTooltip();
            UI_Trial_Hand.me.Set_Hand_Focus(true);
            Trial_To_UI.me.updateTrialPlayerClicks();


            // This 0.25-second window makes playerDone ignore end-turn signals, which keeps a pass
            // sent just before the trial changed from closing the new trial.
            canEndTrialTurn = false;
            LeanTween.delayedCall(0.25f, delegate{
                canEndTrialTurn = true;


            });
        }

        // For example, if two cards were submitted, energyChange is 2, so SendEnergyUpdate
        // receives -2 and clearEnergy then sets it to 0. Each card goes out as [owner, card, -1],
        // the same shape processTrialCard uses for a refused card.
        if (submitedList.value.Count > 0)
        {
            foreach (int j in submitedList.value)
            {
                List<int> info = new List<int>();
                info.Add(playerID.value);
                info.Add(j);
                info.Add(-1);
                Trial_To_UI.me.cardGivePoint.data = info;
            }

            Players_To_UI.me.SendEnergyUpdate(playerID.value, 0, -energyChange.value);
            clearEnergy();
        }

        // for bot
        foreach (PlayerInfo p in playerFullList.value)
        {
            // Only the host sends bot cards and bot energy back, but every client clears each
            // bot's energy change.
            if(p.bot)
            {
                if (Deck_System.me.isHost.value == 1)
                {
                    foreach (int j in Trial_Bot_Hand.instance.GetBotSubmitCard(p.id.ToString()))
                    {
                        List<int> info = new List<int>();
                        info.Add(int.Parse(p.id, new CultureInfo("en-US", false)));
                        info.Add(j);
                        info.Add(-1);
                        Trial_To_UI.me.cardGivePoint.data = info;
                    }

                    Players_To_UI.me.SendEnergyUpdate(int.Parse(p.id, new CultureInfo("en-US", false)), 0, -Trial_Bot_Hand.instance.GetBotEnergyChange(p.id));
                }

                Trial_Bot_Hand.instance.ClearBotEnergyChange(p.id);
            }
        }

        foreach(PlayerInfo p in playerFullList.value)
        {
            p.cardsPlayed = 0;
        }
        // Pass, submit and done state is cleared, so every participant has to act again against
        // the changed trial.
        passList.value.Clear();
        submitedList.value.Clear();

        playersDone.value.Clear();

        Trial_Bot_Hand.instance.ClearBotSubmitedList();
        Trial_Bot_Hand.instance.CleaBotEndTurn();





        // The handler removes all OnNewTrial listeners as its first step, so it runs at most once
        // for each spellA or spellB. This is the only point where spellA and spellB move the queue
        // forward; the other spell types move it forward directly in reciveSpell.
        UI_Trial_Manager.me.Get_Menu
        (UI_Trial_Manager.Trial_Menus.UI_Trial_Trial).GetComponent
        <UI_Trial_Trial>().OnNewTrial.AddListener(
            delegate
            {
            UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_Trial).GetComponent
                <UI_Trial_Trial>().OnNewTrial.RemoveAllListeners();
                Debug.Log("New Trial Card: " + spellQueue.Count);

            if (spellQueue.Count > 0)
            {
                processSpellQue();
            }
            else{
                spellProcessing = false;
            }
            }
        );

        Debug.Log("A/B is done sending to UI");
        Trial_To_UI.me.sendTrialToUI();

        // data[0] is the caster. The local caster records the event and raises onTrialCard, and
        // for a bot caster only the host raises it.
        if (data[0] == playerID.value)
        {
                        // The recorded side value is 0 when _Dark_DO_NOT_USE is true and 1
                        // otherwise, followed by the SpellType of the cast card.
                        PacketMaker.me.makePacket(PacketType.RecordGameEvent, string.Format("SPELLCAST&{0}&{1}", myPlayerInfo._Dark_DO_NOT_USE?0:1, cardDeck.value[TrialCardID].SpellType));

            onTrialCard.Invoke(cardDeck.value[data[1]], data[0]);
        }
        else if(Trial_Bot_Hand.instance.PlayerIsBot(data[0]))
        {
            if (Deck_System.me.isHost.value == 1)
            {
                onTrialCard.Invoke(cardDeck.value[data[1]], data[0]);
            }
        }}catch{
            processSpellQue();
        }
    }

    /// <summary>
    /// Removes one energy from a target on the side opposite the caster: a mat hero with energy,
    /// or, only when roomType is 0, a connected player with energy. A local caster picks the target
    /// in the UI, and on the host a bot's target is picked by Trial_Bot_Hand.
    /// </summary>
    public void spellC(int[] data)
    {
        if(!trialActive)
        {
            return;
        }

        try{

        UI_Trial_Mat mat = UI_Trial_Manager.me.Get_Menu
        (UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).
        GetComponent<UI_Trial_Mat>();

        // Dropdowns

        List<UI_Mat_Card> heroes = new List<UI_Mat_Card>();

        List<PlayerInfo> players = new List<PlayerInfo>();



        // Collect the opposing heroes and players that still have energy: the caster's opponents
        // (on the host a bot's spell runs here too).
        PlayerInfo caster = Trial_Bot_Hand.instance.PlayerIsBot(data[0]) ? Trial_Bot_Hand.instance.GetBotPlayer(data[0].ToString()) : myPlayerInfo;
        // The caster's _Dark_DO_NOT_USE flag decides the targets: when it is true, lightHeros and
        // players with the flag false are targeted; when it is false, darkHeros and players with
        // the flag true.
        if (caster._Dark_DO_NOT_USE)
        {
            foreach (int i in lightHeros.value)
            {
                if(mat.Get_Hero((MainMenuHeroScoll.Heroes)i).energy > 0)
                {
                    heroes.Add(mat.Get_Hero((MainMenuHeroScoll.Heroes)i));
                }
            }
            if (roomType.value == 0)
            {
                foreach (PlayerInfo p in playerFullList.value)
                {
                    if (!p._Dark_DO_NOT_USE && p.EnergyLevel > 0 && !p.disconected)
                    {
                        players.Add(p);
                    }
                }
            }
        }
        else
        {
            foreach (int i in darkHeros.value)
            {
                if(mat.Get_Hero((MainMenuHeroScoll.Heroes)i).energy > 0)
                {
                    heroes.Add(mat.Get_Hero((MainMenuHeroScoll.Heroes)i));
                }
            }
            if (roomType.value == 0)
            {
                foreach (PlayerInfo p in playerFullList.value)
                {
                    if (p._Dark_DO_NOT_USE && p.EnergyLevel > 0 && !p.disconected)
                    {
                        players.Add(p);
                    }
                }
            }
        }


        // Only the client of the caster opens the picker. A bot caster goes through the host
        // branch below instead.
        if (data[0] == playerID.value)
        {

            UI_Trial_Hand.me.HideEndTurn();
            // Display the menu
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);

            // When there is no target, a popup is shown instead of the picker, the end-turn button
            // comes back for participants, and the picker menu is removed again.
            if(players.Count == 0 && heroes.Count == 0)
            {
                Trial_To_UI.me.updateTrialPlayerClicks();
                // If both of these are empty, then don't open the playerpick menu.
                Hero_Stage.me.Display_Popup("POPUP_SPELL_C_NO_TARGET", true);

                if(participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))
                {
                UI_Trial_Hand.me.DisplayEndTurn();
                }

                UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
            }
            else
            {

            // roomType 1 switches the picker to the hero-only text key. In that mode players is
            // left empty.
            string prefix = "TRIAL_PICK_LOSE_ENERGY";
            if(roomType.value == 1)
            {
                prefix = "TRIAL_PICK_LOSE_ENERGY_HERO";
            }

            UI_Trial_Manager.me.Get_Menu
            (UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent
            <UI_Trial_Pick>().
            Show_Menu(players,
            heroes,
                prefix,
                1,
            UI_Trial_Distribute_Cards_Button.highlightType.energy,
            UI_Trial_Distribute_Cards_Button.selectionFunction.subtraction,
            delegate
            {
                // Runs when the picker closes. It refreshes the clicks, removes the menu and gives
                // the end-turn button back to participants.
                Trial_To_UI.me.updateTrialPlayerClicks();
                UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
                          if(participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))
                {
                UI_Trial_Hand.me.DisplayEndTurn();
                }
            },
            delegate (Tuple<string, int> id) {
                // The tuple encodes the choice. When Item1 is null, Item2 is a hero card index.
                // When Item2 is -1, Item1 is the chosen player's id string. Any other combination
                // is logged as an error.
                if(id.Item1 == null)
                {
                    Debug.Log("Hero Picked: " + id.Item2);
                    // A Hero has been picked.

                    // minus energy from the chosen
                    int matID = heroStage.CardToMatID(id.Item2 + 1);

                    // The hero's card index is shifted by one before CardToMatID, so a pick of 0
                    // looks up CardToMatID(1). Energy is checked again here because it may have
                    // dropped since the target list was built.
                    if (heroStage.getMatHero(matID).energy > 0 )
                    {
                        heroStage.sendEnergyChange(matID, -1);
                    }


                    // popupWebpoint

                    string logData = "LOG_SPELL_C/spell/";
                    // The log reads LOG_SPELL_C/spell/<caster name>/<hero>, and the player branch
                    // below appends the target's name instead.
                    logData = logData + myPlayerInfo.name + "/";
                    logData = logData + heroStage.getMatHero(matID).hero.ToString();
                    popupWebpoint.data = logData;
                }
                else if(id.Item2 == -1)
                {
                    // Player Picked.
                    int playerID =  int.Parse(id.Item1, new CultureInfo("en-US", false));

                    string logData = "LOG_SPELL_C/spell/";
                    logData = logData + myPlayerInfo.name + "/";
                    // The name is appended for every entry whose id matches, so duplicate ids in
                    // playerFullList would each add their name.
                    foreach(PlayerInfo p in playerFullList.value)
                    {
                        if(p.id == id.Item1)
                        {
                            logData = logData + p.name;
                        }
                    }
                    popupWebpoint.data = logData;


                    Debug.Log("Player Picked: " + playerID);
                    Players_To_UI.me.SendEnergyUpdate(playerID, 0, -1);
                }
                else
                {
                    Debug.LogError("Pick Remove Hero Player failed.");
                }

            }
            );
            Debug.Log("Show Spell C UI Done");
            }

            // Send PacketMaker

            PacketMaker.me.makePacket(PacketType.RecordGameEvent, string.Format("SPELLCAST&{0}&{1}", myPlayerInfo._Dark_DO_NOT_USE?0:1, cardDeck.value[data[1]].SpellType));

            // The cast is recorded and onTrialCard fires even when no target existed.
            onTrialCard.Invoke(cardDeck.value[data[1]], data[0]);

        }
        else if(Trial_Bot_Hand.instance.PlayerIsBot(data[0]))
        {
            // Is the bot.
            // This will never be called from network on non host.
            if (Deck_System.me.isHost.value == 1)
            {

            PlayerInfo bot = Trial_Bot_Hand.instance.GetBotPlayer(data[0].ToString());
            // A bot with no target skips the pick, but onTrialCard still fires for it below.
            if(!(players.Count == 0 && heroes.Count == 0))
            {

            // The bot's result uses the same tuple encoding as the UI picker: a null Item1 means a
            // hero and an Item2 of -1 means a player.
            Tuple<string, int> result = Trial_Bot_Hand.instance.PickRemoveEnergyHeroPlayer(bot, players, heroes, 
            1,
            false);

            if(result.Item1 == null)
            {
                // Picked Hero
                int matID = heroStage.CardToMatID(result.Item2 + 1);

                string logData = "LOG_SPELL_C/spell/";
                logData = logData + bot.name + "/";
                logData = logData + heroStage.getMatHero(matID).hero.ToString();
                popupWebpoint.data = logData;

                if (heroStage.getMatHero(matID).energy > 0 )
                {
                   heroStage.sendEnergyChange(matID, -1);
                }


            }
            else if(result.Item2 == -1)
            {
                // Picked Player
                int playerID =  int.Parse(result.Item1, new CultureInfo("en-US", false));

                string logData = "LOG_SPELL_C/spell/";
                logData = logData + bot.name + "/";
                    foreach(PlayerInfo p in playerFullList.value)
                    {
                        if(int.Parse(p.id, new CultureInfo("en-US", false)) == playerID)
                        {
                            logData = logData + p.name;
                        }
                    }

                popupWebpoint.data = logData;

                // player positive end
                Players_To_UI.me.SendEnergyUpdate(playerID, 0, -1);
            }
            else
            {
                Debug.LogError("Bot: Pick Remove Hero Player failed.");
            }
            }

            onTrialCard.Invoke(cardDeck.value[data[1]], data[0]);


            }

        }
        }catch(Exception e){
            Debug.LogError("something wrong in: C");
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Lets the caster choose a connected player on their own side, who then draws a card through
    /// playerDrawLink. A local caster chooses in a picker, and on the host a bot chooses through
    /// Trial_Bot_Hand. Nothing happens once the trial is inactive.
    /// </summary>
    public void spellD(int[] data)
    {
        if(!trialActive)
        {
            return;
        }

        try{
            if(data[0] == playerID.value)
            {
            
            PacketMaker.me.makePacket(PacketType.RecordGameEvent, string.Format("SPELLCAST&{0}&{1}", myPlayerInfo._Dark_DO_NOT_USE?0:1, cardDeck.value[data[1]].SpellType));

            // For the local caster, the event and onTrialCard fire before the picker opens, so
            // they fire even if the picker is later dismissed.
            onTrialCard.Invoke(cardDeck.value[data[1]], data[0]);

                UI_Trial_Hand.me.HideEndTurn();
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
            Debug.Log("Before Menu data length: " + data.Length);

            List<PlayerInfo> players = new List<PlayerInfo>();
            // Unlike spellC, the candidates come from the caster's own side, judged by the same
            // _Dark_DO_NOT_USE flag. Players' energy is not checked.
            if (myPlayerInfo._Dark_DO_NOT_USE)
            {
                foreach (PlayerInfo p in playerFullList.value)
                {
                    if (p._Dark_DO_NOT_USE && !p.disconected)
                    {
                        players.Add(p);
                    }
                }
            }
            else
            {
                foreach (PlayerInfo p in playerFullList.value)
                {
                    if (!p._Dark_DO_NOT_USE && !p.disconected)
                    {
                        players.Add(p);
                    }
                }
            }
            




            UI_Trial_Manager.me.Get_Menu
            (UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent
            <UI_Trial_Pick>().
            Show_Menu(players,
            "TRIAL_PICK_DRAW_CARD",
            1,
            UI_Trial_Distribute_Cards_Button.highlightType.card,
            UI_Trial_Distribute_Cards_Button.selectionFunction.subtraction,
            delegate
            {
                Trial_To_UI.me.updateTrialPlayerClicks();
                    UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
                    if(participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))
                {
                    UI_Trial_Hand.me.DisplayEndTurn();
                }
            },
            delegate (int id) {
                
                
                // now give the choice to the player.
                // display the player
                string logData = "LOG_SPELL_D/spell/";

                // The id passed to the callback is an integer, so each candidate's string id is
                // parsed before comparing.
                foreach(PlayerInfo p in playerFullList.value)
                {
                    if(int.Parse(p.id, new CultureInfo("en-US", false)) == id)
                    {
                        logData = logData + p.name;
                    }
                }
                // Here the log ends with a trailing slash after the target name, while the spellC
                // logs do not.
                logData = logData + "/";
                popupWebpoint.data = logData;
            
                // Assigning the chosen id to playerDrawLink makes that player draw; the card
                // itself is not named here.
                Trial_To_UI.me.deck_system.playerDrawLink.data = id;

            }
            );

            }
            // for bot
            else if(Trial_Bot_Hand.instance.PlayerIsBot(data[0].ToString()))
        {
            // Is the bot.
            // This will never be called from network on non host.
            if (Deck_System.me.isHost.value == 1)
            {
            onTrialCard.Invoke(cardDeck.value[data[1]], data[0]);

            PlayerInfo bot = Trial_Bot_Hand.instance.GetBotPlayer(data[0].ToString());

            List<PlayerInfo> players = new List<PlayerInfo>();
            if (bot._Dark_DO_NOT_USE)
            {
                foreach (PlayerInfo p in playerFullList.value)
                {
                    if (p._Dark_DO_NOT_USE && !p.disconected)
                    {
                        players.Add(p);
                    }
                }
            }
            else
            {
                foreach (PlayerInfo p in playerFullList.value)
                {
                    if (!p._Dark_DO_NOT_USE && !p.disconected)
                    {
                        players.Add(p);
                    }
                }
            }


            PlayerInfo result = Trial_Bot_Hand.instance.PickDistributeCard(bot, players, 
            false);

            // A null result means the bot made no choice, so nothing is logged or drawn, although
            // onTrialCard has already fired.
            if(result != null)
            {
                string logData = "LOG_SPELL_D/spell/";

                foreach(PlayerInfo p in playerFullList.value)
                {
                    if(p.id == result.id)
                    {
                        logData = logData + p.name;
                    }
                }
                logData = logData + "/";
                popupWebpoint.data = logData;

                Trial_To_UI.me.deck_system.playerDrawLink.data = int.Parse(result.id, new CultureInfo("en-US", false));
            }
            }

        }
        }catch(Exception e){
            Debug.LogError("something wrong in: D");
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Handles one card that a player pushed into the trial. If the sender is under cardMax and the
    /// trial is active, they are marked as contributed, gain one energy locally and have
    /// cardsPlayed raised; otherwise the card goes to CardDrawDiscard. The local player or a bot
    /// also gets its own bookkeeping, and every participating client shows the card.
    /// </summary>
    public void spellE(int[] data)
    {
        // Find the right PlayerInfo from the PlayerFullList according to the ID for the player that passed this card.
        PlayerInfo player = null;
        // The lookup skips disconnected players, so a card from a player who has just disconnected
        // is logged and dropped.
        bool canPlay = true;
        foreach(PlayerInfo p in playerFullList.value)
        {
            if(int.Parse(p.id, new CultureInfo("en-US", false)) == data[0] && !p.disconected)
            {
                player = p;
                break;
            }
        }
        // If we could not find a player by id
        if(player == null)
        {
            Debug.LogError("Player who sent the Spell E Card could not be found: " + data[0]);
            return;
        }

        // myPlayerInfo is filled in lazily because this can arrive from the network before
        // startTiral has run on this client.
        if(myPlayerInfo == null)
        {
            myPlayerInfo = getMyPlayerData();
        }


        // Does this player still have cards to play?
        if (player.cardsPlayed + 1 > player.cardMax)
        {
            // For example, with cardMax 3 and cardsPlayed 3, the check 3+1>3 refuses the card.
            // With cardsPlayed 2 the card is accepted.
            canPlay = false;
        }
        else if(!trialActive)
        {
            canPlay = false;
        }

        // Check if this is for the current player.
        if (player.id == myPlayerInfo.id)
        {
            // The reservation made at submit time is released before the accept check, so it is
            // released whether or not the card is accepted. For a bot, the host-side buffer is
            // lowered instead.
            if(cardsPlayedBuffer > 0)
            {
            cardsPlayedBuffer--;

            }
        }
        else if(Trial_Bot_Hand.instance.PlayerIsBot(player.id))
        {

            Trial_Bot_Hand.instance.ModifyBotCardBuffer(player.id, -1);
        }

        if (!canPlay)
        {
            // Player has reached max cards on their trial.
            Debug.LogWarning(data[0] + " has already reached the max playable cards.");
            // A refused card is handed to Deck_System.me.CardDrawDiscard together with its sender.
            Deck_System.me.CardDrawDiscard(data[0], data[1], true, false, false);
            return;
        }
        else
        {
            int cardID = data[1];
            int playerID = data[0];
        // Check if the player is not already in the pass list.
        if (!passList.value.Contains(playerID))
        {
            // Only the first accepted card adds the player to passList and shows their icon. Later
            // cards still add energy.
            passList.value.Add(playerID);
        Players_To_UI.me.ShowIconNotice(playerID, true, false, false);

        }

        // Each accepted card gives one energy to the sender's local display, whoever the sender
        // is.
        Players_To_UI.me.LocalEnergyUpdate(playerID, 0, 1);
        player.cardsPlayed ++;

        // Check if is current Player
        if (playerID == this.playerID.value)
        {
            // Only the local client tracks its own energy gain and submitted ids, which
            // ChangeTrialSpellFinish uses to undo them.
            energyChange.value ++;
                // Add cardID to submitList
                submitedList.value.Add(cardID);

            onTrialCard.Invoke(cardDeck.value[cardID], playerID);

            onEnergyRecived.Invoke(playerID);

            // Turn off the pass button.
            UI_Trial_Hand.me.HideTrialrialTooltip();

            // Send to UI
            if (myPlayerInfo.cardsPlayed >= myPlayerInfo.cardMax)
            {
                    // Focus is removed once the confirmed count reaches cardMax, so the hand stops
                    // taking more cards.
                    UI_Trial_Hand.me.Set_Hand_Focus(false);
            }

            PacketMaker.me.makePacket(PacketType.RecordGameEvent, string.Format("SPELLCAST&{0}&{1}", myPlayerInfo._Dark_DO_NOT_USE?0:1, cardDeck.value[cardID].SpellType));

            Trial_To_UI.me.updateTrialPlayerClicks();
        }
        // for bot
        else if(Trial_Bot_Hand.instance.PlayerIsBot(playerID))
        {
            // Bots keep the same energy and submitted-card tracking inside Trial_Bot_Hand.
            Trial_Bot_Hand.instance.ChangeBotEnergyChange(playerID.ToString(), 1);
            Trial_Bot_Hand.instance.BotSubmitCard(playerID.ToString(), cardID);
            onTrialCard.Invoke(cardDeck.value[cardID], playerID);

            onEnergyRecived.Invoke(playerID);
        }

        // The card is shown only on clients whose local player is in the trial.
        if(participatingList.value.Contains(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false))))
        {
        Trial_To_UI.me.sendPlayerSubmitedToUI(cardID);
}
        }

    }
#endregion

    /// <summary>
    /// Takes the oldest queued entry and routes it by its card's CardType: 6 goes to reciveSpell,
    /// and any other type goes to Trial_To_UI.me.reciveEnergyCard. When the queue is empty, it
    /// clears spellProcessing.
    /// </summary>
    public void processSpellQue(){
        if(spellQueue.Count > 0){
            spellProcessing = true;
            int[] data = spellQueue.Dequeue();
            if(cardDeck.value[data[1]].CardType == 6){
                Debug.Log("Que: processing spell");
                reciveSpell(data);
            }else{
                Debug.Log("Que: processing energy");
                Trial_To_UI.me.reciveEnergyCard(data);
            }
            
        }else{
            Debug.Log("Spell Queue done.");
            spellProcessing = false;
        }
    }

    /// <summary>
    /// Network entry point for a spell, with data as a [casterId, cardIndex] list. Each arrival
    /// extends the TrialStage timer by 20 under the TrialSpellIncrease key.
    /// </summary>
    public void reciveSpell(New_SOLTERIO_WebData data){
        Trial_Timer_System.me.Increase_Timer("TrialStage", "TrialSpellIncrease", true, 20);

        Debug.Log("que spell");
        // The queue is started here only when no spell is being processed and it was empty before
        // this spell was added. Otherwise a spell already running moves it on when it finishes.
        if(spellProcessing || spellQueue.Count > 0){
            // Both branches enqueue the spell, and only the idle branch starts processing
            // immediately.
            spellQueue.Enqueue(((List<int>)data.data).ToArray());
        }else{
            spellQueue.Enqueue(((List<int>)data.data).ToArray());
            processSpellQue();
        }
        Debug.Log("new card added to Queue new length: " + spellQueue.Count);
    }
    /// <summary>
    /// Resolves one dequeued spell. It clears stale ability-notice handlers and runs the matching
    /// spell method for SpellType 1 through 5, then shows the spell notice, placed on a side taken
    /// from the caster and coloured by the card's suit.
    /// </summary>
    public void reciveSpell(int[] data){
        spellProcessing = true;


        if(spellProcessing){
            Debug.Log("Activating spell");
        // load the trialCardData of the trialCardID
        int dataCardID = data[1];
        Debug.Log(dataCardID);
        UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice).
                GetComponent<UI_Trial_Ability>().eventDone.RemoveAllListeners();
         

                // SpellType 1 and 2 continue the queue later through the OnNewTrial handler set in
                // ChangeTrialSpellFinish. Types 3, 4 and 5 call processSpellQue right after
                // running, so the next spell can start while a picker is still open.
                switch (cardDeck.value[dataCardID].SpellType)
        {
            case 1:
            
                Debug.Log("cast A");
                spellA(data);
                break;

            case 2:
                Debug.Log("cast B");
                spellB(data);
                break;


            case 3:
                Debug.Log("cast C");
                spellC(data);
                processSpellQue();
                break;

            case 4:
                Debug.Log("cast D");
                spellD(data);
                processSpellQue();
                break;

            case 5:
                Debug.Log("cast E");
                spellE(data);
                processSpellQue();
                break;
        }

            // Open the message to the UI with the spell cast notification.
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice);


            // onRight becomes true only for a connected caster whose _Dark_DO_NOT_USE flag is
            // false. It stays false if no connected caster is found.
            bool onRight = false;

            foreach(PlayerInfo p in playerFullList.value)
            {
                if(int.Parse(p.id, new CultureInfo("en-US", false)) == data[0] && !p.disconected)
                {
                    if(p._Dark_DO_NOT_USE)
                    onRight = false;
                    else
                    {
                        onRight = true;
                    }
                    break;
                }
            }

            // CardSuit 1 to 4 map to red, yellow, blue and green. A card with any other suit gets
            // no notice popup.
            switch(cardDeck.value[dataCardID].CardSuit)
            {
                case 1:
                UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice).GetComponent
                <UI_Trial_Spell_Notice>().Show_Popup(onRight,
                        Resource_Master.EnergyElement.red, cardDeck.value[dataCardID].SpellType, data[0]);
                break;
                case 2:
                UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice).GetComponent
                <UI_Trial_Spell_Notice>().Show_Popup(onRight,
                        Resource_Master.EnergyElement.yellow, cardDeck.value[dataCardID].SpellType, data[0]);
                break;
                case 3:
                UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice).GetComponent
                <UI_Trial_Spell_Notice>().Show_Popup(onRight,
                        Resource_Master.EnergyElement.blue, cardDeck.value[dataCardID].SpellType, data[0]);
                break;
                case 4:
                UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice).GetComponent
                <UI_Trial_Spell_Notice>().Show_Popup(onRight,
                        Resource_Master.EnergyElement.green, cardDeck.value[dataCardID].SpellType, data[0]);
                break;

            }

        Debug.Log("Spell Done");
        }
    }

#region "Process Card operations"

    /// <summary>
    /// Submits the local player's chosen card. While the trial menu is open, a spell card goes to
    /// trialSpell. A non-spell card goes to trialCardDataLink if the limit check passes, and is
    /// otherwise returned through cardGivePoint. With the menu closed, the card is returned only
    /// when the UI mode is neither 1 nor 2.
    /// </summary>
    public void processTrialCard()
    {
        if(submitedCard.value != -1)
        {
            if(UI_Trial_Manager.me.Get_Menu
                (UI_Trial_Manager.Trial_Menus.UI_Trial_Trial) != null)
            {

            // Drop the cards in the player hand.

            Deck_System.me.dropCard(submitedCard.value);
            Debug.Log("Playing card: " + submitedCard.value);
            if(cardDeck.value[submitedCard.value].CardType == 6)
            {
                // If it is the swap cards, then lock the hand permanently.
                if(cardDeck.value[submitedCard.value].SpellType == 3 
                || cardDeck.value[submitedCard.value].SpellType == 4)
                {
                    // SpellType 3 and 4 lock the hand here, with no unlock anywhere in this path.
                    UI_Trial_Hand.me.lockHand();
                }
                // Interrupt Cards
                else if(cardDeck.value[submitedCard.value].SpellType == 5)
                {
                // A SpellType 5 card reserves a slot in the same buffer as an energy card, since
                // spellE later counts it against cardMax.
                cardsPlayedBuffer++;
            // For example, with cardMax 2, cardsPlayed 1 and the buffer now at 1, the sum reaches
            // 2, so the clickable state is refreshed to show the limit.
            if (myPlayerInfo.cardsPlayed + cardsPlayedBuffer >= myPlayerInfo.cardMax)
            {
                Trial_To_UI.me.updateTrialPlayerClicks();
            }
                }
                


            List<int> data = new List<int>();
            data.Add(playerID.value);
            data.Add(submitedCard.value);
            trialSpell.data = data;
            }
            else
            {
                // Check if the cards played is less than the max allowed cards.
                if(myPlayerInfo == null)
                {
                    myPlayerInfo = getMyPlayerData();
                }

                bool canPlay = true;

                // Cards already confirmed and cards still in flight are counted together, so
                // several quick submissions cannot pass cardMax before spellE confirms them.
                if(myPlayerInfo.cardsPlayed + cardsPlayedBuffer < myPlayerInfo.cardMax)
                {
                    canPlay = true;
                }
                else
                {
                    canPlay = false;
                }

                if(!trialActive)
                {
                    canPlay = false;
                }

                if(canPlay)
                {
                // The buffer is raised before the card is sent, and spellE lowers it again when
                // the card comes back from the network.
                cardsPlayedBuffer++;
                UI_Trial_Hand.me.Set_Hand_Focus(false);
                UI_Trial_Hand.me.HideTrialrialTooltip();

                List<int> data = new List<int>();
                data.Add(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false)));
                data.Add(submitedCard.value);
                trialCardDataLink.data = data;
                }
                else{
                    // A refused card goes out as [player, card, -1], the same shape used to return
                    // cards elsewhere in this class.
                    List<int> data = new List<int>();
                data.Add(playerID.value);
                data.Add(submitedCard.value);
        data.Add(-1);
        Trial_To_UI.me.cardGivePoint.data = data;
                }

            Trial_To_UI.me.updateTrialPlayerClicks();
            }

            }
            else
            {
            Debug.Log("check mode val: " + Trial_To_UI.me.mode.value);
            // Modes 1 and 2 keep the card; any other mode returns it.
            if (Trial_To_UI.me.mode.value != 2 && Trial_To_UI.me.mode.value != 1)
            {
                                List<int> data = new List<int>();
                data.Add(playerID.value);
                data.Add(submitedCard.value);
        data.Add(-1);
        Trial_To_UI.me.cardGivePoint.data = data;

            Trial_To_UI.me.updateTrialPlayerClicks();
            Debug.Log("not during a trial stage");
            }
            }

        }
        else
        {
            Debug.LogError("Submitted a -1 value card to the Trial Stage.");
        }

    }

    // The same as the player card send, but will the substitution of a Bot card in place of the player input on Trial queues.
    private void ProcessBotTrialCard(int botPlayerID, int cardID)
    {



        // Host-only mirror of processTrialCard for a bot. The limit is the bot's cardsPlayed plus
        // its buffer held in Trial_Bot_Hand, and the bot's id is sent in place of the local id.
        // Unlike the local path, SpellType 3 and 4 lock nothing here.
        if (Deck_System.me.isHost.value == 1)
        {
            if (Trial_Bot_Hand.instance.PlayerIsBot(botPlayerID))
            {
                if(cardID != -1)
                {
                    if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial) != null)
                    {

                            // Drop the cards in the player hand.
                            Deck_System.me.botDropCard(botPlayerID, cardID);
                            Debug.Log("Bot playing card: " + cardID);
                            if (cardDeck.value[cardID].CardType == 6)
                            {
                                // Interrupt cards count towards the bot's card buffer.
                                if (cardDeck.value[cardID].SpellType == 5)
                                {
                                    // As on the local path, only SpellType 5 reserves a buffer
                                    // slot among spell cards.
                                    Trial_Bot_Hand.instance.ModifyBotCardBuffer(botPlayerID.ToString(), 1);
                                }

        Debug.Log("bot playing spell");
        List<int> data = new List<int>();
        data.Add(botPlayerID);
        data.Add(cardID);
        trialSpell.data = data;
                            }
                            else
                            {
                                // Check if the cards played is less than the max allowed cards.
                                Debug.Log("bot playing element");
        PlayerInfo bot = Trial_Bot_Hand.instance.GetBotPlayer(botPlayerID.ToString());
                                bool canPlay = true;
                                // For example, with cardMax 2, cardsPlayed 0 and a buffer of 2,
                                // the check 0+2<2 fails and the card is returned.
                                if (bot.cardsPlayed + Trial_Bot_Hand.instance.GetBotCardBuffer(botPlayerID.ToString()) < bot.cardMax)
                                {
                                    canPlay = true;
                                }
                                else
                                {
                                    canPlay = false;
                                }

                                if (!trialActive)
                                {
                                    canPlay = false;
                                }

                                if (canPlay)
                                {
        Debug.Log("bot can play element: sending");
                                    Trial_Bot_Hand.instance.ModifyBotCardBuffer(botPlayerID.ToString(), 1);
        List<int> data = new List<int>();
        data.Add(botPlayerID);
        data.Add(cardID);
        trialCardDataLink.data = data;
                                }
                                else
                                {
        List<int> data = new List<int>();
        data.Add(botPlayerID);
        data.Add(cardID);
        data.Add(-1);

        Trial_To_UI.me.cardGivePoint.data = data;
                                }
                            }

                    }
                    else
                    {
                        Debug.Log("check mode val: " + Trial_To_UI.me.mode.value);
                        // With the trial menu closed, the card is returned only outside modes 1
                        // and 2, and the case is also logged as an error.
                        if (Trial_To_UI.me.mode.value != 2 && Trial_To_UI.me.mode.value != 1)
                        {

        List<int> data = new List<int>();
        data.Add(botPlayerID);
        data.Add(cardID);
        data.Add(-1);

        Trial_To_UI.me.cardGivePoint.data = data;
                            Debug.LogError("Bot card send not during a trial stage.");
                        }
                    }
                }
                else
                {
                    Debug.LogError("Submitted a -1 value card to the Trial Stage.");
                }
            }
            else
            {
                Debug.LogWarning("processBotTrialCard called on not a bot player.");
            }
        }
    }
#endregion

    public void clearEnergy()
    {
        energyChange.value = 0;
    }

    public void playersPassed()
    {
        // Overload for callers that need no follow-up; it passes a callback that only logs.
        playersPassed(delegate(){ Debug.Log("Player Pass Check Callback"); });
    }

    /// <summary>
    /// Scores the finished trial. Participants who never contributed count against their side,
    /// passers earn a trailsPassed mark, and the lists are reset. It then closes the trial menu,
    /// after which onEndAction runs, and applies the result to the takeover bar and the seal.
    /// trialCards is cleared last.
    /// </summary>
    public void playersPassed(UnityAction onEndAction)
    {
        Debug.Log("Player Pass Check Called");

        // mod counts non-passers: plus one for each with _Dark_DO_NOT_USE false and minus one for
        // each with it true. shouldUpdate records that there was at least one non-passer when
        // roomType is not 0.
        int mod = 0;
        bool shouldUpdate = false;

        if(myPlayerInfo == null)
        {
            myPlayerInfo = getMyPlayerData();
        }
        // Local and bot played counts are reset first, so nothing left over from this trial
        // reaches the next one.
        myPlayerInfo.cardsPlayed = 0;

        cardsPlayedBuffer = 0;

        Trial_Bot_Hand.instance.TrialReset();

        foreach (PlayerInfo _player in playerFullList.value)
        {


            int id = int.Parse(_player.id, new CultureInfo("en-US", false));
            // A participant who is missing from passList added no card in this trial.
            if (participatingList.value.Contains(id) && !passList.value.Contains(id))
            {
                // Player did not pass.
                if(roomType.value == 0)
                {
                // With roomType 0, each non-passer takes a penalty through LocalEnergyUpdate(id,
                // 2, -1), and mod is left unchanged.
                Players_To_UI.me.LocalEnergyUpdate(id, 2, -1);
                }
                else
                {
                    // twoSide is 0 when Players_To_UI reports the player's _Dark_DO_NOT_USE flag
                    // as false, and 1 when it is true.
                    int twoSide = 0;
                if(!Players_To_UI.me.GetPlayer(id, false)._Dark_DO_NOT_USE)
                {
                    twoSide = 0;
                }
                else
                {
                    twoSide = 1;
                }


                if (twoSide == 0)
                {
                    shouldUpdate = true;

                    mod++;
                }
                else if (twoSide == 1)
                {
                        shouldUpdate = true;

                    mod--;
                }
                }
            }
        }
        Players_To_UI.me.ClearIconNotices(true, true, false);

        // Add a mark for every player that is in the pass list.
        int TotalAlive = 0;

        // A pass mark is given only to connected passers, and only when CurrentGameState is 2.
        foreach (PlayerInfo _player in playerFullList.value)
        {
            if(   passList.value.Contains(int.Parse(_player.id, new CultureInfo("en-US", false)))
            && !_player.disconected
            && Core_Hook_System.me.CurrentGameState.value == 2
            )
            {
                _player.trailsPassed ++;
            }

            // Is in the game?
            if(!_player._Dark_DO_NOT_USE  && !_player.disconected)
            {
                // TotalAlive counts the connected players whose _Dark_DO_NOT_USE flag is false.
                // When it is zero, darkWins is called below.
                TotalAlive += 1;
            }
        }

        // New list objects are assigned, so code still holding the previous lists keeps their
        // contents.
        passList.value = new List<int>();

        participatingList.value = new List<int>();



        // If closing the menu throws, the error is logged and onEndAction does not run, since it
        // is only called from the close callback.
        try
        {


    UI_Trial_Hand.me.Set_Hand_Focus(false);
    UI_Trial_Hand.me.HideTrialrialTooltip();
        // Close UI
        UI_Trial_Manager.me.Get_Menu
        (UI_Trial_Manager.Trial_Menus.UI_Trial_Trial).GetComponent
        <UI_Trial_Trial>().Close_Menu
        (
        delegate {
            onEndAction.Invoke();
        }
        );
        }
        catch
        {
            Debug.LogError("Menus failed to close at the end of the Trial Stage");
        }

        // If no light player is left, dark wins.
        if(TotalAlive == 0)
        {
            Seal_Stage.me.darkWins();
        }

        // For example, two flag-false non-passers and one flag-true non-passer give mod 1, so
        // UpdateHealth(true, false, 1) and closeSeal(true) run. One of each gives mod 0 with
        // shouldUpdate true, which leads to the UpdateHealth(true, true, -2) branch.
        if(mod != 0)
        {
            UI_Trial_Takeover_Bar takeover = UI_Trial_Manager.me.Get_Menu
            (UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).
            GetComponent<UI_Trial_Takeover_Bar>();
            if(mod>0)
            {
                takeover.UpdateHealth(true, false, 1);

                // If trial result is good for light's seal, close seal
                Seal_Stage.me.closeSeal(true);
            }
            else
            {
                takeover.UpdateHealth(false, false, 1);

                // If trial result is good for dark's seal, close seal
                Seal_Stage.me.closeSeal(false);
            }
        }
        else if(shouldUpdate)
        {
            UI_Trial_Takeover_Bar takeover = UI_Trial_Manager.me.Get_Menu
            (UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).
            GetComponent<UI_Trial_Takeover_Bar>();

            takeover.UpdateHealth(true, true, -2);
        }

        trialCards.value.Clear();
    }

    /// <summary>
    /// Ends the local player's turn. A participant who has not contributed first sends a check
    /// through Hand_To_UI. The id always goes out through doneNet, and the hand is then locked and
    /// unfocused.
    /// </summary>
    public void passTurn()
    {
        if (!passList.value.Contains(playerID.value) && participatingList.value.Contains(playerID.value))
        {
            Hand_To_UI.me.sendCheck(0);
        }

        // The done signal is sent even for non-participants. playerDone ignores ids that are not
        // in participatingList when counting.
        doneNet.data = playerID.value;

        UI_Trial_Hand.me.HideEndTurn();

        UI_Trial_Hand.me.lockHand();
        UI_Trial_Hand.me.Set_Hand_Focus(false);
    }

    // will pass turn for bot
    // We can reuse the playerDone for both of these.
    public void BotPassTurn(int botPlayerID)
    {
        // The check is sent only for a bot that is participating and has not contributed, matching
        // passTurn for the local player.
        if (Trial_Bot_Hand.instance.PlayerIsBot(botPlayerID)
        && !passList.value.Contains(botPlayerID) && participatingList.value.Contains(botPlayerID))
        {
            Hand_To_UI.me.sendBotCheck(botPlayerID, 0);
        }

        doneNet.data = botPlayerID;

        // Setting the end-turn flag stops HostRunBot from asking this bot for more moves.
        Trial_Bot_Hand.instance.SetBotEndTurn(botPlayerID.ToString(), true);
    }

    /// <summary>
    /// Network handler for a done signal carrying one player id. During the cooldown window, the
    /// signal is dropped and the turn controls come back. Otherwise it records the player once,
    /// prunes disconnected players from both lists, and closes the trial when enough players are
    /// done.
    /// </summary>
    public void playerDone(New_SOLTERIO_WebData data)
    {
        // This is from the net. call(net data is retrieved from this)
        int playerID = (int)data.data;
        if (!canEndTrialTurn)
        {
            UI_Trial_Hand.me.HideEndTurn();
            UI_Trial_Hand.me.DisplayEndTurn();
            UI_Trial_Hand.me.ShowTrialTooltip();
            UI_Trial_Hand.me.Set_Hand_Focus(true);
            Trial_To_UI.me.updateTrialPlayerClicks();
            
            // A bot's end-turn flag is cleared, and a check with value 1 is sent, so HostRunBot
            // asks the bot for a move again after the rejected pass.
            if(Trial_Bot_Hand.instance.PlayerIsBot(playerID))
            {
            Trial_Bot_Hand.instance.SetBotEndTurn(playerID.ToString(), false);
            Hand_To_UI.me.sendBotCheck(playerID, 1);
            }
            return;
        }
        // Ids outside participatingList are not recorded, though the disconnect pruning and the
        // end check below still run.
        if (participatingList.value.Contains(playerID))
        {
            if (!playersDone.value.Contains(playerID))
            {
                // Kick off player to done list.
                playersDone.value.Add(playerID);
                
                if(Trial_Bot_Hand.instance.PlayerIsBot(playerID))
                {
                    Trial_Bot_Hand.instance.SetBotEndTurn(playerID.ToString(), true);
                }
            }


        }
        // Removing disconnected players from both lists lets the remaining players finish alone.
        // For example, with three participants, one disconnected player and two done, 2>=2 closes
        // the trial.
        foreach (PlayerInfo player in playerFullList.value)
        {
            if (player.disconected)
            {
                int id = int.Parse(player.id, new CultureInfo("en-US", false));
                if (participatingList.value.Contains(id))
                {
                    participatingList.value.Remove(id);
                }
                if (playersDone.value.Contains(id))
                {
                    playersDone.value.Remove(id);
                }
            }
        }
        // check done playerList
        if (!trialActive)
        {
            // Once the trial has been closed, later done signals stop here, so the ending runs at
            // most once for each trial.
            return;
        }

        // The comparison uses >=, so an empty participatingList closes the trial on any done
        // signal that reaches this point.
        if (playersDone.value.Count >= participatingList.value.Count)
        {
            // shutdown trial
            Trial_Timer_System.me.Stop_Timer("TrialStage");
            // Everyone passed and has ended the turn.

            clearEnergy();
            // Energy, submissions, trial cards, buffers, bot state and played counts are all reset
            // before the ending branches run.
            submitedList.value.Clear();

            trialCards.value.Clear();

            cardsPlayedBuffer = 0;

            // Setting trialActive to false also ends the HostRunBot loop at its next check.
            trialActive = false;

            Trial_Bot_Hand.instance.TrialReset();


            UI_Trial_Hand.me.lockHand();

            foreach (PlayerInfo player in playerFullList.value)
            {
                player.cardsPlayed = 0;
            }
            

            // Last Hero Trial.
            if (currentStage.value == 5)
            {
                // The callback runs after the trial menu closes. Only the client whose player id
                // equals kingId then calls sendContinue, so the continue step is sent from a
                // single client.
                playersPassed(delegate {
                    if(int.Parse(myPlayerInfo.id, new CultureInfo("en-US", false)) == kingId.value)
                    {
                    HeroProcessing.me.sendContinue();
                    }
            });
                heroOnTrialDone.Invoke();
            }
            // 2nd Hero Trial
            else if (currentStage.value == 4)
            {
                // This branch scores with the logging-only overload, so nothing is continued from
                // here.
                playersPassed();
                heroOnTrialDone.Invoke();
            }
            // Final Trial
            else
            {
                // The default branch does not score the trial; it raises onTrialDone,
                // heroOnTrialDone and the named onTrialDone event.
                onTrialDone.Invoke();
                heroOnTrialDone.Invoke();

    	        EventManager.TriggerEvent("onTrialDone");
            }
            // A picker still open from spellC or spellD is closed, and the trial-over popup is
            // shown only in that case.
            if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick) != null)
            {

            UI_Trial_Manager.me.Get_Menu
            (UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent
            <UI_Trial_Pick>().Close_Menu();

            Hero_Stage.me.Display_Popup("POPUP_TRIAL_OVER", true);
            }

        }
    }

    /// <summary>
    /// Linear search for the entry whose parsed id equals playerID.value. It returns null when
    /// there is no match, and callers that parse myPlayerInfo.id then need a non-null result.
    /// </summary>
    public PlayerInfo getMyPlayerData(){
        foreach (PlayerInfo _player in playerFullList.value)
        {
            if (int.Parse(_player.id, new CultureInfo("en-US", false)) == playerID.value)
            {
                return _player;
            }
        }
        return null;
    }
}
