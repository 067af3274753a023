/*
 * Runs the mulligan step after the draw. The first call clears mull, so later calls skip the
 * mulligan and finish at once unless postDrawActions has entries. The step listens on
 * Deck_System's shared openPoint. The first message from each player, [id, _, count], is stored in
 * mullList and waitForList, and disconnected players are counted as done. When every player is
 * counted, the listener is replaced by one that waits for the host's [hostId, -1] signal, and that
 * signal fires postDrawDone. The local player submits through the done button or when the
 * MulliganStage timer runs out. The host redraws for everyone and also drives bots.
 */
using Coffee.UIExtensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Post_Draw : MonoBehaviour
{
    /// <summary>
    /// Only its count is read here: if it has entries, the no-mulligan branch does not invoke
    /// postDrawDone.
    /// </summary>
    public List<UnityAction> postDrawActions = new List<UnityAction>();
    public UnityEvent postDrawDone;
    /// <summary>
    /// Keeps the HostBotFunction loop running. It is cleared when the host's done signal arrives or
    /// when the mulligan is skipped.
    /// </summary>
    private bool mulliganActive;
    public bool mull = true;
    /// <summary>
    /// Maps player id to the number of cards that player gives back; the host reads it in
    /// MulliganHostDraw. Add throws on a repeated key, so callers first check waitForList.
    /// </summary>
    public Dictionary<int, int> mullList = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by string player id; marks the bots that have already submitted in this mulligan.
    /// </summary>
    Dictionary<string, List<int>> botMulligan; 

    public void startPostDraw()
    {
        Debug.Log("starting post Draw");

        Trial_Timer_System.me.Stop_Timer("TrialStage");

        //Check if we need to play mulligan
        if (mull)
        {
            // Cleared before the work starts, so any later call takes the else branch.
            mull = false;
            //Make sure UI is active & registers your hand
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan);
            // The mulligan UI receives an array made from the current hand.
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan).GetComponent<UI_Trial_Mulligan>().Init(Deck_System.me.clientsHand.value.ToArray());

            List<int> botIDs = new List<int>();

            //Add listeners for selecting the cards you want to mulligan
            Deck_System.me.openPoint.OnDataRecived.RemoveAllListeners();
            // The old listeners are removed first so that earlier handlers on the shared openPoint
            // do not also react to mulligan messages.
            Deck_System.me.openPoint.OnDataRecived.AddListener( () => {
                // Message layout: [0] sender id, [1] a flag, [2] the number of cards that player
                // gives back.
                List<int> data = (List<int>)Deck_System.me.openPoint.data;
                // A repeat from the same sender is ignored, which keeps mullList.Add from seeing a
                // duplicate key.
                if (!Deck_System.me.waitForList.Contains(data[0]))
                {
                    mullList.Add(data[0], data[2]);
                    Deck_System.me.waitForList.Add(data[0]);
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(data[0]).Show_Ok();
                    Debug.Log(Deck_System.me.waitForList.Count + " : id " + data[0]);
                }

                //Automatically add Disconected Players
                foreach (PlayerInfo player in Deck_System.me.players.value)
                {
                    // Disconnected players are marked done so they cannot hold up the count.
                    if (player.disconected && !Deck_System.me.waitForList.Contains(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")))) {
                        Deck_System.me.waitForList.Add(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                    }
                }

                // Compared against all players, disconnected ones included, which is why they were
                // added above.
                if (Deck_System.me.waitForList.Count >= Deck_System.me.players.value.Count)
                {
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>().HideEndTurn();
                    Hero_Stage.me.Hide_Popup("MULLIGAN_POPUP_WAIT");
                    Deck_System.me.openPoint.OnDataRecived.RemoveAllListeners();
                    // After everyone has submitted, only a message from HostID with -1 in slot 1
                    // ends the stage; all other messages are ignored.
                    Deck_System.me.openPoint.OnDataRecived.AddListener( () => {
                        List<int> innerData = (List<int>)Deck_System.me.openPoint.data;
                        if (innerData[0] == Hero_Stage.me.HostID.value && innerData[1] == -1)
                        {
                            postDrawDone.Invoke();
                            mulliganActive = false;
                            Players_To_UI.me.ClearIconNotices(true, false, false);
                        }
                    });
                    // Every client calls this, but it does nothing unless this client is the host.
                    MulliganHostDraw();
                }
            });


            UI_Trial_Hand handUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>();
            // The button is found by child positions 4 then 0 under the hand UI, so reordering
            // that hierarchy breaks this lookup.
            Button handDoneButton = handUI.transform.GetChild(4).GetChild(0).GetComponent<Button>();
            handDoneButton.onClick.RemoveAllListeners();
            handDoneButton.onClick.AddListener( () => {
                Trial_Timer_System.me.sendTimerEnd("MulliganStage", Deck_System.me.myID.value);
                Trial_Timer_System.me.Stop_Timer("MulliganStage");
                Hero_Stage.me.Display_Popup("MULLIGAN_POPUP_WAIT", false);
                // Done returns the card values chosen for the mulligan.
                List<int> list = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan).GetComponent<UI_Trial_Mulligan>().Done();
                if (list.Count > 0)
                {
                    Debug.Log(list);
                    List<int> mullIndexList = new List<int>();
                    foreach (int num in list)
                    {
                        // Card values become hand positions, which are then sorted and reversed:
                        // picks at positions 0 and 2 become [2, 0], so DiscardCards receives the
                        // highest position first.
                        mullIndexList.Add(Deck_System.me.clientsHand.value.IndexOf(num));
                    }
                    mullIndexList.Sort();
                    mullIndexList.Reverse();
                    StartCoroutine(Deck_System.me.DiscardCards(mullIndexList));
                }
                else
                {
                    // With nothing chosen, this client publishes [myID, 0, 0] straight away so it
                    // still counts as submitted, with zero cards to redraw.
                    List<int> b = new List<int>();
                    b.Add(Deck_System.me.myID.value);
                    b.Add(0);
                    b.Add(0);
                    Deck_System.me.openPoint.data = b;
                }
                handUI.HideEndTurn();
            });
            handUI.DisplayEndTurn();



            // botIDs gets the id of every connected player in the PlayersInGame list, not only
            // bots.
            foreach (PlayerInfo player in System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame").value)
            {
                if (!player.disconected)
                {
                    botIDs.Add(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                }
            }

            // On timeout, the same flow as the done button runs, but it first puts the submission
            // listener back, replacing whatever listener is on openPoint at that moment.
            Trial_Timer_System.me.Start_Timer("MulliganStage", delegate {
                List<int> num = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan).GetComponent<UI_Trial_Mulligan>().Done();
                Deck_System.me.openPoint.OnDataRecived.RemoveAllListeners();
                Deck_System.me.openPoint.OnDataRecived.AddListener( () => {
                    List<int> innerData = (List<int>)Deck_System.me.openPoint.data;
                    if (!Deck_System.me.waitForList.Contains(innerData[0]))
                    {
                        mullList.Add(innerData[0], innerData[2]);
                        Deck_System.me.waitForList.Add(innerData[0]);
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(innerData[0]).Show_Ok();
                        Debug.Log(Deck_System.me.waitForList.Count +" : id "+ innerData[0]);
                    }


                    //Automatically add Disconected Players
                    foreach (PlayerInfo player in Deck_System.me.players.value)
                    {
                        if (player.disconected && !Deck_System.me.waitForList.Contains(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")))) {
                            Deck_System.me.waitForList.Add(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        }
                    }

                    Debug.Log(Deck_System.me.waitForList.Count + " : id " + innerData[0]);

                    if (Deck_System.me.waitForList.Count >= Deck_System.me.players.value.Count)
                    {
                        handUI.HideEndTurn();
                        Hero_Stage.me.Hide_Popup("MULLIGAN_POPUP_WAIT");
                        Deck_System.me.openPoint.OnDataRecived.RemoveAllListeners();
                        Deck_System.me.openPoint.OnDataRecived.AddListener( () => {
                            List<int> rData = (List<int>)Deck_System.me.openPoint.data;
                            if (rData[0] == Hero_Stage.me.HostID.value && rData[1] == -1)
                            {
                                postDrawDone.Invoke();
                                mulliganActive = false;
                                Players_To_UI.me.ClearIconNotices(true, false, false);
                            }
                        });
                        MulliganHostDraw();
                    }
                });
                if (num.Count > 0)
                {
                    Debug.Log(num);
                    List<int> numList = new List<int>();
                    foreach (int j in num)
                    {
                        numList.Add(Deck_System.me.clientsHand.value.IndexOf(j));
                    }
                    numList.Sort();
                    numList.Reverse();
                    StartCoroutine(Deck_System.me.DiscardCards(numList));
                }
                else
                {
                    List<int> b = new List<int>();
                    b.Add(Deck_System.me.myID.value);
                    b.Add(0);
                    b.Add(0);
                    Deck_System.me.openPoint.data = b;
                }
            }, true, true, botIDs);


            // Only the host drives bot mulligans.
            if (Deck_System.me.isHost.value == 1)
            {
                StartCoroutine(HostBotFunction());
            }

        }
        else
        {
            mulliganActive = false;
            if (postDrawActions.Count <= 0)
            {
                postDrawDone.Invoke();
            }
        }
    }

    /// <summary>
    /// On the host, draws mullList[player] cards for each player; for example {3: 2, 5: 0} gives
    /// two draws for player 3 and none for player 5. It then publishes [myID, -1], the signal the
    /// listeners accept when the sender matches HostID.
    /// </summary>
    private void MulliganHostDraw()
    {
        if (Deck_System.me.isHost.value == 1)
        {
            //Mulligan
            foreach (int player in mullList.Keys)
            {
                if (mullList[player] > 0)
                {
                    for (int x = 0; x < mullList[player]; x++)
                    {
                        Deck_System.me.drawCardForPlayer(player);
                    }
                }
            }
            // Reset so that a stale count cannot be drawn again.
            mullList = new Dictionary<int, int>();

            List<int> b = new List<int>();
            b.Add(Deck_System.me.myID.value);
            b.Add(-1);
            Deck_System.me.openPoint.data = b;
        }
    }

    public void nextHero()
    {
    }

    /// <summary>
    /// Stops at once if bots are not active. Otherwise, every 0.5 real seconds while mulliganActive
    /// holds, each bot that has not yet submitted may submit. A submission sends the bot's timer
    /// end, publishes the same message a human client sends, starts its discards, and then pauses 2
    /// seconds.
    /// </summary>
    IEnumerator HostBotFunction()
    {
        if (!Trial_Bot_Hand.instance.isBotActive())
        {
            yield break;
        }

        botMulligan = new Dictionary<string, List<int>>();

        mulliganActive = true;
        while (mulliganActive)
        {
            foreach(PlayerInfo player in Deck_System.me.players.value)
            {
                if (player.bot && !botMulligan.ContainsKey(player.id))
                {
                    // The integer Range excludes its maximum and so yields 0 to 10; a roll of 9 or
                    // 10 gives each check a 2-in-11 chance.
                    int chance = UnityEngine.Random.Range(0, 11);
                    if (chance >= 9)
                    {
                        List<int> botReDraw = Trial_Bot_Hand.instance.GetMulliganRedraw(player.id);
                        
                        botMulligan.Add(player.id, botReDraw);
                        Debug.Log("Bot: Mull redraw count: " + botReDraw.Count);
                        Trial_Timer_System.me.sendTimerEnd("MulliganStage", int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));

                        List<int> b = new List<int>();
                        b.Add(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        b.Add(0);
                        b.Add(botReDraw.Count);
                        // Sent in the same layout as a human submission, so the listeners record
                        // this bot's redraw count in mullList.
                        Deck_System.me.openPoint.data = b;

                        StartCoroutine(botDiscardCards(player.id, botReDraw));
                        yield return new WaitForSecondsRealtime(2f);
                    }
                }
            }

            yield return new WaitForSecondsRealtime(0.5f);
        }
    }

    /// <summary>
    /// Walks botReDraw from its last entry to its first, dropping one card every 0.25 real seconds.
    /// </summary>
    IEnumerator botDiscardCards(string botID, List<int> botReDraw)
    {
        for (int i = botReDraw.Count - 1; i >= 0; i--)
        {
            Deck_System.me.botDropCard(int.Parse(botID, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")), botReDraw[i]);
            yield return new WaitForSecondsRealtime(0.25f);
        }
    }
}
