using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The match scene's systems and screens, built on the boot scene's client, joined as the scene joins them.</summary>
public class MatchScene
{
    public Web_System_Interface Web;
    public Hero_Stage Heroes;
    public King_System King;
    public Deck_System Deck;
    public GameplayTrial Trial;
    public Core_Hook_System Core;
    public List<PlayerInfo> Players;
    public Timer_Definition TimerLengths = Load<Timer_Definition>("Timer_Definition");


    /// <summary>A menu prefab (a Canvas holding T) under its trial-menu address.</summary>
    static T Menu<T>(UI_Trial_Manager.Trial_Menus menu, System.Action<T> set = null) where T : Component
    {
        string key = UI_Trial_Manager.Get_Trial_Menu_Address(menu);
        T c = SceneWiring.Prefab<T>(key, m => { m.gameObject.AddComponent<Canvas>(); set?.Invoke(m); });
        Resource_Master.objectCache[key] = c.gameObject;   // as the match's loading caches its screens
        return c;
    }

    /// <summary>A web point: an id on the room's data channel, of the given kind.</summary>
    New_SOLTERIO_WebData Point(DataTypes kind)
    {
        var point = SceneWiring.Build<New_SOLTERIO_WebData>("Point", p => { p.dataType = kind; p.dataID = Web.SOLTERIO_Data_List.Length + 1; p.packetMaker = PacketMaker.me; });
        Web.SOLTERIO_Data_List = Web.SOLTERIO_Data_List.Append(point).ToArray();
        SceneWiring.Shared.Remove(typeof(New_SOLTERIO_WebData));   // each point is its own
        return point;
    }

