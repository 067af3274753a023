using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using FMODUnity;
using Globals;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Globals.Enums;
using static Trial_Literals;

public class UI_Trial_Victory : MonoBehaviour {

    [SerializeField] CanvasGroup animationParent;
    [SerializeField] CanvasGroup blackoutParent;
    [SerializeField] GameObject backgroundImageParent;

    [SerializeField] Button rematchButton;
    [SerializeField] Button leaveButton;

    [SerializeField] GameObject heroImage;
    [SerializeField] TextMeshProUGUI heroName;
    [SerializeField] TextMeshProUGUI heroExpansion;

    [SerializeField] GameObject timer;
    [SerializeField] CanvasGroup timerGradient;

    [SerializeField] TextMeshProUGUI winningTitle;

    [SerializeField] GameObject playerGroup;

    [SerializeField] Int_Reference mainMenuOpen;
    private PlayerSaveObj playerSave;
    private int TimerTime = 20;

    //rewards
    [Header("Rewards")]
    [SerializeField] Image topBar;
    [SerializeField] TextMeshProUGUI text_rank_value;
    [SerializeField] RectTransform rankBar;
    [SerializeField] GameObject rewardParent;
    [SerializeField] GameObject rewardObj;

    [SerializeField] GameObject textChange;

    [SerializeField] Int_Reference GameTurn;
    [SerializeField] PlayerList_Reference playersInGame;
    [SerializeField] Int_Reference RoomGameType;
    [SerializeField] Int_Reference PlayerRank;
    [SerializeField] Int_Reference PlayerRankTemp;
    [SerializeField] Int_Reference PlayerEXP;
    Int_Reference CoinsEarned;
    Int_Reference ELOEarned;
    Int_Reference EXPEarned;
    Int_Reference PointsEarned;
    StringList_Reference UnlocksEarned;

    //Events
    [Header("Events")]
    public UnityEvent rematchEvent;
    [Header("Events")]
    public UnityEvent leaveEvent;

    private Int_Reference dailyMoneraProgress;
    private Int_Reference dailyMoneraCap;

    private Int_Reference dailyPointsProgress;
    private Int_Reference dailyPointsCap;

    private Int_Reference BonusCoinsEarned;

    private enum RankChange { noChange, increase, decrease, pushUp, pushDown, newRank, loseRank }

    private struct Reward {
        public string rewardImageAddress;
        public int amount;
        public string nameKey;
    }

    // Variables
    private Int_Reference currentStage;
    private int lastStage;

    #region Unity Functions

    void Awake() {
    }

    void Start() {
        currentStage = System_Scriptable_Data_Library.instance.Get_Int("currentStage");

    }

    private void Update() {
        // Hides the control bar on every change of game stage, checked once per frame.
        if (currentStage.value != lastStage) {
            lastStage = currentStage.value;

            // code in here is the code that reacts to the game stage change
            if (ControlBarRemaster.instance != null) {
                ControlBarRemaster.instance.HideBar();
            }
        }

    }

    #endregion Unity Functions

    public void Show_Menu(bool godWin, MainMenuHeroScoll.Heroes winningHero, int variation, int[] players, bool[] playerSide) {

        mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        GameTurn = System_Scriptable_Data_Library.instance.Get_Int("GameTurn");
        playersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        RoomGameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
        PlayerRank = System_Scriptable_Data_Library.instance.Get_Int("PlayerRank");
        PlayerEXP = System_Scriptable_Data_Library.instance.Get_Int("PlayerEXP");
        PlayerRankTemp = System_Scriptable_Data_Library.instance.Get_Int("PlayerRankTemp");
        CoinsEarned = System_Scriptable_Data_Library.instance.Get_Int("CoinsEarned");
        ELOEarned = System_Scriptable_Data_Library.instance.Get_Int("ELOEarned");
        EXPEarned = System_Scriptable_Data_Library.instance.Get_Int("EXPEarned");
        PointsEarned = System_Scriptable_Data_Library.instance.Get_Int("PointsEarned");
        UnlocksEarned = System_Scriptable_Data_Library.instance.Get_String_List("UnlocksEarned");


        rematchButton.onClick.AddListener(() => Click_Rematch());
        leaveButton.onClick.AddListener(() => Click_Leave());

        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_REMATCH_BUTTON", rematchButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_LEAVE_BUTTON", leaveButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>());

