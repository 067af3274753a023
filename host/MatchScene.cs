using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// What the match scene (Trial_Scene, build index 2) holds, built each time the code loads it after a
/// room starts: its systems (client set-up, packet maker, the web points in one fixed order, deck,
/// trial, heroes, king, seals, timers, bots, victory, drop-outs, pause), the inspector joins between
/// them, the core's state list and the reply table. The trial menus it opens by address are
/// registered once, with the boot scene (MatchScene.Menus.cs).
/// </summary>
public partial class MatchScene
{
    public const string Name = "Trial_Scene";
    /// <summary>The match scene loaded last; null before the first load.</summary>
    public static MatchScene Current;

    public System_Scriptable_Data_Library Library;
    public PacketMaker Packets;
    public Sydavik_ClientSetup_Interface ClientSetup;
    public Method_Processor_Syetem Replies;
    public Web_System_Interface Web;
    public Hero_Stage Heroes;
    public King_System King;
    public Deck_System Deck;
    public GameplayTrial Trial;
    public Core_Hook_System Core;
    public Post_Draw PostDraw;
    public Post_Hero PostHero;
    public PreDraw PreDraw;
    public Hand_To_UI Hand;
    public Trial_To_UI TrialUI;
    public Seal_Stage Seals;
    public HeroProcessing HeroSteps;
    public Victory_System Victory;
    public Disconection_System Disconnection;
    public UI_Trial_Pause_Button PauseButton;
    /// <summary>The timers' lengths, as shipped in Resources/Timer_Definition.</summary>
    public Timer_Definition TimerLengths;
    Newtonsoft.Json.Linq.JObject Rules;
    static Newtonsoft.Json.Linq.JObject HeroFile => Newtonsoft.Json.Linq.JObject.Parse(((TextAsset)Resources.Load("HeroData")).text);

    static MatchScene() { Engine.Resetting += () => Current = null; }

    /// <summary>Registers the trial menus' prefabs and the scene's builder; called by BootScene.Load.</summary>
    public static void Register()
    {
        MenuPrefabs();
        Engine.SceneBuilders[Name] = () => (Current = new MatchScene()).Build();
    }

    void Build()
    {
        Library = System_Scriptable_Data_Library.instance;
        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<EventSystem>("EventSystem");
        Packets = SceneWiring.Build<PacketMaker>("PacketMaker");
        SceneWiring.Build<SendPacket_System>("SendPacket");
        ClientSetup = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        Web = SceneWiring.Build<Web_System_Interface>("Web", w => w.SOLTERIO_Data_List = new New_SOLTERIO_WebData[0]);
        BuildSystems();
        BuildSelection();
        SharedPoints();
        JoinTrial();
        BuildEnd();
        BuildStates();
        Replies = SceneWiring.Build<Method_Processor_Syetem>("MethodProcessor", p => p.methodEvents = ReplyTable());
    }

    /// <summary>A web point: an id on the room's data channel (its place in the list), of the given kind.</summary>
    New_SOLTERIO_WebData Point(DataTypes kind)
    {
        var point = SceneWiring.Build<New_SOLTERIO_WebData>("Point", p => { p.dataType = kind; p.dataID = Web.SOLTERIO_Data_List.Length + 1; p.packetMaker = Packets; });
        Web.SOLTERIO_Data_List = Web.SOLTERIO_Data_List.Append(point).ToArray();
        SceneWiring.Shared.Remove(typeof(New_SOLTERIO_WebData));   // each point is its own
        return point;
    }