    public static MatchScene Build(BootScene boot, int myId, params PlayerInfo[] players)
    {
        var m = new MatchScene { Players = players.ToList() };
        var lib = System_Scriptable_Data_Library.instance;
        Resource_Master.objectCache.Clear();
        Resource_Master.trialCaching = true;
        lib.Get_Player_List("PlayersInGame").value = m.Players;
        lib.Get_Int("DataBaseId").value = myId;
        m.Web = SceneWiring.Build<Web_System_Interface>("Web");
        var onData = new Method_Processor_Syetem.ObjectEvent();
        onData.AddListener(o => m.Web.processData(o));
        boot.Replies.methodEvents.Add(new Method_Processor_Syetem.Method_Event { id = 4, name = "ReceiveGameData", someEvent = onData });

        Menu<UI_Trial_Player_Parent>(UI_Trial_Manager.Trial_Menus.UI_Trial_Players, BuildPlayers);
        Menu<UI_Trial_Popup>(UI_Trial_Manager.Trial_Menus.UI_Trial_Popup, BuildPopup);
        Menu<UI_Trial_Summon>(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon, BuildSummon);
        Menu<UI_Trial_Pick>(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick, BuildPick);
        Menu<UI_Trial_Distribute_Cards>(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card, BuildDistribute);
        Menu<UI_Trial_Mat>(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat, BuildMat);
        Menu<UI_Trial_Timer>(UI_Trial_Manager.Trial_Menus.UI_Timer);
        SceneWiring.Build<UI_Trial_Manager>("Trial UI");
        SceneWiring.Build<Trial_Cooldown_Manager>("Cooldowns");
        m.Deck = SceneWiring.Build<Deck_System>("Deck", d =>
        {
            d.players = lib.Get_Player_List("PlayersInGame");
            d.isHost = lib.Get_Int("isHost");
            d.isHost.value = 1;
            d.myID = lib.Get_Int("DataBaseId");
            d.deck = m.Point(DataTypes.IntLists);
            d.deck.OnDataRecived.AddListener(() => d.setDeckFromWeb(d.deck));
            d.deckReady.AddListener(d.syncDecks);
        });
        SceneWiring.Build<Players_To_UI>("Players", p => { p.players = lib.Get_Player_List("PlayersInGame"); p.myPlayerId = lib.Get_Int("DataBaseId"); p.energyPoint = m.Point(DataTypes.IntLists); p.gameType = lib.Get_Int("roomType"); });
        SceneWiring.Build<Seal_Stage>("Seals", st => { st.maxSeals.value = 5; Set(st, "playersInGame", lib.Get_Player_List("PlayersInGame")); Set(st, "packetMaker", PacketMaker.me); Set(st, "GameTurn", lib.Get_Int("GameTurn")); });
        SceneWiring.Build<Trial_Bot_Hand>("Bot Hand", b => Set(b, "players", lib.Get_Player_List("PlayersInGame")));
        SceneWiring.Build<Trial_Bot_Hero_Stage>("Bot Heroes", b =>
        {
            Set(b, "players", lib.Get_Player_List("PlayersInGame"));
            Set(b, "heroCost", lib.Get_Int("heroCost"));
            Set(b, "aiBaseList", Load<BotHeroAI>("BotHeroAI"));
            b.lightActiveHeros = lib.Get_Int_List("LightActive");
            b.darkActiveHeros = lib.Get_Int_List("ActiveDark");
        });
        SceneWiring.Build<Trial_Timer_System>("Timers", t =>
        {
            t.timerWebPoint = m.Point(DataTypes.String);
            t.timerWebPoint.OnDataRecived.AddListener(t.recivedTimerEnd);
            t.myId = lib.Get_Int("DataBaseId");
            Set(t, "definitionList", m.TimerLengths);
        });
        // The hero cards as shipped (Resources/HeroData), one asset each.
        var heroList = lib.Get_Hero_Data("heros");
        heroList.value = Newtonsoft.Json.Linq.JObject.Parse(((TextAsset)Resources.Load("HeroData")).text)["heroes"].Select(entry =>
        {
            var hero = ScriptableObject.CreateInstance<HeroData>();
            JsonUtility.FromJsonOverwrite(entry.ToString(), hero);
            return hero;
        }).ToList();
        SceneWiring.Build<HeroProcessing>("Hero Processing", h => { h.continueWebPoint = m.Point(DataTypes.Int); h.continueWebPoint.OnDataRecived.AddListener(h.continue_Hero); h.heros = heroList; });
        Menu<UI_Trial_Win>(UI_Trial_Manager.Trial_Menus.UI_Trial_Win, w => { w.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>(); w.gameObject.AddComponent<Text_Resrouces>(); foreach (string side in new[] { "god", "devil" }) Fill((GameObject)Get(w, side), 3); });
        m.Core = SceneWiring.Build<Core_Hook_System>("Core", c => c.CurrentGameState = lib.Get_Int("currentStage"));
        SceneWiring.Build<Victory_System>("Victory");
        Menu<UI_Trial_Hand>(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand, h => { Fill(h.gameObject, 3); SceneWiring.Wire(((GameObject)Get(h, "referenceCard")).AddComponent<UI_Trial_Hand_Card>()); });
        var hand = SceneWiring.Build<Hand_To_UI>("Hand", h => { h.myId = lib.Get_Int("DataBaseId"); h.Cards = m.Deck.cardDeck; h.hand = m.Deck.clientsHand; h.check_net_point = m.Point(DataTypes.IntLists); Object.DestroyImmediate(h.handUI.gameObject); });
        m.Trial = SceneWiring.Build<GameplayTrial>("Trial", t =>
        {
            Object.DestroyImmediate(t.heroStage.gameObject);   // the scene's one hero stage is built below
            t.doneNet = m.Point(DataTypes.Int);
            t.doneNet.OnDataRecived.AddListener(() => t.playerDone(t.doneNet));
            Set(t, "playerFullList", lib.Get_Player_List("PlayersInGame"));
            t.playerID = lib.Get_Int("DataBaseId");
            t.roomType = lib.Get_Int("roomType");
        });
        m.King = SceneWiring.Build<King_System>("King", k =>
        {
            k.players = lib.Get_Player_List("PlayersInGame");
            k.amIhost = lib.Get_Int("isHost");
            k.darkHeros = lib.Get_Int_List("darkHeros");
            k.syncKingId = m.Point(DataTypes.Int);
            k.syncKingId.OnDataRecived.AddListener(k.updateKing);
        });
        m.Heroes = SceneWiring.Build<Hero_Stage>("Hero Stage", h =>
        {
            h.players = lib.Get_Player_List("PlayersInGame");
            h.myID = lib.Get_Int("DataBaseId");
            h.heroCost = lib.Get_Int("heroCost");
            h.summonWebPoint = m.Point(DataTypes.IntLists);
            h.energyWebPoint = m.Point(DataTypes.IntLists);
            h.abilityWebPoint = m.Point(DataTypes.IntLists);
            h.readyWebPoint = m.Point(DataTypes.Int);
            h.HostID = h.myID;
            h.heros = heroList;
            h.darkHeros = lib.Get_Int_List("darkHeros");
            h.kingId = m.King.kingId;
            h.lightActiveHeros = lib.Get_Int_List("LightActive");
            h.darkActiveHeros = lib.Get_Int_List("ActiveDark");
        });
        m.Trial.heroStage = m.Heroes;
        m.Deck.playerDrawLink = m.Point(DataTypes.Int);
        m.Deck.playerDrawLink.OnDataRecived.AddListener(() => m.Deck.drawCardMsg(m.Deck.playerDrawLink));
        m.Deck.openPoint = m.Point(DataTypes.IntLists);
        m.Deck.discardWebPoint = m.Point(DataTypes.Int);
        m.Deck.discardWebPoint.OnDataRecived.AddListener(() => m.Deck.dropCardMsg(m.Deck.discardWebPoint));
        m.Deck.specificCardDiscardWebPoint = m.Point(DataTypes.IntLists);
        m.Deck.specificCardDiscardWebPoint.OnDataRecived.AddListener(() => m.Deck.dropSpecificCardMsg(m.Deck.specificCardDiscardWebPoint));
        m.Deck.handInfoPoint = m.Point(DataTypes.IntLists);
        m.Deck.handInfoPoint.OnDataRecived.AddListener(() => m.Deck.ReceiveSuitUpdate(m.Deck.handInfoPoint));
        Menu<UI_Trial_Mulligan>(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan, u => { u.gameObject.AddComponent<Text_Resrouces>(); Fill(u.cardRef, 3); Fill(SceneWiring.Wire(u.cardRef.AddComponent<UI_Trial_Mulligan_Card>()).spellInfoParent.gameObject, 2); });
        m.PostDraw = SceneWiring.Build<Post_Draw>("Post Draw");
        SceneWiring.Build<Trial_To_UI>("Trial To UI", t => { t.myId = lib.Get_Int("DataBaseId"); t.players = lib.Get_Player_List("PlayersInGame"); });
        m.Trial.openWebPoint = m.Point(DataTypes.IntLists);
        m.Trial.trialSpell = m.Point(DataTypes.IntLists);
        m.Trial.trialSpell.OnDataRecived.AddListener(() => m.Trial.reciveSpell(m.Trial.trialSpell));
        m.Trial.cardDropPoint = m.Point(DataTypes.IntLists);
        m.Trial.popupWebpoint = m.Point(DataTypes.String);   // the log line of a spell's target
        hand.check_net_point.OnDataRecived.AddListener(() => hand.setCheckFromMSG(hand.check_net_point));
        
        Menu<UI_Trial_Trial>(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial, t => Fill(t.gameObject, 3));
        Menu<UI_Trial_Takeover_Bar>(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar, t => Fill(t.gameObject, 3));
        m.PostHero = SceneWiring.Build<Post_Hero>("Post Hero");
        SceneWiring.Build<ControlBarRemaster>("Control Bar", c => c.gameObject.AddComponent<Text_Resrouces>());
        m.PreDraw = SceneWiring.Build<PreDraw>("Pre Draw", p => { p.myID = lib.Get_Int("DataBaseId"); p.players = lib.Get_Player_List("PlayersInGame"); p.State = lib.Get_Int("currentStage"); p.kingId = m.King.kingId; p.eventDonePoint = m.Point(DataTypes.Int); });
        // Points the scene shares by name: a field left unset takes the set one of its name, or a new one.
        var fields = Object.FindObjectsOfType<MonoBehaviour>().SelectMany(c => c.GetType().GetFields().Where(f => f.FieldType == typeof(New_SOLTERIO_WebData)).Select(f => (c, f))).ToList();
        var named = fields.Where(x => m.Web.SOLTERIO_Data_List.Contains(x.f.GetValue(x.c))).GroupBy(x => x.f.Name).ToDictionary(g => g.Key, g => (New_SOLTERIO_WebData)g.First().f.GetValue(g.First().c));
        foreach (var (c, f) in fields.Where(x => !m.Web.SOLTERIO_Data_List.Contains(x.f.GetValue(x.c))))
            f.SetValue(c, named.TryGetValue(f.Name, out var point) ? point : named[f.Name] = m.Point(DataTypes.IntLists));
        Menu<UI_Trial_Spell_Notice>(UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice, n => { foreach (string side in new[] { "popupGod", "popupDevil" }) Fill((GameObject)Get(n, side), 3); Fill(n.gameObject, 1); });
        Menu<UI_Trial_Ability>(UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice, a => Fill(a.gameObject, 3));
        return m;
    }