        UnityEngine.Color makariRed;
        ColorUtility.TryParseHtmlString("#330000", out makariRed);
        UnityEngine.Color mukaiBlue;
        ColorUtility.TryParseHtmlString("#231027", out mukaiBlue);


        // Clears the UI selection so that a button selected during the match does not stay
        // highlighted here.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        if (godWin) {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "MAKARI_VICTORY", winningTitle);
            animationParent.transform.GetChild(0).GetComponent<Image>().color = makariRed;
            topBar.transform.GetChild(0).gameObject.SetActive(true);
        }
        else {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "MUKAKI_VICTORY", winningTitle);
            animationParent.transform.GetChild(0).GetComponent<Image>().color = mukaiBlue;
            topBar.transform.GetChild(1).gameObject.SetActive(true);
        }

        // Game type 1 uses the second background child and every other type uses the first. Only
        // one child is activated, and this method never deactivates the other.
        if (RoomGameType.value == 1) {
            backgroundImageParent.transform.GetChild(1).gameObject.SetActive(true);
        }
        else {
            backgroundImageParent.transform.GetChild(0).gameObject.SetActive(true);
        }

        bool lightSkin = playerSave.lightSkin;
        UpdateImageAsync(Resource_Master.Get_Hero_Sprite(winningHero, variation), heroImage.GetComponent<Image>());
        ExpansionPackObject data = Resource_Master.Get_Hero_Data(winningHero);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", data.heroNameKey, heroName);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", data.expansionPackKey + "_LOWER", heroExpansion, true);

        // The player group must have at least as many children as there are players, and the
        // players and playerSide arrays must match in length.
        for (int i = 0; i < players.Length; i++) {
            playerGroup.transform.GetChild(i).gameObject.SetActive(true);
            int playerID = players[i];
            FriendInfo friend = System_Scriptable_Data_Library.instance.friendsList.value.Find(info => info.id == playerID);
            UI_SmallPlayerProfile profile = playerGroup.transform.GetChild(i).GetComponent<UI_SmallPlayerProfile>();

            UI_SmallPlayerProfile.profileState state = UI_SmallPlayerProfile.profileState.Friend_Send_Request;
            if (friend != null) {
                // A SENT_REQUEST entry is shown as accept, a mutual entry as a friend, and any
                // other relation as remove. Players not in the friends list get a send-request
                // button, except the local player.
                state = (friend.relation == FRIEND_LIST_STATUS.SENT_REQUEST ? UI_SmallPlayerProfile.profileState.Friends_Recieve_Request : (friend.relation == FRIEND_LIST_STATUS.MUTUAL_FRIENDS ? UI_SmallPlayerProfile.profileState.Friends_Online : UI_SmallPlayerProfile.profileState.Remove_Friend));
            }
            else {
                if (players[i] == playerSave.playerID.value) {
                    state = UI_SmallPlayerProfile.profileState.Normal;
                }
            }

            if (state == UI_SmallPlayerProfile.profileState.Friend_Send_Request) {
                int playerToAdd = players[i];
                // playerToAdd is copied inside the loop so each button's callback adds its own
                // player.
                profile.Show_Menu(playerToAdd, UI_SmallPlayerProfile.profileState.Friend_Send_Request, playerSide[i], () => {
                    profile.DisableSendRequestButton();
                    Add_Friend(playerToAdd);
                }, null);
            }
            else {
                profile.Show_Menu(players[i], state, playerSide[i], null, null);
            }

            switch ((GAME_TYPE)RoomGameType.value) {
                case GAME_TYPE.STANDARD:
                    profile.ShowProgress(true);
                    break;
                case GAME_TYPE.TAKEOVER:
                    profile.ShowProgress(false);
                    break;
            }
        }

        // The countdown starts 1s after the menu opens, in step with the blackout fade.
        LeanTween.delayedCall(gameObject, 1, () => {
            timer.GetComponent<UI_Trial_Timer>().Start_Timer(TimerTime);
        });

        OpenAnimation();
    }

    public void Show_Menu(bool godWin, MainMenuHeroScoll.Heroes winningHero, int variation, List<PlayerInfo> players) {

        mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        GameTurn = System_Scriptable_Data_Library.instance.Get_Int("GameTurn");
        playersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        RoomGameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
        PlayerRank = System_Scriptable_Data_Library.instance.Get_Int("PlayerRank");
        PlayerEXP = System_Scriptable_Data_Library.instance.Get_Int("PlayerEXP");
        PlayerRankTemp = System_Scriptable_Data_Library.instance.Get_Int("PlayerRankTemp");
        CoinsEarned = System_Scriptable_Data_Library.instance.Get_Int("CoinsEarned");
        ELOEarned = System_Scriptable_Data_Library.instance.Get_Int("ELOEarned");
        EXPEarned = System_Scriptable_Data_Library.instance.Get_Int("EXPEarned");
        PointsEarned = System_Scriptable_Data_Library.instance.Get_Int("PointsEarned");
        UnlocksEarned = System_Scriptable_Data_Library.instance.Get_String_List("UnlocksEarned");

        rematchButton.onClick.AddListener(() => Click_Rematch());
        leaveButton.onClick.AddListener(() => Click_Leave());

        Color makariRed;
        ColorUtility.TryParseHtmlString("#330000", out makariRed);
        Color mukaiBlue;
        ColorUtility.TryParseHtmlString("#231027", out mukaiBlue);


        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        if (godWin) {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "MAKARI_VICTORY", winningTitle);
            animationParent.transform.GetChild(0).GetComponent<Image>().color = makariRed;
            topBar.transform.GetChild(0).gameObject.SetActive(true);
        }
        else {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "MUKAKI_VICTORY", winningTitle);
            animationParent.transform.GetChild(0).GetComponent<Image>().color = mukaiBlue;
            topBar.transform.GetChild(1).gameObject.SetActive(true);
        }

        if (RoomGameType.value == 1) {
            backgroundImageParent.transform.GetChild(1).gameObject.SetActive(true);
        }
        else {
            backgroundImageParent.transform.GetChild(0).gameObject.SetActive(true);
        }

        bool lightSkin = playerSave.lightSkin;
        UpdateImageAsync(Resource_Master.Get_Hero_Sprite(winningHero, variation), heroImage.GetComponent<Image>());
        ExpansionPackObject data = Resource_Master.Get_Hero_Data(winningHero);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", data.heroNameKey, heroName);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", data.expansionPackKey + "_LOWER", heroExpansion, true);

        for (int i = 0; i < players.Count; i++) {
            playerGroup.transform.GetChild(i).gameObject.SetActive(true);
            // Ids arrive as strings and are parsed with a fixed culture, so digit parsing does not
            // depend on the device locale.
            int playerID = int.Parse(players[i].id, new System.Globalization.CultureInfo("en-US"));
            UI_SmallPlayerProfile profile = playerGroup.transform.GetChild(i).GetComponent<UI_SmallPlayerProfile>();
            FriendInfo friend = System_Scriptable_Data_Library.instance.friendsList.value.Find(info => info.id == playerID);

            UI_SmallPlayerProfile.profileState state = UI_SmallPlayerProfile.profileState.Friend_Send_Request;
            if (friend != null) {
                state = (friend.relation == FRIEND_LIST_STATUS.SENT_REQUEST ? UI_SmallPlayerProfile.profileState.Friends_Recieve_Request : (friend.relation == FRIEND_LIST_STATUS.MUTUAL_FRIENDS ? UI_SmallPlayerProfile.profileState.Friends_Online : UI_SmallPlayerProfile.profileState.Remove_Friend));
            }
            else {
                if (playerID == playerSave.playerID.value) {
                    state = UI_SmallPlayerProfile.profileState.Normal;
                }
            }

            if (state == UI_SmallPlayerProfile.profileState.Friend_Send_Request) {
                PlayerInfo playerToAdd = players[i];
                profile.Show_Menu(playerToAdd, state, () => {
                    profile.DisableSendRequestButton();
                    Add_Friend(int.Parse(playerToAdd.id, new System.Globalization.CultureInfo("en-US")));
                }, null);
            }
            else {
                profile.Show_Menu(players[i], state, null, null);
            }

            switch ((GAME_TYPE)RoomGameType.value) {
                case GAME_TYPE.STANDARD:
                    profile.ShowProgress(true);
                    break;
                case GAME_TYPE.TAKEOVER:
                    profile.ShowProgress(false);
                    break;
            }

            if (players[i].disconected) {
                profile.ShowCross();
            }
        }

        // Resets the rematch list to its initial value before the countdown, so requests from an
        // earlier match are not counted.
        Victory_System.me.playersWantingRematch.data.runtimeValue = Victory_System.me.playersWantingRematch.data.initialValue.deepCopy();

        LeanTween.delayedCall(gameObject, 1, () => {
            timer.GetComponent<UI_Trial_Timer>().Start_Timer(TimerTime, () => {

                // When the timer ends, the match is rematched only if this player's database id
                // asked for a rematch. Otherwise it goes back to the menu.
                if (Victory_System.me.playersWantingRematch.value.Contains(System_Scriptable_Data_Library.instance.Get_Int("DataBaseId").value)) {
                    System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel").value = 0;
                    GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
                    // Builds the rematch payload as each id followed by "&". For example, 5 and 9
                    // become "5&9&".
                    string ids = "";
                    foreach (int id in Victory_System.me.playersWantingRematch.value) {
                        ids += id;
                        ids += "&";
                    }
                    Debug.Log("was: " + playersInGame.value.Count);
                    // The player list is reset before loading, in both branches, so the next scene
                    // starts from the initial list.
                    playersInGame.data.runtimeValue = playersInGame.data.initialValue.deepCopy();
                    Debug.Log("now: " + playersInGame.value.Count);
                    Debug.Log("player id from save: " + playerSave.playerID.value);
                    // Only the first player in the rematch list sends the Rematch packet, and only
                    // once the loading screen fires loadEvent, so the request is sent once.
                    if (playerSave.playerID.value == Victory_System.me.playersWantingRematch.value[0]) {
                        loadingcanvas.GetComponent<LoadingCanvasComponent>().loadEvent.AddListener(() => {
                            PacketMaker.me.makePacket(PacketType.Rematch, ids);
                        });
                    }
                    LeanTween.delayedCall(1, () => {
                        loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1);
                    });
                }
                else {
                    System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel").value = 0;
                    GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
                    LeanTween.delayedCall(1, () => {
                        loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1);
                    });
                    playersInGame.data.runtimeValue = playersInGame.data.initialValue.deepCopy();
                }
            });
        });

        OpenAnimation();
    }

    private void Add_Friend(int playerID) {
        PacketMaker.me.makePacket(PacketType.AddFriend, playerID.ToString());
    }

    #region Menu View States

    private void OpenAnimation() {
        animationParent.alpha = 1.0f;
        blackoutParent.alpha = 1.0f;
        heroImage.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1.0f);
        LeanTween.delayedCall(blackoutParent.gameObject, 1.0f, () => {
            LeanTween.alphaCanvas(blackoutParent, 0.0f, 2.0f).setEaseOutExpo();
        });
        LeanTween.scale(heroImage, new Vector3(1f, 1f, 1f), 10f).setEaseOutExpo();
        LeanTween.delayedCall(blackoutParent.gameObject, 1.0f, () => {
            LeanTween.moveX(playerGroup.GetComponent<RectTransform>(), -35, 5).setEaseOutExpo();
        });

        LeanTween.scale(backgroundImageParent.GetComponent<RectTransform>(), Vector2.one, 3f).setEaseOutExpo();
        LeanTween.alphaCanvas(backgroundImageParent.GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();

        // The timer gradient fades in over the same TimerTime seconds as the countdown.
        LeanTween.alphaCanvas(timerGradient, 1.0f, TimerTime).setEaseOutQuad();

        // Rewards are computed from the open animation, so they are worked out and saved once each
        // time a Show_Menu call runs.
        CalculateRewards();

    }

    public void Click_Rematch() {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_EndTurn");
        // Both buttons are locked once either is pressed, so one click cannot fire rematch and
        // leave together.
        rematchButton.interactable = false;
        leaveButton.interactable = false;
        LeanTween.alphaCanvas(leaveButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
        rematchEvent.Invoke();
    }

    public void Click_Leave() {
        rematchButton.interactable = false;
        leaveButton.interactable = false;
        LeanTween.alphaCanvas(rematchButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
        // Selects main menu panel 3 before loading back to the menu.
        mainMenuOpen.value = 3;
        GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        // The short 0.1s delay lets the instantiated loading canvas start before leaveEvent runs.
        LeanTween.delayedCall(0.1f, () => {
            loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1);
            leaveEvent.Invoke();
        });
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_VictoryLeaveButton");
    }

    public void Close_Menu() {
        blackoutParent.blocksRaycasts = true;
        // Stops any pending fade-out on the blackout before fading it back in, so the screen ends
        // covered and blocking input.
        LeanTween.cancel(blackoutParent.gameObject);
        LeanTween.alphaCanvas(blackoutParent, 1.0f, 2.0f).setEaseOutExpo();
    }
    #endregion

    /// <summary>
    /// The image stays black until the sprite task finishes, then fades to white over 0.1s. Async
    /// void means a failed load is not reported to the caller.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img) {
        img.color = Color.black;
        Sprite sprite = await task;
        img.sprite = sprite;


        LeanTween.value(img.gameObject, 0.0f, 1.0f, 0.1f).setOnUpdate(
        (float val) => {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }

    #region rewards

    public void CalculateRewards() {
        //setup
        dailyMoneraCap = System_Scriptable_Data_Library.instance.Get_Int("DailyMoneraCap");
        dailyPointsCap = System_Scriptable_Data_Library.instance.Get_Int("DailyRewardCap");

        dailyMoneraProgress = System_Scriptable_Data_Library.instance.Get_Int("TodaysMonera");
        dailyPointsProgress = System_Scriptable_Data_Library.instance.Get_Int("TodaysRewardPoints");

        BonusCoinsEarned = System_Scriptable_Data_Library.instance.Get_Int("BonusCoinsEarned");


        //display rewards
        System_Rewards rewardSystem = this.GetComponent<System_Rewards>();

        List<Reward> rewards = new List<Reward>();

        // The displayed coin total is match coins plus bonus coins. nameKey stays null only when
        // both are zero, and in that case no coin row is shown unless the daily cap is reached.
        int coins = 0;
        string nameKey = null;
        if (CoinsEarned.value != 0) {
            if (BonusCoinsEarned.value != 0) {
                coins += CoinsEarned.value + BonusCoinsEarned.value;
            }
            else {
                coins += CoinsEarned.value;
            }
            nameKey = "VICTORY_REWARD_MONERA";
        }
        else {
            if (BonusCoinsEarned.value != 0) {
                coins += BonusCoinsEarned.value;
                nameKey = "VICTORY_REWARD_MONERA";
            }
        }


        // Once the daily coin cap is reached, a coin row is always shown with the cap label, even
        // for a zero amount.
        if (dailyMoneraProgress.value >= dailyMoneraCap.value) {
            nameKey = "VICTORY_REWARD_MONERA_CAP";
        }
        if (!string.IsNullOrEmpty(nameKey)) {
            Reward reward = new Reward();
            reward.amount = coins;
            reward.nameKey = nameKey;
            reward.rewardImageAddress = "RewardCoin";
            rewards.Add(reward);
        }

        if (PointsEarned.value != 0) {
            Reward reward = new Reward();
            reward.amount = PointsEarned.value;
            reward.nameKey = "VICTORY_REWARD_POINTS";
            reward.rewardImageAddress = "RewardPoints";
            rewards.Add(reward);
        }
        // If points were earned, the points row is the last entry in the list, so it is relabelled
        // in place. Otherwise a zero-amount cap row is added.
        if (dailyPointsProgress.value >= dailyPointsCap.value) {
            if (PointsEarned.value != 0) {
                // Reward is a struct, so the copy must be written back into the list for the
                // change to stick.
                Reward reward = rewards[rewards.Count - 1];
                reward.nameKey = "VICTORY_REWARD_POINTS_CAP";
                rewards[rewards.Count - 1] = reward;
            }
            else {
                Reward reward = new Reward();
                reward.amount = 0;
                reward.nameKey = "VICTORY_REWARD_POINTS_CAP";
                reward.rewardImageAddress = "RewardPoints";
                rewards.Add(reward);
            }
        }

        StartCoroutine(ShowRewards(rewards.ToArray()));

        Debug.LogError("Player values. " + PlayerEXP.value + " " + EXPEarned.value);

        // update xp and ranks
        if (RoomGameType.value == 0) {
            RankChange change = RankChange.noChange;

            int startingLvl = System_Rewards.Get_Level(PlayerEXP.value);
            int endLvl = System_Rewards.Get_Level(PlayerEXP.value + EXPEarned.value);

            Debug.LogError("Exp Lvl Check " + startingLvl + " " + endLvl);

            // Order matters here. A gain sets increase, a level crossing upgrades that to newRank,
            // and any non-positive EXP resets to noChange whatever came before.
            if (EXPEarned.value > 0) {
                change = RankChange.increase;
            }
            // A level crossing only counts when EXP was gained, because the next check overrides
            // it whenever EXP is 0 or less.
            if (startingLvl < endLvl) {
                change = RankChange.newRank;
            }
            if (EXPEarned.value <= 0) {
                change = RankChange.noChange;
            }

            float startPercent = System_Rewards.Get_Level_Percentage(PlayerEXP.value);
            float endPercent = System_Rewards.Get_Level_Percentage(PlayerEXP.value + EXPEarned.value);

            // The start and end percents are captured here, before the saves at the end of this
            // method change PlayerEXP.
            LeanTween.delayedCall(1, () => {
                Animate_Rank(startPercent, change, endPercent, EXPEarned.value);
            });
        }
        else if (RoomGameType.value == 1) {
            float end = rewardSystem.Get_Rank_Percentage(PlayerRank.value + ELOEarned.value);
            RankChange change = RankChange.noChange;

            float start_Rank = System_Rewards.GetRank(PlayerRank.value);
            float end_Rank = System_Rewards.GetRank(PlayerRank.value + ELOEarned.value);

            float startPercent = rewardSystem.Get_Rank_Percentage(PlayerRank.value);
            float endPercent = rewardSystem.Get_Rank_Percentage(ELOEarned.value + PlayerRank.value);

            if (ELOEarned.value > 0) {
                change = RankChange.increase;
                // Near the top of the current rank, a gain is shown as a bounce from 0.95. The
                // newRank check below wins when the gain actually crosses a rank.
                if (end > 0.95) {
                    startPercent = 0.95f;
                    change = RankChange.pushUp;
                }
                if (start_Rank < end_Rank) {
                    change = RankChange.newRank;
                }
            }
            else if (ELOEarned.value < 0) {
                change = RankChange.decrease;
                // Near the bottom, a loss is shown as a bounce from 0.05. The loseRank check below
                // wins when a rank is really lost.
                if (end < 0.05) {
                    startPercent = 0.05f;
                    change = RankChange.pushDown;
                }
                if (start_Rank > end_Rank) {
                    change = RankChange.loseRank;
                }
            }

            LeanTween.delayedCall(1f, () => {
                Animate_Rank(startPercent, change, endPercent, ELOEarned.value);
            });
        }


        // These saves run right away, before the delayed bar animation. The animation relies on
        // that and subtracts the earned amount back out.
        if (CoinsEarned.value != 0) {
            playerSave.AddRewardCoins(CoinsEarned.value);
        }
        if (PointsEarned.value != 0) {
            playerSave.AddRewardPoints(PointsEarned.value);
        }
        if (EXPEarned.value > 0) {
            playerSave.AddEXP(EXPEarned.value);
        }
        if (ELOEarned.value != 0) {
            playerSave.AddRank(ELOEarned.value);
        }

        // Bonus coins go through AddCoins rather than AddRewardCoins, so they are saved separately
        // from match coins even though the display adds them together.
        if (BonusCoinsEarned.value > 0) {
            playerSave.AddCoins(BonusCoinsEarned.value);
        }
    }

    private IEnumerator ShowRewards(Reward[] rewards) {
        float width = 0;
        yield return new WaitForSeconds(1f);

        foreach (Reward reward in rewards) {
            GameObject item = Instantiate(rewardObj);
            item.transform.SetParent(rewardParent.transform, false);
            item.SetActive(true);
            item.GetComponent<CanvasGroup>().alpha = 0;
            // Each item starts 30 units right of its final slot, at y = 50, and is hidden. The
            // moveX tween below slides it left into place while the fade-in runs.
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(width + 30, 50);

            item.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "x" + reward.amount + " ";
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", reward.nameKey, item.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>());
            var img = Resource_Master.Get_Graphic(reward.rewardImageAddress);

            // Waits for the sprite load and the localized label. An item whose text resolves to an
            // empty string never leaves this loop, so the coroutine stalls there.
            while (!img.IsCompleted || item.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>().text == "") {
                yield return null;
            }

            item.transform.GetChild(1).GetComponent<Image>().sprite = img.Result;
            LeanTween.alphaCanvas(item.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().setOnComplete(() => {
                LeanTween.alphaCanvas(item.transform.GetChild(0).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
            });
            float x = width;
            LeanTween.moveX(item.GetComponent<RectTransform>(), x, 1f).setEaseOutExpo();
            // The next item is placed after this one's label width plus a 30 unit gap. For
            // example, labels of 200 and 150 units wide put the items at x = 0, 230 and 410.
            width += item.transform.GetChild(2).GetComponent<RectTransform>().sizeDelta.x + 30;

            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Victory_Item");
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void Animate_Rank(float startingPercent, RankChange change, float amount, int earning) {

        // Always fills from 0 to the starting percent first. Every later case waits 1s and cancels
        // this tween before running its own.
        LeanTween.value(rankBar.gameObject, SetRankBarPercent, 0, startingPercent, 1f).setEaseOutExpo();
        float endingPercent = amount;
        if (RoomGameType.value == 0) {
            text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "+" + EXPEarned.value.ToString() + " EXP";
            // PlayerEXP minus earning recovers the level before this match. This relies on AddEXP
            // having already run, since CalculateRewards saves before this delayed call fires.
            text_rank_value.text = gameObject.GetComponent<System_Rewards>().Get_Level_String(System_Rewards.Get_Level(PlayerEXP.value - earning));
        }
        else {
            // Shows the rank before this match by subtracting the ELO just earned from the already
            // updated PlayerRank.
            text_rank_value.text = gameObject.GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(Mathf.RoundToInt(PlayerRank.value - earning)), true);
        }
        switch (change) {
            case RankChange.noChange:
                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_NOCHANGE", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                break;
            case RankChange.increase:
                // Keeps the bar end off the very edges, at roughly 1/24 and 23/24, so a normal
                // gain or loss never reads as an empty or full bar.
                endingPercent = Mathf.Clamp(endingPercent, 0.04167f, 0.95833f);
                LeanTween.delayedCall(1f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, startingPercent, endingPercent, 2f).setEaseOutExpo();
                });

                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_INCREASING", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_XPGain");
                break;
            case RankChange.decrease:
                endingPercent = Mathf.Clamp(endingPercent, 0.04167f, 0.95833f);
                LeanTween.delayedCall(1f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, startingPercent, endingPercent, 2f).setEaseOutExpo();
                });
                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_DECREASING", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_XPLoss");
                break;
            case RankChange.pushUp:
                LeanTween.delayedCall(1f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    // At the top edge the bar bounces to 0.975 and back once instead of moving to
                    // a real end percent.
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, startingPercent, 0.975f, 1f).setEaseOutExpo().setLoopPingPong(1);
                });


                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_INCREASING", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_XPGain");
                break;
            case RankChange.pushDown:
                LeanTween.delayedCall(1f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    // At the bottom edge it bounces to 0.025 and back once.
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, startingPercent, 0.025f, 1f).setEaseOutExpo().setLoopPingPong(1);
                });
                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_DECREASING", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_XPLoss");
                break;
            case RankChange.newRank:
                // A rank or level change clamps closer to the edges than increase or decrease
                // does, because the bar refills from 0 after the wrap.
                endingPercent = Mathf.Clamp(endingPercent, 0.02167f, 0.97833f);
                LeanTween.delayedCall(1f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    // Rank-up sequence: fill to full at t = 1 to 2s, drain to 0 at t = 2 to 2.5s,
                    // then rise to the new percent at t = 2.5 to 3.5s. Each step cancels the
                    // previous tween on the bar so that two tweens never drive it at once.
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, startingPercent, 1, 1f).setEaseOutExpo();
                });
                LeanTween.delayedCall(2f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, 1, 0, 0.5f).setEaseOutExpo();
                });
                LeanTween.delayedCall(2.5f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, 0, endingPercent, 1f).setEaseOutExpo();
                });

                if (RoomGameType.value == 0) {
                    LeanTween.delayedCall(2.5f, () => {
                        // The label switches to the new level at t = 2.5s, when the bar restarts
                        // from zero. It reads the unchanged PlayerEXP, which this method treats as
                        // already holding the earned amount.
                        text_rank_value.text = this.GetComponent<System_Rewards>().Get_Level_String(System_Rewards.Get_Level(PlayerEXP.value));
                    });
                }
                else {
                    LeanTween.delayedCall(2.5f, () => {
                        text_rank_value.text = this.GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(Mathf.RoundToInt(PlayerRank.value)), true);
                    });
                }

                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_UP", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                else if (RoomGameType.value == 0) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_LEVEL_UP", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                break;
            case RankChange.loseRank:
                endingPercent = Mathf.Clamp(endingPercent, 0.02167f, 0.97833f);
                LeanTween.delayedCall(1f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, startingPercent, 0, 1f).setEaseOutExpo();
                });
                LeanTween.delayedCall(2f, () => {
                    LeanTween.cancel(rankBar.gameObject);
                    LeanTween.value(rankBar.gameObject, SetRankBarPercent, 0, endingPercent, 1f).setEaseOutExpo();
                });
                LeanTween.delayedCall(2f, () => {

                    text_rank_value.text = this.GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(Mathf.RoundToInt(PlayerRank.value)), true);
                });
                if (RoomGameType.value == 1) {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "VICTORY_RANK_DOWN", text_rank_value.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }
                break;
        }

        LeanTween.alphaCanvas(text_rank_value.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(rankBar.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

    }

    private void SetRankBarPercent(float value) {
        float min = 30;
        float max = 1139.5f;
        // Maps a 0..1 fill to the bar's right inset, running from max at 0 down to min at 1. For
        // example, 0.5 gives 1139.5 - 554.75 = 584.75, and 1 gives 30.
        rankBar.SetRight(max - ((max - min) * value));
    }
    #endregion rewards

    /// <summary>
    /// for when the package is sent twice.
    /// </summary>
    public void SendRematchPacket() {
        Debug.Log("2nd rematch send?");
        PacketMaker.me.makePacket(PacketType.playerWantsRematch, "");
    }

    public UI_SmallPlayerProfile fetch_Victory_Player_Profile(int playerID) {
        // The profile child index matches the player order in playersInGame. Returns null when the
        // id is not present.
        for (int i = 0; i < playersInGame.value.Count; i++) {
            if (int.Parse(playersInGame.value[i].id, new System.Globalization.CultureInfo("en-US")) == playerID) {
                return playerGroup.transform.GetChild(i).GetComponent<UI_SmallPlayerProfile>();
            }
        }
        return null;
    }
}
