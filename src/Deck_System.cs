/*
 * Manages the card deck, the hands and the per-suit counts for a networked card match in Unity.
 * Start builds cardDeck from a loaded deck list or a CSV resource. The host then shuffles
 * deckOrder, a list of cardDeck indexes, and writes it to the deck web-data object. deckOrder plus
 * the cardCount cursor form the deck that deck draws consume. Host-gated coroutines drive deals
 * and discards by writing one player id at a time to playerDrawLink or discardWebPoint. The
 * methods that take a web-data object read such records and funnel into CardDrawDiscard, which
 * updates clientsHand, bot hands, playerSuits and the UI. Hero phases reuse the same cursor and
 * points, and running, task/taskDone and HeroProcessing.sendContinue mark when a phase is over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Deck_System : MonoBehaviour
{
    /// <summary>
    /// Per-player totals of held cards in each suit. UpdateSuitCount maps suit 1 to red, 2 to
    /// yellow, 3 to blue and 4 to green. Cards of any other suit change no field.
    /// </summary>
    [System.Serializable]
    public struct playerSuitTracker
    {
        public int red;
        public int green;
        public int blue;
        public int yellow;
    }

    /// <summary>
    /// sendDeckOrder writes deckOrder into this object's data, and setDeckFromWeb reads an order
    /// back from a web-data object.
    /// </summary>
    public New_SOLTERIO_WebData deck;

    /// <summary>
    /// Each entry is an index into cardDeck.value, in dealing order. cardCount.value points at the
    /// next entry to deal, and DrawCard, sulpiciusDraw and the Zermes phases all move that cursor.
    /// </summary>
    public IntList_Reference deckOrder;
    /// <summary>
    /// The layout is groups of a slot number, that slot's card ids, then -1. See
    /// UnshuffledDeck(IntList_Reference) for how one slot is picked out.
    /// </summary>
    public IntList_Reference loadedDecks;

    public UnityEvent deckReady;

    public UnityEvent cardsDrawDone;

    /// <summary>
    /// Every card value this class stores (hand entries, deckOrder entries, extraCards,
    /// sulpicusCards) is an index into this list, not a CardID.
    /// </summary>
    public CardList_Reference cardDeck;

    [Header("Events")]
    public UnityEvent<CardData> onDeal;

    [Header("Deck Related")]
    public Int_Reference cardCount;

    [Header("Player Related")]
    public Int_Reference isHost;
    public Int_Reference myID;
    /// <summary>
    /// Only this client's own cards are held as cardDeck indexes. Other players are tracked only
    /// through PlayerInfo counters and the playerSuits totals.
    /// </summary>
    public IntList_Reference clientsHand;
    public PlayerList_Reference players;
    public New_SOLTERIO_WebData playerDrawLink;
    public New_SOLTERIO_WebData discardWebPoint;

    public IntList_Reference lightActiveHeros;
    public IntList_Reference lightHeros;
    public IntList_Reference darkHeros;
    public Int_Reference kingId;

    public New_SOLTERIO_WebData specificCardDiscardWebPoint;

    /// <summary>
    /// Completion protocol: a caller sets task to true and adds listeners to taskDone. When a
    /// discard coroutine ends, it invokes taskDone once, removes every listener and clears task, so
    /// those listeners never fire for a later phase.
    /// </summary>
    public bool running;
    public bool task = false;
    public UnityEvent taskDone;

    /// <summary>
    /// A snapshot taken by saveHand, so later draws and discards do not change what sendCards or
    /// sendSavedHandToPlayer write.
    /// </summary>
    public List<int> savedHand;
    public New_SOLTERIO_WebData cardSubmitedWebPoint;

    public New_SOLTERIO_WebData multiCardSubmit;

    /// <summary>
    /// Keyed by the numeric player id. Start adds one zeroed tracker for each entry in
    /// players.value.
    /// </summary>
    public Dictionary<int, playerSuitTracker> playerSuits = new Dictionary<int, playerSuitTracker>();

    public New_SOLTERIO_WebData openPoint;

    /// <summary>
    /// A queue of cardDeck indexes that DrawCard deals before it touches deckOrder. The Sulpicius
    /// flow both fills and drains it.
    /// </summary>
    public IntList_Reference extraCards;

    public IntList_Reference sulpicusCards;
    public Int_Reference sulpiciusValue;
    public Int_Reference SulID;
    /// <summary>
    /// The number of picks made from the three offered Sulpicius cards. At 0, the next pick is the
    /// card the picker draws; each later pick is sent back out through openPoint.
    /// </summary>
    public int sulpiciusCount;

    public static Deck_System me;

    public New_SOLTERIO_WebData trialSwapPoint;

    public New_SOLTERIO_WebData handInfoPoint;
    /// <summary>
    /// The positions 0 to 2 in sulpicusCards that have not yet been picked. autoSulpiciusPick
    /// chooses only from these.
    /// </summary>
    public List<int> sulpiciucsIDList;
    /// <summary>
    /// CardDrawDiscard lowers this by one for every draw it handles, whether or not the draw goes
    /// through.
    /// </summary>
    public int totalCardsToDraw;

    public New_SOLTERIO_WebData drawSpecificCard;
    public List<int> waitForList;
    /// <summary>
    /// cardDeck has to exist before the shuffle, because the shuffle size is its count. Only the
    /// host shuffles; other instances leave deckOrder for setDeckFromWeb to fill.
    /// </summary>
    private void Start()
    {
        me = this;
        // A non-empty loadedDecks takes priority over the CSV resource.
        if (loadedDecks.value.Count > 0)
        {
            Debug.LogError("Deck Loaded");
            cardDeck.value = UnshuffledDeck(loadedDecks);
        }
        else
        {
            Debug.LogError("No Deck has been loaded.");
            cardDeck.value = UnshuffledDeck(ReadDeck());
        }
        if(isHost.value == 1)
        {
            deckOrder.value = new List<int>();
            // The order is a permutation of 0..Count-1. For example, a 3-card deck may come out as
            // [2, 0, 1].
            foreach(int i in randomDeck(cardDeck.value.Count))
            {
                deckOrder.value.Add(i);
            }
            deckReady.Invoke();
        }

        // int.Parse throws on a non-numeric id, and Dictionary.Add throws on a repeated id. Either
        // exception stops Start at that player.
        foreach(PlayerInfo p in players.value)
        {
            playerSuits.Add(int.Parse(p.id),new playerSuitTracker());
        }
    }
    /// <summary>
    /// Only the host pushes its order. On other instances this does nothing.
    /// </summary>
    public void syncDecks()
    {
        if(isHost.value == 1)
        {
            sendDeckOrder(deck);
        }
    }
    /// <summary>
    /// Loads the TextAsset named UnshuffledDeck from Resources and parses it with no extra Csv
    /// options.
    /// </summary>
    public Csv ReadDeck()
    {
        Csv tempDeck;
        Csv.TryReadFromFile(Resources.Load("UnshuffledDeck") as TextAsset, Csv.Options.None, out tempDeck);
        return tempDeck;
    }
    /// <summary>
    /// Row 0 is skipped as a header, and each later row becomes one card with columns 0–4 read as
    /// name, type, suit, spell type and ID. For example, NRow 5 yields 4 cards, and CSV row 1
    /// becomes cardDeck index 0.
    /// </summary>
    public List<CardData> UnshuffledDeck(Csv data_deck)
    {
        List<CardData> temp_deck = new List<CardData>();
        int deckSize = data_deck.NRow;
        for (int i = 0; i < deckSize; i ++) 
        {
            CardData data = new CardData();
            if (i != 0)
            {
                data.CardName = data_deck[i, 0];
                // Convert.ToInt32 throws FormatException on a non-numeric cell, which aborts the
                // whole build.
                data.CardType = System.Convert.ToInt32(data_deck[i, 1]);
                data.CardSuit = System.Convert.ToInt32(data_deck[i, 2]);
                data.SpellType = System.Convert.ToInt32(data_deck[i, 3]);
                data.CardID = System.Convert.ToInt32(data_deck[i, 4]);
                temp_deck.Add(data);
            }
        }
        return temp_deck;
    }
    /// <summary>
    /// For example, [1, 10, 11, -1, 2, 20, 21, -1] with CurrentDeckSlot 2 keeps [20, 21]. The first
    /// entry and every entry right after a -1 is read as a slot number, never as a card.
    /// </summary>
    public List<CardData> UnshuffledDeck(IntList_Reference data_deck)
    {
        bool skip = true;
        bool equipped = false;
        List<int> tempList = new List<int>();
        foreach (int card in data_deck.value)
        {
            if(skip)
            {
                skip =false;
                // Each deck starts with its slot: only the equipped slot's cards are dealt.
                equipped = card == System_Scriptable_Data_Library.instance.Get_Int("CurrentDeckSlot").value;
                continue;
            }
            if(card == -1)
            {
                skip = true;
                continue;
            }
            else if (equipped)
            {
                Debug.Log(card);
                tempList.Add(card);
            }
        }
        return DeckListObj.SaveToDeck(tempList.ToArray());
    }
    /// <summary>
    /// Fisher–Yates shuffle of 0..max-1. Unity's integer Random.Range excludes its upper bound, so
    /// each step swaps position i with a random position from i to max-1. Example with max=3: start
    /// [0,1,2]; i=0 draws 2 giving [2,1,0]; i=1 draws 1, so no change. max=0 returns an empty
    /// array.
    /// </summary>
    public int[] randomDeck(int max)
    {
        int[] temp_deck;
        temp_deck = new int[max];
        for (int i = 0; i < max; i++)
        {temp_deck[i] = i;}    
        int tempGO;
        int random;
        for (int i = 0; i < max; i++)
        {
            random = Random.Range(i, max);
            tempGO = temp_deck[i];
            temp_deck[i] = temp_deck[random];
            temp_deck[random] = tempGO;
        }
        return temp_deck;
    }
    /// <summary>
    /// The same shuffle, done in place on the caller's array. The returned array is that same
    /// array, not a new one.
    /// </summary>
    public int[] randomDeck(int[] list)
    {
        int[] temp_deck;
        temp_deck = list;
        int tempGO;
        int random;
        for (int i = 0; i < list.Length; i++)
        {
            random = Random.Range(i, list.Length);
            tempGO = temp_deck[i];
            temp_deck[i] = temp_deck[random];
            temp_deck[random] = tempGO;
        }
        return temp_deck;
    }

    /// <summary>
    /// Replaces the whole order and rewinds the cursor to 0. The cast throws InvalidCastException
    /// if data is not a List&lt;int&gt;.
    /// </summary>
    public void setDeckFromWeb(New_SOLTERIO_WebData o)
    {
        Debug.LogError("Deck Set by host");
        cardCount.value = 0; 
        deckOrder.value = (List<int>)o.data;
    }
    /// <summary>
    /// Only assigns the data of the passed object; syncDecks and resetDeck pass the deck field.
    /// </summary>
    public void sendDeckOrder(New_SOLTERIO_WebData o)
    {
        o.data = deckOrder.value;
    }
    /// <summary>
    /// Makes one side discard as many rounds as the largest hand on that side. god is true when the
    /// hero is not among lightActiveHeros, and players whose _Dark_DO_NOT_USE equals god are
    /// counted. For example, a light-active hero gives god=false, so the non-dark side is used.
    /// </summary>
    public void DiscardFullHand(Int_Data heroID)
    {
        HeroProcessing.me.heroWait();
        bool god = false;
         if(lightActiveHeros.value.Contains(heroID.runtimeValue))
        {
            god = false;
        }
        else
        {
            god = true;
        }
        int count = 0;
        // Disconnected players are ignored. For example, connected hands of 3, 5 and 2 on the side
        // give count 5.
        foreach(PlayerInfo info in players.value)
        {
            if(info._Dark_DO_NOT_USE == god && !info.disconected)
            {
                if(count < info.cardCount)
                {
                    count = info.cardCount;
                }
            }
        }
        Debug.LogError("Discard full hand: " + count);
        // The (int, bool) overload forwards to the whole-side branch of the four-argument
        // discardPhase, with god as the dark flag.
        StartCoroutine(discardPhase(count,god));
    }
    /// <summary>
    /// count becomes this player's card count, or 0 when the id is not found or the player is
    /// disconnected. With 0, the discard loop writes nothing and goes straight to the completion
    /// step.
    /// </summary>
    public void DiscardFullHand(int playerID)
    {
        HeroProcessing.me.heroWait();
        int count = 0;
        foreach(PlayerInfo info in players.value)
        {
            if(int.Parse(info.id) == playerID)
            {
                if(!info.disconected && info.cardCount > count)
                {
                    count = info.cardCount;
                }
            }
        }
        Debug.LogError("Discard full hand: " + count);
        running = true;
        // This resolves to the (int, bool, int) overload, which targets only playerID and has no
        // host check.
        StartCoroutine(discardPhase(count,true,playerID));
    }
    /// <summary>
    /// Writes [myID, saved cards...] as one record, using whatever saveHand last captured.
    /// </summary>
    public void sendCards()
    {
        Debug.Log("Sending saved cards.");
        List<int> temp = new List<int>();
        temp.Add(myID.value);
        foreach(int i in savedHand)
        {
            temp.Add(i);
        }
        multiCardSubmit.data = temp;
    }
    public void saveHand()
    {
        savedHand = new List<int>();
        foreach(int i in clientsHand.value)
        {
            savedHand.Add(i);
        }
    }
    /// <summary>
    /// Writes one [id, card] record per saved card, each in a fresh list. An empty savedHand writes
    /// nothing.
    /// </summary>
    public void sendSavedHandToPlayer(int id)
    {
        foreach(int i in savedHand)
        {   
            List<int> temp = new List<int>();
            temp.Add(id);
            temp.Add(i);
            cardSubmitedWebPoint.data = temp;
        }
    }
    /// <summary>
    /// Discards every card of one suit from this client's hand, optionally paying energy equal to
    /// the number discarded.
    /// </summary>
    public void DiscardMyFullSuit(int suit, bool gainEnergy)
    {
        Debug.Log("Discarding suit: " + suit);
        List<int> temp = new List<int>();
        // The hand is walked backwards, so temp holds hand positions in descending order. For
        // example, hand [12, 40, 7] with cards 12 and 7 in the suit gives temp [2, 0].
        for(int i = clientsHand.value.Count - 1;i >=0 ;i--)
        {
            Debug.Log("card: " + i + " suit: " + cardDeck.value[clientsHand.value[i]].CardSuit);
            if(cardDeck.value[clientsHand.value[i]].CardSuit == suit)
            {
                temp.Add(i);
            }
        }
        if(temp.Count > 0)
        {
            if(gainEnergy)
            {
                foreach(PlayerInfo player in players.value)
                {
                    if(player.id == myID.value.ToString())
                    {
                        break;
                    }
                }
                // Energy is reported as the number of matching cards, before any of them are
                // removed.
                Players_To_UI.me.SendEnergyUpdate(myID.value,0,temp.Count);
            }
            StartCoroutine(DiscardCards(temp));
        }
        else
        {
            // With no card of the suit, the record is [myID, -1]. When cards are dropped,
            // DiscardCards writes [myID, 0, count] instead.
            List<int> t = new List<int>();
            t.Add(myID.value);
            t.Add(-1);
            openPoint.data = t;
        }
    }
    public void DiscardFullSuit(int suit, int playerID)
    {
        // Always works on this client's own hand and never grants energy.
        DiscardMyFullSuit(suit, false);
    }
    /// <summary>
    /// cards holds positions in clientsHand, as DiscardMyFullSuit produces them.
    /// </summary>
    public IEnumerator DiscardCards(List<int> cards)
    {
        
        // The cards are read before any leaves the hand: dropCard takes a card's first copy, so an
        // index read after a drop could point at another card.
        List<int> values = cards.ConvertAll(card => clientsHand.value[card]);
        for(int i = 0; i < values.Count; i++)
        {
            // The UI copy is dropped before the data copy, with 0.25 s between cards.
            Hand_To_UI.me.dropCardFromUI(values[i]);
            dropCard(values[i]);
            yield return new WaitForSecondsRealtime(0.25f);
        }
        // Completion record [myID, 0, count]. The 1 s wait comes before running is cleared.
        List<int> temp = new List<int>();
        temp.Add(myID.value);
        temp.Add(0);
        temp.Add(cards.Count);
        openPoint.data = temp;
        yield return new WaitForSecondsRealtime(1f);
        running = false;
        if(task)
        {
            Debug.Log("Invoking done task");
            taskDone.Invoke();
            taskDone.RemoveAllListeners();

            task = false;
        }
    }
    /// <summary>
    /// Unlike DiscardCards, cards here are cardDeck indexes, because botDropCard matches them by
    /// value.
    /// </summary>
    public IEnumerator DiscardBotCards(List<int> cards, int playerID)
    {
        // yield break leaves running, task and taskDone untouched, so a caller waiting on taskDone
        // is not released.
        if(! Trial_Bot_Hand.instance.PlayerIsBot(playerID))
        {
            Debug.LogWarning("Called DiscardBotCards with a playerID that doesn't belong to a bot.");
            yield break;
        }

        for(int i = 0; i < cards.Count; i++)
        {
            botDropCard(playerID, cards[i]);
            yield return new WaitForSecondsRealtime(0.25f);
        }
        List<int> temp = new List<int>();
        temp.Add(playerID);
        temp.Add(0);
        temp.Add(cards.Count);
        openPoint.data = temp;
        yield return new WaitForSecondsRealtime(1f);
        running = false;
        if(task)
        {
            Debug.Log("Invoking done task");
            taskDone.Invoke();
            taskDone.RemoveAllListeners();
            task = false;
        }
    }

    /// <summary>
    /// Removes the first entry equal to card i. The record carries 3 in its third slot, which
    /// dropSpecificCardMsg turns into preDone, so handling that record does not remove the card
    /// from this hand a second time. A card that is not held only logs, and nothing is written.
    /// </summary>
    public void dropCard(int i)
    {
        for (int j = 0; j < clientsHand.value.Count; j++)
        {
            if (i == clientsHand.value[j])
            {
                List<int> temp = new List<int>();
                temp.Add(myID.value);
                temp.Add(i);
                temp.Add(3);
                specificCardDiscardWebPoint.data = temp;
                clientsHand.value.RemoveAt(j);
                Players_To_UI.me.ChangePlayerCards(myID.value,-1);
                return;
            }
        }
        Debug.LogError("Card not in hand.");
    }

    /// <summary>
    /// The discard record is written only if the card is in the bot's hand. The removal call below
    /// runs either way.
    /// </summary>
    public void botDropCard(int botID, int i)
    {
        List<int> botHand = Trial_Bot_Hand.instance.GetHandOfBot(botID.ToString());
        for (int j = 0; j < botHand.Count; j++)
        {
            if (i == botHand[j])
            {
                List<int> temp = new List<int>();
                temp.Add(botID);
                temp.Add(i);
                temp.Add(3);
                specificCardDiscardWebPoint.data = temp;
                break;
            }
        }
        Trial_Bot_Hand.instance.RemoveCardFromBot(botID.ToString(), i);
    }

    /// <summary>
    /// Disconnected players keep whatever cardsToDraw they had before.
    /// </summary>
    public IEnumerator cardPhase(int cardsToDraw)
    {
        foreach(PlayerInfo info in players.value)
        {
            if(!info.disconected)
            info.cardsToDraw = cardsToDraw;
        }
        // Deals round-robin, one card per connected player per round. For example, 2 cards and
        // players A, B, C give six writes: A, B, C, A, B, C, each 0.25 s apart. Non-host instances
        // only set the counters above.
        if(isHost.value == 1)
        {
            for(int i = 0; i < cardsToDraw; i++)
            {
                for(int j = 0; j < players.value.Count; j++)
                {
                    if(!players.value[j].disconected)
                    {
                        playerDrawLink.data = int.Parse(players.value[j].id);
                        yield return new WaitForSecondsRealtime(0.25f);
                    }
                }
            }
            cardsDrawDone.Invoke();
        }
        else
        Debug.Log("Calling host method as client");
    }
    /// <summary>
    /// Resumes an interrupted deal. Rounds run from cardStart, and in every round j starts at
    /// plasyerStart. For example, with 4 players, cardsToDraw 3, cardStart 1 and plasyerStart 2,
    /// rounds 1 and 2 each deal to players 2 and 3. The cardsToDraw counters are not set here.
    /// </summary>
    public IEnumerator cardPhase(int cardsToDraw,int plasyerStart,int cardStart)
    {
        if(isHost.value == 1)
        {
            for(int i = cardStart; i < cardsToDraw; i++)
            {
                for(int j = plasyerStart; j < players.value.Count; j++)
                {
                    if(!players.value[j].disconected)
                    {
                        playerDrawLink.data = int.Parse(players.value[j].id);
                        yield return new WaitForSecondsRealtime(0.25f);
                    }
                }
            }
            cardsDrawDone.Invoke();
        }
        else
        Debug.Log("Calling host method as client");
    }
    /// <summary>
    /// ! binds tighter than ==, so the test is (!_Dark_DO_NOT_USE) == god. god true selects
    /// non-dark players, and god false selects dark players.
    /// </summary>
    public IEnumerator cardPhase(int cardsToDraw,bool god)
    {
        foreach(PlayerInfo info in players.value)
        {
            if(!info.disconected && !info._Dark_DO_NOT_USE == god)
            info.cardsToDraw = cardsToDraw;
        }
        if(isHost.value == 1)
        {
            for(int i = 0; i < cardsToDraw; i++)
            {
                for(int j = 0; j < players.value.Count; j++)
                {
                    if(!players.value[j]._Dark_DO_NOT_USE == god && !players.value[j].disconected)
                    {
                        playerDrawLink.data = int.Parse(players.value[j].id);
                        yield return new WaitForSecondsRealtime(0.25f);
                    }
                }
            }
            // Finishes by releasing HeroProcessing rather than invoking cardsDrawDone.
            HeroProcessing.me.sendContinue();
        }
        else
        Debug.Log("Calling host method as client");

    }
    public void drawCardForPlayer(int playerId)
    {
        playerDrawLink.data = playerId;
    }
    /// <summary>
    /// Looks up the player by parsed id and writes that id cardsToDiscard times, 0.2 s... 0.25 s
    /// apart, then runs the task completion. It runs on every instance, because there is no host
    /// check.
    /// </summary>
    public IEnumerator discardPhase(int cardsToDiscard, bool god, int playerId)
    {
        for(int j = 0; j < players.value.Count; j++)
        {
            if(int.Parse(players.value[j].id) == playerId)
            {
                for(int i = 0; i < cardsToDiscard; i++)
                {
                    discardWebPoint.data =int.Parse(players.value[j].id);
                    yield return new WaitForSecondsRealtime(0.25f);
                }
                break;
            }
        }
        running = false;
        if(task)
        {
            taskDone.Invoke();
            taskDone.RemoveAllListeners();

            task = false;
        }
    }
    /// <summary>
    /// Starts the whole-side phase and returns after one frame, so code that waits on this
    /// coroutine does not wait for the discards.
    /// </summary>
    public IEnumerator discardPhase(int cardsToDiscard,bool dark) 
    {
        StartCoroutine(discardPhase(cardsToDiscard,true,dark,-1));
        yield return null;
    }

    public IEnumerator discardPhase(int cardsToDiscard)
    {
        StartCoroutine(discardPhase(cardsToDiscard,false,false,-1));
        yield return null;
    }

    /// <summary>
    /// Sets each targeted player's cardsToDiscard on every instance, but only the host writes the
    /// discard requests and runs the completion step.
    /// </summary>
    public IEnumerator discardPhase(int cardsToDiscard,bool wholeSide, bool dark, int playerID)
    {
        // Only the host marks the phase as running.
        if(isHost.value == 1)
        {
            running = true;
        }

        if(wholeSide)
        {
            // This counter pass does not skip disconnected players on the chosen side.
            for(int i = 0; i < players.value.Count; i++)
            {
                if(players.value[i]._Dark_DO_NOT_USE == dark)
                {
                    players.value[i].cardsToDiscard = cardsToDiscard;
                }
            }
        // The if has no braces, so the whole for loop is its body. Example: 2 discards and 2 dark
        // players give four writes, one per player per round, 0.2 s apart.
        if(isHost.value == 1)
            for(int i = 0; i < cardsToDiscard; i++)
            {
                for(int j = 0; j < players.value.Count; j++)
                {
                    if(players.value[j]._Dark_DO_NOT_USE == dark)
                    {
                        discardWebPoint.data =int.Parse(players.value[j].id);
                        yield return new WaitForSecondsRealtime(0.2f);
                    }
                }
            }
        } 
        else if(playerID == -1) // All Hands
        {
            // All players are included here, disconnected or not, both in the counters and in the
            // writes.
            for(int i = 0; i < players.value.Count; i++)
            {
                players.value[i].cardsToDiscard = cardsToDiscard;
            }
            
            if(isHost.value == 1)
            for(int i = 0; i < cardsToDiscard; i++)
            {
                for(int j = 0; j < players.value.Count; j++)
                {
                    discardWebPoint.data =int.Parse(players.value[j].id);
                    yield return new WaitForSecondsRealtime(0.2f);
                }
            }
        }
        else if(playerID != -1) // Player Hand
        {
            // The id is compared as a string, so it must match PlayerInfo.id exactly, for example
            // "3" and not "03".
            for(int i = 0; i < players.value.Count; i++)
            {
                if(players.value[i].id == playerID.ToString())
                {
                    players.value[i].cardsToDiscard = cardsToDiscard;
                }
            }
            
            if(isHost.value == 1)
            for(int i = 0; i < cardsToDiscard; i++)
            {
                discardWebPoint.data = playerID;
                yield return new WaitForSecondsRealtime(0.2f);
            }
        }
        else
        {
            Debug.LogError("Discard Phase failed, incorrect inputs.");
        }
        // Once done, a pending task takes priority; HeroProcessing is released only when there is
        // no task and it is waiting.
        if(isHost.value == 1)
        {
            running = false;

            if(task)
            {
                taskDone.Invoke();
                taskDone.RemoveAllListeners();
                task = false;
            }
            else if(HeroProcessing.me.wait)
            {
                HeroProcessing.me.sendContinue();
            }
        }
        else
        Debug.LogError("Calling host method as client");
    }
    /// <summary>
    /// Keeps requesting discards from each player, in list order, until that player's
    /// cardsToDiscard reaches 0. It depends on something lowering those counters as discards land,
    /// such as the own-player decrement in CardDrawDiscard.
    /// </summary>
    public IEnumerator discardContinue()
        {
        if (isHost.value == 1)
        {
            for (int j = 0; j < players.value.Count; j++)
            {
                while (players.value[j].cardsToDiscard > 0)
                {
                    discardWebPoint.data = int.Parse(players.value[j].id);
                    yield return new WaitForSecondsRealtime(0.2f);
                }
            }

            if(HeroProcessing.me.wait)
                HeroProcessing.me.sendContinue();
        }
        else
            Debug.LogError("Calling host method as client");

    }
    /// <summary>
    /// A light-active hero sets god=true, which cardPhase(int, bool) maps to the non-dark players.
    /// </summary>
    public void drawCards(Int_Data cards, Int_Data heroID)
    {
        HeroProcessing.me.heroWait();
        bool god = false;
        if(lightActiveHeros.value.Contains(heroID.runtimeValue))
        {
            god = true;
        }
        else
        {
            god = false;
        }
        StartCoroutine(cardPhase(cards.runtimeValue,god));
    }
    /// <summary>
    /// StartCoroutine runs only until the first yield, so the mulligan menu is given a copy of
    /// clientsHand as it is at this moment, before the timed deal has finished.
    /// </summary>
    public void firstDraw(int cards)
    {
        StartCoroutine(cardPhase(cards));

        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan).GetComponent<UI_Trial_Mulligan>().Init(clientsHand.value.ToArray());
    }
    /// <summary>
    /// Every round advance locks the hand and resets aristotleCastCount before any cards are dealt.
    /// </summary>
    public void startDraw(int cardsToDraw)
    {

        Debug.Log("starting draw");
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Timer).GetComponent<UI_Trial_Timer>().Advance_Round();

        UI_Trial_Hand.me.lockHand();
        Hero_Stage.me.aristotleCastCount.value = 0;
        // When sulpiciusValue is 1, the ordinary deal is replaced. The Sulpicius draw waits for
        // HeroProcessing's done event and then runs with SulID.
        if(sulpiciusValue.value == 1)
        {
            HeroProcessing.me.clearHero();
            HeroProcessing.me.showPassiveNotice(8);
            // Clearing first leaves this as the only listener. The listener clears the event again
            // after starting the draw, so it runs once.
            HeroProcessing.me.heroDoneEvent.value.RemoveAllListeners();

            HeroProcessing.me.heroDoneEvent.value.AddListener(()=>
            {
                Debug.Log("King system has king and Sulpicius is done.");
                StartCoroutine(sulpiciusDraw(cardsToDraw, SulID.value));
                HeroProcessing.me.heroDoneEvent.value.RemoveAllListeners();
            });

            // The listener is attached before this call, so it is in place whenever heroDoneEvent
            // fires after it.
            King_System.me.syncKing(SulID.value);
        }
        else
        StartCoroutine(cardPhase(cardsToDraw));
    }
    /// <summary>
    /// A light-active hero sets god=true. Here that value is passed as the dark flag, so the dark
    /// side discards.
    /// </summary>
    public void discardCards(Int_Data cards, Int_Data heroID)
    {
        HeroProcessing.me.heroWait();
        bool god = false;
        if(lightActiveHeros.value.Contains(heroID.runtimeValue))
        {
            god = true;
        }
        else
        {
            god = false;
        }
        StartCoroutine(discardPhase(cards.runtimeValue,god));
    }
    /// <summary>
    /// The payload is a bare player id. The cast throws if data is not a boxed int.
    /// </summary>
    public void drawCardMsg(New_SOLTERIO_WebData o)
    {
        int playerId = (int)o.data;
        // Deck draw: card -1 means the next card from extraCards or deckOrder.
        CardDrawDiscard(playerId,-1,true,true,false);
    }
    public void dropCardMsg(New_SOLTERIO_WebData o)
    {

        int playerId = (int)o.data;
        // Random discard: card -1 makes CardDrawDiscard pick a hand position when this is the own
        // player.
        CardDrawDiscard(playerId,-1,false,false,false);
    }
    /// <summary>
    /// The payload is [player, card, mode]. Mode 1 treats card as a cardDeck index; mode 3 does the
    /// same with preDone set; any other mode treats card as a position in the hand.
    /// </summary>
    public void dropSpecificCardMsg(New_SOLTERIO_WebData o)
    {
        List<int> cards = (List<int>)o.data;
        if(cards.Count > 2)
        {
            if(cards[2] == 1)
            {
                CardDrawDiscard(cards[0],cards[1],false,true,false);
            }
            else if(cards[2] == 3)
            {
                CardDrawDiscard(cards[0],cards[1],false,true,true);
            }
            else
            {
                CardDrawDiscard(cards[0],cards[1],false,false,false);
            }
        }
        else
        {
            // Two-entry payloads are treated as hand positions. A list shorter than two throws at
            // the index.
            Debug.LogError("Old card discard.");
            CardDrawDiscard(cards[0],cards[1],false,false,false);
        }

    }
    /// <summary>
    /// The single entry point for both draws and discards, reached from the web-data handlers.
    /// </summary>
    public void CardDrawDiscard(int playerID, int card, bool draw, bool isDeckDraw = false, bool preDone = false)
    {
        if(draw)
        {
            // Lowered even when the 20-card cap below blocks the draw.
            totalCardsToDraw--;
            int pPos = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().get_Player_Position(playerID);
            PlayerInfo tempPlayer = null;
            // This loop does not skip disconnected players. If no id matches, tempPlayer stays
            // null and the cap check throws NullReferenceException.
            foreach(PlayerInfo p in players.value)
            {
                if(int.Parse(p.id) == playerID)
                {
                    p.cardsToDraw --;
                    tempPlayer=p;
                    break;
                }
            }
            // PlayerInfo.cardCount is checked against 20 here, and DrawCard checks the same cap
            // again.
            if(tempPlayer.cardCount < 20)
            {
                bool pState = false;
                if(playerID == myID.value)
                {
                    pState = true;
                }

                // The deck animation plays only for deck draws, not for specific-card draws.
                if(isDeckDraw){
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Draw_Deck_Card(pState,pPos);
                }
                DrawCard(playerID, card, isDeckDraw);
            }
            else
            {
                if(playerID == myID.value)
                {
                    Hero_Stage.me.Display_Popup("POPUP_MAX_CARDS",true);
                }
            }
        }
        else
        {
            // Only the own player's discards are resolved here. Other players' records pass
            // straight to DiscardCard.
            if(playerID == myID.value)
            {
                if(clientsHand.value.Count > 0)
                {
                    if(card == -1)
                    {
                        // Integer Random.Range excludes its upper bound, so a 4-card hand gives a
                        // position from 0 to 3. That position is what DiscardCard receives. With
                        // an empty hand, card stays -1.
                        card = UnityEngine.Random.Range(0, clientsHand.value.Count);
                        GetPlayerInfo(playerID.ToString()).cardsToDiscard --;
                    }
                }
                else
                {
                    Debug.LogWarning("Trying to discard a card when you have none left.");
                }
            }
            DiscardCard(playerID,card,isDeckDraw,preDone);
        }
    }
    /// <summary>
    /// Resolves which card is dealt and who receives it. The card is taken from extraCards or the
    /// cursor whoever draws, so instances handling the same draw records in the same order keep the
    /// same cardCount.
    /// </summary>
    private void DrawCard(int playerID,int cardIndex,bool isDeckDraw)
    {
        int cardToDraw = -1;
        PlayerInfo player = GetPlayerInfo(playerID.ToString());
        Debug.LogError("Player Drawing Card: " + player.id + " Card Total: " + player.cardCount + 1 + " Index: " + cardIndex);
        if(player.cardCount<20)
        {
            if(cardIndex == -1)
            {
                // The front of extraCards is used up first, and the deck cursor does not move.
                if(extraCards.value.Count > 0)
                {
                    cardToDraw = extraCards.value[0];
                    extraCards.value.Remove(cardToDraw);
                }
                else
                {
                    // Reading past the end of deckOrder throws ArgumentOutOfRangeException, which
                    // is caught here.
                    try
                    {cardToDraw = deckOrder.value[cardCount.value];cardCount.value++;}
                    catch
                    {
                        // For example, with a 60-card deck and cardCount 60, resetDeck reshuffles,
                        // and the card comes from new position 0, leaving cardCount at 1.
                        resetDeck();
                        cardToDraw = deckOrder.value[cardCount.value];cardCount.value++;
                    }
                }
            }
            else
            {
                cardToDraw = cardIndex;
            }

            // Counts down per card dealt to this player and never goes below 0.
            if(player.botCardOffset>0)
            {player.botCardOffset--;}

            // Only the own hand stores the card and reports its suit. The 1 in the record marks a
            // draw for ReceiveSuitUpdate.
            if(playerID == myID.value)
            {
                clientsHand.value.Add(cardToDraw);
                Hand_To_UI.me.drawCardByID(cardToDraw);
                
                if(isDeckDraw)
                {onDeal.Invoke(cardDeck.value[cardToDraw]);}

                List<int> temp = new List<int>();
                temp.Add(myID.value);
                temp.Add(cardDeck.value[cardToDraw].CardSuit);
                temp.Add(1);
                handInfoPoint.data = temp;
                UpdateSuitCount(myID.value,cardToDraw,true);
                Players_To_UI.me.ChangePlayerCards(playerID,1);
                Trial_To_UI.me.updateTrialPlayerClicks();
            }
            else if(Trial_Bot_Hand.instance.PlayerIsBot(playerID))
            {
                // The bot's hand is updated on every instance, but only the host announces the
                // card and changes the displayed count.
                Trial_Bot_Hand.instance.AddCardToBot(playerID.ToString(), cardToDraw);
                if(isHost.value == 1)
                {
                    if(isDeckDraw)
                    {onDeal.Invoke(cardDeck.value[cardToDraw]);}
                    List<int> temp = new List<int>();
                    temp.Add(playerID);
                    temp.Add(cardDeck.value[cardToDraw].CardSuit);
                    temp.Add(1);
                    handInfoPoint.data = temp;
                    Players_To_UI.me.ChangePlayerCards(playerID,1);
                }
            }
            else{
                // Other human players only have their displayed count raised; their card is not
                // stored here.
                Players_To_UI.me.ChangePlayerCards(playerID,1);
            }
        }
        else
        {
            Debug.LogError("Player is at max cards: " + playerID);
        }
    }
    /// <summary>
    /// Removes a card from a hand and reports the suit. deckIndex chooses whether cardIndex is a
    /// cardDeck index or a hand position, and preDone means the card has already left the hand.
    /// </summary>
    private void DiscardCard(int playerID, int cardIndex, bool deckIndex, bool preDone)
    {
        PlayerInfo player = GetPlayerInfo(playerID.ToString());
        Debug.LogError("PlayerID Discarding: " + player.id + " starting hand count: " + player.cardCount + " cardIndex: "+ cardIndex);
        // A preDone discard of the own player is let through even at 0 cards, because dropCard or
        // PreDiscard has already lowered the count.
        if(player.cardCount > 0 || (playerID == myID.value & preDone))
        {
            if(playerID == myID.value)
            {
                List<int> temp = new List<int>();
                temp.Add(myID.value);
                // Suit info is reported before the removal. With preDone, the hand is not touched
                // again, because the card was already removed.
                if(deckIndex)
                {
                    temp.Add(cardDeck.value[cardIndex].CardSuit);
                    UpdateSuitCount(myID.value,cardIndex,false);
                    temp.Add(0);
                    handInfoPoint.data = temp;
                    if(!preDone)
                    {
                        if(clientsHand.value.Contains(cardIndex))
                        {
                            Hand_To_UI.me.dropCardFromUI(cardIndex);
                            clientsHand.value.Remove(cardIndex);
                            Players_To_UI.me.ChangePlayerCards(playerID, -1);
                        }
                        return;
                    }
                    
                }
                else
                {
                    if(preDone)
                    {
                        Debug.LogError("CardIndex discard is not compatible with the preDone value.");
                    }
                    // An out-of-range position removes nothing and writes no record.
                    if(clientsHand.value.Count > cardIndex)
                    {
                        temp.Add(cardDeck.value[clientsHand.value[cardIndex]].CardSuit);
                        Debug.Log("B discarding suit: "+ (UI_Trial_Pick.elements)cardDeck.value[clientsHand.value[cardIndex]].CardSuit);
                        UpdateSuitCount(myID.value,clientsHand.value[cardIndex],false);
                        Hand_To_UI.me.dropCardFromUI(clientsHand.value[cardIndex]);
                        clientsHand.value.RemoveAt(cardIndex);
                        temp.Add(0);
                        handInfoPoint.data = temp;
                        Players_To_UI.me.ChangePlayerCards(playerID, -1);
                        return;
                    }
                }
                
            }
            else if(Trial_Bot_Hand.instance.PlayerIsBot(playerID))
            {
                int botCardSuit = 0;
                int botCardIndex = 0;
                if(deckIndex)
                {
                    // With preDone, only the host skips the removal, because botDropCard has
                    // already taken the card from the host's bot hand. Other instances remove it
                    // now.
                    if(preDone && isHost.value != 1)
                    {
                        botCardIndex = Trial_Bot_Hand.instance.RemoveCardFromBot(playerID.ToString(), cardIndex);
                    }
                    else if(preDone && isHost.value == 1)
                    {
                            botCardIndex = cardIndex;
                    }
                    else if(!preDone)
                    {
                        botCardIndex = Trial_Bot_Hand.instance.RemoveCardFromBot(playerID.ToString(), cardIndex);
                    }
                        
                }
                else
                {
                    if(preDone)
                    {
                        Debug.LogError("CardIndex discard is not compatible with the preDone value.");
                    }
                    // botCardIndex stays 0 on success here; it is set to -1 only when the bot
                    // returns no card.
                    if(Trial_Bot_Hand.instance.GetBotCardCount(playerID.ToString()) > cardIndex)
                    {
                        CardData botCard = Trial_Bot_Hand.instance.RemoveCardIndexFromBot(playerID.ToString(), cardIndex);
                         if(botCard != null)
                         {
                            botCardSuit = botCard.CardSuit;
                         }
                        else
                        {
                            botCardIndex = -1;
                        }
                    }
                }

                // -1 marks a failed removal, which leaves the bot's displayed count unchanged.
                if(botCardIndex != -1)
                {
                    Players_To_UI.me.ChangePlayerCards(playerID, -1);
                }
                else
                {
                    Debug.LogWarning("Bot card discard failed on: " + playerID + " card: " + cardIndex);
                }
                
                // Bots have no UI drop, so the host reports their suit here. A position discard
                // reports only when a non-zero suit was read.
                if(isHost.value == 1 && botCardIndex != -1)
                {
                    List<int> temp2 = new List<int>(); //Bot has no UI drop, so must be called here.
                    temp2.Add(playerID);
                    if(deckIndex)
                    {
                        temp2.Add(cardDeck.value[cardIndex].CardSuit);
                        temp2.Add(0);
                        handInfoPoint.data = temp2;
                    }
                    else if(botCardSuit != 0)
                    {
                        temp2.Add(botCardSuit);
                        temp2.Add(0);
                        handInfoPoint.data = temp2;
                    }
                }
            }
            else
            {
               // Other humans only have their displayed count lowered.
               Players_To_UI.me.ChangePlayerCards(playerID, -1);
            }
        } 
        else
        {
            Debug.LogError("Player has nothing to discard: " + playerID);
        }
    }
    /// <summary>
    /// Removes a card locally, without any record. A later preDone discard record then skips the
    /// removal in DiscardCard.
    /// </summary>
    public void PreDiscard(int deckIndex)
    {
        if(clientsHand.value.Contains(deckIndex))
        {
            clientsHand.value.Remove(deckIndex);
            Players_To_UI.me.ChangePlayerCards(myID.value,-1);
        }
    }
    /// <summary>
    /// The payload is [player, suit, flag], where flag 1 means a draw. Records about this client
    /// are ignored, because DrawCard and DiscardCard have already counted them.
    /// </summary>
    public void ReceiveSuitUpdate(New_SOLTERIO_WebData web)
    {
        List<int> data = (List<int>)web.data;
        try
        {
            bool drawingCard = false;
            if(data[2] == 1)
            {
                drawingCard = true;
            }
            int card = 0;
            // Any card of the suit works, because UpdateSuitCount reads only the suit. The last
            // match wins; if none matches, card stays 0 and card 0's suit is counted.
            for(int c = 0; c < cardDeck.value.Count; c++)
            {
                if(cardDeck.value[c].CardSuit == data[1])
                {
                    card = c;
                }
            }
            if(data[0] != myID.value)
            {
                UpdateSuitCount(data[0],card,drawingCard);
            }
        }
        catch
        {
            Debug.LogError("Player Info Update recieved incorrect data.");
        }
    }
    /// <summary>
    /// Only logs, and changes no state.
    /// </summary>
    public void playerDropedInfoUpdate(int playerId,int card)
    {
        Debug.LogError("Dropped info update. Blocked.");

    }
    public void playerDrawInfoUpdate(int playerId,int card)
    {
        Debug.LogError("Draw info update Blocked.");
    }

    /// <summary>
    /// Adds or removes one card from a player's suit totals and refreshes their icon.
    /// </summary>
    public void UpdateSuitCount(int playerID, int card, bool addition)
    {

        try
        {
        Debug.Log("Updating suit counter: " + playerID + " card id: " + card);
            // The tracker is a struct, so this is a copy that has to be written back into
            // playerSuits. A missing player throws KeyNotFoundException, which the empty catch
            // swallows, leaving the totals unchanged.
            playerSuitTracker temp = playerSuits[playerID];
            int cardTotal = temp.red + temp.yellow + temp.blue + temp.green;
            
            if(addition)
            {
                // The 20 and 0 limits only log. The count still changes past them.
                if(cardTotal + 1 > 20)
                {Debug.LogError("Player: " + playerID + " has more than 20 cards.");} 
            }
            else if(cardTotal - 1 < 0)
            {Debug.LogError("Player: " + playerID + " has less than 0 cards.");} 
            int addSub = 0;
            if(addition)
            {
                addSub = 1;
            }
            else
            {
                addSub = -1;
            }
            switch(cardDeck.value[card].CardSuit)
            {
                case(1):
                temp.red += addSub;
                playerSuits[playerID] = temp;
                break;
                case(2):
                temp.yellow += addSub;
                playerSuits[playerID] = temp;
                break;
                case(3):
                temp.blue += addSub;
                playerSuits[playerID] = temp;
                break;
                case(4):
                temp.green += addSub;
                playerSuits[playerID] = temp;
                break;

            }
            
            // The icon array is ordered red, green, blue, yellow, which is not the suit-number
            // order. For example, drawing a suit 2 card raises yellow, the fourth slot.
            int[] list = new int[4] {temp.red,temp.green,temp.blue,temp.yellow};
            Players_To_UI.me.icons.getPlayer(playerID).Update_Popup_Count(list);
            playerSuits[playerID] = temp;
            checkShowTopBar();
        }
        catch
        {}
    }
    /// <summary>
    /// Returns 0 for an unknown player or for a suit outside 1 to 4.
    /// </summary>
    public int GetPlayerSuitCount(int playerID, int suit)
    {
        int total = 0;
        if(!playerSuits.ContainsKey(playerID))
        {
            return total;
        }
        switch(suit)
        {
            case 1:
            total = playerSuits[playerID].red;
            break;
            case 2:
            total = playerSuits[playerID].yellow;
            break;
            case 3:
            total = playerSuits[playerID].blue;
            break;
            case 4:
            total = playerSuits[playerID].green;
            break;
        }
        return total;
    }
    /// <summary>
    /// Players on this client's side may show their hand popups and others may not; every popup is
    /// unlocked. Nothing happens when this client's PlayerInfo is missing or disconnected.
    /// </summary>
    public void checkShowTopBar()
    {
        PlayerInfo me = GetPlayerInfo(myID.value.ToString());
        if(me != null)
        {
            for(int i = 0; i < players.value.Count; i ++)
            {
                if(me._Dark_DO_NOT_USE == players.value[i]._Dark_DO_NOT_USE)
                {
                    Players_To_UI.me.icons.getPlayer(int.Parse(players.value[i].id)).canDisplayHand = true;
                    Players_To_UI.me.icons.getPlayer(int.Parse(players.value[i].id)).popupLock = false;
                }
                else
                {
                    Players_To_UI.me.icons.getPlayer(int.Parse(players.value[i].id)).canDisplayHand = false;
                    Players_To_UI.me.icons.getPlayer(int.Parse(players.value[i].id)).popupLock = false;
                }
            }
        }
    }
    /// <summary>
    /// Builds a fresh permutation of every cardDeck index, whichever cards are held, and rewinds
    /// the cursor. Only the host writes the new order out.
    /// </summary>
    public void resetDeck()
    {
        deckOrder.value = new List<int>();
        deckOrder.value.AddRange(randomDeck(cardDeck.value.Count));
        cardCount.value = 0; 
        if(isHost.value == 1)
        sendDeckOrder(deck);
    }
    /// <summary>
    /// Both ids are parsed as numbers, so "03" matches "3". Disconnected players count as not found
    /// and return null.
    /// </summary>
    private PlayerInfo GetPlayerInfo(string id)
    {
        foreach(PlayerInfo p in players.value)
        {
            if(int.Parse(p.id) == int.Parse(id) && !p.disconected)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// If hero id 6 is in lightHeros, whole-hand popups open for connected dark players; otherwise,
    /// if it is in darkHeros, they open for connected light players.
    /// </summary>
    public void Kyros_Start()
    {
        if(lightHeros.value.Contains(6))
        {
            foreach(PlayerInfo info in players.value)
            {
                if(info._Dark_DO_NOT_USE && !info.disconected)
                {
                    UI_Trial_PlayerIcon icon = Players_To_UI.me.icons.getPlayer(int.Parse(info.id));
                    icon.ShowPopup(UI_Trial_PlayerIcon.PopupType.wholeHand,icon.E_Counts,true);
                }
            }
        }
        else if(darkHeros.value.Contains(6))
        {
            foreach(PlayerInfo info in players.value)
            {
                if(!info._Dark_DO_NOT_USE && !info.disconected)
                {
                    UI_Trial_PlayerIcon icon = Players_To_UI.me.icons.getPlayer(int.Parse(info.id));
                    icon.ShowPopup(UI_Trial_PlayerIcon.PopupType.wholeHand,icon.E_Counts,true);
                }
            }
        }
    }
    /// <summary>
    /// Runs only when hero id 6 is on either side, and then unlocks and hides the popups of every
    /// player, connected or not.
    /// </summary>
    public void Kyros_End()
    {
        bool allow = false;
        if(lightHeros.value.Contains(6))
        {
           allow = true;
        }
        else if(darkHeros.value.Contains(6))
        {
            allow = true;
        }
        if(allow)
        {
            foreach(PlayerInfo info in players.value)
            {
                UI_Trial_PlayerIcon icon = Players_To_UI.me.icons.getPlayer(int.Parse(info.id));
                icon.popupLock = false;
                icon.HidePopup();
            }
        }
    }
    /// <summary>
    /// Two stages: a deal that skips the king, then three cards offered to the king, who draws one
    /// and sends the other two back into extraCards. Listeners on trialSwapPoint and openPoint are
    /// replaced, so earlier handlers stop firing.
    /// </summary>
    public IEnumerator sulpiciusDraw(int cardsToDraw, int heroId)
    {
        HeroProcessing.me.clearHero();
        Debug.LogError("Sulpicius Draw - HeroID: " + heroId);
        sulpiciusCount = 0;
        sulpicusCards.value = new List<int>();
        trialSwapPoint.OnDataRecived.RemoveAllListeners();
        trialSwapPoint.OnDataRecived.AddListener(()=>
        {
            if(myID.value != kingId.value)
            {
                Hero_Stage.me.Hide_Popup("POPUP_SULPICIUS_WAIT");
            }
            Players_To_UI.me.ClearIconNotices(false,false,true);
        });
        openPoint.OnDataRecived.RemoveAllListeners();
        // The first openPoint record after this carries the offered cards. This handler then
        // replaces itself, so later records go to extraCards instead.
        openPoint.OnDataRecived.AddListener(()=>
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(kingId.value).Show_King();
            foreach(int i in (List<int>)openPoint.data)
            {
                sulpicusCards.value.Add(i);
            } 
            Debug.Log("sulpicusCards Length: " + sulpicusCards.value.Count);
            // Only the king picks. The timer finishes any missing picks at random when it runs
            // out.
            if(myID.value == kingId.value)
            {

                List<int> wait = new List<int>();
                wait.Add(myID.value);
                Trial_Timer_System.me.Start_Timer("SulpiciusDraw",()=>
                {
                    Debug.Log("Sulpicius Draw Over");
                    autoSulpiciusPick();
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Sulpicius).GetComponent<UI_Trial_Sulpicius>().Close_Anim();
                },true,true,wait);

                // These are positions in sulpicusCards, not card indexes.
                sulpiciucsIDList = new List<int>();
                sulpiciucsIDList.Add(0);
                sulpiciucsIDList.Add(1);
                sulpiciucsIDList.Add(2);
                

            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Sulpicius).GetComponent<UI_Trial_Sulpicius>().Show_Menu(
            sulpicusCards.value.ToArray(),
            ()=>
            {
                // The menu's close callback ends the draw phase.
                cardsDrawDone.Invoke();
                UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Sulpicius); 
            },
            (int card)=>
            {
                sulpiciucsIDList.Remove(card); 
                Debug.Log("clicked: " + card);
                // The first pick is drawn by the picker; its -2 mode matches the other
                // specific-card draws in this class.
                if(sulpiciusCount == 0)
                {
                    Debug.Log("clicked: " + sulpicusCards.value[card]);
                    List<int> temp = new List<int>();
                    temp.Add(myID.value);
                    temp.Add(sulpicusCards.value[card]);
                    temp.Add(-2);
                    drawSpecificCard.data = temp;
                    sulpiciusCount ++;
                }
                else
                {
                    Debug.Log("get dem cards out of here");
                    // Each later pick is written to openPoint alone, and the replacement handler
                    // adds it to extraCards.
                    List<int> temp = new List<int>();
                    temp.Add(sulpicusCards.value[card]);
                    openPoint.data = temp;
                    sulpiciusCount ++;

                    // After the third pick, the timer is stopped, so autoSulpiciusPick does not
                    // run.
                    if(sulpiciusCount >= 3)
                    {
                        Trial_Timer_System.me.Stop_Timer("SulpiciusDraw");
                    }
                }
            });
            }
            else
            {
                Hero_Stage.me.Display_Popup("POPUP_SULPICIUS_WAIT",false);
            }
            // Replaced inside the first handler, so only the first record after setup goes to
            // sulpicusCards.
            openPoint.OnDataRecived.RemoveAllListeners();
            openPoint.OnDataRecived.AddListener(()=>
            {
                Debug.Log("Adding card selected by Sulpicius player to extraCards list.");
                List<int> temp = (List<int>)openPoint.data;
                for(int i = 0; i < temp.Count; i ++)
                {
                    extraCards.value.Add(temp[i]);
                }
            });
        });
        // The host deals the dark side first, then the light side, skipping the king. The side
        // counters grow once per round for each connected player, king included. For example, 2
        // cards and 3 connected dark players give darkPlayerCount 6.
        if(isHost.value == 1)
        {
            int lightPlayerCount = 0;
            int darkPlayerCount = 0;
            for(int i = 0; i < cardsToDraw; i++)
            {
                for(int j = 0; j < players.value.Count; j++)
                {
                    if(players.value[j]._Dark_DO_NOT_USE && !players.value[j].disconected)
                    {
                        darkPlayerCount ++;
                        if(int.Parse(players.value[j].id) != kingId.value)
                        {
                            playerDrawLink.data = int.Parse(players.value[j].id);
                            yield return new WaitForSecondsRealtime(0.25f);
                        }
                    }
                }
            }
            for(int i = 0; i < cardsToDraw; i++)
            {
                for(int j = 0; j < players.value.Count; j++)
                {
                    if(!players.value[j]._Dark_DO_NOT_USE && !players.value[j].disconected)
                    {
                        lightPlayerCount ++;
                        if(int.Parse(players.value[j].id) != kingId.value)
                        {
                            playerDrawLink.data = int.Parse(players.value[j].id);
                            yield return new WaitForSecondsRealtime(0.25f);
                        }
                    }
                }
            }

            // The cards are offered only when Sulpicius's side had a connected player and at least
            // one round was dealt.
            bool send = false;
            if(lightHeros.value.Contains(heroId))
            {
                Debug.Log("sul in light, king is: " + kingId.value);
                if(lightPlayerCount != 0)
                {
                    send = true;
                }
            }
            else if(darkHeros.value.Contains(heroId))
            {
                Debug.Log("sul in dark, king is: " + kingId.value);
                if(darkPlayerCount != 0)
                {
                    send = true;
                }
            }

            if(send)
            {
                // Fills three cards, taking extraCards first, then deck positions cardCount plus
                // the number already taken, without moving the cursor. For example, with no extra
                // cards and cardCount 10, positions 10, 11 and 12 are used.
                List<int> temp = new List<int>();
                while(temp.Count < 3)
                {   
                    if(extraCards.value.Count > 0)
                    {
                        int t = extraCards.value[0];
                        temp.Add(t);
                        extraCards.value.Remove(t);
                    }
                    else
                    {
                        try
                        {
                        temp.Add(deckOrder.value[cardCount.value + temp.Count]);
                        }
                        catch
                        {
                            // After a reshuffle, cardCount is 0, so the retry reads position
                            // temp.Count of the new order.
                            resetDeck();
                            temp.Add(deckOrder.value[cardCount.value + temp.Count]);
                        }
                    }
                }
                // The cursor moves past the three cards only after all of them are read.
                cardCount.value+=3;
                openPoint.data = temp;
                
            }
            else
            {
                // With no offer, the same three cards are used up anyway: extra cards first, then
                // the deck cursor covers the rest. For example, one extra card is removed and
                // cardCount rises by 2; more than three extra cards lose three and the cursor
                // stays.
                if(extraCards.value.Count > 0)
                {
                    if(extraCards.value.Count > 3)
                    {
                        for(int i = 0; i <3 ; i++)
                        {
                            int t = extraCards.value[0];
                            extraCards.value.Remove(t);
                        }
                    }
                    else
                    {
                        int t = 0;
                        for(int i = extraCards.value.Count; i > 0; i--)
                        {
                            int f = extraCards.value[0];
                            extraCards.value.Remove(f);
                            t++;
                        }
                        Debug.Log(t);
                        cardCount.value += 3 - t;
                    }
                }
                else
                {
                    cardCount.value += 3;
                }
                
                // No offer record is coming, so the listener is cleared and the phase ends on the
                // host.
                openPoint.OnDataRecived.RemoveAllListeners();
                cardsDrawDone.Invoke();
            }
            
        }
    }
    /// <summary>
    /// Completes the picks up to three, choosing at random among the unpicked positions. For
    /// example, after one manual pick, sulpiciusCount is 1 and two positions remain, and both are
    /// sent back.
    /// </summary>
    public void autoSulpiciusPick()
    {
        while(sulpiciusCount  < 3)
        {
            if(sulpiciusCount == 0)
            {
                Debug.Log("random: " + Random.Range(0,sulpiciucsIDList.Count));
                int c = sulpiciucsIDList[UnityEngine.Random.Range(0,sulpiciucsIDList.Count)];
                sulpiciucsIDList.Remove(c);
                Debug.Log("sulId: " + c);
                List<int> temp = new List<int>();
                temp.Add(myID.value);
                temp.Add(sulpicusCards.value[c]);
                temp.Add(-2);
                drawSpecificCard.data = temp;
            }
            else
            {
                int c = sulpiciucsIDList[UnityEngine.Random.Range(0,sulpiciucsIDList.Count)];
                sulpiciucsIDList.Remove(c);
                Debug.Log("get dem cards out of here");
                List<int> temp = new List<int>();
                temp.Add(sulpicusCards.value[c]);
                openPoint.data = temp;
            }
            sulpiciusCount ++;
        }
    }
    /// <summary>
    /// A light-active hero sets isDark false, so the non-dark side takes part.
    /// </summary>
    public void zermesDraw(Int_Data heroID)
    {
        HeroProcessing.me.heroWait();
            Debug.LogError("Starting Zermes");
        bool god = false;
        if(lightActiveHeros.value.Contains(heroID.runtimeValue))
        {
            god = false;
        }
        else
        {
            god = true;
        }
        StartCoroutine(zermesDrawPhase(god));
    }
    /// <summary>
    /// For each player on the side, the host draws pairs from the deck cursor and keeps going while
    /// both cards share a suit. If a player misses after at least one match, the missed pair is
    /// discarded; a miss on the first pair keeps both cards. For example, red-red then red-blue
    /// gives drawCount 2, so the red-blue pair is discarded.
    /// </summary>
    public IEnumerator zermesDrawPhase(bool isDark)
    {
            Debug.LogError("Starting Zermes Card Draw");
        if(isHost.value == 1)
        {
            List<int> temp = new List<int>();
            // Every player gets the opening [1, id] record, even off-side or disconnected ones,
            // who then draw nothing.
            for(int i = 0; i < players.value.Count; i ++)
            {
                temp = new List<int>();
                temp.Add(1);
                temp.Add(int.Parse(players.value[i].id));
                openPoint.data = temp;
                int drawCount = 0;
                bool drawCard = true;
                while(drawCard)
                {
                    if(players.value[i]._Dark_DO_NOT_USE == isDark && !players.value[i].disconected)
                    {
                        
                        int cardA = -1;
                        int suitA = -1;
                        int cardB = -1;
                        int suitB = -1;
                        drawCount ++;
                        yield return new WaitForSecondsRealtime(0.25f);
                        try
                        {
                        // An exception on either read, including cardCount+1 past the end,
                        // reshuffles and reads positions 0 and 1.
                        cardA = deckOrder.value[cardCount.value];
                        cardB = deckOrder.value[cardCount.value + 1];
                        }
                        catch
                        {
                        resetDeck();
                        cardA = deckOrder.value[cardCount.value];
                        cardB = deckOrder.value[cardCount.value + 1];
                        }
                        suitA = cardDeck.value[cardA].CardSuit;
                        suitB = cardDeck.value[cardB].CardSuit;

                        temp = new List<int>();
                        temp.Add(5);
                        temp.Add(int.Parse(players.value[i].id));
                        openPoint.data = temp;
                        openPoint.data = temp;

                        cardCount.value++;
                        cardCount.value++;
                        
                        List<int> temp2 = new List<int>();
                        temp2.Add(int.Parse(players.value[i].id));
                        temp2.Add(cardA);
                        // -2 sends these as specific-card draws, so DrawCard takes the given index
                        // instead of moving the cursor again.
                        temp2.Add(-2);
                        drawSpecificCard.data = temp2;
                        yield return new WaitForSecondsRealtime(0.25f);
                        
                        temp2 = new List<int>();
                        temp2.Add(int.Parse(players.value[i].id));
                        temp2.Add(cardB);
                        temp2.Add(-2);
                        drawSpecificCard.data = temp2;
                        yield return new WaitForSecondsRealtime(0.25f);
                        Debug.LogError("Zermes: Check A: " + suitA + " B: " + suitB);
                        if(suitA == suitB)
                        {
                            Debug.LogError("Zermes: card suits matched.");
                            temp = new List<int>();
                            temp.Add(3);
                            temp.Add(int.Parse(players.value[i].id));
                            openPoint.data = temp;
                            yield return new WaitForSecondsRealtime(0.5f);
                        }
                        else
                        {
                            Debug.LogError("Zermes: card suits did not match.");
                            drawCard = false;
                            if(drawCount > 1)
                            {
                                yield return new WaitForSecondsRealtime(0.75f);
                                temp2 = new List<int>();
                                temp2.Add(int.Parse(players.value[i].id));
                                temp2.Add(cardA);
                                temp2.Add(1);
                                // Mode 1 makes dropSpecificCardMsg treat the card as a cardDeck
                                // index.
                                specificCardDiscardWebPoint.data = temp2;

                                yield return new WaitForSecondsRealtime(0.5f);
                                temp2 = new List<int>();
                                temp2.Add(int.Parse(players.value[i].id));
                                temp2.Add(cardB);
                                temp2.Add(1);
                                specificCardDiscardWebPoint.data = temp2;
                            }
                            
                            temp = new List<int>();
                            temp.Add(4);
                            temp.Add(int.Parse(players.value[i].id));
                            openPoint.data = temp;
                            yield return new WaitForSecondsRealtime(0.5f);
                        }
                    }
                    else
                    {
                        drawCard = false;
                    }
                }
            }
                    
            // After the last player, a 2 s pause, a [0] record and a release of HeroProcessing.
            yield return new WaitForSecondsRealtime(2);
            temp = new List<int>();
            temp.Add(0);
            openPoint.data = temp;
            HeroProcessing.me.sendContinue();
        }
        else
        Debug.Log("Calling host method as client");
    }
    /// <summary>
    /// startingPlayerID is used as an index into players.value, not as a player id. That player's
    /// last pair is rebuilt from the cursor first. Then the loop over players from that index runs
    /// again, gated on ZermesStage == 1 instead of side.
    /// </summary>
    public IEnumerator Continu_zermesDrawPhase(bool isDark,int startingPlayerID, bool discardNotDone)
    {
        Debug.LogError("starting zermes");
        if(isHost.value == 1)
        {
            
            List<int> temp = new List<int>();
            int id = startingPlayerID;
            int cardA = -1;
            int cardB = -1;
            if(players.value[id].cardCount != 0)
            {
                // An even hand is read as a complete pair, the last two dealt positions. For
                // example, cardCount 20 gives positions 18 and 19. An odd hand has only its first
                // card, so position cardCount-1 is paired with the next card, which is dealt now.
                if(players.value[id].cardCount % 2 == 0)
                {
                    cardA = deckOrder.value[cardCount.value - 2];
                    cardB = deckOrder.value[cardCount.value - 1];
                }
                else
                {
                    cardA = deckOrder.value[cardCount.value - 1];
                    cardB = deckOrder.value[cardCount.value];


                    temp = new List<int>();
                    temp.Add(5);
                    temp.Add(int.Parse(players.value[id].id));
                    openPoint.data = temp;
                    cardCount.value++;

                    List<int> temp2 = new List<int>();
                    temp2.Add(int.Parse(players.value[id].id));
                    temp2.Add(cardB);
                    temp2.Add(-2);
                    drawSpecificCard.data = temp2;
                    yield return new WaitForSecondsRealtime(0.25f);
                    
                }
            }
            if(players.value[id].cardCount != 0)
            {
                if(cardDeck.value[cardA].CardSuit == cardDeck.value[cardB].CardSuit)
                {
                    Debug.LogError("Zermes: card suits matched.");
                    temp = new List<int>();
                    temp.Add(3);
                    temp.Add(int.Parse(players.value[id].id));
                    openPoint.data = temp;
                    
                    yield return new WaitForSecondsRealtime(0.5f);
                }
                else
                {
                    Debug.LogError("Zermes: card suits did not match.");
                    // The discard threshold here is the player's hand above 2 cards, in place of
                    // drawCount.
                    if(players.value[id].cardCount > 2)
                    {
                        yield return new WaitForSecondsRealtime(0.75f);
                        List<int> temp2 = new List<int>();
                        temp2.Add(int.Parse(players.value[id].id));
                        temp2.Add(cardA);
                        temp2.Add(1);
                        specificCardDiscardWebPoint.data = temp2;
                        
                        yield return new WaitForSecondsRealtime(0.5f);
                        temp2 = new List<int>();
                        temp2.Add(int.Parse(players.value[id].id));
                        temp2.Add(cardB);
                        temp2.Add(1);
                        specificCardDiscardWebPoint.data = temp2;
                    }
                    
                    temp = new List<int>();
                    temp.Add(4);
                    temp.Add(int.Parse(players.value[id].id));
                    openPoint.data = temp;
                    yield return new WaitForSecondsRealtime(0.5f);
                }
            }
            cardA = -1;
            cardB = -1;
            for(int i = id; i < players.value.Count; i ++)
            {

                Debug.Log("check zer stage for: " + players.value[i].id + " :" + players.value[i].ZermesStage);
                int drawCount = 0;
                temp = new List<int>();
                temp.Add(1);
                temp.Add(int.Parse(players.value[i].id));
                openPoint.data = temp;
                bool drawCard = true;
                while(drawCard)
                {
                    if(players.value[i].ZermesStage == 1 && !players.value[i].disconected)
                    {
                        drawCount ++;
                        cardA = -1;
                        int suitA = -1;
                        cardB = -1;
                        int suitB = -1;
                        yield return new WaitForSecondsRealtime(0.25f);
                        try
                        {
                        cardA = deckOrder.value[cardCount.value];
                        cardB = deckOrder.value[cardCount.value + 1];
                        }
                        catch
                        {
                        resetDeck();
                        cardA = deckOrder.value[cardCount.value];
                        cardB = deckOrder.value[cardCount.value + 1];
                        }
                        suitA = cardDeck.value[cardA].CardSuit;
                        suitB = cardDeck.value[cardB].CardSuit;

                        temp = new List<int>();
                        temp.Add(5);
                        temp.Add(int.Parse(players.value[i].id));
                        openPoint.data = temp;
                        openPoint.data = temp;

                        cardCount.value++;
                        cardCount.value++;
                        List<int> temp2 = new List<int>();
                        temp2.Add(int.Parse(players.value[i].id));
                        temp2.Add(cardA);
                        temp2.Add(-2);
                        drawSpecificCard.data = temp2;
                        yield return new WaitForSecondsRealtime(0.25f);
                        
                        temp2 = new List<int>();
                        temp2.Add(int.Parse(players.value[i].id));
                        temp2.Add(cardB);
                        temp2.Add(-2);
                        drawSpecificCard.data = temp2;
                        yield return new WaitForSecondsRealtime(0.25f);
                        Debug.LogError("Zermes: Check A: " + suitA + " B: " + suitB);
                        if(suitA == suitB)
                        {
                            Debug.LogError("Zermes: card suits matched.");
                            temp = new List<int>();
                            temp.Add(3);
                            temp.Add(int.Parse(players.value[i].id));
                            openPoint.data = temp;

                            yield return new WaitForSecondsRealtime(0.5f);
                        }
                        else
                        {
                            Debug.LogError("Zermes: card suits did not match.");
                            drawCard = false;
                            if(drawCount > 1)
                            {
                                yield return new WaitForSecondsRealtime(0.75f);
                                temp2 = new List<int>();
                                temp2.Add(int.Parse(players.value[i].id));
                                temp2.Add(cardA);
                                temp2.Add(1);
                                specificCardDiscardWebPoint.data = temp2;

                                yield return new WaitForSecondsRealtime(0.5f);
                                temp2 = new List<int>();
                                temp2.Add(int.Parse(players.value[i].id));
                                temp2.Add(cardB);
                                temp2.Add(1);
                                specificCardDiscardWebPoint.data = temp2;
                            }
                            
                            temp = new List<int>();
                            temp.Add(4);
                            temp.Add(int.Parse(players.value[i].id));
                            openPoint.data = temp;

                            yield return new WaitForSecondsRealtime(0.5f);
                        }

                    }
                    else
                    {
                        drawCard = false;
                    }
                }
            }
            yield return new WaitForSecondsRealtime(2);
            temp = new List<int>();
            temp.Add(0);
            openPoint.data = temp;
            HeroProcessing.me.sendContinue();
        }
        else
        Debug.Log("Calling host method as client");
    }
    public void MukakiDiscard()
    {
        StartCoroutine(MukakiDiscardPhase());
        HeroProcessing.me.heroWait();
    }
        /// <summary>
        /// The host counts connected players per side. Each connected dark player discards once per
        /// connected dark player, and the light side does the same. For example, 2 dark and 3 light
        /// players make each dark player discard 2 cards and each light player discard 3.
        /// </summary>
        public IEnumerator MukakiDiscardPhase()
    {
        if(isHost.value == 1)
        {
                int darkP = 0;
                int lightP = 0;
                foreach(PlayerInfo info in players.value)
                {
                    if(!info.disconected)
                    {
                        if(info._Dark_DO_NOT_USE)
                        {
                            darkP++;
                        }
                        else
                        {
                            lightP++;
                        }
                    }
                }
                for(int i = 0; i < darkP; i++)
                {
                    for(int j = 0; j < players.value.Count; j++)
                    {
                        if(players.value[j]._Dark_DO_NOT_USE && !players.value[j].disconected)
                        {
                            discardWebPoint.data =int.Parse(players.value[j].id);
                            yield return new WaitForSecondsRealtime(0.25f);
                        }
                    }
                }
                for(int i = 0; i < lightP; i++)
                {
                    for(int j = 0; j < players.value.Count; j++)
                    {
                        if(!players.value[j]._Dark_DO_NOT_USE && !players.value[j].disconected)
                        {
                            discardWebPoint.data =int.Parse(players.value[j].id);
                            yield return new WaitForSecondsRealtime(0.25f);
                        }
                    }
                }
            if(HeroProcessing.me.wait)
                HeroProcessing.me.sendContinue();
        }
    }
    /// <summary>
    /// Logs deckOrder as space-separated indexes.
    /// </summary>
    public void printOrderList()
    {
        string temp = "";
        foreach(int card in deckOrder.value)
        {
            temp = temp + card + " ";
        }
        Debug.LogError(temp);
    }
    public void printMyHand()
    {
        string temp = "";
        foreach(int card in clientsHand.value)
        {
            temp = temp + card + " ";
        }
        Debug.LogError(temp);
    }
    /// <summary>
    /// Throws ArgumentOutOfRangeException once cardCount has reached the end of deckOrder.
    /// </summary>
    public void printCardCount()
    {

        Debug.LogError("CardCount: " + cardCount.value + " / "+ deckOrder.value[cardCount.value]);
    }
    public void printHostvalue()
    {
        Debug.LogError(isHost.value);
    }
}