    public Post_Draw PostDraw;
    public List<int> Started = new List<int>();
    public Post_Hero PostHero;
    public PreDraw PreDraw;

    /// <summary>A state of the core's list: what starts it.</summary>
    public void State(int id, UnityEngine.Events.UnityAction start)
    {
        var state = new Game_State { id = id, eventName = "State " + id, OnStateStart = new UnityEngine.Events.UnityEvent(), OnStateEnd = new UnityEngine.Events.UnityEvent() };
        state.OnStateStart.AddListener(() => Started.Add(id));
        state.OnStateStart.AddListener(start);
        Core.gameStatesList = Core.gameStatesList.Append(state).ToArray();
    }

    public static object Get(object o, string field) =>
        o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);

    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(o, value);

    /// <summary>A data asset as shipped in Resources (JSON of its serialized fields).</summary>
    static T Load<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite(((TextAsset)Resources.Load(name)).text, asset);
        return asset;
    }

    /// <summary>The mat's hero card (child 1 holds the card, with its pictures and fade) and its seven slots and entry point per side.</summary>
    static void BuildMat(UI_Trial_Mat mat)
    {
        var f = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        GameObject card = Engine.NewPrefab("HeroCard", typeof(RectTransform), typeof(CanvasGroup));
        Node(card, "Back");
        GameObject face = Node(card, "Card", typeof(UI_Mat_Card), typeof(Button), typeof(Text_Resrouces));
        Set(face.GetComponent<UI_Mat_Card>(), "abilityCost", System_Scriptable_Data_Library.instance.Get_Int("heroCost"));
        for (int i = 0; i < 6; i++) Node(face, "Part" + i);
        typeof(UI_Trial_Mat).GetField("HeroCard", f).SetValue(mat, card);
        for (int i = 0; i < 11; i++) Node((GameObject)typeof(UI_Trial_Mat).GetField("DeckLocatorParent", f).GetValue(mat), "Locator" + i);  // deck, draw, own hand, the players'
        ((GameObject)typeof(UI_Trial_Mat).GetField("DeckCard", f).GetValue(mat)).AddComponent<Trial_Mat_Card_Wobble>();
        foreach (string button in new[] { "godSummonButton", "devilSummonButton" })
        {
            var go = (GameObject)typeof(UI_Trial_Mat).GetField(button, f).GetValue(mat);
            go.AddComponent<Button>().enabled = false;   // hidden until a side's turn
            go.AddComponent<UI_Mat_Summon_Button>();
        }
        foreach (string side in new[] { "GodHeroLocatorParent", "DevilHeroLocatorParent" })
        {
            var slots = (GameObject)typeof(UI_Trial_Mat).GetField(side, f).GetValue(mat);
            for (int i = 0; i < 8; i++) Node(slots, "Slot" + i);
        }
    }

    /// <summary>The summon screen: its texts (children 7 and 8 of its first child), five card slots, the tooltip, the hero card it copies.</summary>
    static void BuildSummon(UI_Trial_Summon summon)
    {
        summon.gameObject.AddComponent<GraphicRaycaster>();
        summon.gameObject.AddComponent<Text_Resrouces>();
        for (int i = 0; i < 9; i++) Node(summon.transform.GetChild(0).gameObject, "Text" + i, typeof(TMPro.TextMeshProUGUI));
        for (int i = 0; i < 5; i++) Node((GameObject)Get(summon, "locatorParent"), "Slot" + i);
        SceneWiring.Wire(((GameObject)Get(summon, "toolTip")).AddComponent<UI_Trial_Tooltip>());
        var card = (GameObject)Get(summon, "cardRef");
        card.AddComponent<Button>();
        Fill(card, 2);
        var placed = (GameObject)Get(SceneWiring.Wire(card.AddComponent<UI_Trial_Summon_Card>()), "SubmissionObjectRef");
        placed.transform.SetParent(((GameObject)Get(card.GetComponent<UI_Trial_Summon_Card>(), "SubmissionParent")).transform, false);  // the placed-energy mark the card copies (child 0)
        Fill(placed, 3);
    }

    /// <summary>The pick screen: its badges (a count at child 0) and two rows of seven player buttons, each an arrow (child 0) and a player icon (child 1).</summary>
    static void BuildPick(UI_Trial_Pick pick)
    {
        pick.gameObject.AddComponent<Text_Resrouces>();
        foreach (string group in new[] { "cardLeftGroup", "cardImageGroup", "energyImageGroup", "selectImageGroup" }) Fill((GameObject)Get(pick, group), 1);
        PlayerButtons((GameObject)Get(pick, "PlayerGroup"));
    }

    /// <summary>The hand-out screen: the player buttons, the card slots (child 0 the card it copies), the spell text.</summary>
    static void BuildDistribute(UI_Trial_Distribute_Cards screen)
    {
        screen.gameObject.AddComponent<Text_Resrouces>();
        PlayerButtons((GameObject)Get(screen, "PlayerGroup"));
        Fill((GameObject)Get(screen, "CardGroup"), 3);
        Fill((GameObject)Get(screen, "SpellParent"), 1);
    }

    static void PlayerButtons(GameObject group)
    {
        for (int i = 0; i < 14; i++)
        {
            GameObject slot = Node(group, "Button" + i, typeof(Button));
            GameObject arrow = Node(slot, "Arrow"), icon = Node(slot, "Icon", typeof(UI_Trial_PlayerIcon), typeof(Text_Resrouces));
            Fill(icon, 2);
            var button = slot.AddComponent<UI_Trial_Distribute_Cards_Button>();
            Set(button, "PlayerIcon", icon);
            Set(button, "SelectionArrow", arrow);
            SceneWiring.Wire(button);
        }
    }

    /// <summary>The toast: its text (child 0) and log line (child 2).</summary>
    static void BuildPopup(UI_Trial_Popup popup)
    {
        popup.gameObject.AddComponent<Text_Resrouces>();
        var source = (GameObject)typeof(UI_Trial_Popup).GetField("PopupSource", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(popup);
        for (int i = 0; i < 3; i++) Node(source, "Text" + i, typeof(TMPro.TextMeshProUGUI));
    }

    /// <summary>The player icons: slots 0-7, the icon (child 8) the screen copies for each player, the energy trail (child 11).</summary>
    static void BuildPlayers(UI_Trial_Player_Parent parent)
    {
        for (int i = 0; i < 8; i++) Node(parent.gameObject, "Slot" + i).transform.SetSiblingIndex(i);
        GameObject icon = Node(parent.gameObject, "Icon", typeof(UI_Trial_PlayerIcon), typeof(Text_Resrouces));
        icon.transform.SetSiblingIndex(8);
        Fill(icon, 3);
        while (parent.transform.childCount < 11) Node(parent.gameObject, "Part");
        Node(parent.gameObject, "Energy Trail", typeof(UiFx_TrailTravel));   // child 11
    }

    /// <summary>A screen part the code reaches by child index: each node holds the parts the screens fetch, with children five across, depth levels down.</summary>
    static void Fill(GameObject go, int depth)
    {
        foreach (System.Type t in new[] { typeof(CanvasGroup), typeof(Image), typeof(TMPro.TextMeshProUGUI), typeof(Text_Resrouces), typeof(Button) })
            if (go.GetComponent(t) == null) go.AddComponent(t);
        if (depth == 0) return;
        for (int i = go.transform.childCount; i < 6; i++) Node(go, "Part" + i);
        foreach (Transform child in go.transform) Fill(child.gameObject, depth - 1);
    }

    static GameObject Node(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        if (!components.Any(t => typeof(Graphic).IsAssignableFrom(t))) go.AddComponent<Image>();
        foreach (System.Type t in components) SceneWiring.Wire(go.AddComponent(t));
        return go;
    }

    public UI_Trial_Mat Mat => UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
}

