/*
 * Drives a friends menu with five views (friend list, requests, add-by-search, remove, invite),
 * each built as a column of profile rows from shared friend and search lists. Each Open_* method
 * sets menu_state and calls Populate_Menu, which fades every panel out and then keeps only the
 * panel the new view needs. The list and invite views wait for FriendsListManager to call
 * FriendsListUpdate; the request and remove views read friendsList directly, and search results
 * arrive through SearchCallback. Populate_Player_List sorts ids and builds rows ten at a time
 * through InstantiateFriend, whose row buttons call FriendsListManager and reopen a view.
 * Display_Notice shows short-lived notices on a separate stack.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Options;

public class UI_Friends_Menu : MonoBehaviour
{
    /// <summary>
    /// Views the menu can show. The copy in menu_state decides which panel Populate_Menu keeps and
    /// which profile state and row actions InstantiateFriend gives each row.
    /// </summary>
    public enum state
    {
        list,
        friend_request,
        add_friend,
        remove_friend,
        invite_friend,
    }

    [SerializeField] private CanvasGroup backgroundShadow;
    [SerializeField] private RectTransform trayParent;
    [SerializeField] private GameObject contentParent;

    [SerializeField] private GameObject buttonRequests;
    [SerializeField] private CanvasGroup newRequestLight;

    [SerializeField] private GameObject PlayerOnlineParent;
    [SerializeField] private GameObject PlayerOnlineGroup;
    [SerializeField] private GameObject PlayerRequestParent;
    [SerializeField] private GameObject PlayerRequestGroup;
    [SerializeField] private GameObject AddFriendParent;
    [SerializeField] private GameObject AddFriendGroup;

    [SerializeField] private GameObject buttonBottomGroup;
    [SerializeField] private GameObject buttonAddFriend;
    [SerializeField] private GameObject buttonRemoveFriend;
    [SerializeField] private GameObject buttonClose;

    [SerializeField] private TextMeshProUGUI menuTitle;
    [SerializeField] private GameObject inputBlocker;

    [SerializeField] private GameObject loadingComponent;

    [SerializeField] private TMP_InputField searchField;
    [SerializeField] private Button searchButton;

    public RectTransform noticeParent;
    public GameObject noticeSample;


    /// <summary>
    /// Notices that are visible or still fading out, oldest first. Entries are removed only in the
    /// fade-out completion callbacks inside Display_Notice.
    /// </summary>
    private List<GameObject> noticesShown = new List<GameObject>();

    public enum noticeType
    {
        inviteSent, // successful invite with no message
        manualDecline, // having to manually decline and an invitation
        inGameDecline,
        error,
        autoDecline, // invitation automatically declined by system
        accept, // accept invidation
    }

    /// <summary>
    /// While true, Display_Notice re-queues itself every 0.1 s instead of building a notice.
    /// </summary>
    private bool noticeOpening;

    [SerializeField] private GameObject smallPlayerProfile;

    /// <summary>
    /// Binds the shared list references before Open_Panel runs, because Open_Panel goes on to
    /// populate rows and InstantiateFriend reads friendsList through GetFriend. The canvas uses the
    /// control bar's camera when that singleton exists, and the main camera otherwise.
    /// </summary>
    void Awake()
    {
        friendsList = System_Scriptable_Data_Library.instance.friendsList;
        friendSearchList = System_Scriptable_Data_Library.instance.friendSearchList;
        playersInRoom = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        Open_Panel(false);

        // FriendsListManager reports refreshed friend data through this event. That data is how
        // the list and invite views get their rows.
        GetComponent<FriendsListManager>().refreshCallbackEvent.AddListener(FriendsListUpdate);

        if (ControlBarRemaster.instance != null)
        {
            GetComponent<Canvas>().worldCamera = ControlBarRemaster.instance.gameObject.GetComponent<Camera>();
        }
        else
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        // Clears the UI selection so no leftover control stays highlighted when the menu appears.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
    }

    [SerializeField] FriendsListManager friendsListManager;

    /// <summary>
    /// Keeps only mutual friends and rebuilds PlayerOnlineGroup with them. It does this whatever
    /// the current view is, so InstantiateFriend's per-state rules follow menu_state at the moment
    /// the refresh arrives.
    /// </summary>
    void FriendsListUpdate(List<FriendInfo> newList)
    {
        int[] friendPlayers = newList.Where(player => player.relation == FRIEND_LIST_STATUS.MUTUAL_FRIENDS).Select(player => player.id).ToArray();
        Populate_Player_List(PlayerOnlineGroup, friendPlayers);
    }

    /// <summary>
    /// friendsList holds the relations used for the request, remove and invite views.
    /// friendSearchList holds the last search results. GetFriend checks both lists in that order.
    /// </summary>
    [SerializeField] FriendsList_Reference friendsList;
    [SerializeField] FriendsList_Reference friendSearchList;
    [SerializeField] PlayerList_Reference playersInRoom;

    private state menu_state;
    private bool canInvite;

    /// <summary>
    /// Index into currentlyDisplayedPlayers one past the last row handled. InstantiateFriend and
    /// the padding loops advance it, and Populate_Player_List resets it to 0.
    /// </summary>
    private int listEndPos;
    private int[] currentlyDisplayedPlayers;
    private GameObject currentGroup;

    /// <summary>
    /// Plays the opening animation, loads the localized button labels, then always starts on the
    /// list view. Child 0 scales from 1.1 to 1 over 0.2 s while the whole canvas fades in over 0.3
    /// s. The tray slides from x = 400 to 0, and the content fades in only after a 0.2 s delay, so
    /// it appears once the tray is mostly in place.
    /// </summary>
    public void Open_Panel(bool canInvite)
    {
        // Cancelling first lets a reopen during a running animation restart from the reset values
        // instead of mixing two tweens.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(gameObject.transform.GetChild(0).gameObject);
        this.gameObject.GetComponent<CanvasGroup>().alpha = 0;
        gameObject.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        LeanTween.scale(gameObject.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();

        LeanTween.cancel(trayParent);
        trayParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(trayParent.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutQuad();
        trayParent.anchoredPosition = new Vector2(400, 0);
        LeanTween.moveX(trayParent, 0, 0.3f).setEaseOutExpo();

        LeanTween.cancel(contentParent);
        contentParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.delayedCall(0.2f, () =>
        {
            LeanTween.alphaCanvas(contentParent.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        });

        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_REQUESTS", buttonRequests.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_ADD_FRIEND", buttonAddFriend.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_REMOVE_FRIEND", buttonRemoveFriend.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BUTTON_SEARCH", searchButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        // Child index 2 of AddFriendParent is the label that receives the search heading.
        // Reordering that prefab's children would retarget this text.
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "USER_SEARCH", AddFriendParent.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
        menu_state = state.list;
        this.canInvite = canInvite;
        Populate_Menu(menu_state);
    }

    /// <summary>
    /// Every view change passes through here. It raises the input blocker and an empty loading
    /// label, clears all three row groups, and fades out all panels and buttons over 0.2 s. It then
    /// schedules each of them to be deactivated, with the delayed call keyed to that same object.
    /// The switch below then cancels the tweens on the objects the new view keeps, which removes
    /// both their fade-out and their pending SetActive(false) before fading them back in.
    /// </summary>
    private void Populate_Menu(state newState)
    {
        inputBlocker.SetActive(true);
        loadingComponent.SetActive(true);
        LeanTween.cancel(inputBlocker);
        LeanTween.cancel(loadingComponent);
        // Child 1 of loadingComponent is its message text. It is blanked here so an earlier empty
        // or failed message does not show during loading.
        loadingComponent.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "";

        inputBlocker.GetComponent<CanvasGroup>().alpha = 0;
        loadingComponent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(inputBlocker.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(loadingComponent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

        // Panels are activated before fading so the tweens and later deactivation have a visible
        // object to act on. Those whose delayed deactivation is not cancelled below end up hidden
        // after 0.2 s.
        PlayerOnlineParent.SetActive(true);
        PlayerRequestParent.SetActive(true);
        AddFriendParent.SetActive(true);
        LeanTween.cancel(PlayerOnlineParent);
        LeanTween.cancel(PlayerRequestParent);
        LeanTween.cancel(AddFriendParent);
        Clear_Player_List(PlayerOnlineGroup);
        Clear_Player_List(PlayerRequestGroup);
        Clear_Player_List(AddFriendGroup);
        LeanTween.alphaCanvas(PlayerOnlineParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(PlayerRequestParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(AddFriendParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();

        buttonRequests.SetActive(true);
        buttonBottomGroup.SetActive(true);
        LeanTween.cancel(newRequestLight.gameObject);
        LeanTween.cancel(menuTitle.gameObject);
        LeanTween.cancel(buttonRequests);
        LeanTween.cancel(buttonBottomGroup);
        LeanTween.alphaCanvas(newRequestLight, 0, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(menuTitle.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(buttonRequests.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(buttonBottomGroup.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();

        LeanTween.delayedCall(PlayerOnlineParent, 0.2f, () =>
        {
            PlayerOnlineParent.SetActive(false);
        });
        LeanTween.delayedCall(PlayerRequestParent, 0.2f, () =>
        {
            PlayerRequestParent.SetActive(false);
        });
        LeanTween.delayedCall(AddFriendParent, 0.2f, () =>
        {
            AddFriendParent.SetActive(false);
        });

        LeanTween.delayedCall(buttonRequests, 0.2f, () =>
        {
            buttonRequests.SetActive(false);
        });

        LeanTween.delayedCall(buttonBottomGroup, 0.2f, () =>
        {
            buttonBottomGroup.SetActive(false);
        });

        switch (newState)
        {
            // The list and invite views share one layout. Only the invitedFriends check inside
            // InstantiateFriend treats them differently. Rows are not built here:
            // RefreshFriendList later leads to FriendsListUpdate, which populates
            // PlayerOnlineGroup and hides the loading panel.
            case state.list:
            case state.invite_friend:
                LeanTween.cancel(PlayerOnlineParent);

                LeanTween.cancel(buttonRequests);
                LeanTween.cancel(buttonBottomGroup);

                LeanTween.alphaCanvas(PlayerOnlineParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

                LeanTween.alphaCanvas(buttonRequests.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
                LeanTween.alphaCanvas(buttonBottomGroup.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

                // RemoveAllListeners only drops listeners added from script, so the close button's
                // actions are reset per view. In this view close shuts the menu; every other view
                // rewires it to return to the list.
                buttonClose.GetComponent<Button>().onClick.RemoveAllListeners();
                buttonClose.GetComponent<Button>().onClick.AddListener(Close_Menu);
                buttonClose.GetComponent<Button>().onClick.AddListener(buttonClose.GetComponent<InterfaceSFXControl>().OnClick);

                // The title change is delayed to match the 0.2 s fade. It is keyed to the title
                // object, which the cancel at the top of this method clears, so switching views
                // quickly keeps only the newest title.
                LeanTween.delayedCall(menuTitle.gameObject, 0.2f, () =>
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "TITLE_FRIENDS", menuTitle, true);
                });

                friendsListManager.RefreshFriendList();
                break;

            case state.friend_request:
                LeanTween.cancel(PlayerRequestParent);

                LeanTween.alphaCanvas(PlayerRequestParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

                buttonClose.GetComponent<Button>().onClick.RemoveAllListeners();
                buttonClose.GetComponent<Button>().onClick.AddListener(Open_List);
                buttonClose.GetComponent<Button>().onClick.AddListener(buttonClose.GetComponent<InterfaceSFXControl>().OnClick);

                LeanTween.delayedCall(menuTitle.gameObject, 0.2f, () =>
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "TITLE_FRIEND_REQUESTS", menuTitle, true);
                });

                // Hides the requests button at once instead of waiting for the scheduled fade,
                // because this view is already the requests view.
                buttonRequests.SetActive(false);

                // Row building waits until the fade-out finishes. The call is keyed to
                // PlayerRequestParent, so switching views again within 0.2 s cancels it. Both
                // incoming and outgoing requests are listed.
                LeanTween.delayedCall(PlayerRequestParent, 0.2f, () =>
                {
                    int[] playerIDs = friendsList.value.Where(friend => friend.relation == FRIEND_LIST_STATUS.RECEIVED_REQUEST || friend.relation == FRIEND_LIST_STATUS.SENT_REQUEST).Select(friend => friend.id).ToArray();
                    Populate_Player_List(PlayerRequestGroup, playerIDs);
                });
                break;

            case state.add_friend:
                LeanTween.cancel(AddFriendParent);

                LeanTween.alphaCanvas(AddFriendParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

                buttonClose.GetComponent<Button>().onClick.RemoveAllListeners();
                buttonClose.GetComponent<Button>().onClick.AddListener(Open_List);
                buttonClose.GetComponent<Button>().onClick.AddListener(buttonClose.GetComponent<InterfaceSFXControl>().OnClick);

                // Add-friend has nothing to load until a search runs, so the field is emptied and
                // the blocker and loading panel are dismissed immediately.
                searchField.text = "";

                LeanTween.delayedCall(menuTitle.gameObject, 0.2f, () =>
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "TITLE_ADD_FRIEND", menuTitle, true);
                });

                ClearLoadingPanel(false);
                break;

            // Remove reuses the request panel and group but fills it with mutual friends only.
            case state.remove_friend:
                LeanTween.cancel(PlayerRequestParent);

                LeanTween.alphaCanvas(PlayerRequestParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

                buttonClose.GetComponent<Button>().onClick.RemoveAllListeners();
                buttonClose.GetComponent<Button>().onClick.AddListener(Open_List);
                buttonClose.GetComponent<Button>().onClick.AddListener(buttonClose.GetComponent<InterfaceSFXControl>().OnClick);

                LeanTween.delayedCall(menuTitle.gameObject, 0.2f, () =>
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "TITLE_REMOVE_FRIEND", menuTitle, true);
                });

                LeanTween.delayedCall(PlayerRequestParent, 0.2f, () =>
                {
                    int[] playerIDs = friendsList.value.Where(friend => friend.relation == FRIEND_LIST_STATUS.MUTUAL_FRIENDS).Select(friend => friend.id).ToArray();
                    Populate_Player_List(PlayerRequestGroup, playerIDs);
                });
                break;
        }
    }

    /// <summary>
    /// Asks each existing row to close itself; Populate_Player_List later destroys whatever
    /// children remain. Every child of the group must carry a UI_SmallPlayerProfile.
    /// </summary>
    void Clear_Player_List(GameObject group)
    {
        for (int i = 0; i < group.transform.childCount; i++)
        {
            group.transform.GetChild(i).GetComponent<UI_SmallPlayerProfile>().Close_Menu(true);
        }
    }

    /// <summary>
    /// Calls AddFriend for the id, returns to the list view, and queues a notice through
    /// NotificationMaster.
    /// </summary>
    void Accept_Friend_Request(int player)
    {
        friendsListManager.AddFriend(player);
        Open_List();
        NotificationMaster.instance.NewNotification(new NotificationMaster.notification(54, NotificationMaster.NotificationType.notice, -1, () => { })); 

        Debug.LogError("Sent notification");
    }

    /// <summary>
    /// Calls RemoveFriend for the id, so declining a request goes through the same call as removing
    /// a friend. It then returns to the list and queues a notice.
    /// </summary>
    void Decline_Friend_Request(int player)
    {
        friendsListManager.RemoveFriend(player);
        Open_List();
        NotificationMaster.instance.NewNotification(new NotificationMaster.notification(55, NotificationMaster.NotificationType.notice, -1, () => { }));
    }

    /// <summary>
    /// Goes through Accept_Friend_Request, so sending a request is the same AddFriend call followed
    /// by the list view and notice.
    /// </summary>
    void Send_Friend_Request(int player)
    {
        Accept_Friend_Request(player);
    }

    /// <summary>
    /// Ids invited since invite mode last opened with a reset. InstantiateFriend renders these with
    /// the list-state profile instead of the invite action.
    /// </summary>
    private List<int> invitedFriends = new List<int>();

    /// <summary>
    /// Linear lookup that returns the first match. friendsList is searched before friendSearchList,
    /// so an id present in both resolves to the friends entry. The result is null when neither list
    /// has the id.
    /// </summary>
    FriendInfo GetFriend(int id)
    {
        foreach (FriendInfo friend in friendsList.value)
        {
            if (friend.id == id) return friend;
        }
        foreach (FriendInfo friend in friendSearchList.value)
        {
            if (friend.id == id) return friend;
        }
        return null;
    }

    /// <summary>
    /// Rebuilds a group from scratch and remembers it as currentGroup, so
    /// Continue_Displaying_Players appends to the same group. Destroy only takes effect at the end
    /// of the frame, so old rows briefly coexist with new ones. Each child is cast to
    /// RectTransform, so the group must hold only UI children.
    /// </summary>
    public void Populate_Player_List(GameObject group, int[] players)
    {
        foreach (RectTransform child in group.transform)
        {
            Destroy(child.gameObject);
        }

        Debug.Log("player count: " + players.Length);
        listEndPos = 0;
        currentGroup = group;
        currentlyDisplayedPlayers = sortPlayers(players);
        Debug.Log(currentlyDisplayedPlayers.Length);
        // Builds the first page of up to ten rows. InstantiateFriend advances listEndPos itself,
        // and past the end the else branch only pads it. With 3 players, rows 0 to 2 are built and
        // listEndPos then pads up to 10, so the loop always exits at exactly 10.
        while (listEndPos < 10)
        {
            if (listEndPos < currentlyDisplayedPlayers.Length)
            {
                InstantiateFriend(currentlyDisplayedPlayers[listEndPos]);
            }
            else
            {
                listEndPos++;
            }
        }

        // The empty check uses the unsorted input length. For the list and remove views, the
        // loading panel stays visible with the empty message and only the input blocker is
        // released. Requests behave the same with their own message. Every other case hides both.
        if ((players.Length == 0 && menu_state == state.list) || (players.Length == 0 && menu_state == state.remove_friend))
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIENDS_EMPTY", loadingComponent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
            ClearLoadingPanel(true);
        }
        else if (players.Length == 0 && menu_state == state.friend_request)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIENDS_REQUESTS_EMPTY", loadingComponent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
            ClearLoadingPanel(true);
        }
        else
        {
            ClearLoadingPanel(false);
        }
    }

    /// <summary>
    /// Appends the next ten rows to currentGroup once the scrollbar value is 0.2 or below. Nothing
    /// is appended when listEndPos is 0 or one less than the list length. With 25 players the first
    /// page leaves listEndPos at 10; the next call builds 10 to 19, and the one after builds 20 to
    /// 24 and pads to 30. Later calls at 30 only pad further and build no rows.
    /// </summary>
    public void Continue_Displaying_Players(Scrollbar scrollbar)
    {
        if (scrollbar.value > 0.2f) return;
        if (listEndPos == 0 || listEndPos == currentlyDisplayedPlayers.Length - 1) return;
        int initalPos = listEndPos;
        while (listEndPos < initalPos + 10)
        {
            if (listEndPos < currentlyDisplayedPlayers.Length)
            {
                InstantiateFriend(currentlyDisplayedPlayers[listEndPos]);
            }
            else
            {
                listEndPos++;
            }
        }

    }

    /// <summary>
    /// Sorts ids alphabetically by username, then puts online players before offline ones while
    /// keeping the alphabetical order within each half. For example, 7 (Zed, online), 3 (Amy,
    /// offline), 9 (Bob, online) gives [3, 9, 7] by name, then [9, 7, 3]. Ids that GetFriend cannot
    /// resolve are dropped.
    /// </summary>
    public int[] sortPlayers(int[] players)
    {
        List<int> sortedByOnline = new List<int>();

        List<string> names = new List<string>();

        foreach (int playerKey in players)
        {
            FriendInfo player = GetFriend(playerKey);
            if (player != null)
            {
                names.Add(player.username);
            }
        }
        names.Sort();

        // For each sorted name, the first id in players with that username is taken. Two ids
        // sharing a username both map to that first id, which is then added twice.
        foreach (string name in names)
        {
            foreach (int playerKey in players)
            {
                FriendInfo player = GetFriend(playerKey);
                if (player != null)
                {
                    if (player.username == name)
                    {
                        sortedByOnline.Add(playerKey);
                        break;
                    }
                }
            }
        }

        List<int> result = new List<int>();
        // Add all online players
        foreach (int playerKey in sortedByOnline)
        {

            FriendInfo player = GetFriend(playerKey);
            if (player != null)
            {
                if (player.isOnline)
                {
                    result.Add(playerKey);
                }
            }
        }
        // Add all offline players
        foreach (int playerKey in sortedByOnline)
        {
            FriendInfo player = GetFriend(playerKey);
            if (player != null)
            {
                if (!player.isOnline)
                {
                    result.Add(playerKey);
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Creates one profile row for the given id under currentGroup and advances listEndPos. Passing
    /// false to SetParent keeps the prefab's local layout values instead of its world position. The
    /// row's state and button actions depend on the view. Every case but add_friend and
    /// friend_request reads from fI without a null check, so the id must resolve through GetFriend.
    /// </summary>
    void InstantiateFriend(int player)
    {
        listEndPos++;
        GameObject friend = Instantiate(smallPlayerProfile);
        friend.transform.SetParent(currentGroup.transform, false);
        friend.SetActive(true);

        // A local copy, so that an already-invited friend can be shown as a plain list row without
        // changing menu_state for the other rows.
        state menuState = menu_state;

        if (menuState == state.invite_friend)
        {
            if (invitedFriends.Contains(player))
            {
                menuState = state.list;
            }
        }
        FriendInfo fI = GetFriend(player);
        Debug.Log("Player " + fI.username + " has side: " + fI.side);
        switch (menuState)
        {
            case state.list:
                // Each list row also updates the new-request indicator from
                // FriendsListManager.hasFriendRequest. The indicator shows after the fade-out
                // Populate_Menu started, once at least one row is built.
                LeanTween.alphaCanvas(newRequestLight, (friendsListManager.hasFriendRequest)? 1 : 0, 0.2f).setEaseOutExpo();
                friend.GetComponent<UI_SmallPlayerProfile>().Show_Menu(player, fI.isOnline ? UI_SmallPlayerProfile.profileState.Friends_Online : UI_SmallPlayerProfile.profileState.Friends_Offline, fI.side == 1, () =>
                {
                    friendsListManager.AddFriend(player);
                    Open_List();
                    NotificationMaster.instance.NewNotification(new NotificationMaster.notification(54, NotificationMaster.NotificationType.notice, -1, () => { }));
                }, null);
                break;
            case state.remove_friend:
                friend.GetComponent<UI_SmallPlayerProfile>().Show_Menu(player, UI_SmallPlayerProfile.profileState.Remove_Friend, fI.side == 1, () =>
                {
                    friendsListManager.RemoveFriend(player);
                    Open_List();
                    NotificationMaster.instance.NewNotification(new NotificationMaster.notification(55, NotificationMaster.NotificationType.notice, -1, () => { }));
                }, null);
                break;
            // Search rows default to a send-request action. A known relation switches the row to
            // pending, normal or receive-request; the last gets both accept and decline actions.
            // Unknown ids keep the default and show with side = true.
            case state.add_friend:
                UI_SmallPlayerProfile.profileState profileState = UI_SmallPlayerProfile.profileState.Friend_Send_Request;
                UnityAction acceptFriend = () => { Send_Friend_Request(player); };
                UnityAction declineFriend = null;

                bool curSide = true;

                FriendInfo profileInfo = GetFriend(player);
                if (profileInfo != null)
                {
                    curSide = profileInfo.side == 1;
                    if (profileInfo.relation == FRIEND_LIST_STATUS.SENT_REQUEST)
                    {
                        profileState = UI_SmallPlayerProfile.profileState.Friend_Pending_Request;
                    }
                    else if (profileInfo.relation == FRIEND_LIST_STATUS.MUTUAL_FRIENDS)
                    {
                        profileState = UI_SmallPlayerProfile.profileState.Normal;
                    }
                    else if (profileInfo.relation == FRIEND_LIST_STATUS.RECEIVED_REQUEST)
                    {
                        profileState = UI_SmallPlayerProfile.profileState.Friends_Recieve_Request;
                        acceptFriend = () => { Accept_Friend_Request(player); };
                        declineFriend = () => { Decline_Friend_Request(player); };
                    }
                    else
                    {
                        profileState = UI_SmallPlayerProfile.profileState.Friend_Send_Request;
                        acceptFriend = () => { Send_Friend_Request(player); };
                    }
                }

                friend.GetComponent<UI_SmallPlayerProfile>().Show_Menu(player, profileState, curSide, acceptFriend, declineFriend, friendSearchList.value);
                break;
            case state.friend_request:
                FriendInfo requestInfo = GetFriend(player);
                // Without an entry the row is a send request. A sent request becomes pending, and
                // anything else is treated as a received request.
                profileState = requestInfo == null ? UI_SmallPlayerProfile.profileState.Friend_Send_Request : requestInfo.relation == FRIEND_LIST_STATUS.SENT_REQUEST ? UI_SmallPlayerProfile.profileState.Friend_Pending_Request : UI_SmallPlayerProfile.profileState.Friends_Recieve_Request;
                friend.GetComponent<UI_SmallPlayerProfile>().Show_Menu(player, profileState, requestInfo.side == 1, () => { Accept_Friend_Request(player); }, () => { Decline_Friend_Request(player); }, null);
                break;
            case state.invite_friend:
                FriendInfo inviteInfo = GetFriend(player);
                // Room players carry string ids, so the numeric friend id is converted for the
                // comparison.
                bool inRoom = playersInRoom.value.Exists(playerInRoom => playerInRoom.id == inviteInfo.id.ToString());
                // An online friend who is in the room shows as Friends_Online, an online friend
                // not in the room shows as Friends_InGame, and everyone else shows as
                // Friends_Offline.
                profileState = inviteInfo != null && inviteInfo.isOnline ? inRoom ? UI_SmallPlayerProfile.profileState.Friends_Online : UI_SmallPlayerProfile.profileState.Friends_InGame : UI_SmallPlayerProfile.profileState.Friends_Offline;
                friend.GetComponent<UI_SmallPlayerProfile>().Show_Menu(player, profileState, inviteInfo.side == 1, () =>
                    {
                        friendsListManager.SendFriendInvite(player);
                        invitedFriends.Add(player);
                        // Reopens invite mode without resetting invitedFriends, so the row just
                        // invited is rebuilt by the check above as a plain list row.
                        Open_Invite_Friend(false);
                        NotificationMaster.instance.NewNotification(new NotificationMaster.notification(53, NotificationMaster.NotificationType.notice, -1, () => { }));
                    }, null);
                break;
        }

        // The coroutine runs on this menu rather than on the row, so it stops if this menu is
        // destroyed.
        StartCoroutine(friend.GetComponent<UI_SmallPlayerProfile>().SwapProgress());
    }

    /// <summary>
    /// With blockerOnly true, the loading panel stays up, for example to show an empty or failed
    /// message, while input is released. False fades the loading panel as well. Deactivation of the
    /// blocker is keyed to inputBlocker, so a later cancel on it, such as from Populate_Menu or
    /// Close_Menu, keeps it active.
    /// </summary>
    public void ClearLoadingPanel(bool blockerOnly)
    {
        if (!blockerOnly)
        {
            LeanTween.cancel(loadingComponent);
            LeanTween.alphaCanvas(loadingComponent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        }

        LeanTween.cancel(inputBlocker);
        LeanTween.alphaCanvas(inputBlocker.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        LeanTween.delayedCall(inputBlocker, 0.2f, () =>
        {
            inputBlocker.SetActive(false);
        });
    }


    /**
     * Closes the menu
     */
    public void Close_Menu()
    {
        // Cancelling the blocker's tweens drops any pending deactivation. Re-activating it then
        // swallows input during the 0.4 s fade, after which the whole menu object is destroyed.
        if (searchFunction != null) StopCoroutine(searchFunction);
        LeanTween.cancel(inputBlocker);
        LeanTween.cancel(gameObject);
        inputBlocker.SetActive(true);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.4f).setEaseOutExpo().setDestroyOnComplete(true);
    }
    Coroutine searchFunction;
    /// <summary>
    /// Returns on an empty field. Otherwise it shows the searching label, clears the add-friend
    /// rows, and releases input while the label stays visible. It then asks FriendsListManager to
    /// search, with the results coming back through SearchCallback.
    /// </summary>
    public void Search_Player()
    {
        if (searchField.text == "") return;
        loadingComponent.SetActive(true);
        LeanTween.cancel(loadingComponent);
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "SEARCH_LABEL", loadingComponent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        LeanTween.alphaCanvas(loadingComponent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        Clear_Player_List(AddFriendGroup);

        string textVal = searchField.text;
        ClearLoadingPanel(true);
        friendsListManager.SearchForFriend(textVal, SearchCallback);
    }

    /// <summary>
    /// Only the count of the passed results is used. Row ids are read from the shared
    /// friendSearchList, which must already hold the results when this runs. With no results the
    /// failure label replaces the searching label and the loading panel stays visible.
    /// </summary>
    public void SearchCallback(List<FriendInfo> searchResults)
    {
        if (searchResults.Count > 0)
        {
            ClearLoadingPanel(false);
            int[] playerIDs = friendSearchList.value.Select(friend => friend.id).ToArray();
            Populate_Player_List(AddFriendGroup, playerIDs);
        }
        else
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "SEARCH_FAIL_LABEL", loadingComponent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        }
    }

    /// <summary>
    /// Writes the search-failed label into the loading panel's message text.
    /// </summary>
    public void Search_Coroutine(string text)
    {
        int[] players = new int[] { 1 };
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "SEARCH_FAIL_LABEL", loadingComponent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
    }

    /// <summary>
    /// Each Open_* method sets menu_state before populating, because Populate_Player_List and
    /// InstantiateFriend read menu_state rather than the state passed to Populate_Menu.
    /// </summary>
    public void Open_List()
    {
        menu_state = state.list;
        Populate_Menu(state.list);
    }

    public void Open_Friend_Request()
    {
        menu_state = state.friend_request;
        Populate_Menu(state.friend_request);
    }

    public void Open_Add_Friend()
    {
        menu_state = state.add_friend;
        Populate_Menu(state.add_friend);
    }

    public void Open_Remove_Friend()
    {
        menu_state = state.remove_friend;
        Populate_Menu(state.remove_friend);
    }

    /// <summary>
    /// By default this starts a fresh invite session. The invite row action passes false so earlier
    /// invites stay marked.
    /// </summary>
    public void Open_Invite_Friend(bool resetInvitedList = true)
    {
        if (resetInvitedList) invitedFriends = new List<int>();
        menu_state = state.invite_friend;
        Populate_Menu(state.invite_friend);
    }

    /// <summary>
    /// Shows a notice that slides to x = -670 and fades in over 1 s. It pushes every notice already
    /// shown out to x = 0, fading each over 0.5 s before it is destroyed. For notices about a user,
    /// child 0 of the text holder gets the username and child 1 gets the localized message. For
    /// inviteSent and error, the message goes into child 0.
    /// </summary>
    public void Display_Notice(string username, noticeType notice)
    {
        if (noticeOpening)
        {
            LeanTween.delayedCall(0.1f, () =>
            {
                Display_Notice(username, notice);
            });
            return;
        }
        GameObject newNotice = Instantiate(noticeSample);
        newNotice.SetActive(true);
        newNotice.transform.SetParent(noticeParent.transform, false);
        float tarX = -670;
        LeanTween.moveX(newNotice.GetComponent<RectTransform>(), tarX, 1).setEaseOutExpo();
        LeanTween.alphaCanvas(newNotice.transform.GetChild(0).GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();

        switch (notice)
        {
            case noticeType.inviteSent:
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIEND_INVITE_SENT", newNotice.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
                break;
            case noticeType.manualDecline:
                newNotice.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = username;
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIEND_INVITE_DECLINE", newNotice.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            case noticeType.inGameDecline:
                newNotice.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = username;
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIEND_INVITE_BOUNCE", newNotice.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            case noticeType.error:
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIEND_INVITE_ERROR", newNotice.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
                break;
            case noticeType.autoDecline:
                newNotice.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = username;
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIEND_INVITE_SYSDECLINE", newNotice.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            case noticeType.accept:
                newNotice.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = username;
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "FRIEND_INVITE_ACCEPT", newNotice.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
        }

        Vector2 noticeSize = newNotice.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta;
        // Enumerating noticesShown while scheduling removals works because the removals only run
        // in completion callbacks after the loop has finished.
        foreach (GameObject notice2 in noticesShown)
        {
            LeanTween.moveX(notice2.GetComponent<RectTransform>(), 0, 0.5f).setEaseOutExpo();
            LeanTween.cancel(notice2.transform.GetChild(0).gameObject);
            LeanTween.alphaCanvas(notice2.transform.GetChild(0).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() =>
            {
                noticesShown.Remove(notice2);
                Destroy(notice2);
            });
        }
        noticesShown.Add(newNotice);

        // After 3 s the new notice fades out over 0.5 s. On completion the first entry of
        // noticesShown is removed and this notice is destroyed. The delayed call is keyed to the
        // notice's text child, so it ends with that object.
        LeanTween.delayedCall(newNotice.transform.GetChild(0).GetChild(0).gameObject, 3, () =>
        {
            LeanTween.cancel(newNotice.transform.GetChild(0).gameObject);
            LeanTween.alphaCanvas(newNotice.transform.GetChild(0).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() =>
            {
                noticesShown.RemoveAt(0);
                Destroy(newNotice);
            });
        });
    }
}