    /// <summary>The match's systems, each with the data assets and web points the scene gave it.</summary>
    void BuildSystems()
    {
        var lib = Library;
        TimerLengths = Load<Timer_Definition>("Timer_Definition");
        // The match's rules as shipped with the hero cards (Resources/HeroData): the hero cost and the seals.
        Rules = HeroFile;
        lib.Get_Int("heroCost").value = (int)Rules["heroCost"];
        SceneWiring.Build<UI_Trial_Manager>("Trial UI");
        SceneWiring.Build<Trial_Cooldown_Manager>("Cooldowns");
        Deck = SceneWiring.Build<Deck_System>("Deck", d =>
        {
            d.players = lib.Get_Player_List("PlayersInGame");
            d.isHost = lib.Get_Int("Player_Host");
            d.myID = lib.Get_Int("DataBaseId");
            d.loadedDecks = lib.Get_Int_List("deckSave");   // the deck the player equipped in the menu
            d.darkHeros = lib.Get_Int_List("darkHeros");
            d.lightActiveHeros = lib.Get_Int_List("LightActive");
            d.deck = Point(DataTypes.IntLists);
            d.deck.OnDataRecived.AddListener(() => d.setDeckFromWeb(d.deck));
            d.deckReady.AddListener(d.syncDecks);
        });
        SceneWiring.Build<Players_To_UI>("Players", p => { p.players = lib.Get_Player_List("PlayersInGame"); p.myPlayerId = lib.Get_Int("DataBaseId"); p.energyPoint = Point(DataTypes.IntLists); p.gameType = lib.Get_Int("Room_GameType"); });
        Seals = SceneWiring.Build<Seal_Stage>("Seals", st =>
        {
            st.maxSeals.value = (int)Rules["seals"];
            SceneWiring.Set(st, "playersInGame", lib.Get_Player_List("PlayersInGame"));
            SceneWiring.Set(st, "packetMaker", Packets);
            SceneWiring.Set(st, "GameTurn", lib.Get_Int("GameTurn"));
            SceneWiring.Set(st, "GameType", lib.Get_Int("Room_GameType"));
            st.lightHerosActivated = lib.Get_Int_List("LightActive");
            st.darkHerosActivated = lib.Get_Int_List("ActiveDark");
        });
        SceneWiring.Build<Trial_Bot_Hand>("Bot Hand", b => { SceneWiring.Set(b, "players", lib.Get_Player_List("PlayersInGame")); SceneWiring.Set(b, "roomType", lib.Get_Int("Room_GameType")); });
        SceneWiring.Build<Trial_Bot_Hero_Stage>("Bot Heroes", b =>
        {
            SceneWiring.Set(b, "players", lib.Get_Player_List("PlayersInGame"));
            SceneWiring.Set(b, "heroCost", lib.Get_Int("heroCost"));
            SceneWiring.Set(b, "roomType", lib.Get_Int("Room_GameType"));
            SceneWiring.Set(b, "aiBaseList", Load<BotHeroAI>("BotHeroAI"));
            b.lightActiveHeros = lib.Get_Int_List("LightActive");
            b.darkActiveHeros = lib.Get_Int_List("ActiveDark");
        });
        SceneWiring.Build<Trial_Timer_System>("Timers", t =>
        {
            t.timerWebPoint = Point(DataTypes.String);
            t.timerWebPoint.OnDataRecived.AddListener(t.recivedTimerEnd);
            t.myId = lib.Get_Int("DataBaseId");
            SceneWiring.Set(t, "definitionList", TimerLengths);
        });
        // The hero cards as shipped (Resources/HeroData), one asset each.
        var heroList = lib.Get_Hero_Data("heros");
        heroList.value = Rules["heroes"].Select(entry => Hero((Newtonsoft.Json.Linq.JObject)entry)).ToList();
        HeroSteps = SceneWiring.Build<HeroProcessing>("Hero Processing", h => { h.continueWebPoint = Point(DataTypes.Int); h.continueWebPoint.OnDataRecived.AddListener(h.continue_Hero); h.heros = heroList; h.lightActiveHeros = lib.Get_Int_List("LightActive"); });
        Core = SceneWiring.Build<Core_Hook_System>("Core", c => { c.CurrentGameState = lib.Get_Int("currentStage"); c.gameStatesList = new Game_State[0]; });
        Victory = SceneWiring.Build<Victory_System>("Victory");
        Hand = SceneWiring.Build<Hand_To_UI>("Hand", h => { h.myId = lib.Get_Int("DataBaseId"); h.Cards = Deck.cardDeck; h.hand = Deck.clientsHand; h.check_net_point = Point(DataTypes.IntLists); Object.DestroyImmediate(h.handUI.gameObject); });
        Trial = SceneWiring.Build<GameplayTrial>("Trial", t =>
        {
            Object.DestroyImmediate(t.heroStage.gameObject);   // the scene's one hero stage is built below
            t.doneNet = Point(DataTypes.Int);
            t.doneNet.OnDataRecived.AddListener(() => t.playerDone(t.doneNet));
            SceneWiring.Set(t, "playerFullList", lib.Get_Player_List("PlayersInGame"));
            SceneWiring.Set(t, "darkHeros", lib.Get_Int_List("darkHeros"));
            t.playerID = lib.Get_Int("DataBaseId");
            t.roomType = lib.Get_Int("Room_GameType");   // the room's game type: standard (0) or takeover (1)
        });
        King = SceneWiring.Build<King_System>("King", k =>
        {
            k.players = lib.Get_Player_List("PlayersInGame");
            k.amIhost = lib.Get_Int("Player_Host");
            k.darkHeros = lib.Get_Int_List("darkHeros");
            k.syncKingId = Point(DataTypes.Int);
            k.syncKingId.OnDataRecived.AddListener(k.updateKing);
        });
        Heroes = SceneWiring.Build<Hero_Stage>("Hero Stage", h =>
        {
            h.players = lib.Get_Player_List("PlayersInGame");
            h.myID = lib.Get_Int("DataBaseId");
            h.heroCost = lib.Get_Int("heroCost");
            h.summonWebPoint = Point(DataTypes.IntLists);
            h.energyWebPoint = Point(DataTypes.IntLists);
            h.abilityWebPoint = Point(DataTypes.IntLists);
            h.readyWebPoint = Point(DataTypes.Int);
            h.HostID = h.myID;
            h.heros = heroList;
            h.darkHeros = lib.Get_Int_List("darkHeros");
            h.kingId = King.kingId;
            h.lightActiveHeros = lib.Get_Int_List("LightActive");
            h.darkActiveHeros = lib.Get_Int_List("ActiveDark");
        });
        Trial.heroStage = Heroes;
        Deck.playerDrawLink = Point(DataTypes.Int);
        Deck.playerDrawLink.OnDataRecived.AddListener(() => Deck.drawCardMsg(Deck.playerDrawLink));
        Deck.openPoint = Point(DataTypes.IntLists);
        Deck.discardWebPoint = Point(DataTypes.Int);
        Deck.discardWebPoint.OnDataRecived.AddListener(() => Deck.dropCardMsg(Deck.discardWebPoint));
        Deck.specificCardDiscardWebPoint = Point(DataTypes.IntLists);
        Deck.specificCardDiscardWebPoint.OnDataRecived.AddListener(() => Deck.dropSpecificCardMsg(Deck.specificCardDiscardWebPoint));
        Deck.handInfoPoint = Point(DataTypes.IntLists);
        Deck.handInfoPoint.OnDataRecived.AddListener(() => Deck.ReceiveSuitUpdate(Deck.handInfoPoint));
        PostDraw = SceneWiring.Build<Post_Draw>("Post Draw");
        TrialUI = SceneWiring.Build<Trial_To_UI>("Trial To UI", t => { t.myId = lib.Get_Int("DataBaseId"); t.players = lib.Get_Player_List("PlayersInGame"); });
        Trial.openWebPoint = Point(DataTypes.IntLists);
        Trial.trialSpell = Point(DataTypes.IntLists);
        Trial.trialSpell.OnDataRecived.AddListener(() => Trial.reciveSpell(Trial.trialSpell));
        Trial.cardDropPoint = Point(DataTypes.IntLists);
        Trial.popupWebpoint = Point(DataTypes.String);   // the log line of a spell's target
        Hand.check_net_point.OnDataRecived.AddListener(() => Hand.setCheckFromMSG(Hand.check_net_point));
        PostHero = SceneWiring.Build<Post_Hero>("Post Hero");
        SceneWiring.Build<ControlBarRemaster>("Control Bar", c => c.gameObject.AddComponent<Text_Resrouces>());
        PreDraw = SceneWiring.Build<PreDraw>("Pre Draw", p => { p.myID = lib.Get_Int("DataBaseId"); p.players = lib.Get_Player_List("PlayersInGame"); p.State = lib.Get_Int("currentStage"); p.kingId = King.kingId; p.eventDonePoint = Point(DataTypes.Int); });
        // The systems a hero's steps run on, by the step's id (Resources/HeroData.json).
        HeroSteps.systems = new List<MonoBehaviour> { HeroSteps, Deck, PreDraw, Seals };
    }

