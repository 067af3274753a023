/*
 * Fills a small player card from either a cached friend entry or a PlayerInfo record, then sets
 * its online marker, action buttons and background from a profileState value. Each Show_Menu call
 * restarts the card's fade-and-shrink intro, clears runtime button listeners, stores the caller's
 * callbacks in A and B, and wires them to whichever button the state activates. The icon is loaded
 * asynchronously through Resource_Master and faded in once its task finishes. Afterwards callers
 * may run SwapProgress to alternate the level and rank labels until Close_Menu clears the run
 * flag, or use ShowProgress, ShowTick and ShowCross for one-off crossfades.
 */
using Coffee.UIExtensions;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Methods fetch a CanvasGroup, RectTransform, Image, Text_Resrouces and System_Rewards from this
/// same GameObject with GetComponent, and playerLevel and playerRank each need their own
/// CanvasGroup for the label fades.
/// </summary>
public class UI_SmallPlayerProfile : MonoBehaviour
{
    [SerializeField] private Image profileImg = null;
    [SerializeField] private TextMeshProUGUI playerName = null;
    [SerializeField] private TextMeshProUGUI playerTitle = null;
    [SerializeField] private TextMeshProUGUI playerLevel = null;
    [SerializeField] private TextMeshProUGUI playerRank = null;
    [SerializeField] private GameObject isPlayerOutline = null;

    [SerializeField] private CanvasGroup onlineNotification = null;
    [SerializeField] private CanvasGroup tick = null;
    [SerializeField] private CanvasGroup cross = null;

    [SerializeField] private GameObject joinGameButton = null;
    [SerializeField] private GameObject addDenyFriendButtonGroup = null;
    [SerializeField] private GameObject pendingNoticeText = null;
    [SerializeField] private GameObject sendRequestButton = null;
    [SerializeField] private GameObject removeFriendButton = null;

    [SerializeField] private FriendsList_Reference friendsList = null;
    /// <summary>
    /// Fetched from the data library on every Show_Menu call and compared with playerID to decide
    /// whether the outline marking the local player is shown.
    /// </summary>
    Int_Reference dataBaseID;
    public PacketMaker packetMaker;

    /// <summary>
    /// The Show_Menu switches map these states to the online marker and the action object to
    /// activate; Invite_Friend has no case there, so passing it changes neither.
    /// </summary>
    public enum profileState
    {
        Normal,
        Friends_Online,
        Friends_Online_Join,
        Friends_Offline,
        Friends_Recieve_Request,
        Friend_Pending_Request,
        Friend_Send_Request,
        Remove_Friend,
        Friends_Online_Invite,
        Invite_Friend,
        // The names the friends menu and the victory screen use for the states above.
        Friends_InGame = Friends_Online_Invite,
        Friend_Accept_Request = Friend_Pending_Request,
        Friend_List = Normal,
        Friend_Remove = Remove_Friend
    }

    /// <summary>
    /// Starts at -1 and is set from the argument in the first overload or parsed from PlayerInfo.id
    /// in the second.
    /// </summary>
    int playerID = -1;

    /// <summary>
    /// Callbacks from the last Show_Menu call: A drives the single action button or Accept, B only
    /// the Deny button of the request group.
    /// </summary>
    UnityEngine.Events.UnityAction A;
    UnityEngine.Events.UnityAction B;
    /// <summary>
    /// Last entry matched by id in the friend list; it persists between calls.
    /// </summary>
    FriendInfo friend;

    /// <summary>
    /// Loop flag for SwapProgress, set only at the end of the FriendInfo overload of Show_Menu and
    /// cleared by Close_Menu.
    /// </summary>
    bool run = false;