/// <summary>A test on the match scene: its players, and the scene loaded with its screens started.</summary>
public abstract class MatchTest : ServerTest
{
    protected static PlayerInfo Player(int id, bool dark, int energy, bool bot = false) =>
        new PlayerInfo(id.ToString(), "P" + id) { Icon = "Profile_1_1", _Dark_DO_NOT_USE = dark, EnergyLevel = energy, bot = bot };

    protected MatchScene Start(params PlayerInfo[] players)
    {
        StartServer();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null || BootScene.ShownNotice() != null));
        MatchScene match = MatchScene.Build(Scene, int.Parse(players[0].id), players);
        Engine.Step();
        foreach (var menu in new[] { UI_Trial_Manager.Trial_Menus.UI_Trial_Hand, UI_Trial_Manager.Trial_Menus.UI_Trial_Players, UI_Trial_Manager.Trial_Menus.UI_Trial_Mat, UI_Trial_Manager.Trial_Menus.UI_Trial_Summon, UI_Trial_Manager.Trial_Menus.UI_Trial_Popup, UI_Trial_Manager.Trial_Menus.UI_Timer })
            UI_Trial_Manager.me.Open_Menu(menu);
        Assert.True(RunUntil(() => UI_Trial_Manager.me.menuObjects.Count == 6));
        Engine.Step();   // the screens start
        Players_To_UI.me.startPlayers();
        Hand_To_UI.me.getHand();
        Trial_Bot_Hand.instance.InitaliseBotHands();   // the scene's loading events call these
        return match;
    }
}

