/*
 * Connects the game to the network client in both directions. Start subscribes one handler to the
 * client's packets; a shared flag ensures this happens only once. The handler decodes each payload
 * as UTF-8 text and, by packet type, does one of four things: appends chat lines, answers
 * TimeCheck and Heartbeat at once, stores the database id from a successful sign-in, or queues an
 * integer id with the text on methodQueue for a later consumer. The public methods go the other
 * way, building '&'-separated payloads (mostly URI-escaped) and passing them to packetMaker.
 * connectToServer starts the client and judges the connection two seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Sydavik_ClientSetup_Interface : MonoBehaviour
{
    /// <summary>
    /// Packet source and sink: OnPacketReceived is subscribed in Start, StartClient is called by
    /// connectToServer, and Shutdown is called on application quit.
    /// </summary>
    public Sydavik_Client_System client;
    /// <summary>
    /// Chat packet text is appended here directly instead of going through methodQueue.
    /// </summary>
    public stringList_Data chatData;
    public PacketMaker packetMaker;
    /// <summary>
    /// Its runtimeValue is the id sent by respondGetInfo and setDataBaseId.
    /// </summary>
    public Int_Data playerID;
    /// <summary>
    /// This class only enqueues MethodInfo_data entries; it never dequeues them.
    /// </summary>
    public MethodInfoQue_Data methodQueue;
    /// <summary>
    /// Filled from the first '|' field of a successful SignIn reply before id 18 is queued.
    /// </summary>
    public Int_Reference databaseID;
    /// <summary>
    /// roomId is the value sent with TimeCheck replies, leaveRoom and startRoom.
    /// </summary>
    public RoomData_Reference roomData;
    /// <summary>
    /// Raised only by checkConnection after its two-second wait.
    /// </summary>
    public UnityEvent connectionSuccessful;
    public UnityEvent connectionFailed;
    public UnityEvent signUpSuccessful;
    public UnityEvent signUpFailed;
    /// <summary>
    /// Invoked last in ResyncTransactions, after playerSave is updated and the login events fire.
    /// </summary>
    public UnityEvent saveLoaded;


    /// <summary>
    /// Shared value set to 1 by the first Start that subscribes. A later instance's Start sees 1
    /// and does not add a second packet handler, so each packet is queued once.
    /// </summary>
    public Int_Reference clientSetupDone;

    /// <summary>
    /// Overwritten by every Start, including instances that skipped subscribing.
    /// </summary>
    public static Sydavik_ClientSetup_Interface instance;

    /// <summary>
    /// Sets instance, subscribes the packet handler at most once, then registers the three
    /// profile-update listeners on every run.
    /// </summary>
    private void Start()
    {
        instance = this;
        if (clientSetupDone.value != 1 ) {
            clientSetupDone.value = 1;
            // The lambda captures this instance, and this class never unsubscribes it.
            this.client.OnPacketReceived += (sender, e) =>
            {
                // Decoded once for all cases; TimeCheck and Heartbeat do not use it.
                string messageBack = System.Text.Encoding.UTF8.GetString(e.Packet.Data.data);
                

                
                // Any exception thrown by a case, such as a short or malformed reply, is logged
                // and that packet is dropped, so it does not propagate out of the client's event.
                try
                {
                    // Most packet types are only queued as an integer id plus text, for a consumer
                    // of methodQueue to run later; the ids must match that consumer's table. Id 31
                    // is never produced here.
                    switch (e.Packet.Type)
                    {
                        case PacketType.Chat:
                            // Stored raw with no parsing; chat consumers read the list itself.
                            this.chatData.runtimeValue.Add(messageBack);
                            break;
                        case PacketType.RoomReady:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(0, messageBack));

                            break;
                        case PacketType.PlayerJoinedRoom:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(1, messageBack));
                            break;
                        case PacketType.TimeOut:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(2, messageBack));
                            break;
                        case PacketType.TimeCheck:
                            //respond to host time check
                            packetMaker.makePacket(PacketType.TimeCheck, this.roomData.roomId.runtimeValue.ToString());
                            break;
                        case PacketType.HostLeft:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(3, messageBack));
                            break;
                        case PacketType.ReceiveGameData:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(4, messageBack));
                            break;
                        case PacketType.GameStart:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(5, messageBack));
                            break;
                        case PacketType.TimeCheckClient:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(6, messageBack));
                            break;
                        case PacketType.GetInfo:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(7, messageBack));
                            break;
                        case PacketType.StartRoom:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(8, messageBack));
                            break;
                        case PacketType.GetUser:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(9, messageBack));
                            break;
                        case PacketType.SteamConfirmMTX:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(10, messageBack));
                            break;
                        case PacketType.GetNews:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(11, messageBack));
                            break;
                        case PacketType.GetUsers:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(12, messageBack));
                            
                        break;
                        case PacketType.FindFriend:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(13, messageBack));
                        break;

                        case PacketType.SignUp:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(14, messageBack));
                        break;

                        case PacketType.GetFriendsList:
                            // This id comes from FriendsListManager's constant, so it must stay
                            // distinct from the literal ids used here.
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(FriendsListManager.METHOD_QUEUE_GET_FRIENDS_LIST_ID, messageBack));
                        break;

                        case PacketType.GetCloudSave:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(16, messageBack));
                        break;

                        case PacketType.SignIn:
                            // Failure and success go to separate ids (17 and 18), both with the
                            // raw text.
                            if(!Sydavik_Client_System.IsLoginSuccessful(e.Packet))
                            {
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(17,messageBack));
                                break;
                            }
                        else
                            {
                                // The reply is '|'-separated with the database id first. For
                                // example, "42|..." sets databaseID to 42 before id 18 is queued,
                                // so the consumer of 18 can already read it. If the field does not
                                // parse, TryParse writes 0, so databaseID becomes 0.
                                string[] data = messageBack.Split('|');
								int dbID = -1;
								int.TryParse(data[0], out dbID);
                                databaseID.value = dbID;
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(18,messageBack));
                            }
                        break;

                        case PacketType.GetStoryFlag:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(19,messageBack));
                        break;

                        case PacketType.CheckVersion:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(20,messageBack));
                        break;

                        case PacketType.FindRoomByID:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(21,messageBack));
                        break;

                        case PacketType.PlayerLeftRoom:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(22,messageBack));
                        break;

                        case PacketType.CheckUsername:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(23,messageBack));
                        break;


                        // The deck list (MainMenu_Interface.LoadAllDecks).
                        case PacketType.SaveDeck:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(24,messageBack));
                        break;

                        case PacketType.UpdatePassword:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(25,messageBack));
                        break;

                        case PacketType.UpdateEmail:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(26,messageBack));
                        break;

                        case PacketType.Heartbeat:
                                // Answered immediately with an empty payload and not queued.
                                packetMaker.makePacket(PacketType.Heartbeat, "");
                        break;

                        case PacketType.ChangeRoomState:
                                this.methodQueue.dataList.Enqueue(new MethodInfo_data(27,messageBack));
                        break;

                        case PacketType.InviteFriend:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(28,messageBack));
                        break;

                        case PacketType.RespondToFriendInvite:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(29, messageBack));
                        break;

                        case PacketType.RESERVED_D:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(30,messageBack));
                        break;

                        case PacketType.GetManualFlags:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(32,messageBack));
                        break;

                        case PacketType.SteamTransactionDone:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(33, messageBack));
                        break;

                        case PacketType.SteamAcountStatusResponse:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(34, messageBack));
                        break;

                        case PacketType.BindSteamToUser:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(35, messageBack));
                        break;

                        case PacketType.playerWantsRematch:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(36, messageBack));
                        break;


                        case PacketType.AddFriend:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(37, messageBack));
                        break;

                        case PacketType.RemoveFriend:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(38, messageBack));
                        break;

                        case PacketType.getSaveSlotList:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(39, messageBack));
                        break;

                        case PacketType.makeNewSaveSlot:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(40, messageBack));
                        break;

                        case PacketType.getSaveSlotData:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(41, messageBack));
                        break;

                        case PacketType.pushSaveSlotData:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(42, messageBack));
                        break;

                        case PacketType.GetPlayerStats:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(43, messageBack));
                        break;

                        case PacketType.getMyPlayerInfo:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(44, messageBack));
                        break;

                        case PacketType.GetPendingRewards:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(45, messageBack));
                        break;

                       case PacketType.GetEndOfGameStats:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(46, messageBack));
                        break;

                        case PacketType.GetWhitelists:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(47, messageBack));
                        break;

                        case PacketType.PushSkinSettings:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(48, messageBack));
                        break;

                        case PacketType.GooglePlayConfirmMTX:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(49, messageBack));
                        break;

                        case PacketType.UnlockedReward:
                            this.methodQueue.dataList.Enqueue(new MethodInfo_data(50, messageBack));
                        break;

                        case PacketType.BootToMainMenu:
                           this.methodQueue.dataList.Enqueue(new MethodInfo_data(51, messageBack));
                        break;

                        case PacketType.ClaimReward:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(52, messageBack));
                        break;

                        case PacketType.PlayerIsTimingOut:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(53, messageBack));
                        break;

                        case PacketType.GetNumberOfOnlinePlayers:
                        this.methodQueue.dataList.Enqueue(new MethodInfo_data(54, messageBack));
                        break;
                    }
                }
                catch(Exception ex)
                {
                    Debug.LogError("An exception has occurred while handling a packet: " + ex.Message);
                }
            };
        }

        // Registered on each Start, so every instance adds its own listeners. The event names must
        // match whatever triggers them.
        EventManager.StartListening("UpdateIcon",UpdateIcon);
        EventManager.StartListening("updateSkin",UpdateSide);
        EventManager.StartListening("UpdateSlot",UpdateSaveSlot);
    }

    /// <summary>
    /// Returns at once; the result arrives later through connectionSuccessful or connectionFailed.
    /// </summary>
    public void connectToServer()
    {
        this.client.StartClient();
        StartCoroutine(checkConnection());
    }

    /// <summary>
    /// Waits a fixed 2 seconds, then checks the stream once with no retry. A null stream means
    /// failure, a stream that exists but cannot write also means failure, and only a writable
    /// stream counts as success. A connection that takes longer than 2 seconds is reported as
    /// failed.
    /// </summary>
    private IEnumerator checkConnection()
    {
        yield return new WaitForSeconds(2);
        if(this.client.stream != null)
        {
            if(this.client.stream.CanWrite)
            {
                Debug.Log("Connection success");
                connectionSuccessful.Invoke();
            }else{
                Debug.Log("Connection failed but socket was made");
                connectionFailed.Invoke();
            }
        }else{
            Debug.Log("Connection failed");
            connectionFailed.Invoke();
        }
    }

    /// <summary>
    /// Field order is room type, player count, game type, preferences, with enums sent as their int
    /// values; for example, room type 1, 4 players and game type 0 give "1&amp;4&amp;0&amp;prefs".
    /// expansionPreferences is not escaped.
    /// </summary>
    public void makeRoom(ROOM_TYPES roomType,GAME_TYPE gameType,int numPlayers, string expansionPreferences)
    {
        this.packetMaker.makePacket(PacketType.NewRoom, $"{(int)roomType}&{numPlayers}&{(int)gameType}&{expansionPreferences}");
    }

    /// <summary>
    /// Fixes the player count at 8 and game type at 0, and sends only three fields, with no
    /// preferences field.
    /// </summary>
    public void makeRoom(int roomType)
    {
        this.packetMaker.makePacket(PacketType.NewRoom, $"{roomType}&{8}&{0}");
    }

    /// <summary>
    /// Each text field is URI-escaped so an '&amp;' inside a value cannot split the fields; for
    /// example, the password "a&amp;b" is sent as "a%26b". The last field is "1" or "0".
    /// </summary>
    public void SignUp(string username, string password, string email, string skin, string profile_pic, bool accepts_emails) {
        string data = Uri.EscapeDataString(username) + "&"  +
                      Uri.EscapeDataString(password) + "&" +
                      Uri.EscapeDataString(email) + "&" +
                      Uri.EscapeDataString(skin) + "&" +
                      Uri.EscapeDataString(profile_pic) + "&" +
                      (accepts_emails ? "1" : "0");
        packetMaker.makePacket(PacketType.SignUp, data);
    }



    /// <summary>
    /// Sends two escaped fields, username then password.
    /// </summary>
    public void SignIn(string username,string password){
        string data = Uri.EscapeDataString(username) + "&" + Uri.EscapeDataString(password);
        packetMaker.makePacket(PacketType.SignIn, data);
    }

    /// <summary>
    /// Same layout as SignIn but with its own packet type, so the email goes in the first field.
    /// </summary>
    public void SignInEmail(string email, string password){
        string data = Uri.EscapeDataString(email) + "&" + Uri.EscapeDataString(password);
        packetMaker.makePacket(PacketType.SignInWithEmail, data);
    }

    /// <summary>
    /// Token variant: reuses the SignIn packet type but sends one escaped field instead of two.
    /// </summary>
    public void SignIn(string token)
    {
        string data = Uri.EscapeDataString(token);
        packetMaker.makePacket(PacketType.SignIn, data);
        Debug.Log("Made Sign In packet");
    }

    public void GetUser(int uid)
    {
        // Escaping an integer's text leaves it unchanged; "17" or "-5" is sent as is.
        string data = Uri.EscapeDataString(uid.ToString());
        packetMaker.makePacket(PacketType.GetUser, data);
    }

    /// <summary>
    /// The leading number selects the profile field: 0 here, 1 in UpdateSide, 2 in UpdateSaveSlot.
    /// For example, "cat" is sent as "0&amp;cat".
    /// </summary>
    public void UpdateIcon(string newIcon)
    {
        string data = 0 + "&" + Uri.EscapeDataString(newIcon);
        packetMaker.makePacket(PacketType.UpdateProfile, data);
    }

    /// <summary>
    /// Listener for the "UpdateIcon" event; it passes the argument's text, so a null argument
    /// throws NullReferenceException.
    /// </summary>
    public void UpdateIcon(object o)
    {
        UpdateIcon(o.ToString());
    }

    /// <summary>
    /// Same as UpdateIcon but with selector 1; for example, "x" is sent as "1&amp;x".
    /// </summary>
    public void UpdateSide(string newSide)
    {
        string data = 1 + "&" + Uri.EscapeDataString(newSide);
        packetMaker.makePacket(PacketType.UpdateProfile, data);
    }

    /// <summary>
    /// Listener for the "updateSkin" event.
    /// </summary>
    public void UpdateSide(object o)
    {
        UpdateSide(o.ToString());
    }

    /// <summary>
    /// Selector 2; for example, "3" is sent as "2&amp;3".
    /// </summary>
    public void UpdateSaveSlot(string newSlot)
    {
      string data = 2 + "&" + Uri.EscapeDataString(newSlot);
      packetMaker.makePacket(PacketType.UpdateProfile, data);
    }

    /// <summary>
    /// Listener for the "UpdateSlot" event.
    /// </summary>
    public void UpdateSaveSlot(object o)
    {
      UpdateSaveSlot(o.ToString());
    }


    /// <summary>
    /// Only raises signUpSuccessful; it sends nothing.
    /// </summary>
    public void SignupSuccess()
    {
        signUpSuccessful.Invoke();
    }

    public void respondGetInfo()
    {
        Debug.Log("Making get info packet");
        // Sends the player id rather than any received data.
        packetMaker.makePacket(PacketType.GetInfo, this.playerID.runtimeValue.ToString());
    }

    public void leaveRoom()
    {
        Debug.Log("Making leave room packet");
        Debug.Log(this.roomData.roomId.runtimeValue);
        // Sends the current room id; the reply is queued as id 22.
        packetMaker.makePacket(PacketType.PlayerLeftRoom, this.roomData.roomId.runtimeValue.ToString());
    }
   /// <summary>
   /// Sends the request, shows an overlay loading bar, and finishes it when "LobbyOpen" fires.
   /// Unlike findRoomByID, it neither destroys the canvas nor listens for failure. Each call adds
   /// another LobbyOpen listener.
   /// </summary>
   public void findFirstRoom(string expansionPreferences)
    {
        Debug.Log("Finding first available room");
        packetMaker.makePacket(PacketType.FindFirstRoom, expansionPreferences);

        // The null check in the listener also covers a canvas destroyed before LobbyOpen arrives,
        // through Unity's overloaded null comparison.
        LoadingCanvasComponent loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);

        EventManager.StartListening("LobbyOpen", () =>
        {
            if (loadingCanvas != null)
            {
            loadingCanvas.Finish_Loading();
            }
        });
    }

    /// <summary>
    /// Registers both outcome listeners before sending the packet, so a reply that arrives quickly
    /// still finds them. On success the canvas is finished and destroyed; on failure it is only
    /// finished, and a notice is chosen from the reason text.
    /// </summary>
    public void findRoomByID(string ID)
    {
        LoadingCanvasComponent loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);



        EventManager.StartListening("LobbyOpen", () =>
        {
            if (loadingCanvas != null)
            {
                loadingCanvas.Finish_Loading();
                Destroy(loadingCanvas.gameObject);
            }
        });

        EventManager.StartListening("FindRoomFailed", (object o) =>
        {
            if (loadingCanvas != null)
            {
                loadingCanvas.Finish_Loading();
                // The reason text is compared exactly; any value other than these two gets the
                // third notice.
                if (o.ToString() == "WRONG_EXPANSIONS")
                {
                    NotificationMaster.instance.NewNotification(new NotificationMaster.notification(57, NotificationMaster.NotificationType.notice, -1, () => { }));
                }
                else if (o.ToString() == "ROOM_FULL")
                {
                    NotificationMaster.instance.NewNotification(new NotificationMaster.notification(65, NotificationMaster.NotificationType.notice, -1, () => { }));
                }
                else
                {
                    NotificationMaster.instance.NewNotification(new NotificationMaster.notification(42, NotificationMaster.NotificationType.notice, -1, () => { }));
                }
            }
        });
        packetMaker.makePacket(PacketType.FindRoomByID, ID);
    }

    /// <summary>
    /// Sends playerID's runtimeValue under the setPlayerDataBaseId type.
    /// </summary>
    public void setDataBaseId()
    {
        Debug.Log("Setting database id");
        packetMaker.makePacket(PacketType.setPlayerDataBaseId, this.playerID.runtimeValue.ToString());
    }

    public void startRoom()
    {
        Debug.Log("Starting room");
        // Sends the room id; the reply arrives as StartRoom and is queued as id 8.
        packetMaker.makePacket(PacketType.StartRoom,this.roomData.roomId.runtimeValue.ToString());
    }

    [SerializeField]
    private PlayerSaveObj playerSave;
    /// <summary>
    /// Init runs before the request so the reply, queued as id 16, applies to a freshly initialised
    /// save.
    /// </summary>
    public void InitLoadPlayerSave()
    {
        playerSave.Init();
        packetMaker.makePacket(PacketType.GetCloudSave,"");
    }

    /// <summary>
    /// Order matters: the save is marked logged in and resynced before FinishLoggingIn, updateCoins
    /// and saveLoaded fire, so their listeners read the updated save.
    /// </summary>
    public void ResyncTransactions(object o)
    {
        playerSave.isLoggedIn = true;
        playerSave.ResyncTransactions(o.ToString());
        EventManager.TriggerEvent("FinishLoggingIn");
        EventManager.TriggerEvent("updateCoins");
        saveLoaded.Invoke();
    }

    public void PullStoryFlags(){
        packetMaker.makePacket(PacketType.GetStoryFlag,"");
    }

    /// <summary>
    /// The flags are sent unescaped as the whole payload.
    /// </summary>
    public void PushStoryFlags(string flags){
        packetMaker.makePacket(PacketType.PushStoryFlag, flags);
        Debug.Log("PUSH STORY FLAG: " + flags);
    }

    /// <summary>
    /// Only logs the received text as an error and returns; nothing is changed.
    /// </summary>
    public void ResyncStoryFlags(object o)
    {
       byte[] messageBack = System.Text.Encoding.UTF8.GetBytes(o.ToString());
        Debug.LogError("Resync story flags called. Depreciated. " + (string)o);
        return;
    }

    // Save-slot replies (ids 39-42) handed on to the static StorySave.
    public void GetSaveSLotListReturn(object o) => story.StorySave.GetSaveSLotListReturn(o.ToString());
    public void SaveSlotLoadReturn(object o) => story.StorySave.SaveSlotLoadReturn(o.ToString());
    /// <summary>
    /// Ignores any argument and delegates to StorySave.
    /// </summary>
    public void CheckSlotCount() => story.StorySave.CheckSlotCount();
    /// <summary>
    /// Turns the push acknowledgement into the "StorySavePushComplete" event.
    /// </summary>
    public void StorySavePushComplete() => EventManager.TriggerEvent("StorySavePushComplete");

    public void CheckVersion()
    {
        packetMaker.makePacket(PacketType.CheckVersion,"");
    }

    public void GetWhitelists()
    {
        packetMaker.makePacket(PacketType.GetWhitelists, "");
    }

    private void OnApplicationQuit()
    {
        // Shuts the client down when the application exits.
        client.Shutdown();
    }

    public void ChangeRoomState(ROOM_TYPES newState)
    {
        // The payload starts with '&', followed by 0 for FRIENDS_ONLY, 1 for PRIVATE and 2 for any
        // other value; for example, PRIVATE is sent as "&1".
        packetMaker.makePacket(PacketType.ChangeRoomState, "&" + (newState == ROOM_TYPES.FRIENDS_ONLY ? "0" : (newState == ROOM_TYPES.PRIVATE ? "1" : "2")));
    }

    /// <summary>
    /// Expects '&amp;' fields: field 0 is the room id, field 1 must parse as an int, and field 2 is
    /// passed to PlayerInfo. Fewer fields or a non-integer field 1 throws. Accepting joins through
    /// findRoomByID; declining sends RespondToFriendInvite with the room id.
    /// </summary>
    public void OnPlayerInvite(object o)
    {
        string[] inviteDetails = o.ToString().Split('&');
        UI_Invite_Notification.instance.Show_Notice(new PlayerInfo(inviteDetails[2]),inviteDetails[0], int.Parse(inviteDetails[1]), () =>
        {
            findRoomByID(inviteDetails[0]);
        }, () =>
        {
            packetMaker.makePacket(PacketType.RespondToFriendInvite, inviteDetails[0]);
        });
    }

    public void OnPlayerInviteDeclined(object o)
    {
        // Passes the argument on unchanged to "InviteDeclined" listeners.
        EventManager.TriggerEvent("InviteDeclined", o);
    }
}
