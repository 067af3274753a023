/*
 * Links the trial stage's card rules to its UI and to networked data points, with a single active
 * instance reachable through the static me that Start sets. Each incoming played card is checked
 * against the trial's suits and the player's card limit, then either accepted (energy, events,
 * card display) or handed back to Deck_System, after which GameplayTrial's spell queue is pumped
 * again. Hero effects collect cards from players, one card each through cardSubmitedWebPoint or
 * whole hands through multiCardSendPoint, into submitedPlayers and submitedCards. Expected senders
 * are trimmed as players disconnect, and HeroProcessing advances once everyone has sent; the king
 * then hands the pool out as cards or as energy. The local hand is gated by mode (0 trial rules, 1
 * any card, 2 nothing), and Trial_Timer_System timers make random choices when a player runs out
 * of time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Kickers.Audio;
using UnityEngine.Localization.Tables;
using UnityEngine.Events;
using System.Globalization;
using System;

public class Trial_To_UI : MonoBehaviour
{
    /// <summary>
    /// trialCards holds the cards of the current trial; incoming cards are valid only if some trial
    /// card shares their suit, and an empty list keeps updateTrialPlayerClicks from touching the
    /// hand.
    /// </summary>
    [Header("Trial Cards")]
    public CardList_Reference trialCards;
    /// <summary>
    /// Index into deck.value of the card the local player last chose; the cardSubmited listeners
    /// and timer fallbacks read it when building network payloads.
    /// </summary>
    public Int_Reference submitedCard;
    /// <summary>
    /// Lookup table from card index to CardData, used to turn network card indices into suits and
    /// UI ids.
    /// </summary>
    public CardList_Reference deck;
    public UI_Trial_Trial trialUI;
    public Int_Reference myId;
    public static Trial_To_UI me;
    public IntList_Reference passedPlayers;
    public IntList_Reference playersDone;
    public PlayerList_Reference players;
    /// <summary>
    /// Hand selection mode read by handUpdate: 0 applies trial rules, 1 allows any card and 2
    /// allows none; pickAnyCard and discardCards set 1, and a finished submission sets 2.
    /// </summary>
    public Int_Reference mode;
    /// <summary>
    /// Raised by handUpdate(true); pickAnyCard and discardCards clear it and attach their own
    /// one-shot listener, so only one submission flow reacts at a time.
    /// </summary>
    public UnityEvent cardSubmited;
    public New_SOLTERIO_WebData cardSubmitedWebPoint;
    public New_SOLTERIO_WebData continueHeroWebPoint;
    public New_SOLTERIO_WebData cardGivePoint;
    public New_SOLTERIO_WebData multiCardSendPoint;
    /// <summary>
    /// submitedPlayers and submitedCards fill up in parallel as submissions arrive; a flow counts
    /// as complete when submitedPlayers reaches the size of the expected-sender list.
    /// </summary>
    public IntList_Reference submitedPlayers;
    public IntList_Reference submitedCards;
    /// <summary>
    /// playersToSubmit lists who must send cards and playersToDistrabute lists who may receive
    /// them; both are rebuilt at the start of each hero flow and pruned by
    /// SubmissionDisconnectCheck.
    /// </summary>
    public IntList_Reference playersToSubmit;
    public IntList_Reference playersToDistrabute;
    public Int_Reference kingId;
    public Deck_System deck_system;
    /// <summary>
    /// Discards still owed in the current discardCards flow, shared by its timer callback and its
    /// cardSubmited listener.
    /// </summary>
    int cardsToDiscard;
    public New_SOLTERIO_WebData openWebPoint;
    public Int_Reference energyChange;
    /// <summary>
    /// Number of energy points the king still has to hand out, set from the pool size in
    /// hand_out_cards_as_Energy and spent in auto_Hand_Out_Cards_As_Energy.
    /// </summary>
    public Int_Reference energyTickTracker;
    int lastPlayerCard = -1;
    int lastCount;
    /// <summary>
    /// Publishes this component as the shared instance; any call through Trial_To_UI.me before
    /// Start has run will find it unset.
    /// </summary>
    public void Start()
    {
        me = this;
    }

    /// <summary>
    /// Caches the trial menu's UI_Trial_Trial component, but only when nothing is cached yet and
    /// the menu currently exists.
    /// </summary>
    public void trialLink()
    {
        if (trialUI == null)
        {
            if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial) != null)
            {
                trialUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial).GetComponent<UI_Trial_Trial>();
            }
        }
    }

    void Update()
    {
    }
    /// <summary>
    /// Maps each card to its UI id with CardToUIid, keeping list order, so index n of the result
    /// matches trial card n.
    /// </summary>
    int[] CardsToUIid(List<CardData> cardList)
    {
        List<int> retVal = new List<int>();
        for (int i = 0; i < cardList.Count; i++)
        {
            retVal.Add(CardToUIid(cardList[i]));
        }
        return (retVal.ToArray());
    }



    /// <summary>
    /// Builds a UI id by adding 40 for CardType 5, adding a suit offset (suit 1 → 20, 2 → 30, 3 →
    /// 10, 4 → 40, any other suit → 0) and then adding SpellType. Example: CardType 5, suit 1,
    /// SpellType 3 gives 40 + 20 + 3 = 63; CardType 0, suit 3, SpellType 2 gives 10 + 2 = 12.
    /// </summary>
    int CardToUIid(CardData card)
    {
        int retVal = 0;

        if (card.CardType == 5)
        {
            retVal += 40;
        }

        switch (card.CardSuit)
        {
            case 1:
                {
                    retVal += 20;
                    break;
                }
            case 2:
                {
                    retVal += 30;
                    break;
                }
            case 3:
                {
                    retVal += 10;
                    break;
                }
            case 4:
                {
                    retVal += 40;
                    break;
                }
        }

        retVal += card.SpellType;

        return (retVal);
    }

    /// <summary>
    /// Re-fetches the trial menu each call, sends it the trial card ids and then refreshes which
    /// hand cards can be clicked.
    /// </summary>
    public void sendTrialToUI()
    {
        trialUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial).GetComponent<UI_Trial_Trial>();
        if (trialUI == null)
        {
            Debug.LogError("UI_Trial_Trial has yet to have been opened");
        }
        else
        {
            Debug.Log("Opening the Trial UI");
        }
        int[] uiArray = CardsToUIid(trialCards.value);

        // Participants see the menu and non-participants get the invisible variant; once the menu
        // has been shown, both just reset it with the new cards.
        if (GameplayTrial.me.participatingList.value.Contains(myId.value))
        {
            if (trialUI.hasShown)
            {
                trialUI.Reset_Trial(uiArray);
            }
            else
            {
                trialUI.Show_Menu(uiArray);
            }
        }
        else
        {
            if (trialUI.hasShown)
            {
                trialUI.Reset_Trial(uiArray);
            }
            else
            {
                trialUI.Show_Menu_Invisible(uiArray);
            }
        }

        updateTrialPlayerClicks();
    }

    public void sendPlayerSubmitedToUI()
    {
        sendPlayerSubmitedToUI(submitedCard.value);
    }

    /// <summary>
    /// i is a deck index, not a hand position; the card is shown as the UI id from CardToUIid, and
    /// hand clickability is recomputed because a card was just played.
    /// </summary>
    public void sendPlayerSubmitedToUI(int i)
    {
        CardData card = deck.value[i];
        trialUI.Display_Player_Card(CardToUIid(card));
        updateTrialPlayerClicks();
    }

    public void reciveListViaSOLTERIO(New_SOLTERIO_WebData data)
    {

    }

    /// <summary>
    /// data.data must hold a List&lt;int&gt;, which is copied into an array before queuing; the
    /// queue count in the log includes the entry just added.
    /// </summary>
    public void sendViaSOLTERIO(New_SOLTERIO_WebData data)
    {
        GameplayTrial _gTrial = GameplayTrial.me;

        // While a card is being processed or the queue already has items, the new entry only waits.
        // Otherwise the enqueue is followed by an explicit process call to start it.
        if (_gTrial.spellProcessing || _gTrial.spellQueue.Count > 0)
        {
            _gTrial.spellQueue.Enqueue(((List<int>)data.data).ToArray());
        }
        else
        {
            _gTrial.spellQueue.Enqueue(((List<int>)data.data).ToArray());
            _gTrial.processSpellQue();
        }
        Debug.Log("New card added to Queue new length: " + _gTrial.spellQueue.Count.ToString());
    }

    /// <summary>
    /// data[0] is the sending player's id and data[1] the card's deck index. The card is accepted
    /// only if its suit matches a trial card, the sender is known, the player's card limit is not
    /// exceeded and the trial is active; otherwise it goes to Deck_System.CardDrawDiscard.
    /// Whichever way it goes, processSpellQue is called at the end so the queue moves on.
    /// </summary>
    public void reciveEnergyCard(int[] data)
    {
        GameplayTrial _gTrial = GameplayTrial.me;

        // With no trial menu open, the card is not evaluated and goes straight to CardDrawDiscard.
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial) != null)
        {
            //Work with incoming data
            bool valid = false;

            CardData cdata = deck.value[data[1]];

            Debug.Log("card recived suit: " + cdata.CardSuit);
            // Suit match against any one trial card is enough; the loop stops at the first match.
            foreach (CardData card in trialCards.value)
            {
                if (card.CardSuit == cdata.CardSuit)
                {
                    valid = true;
                    break;
                }
            }

            // Parsing the id's own ToString output with en-US returns the same integer, so this
            // lookup uses data[0] unchanged.
            PlayerInfo info = Players_To_UI.me.GetPlayer(int.Parse(data[0].ToString(), new CultureInfo("en-US")), false);
            if (info != null)
            {
                if (data[0] == myId.value)
                {
                    // cardsPlayed rises before the limit check, and it rises even for cards later
                    // found invalid.
                    info.cardsPlayed++;
                    // The local buffer counts cards sent but not yet confirmed; each confirmation
                    // releases one, never going below zero, so updateTrialPlayerClicks does not
                    // count a card twice.
                    if (GameplayTrial.me.cardsPlayedBuffer > 0)
                    {
                        GameplayTrial.me.cardsPlayedBuffer--;
                    }
                }
                else
                {
                    if (Trial_Bot_Hand.instance.PlayerIsBot(info.id))
                    {
                        Trial_Bot_Hand.instance.ModifyBotCardBuffer(info.id, -1);
                        info.cardsPlayed++;
                    }
                    else
                    {
                        info.cardsPlayed++;
                    }

                }
                // Strictly greater: with cardMax 2, the second card brings cardsPlayed to 2 and is
                // still accepted, while a third reaches 3 and is rejected.
                if (info.cardsPlayed > info.cardMax)
                {
                    valid = false;
                }
            }
            if (info == null)
            {
                valid = false;
            }
            if (!GameplayTrial.me.trialActive)
            {
                valid = false;
            }
            if (valid)
            {
                Debug.Log("played energy card count: " + info.cardsPlayed);
                int id = data[0];
                int sentCard = data[1];
                // passedPlayers gets each id at most once, however many cards that player plays.
                if (!passedPlayers.value.Contains(id))
                {
                    passedPlayers.value.Add(id);
                }
                Players_To_UI.me.ShowIconNotice(id, true, false, false);
                Players_To_UI.me.LocalEnergyUpdate(id, 0, 1);
                // Only the local player and bots get the energy and submission bookkeeping and the
                // trial events here; other human players only get the icon, local energy update
                // and card display.
                if (id == myId.value)
                {
                    energyChange.value++;
                    _gTrial.submitedList.value.Add(sentCard);
                    // The local hand locks once the accepted count reaches cardMax, matching the
                    // strict check above, so no card past the limit can be picked.
                    if (info.cardsPlayed >= info.cardMax)
                    {
                        UI_Trial_Hand.me.lockHand();
                    }
                    _gTrial.onTrialCard.Invoke(deck_system.cardDeck.value[sentCard], id);
                    _gTrial.onEnergyRecived.Invoke(id);

                }
                else if (Trial_Bot_Hand.instance.PlayerIsBot(id))
                {
                    Trial_Bot_Hand.instance.ChangeBotEnergyChange(id.ToString(), 1);
                    Trial_Bot_Hand.instance.BotSubmitCard(id.ToString(), sentCard);
                    _gTrial.onTrialCard.Invoke(deck_system.cardDeck.value[sentCard], id);
                    _gTrial.onEnergyRecived.Invoke(id);
                }
                // Every accepted card is shown on the trial UI, whoever played it.
                sendPlayerSubmitedToUI(sentCard);

            }
            else
            {
                int id = data[0];
                int sentCard = data[1];

                Debug.Log("card cant be played for " + id);
                Deck_System.me.CardDrawDiscard(id, sentCard, true);
                // Only the local player's hand needs its clickable cards recomputed after a card
                // is handed back.
                if (id == myId.value)
                {
                    updateTrialPlayerClicks();
                }
            }

        }
        else
        {
            Deck_System.me.CardDrawDiscard(data[0], data[1], true);
            if (myId.value == data[0])
            {
                updateTrialPlayerClicks();
                Debug.LogWarning("Returning Card, it is not currently the Trial Stage.");
            }
        }
        _gTrial.processSpellQue();
    }

    /// <summary>
    /// Active only in game states 2 and 5 with a non-empty trial. The local player must be a
    /// participant, or the participant list must be empty. Full trial rules apply while cardsPlayed
    /// plus the unconfirmed buffer is below cardMax and the player is not in playersDone; otherwise
    /// the restricted rule set is used. Example: cardsPlayed 1, buffer 1, cardMax 2 gives 2 &lt; 2,
    /// which is false, so the restricted set applies.
    /// </summary>
    public void updateTrialPlayerClicks()
    {
        if (((Core_Hook_System.me.CurrentGameState.value == 2 && trialCards.value.Count > 0) ||
            (Core_Hook_System.me.CurrentGameState.value == 5 && trialCards.value.Count > 0)))
        {
            // The lookup passes true as its second argument, while reciveEnergyCard passes false;
            // the code does not null-check the result here.
            PlayerInfo playerInfo = Players_To_UI.me.GetPlayer(myId.value, true);
            if (GameplayTrial.me.participatingList.value.Contains(myId.value) || GameplayTrial.me.participatingList.value.Count == 0)
            {
                if (playerInfo.cardsPlayed + GameplayTrial.me.cardsPlayedBuffer < playerInfo.cardMax && !playersDone.value.Contains(myId.value))
                {
                    UI_Trial_Hand.me.update_Hand_Rules_Based_On_Trial_List(trialCards);
                }
                else
                {
                    UI_Trial_Hand.me.update_Hand_Rules_Based_On_Trial_List_No_Energy_No_SPELLE(trialCards);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the trial menu is not open.
    /// </summary>
    public void closeMenu()
    {
        GameObject g = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial);
        if (g != null)
        {
            g.GetComponent<UI_Trial_Trial>().Close_Menu();
        }
    }

    /// <summary>
    /// invoke = true fires the current cardSubmited listener before the hand is refreshed, so a
    /// submission flow can set mode to 2 first and the refresh below applies its result.
    /// </summary>
    public void handUpdate(bool invoke)
    {
        if (invoke)
        {
            cardSubmited.Invoke();
        }

        if (mode.value == 0)
        {
            updateTrialPlayerClicks();
        }
        else if (mode.value == 1)
        {
            // Modes 1 and 2 only change the hand of participants, or of everyone when the
            // participant list is empty.
            if (GameplayTrial.me.participatingList.value.Contains(myId.value) || GameplayTrial.me.participatingList.value.Count == 0)
            {
                UI_Trial_Hand.me.Update_Selection_Rule(UI_Trial_Hand.selectionRule.all);
            }

        }
        else if (mode.value == 2)
        {
            if (GameplayTrial.me.participatingList.value.Contains(myId.value) || GameplayTrial.me.participatingList.value.Count == 0)
            {
                UI_Trial_Hand.me.Update_Selection_Rule(UI_Trial_Hand.selectionRule.none);
            }

        }
    }

    /// <summary>
    /// Lets the local player give up one card of their choice. A manual pick fires cardSubmited; if
    /// the CardPickTimer runs out first, a random card from clientsHand is used. Both paths send
    /// [myId, card] on cardSubmitedWebPoint and set mode to 2, which ends the flow.
    /// </summary>
    public void pickAnyCard()
    {
        mode.value = 1;
        handUpdate(false);

        HeroProcessing.me.heroWait();

        List<int> data1 = new List<int>();
        data1.Add(myId.value);

        Trial_Timer_System.me.Start_Timer("CardPickTimer", () =>
        {
            Debug.Log("Card Pick Over");

            if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question) != null)
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question).GetComponent<UI_Trial_Question>().Close_Anim(delegate
                {
                    UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question);
                });
            }
            // The mode 1 check makes the timeout do nothing when the manual listener has already
            // submitted and set mode to 2.
            if (mode.value == 1)
            {
                submitedCard.value = Deck_System.me.clientsHand.value[UnityEngine.Random.Range(0, Deck_System.me.clientsHand.value.Count)];

                Hand_To_UI.me.dropCardFromUI(submitedCard.value);
                deck_system.dropCard(submitedCard.value);
                List<int> data = new List<int>();
                data.Add(myId.value);
                data.Add(submitedCard.value);
                mode.value = 2;
                cardSubmitedWebPoint.data = data;
                cardSubmited.RemoveAllListeners();
            }
        }, true, true, data1);

        // Clearing first leaves exactly one listener, so listeners from earlier flows cannot also
        // react to this pick.
        cardSubmited.RemoveAllListeners();
        cardSubmited.AddListener(delegate
        {
            if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question) != null)
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question).GetComponent<UI_Trial_Question>().Close_Anim(delegate
                {
                    UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question);
                });
            }
            deck_system.dropCard(submitedCard.value);
            List<int> data = new List<int>();
            data.Add(myId.value);
            data.Add(submitedCard.value);
            mode.value = 2;
            cardSubmitedWebPoint.data = data;
            // The listener removes itself after one submission, and it also stops the timer so the
            // random fallback cannot send a second card.
            cardSubmited.RemoveAllListeners();

            Trial_Timer_System.me.Stop_Timer("CardPickTimer");
        });
    }
    /// <summary>
    /// Asks the local player to discard count cards, then adds Energy to their energy once done.
    /// Manual picks go through the cardSubmited listener; on timeout the CardDiscard callback drops
    /// random cards from Hand_To_UI's hand until the count or the hand runs out. Both paths finish
    /// the same way: mode 2, question menu closed, hand locked, energy update and [myId] sent on
    /// openWebPoint.
    /// </summary>
    public void discardCards(int count, int Energy)
    {

        List<int> data1 = new List<int>();
        data1.Add(myId.value);
        Trial_Timer_System.me.Start_Timer("CardDiscard", () =>
        {
            Debug.Log("CardDiscard Over");
            // Each pass settles one owed discard, dropping a random card if any are left, so the
            // loop runs at most cardsToDiscard times.
            while (cardsToDiscard > 0)
            {
                if (Hand_To_UI.me.hand.value.Count > 0)
                {

                    int ranSelect = UnityEngine.Random.Range(0, Hand_To_UI.me.hand.value.Count);

                    submitedCard.value = Hand_To_UI.me.hand.value[ranSelect];
                    deck_system.dropCard(submitedCard.value);
                    Hand_To_UI.me.dropCardFromUI(submitedCard.value);
                    List<int> data = new List<int>();
                    data.Add(myId.value);
                    data.Add(submitedCard.value);
                    cardSubmitedWebPoint.data = data;
                    cardsToDiscard--;
                    Debug.Log("hand count is: " + Hand_To_UI.me.hand.value.Count);
                }
                else
                {
                    cardsToDiscard--;
                }

                // Stops early on an empty hand; example: count 3 with 2 cards in hand finishes
                // after two drops without counting the third.
                if (cardsToDiscard <= 0 || Hand_To_UI.me.hand.value.Count <= 0)
                {
                    mode.value = 2;

                    if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question) != null)
                    {
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question).GetComponent<UI_Trial_Question>().Close_Anim(delegate
                        {
                            UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question);
                        });
                    }
                    UI_Trial_Hand.me.lockHand();
                    Debug.Log("auto discard done");

                    if (Energy > 0)
                    {
                        Debug.Log("give energy");
                        Players_To_UI.me.SendEnergyUpdate(myId.value, 0, Energy);
                    }
                    List<int> data = new List<int>();
                    data.Add(myId.value);
                    openWebPoint.data = data;
                }
            }
            Debug.Log("all cards auto discarded");

        }, true, true, data1);
        HeroProcessing.me.heroWait();
        cardSubmited.RemoveAllListeners();
        // cardsToDiscard is set after the timer starts, but the callback only reads it when the
        // timer expires, so it sees this value.
        cardsToDiscard = count;
        mode.value = 1;
        handUpdate(false);
        cardSubmited.AddListener(delegate
        {
            Debug.Log("Cards left to discard: " + cardsToDiscard);
            // A pick after all discards are done is not discarded: the card goes back on
            // cardGivePoint as [myId, card, -1] and the hand stops accepting picks.
            if (cardsToDiscard == 0)
            {
                deck_system.dropCard(submitedCard.value);
                Debug.Log("No more Cards to discard, returning Card to hand.");
                List<int> data = new List<int>();
                data.Add(myId.value);
                data.Add(submitedCard.value);
                data.Add(-1);
                cardGivePoint.data = data;
                UI_Trial_Hand.me.Update_Selection_Rule(UI_Trial_Hand.selectionRule.none);
            }
            else
            {
                deck_system.dropCard(submitedCard.value);
                // Each manual discard sends [myId, card] on cardSubmitedWebPoint; with count 2,
                // the second pick brings the counter to 0 and finishes the flow.
                cardsToDiscard--;
                List<int> data = new List<int>();
                data.Add(myId.value);
                data.Add(submitedCard.value);
                cardSubmitedWebPoint.data = data;


                Debug.Log("hand count is: " + Hand_To_UI.me.hand.value.Count);
                if (cardsToDiscard <= 0 || Hand_To_UI.me.hand.value.Count <= 0)
                {
                    mode.value = 2;

                    if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question) != null)
                    {
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question).GetComponent<UI_Trial_Question>().Close_Anim(delegate
                        {
                            UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Question);
                        });
                    }
                    UI_Trial_Hand.me.lockHand();
                    Debug.Log("discard done");

                    if (Energy > 0)
                    {
                        Debug.Log("give energy");
                        Players_To_UI.me.SendEnergyUpdate(myId.value, 0, Energy);
                    }
                    List<int> data2 = new List<int>();
                    data2.Add(myId.value);
                    openWebPoint.data = data2;
                }
            }
        });
    }
    public void clearSubmitCardEvents()
    {
        cardSubmited.RemoveAllListeners();
    }

    /// <summary>
    /// Sends [myId, submitedCard] on multiCardSendPoint and sets mode to 2 so the hand takes no
    /// more picks.
    /// </summary>
    public void sendAllCards()
    {
        List<int> data = new List<int>();
        data.Add(myId.value);
        data.Add(submitedCard.value);
        mode.value = 2;
        multiCardSendPoint.data = data;
    }

    /// <summary>
    /// Drops the ids of disconnected players from both expected lists, so a completion check such
    /// as submitedPlayers.Count &gt;= playersToSubmit.Count can pass without waiting for them.
    /// </summary>
    public void SubmissionDisconnectCheck()
    {
        for (int i = 0; i < playersToSubmit.value.Count; i++)
        {
            foreach (var player in players.value)
            {
                if (playersToSubmit.value[i] == int.Parse(player.id, new CultureInfo("en-US")))
                {
                    if (player.disconected == true)
                    {
                        // Stepping i back after RemoveAt makes the next pass look at the element
                        // that moved into slot i; break leaves the inner loop, so each list entry
                        // is removed at most once.
                        playersToSubmit.value.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
        }

        for (int i = 0; i < playersToDistrabute.value.Count; i++)
        {
            foreach (var player in players.value)
            {
                if (playersToDistrabute.value[i] == int.Parse(player.id, new CultureInfo("en-US")))
                {
                    if (player.disconected == true)
                    {
                        playersToDistrabute.value.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a pool of cardCount cards from the deck for the side given by kingSide, whose
    /// connected players become the recipients. Side 0 means players whose _Dark_DO_NOT_USE is
    /// false and side 1 means those where it is true. Only the host then calls sendContinue.
    /// </summary>
    public void drawCardsForSide(int cardCount, int kingSide)
    {
        HeroProcessing.me.heroWait();
        playersToDistrabute.value = new List<int>();
        submitedCards.value = new List<int>();
        foreach (var player in players.value)
        {
            if (player.disconected == false)
            {
                if (player._Dark_DO_NOT_USE == false)
                {
                    if (kingSide == 0)
                    {
                        playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                }
                else
                {
                    if (kingSide == 1)
                    {
                        playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                }
            }
        }
        
        // Draws in deckOrder order from position cardCount, advancing it each time; if the read
        // throws, as when the position runs past the end of deckOrder, the deck is reset and the
        // card is drawn from the new position.
        for (int i = 0; i < cardCount; i++)
        {
            try
            {
                int decknum = deck_system.deckOrder.value[deck_system.cardCount.value];
                deck_system.cardCount.value++;
                submitedCards.value.Add(decknum);
            }
            catch
            {
                deck_system.resetDeck();
                int decknum = deck_system.deckOrder.value[deck_system.cardCount.value];
                deck_system.cardCount.value++;


                submitedCards.value.Add(decknum);

            }
        }
        if (Hero_Stage.me.HostID.value == myId.value)
        {
            HeroProcessing.me.sendContinue();
        }
    }

    /// <summary>
    /// Collects the full hands of the connected players on targetSide into the pool, with the
    /// connected players on kingSide as recipients. Senders are counted from multiCardSendPoint
    /// messages, and the host continues the hero flow once every expected sender has sent or none
    /// are expected.
    /// </summary>
    public void getAllCards(int targetSide, int kingSide)
    {
        HeroProcessing.me.heroWait();
        Debug.Log("Get all cards start " + targetSide + " " + kingSide);
        submitedCards.value = new List<int>();
        submitedPlayers.value = new List<int>();
        playersToDistrabute.value = new List<int>();
        playersToSubmit.value = new List<int>();
        foreach (var player in players.value)
        {
            if (player.disconected == false)
            {
                if (player._Dark_DO_NOT_USE == false)
                {
                    if (targetSide == 0)
                    {
                        playersToSubmit.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                    if (kingSide == 0)
                    {
                        playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                }
                else
                {
                    if (targetSide == 1)
                    {
                        playersToSubmit.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                    if (kingSide == 1)
                    {
                        playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                }
            }
        }

        if (playersToSubmit.value.Contains(myId.value))
        {
            // The local sender saves its hand and marks a deck task; sendCards runs only when
            // taskDone fires, which follows the full-hand discard started on the next lines.
            deck_system.saveHand();
            deck_system.task = true;
            deck_system.taskDone.AddListener(delegate
            {
                deck_system.sendCards();
            });
            deck_system.DiscardFullHand(myId.value);
        }

        multiCardSendPoint.OnDataRecived.RemoveAllListeners();
        multiCardSendPoint.OnDataRecived.AddListener(delegate
        {
            // Payload layout: element 0 is the sender's id and every further element is a card, so
            // [4, 12, 30] adds player 4 and cards 12 and 30.
            List<int> udata = (List<int>)multiCardSendPoint.data;
            submitedPlayers.value.Add(udata[0]);
            for (int i = 1; i < udata.Count; i++)
            {
                submitedCards.value.Add(udata[i]);
            }

            // Pruning disconnected senders before the count check lets the flow finish without
            // them.
            SubmissionDisconnectCheck();

            Debug.Log("cards recived from: " + udata[0] + ". Players to submit: " + submitedPlayers.value.Count + "/" + playersToSubmit.value.Count);


            if (submitedPlayers.value.Count >= playersToSubmit.value.Count)
            {
                Debug.Log("all players have submited");
                Debug.Log("total cards: " + submitedCards.value.Count);
                multiCardSendPoint.OnDataRecived.RemoveAllListeners();


                if (Hero_Stage.me.HostID.value == myId.value)
                {
                    HeroProcessing.me.sendContinue();
                    multiCardSendPoint.OnDataRecived.RemoveAllListeners();

                }
            }
        });

        // With no senders the listener is removed right away and the host continues at once, since
        // no message will ever arrive.
        if (playersToSubmit.value.Count == 0)
        {
            Debug.Log("no players to submit");
            multiCardSendPoint.OnDataRecived.RemoveAllListeners();
            if (Hero_Stage.me.HostID.value == myId.value)
            {
                HeroProcessing.me.sendContinue();
            }
        }
    }

    /// <summary>
    /// Same sender and recipient selection as getAllCards, but senders send their saved hand
    /// straight away without discarding it, and recipients discard their whole hand instead.
    /// </summary>
    public void copyAllCards(int targetSide, int kingSide)
    {
        HeroProcessing.me.heroWait();
        Debug.Log("Get all cards start " + targetSide + " " + kingSide);
        submitedCards.value = new List<int>();
        submitedPlayers.value = new List<int>();
        playersToDistrabute.value = new List<int>();
        playersToSubmit.value = new List<int>();
        foreach (var player in players.value)
        {
            if (player.disconected == false)
            {
                if (player._Dark_DO_NOT_USE == false)
                {
                    if (targetSide == 0)
                    {
                        playersToSubmit.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                    if (kingSide == 0)
                    {
                        playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                }
                else
                {
                    if (targetSide == 1)
                    {
                        playersToSubmit.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                    if (kingSide == 1)
                    {
                        playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }
                }
            }
        }

        if (playersToSubmit.value.Contains(myId.value))
        {
            deck_system.saveHand();
            deck_system.sendCards();
        }
        if (playersToDistrabute.value.Contains(myId.value))
        {
            deck_system.DiscardFullHand(myId.value);
        }

        multiCardSendPoint.OnDataRecived.RemoveAllListeners();
        multiCardSendPoint.OnDataRecived.AddListener(delegate
        {
            List<int> udata = (List<int>)multiCardSendPoint.data;
            submitedPlayers.value.Add(udata[0]);
            for (int i = 1; i < udata.Count; i++)
            {
                submitedCards.value.Add(udata[i]);
            }

            SubmissionDisconnectCheck();

            Debug.Log("cards recived from: " + udata[0] + ". Players to submit: " + submitedPlayers.value.Count + "/" + playersToSubmit.value.Count);


            if (submitedPlayers.value.Count >= playersToSubmit.value.Count)
            {
                Debug.Log("all players have submited");
                Debug.Log("total cards: " + submitedCards.value.Count);
                multiCardSendPoint.OnDataRecived.RemoveAllListeners();

                if (Hero_Stage.me.HostID.value == myId.value)
                {
                    HeroProcessing.me.sendContinue();
                    multiCardSendPoint.OnDataRecived.RemoveAllListeners();

                }

            }
        });

        if (playersToSubmit.value.Count == 0)
        {
            Debug.Log("no players to submit");
            multiCardSendPoint.OnDataRecived.RemoveAllListeners();
            if (Hero_Stage.me.HostID.value == myId.value)
            {
                HeroProcessing.me.sendContinue();
            }
        }
    }

    /// <summary>
    /// Collects one card from every connected player. Each player's first card is pooled and any
    /// later card from the same player is passed back to CardDrawDiscard. When the pool matches the
    /// connected count, continue_Hero runs on every client rather than only on the host. The local
    /// player is then prompted through pickAnyCard.
    /// </summary>
    public void cardsFromAllPlayers()
    {
        submitedCards.value = new List<int>();
        submitedPlayers.value = new List<int>();
        playersToDistrabute.value = new List<int>();
        foreach (var player in players.value)
        {
            if (player.disconected == false)
            {
                playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
            }
        }
        cardSubmitedWebPoint.OnDataRecived.RemoveAllListeners();
        cardSubmitedWebPoint.OnDataRecived.AddListener(delegate
        {
            List<int> udata = (List<int>)cardSubmitedWebPoint.data;

            if (submitedPlayers.value.Contains(udata[0]))
            {
                Deck_System.me.CardDrawDiscard(udata[0], udata[1], true);
            }
            else
            {
                submitedPlayers.value.Add(udata[0]);
                submitedCards.value.Add(udata[1]);
                Debug.Log("card recived: " + submitedPlayers.value.Count + "/" + playersToDistrabute.value.Count);

                SubmissionDisconnectCheck();

                if (submitedPlayers.value.Count >= playersToDistrabute.value.Count)
                {
                    Debug.Log("all players have submited");
                    cardSubmitedWebPoint.OnDataRecived.RemoveAllListeners();
                    HeroProcessing.me.continue_Hero();
                }
            }
        });
        pickAnyCard();
    }

    /// <summary>
    /// Collects one card from each connected player off side and pools them for the connected
    /// players on side. Players without cards are not asked, and the local player is asked through
    /// pickAnyCard only when it must send.
    /// </summary>
    public void cardsFromTeam(int side)
    {
        submitedCards.value = new List<int>();
        submitedPlayers.value = new List<int>();
        playersToDistrabute.value = new List<int>();
        playersToSubmit.value = new List<int>();

        PlayerInfo localInfo = null;

        foreach (var player in players.value)
        {
            if (side == 0)
            {
                // The else branch also catches disconnected players of the receiving side, but the
                // check below keeps every disconnected player, and any player with cardCount 0,
                // out of the sender list.
                if (player._Dark_DO_NOT_USE == false && player.disconected == false)
                {
                    playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                }
                else
                {
                    if (!(player.cardCount == 0 || player.disconected == true))
                    {
                        playersToSubmit.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }

                }
            }
            else
            {
                if (player._Dark_DO_NOT_USE == true && player.disconected == false)
                {
                    playersToDistrabute.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                }
                else
                {
                    if (!(player.cardCount == 0 || player.disconected == true))
                    {
                        playersToSubmit.value.Add(int.Parse(player.id, new CultureInfo("en-US")));
                    }

                }
            }

            if (int.Parse(player.id, new CultureInfo("en-US")) == myId.value)
            {
                localInfo = player;
            }
        }

        cardSubmitedWebPoint.OnDataRecived.RemoveAllListeners();
        cardSubmitedWebPoint.OnDataRecived.AddListener(delegate
        {
            List<int> udata = (List<int>)cardSubmitedWebPoint.data;

            // The wait popup appears on the sending client once its own card has come back over
            // the network.
            if (myId.value == udata[0])
            {
                Hero_Stage.me.Display_Popup("POPUP_CAELIUS_WAIT", false);
            }

            if (submitedPlayers.value.Contains(udata[0]))
            {
                Deck_System.me.CardDrawDiscard(udata[0], udata[1], true);
            }
            else
            {
                submitedPlayers.value.Add(udata[0]);
                submitedCards.value.Add(udata[1]);
                Debug.Log("card recived: " + submitedPlayers.value.Count);

                SubmissionDisconnectCheck();

                if (submitedPlayers.value.Count >= playersToSubmit.value.Count)
                {
                    Debug.Log("all players have submited");
                    HeroProcessing.me.continue_Hero();
                    cardSubmitedWebPoint.OnDataRecived.RemoveAllListeners();
                }
            }
        });

        if (playersToSubmit.value.Contains(myId.value))
        {
            
            if (!(localInfo.cardCount == 0 || localInfo.disconected == true))
            {
                pickAnyCard();
            }
            else
            {
                HeroProcessing.me.heroWait();
            }

        }
        else
        {
            HeroProcessing.me.heroWait();
        }

        // When nobody has to send, the hero flow continues at once and the listener is removed.
        if (playersToSubmit.value.Count == 0)
        {
            Debug.Log("no players to submit");
            HeroProcessing.me.continue_Hero();
            cardSubmitedWebPoint.OnDataRecived.RemoveAllListeners();
        }
    }


    /// <summary>
    /// Encodes the source of the cards as a marker value: int.MinValue means they came from the
    /// deck and -1 means they did not. The Int_Data overload reads the marker, and the source then
    /// shows up as -2 or -1 in each cardGivePoint payload.
    /// </summary>
    public void hand_out_cards(bool drawFromDeck)
    {
        Int_Data value = ScriptableObject.CreateInstance<Int_Data>();
        if (drawFromDeck)
        {
            value.runtimeValue = int.MinValue;
        }
        else
        {
            value.runtimeValue = -1;
        }
        hand_out_cards(value);
    }
    /// <summary>
    /// Gives every pooled card to one player, one cardGivePoint message every 0.2 seconds, then
    /// calls sendContinue. The pool is copied into an array first, so changes to submitedCards
    /// during the waits do not affect the loop.
    /// </summary>
    public IEnumerator auto_handOut(int playerId, bool deckDraw)
    {
        int[] idArray = submitedCards.value.ToArray();
        foreach (var id in idArray)
        {

            Debug.Log(id);
            List<int> data = new List<int>();
            data.Add(playerId);
            data.Add(id);
            if (deckDraw)
            {
                data.Add(-2);
            }
            else
            {
                data.Add(-1);
            }
            cardGivePoint.data = data;
            yield return new WaitForSeconds(0.2f);
        }
        HeroProcessing.me.sendContinue();
    }

    /// <summary>
    /// Timeout fallback: each pooled card, from last to first, goes to a random connected recipient
    /// with -1 as the third value. The delayed continue is started even when there are no
    /// recipients.
    /// </summary>
    public void auto_hand_out_cards()
    {
        List<PlayerInfo> validPlayerList = new List<PlayerInfo>();
        foreach (var player in players.value)
        {
            if (playersToDistrabute.value.Contains(int.Parse(player.id, new CultureInfo("en-US"))))
            {
                if (player.disconected == false)
                {
                    validPlayerList.Add(player);
                }
            }
        }
        if (validPlayerList.Count > 0)
        {
            for (int i = submitedCards.value.Count; i > 0; i--)
            {
                List<int> data1 = new List<int>();
                data1.Add(int.Parse(validPlayerList[UnityEngine.Random.Range(0, validPlayerList.Count)].id, new CultureInfo("en-US")));
                data1.Add(submitedCards.value[i - 1]);
                data1.Add(-1);
                cardGivePoint.data = data1;
            }
        }
        StartCoroutine(HeroProcessing.me.sendDelayedContinue());
    }
    /// <summary>
    /// Only the king's client hands out the pool. With more than one recipient, the distribute menu
    /// lets the king assign cards one click at a time, and the EnergyHandOut timer gives the rest
    /// out at random. With one recipient, every card goes to that player through auto_handOut. An
    /// empty pool just starts the delayed continue. Other clients only show a waiting popup, and
    /// only when the marker value is 13.
    /// </summary>
    public void hand_out_cards(Int_Data heroId)
    {
        HeroProcessing.me.heroWait();
        bool deckDraw = false;
        if (heroId.runtimeValue == int.MinValue)
        {
            deckDraw = true;
        }
        if (myId.value == kingId.value)
        {
            if (submitedCards.value.Count > 0)
            {
                Debug.Log("Submitted Cards to Distribute: " + submitedCards.value.Count);
                List<PlayerInfo> excludedPlayers = new List<PlayerInfo>();
                foreach (var player in players.value)
                {
                    if (playersToDistrabute.value.Contains(int.Parse(player.id, new CultureInfo("en-US"))))
                    {
                        if (player.disconected == false)
                        {
                            excludedPlayers.Add(player);
                        }
                    }
                }

                if (excludedPlayers.Count > 1)
                {
                    UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card);

                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card).GetComponent<UI_Trial_Distribute_Cards>().Show_Menu(submitedCards.value, excludedPlayers, true, delegate (int playerID, int cardID)
                    {
                        List<int> data = new List<int>();
                        data.Add(playerID);
                        data.Add(cardID);
                        if (deckDraw)
                        {
                            data.Add(-2);
                        }
                        else
                        {
                            data.Add(-1);
                        }
                        cardGivePoint.data = data;
                        Debug.Log("Clicked player: " + playerID);

                        // Removing each given card keeps the pool equal to what is still
                        // unassigned; once it is empty, the timer stops so the random fallback
                        // never runs after the king has finished.
                        if (submitedCards.value.Contains(cardID))
                        {
                            submitedCards.value.Remove(cardID);
                        }
                        if (submitedCards.value.Count <= 0)
                        {
                            Trial_Timer_System.me.Stop_Timer("EnergyHandOut");
                        }
                    }, delegate
                    {
                        Debug.Log("we at end");
                        UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card);
                        HeroProcessing.me.sendContinue();
                    });

                    List<int> data1 = new List<int>();
                    data1.Add(kingId.value);

                    Trial_Timer_System.me.Start_Timer("EnergyHandOut", () =>
                    {
                        auto_hand_out_cards();

                        Debug.Log("Automatically distribute the rest of the cards.");

                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card).GetComponent<UI_Trial_Distribute_Cards>().Close_Menu();
                    }, true, true, data1);
                }
                else
                {
                    StartCoroutine(auto_handOut(int.Parse(excludedPlayers[0].id, new CultureInfo("en-US")), deckDraw));
                }
            }
            else
            {
                StartCoroutine(HeroProcessing.me.sendDelayedContinue());
            }
        }
        else
        {
            if (heroId.runtimeValue == 13)
            {
                Hero_Stage.me.Display_Popup("POPUP_CAELIUS_KING_WAIT", false);
            }
        }
    }


    /// <summary>
    /// Turns the pool into energy: the king gets one pick per pooled card, and each pick sends +1
    /// energy to the chosen recipient. energyTickTracker is set to the pool size on every client,
    /// whether or not it is the king's.
    /// </summary>
    public void hand_out_cards_as_Energy(Int_Data heroId)
    {
        HeroProcessing.me.heroWait();

        energyTickTracker.value = submitedCards.value.Count;

        if (myId.value == kingId.value)
        {
            if (submitedCards.value.Count > 0)
            {
                UI_Trial_Pick pickMenu = UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent<UI_Trial_Pick>();

                Debug.Log("Submitted Cards to distribute as Energy: " + submitedCards.value.Count);
                List<PlayerInfo> excludedPlayers = new List<PlayerInfo>();
                foreach (var player in players.value)
                {
                    if (playersToDistrabute.value.Contains(int.Parse(player.id, new CultureInfo("en-US"))))
                    {
                        if (player.disconected == false)
                        {
                            excludedPlayers.Add(player);
                        }
                    }
                }

                List<int> data1 = new List<int>();
                data1.Add(myId.value);

                Trial_Timer_System.me.Start_Timer("EnergyHandOut", () =>
                {
                    Debug.Log("Auto hand out Cards as Energy");
                    // Spends every pick left on a random recipient, one energy each; example: 3
                    // picks left over 2 recipients sends three +1 updates.
                    while (pickMenu.picksLeft > 0)
                    {

                        SubmissionDisconnectCheck();

                        int selectedTarget = int.Parse(excludedPlayers[UnityEngine.Random.Range(0, excludedPlayers.Count)].id, new CultureInfo("en-US"));
                        Players_To_UI.me.SendEnergyUpdate(selectedTarget, 0, 1);
                        pickMenu.picksLeft--;
                    }
                    pickMenu.Close_Menu();
                }, true, true, data1);

                pickMenu.Show_Menu(excludedPlayers, "DISTRIBUTE_ENERGY_TITLE", submitedCards.value.Count, UI_Trial_Distribute_Cards_Button.highlightType.energy, UI_Trial_Distribute_Cards_Button.selectionFunction.addition,
                    delegate
                    {
                        Debug.Log("Distribute Energy Menu End Event");
                        UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
                        HeroProcessing.me.sendContinue();
                    }, delegate (int playerID)
                    {
                        Debug.LogError("Clicked player: " + playerID+ "Seding Energy change");

                        Players_To_UI.me.SendEnergyUpdate(playerID, 0, 1);

                        // Stops the timer once the menu reports no picks left, so the fallback
                        // cannot grant extra energy.
                        if (pickMenu.picksLeft == 0)
                        {
                            Trial_Timer_System.me.Stop_Timer("EnergyHandOut");
                        }
                    });
            }
            else
            {
                StartCoroutine(HeroProcessing.me.sendDelayedContinue());
            }
        }
        else
        {
            if (heroId.runtimeValue == 13)
            {
                Hero_Stage.me.Display_Popup("POPUP_CAELIUS_KING_WAIT", false);
            }
        }
    }

    /// <summary>
    /// Spends energyTickTracker points on random connected recipients, grouping them so each player
    /// gets a single update; example: 3 points landing on A, B, A sends A +2 and B +1. sendContinue
    /// runs even when there are no recipients.
    /// </summary>
    public void auto_Hand_Out_Cards_As_Energy()
    {
        Dictionary<int, int> targets = new Dictionary<int, int>();

        List<PlayerInfo> excludedPlayers = new List<PlayerInfo>();
        foreach (var player in players.value)
        {
            if (playersToDistrabute.value.Contains(int.Parse(player.id, new CultureInfo("en-US"))))
            {
                if (player.disconected == false)
                {
                    excludedPlayers.Add(player);
                }
            }
        }

        if (excludedPlayers.Count > 0)
        {

            for (int i = energyTickTracker.value; i > 0; i--)
            {
                int currentIndex = UnityEngine.Random.Range(0, excludedPlayers.Count);

                if (!targets.ContainsKey(int.Parse(excludedPlayers[currentIndex].id, new CultureInfo("en-US"))))
                {
                    targets.Add(int.Parse(excludedPlayers[currentIndex].id, new CultureInfo("en-US")), 1);
                }
                else
                {
                    targets[int.Parse(excludedPlayers[currentIndex].id, new CultureInfo("en-US"))]++;
                }
            }
            foreach (int p in targets.Keys)
            {
                Players_To_UI.me.SendEnergyUpdate(p, 0, targets[p]);
            }
        }

        HeroProcessing.me.sendContinue();
    }


}