public class MatchTests : MatchTest
{

    [Fact]
    public void ASummonTakesTheCostFromThePlayersAndIsRefusedWhenEnergyIsShort()
    {
        MatchScene m = Start(Player(1, false, 2), Player(2, false, 0));
        System_Scriptable_Data_Library.instance.Get_Int("heroCost").value = 3;
        int makari = (int)MainMenuHeroScoll.Heroes.base_makari;

        // The local player clicks the hero's summon card twice (UI_Trial_Summon_Card reports SummonID and SummonEvent).
        var lib = System_Scriptable_Data_Library.instance;
        lib.Get_Int("SummonID").value = makari;
        lib.Get_Event_Data("SummonEvent").value.Invoke();
        lib.Get_Event_Data("SummonEvent").value.Invoke();
        Assert.True(RunUntil(() => m.Players[0].EnergyLevel == 0));
        Assert.Null(m.Heroes.getMatHero(makari));   // 2 of 3 placed: not summoned yet
        m.Heroes.BuyHero(2, makari);                // no energy: refused
        m.Heroes.BuyHero(1, makari);                // none left: refused
        Engine.RunFor(1);
        Assert.Null(m.Heroes.getMatHero(makari));
        Assert.Equal(2, m.Heroes.herosEnergyTracker[makari]);

        m.Players[1].EnergyLevel = 1;
        m.Heroes.BuyHero(2, makari);
        Assert.True(RunUntil(() => m.Heroes.getMatHero(makari) != null));
        Assert.Contains(makari, m.Heroes.lightHeros.value);
        Assert.False(m.Heroes.herosEnergyTracker.ContainsKey(makari));
    }