    /// <summary>A hero card from its entry in HeroData.json; a step's parameters are the values of the Int_Data assets it is given.</summary>
    static HeroData Hero(Newtonsoft.Json.Linq.JObject entry)
    {
        string[] phases = { "onActivate", "onTargeting", "onCast", "onFinish", "onDeactivate", "onBuy" };
        var given = phases.ToDictionary(phase => phase, phase => entry[phase].Select(step => step["parameters"].Select(v => (int)v).ToList()).ToList());
        foreach (string phase in phases)
            foreach (var step in entry[phase]) step["parameters"] = new Newtonsoft.Json.Linq.JArray();
        var hero = ScriptableObject.CreateInstance<HeroData>();
        JsonUtility.FromJsonOverwrite(entry.ToString(), hero);
        foreach (string phase in phases)
        {
            var steps = (List<method_Call>)typeof(HeroData).GetField(phase).GetValue(hero);
            for (int i = 0; i < steps.Count; i++)
                foreach (int value in given[phase][i])
                {
                    var data = ScriptableObject.CreateInstance<Int_Data>();
                    data.runtimeValue = value;
                    steps[i].parameters.Add(data);
                }
        }
        return hero;
    }

    /// <summary>
    /// Points the scene shares by name: a point field left unset takes the set one of its name, or a
    /// new one, in the order the scene's components and their fields come (the same on every client).
    /// </summary>
    void SharedPoints()
    {
        var fields = Object.FindObjectsOfType<MonoBehaviour>().SelectMany(c => c.GetType().GetFields().Where(f => f.FieldType == typeof(New_SOLTERIO_WebData)).Select(f => (c, f))).ToList();
        var named = fields.Where(x => Web.SOLTERIO_Data_List.Contains(x.f.GetValue(x.c))).GroupBy(x => x.f.Name).ToDictionary(g => g.Key, g => (New_SOLTERIO_WebData)g.First().f.GetValue(g.First().c));
        foreach (var (c, f) in fields.Where(x => !Web.SOLTERIO_Data_List.Contains(x.f.GetValue(x.c))))
            f.SetValue(c, named.TryGetValue(f.Name, out var point) ? point : named[f.Name] = Point(DataTypes.IntLists));
    }

