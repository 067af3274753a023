/*
 * Runs the networked start-up and identity-card stage of a match. Each client announces itself on
 * playerLoadIn. Once every connected human has arrived, decks sync and each client broadcasts its
 * hero skins. When all skin packets are in, each client reports on waitDonePoint, caches the
 * images, and signals cachePoint, which leads to the vital UI and the gameplay state. For side
 * selection, the host deals a shuffled side order, every client wires its card buttons to send
 * picks, and recivePlayersPick applies each pick until all sides are filled. The steps share the
 * ScriptableObject references and the static me.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
public class Selection_Stage : MonoBehaviour
{
    /// <summary>
    /// PlayerInfo ids are strings, so every lookup against the integer id lists converts with
    /// ToString or int.Parse using the en-US culture.
    /// </summary>
    public PlayerList_Reference fullPlayerInfo;//this list is intended to be unchanged after you get the list 
    public IntList_Reference playerList; // player ID ist thta contains all players in the game
    public IntList_Reference darkSide;
    public IntList_Reference lightSide;

    /// <summary>
    /// Holds card indices taken from pickData[0]. autoPick and HostBotFunction reroll against it so
    /// they do not choose a card that has already been turned over.
    /// </summary>
    public IntList_Reference flipedCards;//the ID of players that already have their cards chosen and flipped over
    public Int_Reference amHost;
    public Int_Reference myId;

    public IntList_Reference pickedList;//this is the list of players that picked cards to determine if a player has already picked 
    /// <summary>
    /// One entry per card index: 1 puts the picker on the light side and any other value on the
    /// dark side. It is filled by reciveSideList from the host's makeSideList.
    /// </summary>
    public IntList_Reference orderList;//this list is determined by the host so people recive the same list

    public New_SOLTERIO_WebData orderNetPoint;//the point that sends the side order list
    public New_SOLTERIO_WebData playerPickedNetPoint;//the point that gets the cards a player picked

    public UnityEvent selectionOver;

    public UnityEvent outAnimationDone;
    public UnityEvent deckAnimationDone;
    public Int_Reference gameType;
    public Int_Reference LightSeals;
    public Int_Reference DarkSeals;

    public New_SOLTERIO_WebData openWebPoint; //the point that tells all players they are connected and the game needs to start
    public New_SOLTERIO_WebData skinPoint; //the point that tells players about what skins they have chosen for the given game
    public New_SOLTERIO_WebData cachePoint; //the point to send for a player to let the server know they are done cacheing
    public New_SOLTERIO_WebData vitialUI;//the point to open the UI_Vital menus
    public New_SOLTERIO_WebData hostWebPoint;//the point to tell all players who the host is. 
    public Int_Reference hostId;

    public PlayerSaveObj playerSave;
    public Int_Reference godSkin;//this is the skin for the gods
    public Int_Reference darkSkin;//this is the skin for the dark side
    public New_SOLTERIO_WebData waitDonePoint; //the point to wait when everyone is finished. 
    public New_SOLTERIO_WebData playerLoadIn;// the point to sync all players on the selection screen

  
    /// <summary>
    /// Ids that have reported on waitDonePoint; a repeated id is ignored.
    /// </summary>
    public List<int> playersDone = new List<int>();
    /// <summary>
    /// Key is a hero's position in the enum order used by send_Skins. The value holds the distinct
    /// skin ids received from all players for that hero, and is handed to Cache_Trial_Images.
    /// </summary>
    private Dictionary<int, List<int>> heroVars = new Dictionary<int, List<int>>();
    /// <summary>
    /// Ids announced on playerLoadIn; duplicates are filtered before counting.
    /// </summary>
    public List<int> playerLoadedGame;

    /// <summary>
    /// Assigned in Awake so other systems can reach this scene instance as Selection_Stage.me.
    /// </summary>
    public static Selection_Stage me;
    public PacketMaker packetMaker;

    public Int_Reference PlayerRank;
    public Int_Reference PlayerRankTemp;

    public void Awake()
    {
        // Registered here, ahead of pre_game, so the waitDonePoint handler is in place before any
        // client finishes its skin round.
        setup_done_point();//Add Event Handler

        me = this;
    }
    public void pre_game()
    {
        
        // Writing to a web point's data is how this class sends values; here the host announces
        // its own id.
        if (amHost.value == 1)
        {
            hostWebPoint.data = myId.value;
        }
        
        //check everypoint in the playerlist to make sure they're in the player info

        List<int> FalseIds = new List<int>();

        // Ids are gathered first and removed afterwards, because removing from playerList.value
        // inside this foreach would throw an InvalidOperationException.
        foreach (int z in playerList.value)
        {
            if (fullPlayerInfo.value.FindIndex(player => player.id == z.ToString())== -1)
            {
                FalseIds.Add(z);
            }
        }

        foreach(int falseId in FalseIds)
        {
            playerList.value.Remove(falseId);
        }




        // These handlers must exist before the load-in round can finish, because that round ends
        // in send_Skins, which drives skinPoint and then cachePoint.
        setup_load_Skins();
        setup_Vital_Web();//Add Event Handler
        setup_CacheWebPoint();//Add Event Handler



        // Each new id is recorded once. When it is another player's id, this client re-sends its
        // own id so players who joined later also learn about it. Duplicates skip this block, so
        // each sender triggers at most one echo.
        playerLoadIn.OnDataRecived.AddListener(delegate {
          
            int id = ((List<int>)playerLoadIn.data)[0];
            Debug.Log("recived ID: "+ id);
            if (!playerLoadedGame.Contains(id))
            {
                playerLoadedGame.Add(id);
                if (id != myId.value)
                {
                    Debug.Log("this is not my id send my ID?");
                    List<int> data = new List<int>();
                    data.Add(myId.value);
                    playerLoadIn.data = data;
                }

                // Only connected humans are waited for. For example, five PlayerInfo entries with
                // one bot and one disconnected player give a target of 3.
                int playerCount = fullPlayerInfo.value.Count;

                foreach (PlayerInfo player in fullPlayerInfo.value)
                {
                    if(player.disconected || player.bot) { playerCount--; }
                }


                // The check uses equality, so deck sync and send_Skins run only on the arrival
                // that brings the count exactly to the target.
                if (playerLoadedGame.Count  ==  playerCount )
                {
                    Debug.Log("all players in scene");
                    Deck_System.me.syncDecks();
                    send_Skins();
                }
                else
                {
                    Debug.Log("load in count: " +playerLoadedGame.Count);
                    Debug.Log("player list count: " + playerList.value.Count);
                }
            }
        });



        Debug.Log("sending my player load ID");
        // Sent only after the listener above is attached, so replies to this announcement are
        // handled.
        playerLoadIn.data = new List<int> { myId.value };
        
    }

    public void setup_done_point()
    {
        // Clearing first keeps a single handler on the point even if this method runs again.
        waitDonePoint.OnDataRecived.RemoveAllListeners();
        waitDonePoint.OnDataRecived.AddListener(delegate {
            int id = ((List<int>)waitDonePoint.data)[0];
            if (!playersDone.Contains(id))
            {
                playersDone.Add(id);
                // Unlike the other counters, the target is recomputed on every arrival, so players
                // who disconnect during the wait lower it.
                int playerCount = 0;
                foreach (PlayerInfo player in fullPlayerInfo.value)
                {
                    if (!player.disconected && !player.bot)
                    {
                        playerCount++;
                    }
                }
                if (playersDone.Count >= playerCount)
                {
                    Debug.Log("All players done task");
                    cacheImages();

                }

            }
        });
    }
    /// <summary>
    /// skinWait is captured by the closure, so every vitialUI message lowers the same counter no
    /// matter who sent it. With four players and one bot, the third message triggers FinishLoading
    /// and the switch to PRE_GAMEPLAY_VFX.
    /// </summary>
    public void setup_Vital_Web()
    {
        int skinWait = fullPlayerInfo.value.Count;

        foreach (PlayerInfo player in fullPlayerInfo.value)
        {
            if (player.disconected || player.bot)
            {
                skinWait--;
            }
        }


        vitialUI.OnDataRecived.RemoveAllListeners();
        vitialUI.OnDataRecived.AddListener(delegate {

            skinWait--;
            if(skinWait <= 0)
            {

                EventManager.TriggerEvent("FinishLoading");
                Core_Hook_System.me.changeState((int)CORE_STATES.PRE_GAMEPLAY_VFX);

                
               
            }
        });
    }

    /// <summary>
    /// Counts one skin packet per connected human. It merges every packet into heroVars, then, when
    /// the last one arrives, sends this client's id on waitDonePoint.
    /// </summary>
    public void setup_load_Skins()
    {


        int waitFor = fullPlayerInfo.value.Count;

        foreach (PlayerInfo player in fullPlayerInfo.value)
        {
            if (player.disconected || player.bot)
            {
                waitFor--;
            }
        }
        Debug.Log("");

        skinPoint.OnDataRecived.RemoveAllListeners(); 
        skinPoint.OnDataRecived.AddListener(delegate {

            // Packet layout from send_Skins: [senderId, skin for hero 0, skin for hero 1, ...].
            List<int> skins = (List<int>)skinPoint.data;

            Debug.Log("skin A" + skins.Count);
            // Only the host's packet sets the shared skins: its entry at index 1 goes to darkSkin
            // and its entry at index 2 goes to godSkin.
            if (skins[0] == hostId.value)
            {
                godSkin.value = skins[2];
                darkSkin.value = skins[1];
            }

            Debug.Log("skin B");
            // Starting at 1 skips the sender id, so key is the hero position. For example, [7, 3,
            // 0, 5] adds 3 under key 0, 0 under key 1 and 5 under key 2; a skin already listed for
            // a key is not added twice.
            for (int i = 1; i < skins.Count; i++)
            {
                int key = i - 1;
                if (!heroVars.ContainsKey(key))
                {
                    List<int> imgIds = new List<int>();
                    imgIds.Add(skins[i]);
                    heroVars.Add(key, imgIds);
                }
                else if (!heroVars[key].Contains(skins[i]))
                {
                    heroVars[key].Add(skins[i]);
                }
            }



            waitFor--;
            if (waitFor <= 0)
            {
                Debug.Log("skins done");
                //skins are done filled in
                //start cache images! 
                List<int> data = new List<int>();
                data.Add(myId.value);
                waitDonePoint.data = data;

            }
        });
    }

    /// <summary>
    /// Counts cachePoint signals from connected humans with a captured counter. When it reaches
    /// zero, it moves on to start_vital_UI.
    /// </summary>
    public void setup_CacheWebPoint()
    {
        int waitFor = fullPlayerInfo.value.Count;

        foreach (PlayerInfo player in fullPlayerInfo.value)
        {
            if (player.disconected||player.bot)
            {
                waitFor--;
            }
        }

        cachePoint.OnDataRecived.AddListener(delegate {
            
            waitFor--;
            if (waitFor <= 0)
            {
                Debug.Log("all players done cacheing");
                start_vital_UI();
            }
        });
        
    }


    public void send_Skins()
    {


        List<int> skins = new List<int>();

        skins.Add(myId.value);

        // Enum.GetValues returns the heroes in declared order, and that order sets the keys
        // receivers use in heroVars.
        foreach( MainMenuHeroScoll.Heroes hero in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
        {
            skins.Add(playerSave.GetHeroVariationID(hero));
        }
        skinPoint.data = skins;

        Debug.Log("sent hero skins: " + skins.Count);


    }

    public void cacheImages()
    {
        // The callback sends an empty list, because receivers of cachePoint only count arrivals.
        StartCoroutine( Resource_Master.Cache_Trial_Images(heroVars, delegate () {

            Debug.Log("Cache done time to move on");
            cachePoint.data = new List<int>();
        })
            );
    }

    public void start_vital_UI()
    {
        // Opens the local vital menus first, then signals vitialUI, whose counter ends the loading
        // phase.
        Start_System.me.start_vital_UI();
        vitialUI.data = new List<int>();

    }

    public void beginSelection()
    {
        if (amHost.value == 1) //send host to server incase it was sent before this webpoint was setup. Fixes a rare bug. 
        {
            hostWebPoint.data = myId.value;
        }
        // Shows one card per entry in playerList.
        UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Show_Menu(playerList.value.Count, true);

        Debug.Log("playerlist count: " + playerList.value.Count);

        // Only the host builds and sends the order; other clients wait for it to arrive in
        // reciveSideList.
        makeSideList();

        // When the IdentityStage timer runs out, autoPick fills in picks for everyone who has not
        // chosen.
        Trial_Timer_System.me.Start_Timer("IdentityStage",delegate { 
            Debug.Log("Handle End Identity"); 
            StartCoroutine(autoPick()); 
        },true,true, playerList.value);

        PlayerRankTemp.value = PlayerRank.value;
    }

    /// <summary>
    /// Runs once the side order is known. Each card button sends [cardIndex, orderList[cardIndex],
    /// myId] on playerPickedNetPoint.
    /// </summary>
    public void setupButtons()
    {
        for (int i = 0; i < UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Cards.Count; i++)
        {
            // The loop variable is copied so that each closure keeps its own index; capturing i
            // directly would make every button send the final value of i, which equals
            // Cards.Count.
            int currI = i;
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Cards[i].GetComponent<Button>().onClick.AddListener(delegate { List<int> data = new List<int>();  data.Add(currI);  data.Add(orderList.value[currI]); data.Add(myId.value); playerPickedNetPoint.data = data; });
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Cards[i].GetComponent<Button>().interactable = true;
        }

        // Only the host drives bot picks, and it does so until botPickOpen is cleared by autoPick
        // or endSelection.
        if(amHost.value == 1)
        {
            botPickOpen = true;
            StartCoroutine(HostBotFunction());
        }
    }

    public IEnumerator autoPick()
    {
        Debug.Log(fullPlayerInfo.value.Count);
        Debug.Log(UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Cards.Count);
        // Clearing the flag ends HostBotFunction's loop, so bots and autoPick do not both pick.
        botPickOpen = false;
        if (amHost.value == 1)
        {
            // For each connected player missing from pickedList, the host sends a pick on their
            // behalf using a random card not in flipedCards, waiting one second between picks.
            foreach (PlayerInfo player in fullPlayerInfo.value)
            {
                if (!player.disconected && !pickedList.value.Contains(int.Parse(player.id, new System.Globalization.CultureInfo("en-US"))))
                {
                    int cardI = UnityEngine.Random.Range(0, orderList.value.Count);
                    while (flipedCards.value.Contains(cardI))
                    {
                        cardI = UnityEngine.Random.Range(0, orderList.value.Count);
                    }
                    List<int> data = new List<int>();
                    data.Add(cardI); data.Add(orderList.value[cardI]); data.Add(int.Parse(player.id, new System.Globalization.CultureInfo("en-US")));
                    playerPickedNetPoint.data = data;
                    yield return new WaitForSeconds(1.0f);
                }
            }
        }
    }


    /// <summary>
    /// Checks, in order, the packet shape, the card index range, that the picker is known, that the
    /// card is unflipped, and that the player has not yet picked. It then records the pick, flips
    /// the card to the side held in pickData[1], and finalizes sides once every player in
    /// playerList is placed.
    /// </summary>
    public void recivePlayersPick(New_SOLTERIO_WebData data)
    {
        List<int> pickData = data.data as List<int>;
        if (pickData == null || pickData.Count < 3)
        {
            Debug.Log("malformed pick data");
            return;
        }
        int cardCount = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Cards.Count;
        if (pickData[0] < 0 || pickData[0] >= cardCount)
        {
            Debug.Log("pick card index out of range");
            return;
        }
        string pickerId = pickData[2].ToString();
        if (fullPlayerInfo.value.FindIndex(player => player.id == pickerId) == -1)
        {
            Debug.Log("pick from unknown player");
            return;
        }
        if (!flipedCards.value.Contains(pickData[0]))
        {
            if (pickedList.value.Contains(pickData[2]))
            {
                Debug.Log("this user has already picked");
                return;
            }
            pickedList.value.Add(pickData[2]);


            if (pickData[2] == myId.value) {
                // Only the picker's own cards are disabled, so a player cannot send a second pick
                // from the UI.
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().DeactivateCards();
                }

                flipedCards.value.Add(pickData[0]);
            if (pickData[1] == 1)
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().FlipCard(pickData[0], true, pickData[2]);

                lightSide.value.Add(pickData[2]);
            } else
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().FlipCard(pickData[0], false, pickData[2]);

                darkSide.value.Add(pickData[2]);
            }
           
            // For example, with five players in playerList, the fifth accepted pick (say three
            // light and two dark) makes the total 5 and ends selection.
            if (darkSide.value.Count + lightSide.value.Count >= playerList.value.Count)
            {
                // Disconnected players keep their flags. Any connected player not in darkSide,
                // including one who never picked, is marked as god/light. The local player's hand
                // is told its side.
                foreach(PlayerInfo player in fullPlayerInfo.value){
                    if (!player.disconected)
                    {
                        if (darkSide.value.Contains(int.Parse(player.id, new System.Globalization.CultureInfo("en-US"))))
                        {
                            player.InitialSideGod = false;
                            player._Dark_DO_NOT_USE = true;
                        }
                        else
                        {

                            player.InitialSideGod = true;
                            player._Dark_DO_NOT_USE = false;
                        }

                        if (int.Parse(player.id, new System.Globalization.CultureInfo("en-US")) == myId.value) { UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>().SetSide(!player._Dark_DO_NOT_USE); }

                    }
                  
                }

                // Returns at once on non-host clients, so only the host reports sides.
                SendSideDataToServer();//let the rest of the server know! 

                selectionOver?.Invoke();
            }
        }else
        {
            Debug.Log("card already fliped");
        }
    }

    /// <summary>
    /// Repeats recivePlayersPick's finalization block on its own, without processing a pick.
    /// </summary>
    public void checkSideCount()
    {
        Debug.LogError("CheckSIdeCount Called, not sure if this is meant to be used anymore. - Morrow.");
        if (darkSide.value.Count + lightSide.value.Count >= playerList.value.Count)
        {
            foreach (PlayerInfo player in fullPlayerInfo.value)
            {
                if (!player.disconected)
                {
                    if (darkSide.value.Contains(int.Parse(player.id, new System.Globalization.CultureInfo("en-US"))))
                    {
                        player.InitialSideGod = false;
                        player._Dark_DO_NOT_USE = true;
                    }
                    else
                    {

                        player.InitialSideGod = true;
                        player._Dark_DO_NOT_USE = false;
                    }

                    if (int.Parse(player.id, new System.Globalization.CultureInfo("en-US")) == myId.value) { UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>().SetSide(!player._Dark_DO_NOT_USE); }

                }

            }

            SendSideDataToServer();//let the rest of the server know! 

            selectionOver?.Invoke();
        }
    }
    /// <summary>
    /// Host only. For darkSide [1, 4] and lightSide [2, 3, 5], it sends
    /// "Dark&amp;1|4&amp;Light&amp;2|3|5" as an UpdateGameInfo packet.
    /// </summary>
    private void SendSideDataToServer()
    {

        //if host
        if (amHost.value != 1)
        {
            return;
        }
        Debug.LogError("Sending player sides across server.");

        string sqlStrDark = "";
        string sqlStrLig = "";

        foreach(int _id in darkSide.value)
        {
            sqlStrDark += (sqlStrDark == "" ? "" : "|") + _id;
        }
        foreach (int _id in lightSide.value)
        {
            sqlStrLig += (sqlStrLig == "" ? "" : "|") + _id;
        }

        string msg = "Dark" + '&' + sqlStrDark + '&' + "Light" + '&' + sqlStrLig;
        Debug.LogError(msg.Replace('&', '_'));
        packetMaker.makePacket(PacketType.UpdateGameInfo, msg);

    }

    /// <summary>
    /// Host only. It deals ceil(n/2) god cards (1) and floor(n/2) dark cards (0) in random order.
    /// For example, five players give 3 ones and 2 zeros. Because slots equal the two counts
    /// combined, the dark count always reaches zero. The last branch only adds ones after the dark
    /// cards run out.
    /// </summary>
    public void makeSideList()
    {
        if (amHost.value == 1)
        {
            List<int> orders = new List<int>();
            int godSideCount = (playerList.value.Count / 2);
            int darkSideCount = (playerList.value.Count / 2);
            if(playerList.value.Count % 2 ==1)
            {
                godSideCount++;
            }

            // r1 only feeds the log line below.
            int r1 = UnityEngine.Random.Range(0,100);
            Debug.Log("gods: "+ godSideCount + ", dark: "+ darkSideCount+" ,"+r1+ " mod: "+ r1%2);


            for(int i =0; i < playerList.value.Count; i++)
            {
                if (UnityEngine.Random.Range(0, 100) % 2 == 0 &&  godSideCount>0)
                {
                    godSideCount--;
                    orders.Add(1);
                }

                else if ( darkSideCount > 0)
                {
                    darkSideCount--;
                    orders.Add(0);
                }
                else
                {
                    orders.Add(1);

                }
             
            }

            orderNetPoint.data = orders;

        }
    }
    public void reciveSideList(New_SOLTERIO_WebData data)
    {
        // The received list replaces orderList before setupButtons, because the button payloads
        // index into it.
        orderList.value = (List<int>)data.data;

        setupButtons();
    }
    public void endSelection()
    {
        // Stops bot picks and the identity timer before the exit animation.
        botPickOpen = false;
        Trial_Timer_System.me.Stop_Timer("IdentityStage"); // end the timer
        StartCoroutine(endMenu());
    }
    public IEnumerator endMenu()
    {
        yield return new WaitForSeconds(1.0f);
        // The listener is attached before Hide_Menu so the end of the animation reaches
        // outAnimationDone.
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().endAnimation.AddListener(delegate { outAnimationDone.Invoke(); });
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards).GetComponent<UI_Trial_Identity_Select>().Hide_Menu(false);
    }
    public void drawDeck()
    {
        // gameType 0 starts five seals. gameType 1 also opens the takeover bar, oriented by
        // whether this player is in lightSide. Any other value only runs the deck draw below.
        if (gameType.value == 0)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Start_Seals(5);

        }else if(gameType.value == 1)
        {

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Start_Seals(5);

            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar);


            if (lightSide.value.Contains(myId.value))
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().Init(LightSeals.value, DarkSeals.value, true);
            }
            else
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().Init(LightSeals.value, DarkSeals.value, false);
            }
        }
        // The listener is attached before Start_Deck so the draw's completion is not missed.
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().DeckDrawn.AddListener(delegate { deckAnimationDone.Invoke(); });
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Start_Deck();
    }


    public void setHost(New_SOLTERIO_WebData web)
    {
        // The payload is cast straight to int; amHost becomes 1 only when that id matches this
        // client's.
        hostId.value = (int)web.data;
        if(hostId.value == myId.value)
        {
            amHost.value = 1;
        }
        else
        {
            amHost.value = 0;
        }
    }

    /// <summary>
    /// Set by setupButtons on the host and cleared by autoPick and endSelection.
    /// </summary>
    private bool botPickOpen;
    /// <summary>
    /// Exits at once when no bot is active. Otherwise, every half second, each connected or
    /// disconnected bot not yet in pickedList has a 20% chance (Range(0,100) below 20) to send a
    /// random unflipped card, with another half-second pause after each pick.
    /// </summary>
    private IEnumerator HostBotFunction()
    {
        if (!Trial_Bot_Hand.instance.isBotActive())
        {
            yield break;
        }
        while(botPickOpen)
        {
            foreach (PlayerInfo player in fullPlayerInfo.value)
            {
                // Just an extra measure to make sure no bots can pick the same card.
                if (player.bot && !pickedList.value.Contains(System.Int32.Parse(player.id, new System.Globalization.CultureInfo("en-US"))) && UnityEngine.Random.Range(0, 100) < 20)
                {
                     int cardI = UnityEngine.Random.Range(0, orderList.value.Count);
                     while (flipedCards.value.Contains(cardI))
                     {
                        cardI = UnityEngine.Random.Range(0, orderList.value.Count);
                     }

                     List<int> data = new List<int>();
                     data.Add(cardI); data.Add(orderList.value[cardI]); data.Add(int.Parse(player.id, new System.Globalization.CultureInfo("en-US")));
                     playerPickedNetPoint.data = data;
                     yield return new WaitForSeconds(0.5f);
                }
            }
            yield return new WaitForSeconds(0.5f);
        }

    }
}
