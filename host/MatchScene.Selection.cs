using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match's selection stage (states 0 and 1): the players load in, send their skins, cache the
/// trial's images and screens, open the vital menus; then each picks a side card, and once every
/// side is known the pick screen closes and the deck is drawn onto the mat (then state 3).
/// </summary>
public partial class MatchScene
{
    public Selection_Stage Selection;
    public Start_System Starter;

    void BuildSelection()
    {
        var lib = Library;
        Selection = SceneWiring.Build<Selection_Stage>("Selection", st =>
        {
            st.fullPlayerInfo = lib.Get_Player_List("PlayersInGame");
            st.playerList.data = SceneWiring.Asset<IntList_data>("outputList");   // the room's player ids, as the menu's room set them
            st.amHost = lib.Get_Int("Player_Host");
            st.myId = lib.Get_Int("DataBaseId");
            st.hostId.data = SceneWiring.Asset<Int_Data>("hostId");
            st.gameType = lib.Get_Int("Room_GameType");
            st.LightSeals.value = st.DarkSeals.value = (int)Rules["seals"];   // each side's seals in the takeover mode
            st.PlayerRank = lib.Get_Int("PlayerRank");
            st.packetMaker = Packets;
            st.playerSave = lib.UI_PlayerSave;
            st.playerLoadIn = Point(DataTypes.IntLists);
            st.skinPoint = Point(DataTypes.IntLists);
            st.waitDonePoint = Point(DataTypes.IntLists);
            st.cachePoint = Point(DataTypes.IntLists);
            st.vitialUI = Point(DataTypes.IntLists);
            st.hostWebPoint = Point(DataTypes.Int);
            st.hostWebPoint.OnDataRecived.AddListener(() => st.setHost(st.hostWebPoint));
            st.orderNetPoint = Point(DataTypes.IntLists);
            st.orderNetPoint.OnDataRecived.AddListener(() => st.reciveSideList(st.orderNetPoint));
            st.playerPickedNetPoint = Point(DataTypes.IntLists);
            st.playerPickedNetPoint.OnDataRecived.AddListener(() => st.recivePlayersPick(st.playerPickedNetPoint));
        });
        // The match's lists that start empty each match: the side pick's, the heroes summoned and active on each side.
        var fresh = new List<ScriptableObject>();
        foreach (IntList_Reference list in new[] { Selection.darkSide, Selection.lightSide, Selection.flipedCards, Selection.pickedList, Selection.orderList,
            Heroes.lightHeros, Heroes.darkHeros, lib.Get_Int_List("SummonList"), lib.Get_Int_List("LightActive"), lib.Get_Int_List("ActiveDark") })
            fresh.Add(list.data);
        Starter = SceneWiring.Build<Start_System>("Start", s =>
        {
            s.dataList = fresh;
            s.gameType = lib.Get_Int("Room_GameType");
            // One hero list ships (Resources/HeroData): the standard and takeover modes both use it.
            s.gameModeHeroLists = new List<HeroList_Reference> { Heroes.heros, Heroes.heros };
            s.heroStage = Heroes;
            s.heroProcessing = HeroSteps;
        });
    }

    /// <summary>
    /// States 0 and 1: the players load in (and the bots' hands are made); then the pick opens with
    /// the match's first screens. Once every side is known the pick closes, the players' icons and
    /// the hand start, and the deck drawn onto the mat starts the first draw.
    /// </summary>
    void SelectionStates()
    {
        State(0, () => { Trial_Bot_Hand.instance.InitaliseBotHands(); Selection.pre_game(); });
        State(1, () =>
        {
            foreach (var menu in new[] { UI_Trial_Manager.Trial_Menus.UI_Trial_Players, UI_Trial_Manager.Trial_Menus.UI_Trial_Mat, UI_Trial_Manager.Trial_Menus.UI_Trial_Summon, UI_Trial_Manager.Trial_Menus.UI_Trial_Popup })
                UI_Trial_Manager.me.open_Menu((int)menu);
            Selection.beginSelection();
        });
        Selection.selectionOver.AddListener(() => { Players_To_UI.me.startPlayers(); Selection.endSelection(); });
        Selection.outAnimationDone.AddListener(() => { Hand.getHand(); Selection.drawDeck(); });
        Selection.deckAnimationDone.AddListener(() => Core.changeState(3));
    }
}