    /// <summary>
    /// The trial's joins that the scene set in the inspector: the picked card and the lists under the
    /// scene's names, the played card's point to the card queue, a card handed back to the hand, the
    /// end-turn button to the pass, the trial started (and its end-turn button on) once its card is drawn and a card submitted from
    /// the hand processed.
    /// </summary>
    void JoinTrial()
    {
        Trial.submitedCard = TrialUI.submitedCard = Library.Get_Int("SelectedCard");
        TrialUI.passedPlayers = (IntList_Reference)Get(Trial, "passList");
        TrialUI.deck = Deck.cardDeck;
        Trial.trialCardDataLink.OnDataRecived.AddListener(() => TrialUI.sendViaSOLTERIO(Trial.trialCardDataLink));
        TrialUI.cardGivePoint.OnDataRecived.AddListener(() => Hand.reciveCard(TrialUI.cardGivePoint));
        Hand.turnPassEvent.AddListener(Trial.passTurn);
        Trial.onTrailDraw.AddListener(Trial.startTiral);
        Trial.onTrailDraw.AddListener(Hand.endTurnButtonOn);   // the hand's end-turn button passes the started trial
        UnityEditor.Events.UnityEventTools.AddPersistentListener(TrialUI.cardSubmited, Trial.processTrialCard);   // kept when the trial clears the pick's listeners
    }