    [Fact]
    public void TheHeroStageRunsTheBotsAndItsTimerPassesTheIdlePlayer()
    {
        MatchScene m = Start(Player(1, false, 2), Player(-2, true, 3, bot: true));
        System_Scriptable_Data_Library.instance.Get_Int("heroCost").value = 3;
        bool done = false;
        m.Heroes.heroStageDone.AddListener(() => done = true);

        int i = System.Array.FindIndex(m.TimerLengths.definitions, d => d.key == "HeroStage");
        m.TimerLengths.definitions[i].time = 6;
        m.Heroes.startHeroStage();
        Engine.RunFor(4);
        Assert.Equal(1, m.Heroes.turnOrderInt.value);   // the light side's player has not moved
        Assert.True(RunUntil(() => done));          // the timer passes them; then the bot's side plays
        Assert.Equal(2, m.Heroes.turnOrderInt.value);
        Assert.Equal(new[] { -2 }, m.Heroes.readyToEnd.value);  // the bot's side played and was ready
        Assert.Equal(2, m.Players[0].EnergyLevel);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text.EndsWith("$HeroStage|1"));
    }

    [Fact]
    public void TheKingIsDrawnOnTheHostFromTheHerosSideAndTakenWhenItComesBack()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, true, 0), Player(3, true, 0));
        int dark = (int)MainMenuHeroScoll.Heroes.base_mukaki, light = (int)MainMenuHeroScoll.Heroes.base_makari;
        m.Heroes.darkHeros.value.Add(dark);
        m.King.kingId.value = -1;

        m.King.syncKing(dark);
        Assert.Equal(-1, m.King.kingId.value);                 // taken only when the server passes it back
        Assert.True(RunUntil(() => m.King.kingId.value != -1));
        int first = m.King.kingId.value;
        Assert.Contains(first, new[] { 2, 3 });
        Assert.Equal(2, m.King.playerKingTurns[first]);        // a king's next chance is halved
        Assert.Equal(1, m.King.playerKingTurns[5 - first]);

        m.King.syncKing(light);
        Assert.True(RunUntil(() => m.King.kingId.value == 1));  // the light side's only player
    }

    [Fact]
    public void TheHostShufflesTheDeckAndEveryClientTakesItsOrder()
    {
        MatchScene m = Start(Player(1, false, 0), Player(-2, true, 0, bot: true));
        List<int> shuffled = new List<int>(m.Deck.deckOrder.value);
        Assert.Equal(80, m.Deck.cardDeck.value.Count);
        Assert.Equal(Enumerable.Range(0, 80), shuffled.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 80), shuffled);
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.ReceiveGameData)));
        string sent = Server.Received.First(p => p.Type == PacketKind.ReceiveGameData).Text;
        Assert.Equal(m.Deck.deck.dataID + "$" + string.Join("$", shuffled), sent);

        // A client holding no order takes the host's from what the server passes on.
        m.Deck.deckOrder.value = new List<int>();
        m.Web.processData(sent);
        Assert.Equal(shuffled, m.Deck.deckOrder.value);
    }

    [Fact]
    public void AHerosAbilityRunsWhenItsSideIsDoneAndUnspentSummonEnergyGoesBack()
    {
        MatchScene m = Start(Player(1, false, 3), Player(2, false, 1));
        var lib = System_Scriptable_Data_Library.instance;
        lib.Get_Int("heroCost").value = 2;
        int makari = (int)MainMenuHeroScoll.Heroes.base_makari, herclaus = (int)MainMenuHeroScoll.Heroes.base_herclaus;
        var started = new List<int>();
        HeroProcessing.me.currentHeroID.value = -1;
        m.Heroes.startHeroStage();
        m.Heroes.BuyHero(1, makari);
        m.Heroes.BuyHero(1, makari);
        m.Heroes.BuyHero(2, herclaus);
        Assert.True(RunUntil(() => m.Heroes.getMatHero(makari) != null && m.Players[1].EnergyLevel == 0));

        lib.Get_Int("MatHeroClickedID").value = makari;
        lib.Get_Event_Data("MatHeroClickedEvent").value.Invoke();   // a click on the mat hero gives it energy
        Assert.True(RunUntil(() => m.Heroes.getMatHero(makari).energy == 3));
        lib.Get_Event_Data("UnityLongEvent").value.Invoke();        // a long tap turns its ability on
        Assert.True(RunUntil(() => m.Heroes.lightActiveHeros.value.Contains(makari)));

        m.Heroes.endMyTurn();
        m.Heroes.sendReady(2);
        Assert.True(RunUntil(() => !m.Heroes.herosActive));
        Assert.Equal(makari, HeroProcessing.me.currentHeroID.value);  // the ability ran through HeroProcessing
        Assert.Empty(m.Heroes.lightActiveHeros.value);
        Assert.Equal(1, m.Players[1].EnergyLevel);                    // herclaus was not summoned: its energy is back
        Assert.Equal(0, m.Players[0].EnergyLevel);
    }

    [Fact]
    public void ALightPlayerWhoFailsTheTrialWithNoEnergyTurnsDarkAndTheLastOneGivesDarkTheWin()
    {
        MatchScene m = Start(Player(1, true, 2), Player(-2, false, 0, bot: true), Player(-3, false, 1, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 2;
        m.Trial.participatingList.value = new List<int> { -2, -3 };   // both light bots were in the trial; neither passed it
        m.Trial.playersPassed();
        Assert.True(m.Players[1]._Dark_DO_NOT_USE);                      // no energy left: to the dark side
        Assert.False(m.Players[2]._Dark_DO_NOT_USE);                     // paid with its energy
        Assert.Equal(0, m.Players[2].EnergyLevel);

        m.Trial.participatingList.value = new List<int> { -3 };
        m.Trial.playersPassed();
        Assert.True(m.Players[2]._Dark_DO_NOT_USE);
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 12));  // no light player left: dark wins, the match ends
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text == "FINISH&0&");
    }

    [Fact]
    public void ATrialEndsOnceTheLocalPlayerAndTheBotHaveBothPassed()
    {
        MatchScene m = Start(Player(1, false, 1), Player(-2, true, 1, bot: true));
        bool over = false;
        m.Trial.onTrialDone.AddListener(() => over = true);
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Trial.trialActive = true;
        m.Trial.participatingList.value = new List<int> { 1, -2 };
        var done = (IntList_Reference)MatchScene.Get(m.Trial, "playersDone");

        m.Trial.passTurn();                          // the player's end-turn button
        Assert.True(RunUntil(() => done.value.Contains(1)));
        Assert.True(m.Trial.trialActive);
        m.Trial.BotPassTurn(-2);
        Assert.True(RunUntil(() => over));
        Assert.False(m.Trial.trialActive);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.doneNet.dataID + "$1");
    }

    [Fact]
    public void TheFirstDrawDealsEveryPlayerAndTheMulliganRedrawsTheCardsPicked()
    {
        MatchScene m = Start(Player(1, false, 2), Player(-2, true, 2, bot: true));
        m.State(3, () => m.Deck.startDraw(5));
        m.Deck.cardsDrawDone.AddListener(() => m.Core.changeState(10));
        m.State(10, m.PostDraw.startPostDraw);
        m.PostDraw.postDrawDone.AddListener(() => m.Core.changeState(2));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();   // as the side pick's timer leaves them
        m.Core.changeState(3);
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 10 && m.Deck.clientsHand.value.Count == 5 && m.Deck.cardCount.value == 10));
        List<int> hand = new List<int>(m.Deck.clientsHand.value);

        var mulligan = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan).GetComponent<UI_Trial_Mulligan>();
        ((List<int>)MatchScene.Get(mulligan, "redrawList")).Add(hand[0]);   // the player picks the first card to redraw
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 2, 40));  // the bot's pick comes in; the host deals the redraws
        Assert.Equal(5, m.Deck.clientsHand.value.Count);
        Assert.DoesNotContain(hand[0], m.Deck.clientsHand.value);
    }


    [Theory]
    [InlineData(2)]
    [InlineData(3)]
    public void AMatchWithBotsRunsFromTheDrawToAWinner(int bots)
    {
        MatchScene m = Start(new[] { Player(1, false, 1), Player(-2, true, 2, bot: true), Player(-3, false, 1, bot: true), Player(-4, true, 2, bot: true) }.Take(bots + 1).ToArray());
        System_Scriptable_Data_Library.instance.Get_Int("heroCost").value = 3;
        for (int i = 0; i < m.TimerLengths.definitions.Length; i++) m.TimerLengths.definitions[i].time = 2;   // short timers: the idle local player is passed quickly
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 0;
        m.State(3, () => m.Deck.startDraw(5));
        m.Deck.cardsDrawDone.AddListener(() => m.Core.changeState(10));
        m.State(10, m.PostDraw.startPostDraw);
        m.PostDraw.postDrawDone.AddListener(() => m.Core.changeState(2));
        m.State(2, () => { m.Trial.allIn(); m.Trial.DrawTrial(); });
        m.Trial.onTrailDraw.AddListener(m.Trial.startTiral);
        m.Trial.onTrialDone.AddListener(() => m.Trial.playersPassed(() => m.Core.changeState(5)));
        m.State(5, m.Heroes.startHeroStage);
        m.Heroes.heroStageDone.AddListener(() => m.Core.changeState(11));
        m.State(11, m.PostHero.startPostHero);
        m.PostHero.postHeroDone.AddListener(() => m.Core.changeState(6));
        m.State(6, Seal_Stage.me.startSealStage);
        Seal_Stage.me.noWin.AddListener(() => m.Core.changeState(9));
        m.State(9, m.PreDraw.preDrawStageStart);
        m.PreDraw.PreDrawDone.AddListener(() => m.Core.changeState(3));
        m.State(12, () => { });
        m.Core.changeState(3);
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 12, 120));
        // Two rounds of every stage; the light players fail both trials (the idle local player passed by the timer): energy, then the side.
        Assert.Equal(new[] { 3, 10, 2, 5, 11, 6, 9, 3, 10, 2 }, m.Started.Take(10));
        Assert.All(m.Players, p => Assert.True(p._Dark_DO_NOT_USE));
        Assert.Equal(0, Seal_Stage.me.sideThatWon.value);   // dark won
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.doneNet.dataID + "$1");
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text.StartsWith("PLAYERFLIPED"));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text == "EOGROUNDS&0&2");
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text == "FINISH&0&");
    }

    /// <summary>
    /// The trial card drawn and the trial started, as the trial state does; the hand's pick goes
    /// to the trial after startTiral cleared the pick listeners (Unity keeps the scene's call).
    /// </summary>
    static void StartTrial(MatchScene m)
    {
        Join(m);
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 2;
        m.Trial.onTrailDraw.AddListener(m.Trial.startTiral);
        m.Trial.allIn();
        m.Trial.DrawTrial();
        Assert.True(RunUntil(() => m.Trial.trialActive));
        Trial_To_UI.me.cardSubmited.AddListener(m.Trial.processTrialCard);
        Hand_To_UI.me.endTurnButtonOn();
    }

    /// <summary>
    /// The trial's calls that the scene sets in the inspector (the stand-in's events hold runtime
    /// listeners only): the picked card and the lists under the scene's names, the played card's
    /// point to the spell queue, a returned card to the hand, the end-turn button to the pass.
    /// </summary>
    static void Join(MatchScene m)
    {
        var lib = System_Scriptable_Data_Library.instance;
        Trial_To_UI ui = Trial_To_UI.me;
        m.Trial.submitedCard = ui.submitedCard = lib.Get_Int("SelectedCard");
        ui.passedPlayers = (IntList_Reference)MatchScene.Get(m.Trial, "passList");
        ui.deck = m.Deck.cardDeck;
        m.Trial.trialCardDataLink.OnDataRecived.AddListener(() => ui.sendViaSOLTERIO(m.Trial.trialCardDataLink));
        ui.cardGivePoint.OnDataRecived.AddListener(() => Hand_To_UI.me.reciveCard(ui.cardGivePoint));
        Hand_To_UI.me.turnPassEvent.AddListener(m.Trial.passTurn);
    }

    [Fact]
    public void ACardPlayedFromTheHandLeavesItAndComesBackPlayedForEveryone()
    {
        MatchScene m = Start(Player(1, false, 1), Player(-2, true, 1, bot: true));
        StartTrial(m);
        int suit = Trial_To_UI.me.trialCards.value[0].CardSuit;
        int card = m.Deck.cardDeck.value.FindIndex(c => c.CardType == (int)TypeOfCards.Energy && c.CardSuit == suit);
        m.Deck.clientsHand.value.Add(card);
        Hand_To_UI.me.checkHandCards();
        Engine.Step();
        Trial_To_UI.me.updateTrialPlayerClicks();   // the trial's rules: a card of the trial's element is playable

        UI_Trial_Hand hand = UI_Trial_Hand.me;
        hand.cards[0].cardInHand.GetComponent<Button>().onClick.Invoke();
        Assert.Empty(hand.cards);
        Assert.DoesNotContain(card, m.Deck.clientsHand.value);
        Assert.True(RunUntil(() => m.Trial.submitedList.value.Contains(card)));   // back from the server: played
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.trialCardDataLink.dataID + "$1$" + card);
        Assert.Contains(1, ((IntList_Reference)MatchScene.Get(m.Trial, "passList")).value);   // the element card passes the trial
        Assert.Equal(2, m.Players[0].EnergyLevel);
        Assert.Equal(1, m.Players[0].cardsPlayed);
    }
    [Fact]
    public void ThePlayerPassesWithTheEndTurnButtonAndTheOthersSeeItWhenItComesBack()
    {
        MatchScene m = Start(Player(1, false, 1), Player(2, true, 1));
        StartTrial(m);
        var done = (IntList_Reference)MatchScene.Get(m.Trial, "playersDone");
        var icon = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(1);

        UI_Trial_Hand.me.transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.Empty(done.value);                                     // taken only when it comes back
        Assert.True(RunUntil(() => done.value.Contains(1) && (bool)MatchScene.Get(icon, "isCancel")));
        Assert.True(m.Trial.trialActive);                             // player 2 has not passed
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.doneNet.dataID + "$1");
    }
    [Fact]
    public void ThePlayerSummonsAHeroThroughTheSummonButtonAndScreen()
    {
        MatchScene m = Start(Player(1, false, 3), Player(-2, true, 0, bot: true));
        System_Scriptable_Data_Library.instance.Get_Int("heroCost").value = 3;
        UI_Trial_Mat mat = m.Mat;
        Button button = ((GameObject)MatchScene.Get(mat, "godSummonButton")).GetComponent<Button>();
        button.onClick.AddListener(() => mat.Open_Summon_Menu(true));   // the scene's call
        m.Heroes.startHeroStage();
        Assert.True(button.enabled);                                     // the light player's turn

        button.onClick.Invoke();
        var summon = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>();
        Assert.True(summon.menuVisible);
        int hero = (int)MatchScene.Get(summon, "SelectedCardID");       // the middle card
        Engine.RunFor(1);                                                // its click lock
        for (int i = 0; i < 3; i++) summon.cards[hero].GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Heroes.getMatHero(hero) != null));
        Assert.Contains(hero, m.Heroes.lightHeros.value);
        Assert.DoesNotContain((MainMenuHeroScoll.Heroes)hero, mat.Get_Unsummoned_Heroes());   // no longer offered
        Assert.Equal(0, m.Players[0].EnergyLevel);
        Assert.Equal(3, Server.Received.Count(p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Heroes.summonWebPoint.dataID + "$1$" + hero));
    }
    [Fact]
    public void TheKingHandsOutTheCollectedCardsAsEnergyByPickingPlayers()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, false, 0), Player(-3, true, 0, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.King.kingId.value = 1;
        Trial_To_UI ui = Trial_To_UI.me;
        ui.submitedCards.value = new List<int> { 0, 1, 2 };               // three cards collected by the ability
        ui.playersToDistrabute.value = new List<int> { 1, 2 };
        ui.hand_out_cards_as_Energy(ScriptableObject.CreateInstance<Int_Data>());   // the ability's step
        Assert.True(HeroProcessing.me.wait);
        Engine.Step();                                                      // the screen starts

        var pick = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent<UI_Trial_Pick>();
        Button player2 = pick.transform.GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>().Single(b => (int)MatchScene.Get(b, "PlayerID") == 2).GetComponent<Button>();
        Button player1 = pick.transform.GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>().Single(b => (int)MatchScene.Get(b, "PlayerID") == 1).GetComponent<Button>();
        player2.onClick.Invoke();
        player2.onClick.Invoke();
        player1.onClick.Invoke();                                           // the last pick closes the screen
        Assert.True(RunUntil(() => !HeroProcessing.me.wait));             // the screen closed and the ability goes on
        Assert.Null(UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick));
        Assert.Equal(new[] { 1, 2, 0 }, m.Players.Select(p => p.EnergyLevel));
        Assert.Equal(2, Server.Received.Count(p => p.Type == PacketKind.ReceiveGameData && p.Text.EndsWith("$1$2$1$1")));   // sent to every client
    }
    [Fact]
    public void TheKingHandsOutTheCollectedCardsToThePlayersHePicks()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, false, 0), Player(-3, true, 0, bot: true));
        Join(m);
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.King.kingId.value = 1;
        Trial_To_UI ui = Trial_To_UI.me;
        ui.submitedCards.value = new List<int> { 10, 11 };                  // two cards collected by the ability
        ui.playersToDistrabute.value = new List<int> { 1, 2 };
        ui.hand_out_cards(false);                                           // the ability's step
        Engine.Step();                                                      // the screen starts

        var buttons = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card).GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>();
        buttons.Single(b => (int)MatchScene.Get(b, "PlayerID") == 2).GetComponent<Button>().onClick.Invoke();
        buttons.Single(b => (int)MatchScene.Get(b, "PlayerID") == 1).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => !HeroProcessing.me.wait && m.Deck.clientsHand.value.Contains(11)));   // given when it comes back; then the ability goes on
        Assert.Equal(new[] { 11 }, m.Deck.clientsHand.value);
        Assert.Equal(new[] { 1, 1, 0 }, m.Players.Select(p => p.cardCount));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == ui.cardGivePoint.dataID + "$2$10$-1");
    }
    [Fact]
    public void ThePlayerPicksTheHeroASpellTargetsOnThePickScreen()
    {
        MatchScene m = Start(Player(1, false, 1), Player(-2, true, 0, bot: true));
        var mukaki = MainMenuHeroScoll.Heroes.base_mukaki;
        m.Mat.Add_Hero(mukaki, false, 0, m.Players[1]);
        m.Heroes.getMatHero((int)mukaki).Set_Energy(2);
        ((IntList_Reference)MatchScene.Get(m.Trial, "darkHeros")).value.Add((int)mukaki);
        m.Trial.trialActive = true;
        m.Trial.myPlayerInfo = m.Trial.getMyPlayerData();
        int spellC = m.Deck.cardDeck.value.FindIndex(c => c.CardType == 6 && c.SpellType == 3);
        m.Trial.spellC(new[] { 1, spellC });                              // the player's spell C, back from the server: pick a target
        Engine.Step();                                                      // the screen starts

        var buttons = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>();
        Assert.Single(buttons, b => b.GetActive());                         // the bot has no energy: only the hero
        buttons.Single(b => b.GetActive()).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Heroes.getMatHero((int)mukaki).energy == 1 && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick) == null));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Heroes.energyWebPoint.dataID + "$-1$0$-1");
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.popupWebpoint.dataID + "$LOG_SPELL_C/spell/P1/base_mukaki");   // the log line every player sees
    }
}
