/*
 * Runs a multiplayer lobby screen. On enable it pulls shared room values from a keyed data
 * library, builds the slot and toggle layout, and subscribes to room events that add, remove or
 * rebuild player profile cards. The parallel lists players and positions record which card slot
 * each player occupies, and CurrentDisplayPos marks the next free slot, so Init_Player,
 * Remove_Player, ReshufflePlayerUI and ReinitializeFriendsList must keep them in step.
 * UpdatePlayerCountUI runs after roster changes and picks tooltip, help text and start-button
 * state from the game type's minimum player count, the host flag and the publicity state. In
 * quickplay it starts the AutoStartGame countdown, which ends in StartGame, and Close_Menu fades
 * the screen out, unsubscribes the delegates OnEnable registered and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class UI_Lobby_Manager : MonoBehaviour
{
    [SerializeField] CanvasGroup backgroundParent;
    [SerializeField] CanvasGroup uiParent;
    [SerializeField] RectTransform background;
    [SerializeField] RectTransform backgroundImage;
    [SerializeField] GameObject playerBackgroundParents;
    [SerializeField] GameObject playerObjectParents;
    [SerializeField] GameObject leaveButton;
    [SerializeField] GameObject startButton;

    [SerializeField] TextMeshProUGUI roomCode;
    [SerializeField] TextMeshProUGUI gameTypeTitle;

    [SerializeField] String_Reference roomCodeRef;

    [SerializeField] GameObject expansionParent;
    [SerializeField] TextMeshProUGUI friendsTooltip;
    [SerializeField] GameObject inviteFriendsGroup;

    [SerializeField] GameObject privacyToggle;
    [SerializeField] TextMeshProUGUI privacyText;
    [SerializeField] GameObject matchmakingToggle;
    [SerializeField] TextMeshProUGUI matchmakingTooltip;

    [SerializeField] TextMeshProUGUI helpText;

    [SerializeField] GameObject loadingIcon;
    [SerializeField] GameObject timer;

    [SerializeField] TextMeshProUGUI expansionTag;

    /// <summary>
    /// Parallel lists: players[i] is shown in the card slot whose child index is positions[i], so
    /// every add, remove and reshuffle has to update both together.
    /// </summary>
    List<PlayerInfo> players;
    List<int> positions;
    public bool AllowUndersizedRooms = true;
    /// <summary>
    /// CurrentDisplayPos is the index of the next free card slot, and TotalPlayerCount is the
    /// capacity set by Init_Menu; Init_Player refuses a player once the first reaches the second.
    /// </summary>
    int CurrentDisplayPos = 0;
    int TotalPlayerCount = 0;

    /// <summary>
    /// The state decides which toggles the host can use and which tooltip and help strings appear;
    /// GetPublicityState never returns friendsOnly_nocode, so that state is only reached when a
    /// caller passes it in directly.
    /// </summary>
    public enum PublicityState { quickplay, friendsOnly, friendsOnly_nocode, public_code }
    [SerializeField] Int_Reference roomType;

    /// <summary>
    /// Set by Init_Menu and by the two switch methods; UpdatePlayerCountUI reads it to choose
    /// between a host-started game and the quickplay auto start.
    /// </summary>
    PublicityState currentState;

    [SerializeField] Int_Reference gameType;
    [SerializeField] Int_Reference roomMaxPlayers;
    [SerializeField] Int_Reference isHost;
    [SerializeField] PlayerList_Reference playersInRoom;
    [SerializeField] IntList_Reference enabledExpansions;

    [SerializeField] String_Reference trialMusicTrack;

    public Sydavik_ClientSetup_Interface client;
    /// <summary>
    /// Player count seen on the previous UpdatePlayerCountUI call, used only to pick the enter or
    /// leave sound; it starts at 0, so the first call with anyone in the room plays the enter
    /// sound.
    /// </summary>
    int plCount;

    /// <summary>
    /// These listeners are kept in fields because StopListening in Close_Menu must receive the same
    /// delegate instances; a new lambda written there would not compare equal to these and would
    /// not unsubscribe anything.
    /// </summary>
    UnityAction<object> playerInfoAddedListener;
    UnityAction roomDetailsUpdatedListener;
    UnityAction lobbyCloseListener;

    /// <summary>
    /// Values 0 to 4 correspond to the children at indices 1 to 5 of expansionParent in Init_Menu,
    /// and GetExpansions produces them by casting list indices.
    /// </summary>
    public enum Expansions { EX0, EXI, EXII, EXIII, EXIV }

    private void OnEnable()
    {
        // Each reference is looked up by key every time the lobby is enabled, replacing whatever
        // was assigned in the Inspector.
        roomCodeRef = System_Scriptable_Data_Library.instance.Get_String("RoomCode");
        roomType = System_Scriptable_Data_Library.instance.Get_Int("RoomType");
        gameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
        roomMaxPlayers = System_Scriptable_Data_Library.instance.Get_Int("RoomMaxPlayers");
        isHost = System_Scriptable_Data_Library.instance.Get_Int("Player_Host");
        playersInRoom = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        enabledExpansions = System_Scriptable_Data_Library.instance.Get_Int_List("GameExpansions");
        trialMusicTrack = System_Scriptable_Data_Library.instance.Get_String("trialMusicTrack");

        // The opening animation starts before the lists exist and before Init_Menu, so the layout
        // is filled in while both canvases fade up from alpha 0.
        Open_Anim();
        players = new List<PlayerInfo>();
        positions = new List<int>();
        // This array is computed once and captured by the RoomDetailsUpdated lambda below, so
        // later room updates reuse it instead of rereading the expansion list.
        Expansions[] exp = GetExpansions();
        Init_Menu(roomMaxPlayers.value, Convert.ToBoolean(isHost.value), GetPublicityState(), exp);

        playerInfoAddedListener = (object player) => Init_Player((PlayerInfo)player);
        // `this != null` uses Unity's overloaded equality, which is false once the component is
        // destroyed, so an event arriving after Close_Menu has destroyed the object does nothing.
        roomDetailsUpdatedListener = () => { if(this != null) Init_Menu(roomMaxPlayers.value, Convert.ToBoolean(isHost.value), GetPublicityState(), exp); };
        lobbyCloseListener = () => { if(this != null) Close_Menu(); };

        EventManager.StartListening("ManyPlayerInfoAdded", ReinitializeFriendsList);
        EventManager.StartListening("PlayerInfoAdded", playerInfoAddedListener);
        EventManager.StartListening("PlayerLeftRoom", HandleLeavingPlayer);
        EventManager.StartListening("RoomDetailsUpdated", roomDetailsUpdatedListener);
        EventManager.StartListening("LobbyClose", lobbyCloseListener);

        leaveButton.GetComponent<Button>().onClick.AddListener(Sydavik_ClientSetup_Interface.instance.leaveRoom);

        // The ToLobby switch is sent only when the current music name lacks that substring; the
        // ToTrial switch is sent on every enable.
        if (!AudioControlSystem.GetCurrentlyPlayedMusicName().Contains("obby"))
        {
            AudioControlSystem.ParameterSwitchBoard("ToLobby");
        }
        AudioControlSystem.ParameterSwitchBoard("ToTrial");

        // The client is cached last; StartGame can still resolve it on its own if it is null at
        // that point.
        client = Sydavik_ClientSetup_Interface.instance;
    }

    private void HandleLeavingPlayer(object player)
    {
        // The payload must be a PlayerInfo whose id is a decimal integer string; it is parsed with
        // en-US culture and turned back into a string inside Remove_Player for matching, so a
        // non-numeric id throws FormatException here.
        PlayerInfo player_info = (PlayerInfo)player;
        Remove_Player(int.Parse(player_info.id, new CultureInfo("en-US"))); 
        // Only the host reruns Init_Menu after a departure, and unlike the RoomDetailsUpdated path
        // it rereads the expansion list.
        if(isHost.value == 1) Init_Menu(roomMaxPlayers.value, Convert.ToBoolean(isHost.value), GetPublicityState(), GetExpansions());
    }

    /// <summary>
    /// Builds the layout in order: host-only controls, one background and card slot per allowed
    /// player up to eight, tinted expansion badges and toggle visibility, then text through SetText
    /// and the start button and help text through UpdatePlayerCountUI. Slots and badge colours are
    /// only switched on here, never off, so a repeated call keeps whatever an earlier call enabled.
    /// </summary>
    public void Init_Menu(int playerTotal, bool isHost, PublicityState isPublic, Expansions[] enabled_expansions)
    {
        currentState = isPublic;
        // The host gets the toggles and privacy text switched on here; for a non-host they are
        // deactivated later in SetText.
        if (isHost) { privacyToggle.SetActive(true); matchmakingToggle.SetActive(true); privacyText.gameObject.SetActive(true); startButton.SetActive(true); inviteFriendsGroup.SetActive(true); }
        else
        {
            startButton.SetActive(false);
            inviteFriendsGroup.SetActive(false);
        }

        // Example: playerTotal 10 enables children 0 to 7, then at i = 8 logs the error and stops;
        // playerTotal 0 enables nothing.
        for(int i = 0; i < playerTotal; i++)
        {
            if(i > 7)
            {
                Debug.LogError("There cannot be more than 8 players");
                break;
            }
            playerBackgroundParents.transform.GetChild(i).gameObject.SetActive(true);
            playerObjectParents.transform.GetChild(i).gameObject.SetActive(true);
        }

        // This capacity is what Init_Player and AutoStartGame compare against, even when it is
        // above the eight slots that exist.
        TotalPlayerCount = playerTotal;
        CurrentDisplayPos = 0;

        //Add color expansions
        Color expansionColor;
        // The parsed hex colour tints both the badge image and its label for every enabled
        // expansion.
        ColorUtility.TryParseHtmlString("#E9C668", out expansionColor);
        for(int i = 0; i < enabled_expansions.Length; i++)
        {
            // Each value maps to child index value + 1 of expansionParent, so EXII tints child 3;
            // values outside the enum, which GetExpansions yields for a list longer than five,
            // match no case and are ignored.
            switch (enabled_expansions[i])
            {
                case Expansions.EX0:
                    expansionParent.transform.GetChild(1).GetChild(0).GetComponent<Image>().color = expansionColor;
                    expansionParent.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = expansionColor;
                    break;
                case Expansions.EXI:
                    expansionParent.transform.GetChild(2).GetChild(0).GetComponent<Image>().color = expansionColor;
                    expansionParent.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = expansionColor;
                    break;
                case Expansions.EXII:
                    expansionParent.transform.GetChild(3).GetChild(0).GetComponent<Image>().color = expansionColor;
                    expansionParent.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = expansionColor;
                    break;
                case Expansions.EXIII:
                    expansionParent.transform.GetChild(4).GetChild(0).GetComponent<Image>().color = expansionColor;
                    expansionParent.transform.GetChild(4).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = expansionColor;
                    break;
                case Expansions.EXIV:
                    expansionParent.transform.GetChild(5).GetChild(0).GetComponent<Image>().color = expansionColor;
                    expansionParent.transform.GetChild(5).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = expansionColor;
                    break;
            }
        }

        // Quickplay hides both toggles and the privacy text; every other state keeps them, and
        // public_code also sets the privacy toggle to its true side after a 0.05 second delay.
        if (isPublic != PublicityState.quickplay)
        {
            if(isPublic == PublicityState.public_code)
            {
                LeanTween.delayedCall(0.05f, () =>
                {
                    privacyToggle.GetComponent<UI_Menu_Trial_Toggle>().SetSide(true);
                });
            }
        }
        else
        {
            privacyToggle.SetActive(false);
            privacyText.gameObject.SetActive(false);
            matchmakingToggle.SetActive(false);
        }

        //Text setup
        Debug.Log(isPublic);
        // SetText has to run after the toggles are shown or hidden, because its host branch tweens
        // their CanvasGroups and its non-host branch deactivates them again.
        SetText(isPublic);

        // The count-dependent start button and help text come last because they read currentState,
        // which was set at the top.
        UpdatePlayerCountUI();
    }

    /// <summary>
    /// Fills the localised labels for a publicity state through Text_Resrouces and, for the host,
    /// fades the two toggles and locks or unlocks them; a non-host gets both toggles and the
    /// privacy text deactivated. Example: a host in friendsOnly sees LOBBY_FRIENDS, a privacy
    /// toggle at full alpha that takes input, and a matchmaking toggle faded to 0 that ignores
    /// clicks.
    /// </summary>
    public void SetText(PublicityState isPublic)
    {
        Text_Resrouces text = GetComponent<Text_Resrouces>();
        // Every state except friendsOnly_nocode shows the room code, and that state hides the
        // code's parent object. A non-host in friendsOnly gets no tooltip string, so
        // friendsTooltip keeps its earlier text.
        switch (isPublic)
        {
            case PublicityState.quickplay:
                Set_Room_Code();
                if(isHost.value == 1) text.Get_String("MenuStringTable", "LOBBY_EVERYONE", friendsTooltip);
                else text.Get_String("MenuStringTable", "LOBBY_TOOLTIP_FRIENDS", friendsTooltip);
                break;
            case PublicityState.friendsOnly:
                Set_Room_Code();
                if (isHost.value == 1) text.Get_String("MenuStringTable", "LOBBY_FRIENDS", friendsTooltip);
                break;
            case PublicityState.friendsOnly_nocode:
                roomCode.transform.parent.gameObject.SetActive(false);
                if (isHost.value == 1) text.Get_String("MenuStringTable", "LOBBY_FRIENDS", friendsTooltip);
                else text.Get_String("MenuStringTable", "LOBBY_TOOLTIP_FRIENDS", friendsTooltip);
                break;
            case PublicityState.public_code:
                Set_Room_Code();
                if(isHost.value == 1) text.Get_String("MenuStringTable", "LOBBY_EVERYONE", friendsTooltip);
                else text.Get_String("MenuStringTable", "LOBBY_TOOLTIP_ANYONE", friendsTooltip);
                break;
        }

        // Game types other than STANDARD and TAKEOVER leave the title unchanged.
        switch ((GAME_TYPE)gameType.value)
        {
            case GAME_TYPE.STANDARD:
                text.Get_String("MenuStringTable", "MENU_TRIAL_STANDARD_TITLE", gameTypeTitle);
                break;
            case GAME_TYPE.TAKEOVER:
                text.Get_String("MenuStringTable", "MENU_TRIAL_TAKEOVER_TITLE", gameTypeTitle);
                break;
        }

        text.Get_String("MenuStringTable", "LOBBY_LEAVE_BUTTON", leaveButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        text.Get_String("MenuStringTable", "LOBBY_START_BUTTON", startButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        // These labels are found by fixed child indices, so reordering the children of those
        // prefab objects breaks the lookups.
        text.Get_String("MenuStringTable", "LOBBY_INVITE_BUTTON", inviteFriendsGroup.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>());
        text.Get_String("MenuStringTable", "LOBBY_TEXT_EXPANSION", expansionTag);
        
        text.Get_String("MenuStringTable", "LOBBY_ROOMCODE_COPY", roomCode.transform.parent.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>());

        // Running alpha tweens on the toggles are cancelled first so an earlier state's fade
        // cannot keep running against the new target.
        LeanTween.cancel(privacyToggle);
        LeanTween.cancel(matchmakingToggle);
        //Editable and non editable UI
        if (isHost.value == 1)
        {
            switch (isPublic)
            {
                // Quickplay dims both toggles to half alpha but leaves their interactable and
                // raycast flags as an earlier state set them; Init_Menu has already deactivated
                // them in this state.
                case PublicityState.quickplay:
                    LeanTween.alphaCanvas(privacyToggle.GetComponent<CanvasGroup>(), .5f, 1).setEaseOutExpo();
                    LeanTween.alphaCanvas(matchmakingToggle.GetComponent<CanvasGroup>(), .5f, 1).setEaseOutExpo();
                    
                    text.Get_String("MenuStringTable", "LOBBY_TOGGLE_PUBLIC_TOOLTIP", privacyText);
                    break;
                // public_code locks the privacy toggle at half alpha and leaves matchmaking as the
                // only usable toggle, which leads to MatchmakingSwitch.
                case PublicityState.public_code:
                    LeanTween.alphaCanvas(privacyToggle.GetComponent<CanvasGroup>(), .5f, 1).setEaseOutExpo();
                    LeanTween.alphaCanvas(matchmakingToggle.GetComponent<CanvasGroup>(), 1f, 1).setEaseOutExpo();
                    
                    privacyToggle.GetComponent<CanvasGroup>().interactable = false;
                    privacyToggle.GetComponent<CanvasGroup>().blocksRaycasts = false;
                    matchmakingToggle.GetComponent<CanvasGroup>().interactable = true;
                    matchmakingToggle.GetComponent<CanvasGroup>().blocksRaycasts = true;

                    text.Get_String("MenuStringTable", "LOBBY_TOGGLE_PUBLIC_TOOLTIP", privacyText);
                    break;
                // Both friends states make the privacy toggle usable, which leads to PublicSwitch,
                // and fade out and block the matchmaking toggle.
                case PublicityState.friendsOnly:
                    LeanTween.alphaCanvas(privacyToggle.GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();
                    LeanTween.alphaCanvas(matchmakingToggle.GetComponent<CanvasGroup>(), 0, 1).setEaseOutExpo();

                    privacyToggle.GetComponent<CanvasGroup>().interactable = true;
                    privacyToggle.GetComponent<CanvasGroup>().blocksRaycasts = true;
                    matchmakingToggle.GetComponent<CanvasGroup>().interactable = false;
                    matchmakingToggle.GetComponent<CanvasGroup>().blocksRaycasts = false;
                    text.Get_String("MenuStringTable", "LOBBY_TOGGLE_TOOLTIP", privacyText);
                    break;
                case PublicityState.friendsOnly_nocode:
                    LeanTween.alphaCanvas(privacyToggle.GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();
                    LeanTween.alphaCanvas(matchmakingToggle.GetComponent<CanvasGroup>(), 0, 1).setEaseOutExpo();

                    privacyToggle.GetComponent<CanvasGroup>().interactable = true;
                    privacyToggle.GetComponent<CanvasGroup>().blocksRaycasts = true;
                    matchmakingToggle.GetComponent<CanvasGroup>().interactable = false;
                    matchmakingToggle.GetComponent<CanvasGroup>().blocksRaycasts = false;
                    text.Get_String("MenuStringTable", "LOBBY_TOGGLE_TOOLTIP", privacyText);
                    break;
            }
        }
        else
        {
            privacyToggle.SetActive(false);
            matchmakingToggle.SetActive(false);
            privacyText.gameObject.SetActive(false);
        }
    }

    public void Set_Room_Code()
    {
        // Copies the shared room code into the label; visibility of the code is handled in
        // SetText.
        roomCode.text = roomCodeRef.value;
    }

    /// <summary>
    /// Closes each displayed card, empties both lists and resets the slot counter, then rebuilds
    /// the cards from the shared player list in its own order, so the roster on screen ends up
    /// packed into slots from 0 upward.
    /// </summary>
    void ReinitializeFriendsList()
    {
        Debug.Log("Reinitializing friends list: " + players.Count);
        foreach (PlayerInfo player in players)
        {
            if (players.Contains(player))
            {
                int index = players.IndexOf(player);
                playerObjectParents.transform.GetChild(positions[index]).GetChild(0).GetComponent<UI_SmallPlayerProfile>().Close_Menu(false);
            }
        }
        players.Clear();
        positions.Clear();
        CurrentDisplayPos = 0;
        foreach (PlayerInfo player in playersInRoom.value)
        {
            Init_Player(player);
        }
    }

    //Adds a player to the lobby profile slot
    public void Init_Player(PlayerInfo info)
    {
        // Example: with TotalPlayerCount 4 and CurrentDisplayPos 4 the player is rejected and both
        // lists stay unchanged.
        if(CurrentDisplayPos >= TotalPlayerCount)
        {
            Debug.LogError("No more players can enter this room.");
            return;
        }
        players.Add(info);
        positions.Add(CurrentDisplayPos);
        playerObjectParents.transform.GetChild(CurrentDisplayPos).GetChild(0).GetComponent<UI_SmallPlayerProfile>().Show_Menu(info);
        // STANDARD shows the progress display and TAKEOVER hides it; other game types leave the
        // card's setting as it was.
        switch((GAME_TYPE) gameType.value)
        {
            case GAME_TYPE.STANDARD:
                playerObjectParents.transform.GetChild(CurrentDisplayPos).GetChild(0).GetComponent<UI_SmallPlayerProfile>().ShowProgress(true);
                break;
            case GAME_TYPE.TAKEOVER:
                playerObjectParents.transform.GetChild(CurrentDisplayPos).GetChild(0).GetComponent<UI_SmallPlayerProfile>().ShowProgress(false);
                break;
        }
        // The counter advances only after both lists and the card are updated; UpdatePlayerCountUI
        // then reads the shared room list, not players.Count.
        CurrentDisplayPos++;
        UpdatePlayerCountUI();
    }
    //Remove player from profile slot
    public void Remove_Player(int id)
    {
        // -1 marks that no matching player has been found yet.
        int remove_at = -1;
        for(int i = 0; i < players.Count; i++)
        {
            // Matching compares strings, so a stored id is found only when it has the same plain
            // integer form that int.ToString produces.
            if(players[i].id == id.ToString())
            {
                remove_at = positions[i];
                try
                {
                    playerObjectParents.transform.GetChild(positions[i]).GetChild(0).GetComponent<UI_SmallPlayerProfile>().Close_Menu(false);
                }
                catch(Exception e)
                {
                    // If closing the card throws, the error is logged and the method returns
                    // before either list is changed.
                    Debug.LogError("Error while trying to remove player at position " + i + ": " + e.Message);
                    return;
                }
            }
        }
        if (remove_at == -1)
        {
            Debug.LogWarning("Player to remove not found");
            return;
        }

        players.RemoveAt(remove_at);
        positions.RemoveAt(remove_at);
        // After a removal the counter drops by one, UpdatePlayerCountUI refreshes the sound and
        // start state, and ReshufflePlayerUI moves the remaining cards down to close the gap.
        CurrentDisplayPos--;
        UpdatePlayerCountUI();
        ReshufflePlayerUI();
    }

    /// <summary>
    /// Closes every occupied card first, so no card stays open in a slot that ends up unused, then
    /// gives player i slot i. Example: cards in slots 0 and 2 end up in slots 0 and 1, and slot 2
    /// stays closed.
    /// </summary>
    public void ReshufflePlayerUI()
    {
        for (int i = 0; i < players.Count; i++)
        {
            playerObjectParents.transform.GetChild(positions[i]).GetChild(0).GetComponent<UI_SmallPlayerProfile>().Close_Menu(false);
        }
        for (int i = 0; i < players.Count; i++)
        {
            positions[i] = i;
            Debug.Log("Show at " + i);
            playerObjectParents.transform.GetChild(positions[i]).GetChild(0).GetComponent<UI_SmallPlayerProfile>().Show_Menu(players[i]);
            switch ((GAME_TYPE)gameType.value)
            {
                case GAME_TYPE.STANDARD:
                    playerObjectParents.transform.GetChild(positions[i]).GetChild(0).GetComponent<UI_SmallPlayerProfile>().ShowProgress(true);
                    break;
                case GAME_TYPE.TAKEOVER:
                    playerObjectParents.transform.GetChild(positions[i]).GetChild(0).GetComponent<UI_SmallPlayerProfile>().ShowProgress(false);
                    break;
            }
        }
    }

    public void UpdatePlayerCountUI()
    {
        // Refreshes everything that depends on the current player count: the join or leave sound,
        // the matchmaking tooltip, the start button, the help text and the auto-start countdown.
        Text_Resrouces res = GetComponent<Text_Resrouces>();

        var playerMin = CheckPlayerMin();

        bool startActive = false;
        // The sound plays only when the shared count differs from the last call: a rise plays the
        // enter clip and a fall plays the leave clip.
        if (plCount != playersInRoom.value.Count)
        {
            if (plCount < playersInRoom.value.Count)
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_EnterLobby1", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            else
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_LeaveLobby1", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        plCount = playersInRoom.value.Count;
        // The start button is enabled only for a host outside quickplay with enough players; in
        // quickplay the game starts through the countdown instead.
        if (playerMin)
        {
            if (isHost.value == 1)
            {
                if (currentState == PublicityState.quickplay)
                {
                    res.Get_String("MenuStringTable", "LOBBY_MATCHMAKING_ENOUGH_PLAYERS", matchmakingTooltip, false);
                    startActive = false;
                }
                else
                {
                    res.Get_String("MenuStringTable", "LOBBY_HOST_ENOUGH_PLAYERS", matchmakingTooltip, false);
                    startActive = true;
                }
            }
            else
            {
                if (currentState == PublicityState.quickplay)
                    res.Get_String("MenuStringTable", "LOBBY_MATCHMAKING_ENOUGH_PLAYERS", matchmakingTooltip, false);
                else
                    res.Get_String("MenuStringTable", "LOBBY_PLAYER_ENOUGH_PLAYERS", matchmakingTooltip, false);
                startActive = false;
            }
        }
        else
        {
            if (currentState == PublicityState.quickplay)
                res.Get_String("MenuStringTable", "LOBBY_MATCHMAKING_NO_PLAYERS", matchmakingTooltip, false);
            else if (isHost.value == 1)
                res.Get_String("MenuStringTable", "LOBBY_HOST_NO_PLAYERS", matchmakingTooltip, false);
            else
                res.Get_String("MenuStringTable", "LOBBY_PLAYER_NO_PLAYERS", matchmakingTooltip, false);
        }
        // The start button stops taking input at the same time as it fades, so a faded-out button
        // cannot be clicked.
        if (startActive == false)
        {
            startButton.GetComponent<CanvasGroup>().interactable = false;
            startButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
            LeanTween.cancel(startButton);
            LeanTween.alphaCanvas(startButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        }
        else
        {
            startButton.GetComponent<CanvasGroup>().interactable = true;
            startButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
            LeanTween.cancel(startButton);
            LeanTween.alphaCanvas(startButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        }
        // In quickplay with enough players the countdown coroutine starts once, because the
        // AutoStart flag stops later calls from starting a second one.
        if (playerMin)
        {
            if (currentState != PublicityState.quickplay)
            {
                res.Get_String("MenuStringTable", "LOBBY_WAITING_START", helpText, false);
            }
            else
            {
                if (!AutoStart)
                {
                    AutoStart = true;
                    StartCoroutine(AutoStartGame());
                }
            }
        }
        else
        {
            if (currentState != PublicityState.quickplay)
                res.Get_String("MenuStringTable", "LOBBY_MATCHING", helpText, false);
            else
                res.Get_String("MenuStringTable", "LOBBY_WAITING", helpText, false);
        }

        // While no countdown runs, the loading icon is shown and the timer hidden and stopped;
        // during a countdown this block is skipped so the timer keeps running.
        if(!AutoStart)
        {
            LeanTween.cancel(loadingIcon);
            LeanTween.cancel(timer);
            LeanTween.alphaCanvas(loadingIcon.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
            LeanTween.alphaCanvas(timer.GetComponent<CanvasGroup>(), 0, .5f).setEaseOutExpo();

            timer.GetComponent<UI_Trial_Timer>().Stop_Timer();
        }
    }

    /// <summary>
    /// STANDARD needs three or more players in the shared list and TAKEOVER exactly two; any other
    /// game type never qualifies. Example: four players in TAKEOVER returns false.
    /// </summary>
    bool CheckPlayerMin()
    {
        switch((GAME_TYPE)gameType.value)
        {
            case GAME_TYPE.STANDARD:
                if (playersInRoom.value.Count >= 3)
                {
                    return true;
                }
                else return false;
            case GAME_TYPE.TAKEOVER:
                if(playersInRoom.value.Count == 2)
                {
                    return true;
                }
                else return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// AutoStart is true while the countdown coroutine is running and guards against starting it
    /// twice; waitTime is the countdown length in seconds; copyTween blocks overlapping copy
    /// feedback animations.
    /// </summary>
    bool AutoStart = false;
    public int waitTime = 3;
    bool copyTween = false;
    /// <summary>
    /// Counts down in real seconds while the room is not full, restarts the count whenever the
    /// player count changes, gives up if the count falls below the minimum, and starts the game if
    /// the minimum still holds at the end.
    /// </summary>
    public IEnumerator AutoStartGame()
    {
        AutoStart = true;
        int seconds = 0;
        var txt = this.GetComponent<Text_Resrouces>();
        // A full room skips both the countdown display and the loop, going straight to the final
        // minimum check and StartGame.
        if(playersInRoom.value.Count < TotalPlayerCount)
        {
            txt.Get_String("MenuStringTable", "LOBBY_WAITING_FILL", helpText, false);
            LeanTween.cancel(loadingIcon);
            LeanTween.cancel(timer);
            LeanTween.alphaCanvas(loadingIcon.GetComponent<CanvasGroup>(), 0, .5f).setEaseOutExpo();
            LeanTween.alphaCanvas(timer.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
            timer.GetComponent<UI_Trial_Timer>().Start_Timer(waitTime);
        }
        // oldPCount starts at 0, so the first pass restarts the timer for any non-empty room; each
        // later change in the count resets seconds and the timer, so the countdown measures time
        // since the last join or leave.
        int oldPCount = 0;
        while (playersInRoom.value.Count < TotalPlayerCount)
        {
            if(oldPCount != playersInRoom.value.Count)
            {
                oldPCount = playersInRoom.value.Count;
                seconds = 0;
                timer.GetComponent<UI_Trial_Timer>().Start_Timer(waitTime);
            }
            bool playerMin = CheckPlayerMin();
            // Falling below the minimum clears AutoStart, refreshes the UI and text, and leaves
            // the loop; the check after the loop then fails, so the game does not start.
            if (!playerMin)
            {
                AutoStart = false;
                UpdatePlayerCountUI();
                SetText(currentState);
                break;
            }
            // The exit check runs before each wait. With waitTime 3, seconds is 0, 1, 2 and 3
            // before the four waits and the loop ends when it reaches 4, about four real seconds
            // after the last count change.
            if (seconds > waitTime)
            {
                break;
            }
            // Realtime waits keep running when Time.timeScale is changed.
            yield return new WaitForSecondsRealtime(1);
            seconds++;
        }
        LeanTween.cancel(loadingIcon);
        LeanTween.cancel(timer);
        LeanTween.alphaCanvas(loadingIcon.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
        LeanTween.alphaCanvas(timer.GetComponent<CanvasGroup>(), 0, .5f).setEaseOutExpo();

        timer.GetComponent<UI_Trial_Timer>().Stop_Timer();
        // The minimum is checked again here because the room can change during the last wait.
        bool playerMin2 = CheckPlayerMin();
        if (playerMin2)
        {
            txt.Get_String("MenuStringTable", "LOBBY_STARTING", helpText, false);
            StartGame();
        }
    }
    public void StartGame()
    {
        // Only the host asks the client to start the room; on other players this call does
        // nothing.
        if(isHost.value == 1) 
        {
            if(client == null)
            {
                // If the cached client is null, the singleton is tried first and then a scene
                // search.
                client = Sydavik_ClientSetup_Interface.instance ?? UnityEngine.Object.FindObjectOfType<Sydavik_ClientSetup_Interface>();
            }
            client.startRoom();
        }
    }

    public void PublicSwitch()
    {
        // The local state is set first so UpdatePlayerCountUI and SetText use it, then the client
        // is asked for ROOM_TYPES.PRIVATE, which GetPublicityState maps back to public_code.
        currentState = PublicityState.public_code;
        UpdatePlayerCountUI();
        SetText(currentState);
        client.ChangeRoomState(ROOM_TYPES.PRIVATE);
    }

    public void MatchmakingSwitch()
    {
        // Same order as PublicSwitch; quickplay corresponds to ROOM_TYPES.PUBLIC, and with enough
        // players the UpdatePlayerCountUI call can start the auto-start countdown right away.
        currentState = PublicityState.quickplay;
        UpdatePlayerCountUI();
        SetText(currentState);
        client.ChangeRoomState(ROOM_TYPES.PUBLIC);
    }

    void Open_Anim()
    {
        // The panels start enlarged and transparent and tween to normal scale and full alpha in
        // 0.2 s, while the background settles from 1.2 over 5 s.
        backgroundParent.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.1f);
        uiParent.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.1f);
        background.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1.2f);
        backgroundParent.alpha = 0;
        uiParent.alpha = 0;
        LeanTween.alphaCanvas(uiParent, 1, .2f).setEaseOutExpo();
        LeanTween.alphaCanvas(backgroundParent, 1, .2f).setEaseOutExpo();
        LeanTween.scale(uiParent.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, .2f).setEaseOutExpo();
        LeanTween.scale(backgroundParent.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, .2f).setEaseOutExpo();
        LeanTween.scale(background.GetComponent<RectTransform>(), Vector3.one, 5f).setEaseOutExpo();
        //Background morph based on camera
        if (backgroundParent.GetComponent<Canvas>().worldCamera == null)
            backgroundParent.GetComponent<Canvas>().worldCamera = Camera.main;
        if (uiParent.GetComponent<Canvas>().worldCamera == null)
            uiParent.GetComponent<Canvas>().worldCamera = Camera.main;

        // The background height scales with the camera: at 1080 pixels high, detailScale is 1,
        // offset 221 and newCam 859, giving a height of 2577; at 720 pixels the offset is about
        // 147.3 and the height about 1718.
        float mainCam = Camera.main.pixelHeight;
        float detailScale = mainCam / 1080;
        float offset = 221 * detailScale;
        float newCam = mainCam - offset;

        backgroundImage.GetComponent<RectTransform>().sizeDelta = new Vector2(10000, newCam * 3);
    }

    public void Close_Menu()
    {
        // Input is blocked on the first two children at once, so nothing can be clicked during the
        // fade-out.
        gameObject.transform.GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        gameObject.transform.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;
        gameObject.transform.GetChild(1).GetComponent<CanvasGroup>().interactable = false;
        gameObject.transform.GetChild(1).GetComponent<CanvasGroup>().blocksRaycasts = false;

        // Running open tweens are cancelled so they cannot fight the closing fade and scale.
        LeanTween.cancel(backgroundParent.gameObject);
        LeanTween.cancel(uiParent.gameObject);
        LeanTween.cancel(backgroundParent.transform.GetChild(0).gameObject);
        LeanTween.cancel(uiParent.transform.GetChild(0).gameObject);

        LeanTween.alphaCanvas(backgroundParent, 0, .3f).setEaseOutExpo();
        LeanTween.alphaCanvas(uiParent, 0, .3f).setEaseOutExpo();
        LeanTween.scale(uiParent.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), .4f).setEaseOutExpo();
        LeanTween.scale(backgroundParent.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), .4f).setEaseOutExpo();
        // The object is destroyed after 0.45 s, once the 0.3 s fades and 0.4 s scales have
        // finished; the delayed call is attached to this gameObject.
        LeanTween.delayedCall(gameObject, .45f, ()=> { Destroy(this.gameObject); });

        // Each listener registered in OnEnable is removed with the same delegate instance, so room
        // events stop reaching this object before it is destroyed.
        EventManager.StopListening("ManyPlayerInfoAdded", ReinitializeFriendsList);
        EventManager.StopListening("PlayerInfoAdded", playerInfoAddedListener);
        EventManager.StopListening("PlayerLeftRoom", HandleLeavingPlayer);
        EventManager.StopListening("RoomDetailsUpdated", roomDetailsUpdatedListener);
        EventManager.StopListening("LobbyClose", lobbyCloseListener);
    }

    //Helpers

    public Expansions[] GetExpansions()
    {
        // Only entries equal to 2 count, and the list index becomes the enum value. Example: a
        // list of 2, 0, 2 yields EX0 and EXII.
        List<Expansions> exp = new List<Expansions>();
        for(int i = 0;  i < enabledExpansions.value.Count; i++)
        {
            if(enabledExpansions.value[i] == 2) //only activated expansions
            {
                exp.Add((Expansions)i);
            }
        }
        return exp.ToArray();
    }

    public PublicityState GetPublicityState()
    {
        // FRIENDS_ONLY, PRIVATE and PUBLIC map to friendsOnly, public_code and quickplay; any
        // other stored value falls through to public_code.
        switch((ROOM_TYPES) roomType.value)
        {
            case ROOM_TYPES.FRIENDS_ONLY:
                Debug.Log("Friends only");
                return PublicityState.friendsOnly;
            case ROOM_TYPES.PRIVATE:
                Debug.Log("Private");
                return PublicityState.public_code;
            case ROOM_TYPES.PUBLIC:
                Debug.Log("Public");
                return PublicityState.quickplay;
        }
        return PublicityState.public_code;
    }
    
    //Friends
    public async void OpenInviteFriends()
    {
        // The prefab is loaded asynchronously, then instantiated and opened in invite mode;
        // because the method is async void, callers cannot await it or observe its exceptions.
        GameObject friends_menu = Instantiate(await Resource_Master.Get_GameObject("UI_Friends"));
        friends_menu.GetComponent<UI_Friends_Menu>().Open_Invite_Friend(true);
    }

    public void CopyRoomCodeToClipboard()
    {
        // The code reaches the clipboard on every click, even when the feedback animation is
        // skipped.
        GUIUtility.systemCopyBuffer = roomCodeRef.value;
        // While the 1.5 s feedback runs (0.5 s in, hold until 1 s, 0.5 s out), further clicks copy
        // again but do not restart it; the flag is cleared only by the last delayed call.
        if(!copyTween)
        {
            copyTween = true;
            try
            {
                roomCode.transform.parent.GetChild(1).GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.cancel(roomCode.transform.parent.GetChild(1).gameObject);
                roomCode.transform.parent.GetChild(1).GetComponent<RectTransform>().localScale = new Vector3(1.05f, 1.05f, 1.05f);
                LeanTween.scale(roomCode.transform.parent.GetChild(1).gameObject, Vector3.one, .5f).setEaseOutExpo();
                LeanTween.alphaCanvas(roomCode.transform.parent.GetChild(1).GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
                LeanTween.delayedCall(roomCode.transform.parent.GetChild(1).gameObject, 1, () =>
                {
                    LeanTween.scale(roomCode.transform.parent.GetChild(1).gameObject, new Vector3(.95f, .95f, .95f), .5f).setEaseOutExpo();
                    LeanTween.alphaCanvas(roomCode.transform.parent.GetChild(1).GetComponent<CanvasGroup>(), 0, .5f).setEaseOutExpo();
                    LeanTween.delayedCall(roomCode.transform.parent.GetChild(1).gameObject, .5f, () =>
                    {
                        copyTween = false;
                    });
                });
            }
            catch
            {
                // If anything in the first popup sequence throws, the same animation runs on the
                // third child instead.
                roomCode.transform.parent.GetChild(2).GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.cancel(roomCode.transform.parent.GetChild(2).gameObject);
                roomCode.transform.parent.GetChild(2).GetComponent<RectTransform>().localScale = new Vector3(1.05f, 1.05f, 1.05f);
                LeanTween.scale(roomCode.transform.parent.GetChild(2).gameObject, Vector3.one, .5f).setEaseOutExpo();
                LeanTween.alphaCanvas(roomCode.transform.parent.GetChild(2).GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
                LeanTween.delayedCall(roomCode.transform.parent.GetChild(2).gameObject, 1, () =>
                {
                    LeanTween.scale(roomCode.transform.parent.GetChild(2).gameObject, new Vector3(.95f, .95f, .95f), .5f).setEaseOutExpo();
                    LeanTween.alphaCanvas(roomCode.transform.parent.GetChild(2).GetComponent<CanvasGroup>(), 0, .5f).setEaseOutExpo();
                    LeanTween.delayedCall(roomCode.transform.parent.GetChild(2).gameObject, .5f, () =>
                    {
                        copyTween = false;
                    });
                });
            }
        }
    }
}