    /// <summary>
    /// Looks the player up by id in listOverride when given, otherwise in the shared friends list,
    /// and takes name, title, rank and level from that entry. side picks the background colour and
    /// is passed straight to Set_Profile as isGod, so false shifts the icon index by one.
    /// </summary>
    public void Show_Menu(int playerID, UI_SmallPlayerProfile.profileState state, bool side, UnityEngine.Events.UnityAction ButtonAction, UnityEngine.Events.UnityAction ButtonActionB = null, List<FriendInfo> listOverride = null)
    {
        dataBaseID = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        friendsList = System_Scriptable_Data_Library.instance.friendsList;

        ClearButtonListeners();

        // Stops a fade or scale left over from an earlier show or close, which would otherwise
        // fight the intro tweens started below.
        LeanTween.cancel(gameObject);

        gameObject.GetComponent<CanvasGroup>().alpha = 0;

        // The card starts at 110% scale and zero alpha and settles to normal size, fully opaque,
        // over half a second.
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(),Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

        this.playerID = playerID;
        A = ButtonAction;
        B = ButtonActionB;


        if (dataBaseID.value == this.playerID)
        {
            isPlayerOutline.SetActive(true);
        }
        else
        {
            isPlayerOutline.SetActive(false);


        }



        // A failed lookup or missing field is logged instead of thrown, so the state switch and
        // background below still run. If no entry matches, friend keeps the value from an earlier
        // call; if it was never set, reading username throws and is logged here.
        try
        {
            foreach (var player in listOverride != null ? listOverride : friendsList.value)
            {
                if (player.id == playerID)
                {
                    friend = player;
                    break;
                }
            }






            playerName.text = friend.username;
            GetComponent<Text_Resrouces>().Get_String("TitleText", friend.title, playerTitle);


            playerRank.text = friend.rank;
            // Experience is first turned into a level by System_Rewards.Get_Level and only then
            // formatted.
            playerLevel.text = GetComponent<System_Rewards>().Get_Level_String(System_Rewards.Get_Level(friend.exp));

            
        }
        catch (System.Exception e)
        {

            Debug.LogException(e);
        }

        // Show_Menu only activates action objects and never deactivates them, so a reused card
        // keeps buttons from its previous state unless HideButtons runs first. States with no
        // onlineNotification assignment keep the marker's previous alpha.
        switch (state)
        {
            case profileState.Normal:

                onlineNotification.alpha = 0f;

                break;
            case profileState.Friends_Online:

                onlineNotification.alpha = 1f;
                Color createGameOnline;
                ColorUtility.TryParseHtmlString("#6FD97E", out createGameOnline);
                onlineNotification.GetComponent<Image>().color = createGameOnline;

                break;
            case profileState.Friends_Online_Join:

                onlineNotification.alpha = 1f;
                Color onlineJoin;
                ColorUtility.TryParseHtmlString("#6FD97E", out onlineJoin);
                onlineNotification.GetComponent<Image>().color = onlineJoin;

                
                {
                    joinGameButton.SetActive(true);
                    Button b = joinGameButton.GetComponent<Button>();
                    // AddListener adds to the button's existing listeners; Show_Menu clears the
                    // runtime listeners of every action button first, so reusing this card does
                    // not stack callbacks.
                    b.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_JOIN", joinGameButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }


                break; 
            // Shares joinGameButton with the join state and only swaps its label to BUTTON_INVITE,
            // so A alone decides what a click does.
            case profileState.Friends_Online_Invite:

                onlineNotification.alpha = 1f;
                Color onlineInvite;
                ColorUtility.TryParseHtmlString("#6FD97E", out onlineInvite);
                onlineNotification.GetComponent<Image>().color = onlineInvite;

                joinGameButton.SetActive(true);
                {
                    
                    Button b = joinGameButton.GetComponent<Button>();
                    b.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_INVITE", joinGameButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());


                }


                break;
            case profileState.Friends_Offline:
                onlineNotification.alpha = 1f;
                Color offline;
                ColorUtility.TryParseHtmlString("#404040", out offline);
                onlineNotification.GetComponent<Image>().color = offline;

                break;
            // Child 0 of the group is Accept and receives A, child 1 is Deny and receives B;
            // ClearButtonListeners relies on the same child order.
            case profileState.Friends_Recieve_Request:

                addDenyFriendButtonGroup.SetActive(true);
                {
                    Button a = addDenyFriendButtonGroup.transform.GetChild(0).GetComponent<Button>();
                    Button b = addDenyFriendButtonGroup.transform.GetChild(1).GetComponent<Button>();
                    a.onClick.AddListener(A);
                    b.onClick.AddListener(B);

                    
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_ACCEPT", addDenyFriendButtonGroup.transform.GetChild(0).transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_DENY", addDenyFriendButtonGroup.transform.GetChild(1).transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }

                break;
            case profileState.Friend_Pending_Request:
                
                // The notice has no button, so A and B are stored but not wired in this state.
                pendingNoticeText.SetActive(true);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "TITLE_PENDING", pendingNoticeText.GetComponentInChildren<TextMeshProUGUI>());
                break;
            case profileState.Friend_Send_Request:
                sendRequestButton.SetActive(true);

                {
                    
                    Button a = sendRequestButton.GetComponent<Button>();
                    a.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_REQUEST_FRIEND", sendRequestButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }




                break;

            case profileState.Remove_Friend:
                removeFriendButton.SetActive(true);

                {

                    Button a = removeFriendButton.GetComponent<Button>();
                    a.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_REMOVE_FRIEND", removeFriendButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }




                break;
        }

        //Background
        if (side)
        {
            Color darkPlayer;
            ColorUtility.TryParseHtmlString("#230000", out darkPlayer);
            gameObject.GetComponent<Image>().color = darkPlayer;
        }
        else
        {
            Color lightPlayer;
            ColorUtility.TryParseHtmlString("#301D36", out lightPlayer);
            gameObject.GetComponent<Image>().color = lightPlayer;
        }

        //Icon
        if (side)
        {
            Set_Profile(friend.icon, true);
        }
        else
        {
            Set_Profile(friend.icon, false);
        }

        // Set last, so a SwapProgress loop started after this call keeps alternating.
        run = true;
    }

    /// <summary>
    /// Builds the card from a PlayerInfo instead of the friend list. Both the background and the
    /// isGod flag come from !player._Dark_DO_NOT_USE, level and rank are filled through SetLevel
    /// and SetRank at the end, and unlike the other overload this one does not set run.
    /// </summary>
    public void Show_Menu(PlayerInfo player, profileState state = profileState.Normal, UnityEngine.Events.UnityAction ButtonAction = null, UnityEngine.Events.UnityAction ButtonActionB = null, List<FriendInfo> listOverride = null)
    {
        dataBaseID = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        friendsList = System_Scriptable_Data_Library.instance.friendsList;


        LeanTween.cancel(gameObject);

        gameObject.GetComponent<CanvasGroup>().alpha = 0;

        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

        // A fixed en-US culture keeps the parse independent of the device locale.
        playerID = int.Parse(player.id, new CultureInfo("en-US"));
        ClearButtonListeners();
        A = ButtonAction;
        B = ButtonActionB;

        playerName.text = player.name;

        if (dataBaseID.value == playerID)
        {
            isPlayerOutline.SetActive(true);
        }
        else
        {

            isPlayerOutline.SetActive(false);

        }

        try
        {
            playerName.text = player.name;
            GetComponent<Text_Resrouces>().Get_String("TitleText", player.title, playerTitle);
            // Overwritten by SetLevel at the end of the method with the level computed from
            // player.EXP.
            playerLevel.text = "Level "+ player.Rank.ToString();
        }
        catch (System.Exception e)
        {

            Debug.LogException(e);
        }

        switch (state)
        {
            case profileState.Normal:

                onlineNotification.alpha = 0f;

                break;
            case profileState.Friends_Online:

                onlineNotification.alpha = 1f;
                Color createGameOnline;
                ColorUtility.TryParseHtmlString("#6FD97E", out createGameOnline);
                onlineNotification.GetComponent<Image>().color = createGameOnline;

                break;
            case profileState.Friends_Online_Join:

                onlineNotification.alpha = 1f;
                Color onlineJoin;
                ColorUtility.TryParseHtmlString("#6FD97E", out onlineJoin);
                onlineNotification.GetComponent<Image>().color = onlineJoin;

                joinGameButton.SetActive(true);
                {
                    
                    Button b = joinGameButton.GetComponent<Button>();
                    b.onClick.AddListener(A);

                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_JOIN", joinGameButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }


                break;
            case profileState.Friends_Online_Invite:

                onlineNotification.alpha = 1f;
                Color onlineInvite;
                ColorUtility.TryParseHtmlString("#6FD97E", out onlineInvite);
                onlineNotification.GetComponent<Image>().color = onlineInvite;

                joinGameButton.SetActive(true);
                {
                    
                    Button b = joinGameButton.GetComponent<Button>();
                    b.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_INVITE", joinGameButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }


                break;
            case profileState.Friends_Offline:
                onlineNotification.alpha = 1f;
                Color offline;
                ColorUtility.TryParseHtmlString("#404040", out offline);
                onlineNotification.GetComponent<Image>().color = offline;

                break;
            case profileState.Friends_Recieve_Request:

                addDenyFriendButtonGroup.SetActive(true);
                {
                    Button a = addDenyFriendButtonGroup.transform.GetChild(0).GetComponent<Button>();
                    Button b = addDenyFriendButtonGroup.transform.GetChild(1).GetComponent<Button>();
                    a.onClick.AddListener(A);
                    b.onClick.AddListener(B);



                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_ACCEPT", addDenyFriendButtonGroup.transform.GetChild(0).transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_DENY", addDenyFriendButtonGroup.transform.GetChild(1).transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                }

                break;
            case profileState.Friend_Pending_Request:
                pendingNoticeText.SetActive(true);
                // Here the text component is read from pendingNoticeText itself, whereas the
                // FriendInfo overload searches its children.
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "TITLE_PENDING", pendingNoticeText.GetComponent<TextMeshProUGUI>());

                break;
            case profileState.Friend_Send_Request:

                sendRequestButton.SetActive(true);

                {
                    
                    Button a = sendRequestButton.GetComponent<Button>();
                    a.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_REQUEST_FRIEND", sendRequestButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }




                break;
            case profileState.Remove_Friend:
                removeFriendButton.SetActive(true);

                {

                    Button a = removeFriendButton.GetComponent<Button>();
                    a.onClick.AddListener(A);
                    GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_REMOVE_FRIEND", removeFriendButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                }




                break;
        }

        //Background
        if (!player._Dark_DO_NOT_USE)
        {
            Color darkPlayer;
            ColorUtility.TryParseHtmlString("#230000", out darkPlayer);
            gameObject.GetComponent<Image>().color = darkPlayer;
        }
        else
        {
            Color lightPlayer;
            ColorUtility.TryParseHtmlString("#301D36", out lightPlayer);
            gameObject.GetComponent<Image>().color = lightPlayer;
        }

        // Uses the same flag that picked the background, so the #230000 background pairs with the
        // unshifted icon index.
        Set_Profile(player.Icon,  !player._Dark_DO_NOT_USE);

        SetLevel(System_Rewards.Get_Level(player.EXP));
        SetRank(player.Rank);
    }

    /// <summary>
    /// Rebuilds the icon key by adding one to its middle underscore-separated number when isGod is
    /// false: "120003_105_004" becomes "120003_106_004" and is kept as is when isGod is true. The
    /// number goes through int, so leading zeros are lost ("005" becomes "6"), and any parts after
    /// the third are dropped.
    /// </summary>
    public void Set_Profile(string currentProfile, bool isGod)
    {
        //120003_105_004
        string[] splitName = currentProfile.Split('_');
        int newNum = int.Parse(splitName[1], new CultureInfo("en-US"));
        if (isGod == false)
        {
            newNum += 1;
        }
        string tempName = splitName[0] + "_" + newNum + "_" + splitName[2];


        
        StartCoroutine(Set_Image(tempName));
    }

    /// <summary>
    /// Blacks out the icon while the Get_Graphic task runs, polling IsCompleted once per frame
    /// instead of blocking, then tweens the tint from black to white over 0.1 s. The sprite is
    /// assigned as that tween starts, so the new image fades in from black.
    /// </summary>
    IEnumerator Set_Image(string imgToLoad)
    {
        Task<Sprite> imgReq = Resource_Master.Get_Graphic(imgToLoad);

        



        profileImg.GetComponent<Image>().color = Color.black;


            while (!imgReq.IsCompleted)
            {
                yield return null;
            }


        

        LeanTween.value(profileImg.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            profileImg.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();

        profileImg.GetComponent<Image>().sprite = imgReq.Result;
    }

    /// <summary>
    /// Fades the whole card out in 0.2 s and, when destroyOnComplete is true, destroys its
    /// GameObject once the fade ends. Clearing run stops SwapProgress at its next check, after its
    /// current five-second wait. Nulling A and B does not detach delegates already on the buttons;
    /// the next Show_Menu clears those.
    /// </summary>
    public void Close_Menu(bool destroyOnComplete)
    {
        



        A = null;
        B = null;

        run = false;

        // Cancelling the label tweens first keeps a running swap fade from overriding these
        // fade-outs.
        LeanTween.cancel(playerRank.gameObject);
        LeanTween.cancel(playerLevel.gameObject);

        LeanTween.alphaCanvas(playerLevel.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(playerRank.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();

        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo().setDestroyOnComplete(destroyOnComplete);
    }

    /// <summary>
    /// The argument is already a level: both callers pass System_Rewards.Get_Level(exp), and this
    /// only formats it.
    /// </summary>
    public void SetLevel(int exp)
    {
        playerLevel.text = gameObject.GetComponent<System_Rewards>().Get_Level_String(exp);
    }

    /// <summary>
    /// Converts an elo value to a rank through System_Rewards.GetRank and writes that rank's
    /// display string.
    /// </summary>
    public void SetRank(int elo)
    {
        playerRank.text = gameObject.GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(elo));
    }

    /// <summary>
    /// Crossfades the two labels: true shows level and hides rank, false the reverse. Cancelling
    /// both first keeps an earlier fade from finishing after this one.
    /// </summary>
    public void ShowProgress(bool level)
    {
        LeanTween.cancel(playerLevel.gameObject);
        LeanTween.cancel(playerRank.gameObject);

        if(level)
        {
            LeanTween.alphaCanvas(playerLevel.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(playerRank.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.alphaCanvas(playerLevel.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(playerRank.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        }
    }

    /// <summary>
    /// Must be started by the caller with StartCoroutine; it shows rank first, then toggles every
    /// five seconds (rank, level, rank...) while run is true. If run is false when it starts, it
    /// exits without any fade.
    /// </summary>
    public IEnumerator SwapProgress()
    {
        bool rankShown = false;

        while(run == true)
        {
            LeanTween.cancel(playerRank.gameObject);
            LeanTween.cancel(playerLevel.gameObject);

            if(rankShown)
            {
                rankShown = false;
                LeanTween.alphaCanvas(playerRank.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(playerLevel.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            }
            else
            {
                rankShown = true;
                LeanTween.alphaCanvas(playerRank.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(playerLevel.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
            }
            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Shows the tick and hides the cross with a half-second crossfade and plays the enter-lobby
    /// clip; ShowCross does the reverse with the leave clip.
    /// </summary>
    public void ShowTick()
    {
        LeanTween.cancel(tick.gameObject);
        LeanTween.cancel(cross.gameObject);

        LeanTween.alphaCanvas(tick, 1f, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(cross, 0f, 0.5f).setEaseOutExpo();

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_EnterLobby1");
    }

    public void ShowCross()
    {
        LeanTween.cancel(tick.gameObject);
        LeanTween.cancel(cross.gameObject);

        LeanTween.alphaCanvas(tick, 0f, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(cross, 1f, 0.5f).setEaseOutExpo();

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_LeaveLobby1");
    }

    /// <summary>
    /// Deactivates every action object Show_Menu can enable, so a card can be reused for a
    /// different state.
    /// </summary>
    public void HideButtons()
    {
        joinGameButton.SetActive(false);
        addDenyFriendButtonGroup.SetActive(false);
        pendingNoticeText.SetActive(false);
        sendRequestButton.SetActive(false);
        removeFriendButton.SetActive(false);
    }

    /// <summary>
    /// RemoveAllListeners drops only listeners added at runtime, not ones set in the inspector.
    /// Child indices 0 and 1 must match the Accept and Deny order used when wiring.
    /// </summary>
    private void ClearButtonListeners()
    {
        joinGameButton.GetComponent<Button>().onClick.RemoveAllListeners();
        addDenyFriendButtonGroup.transform.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        addDenyFriendButtonGroup.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
        sendRequestButton.GetComponent<Button>().onClick.RemoveAllListeners();
        removeFriendButton.GetComponent<Button>().onClick.RemoveAllListeners();
    }


    /// <summary>
    /// Blocks further presses: the button becomes non-interactable, loses its runtime listeners and
    /// fades to zero alpha, while its GameObject stays active until HideButtons.
    /// </summary>
    public void DisableSendRequestButton()
    {
            Button a = sendRequestButton.GetComponent<Button>();
            a.interactable = false;
            a.onClick.RemoveAllListeners();
            LeanTween.alphaCanvas(sendRequestButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }
}
