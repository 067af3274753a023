using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The menu's rooms, friends and bots: the trial home (UI_Trial_Home) with its expansion buttons,
/// privacy toggles and room buttons, the lobby (UI_Lobby), the friends panel (UI_Friends); in the
/// scene, the bots' names and titles, the expansion lists, the rewards system and the friends list
/// fetched when the menu loads.
/// </summary>
public partial class MainMenuScene
{
    /// <summary>The expansion buttons of each trial panel: EX1 to EX4 (EX0 is the base game).</summary>
    static readonly int[] TrialExpansions = { 1, 2, 3, 4 };

    static void RoomsPrefabs()
    {
        TrialHomePrefab();
        LobbyPrefab();
        FriendsPrefab();
        // The trial home's background art.
        foreach (string art in new[] { "TrialMenuBackground", "TrialMenuBackground2" })
            Engine.RegisterAsset(art, Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)));
    }

    void BuildRooms()
    {
        // The bots' names (by how many bots of a trial power are in the room) and titles (by trial power).
        Bots.names = RoomParts.Lines("BotNames");
        Bots.title = RoomParts.Lines("BotTitles");
        // The expansion lists start from their shipped values once a run; later loads keep the player's choices.
        foreach (string row in RoomParts.Lines("ExpansionLists").Skip(1))
        {
            string[] fields = row.Split(',');
            IntList_data list = Library.Get_Int_List(fields[0]).data;
            if (list.initialValue.value.Count > 0) continue;
            list.initialValue.value = fields.Skip(1).Select(int.Parse).ToList();
            list.runtimeValue = list.initialValue.deepCopy();
        }
        SceneWiring.Build<System_Rewards>("Rewards");
        // The friends list, asked for when the menu loads.
        FriendsListManager friends = SceneWiring.Build<FriendsListManager>("Friends");
        SceneWiring.Build<BackgroundEventsSystem>("Background Events", b => SceneWiring.Set(b, "friendManager", friends));
    }

    /// <summary>UI_Trial_Home: its two canvases (a panel; the home, standard and takeover panels), the
    /// pieces its code reaches by child index, the expansion buttons and the buttons' calls.</summary>
    static void TrialHomePrefab()
    {
        SceneWiring.Prefab<UI_Trial_Home>("UI_Trial_Home", h =>
        {
            h.gameObject.AddComponent<Text_Resrouces>();
            GameObject front = RoomParts.Node(h.gameObject, "Canvas", typeof(Canvas));
            RoomParts.Node(front, "Panel");
            GameObject back = RoomParts.Node(h.gameObject, "Canvas", typeof(Canvas));
            GameObject panels = RoomParts.Node(back, "Panels");
            foreach (string panel in new[] { "Home", "Standard", "Takeover" }) RoomParts.Node(panels, panel);
            front.transform.SetSiblingIndex(0);
            back.transform.SetSiblingIndex(1);
            // The art and, last, the stone under the soft mask.
            RectTransform mask = SceneWiring.Get<RectTransform>(h, "background_mask");
            mask.gameObject.AddComponent<Coffee.UISoftMask.SoftMask>();
            SceneWiring.Get<RectTransform>(h, "background_art").SetParent(mask, false);
            SceneWiring.Get<RectTransform>(h, "background_stone").SetParent(mask, false);
            GameObject crumb = SceneWiring.Get<GameObject>(h, "breadcrumbRef");
            RoomParts.Node(RoomParts.Node(crumb, "Frame"), "Text", typeof(TextMeshProUGUI));
            crumb.SetActive(false);
            GameObject returnButton = SceneWiring.Get<GameObject>(h, "returnButton");
            returnButton.AddComponent<Button>();
            returnButton.AddComponent<UI_Menu_Trial_Breadcrumb_Back>();
            // Its frame's image (child 0/0), and the panel (child 1) with its label and its icon's image.
            RoomParts.Node(RoomParts.Node(returnButton, "Frame"), "Image", typeof(Image));
            GameObject backPanel = RoomParts.Node(returnButton, "Panel", typeof(Image));
            RoomParts.Node(backPanel, "Text", typeof(TextMeshProUGUI));
            RoomParts.Node(RoomParts.Node(backPanel, "Icon"), "Image", typeof(Image));
            Transform code = SceneWiring.Get<RectTransform>(h, "rooomCode_inputViewParent");
            for (int i = 0; i < 5; i++) RoomParts.Node(RoomParts.Node(code.gameObject, "Box"), "Text", typeof(TextMeshProUGUI));
            RoomParts.Label(SceneWiring.Get<RectTransform>(h, "titleParent").gameObject, 1);
            foreach (string button in new[] { "roomCode_search_button", "home_tutorial_button", "home_rewards_button", "home_standard_trial", "home_takeover_trial",
                "standard_quick_play", "standard_host", "takeover_quick_play", "takeover_host" })
            {
                GameObject b = RoomParts.Label(SceneWiring.Get<Button>(h, button).gameObject, 2);
                b.AddComponent<InterfaceSFXControl>();
                // The highlight: the button's own image, its title (child 1) and subtitle (child 2).
                var look = b.AddComponent<UI_Trial_Home_Button>();
                SceneWiring.Set(look, "coreImage", b.GetComponent<Image>());
                SceneWiring.Set(look, "title", b.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                SceneWiring.Set(look, "subtitle", b.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
            }
            foreach (string button in new[] { "standard_Ranking", "takeover_Ranking" }) RoomParts.Label(SceneWiring.Get<Button>(h, button).gameObject, 0);
            foreach (string toggle in new[] { "standard_privacy_toggle", "takeover_privacy_toggle" }) PrivacyToggle(SceneWiring.Get<UI_Menu_Trial_Toggle>(h, toggle));
            foreach (int expansion in TrialExpansions)
            {
                ExpansionButton(SceneWiring.Get<GameObject>(h, "standard_expansionParent"), expansion, 0);
                ExpansionButton(SceneWiring.Get<GameObject>(h, "takeover_expansionParent"), expansion, 1);
            }
            h.gameObject.AddComponent<TrialHomeCalls>();
        });
    }

    /// <summary>A privacy toggle: its start side is public (UI_Trial_Home.SetSide(false), not private), its end side private
    /// (UI_Lobby_Manager.SetSide(true) for a private room).</summary>
    static void PrivacyToggle(UI_Menu_Trial_Toggle toggle)
    {
        toggle.startTextKey = "MENU_TRIAL_TOGGLE_PUBLIC";
        toggle.endTextKey = "MENU_TRIAL_TOGGLE_PRIVATE";
        toggle.gameObject.AddComponent<Button>();
        toggle.gameObject.AddComponent<Text_Resrouces>();
    }

    /// <summary>An expansion button: its picture and label (child 0) and its tooltip (child 1).</summary>
    static void ExpansionButton(GameObject parent, int expansion, int mode)
    {
        GameObject chip = RoomParts.Node(parent, "EX" + expansion, typeof(Button), typeof(Text_Resrouces));
        RoomParts.Node(RoomParts.Node(chip, "Picture", typeof(Image)), "Text", typeof(TextMeshProUGUI));
        RoomParts.Node(RoomParts.Node(chip, "Tooltip"), "Text", typeof(TextMeshProUGUI));
        var button = chip.AddComponent<UI_Menu_Trial_Expansion_Button>();
        SceneWiring.Set(button, "EXP_VAL", expansion);
        button.mode = mode;
    }

    /// <summary>The trial home's button events as the prefab held them.</summary>
    public class TrialHomeCalls : MonoBehaviour
    {
        void Awake()
        {
            var h = GetComponent<UI_Trial_Home>();
            void On(string button, UnityAction call) => SceneWiring.Get<Button>(h, button).onClick.AddListener(call);
            On("standard_quick_play", h.Click_Quick_Play_Standard);
            On("takeover_quick_play", h.Click_Quick_Play_Takeover);
            On("standard_host", h.Click_Host_Standard);
            On("takeover_host", h.Click_Host_Takeover);
            On("standard_Ranking", h.Open_Ranking_Standard);
            On("takeover_Ranking", h.Open_Ranking_Takeover);
            On("home_tutorial_button", h.Open_Tutorial);
            On("home_rewards_button", h.Open_Rewards);
            On("home_friends_button", h.Open_Friends);
            On("roomCode_search_button", h.Search_With_Room_Code);
            SceneWiring.Get<TMP_InputField>(h, "roomCode_input_field").onValueChanged.AddListener(s => h.OnRoomCodeUpdate());
            SceneWiring.Get<UnityEvent>(SceneWiring.Get<UI_Menu_Trial_Toggle>(h, "standard_privacy_toggle"), "EventOnChange").AddListener(() => h.Set_Privacy_Toggle(true));
            SceneWiring.Get<UnityEvent>(SceneWiring.Get<UI_Menu_Trial_Toggle>(h, "takeover_privacy_toggle"), "EventOnChange").AddListener(() => h.Set_Privacy_Toggle(false));
            foreach (UI_Menu_Trial_Expansion_Button chip in GetComponentsInChildren<UI_Menu_Trial_Expansion_Button>(true))
                chip.GetComponent<Button>().onClick.AddListener(chip.OnClick);
        }
    }

    /// <summary>UI_Lobby: the pieces UI_Lobby_Manager reaches by child index, eight player slots, and its buttons.</summary>
    static void LobbyPrefab()
    {
        SceneWiring.Prefab<UI_Lobby_Manager>("UI_Lobby", m =>
        {
            m.gameObject.tag = "UI_Lobby";
            m.gameObject.AddComponent<Text_Resrouces>();
            foreach (string part in new[] { "backgroundParent", "uiParent" })
            {
                SceneWiring.Get<CanvasGroup>(m, part).gameObject.AddComponent<Canvas>();
                RoomParts.Node(SceneWiring.Get<CanvasGroup>(m, part).gameObject, "Panel");
            }
            foreach (string part in new[] { "playerBackgroundParents", "playerObjectParents" })
                for (int i = 0; i < 8; i++)
                {
                    GameObject slot = RoomParts.Node(SceneWiring.Get<GameObject>(m, part), "Slot");
                    slot.SetActive(false);
                    if (part == "playerBackgroundParents") continue;
                    GameObject profile = RoomParts.Node(slot, "Profile", typeof(Image), typeof(Text_Resrouces), typeof(System_Rewards));
                    RoomParts.ProfileButtons(SceneWiring.Wire(profile.AddComponent<UI_SmallPlayerProfile>()));
                    profile.GetComponent<CanvasGroup>().alpha = 0;
                }
            RoomParts.Label(SceneWiring.Get<GameObject>(m, "leaveButton"), 0).AddComponent<Button>();
            RoomParts.Label(SceneWiring.Get<GameObject>(m, "startButton"), 0).AddComponent<Button>();
            SceneWiring.Get<GameObject>(m, "matchmakingToggle").AddComponent<Button>();
            // The invite button (child 1) with its label at child 1.
            for (int i = 0; i < 2; i++) RoomParts.Label(RoomParts.Node(SceneWiring.Get<GameObject>(m, "inviteFriendsGroup"), "Button"), 1);
            SceneWiring.Get<GameObject>(m, "inviteFriendsGroup").transform.GetChild(1).gameObject.AddComponent<Button>();
            // The expansion chips EX0 to EX4 at children 1 to 5, each a picture holding its label.
            for (int i = 0; i < 6; i++) RoomParts.Node(RoomParts.Node(RoomParts.Node(SceneWiring.Get<GameObject>(m, "expansionParent"), "Chip"), "Picture", typeof(Image)), "Text", typeof(TextMeshProUGUI));
            // The room code and, beside it, the copied note; pressing the code copies it.
            GameObject code = RoomParts.Node(m.gameObject, "Code", typeof(Button));
            SceneWiring.Get<TextMeshProUGUI>(m, "roomCode").transform.SetParent(code.transform, false);
            RoomParts.Node(RoomParts.Node(code, "Copied"), "Text", typeof(TextMeshProUGUI));
            // The room's privacy toggle, worded as the trial home's (a private room, SetSide(true), reads private).
            PrivacyToggle(SceneWiring.Wire(SceneWiring.Get<GameObject>(m, "privacyToggle").AddComponent<UI_Menu_Trial_Toggle>()));
            SceneWiring.Wire(SceneWiring.Get<GameObject>(m, "timer").AddComponent<UI_Trial_Timer>());
            RoomParts.Label(RoomParts.Node(m.gameObject, "Add Bot", typeof(Button)), 0);
            m.gameObject.AddComponent<LobbyCalls>();
        });
    }

    /// <summary>The lobby's button events: start, matchmaking, privacy, invite, copy the code; and the
    /// add-bot button, which calls Bot_System.add_bot (two numbers, which no inspector call passes, so
    /// the scene joins it in code) with the number of players already in the room as the bot's hero
    /// and trial power: each bot of a room has its own trial power, so its id differs from the others'
    /// (Bot_System.getBotInfo sets its counters back to the decoded bot's, and the next bot of the
    /// same powers would get the same id).</summary>
    public class LobbyCalls : MonoBehaviour
    {
        void Awake()
        {
            var m = GetComponent<UI_Lobby_Manager>();
            SceneWiring.Get<GameObject>(m, "startButton").GetComponent<Button>().onClick.AddListener(m.StartGame);
            SceneWiring.Get<GameObject>(m, "matchmakingToggle").GetComponent<Button>().onClick.AddListener(m.MatchmakingSwitch);
            SceneWiring.Get<UnityEvent>(SceneWiring.Get<GameObject>(m, "privacyToggle").GetComponent<UI_Menu_Trial_Toggle>(), "EventOnChange").AddListener(m.PublicSwitch);
            SceneWiring.Get<GameObject>(m, "inviteFriendsGroup").transform.GetChild(1).GetComponent<Button>().onClick.AddListener(m.OpenInviteFriends);
            transform.Find("Code").GetComponent<Button>().onClick.AddListener(m.CopyRoomCodeToClipboard);
            PlayerList_Reference players = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
            transform.Find("Add Bot").GetComponent<Button>().onClick.AddListener(() => Bot_System.me.add_bot(players.value.Count, players.value.Count));
        }
    }

    /// <summary>UI_Friends: the friends menu and its FriendsListManager on one object, the buttons with
    /// their labels, the list's scrollbar and the row template (inactive).</summary>
    static void FriendsPrefab()
    {
        SceneWiring.Prefab<FriendsListManager>("UI_Friends", m =>
        {
            m.gameObject.AddComponent<Canvas>();
            m.gameObject.AddComponent<Text_Resrouces>();
            var menu = m.gameObject.AddComponent<UI_Friends_Menu>();
            SceneWiring.Set(menu, "friendsListManager", m);
            SceneWiring.Wire(menu);
            foreach (string part in new[] { "buttonRequests", "buttonAddFriend", "buttonRemoveFriend", "buttonClose" })
                RoomParts.Label(SceneWiring.Get<GameObject>(menu, part), 0).AddComponent<Button>();
            RoomParts.Label(SceneWiring.Get<Button>(menu, "searchButton").gameObject, 0);
            SceneWiring.Get<GameObject>(menu, "buttonClose").AddComponent<InterfaceSFXControl>();
            RoomParts.Label(SceneWiring.Get<GameObject>(menu, "AddFriendParent"), 2);
            RoomParts.Label(SceneWiring.Get<GameObject>(menu, "loadingComponent"), 1);
            RoomParts.Node(SceneWiring.Get<GameObject>(menu, "PlayerOnlineParent"), "Scrollbar", typeof(Scrollbar));
            GameObject row = SceneWiring.Get<GameObject>(menu, "smallPlayerProfile");
            row.SetActive(false);
            row.AddComponent<Text_Resrouces>();
            row.AddComponent<System_Rewards>();
            var profile = row.AddComponent<UI_SmallPlayerProfile>();
            SceneWiring.Wire(profile);
            RoomParts.ProfileButtons(profile);
            SceneWiring.Get<GameObject>(profile, "pendingNoticeText").AddComponent<TextMeshProUGUI>();
            foreach (string part in new[] { "joinGameButton", "addDenyFriendButtonGroup", "pendingNoticeText", "sendRequestButton", "removeFriendButton" })
                SceneWiring.Get<GameObject>(profile, part).SetActive(false);
            // The invitation notice's template (Display_Notice): a panel with the player's name and the line.
            GameObject notice = SceneWiring.Get<GameObject>(menu, "noticeSample");
            RoomParts.Label(RoomParts.Node(notice, "Panel"), 1);
            notice.SetActive(false);
            m.gameObject.AddComponent<FriendsCalls>();
        });
    }

    /// <summary>The friends menu's button events: requests, add, remove, search, and the list's scrollbar;
    /// while it is open, a declined invitation (InviteDeclined, the decliner's id) is told by its notice.</summary>
    public class FriendsCalls : MonoBehaviour
    {
        UI_Friends_Menu menu;

        void OnEnable() => EventManager.StartListening("InviteDeclined", Declined);

        void OnDisable() => EventManager.StopListening("InviteDeclined", Declined);

        void Declined(object id) => menu.Display_Notice(System_Scriptable_Data_Library.instance.friendsList.value
            .FirstOrDefault(f => f.id.ToString() == id.ToString())?.username, UI_Friends_Menu.noticeType.manualDecline);

        void Awake()
        {
            menu = GetComponent<UI_Friends_Menu>();
            void On(string button, UnityAction call) => SceneWiring.Get<GameObject>(menu, button).GetComponent<Button>().onClick.AddListener(call);
            On("buttonRequests", menu.Open_Friend_Request);
            On("buttonAddFriend", menu.Open_Add_Friend);
            On("buttonRemoveFriend", menu.Open_Remove_Friend);
            SceneWiring.Get<Button>(menu, "searchButton").onClick.AddListener(menu.Search_Player);
            Scrollbar bar = SceneWiring.Get<GameObject>(menu, "PlayerOnlineParent").GetComponentInChildren<Scrollbar>(true);
            bar.onValueChanged.AddListener(v => menu.Continue_Displaying_Players(bar));
        }
    }

    /// <summary>The nodes the rooms' prefabs add, and the lines of a text resource.</summary>
    public static class RoomParts
    {
        /// <summary>The non-empty lines of a text file in src/Resources.</summary>
        public static List<string> Lines(string resource) =>
            Resources.Load<TextAsset>(resource).text.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToList();

        public static GameObject Node(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
            go.transform.SetParent(parent.transform, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>A player card's buttons (join, send request, remove friend; accept and deny in their group), each with its label.</summary>
        public static void ProfileButtons(UI_SmallPlayerProfile profile)
        {
            foreach (string part in new[] { "joinGameButton", "sendRequestButton", "removeFriendButton" })
                Label(SceneWiring.Get<GameObject>(profile, part), 0).AddComponent<Button>();
            for (int i = 0; i < 2; i++) Label(Node(SceneWiring.Get<GameObject>(profile, "addDenyFriendButtonGroup"), "Button", typeof(Button)), 0);
        }

        /// <summary>Gives the owner text children (a label each) up to child index; returns the owner.</summary>
        public static GameObject Label(GameObject owner, int index)
        {
            while (owner.transform.childCount <= index) Node(owner, "Text", typeof(TextMeshProUGUI));
            return owner;
        }
    }
}