    /// <summary>The match's end: the victory system's rewards, the drop-outs, the pause button.</summary>
    void BuildEnd()
    {
        var lib = Library;
        foreach (string f in new[] { "BonusCoinsEarned", "CoinsEarned", "ELOEarned", "EXPEarned", "PointsEarned" })
            SceneWiring.Set(Victory, f, lib.Get_Int(f));
        Victory.players = lib.Get_Player_List("PlayersInGame");
        Victory.packetMaker = Packets;
        Victory.roomData.roomId = SceneWiring.Asset<Int_Data>("roomId");   // the room's id as the menu's room data holds it
        Disconnection = SceneWiring.Build<Disconection_System>("Disconnection", d =>
        {
            d.playersInGame = lib.Get_Player_List("PlayersInGame");
            d.gameState = Core.CurrentGameState;
            d.hero_stage = Heroes;
            d.deckSys = Deck;
            d.hostID.data = SceneWiring.Asset<Int_Data>("hostId");   // the room's host as the menu set it
            d.amHost = lib.Get_Int("Player_Host");
        });
        PauseButton = SceneWiring.Build<UI_Trial_Pause_Button>("Pause Button", b => { b.gameObject.AddComponent<Button>(); b.gameObject.AddComponent<CanvasGroup>(); });
    }

    /// <summary>The core's state list from state 0: 0 and 1 the selection stage, the loop 3, 10, 2, 5, 11, 6, 9 and 12 the victory screen, each stage's end changing to the next.</summary>
    void BuildStates()
    {
        SelectionStates();
        State(3, () => Deck.startDraw(5));
        Deck.cardsDrawDone.AddListener(() => Core.changeState(10));
        State(10, PostDraw.startPostDraw);
        PostDraw.postDrawDone.AddListener(() => Core.changeState(2));
        State(2, () => { Trial.allIn(); Trial.DrawTrial(); });
        Trial.onTrialDone.AddListener(() => Trial.playersPassed(() => Core.changeState(5)));
        State(5, Heroes.startHeroStage);
        Heroes.heroStageDone.AddListener(() => Core.changeState(11));
        State(11, PostHero.startPostHero);
        PostHero.postHeroDone.AddListener(() => Core.changeState(6));
        State(6, Seals.startSealStage);
        Seals.noWin.AddListener(() => Core.changeState(9));
        State(9, PreDraw.preDrawStageStart);
        PreDraw.PreDrawDone.AddListener(() => Core.changeState(3));
        State(12, Victory.start_Victroy);
    }

    void State(int id, UnityAction start)
    {
        var state = new Game_State { id = id, eventName = "State " + id, OnStateStart = new UnityEvent(), OnStateEnd = new UnityEvent() };
        state.OnStateStart.AddListener(start);
        Core.gameStatesList = Core.gameStatesList.Append(state).ToArray();
    }

    /// <summary>
    /// The match's reply table: one row per id that Sydavik_ClientSetup_Interface queues while the
    /// match is loaded, each calling every handler in the match's scripts that reads that reply.
    /// </summary>
    List<Method_Processor_Syetem.Method_Event> ReplyTable()
    {
        var table = new List<Method_Processor_Syetem.Method_Event>();
        void On(int id, string name, params Action<object>[] handlers) => SceneWiring.Row(table, id, name, handlers);
        On(3, "HostLeft", o => Disconnection.host_Left_Game(o));
        On(4, "ReceiveGameData", o => Web.processData(o));
        On(7, "GetInfo", o => ClientSetup.respondGetInfo());
        On(22, "PlayerLeftRoom", o => Disconnection.player_Left_Game(o));
        On(28, "InviteFriend", o => ClientSetup.OnPlayerInvite(o));
        On(36, "playerWantsRematch", o => Victory.add_Player_to_rematch(o));
        On(46, "GetEndOfGameStats", o => Victory.ReadRewardsFromServer(o));
        On(53, "PlayerIsTimingOut", o => Disconnection.PlayerIsTimingOut(o));
        return table;
    }

    public static object Get(object o, string field) =>
        o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);

    /// <summary>A data asset as shipped in Resources (JSON of its serialized fields).</summary>
    static T Load<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite(((TextAsset)Resources.Load(name)).text, asset);
        return asset;
    }
}
