/*
 * Keeps private card hands and per-turn bookkeeping for bot players, and decides their moves in
 * the trial, hero-stage and mulligan steps. Hands are lists of card IDs keyed by player ID string,
 * and each ID indexes the shared card deck to read type, suit and spell type. PickTrialCard is the
 * main trial decision. It filters the hand to playable cards with GetPlayableCards, chooses among
 * them by the bot's trialPower through GrabElementCard and GrabSpellCard, and then lets the trial
 * timer hold the pick back. The Pick* methods choose a target player, hero or discard by heroPower
 * or trialPower, with higher levels scanning counts more carefully. InitaliseBotHands must run
 * after the player list is filled and before cards are added.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Globalization;

/// <summary>
/// Single-instance MonoBehaviour; other code reaches it through the static instance field.
/// </summary>
public class Trial_Bot_Hand : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later instances leave it pointing at the first one.
    /// </summary>
    public static Trial_Bot_Hand instance;

    //Bot Variables
    //Dictionary of card hands for each bot in the deck
    Dictionary<string, List<int>> botHands;

    /// <summary>
    /// Shared player list. Every bot lookup scans it, matching the string id together with the bot
    /// flag. PlayerInfo objects in it are modified in place, for example cardsPlayed and
    /// botCardOffset.
    /// </summary>
    [SerializeField] PlayerList_Reference players;
    /// <summary>
    /// Indexed directly by card ID, so every ID held in a hand must be a valid index into value.
    /// </summary>
    [SerializeField] CardList_Reference cardDeck;
    /// <summary>
    /// Read in GrabSpellCard, where values 0 and 1 select different side-comparison rules at power
    /// 7 and above.
    /// </summary>
    [SerializeField] Int_Reference roomType;

    /// <summary>
    /// Only the Count of these lists is used, to scale the power-6 side hand limit of 20 cards per
    /// player for SpellType 4.
    /// </summary>
    [SerializeField] IntList_Reference lightPlayers;
    [SerializeField] IntList_Reference darkPlayers;

    //Trial Stage Variables
    [Header("Trial Stage")]
    Dictionary<string, int> botCardPlayedBuffer;
    /// <summary>
    /// Card IDs each bot has submitted this trial; a bot's list is created on its first submit.
    /// </summary>
    Dictionary<string, List<int>> botSubmitedList;
    /// <summary>
    /// End-turn flag per player; a missing key reads as false.
    /// </summary>
    Dictionary<string, bool> botEndTurnList;
    /// <summary>
    /// Accumulated energy change per bot; a missing key reads as 0.
    /// </summary>
    Dictionary<string, int> botEnergyChangeList;

    /// <summary>
    /// Builds empty stores so every lookup works before any bot is registered. A second component
    /// in the scene still builds its own stores but does not replace instance.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        botHands = new Dictionary<string, List<int>>();
        botCardPlayedBuffer = new Dictionary<string, int>();
        botSubmitedList = new Dictionary<string, List<int>>();
        botEndTurnList = new Dictionary<string, bool>();
        botEnergyChangeList = new Dictionary<string, int>();
    }

    /// <summary>
    /// Linear scan. Returns null when the id is unknown or belongs to a human player, and
    /// PickTrialCard checks for that null.
    /// </summary>
    public PlayerInfo GetBotPlayer(string playerID)
    {
        foreach (PlayerInfo p in players.value)
        {
            if (p.id == playerID && p.bot)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds an empty hand for each bot in the player list. Dictionary.Add throws on a duplicate
    /// key, so this expects to run once for a given set of bot ids. Bots that join the list later
    /// get no hand, and hand calls for them only log warnings.
    /// </summary>
    public void InitaliseBotHands()
    {
        foreach (PlayerInfo p in players.value)
        {
            if(p.bot)
                botHands.Add(p.id, new List<int>());
        }
    }

    /// <summary>
    /// Same scan as GetBotPlayer, but it only reports whether a match exists.
    /// </summary>
    public bool PlayerIsBot(string playerID)
    {
        foreach (PlayerInfo p in players.value)
        {
            if (p.id == playerID && p.bot)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// True as soon as any player in the list is a bot.
    /// </summary>
    public bool isBotActive(){
        foreach (PlayerInfo p in players.value)
        {
            if(p.bot)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Converts with ToString, so an int id matches only when the stored string id is its plain
    /// decimal text, such as "3".
    /// </summary>
    public bool PlayerIsBot(int playerID)
    {
        return PlayerIsBot(playerID.ToString());
    }

    /// <summary>
    /// Appends, so duplicate card IDs are allowed. Unknown ids are logged and ignored.
    /// </summary>
    public void AddCardToBot(string playerID, int cardID)
    {
        if (botHands.ContainsKey(playerID))
        {
            botHands[playerID].Add(cardID);
        }
        else
        {
            Debug.LogWarning("Trying to modify the hand of a playerID who isn't in the bot list.");
        }
    }

    /// <summary>
    /// Returns 0 for a non-bot id, the same value as an empty hand, so callers cannot tell the two
    /// cases apart by the count alone.
    /// </summary>
    public int GetBotCardCount(string playerID)
    {
        if (botHands.ContainsKey(playerID))
        {
            return botHands[playerID].Count;
        }
        else
        {
            Debug.LogWarning("Trying to get the card count of a playerID who isn't in the bot list.");
            return 0;
        }
    }

    /// <summary>
    /// Returns the removed cardID, or -1 when the id has no hand or the card is absent. List.Remove
    /// drops only the first matching entry, so if the ID appears twice one copy stays.
    /// </summary>
    public int RemoveCardFromBot(string playerID, int cardID)
    {

        if (botHands.ContainsKey(playerID))
        {
            if (botHands[playerID].Contains(cardID))
            {
                botHands[playerID].Remove(cardID);
                return cardID;
            }
            else
            {
                Debug.LogWarning("Bot: Discarding a card not in hand. ID: " + playerID + " cardID: + " + cardID.ToString());
                return -1;
            }

        }
        else
        {
            Debug.LogWarning("Trying to modify the hand of a playerID who isn't in the bot list.");
            return -1;
        }
    }

    /// <summary>
    /// Returns the deck CardData for the card at a hand position and removes that card, or returns
    /// null for an unknown id or an out-of-range index. Only the unknown-id and too-large-index
    /// paths log a warning.
    /// </summary>
    public CardData RemoveCardIndexFromBot(string playerID, int index)
    {
        CardData removedCard = null;
        if (botHands.ContainsKey(playerID))
        {
            // The upper bound comes from the count, so an empty hand rejects every index.
            if (index < GetBotCardCount(playerID))
            {

                if(index >= 0)
                {
                    int selectedID = -1;
                    int indexCheck = 0;
                    // Walks the whole list and records the ID at the wanted position. For example,
                    // hand [7, 3, 9] with index 1 gives selectedID 3.
                    foreach(int cardID in botHands[playerID])
                    {
                        if(indexCheck == index)
                        {
                            selectedID = cardID;
                        }
                        indexCheck++;
                    }

                    // The -1 start value serves as the not-found marker.
                    if(selectedID != -1)
                    {
                        // Card data is read before removal. Removal is by value, so if the same ID
                        // appears twice the first occurrence is removed, which may sit earlier
                        // than index.
                        removedCard = (cardDeck.value[selectedID]);
                        botHands[playerID].Remove(selectedID);
                        return removedCard;
                    }
                    else
                    {
                        return removedCard;
                    }
                }
                else
                {
                    return removedCard;
                }
            }
            else
            {
                Debug.LogWarning("Trying to remove a card outside the bot's remaining hand.");
                return removedCard;
            }

        }
        else
        {
            Debug.LogWarning("Trying to modify the hand of a playerID who isn't in the bot list.");
            return removedCard;
        }
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so changes made by the caller alter the bot's
    /// hand. Returns null for unknown ids.
    /// </summary>
    public List<int> GetHandOfBot(string playerID)
    {
        if (botHands.ContainsKey(playerID))
        {
            return botHands[playerID];
        }
        else
        {
            Debug.LogWarning("Trying to get the hand dictionary of a playerID who isn't in the bot list");
            return null;
        }
    }

    /// <summary>
    /// Replaces the list reference, but only for an existing bot. The caller's list becomes the
    /// hand, so later edits to it show through. Unknown ids are not added.
    /// </summary>
    public void SetHandOfBot(string playerID, List<int> newHand)
    {
        if (botHands.ContainsKey(playerID))
        {
            botHands[playerID] = newHand;
        }
        else
        {
            Debug.LogWarning("Trying to get the hand dictionary of a playerID who isn't in the bot list");
        }
    }


    //======================================================================= 
    //  Trial Stage Functions 
    //======================================================================= 

    public void TrialReset()
    {
        // Clears every per-trial store and zeroes cardsPlayed on each bot's PlayerInfo; the hands
        // themselves are kept.
        ResetBotCardBuffer();
        ClearBotSubmitedList();
        ClearBotCardsPlayed();
        CleaBotEndTurn();
        ClearBotEnergyChange();
    }

    /// <summary>
    /// Tracks bots only, so human ids are ignored. An entry is created at zero on first use. The
    /// buffer is added to cardsPlayed when GetPlayableCards and GrabElementCard compare against
    /// cardMax.
    /// </summary>
    public void ModifyBotCardBuffer(string playerID, int count)
    {
        if (PlayerIsBot(playerID))
        {
            if (!botCardPlayedBuffer.ContainsKey(playerID))
            {
                botCardPlayedBuffer.Add(playerID, 0);
            }
            if (botCardPlayedBuffer[playerID] - count < 0)
            {
                botCardPlayedBuffer[playerID] = 0;
            }
            else
            {
                botCardPlayedBuffer[playerID] += count;
            }
        }

    }
    /// <summary>
    /// A missing entry reads as 0, which the card-limit checks then add to cardsPlayed.
    /// </summary>
    public int GetBotCardBuffer(string playerID)
    {
        if (botCardPlayedBuffer.ContainsKey(playerID))
        {
            return botCardPlayedBuffer[playerID];
        }
        return 0;
    }
    /// <summary>
    /// Drops every entry, so each one reads back as 0 through GetBotCardBuffer.
    /// </summary>
    public void ResetBotCardBuffer()
    {
        botCardPlayedBuffer.Clear();
    }

    /// <summary>
    /// Zeroes one bot's entry but keeps the key. Unknown ids stay absent.
    /// </summary>
    public void ResetBotCardBuffer(string playerID)
    {
        if (botCardPlayedBuffer.ContainsKey(playerID))
        {
            botCardPlayedBuffer[playerID] = 0;
        }
    }

    /// <summary>
    /// Records bot ids only. The list is created on the first submit and keeps duplicates.
    /// </summary>
    public void BotSubmitCard(string playerID, int cardID)
    {
        if (PlayerIsBot(playerID))
        {
            if (!botSubmitedList.ContainsKey(playerID))
            {
                botSubmitedList.Add(playerID, new List<int>());
            }
            botSubmitedList[playerID].Add(cardID);
        }
    }
    /// <summary>
    /// Returns the stored list when present. Otherwise it returns a fresh empty list that is not
    /// stored, so adding to it changes nothing.
    /// </summary>
    public List<int> GetBotSubmitCard(string playerID)
    {
        if (botSubmitedList.ContainsKey(playerID))
        {
            return botSubmitedList[playerID];
        }
        return new List<int>();
    }
    /// <summary>
    /// Removes the key entirely, so a later BotSubmitCard starts a new list.
    /// </summary>
    public void ResetBotSubmitList(string playerID)
    {
        if (botSubmitedList.ContainsKey(playerID))
        {
            botSubmitedList.Remove(playerID);
        }
    }
    public void ClearBotSubmitedList()
    {
        botSubmitedList.Clear();
    }


    /// <summary>
    /// Returns a card ID from the bot's hand, -2 for an end-turn decision, or -1 when nothing is
    /// played on this call. The -1 comes either from a non-bot id or from the timer rules below
    /// holding the pick back. The chosen card is not removed from the hand here.
    /// </summary>
    public int PickTrialCard(string playerID, List<CardData> trialCards)
    {
        PlayerInfo botPlayer = GetBotPlayer(playerID);
        bool endTurn = false;


        // Playable cards are computed once from the current trial area and shared by every branch
        // below.
        List<int> cardsList = GetPlayableCards(playerID, trialCards);


        int selectedCardID = -1;

        if (botPlayer == null)
        {
            Debug.Log("Tried to run the Trial Stage bot function on a playerID that does not match a bot.");
            return -1;
        }
        else
        {
            // A trialPower of 0 or below always ends the turn; at 1 only an element card is tried.
            if (botPlayer.trialPower <= 0)
            {
                endTurn = true;
            }
            else if (botPlayer.trialPower == 1)
            {
                selectedCardID = GrabElementCard(playerID, cardsList, true);
            }
            else if (botPlayer.trialPower == 2)
            {
                // Power 2 picks uniformly at random from the playable list.
                if (cardsList.Count > 0)
                {
                    selectedCardID = cardsList[UnityEngine.Random.Range(0, cardsList.Count)];
                }
                else
                {
                    if (cardsList.Count < 1)
                        endTurn = true;
                }
            }
            //lesser control and basic awareness 
            //       -prioritise non-atomic
            //       -if theres no power cards or circle cards then starts putting in spell point cards
            //       -end turn if there are no non-atomic cards
            else if (botPlayer.trialPower <= 4)
            {
                // Powers 3 and 4 try an element card first, then a SpellType 5 card, then any
                // other spell through GrabSpellCard.
                selectedCardID = GrabElementCard(playerID, cardsList, true);
                if (selectedCardID == -1)
                {
                    selectedCardID = GrabElementCard(playerID, cardsList, false);
                    if (selectedCardID == -1)
                    {
                        selectedCardID = GrabSpellCard(cardsList, trialCards, botPlayer);
                    }
                }

            }
            //higher control and tactical awareness
            //       - prioritise bonus spells first
            //       - then power cards or circles
            //       - then spell point cards
            else if (botPlayer.trialPower >= 5)
            {
                // Power 5 and above reverses that order: a spell through GrabSpellCard first, then
                // an element card, then a SpellType 5 card.
                selectedCardID = GrabSpellCard(cardsList, trialCards, botPlayer);
                if (selectedCardID == -1)
                {
                    selectedCardID = GrabElementCard(playerID, cardsList, true);
                    if (selectedCardID == -1)
                    {
                        selectedCardID = GrabElementCard(playerID, cardsList, false);
                    }
                }
            }

            // Having no pick, or an empty playable list, becomes an end-turn, and -2 then replaces
            // any selection.
            if (selectedCardID == -1 || cardsList.Count == 0)
            {
                endTurn = true;
            }
            if (endTurn)
            {
                selectedCardID = -2;
            }
        }

        //Trail Timer Stuff
        int totalTime = GetTotalTimer("TrialStage");
        // Both values come from the trial timer for the TrialStage key: totalTime is the
        // configured length and curTimer the running value.
        int curTimer = GetCurrentTimer("TrialStage");

        // A running value of 0 ends the turn whatever was chosen above. The null-botPlayer case
        // has already returned, so the power reads below always have a player.
        if (curTimer == 0)
        {
            return -2;
        }

        // With curTimer 999, chance runs from 0 to 99, and the tests stack instead of excluding
        // each other. Power 3 or less must pass both the 20 and the 15 limit, so it proceeds only
        // on 0 to 15. Power 4 to 6 also proceeds on 0 to 15, and power 7 or more only on 0 to 10.
        // For example, power 2 with chance 18 passes the first test but returns -1 at the second.
        if (curTimer == 999)
        {
            var chance = UnityEngine.Random.Range(0, 100);
            if (botPlayer.trialPower <= 3)
            {
                if (chance > 20)
                {
                    return -1;
                }
            }
            if (botPlayer.trialPower <= 6)
            {
                if (chance > 15)
                {
                    return -1;
                }

            }
            if (botPlayer.trialPower >= 7)
            {
                if (chance > 10)
                {
                    return -1;
                }

            }
        }
        else
        {
            var randTimer = UnityEngine.Random.Range(0, 100);
            // At curTimer 2, power 3 or less proceeds on 0 to 49, half the time, and higher power
            // proceeds on 0 to 89.
            if (curTimer == 2)
            {
                if (botPlayer.trialPower <= 3)
                {
                    if (randTimer >= 50)
                    {
                        return -1;
                    }
                }
                else
                {
                    if (randTimer >= 90)
                    {
                        return -1;
                    }
                }
            }
            else
            {
                // For other running values, power 6 or less proceeds only on 0 to 20, which is 21
                // chances in 100.
                if (botPlayer.trialPower <= 3)
                {
                    if (randTimer > 20)
                    {
                        return -1;
                    }
                }
                else if (botPlayer.trialPower <= 6)
                {
                    if (randTimer > 20)
                    {
                        return -1;
                    }
                }

                // Power 7 or more acts only when curTimer is below totalTime / 2 under integer
                // division. With totalTime 30, curTimer 10 proceeds on 0 to 20, while curTimer 15
                // or more always returns -1.
                if (botPlayer.trialPower >= 7)
                {
                    if (curTimer < totalTime / 2)
                    {
                        if (randTimer > 20)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }

            }

            // Applies after the power tests for every running value other than 999. When curTimer
            // exceeds totalTime - 2, a coin flip from Range(0, 2) returns -1 half of the remaining
            // times. With totalTime 30, that covers curTimer 29 and above.
            if (curTimer > totalTime - 2)
            {
                randTimer = UnityEngine.Random.Range(0, 2);
                if (randTimer == 0)
                {
                    return -1;
                }
            }

        }

        // Reached only when every timer test lets the pick through, and the value can still be -2.
        return selectedCardID;
    }


    /// <summary>
    /// Filters the bot's hand against what UI_Trial_Hand.GetSelectableCards allows for the given
    /// trial area. A card qualifies when its deck CardID is among the selectable type IDs. It also
    /// qualifies when it is an energy card (CardType 5) whose suit maps to one of the selectable
    /// side elements.
    /// </summary>
    private List<int> GetPlayableCards(string playerID, List<CardData> trialCards)
    {
        List<int> returnCards = new List<int>();
        PlayerInfo botPlayer = GetBotPlayer(playerID);

        // Item1 holds the selectable card type IDs and Item2 the side elements open to energy
        // cards. Both lists are modified in place below.
        Tuple<List<int>, List<UI_Trial_Hand.HandCard.Element>> selectableCards = UI_Trial_Hand.GetSelectableCards(trialCards);

        List<int> selectableCardTypes = selectableCards.Item1;
        List<UI_Trial_Hand.HandCard.Element> sideMats = selectableCards.Item2;

        //Check if card limit is reached
        if (botPlayer.cardsPlayed + GetBotCardBuffer(playerID) >= botPlayer.cardMax)
        {
            // At the limit, no energy card can qualify through sideMats, and one entry each of IDs
            // 4, 9, 14 and 19 is dropped from the selectable types. For example, cardsPlayed 2
            // plus a buffer of 1 against cardMax 3 counts as reaching the limit.
            sideMats.Clear();

            selectableCardTypes.Remove(4);

            selectableCardTypes.Remove(9);
            selectableCardTypes.Remove(14);
            selectableCardTypes.Remove(19);
        }


        //Check the bot's hand for valid cards
        List<int> playableCards = GetHandOfBot(playerID);
        // Iterates the live hand list; nothing in this loop changes it.
        foreach (int cardID in playableCards)
        {
            CardData card = cardDeck.value[cardID];
            bool addCard = false;
            UI_Trial_Hand.HandCard.Element element = UI_Trial_Hand.HandCard.Element.none;
            UI_Trial_Hand.HandCard.Type cardType;

            // CardType 5 is treated as energy, and every other type as spell.
            if (card.CardType == 5)
            {
                cardType = UI_Trial_Hand.HandCard.Type.energy;

            }
            else
            {
                cardType = UI_Trial_Hand.HandCard.Type.spell;
            }

            #region Match Suit to handCard Side enum
            // Suits 1 to 4 map to red, yellow, blue and green; any other suit stays none, which
            // fails the sideMats test unless none is listed there.
            switch (card.CardSuit)
            {
                case 1:
                    element = UI_Trial_Hand.HandCard.Element.red;
                    break;
                case 2:
                    element = UI_Trial_Hand.HandCard.Element.yellow;
                    break;
                case 3:
                    element = UI_Trial_Hand.HandCard.Element.blue;
                    break;
                case 4:
                    element = UI_Trial_Hand.HandCard.Element.green;
                    break;

            }
            #endregion

            // Matches the card's own CardID field from the deck, not the hand ID used as the
            // index.
            if (selectableCardTypes.Contains(cardDeck.value[cardID].CardID))
            {
                addCard = true;
            }
            // Spell-typed cards never qualify through sideMats, only through the type list.
            if (cardType == UI_Trial_Hand.HandCard.Type.energy && sideMats.Contains(element))
            {
                addCard = true;
            }
            if (addCard)
            {
                returnCards.Add(cardID);
            }

        }

        return returnCards;

    }
    /// <summary>
    /// Returns the first playable card of one category, or -1. With pickElementCard true the
    /// category is CardType 5; with false it is a CardType 6 card whose SpellType is 5. The card
    /// limit is checked first, only when playerID is not null, using the same rule as
    /// GetPlayableCards: cardsPlayed plus the buffer against cardMax.
    /// </summary>
    private int GrabElementCard(string playerID, List<int> playableCards, bool pickElementCard)
    {
        if (playerID != null)
        {
            PlayerInfo playerController = GetBotPlayer(playerID);
            if (playerController.cardsPlayed + GetBotCardBuffer(playerID) >= playerController.cardMax)
            {
                return -1;
            }
        }

        foreach (int cardID in playableCards)
        {
            CardData card = cardDeck.value[cardID];
            // The non-short-circuit & evaluates both operands but gives the same result as &&
            // here.
            if (card.CardType == 5 & pickElementCard)
            {
                return cardID;
            }
            else if (!pickElementCard)
            {
                if (card.CardType == 6)
                {
                    if (card.SpellType == 5)
                    {
                        return cardID;
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Counts both categories that GrabElementCard picks from, added together.
    /// </summary>
    private int GrabElementCount(List<int> playableCards)
    {
        int total = 0;
        foreach (int cardID in playableCards)
        {
            CardData card = cardDeck.value[cardID];
            if (card.CardType == 5)
            {
                total++;
            }
            else if (card.CardType == 6)
            {
                if (card.SpellType == 5)
                {
                    total++;
                }
            }
        }
        return total;
    }

    /// <summary>
    /// Scans playable cards in order and returns the first spell (CardType 6) that the rules
    /// accept, or -1. Below power 5, any spell except SpellType 5 is accepted. From power 5 up,
    /// SpellType 1 and 2 are judged by simulating the area after the play, SpellType 3 and 4 by
    /// side counts at power 6 and up, and SpellType 5 is never chosen. Because the loop returns on
    /// the first acceptance, each card's evaluation starts from -1.
    /// </summary>
    private int GrabSpellCard(List<int> playableCards, List<CardData> trialCards, PlayerInfo botPlayer)
    {
        int selectedCardID = -1;

        foreach (int cardID in playableCards)
        {
            //check if card is a spell
            CardData card = cardDeck.value[cardID];
            if (card.CardType == 6)
            {
                if (botPlayer.trialPower >= 5)
                {
                    // Works on a copy of the trial area, so the simulation does not change the
                    // caller's list.
                    List<CardData> postPlayArea = new List<CardData>();
                    postPlayArea.AddRange(trialCards);

                    // Counts the element-category cards that are playable right now, before the
                    // simulation.
                    int mixMatchElementCount = GrabElementCount(playableCards);

                    //for recall and free cards lets try see if there are hits
                    //if there are hit move card outside bot zone then check again to see how many plays are avaliable
                    if (card.SpellType == 1 || card.SpellType == 2)
                    {
                        // SpellType 1 replaces the whole simulated area with this card; SpellType
                        // 2 adds it to the cards already there.
                        if (card.SpellType == 1)
                        {
                            postPlayArea.Clear();
                            postPlayArea.Add(card);
                        }
                        else if (card.SpellType == 2)
                        {
                            postPlayArea.Add(card);
                        }

                        // Runs the same filter on the simulated area, showing which of the bot's
                        // cards would become playable after this spell.
                        List<int> postCheckCards = GetPlayableCards(botPlayer.id, postPlayArea);
                        int PostPlayTotal = GrabElementCount(postCheckCards);

                        // Evaluated only when something would be playable afterwards, or when this
                        // spell is the only playable card.
                        if (postCheckCards.Count > 0 || playableCards.Count == 1)
                        {
                            //thinking if theres no energy cards under then reset card
                            if (mixMatchElementCount > 0)
                            {
                                // Element cards that are already playable take precedence, so the
                                // spell is declined. Otherwise it is taken only if the simulated
                                // area opens at least one element-category card.
                                selectedCardID = -1;
                            }
                            else
                            {
                                if (PostPlayTotal > 0)
                                {
                                    selectedCardID = cardID;
                                }
                            }

                            //if powerLevel is 6 and cardSuit is covered then mixmatch
                            if (botPlayer.trialPower >= 6)
                            {
                                // From power 6 up, the remaining card budget can override the base
                                // result. When cardsPlayed equals cardMax, the spell is declined.
                                // Example with cardMax 3 and cardsPlayed 1: two playable element
                                // cards fill the budget of 2, so the spell is declined. With only
                                // one, PostPlayTotal must exceed 1 + 1 = 2, so 3 accepts, while 2
                                // or less declines because a card has already been played.
                                if (botPlayer.cardsPlayed == botPlayer.cardMax)
                                {
                                    selectedCardID = -1;
                                }
                                else if (botPlayer.cardMax > 1)
                                {
                                    if ((mixMatchElementCount) >= botPlayer.cardMax - botPlayer.cardsPlayed)
                                    {
                                        selectedCardID = -1;
                                    }
                                    else
                                    {
                                        if (PostPlayTotal > (mixMatchElementCount + botPlayer.cardsPlayed))
                                        {
                                            selectedCardID = cardID;
                                        }
                                        else
                                        {
                                            if (botPlayer.cardsPlayed >= 1)
                                            {
                                                selectedCardID = -1;
                                            }
                                        }

                                    }
                                }
                            }

                            // From power 7 up, the side comparison can only set the card, never
                            // clear it, so an acceptance from the rules above stands.
                            if (botPlayer.trialPower >= 7)
                            {
                                // Element counts for each side before and after the simulated
                                // play; -1 means some player on that side has a hand the bot may
                                // not see.
                                int otherSideElement = GetSideElementCounts(!botPlayer._Dark_DO_NOT_USE, trialCards);
                                int botSideElement = GetSideElementCounts(botPlayer._Dark_DO_NOT_USE, trialCards);

                                int postBotSideElement = GetSideElementCounts(botPlayer._Dark_DO_NOT_USE, postPlayArea);
                                int postOtherSideElement = GetSideElementCounts(!botPlayer._Dark_DO_NOT_USE, postPlayArea);

                                // Total cards held on each side, read from each player's
                                // cardCount.
                                int otherSideHand = GetSideCardCount(!botPlayer._Dark_DO_NOT_USE);
                                int botSideHand = GetSideCardCount(botPlayer._Dark_DO_NOT_USE);


                                //this is for the bot picking a side at the start of the game 
                                if (roomType.value == 0)
                                {
                                    // Room type 0 rules apply only while the bot has energy. When
                                    // its side's simulated count is at least the other side's, the
                                    // spell is taken in three cases: the other side is hidden and
                                    // holds more cards; the other side's current count is no
                                    // higher than the bot side's simulated count; or the bot
                                    // side's count does not drop and the simulation opens an
                                    // element card.
                                    if (botPlayer.EnergyLevel > 0)
                                    {
                                        if (postBotSideElement >= postOtherSideElement)
                                        {
                                            if (postOtherSideElement == -1 && otherSideHand > botSideHand)
                                            {
                                                selectedCardID = cardID;
                                            }
                                            else if (otherSideElement <= postBotSideElement)
                                            {
                                                selectedCardID = cardID;
                                            }
                                            else if (botSideElement <= postBotSideElement)
                                            {
                                                if (botSideElement == -1 && otherSideHand > botSideHand && PostPlayTotal > 0)
                                                {
                                                    selectedCardID = cardID;
                                                }

                                                if (PostPlayTotal > 0)
                                                {
                                                    selectedCardID = cardID;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When the other side would come out ahead, both inner
                                            // branches do the same thing. The spell is taken if
                                            // the bot side's current count is below the other
                                            // side's simulated count and the simulation opens an
                                            // element card.
                                            if (botSideElement < postOtherSideElement)
                                            {
                                                if (botSideElement == -1 && otherSideHand > botSideHand)
                                                {
                                                    if (PostPlayTotal > 0)
                                                    {
                                                        selectedCardID = cardID;
                                                    }
                                                }
                                                else
                                                {
                                                    if (PostPlayTotal > 0)
                                                    {
                                                        selectedCardID = cardID;
                                                    }
                                                }

                                            }
                                        }

                                    }

                                }
                                else if (roomType.value == 1)
                                {

                                    // Room type 1 accepts in two cases: the play would raise the
                                    // other side's count and opens an element card for the bot; or
                                    // the bot side's simulated count beats the other side's
                                    // current count by at least 2, again with an element card
                                    // opened. Example: otherSideElement 1 and postBotSideElement 3
                                    // passes, since 1 + 1 < 3.
                                    if (otherSideElement < postOtherSideElement)
                                    {
                                        if (postOtherSideElement == -1 && otherSideHand > botSideHand)
                                        {
                                            if (PostPlayTotal > 0)
                                            {
                                                selectedCardID = cardID;
                                            }
                                        }
                                        else
                                        {
                                            if (PostPlayTotal > 0)
                                            {
                                                selectedCardID = cardID;
                                            }
                                        }
                                    }
                                    else if (otherSideElement + 1 < postBotSideElement)
                                    {
                                        if (PostPlayTotal > 0)
                                        {
                                            selectedCardID = cardID;
                                        }
                                    }

                                }
                            }

                        }
                    }

                    // Runs for every spell at power 5 and above, after the SpellType 1 and 2
                    // simulation. Types with no case here keep the value set above.
                    switch (card.SpellType)
                    {
                        case 3:
                            // At power 6 and up, SpellType 3 is taken only if the opposing side
                            // has player energy or hero energy above 0; below power 6 it is always
                            // taken.
                            if (botPlayer.trialPower >= 6)
                            {
                                var otherSideEnergy = GetSideEnergyCount(!botPlayer._Dark_DO_NOT_USE);
                                var otherSideHeroEnergy = GetSideHeroEnergy(!botPlayer._Dark_DO_NOT_USE);
                                if (otherSideEnergy > 0 || otherSideHeroEnergy > 0)
                                {
                                    selectedCardID = cardID;
                                }
                                else
                                {
                                    selectedCardID = -1;
                                }
                            }
                            else
                            {
                                selectedCardID = cardID;
                            }
                            break;

                        case 4:
                            // SpellType 4 at power 6 and up is taken when the bot holds fewer than
                            // 20 cards. Failing that, it is taken when the bot's side holds fewer
                            // than 20 cards per side member; for example, with two dark players
                            // the dark-side limit is 40.
                            if (botPlayer.trialPower >= 6)
                            {
                                if (botPlayer.cardCount < 20)
                                {
                                    selectedCardID = cardID;
                                }
                                else if (botPlayer._Dark_DO_NOT_USE)
                                {
                                    if (GetSideCardCount(botPlayer._Dark_DO_NOT_USE) < darkPlayers.value.Count * 20)
                                    {
                                        selectedCardID = cardID;
                                    }
                                }
                                else if (!botPlayer._Dark_DO_NOT_USE)
                                {
                                    if (GetSideCardCount(botPlayer._Dark_DO_NOT_USE) < lightPlayers.value.Count * 20)
                                    {
                                        selectedCardID = cardID;
                                    }
                                }
                            }
                            else
                            {
                                selectedCardID = cardID;
                            }

                            break;
                        case 5:
                            // This method never chooses SpellType 5; GrabElementCard with
                            // pickElementCard false picks those.
                            selectedCardID = -1;
                            break;
                    }

                }
                else
                {
                    // Below power 5, the first spell that is not SpellType 5 wins.
                    if (card.SpellType == 5)
                    {
                        selectedCardID = -1;
                    }
                    else
                    {
                        selectedCardID = cardID;
                    }
                }
            }

            if (selectedCardID != -1)
            {
                return selectedCardID;
            }

        }

        return -1;
    }

    /// <summary>
    /// Sums GetSideElementCount once per distinct suit in cards. For example, suits [1, 1, 3] add
    /// the side's suit-1 and suit-3 counts once each.
    /// </summary>
    private int GetSideElementCounts(bool darkSide, List<CardData> cards)
    {
        int total = 0;
        List<int> suitsPreviouslyChanged = new List<int>();

        foreach (CardData card in cards)
        {
            if (!suitsPreviouslyChanged.Contains(card.CardSuit))
            {
                suitsPreviouslyChanged.Add(card.CardSuit);
                total += GetSideElementCount(darkSide, card.CardSuit);
            }
        }

        //Check if the bot player is able to see the other side's cards
        //If not return -1

        UI_Trial_Player_Parent tpp = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>();
        // Scans every player on the side; any one match sets -1, and nothing resets it afterwards.
        foreach (PlayerInfo player in players.value)
        {
            if (player._Dark_DO_NOT_USE == darkSide)
            {
                // Player ids are parsed as integers with en-US culture to find their icon, so
                // every player id here must be numeric text.
                UI_Trial_PlayerIcon bIcon = tpp.getPlayer(Int32.Parse(player.id, CultureInfo.CreateSpecificCulture("en-US")));
                if (!bIcon.canDisplayHand && !bIcon.wholeHandLock)
                {
                    total = -1;
                }

            }

        }

        return total;
    }

    /// <summary>
    /// Adds each side member's count of the given suit from Deck_System. Reaching a member whose
    /// icon neither displays the hand nor has wholeHandLock resets the total to 0 and stops the
    /// scan, so that member makes the result 0.
    /// </summary>
    public int GetSideElementCount(bool darkSide, int cardSuit)
    {
        int total = 0;
        UI_Trial_Player_Parent tpp = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>();

        foreach (PlayerInfo player in players.value)
        {
            if (player._Dark_DO_NOT_USE == darkSide)
            {
                UI_Trial_PlayerIcon bIcon = tpp.getPlayer(Int32.Parse(player.id, CultureInfo.CreateSpecificCulture("en-US")));
                if (!bIcon.canDisplayHand && !bIcon.wholeHandLock)
                {
                    total = 0;
                    break;
                }

                total += Deck_System.me.GetPlayerSuitCount(Int32.Parse(player.id, CultureInfo.CreateSpecificCulture("en-US")), cardSuit);
            }
        }
        return total;
    }


    /// <summary>
    /// Uses cardCount from PlayerInfo rather than botHands, so it covers human players too.
    /// </summary>
    private int GetSideCardCount(bool darkSide)
    {
        int total = 0;
        foreach (PlayerInfo player in players.value)
        {
            if (player._Dark_DO_NOT_USE == darkSide)
            {
                total += player.cardCount;
            }
        }
        return total;
    }

    /// <summary>
    /// Sum of EnergyLevel over the players on the given side.
    /// </summary>
    public int GetSideEnergyCount(bool darkSide)
    {
        int total = 0;
        foreach (PlayerInfo player in players.value)
        {
            if (player._Dark_DO_NOT_USE == darkSide)
            {
                total += player.EnergyLevel;
            }
        }
        return total;
    }

    /// <summary>
    /// Sums the energy of each hero listed for the side in Hero_Stage, looked up through
    /// getMatHero.
    /// </summary>
    private int GetSideHeroEnergy(bool darkSide)
    {
        int total = 0;
        if (darkSide)
        {
            foreach (int heroSuit in Hero_Stage.me.darkHeros.value)
            {
                total += (Hero_Stage.me.getMatHero(heroSuit)).energy;
            }
        }
        else
        {
            foreach (int heroSuit in Hero_Stage.me.lightHeros.value)
            {
                total += (Hero_Stage.me.getMatHero(heroSuit)).energy;
            }
        }

        return total;
    }

    //Finds a card from a suit that has more than one element card in the list, or -1
    private int GetDuplicateElementCard(List<int> cardList)
    {
        int returnID = -1;
        //Count each element being used
        Dictionary<int, int> suitCounter = new Dictionary<int, int>();

        // Only energy cards (CardType 5) are counted per suit.
        foreach (int cardID in cardList)
        {
            if (cardDeck.value[cardID].CardType == 5)
            {
                int suit = cardDeck.value[cardID].CardSuit;
                if (!suitCounter.ContainsKey(suit))
                {
                    suitCounter.Add(suit, 0);
                }
                suitCounter[suit] = suitCounter[suit] + 1;
            }
        }
        //Loop through the master suit list
        for (int i = 0; i <= 4; i++)
        {
            //Check the suit counter for that card suit value, and if we haver double up, output the first card from that suit
            if (suitCounter.ContainsKey(i) && suitCounter[i] > 1)
            {
                //Go through the list of cards and returnt the first one we find of that suit
                foreach (int cardID in cardList)
                {
                    // Takes the first card of that suit in list order. The outer loop does not
                    // stop after a match, so the highest duplicated suit from 0 to 4 wins. For
                    // example, with energy cards of suit 1 twice and suit 3 twice, the first
                    // suit-3 card is returned.
                    if (cardDeck.value[cardID].CardSuit == i)
                    {
                        returnID = cardID;
                        break;
                    }
                }
            }
        }
        return returnID;
    }

    //Mulligan Bits and Bobs
    public List<int> GetMulliganRedraw(string playerID)
    {
        // Starts from a copy of the bot's hand, so the stored hand is untouched; the returned list
        // is whatever remains after the filtering below.
        List<int> mulliganCards = new List<int>();

        List<int> playingCards = new List<int>();
        PlayerInfo playerController = GetBotPlayer(playerID);

        if (botHands.ContainsKey(playerID))
        {
            playingCards.AddRange(botHands[playerID]);
        }

        // Power 0 or 1 returns an empty list. Power 2 and up keeps each card independently with
        // even odds, so a five-card hand gives a random subset averaging 2.5 cards. A negative
        // power matches no branch and returns the whole hand.
        if (playerController.trialPower == 0 || playerController.trialPower == 1)
        {
            playingCards.Clear();
        }
        else if (playerController.trialPower >= 2)
        {
            //Go back to front, so deletion doesn't mess the index count.
            for (int i = (playingCards.Count - 1); i >= 0; i--)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    playingCards.RemoveAt(i);
                }
            }
        }
        //Now this is for players who are acknowledge that they shouldnt have doublue elements
        //so check down their hand and if they have double
        else if (playerController.trialPower >= 5)
        {
            foreach (int cardID in playingCards)
            {
                List<int> suitsPreviouslyChanged = new List<int>();
                CardData card = cardDeck.value[cardID];

                if ((Deck_System.me.GetPlayerSuitCount(Int32.Parse(playerID, CultureInfo.CreateSpecificCulture("en-US")), card.CardSuit) > 1) && (!suitsPreviouslyChanged.Contains(card.CardSuit)))
                {
                    mulliganCards.Add(cardID);
                }
                suitsPreviouslyChanged.Add(card.CardSuit);
            }
        }
        //Now this is for the players who are able to see if they have bonus spell card
        //checks the hand for elements of the same suit && if any of those suit contain bonus cards
        else if (playerController.trialPower >= 6)
        {
            foreach (int cardID in playingCards)
            {
                List<int> suitsPreviouslyChanged = new List<int>();
                CardData card = cardDeck.value[cardID];

                int sameElementInstance = Deck_System.me.GetPlayerSuitCount(Int32.Parse(playerID, CultureInfo.CreateSpecificCulture("en-US")), card.CardSuit);
                if (playerController._Dark_DO_NOT_USE)
                {
                    if (sameElementInstance > 2 && (!suitsPreviouslyChanged.Contains(card.CardSuit)))
                    {
                        mulliganCards.Add(cardID);
                    }
                    else
                    {
                        if (card.CardType == 6)
                        {
                            if (card.SpellType == 4)
                            {
                                mulliganCards.Add(cardID);
                            }
                        }
                    }
                }
                else
                {
                    if (sameElementInstance > 1 && (!suitsPreviouslyChanged.Contains(card.CardSuit)))
                    {
                        mulliganCards.Add(cardID);
                    }
                    else
                    {
                        if (card.CardType == 6)
                        {
                            if (card.SpellType == 4)
                            {
                                mulliganCards.Add(cardID);
                            }
                        }
                    }
                }

                suitsPreviouslyChanged.Add(card.CardSuit);
            }
        }

        // Takes out one occurrence of each card listed in mulliganCards.
        foreach (int cardID in mulliganCards)
        {
            if (playingCards.Contains(cardID))
            {
                playingCards.Remove(cardID);
            }
        }

        return playingCards;
    }


    /// <summary>
    /// Missing ids read as false.
    /// </summary>
    public bool GetBotEndTurn(string playerID)
    {
        if (botEndTurnList.ContainsKey(playerID))
        {
            return botEndTurnList[playerID];
        }
        return false;
    }
    /// <summary>
    /// Adds or overwrites the flag for any id, bot or not.
    /// </summary>
    public void SetBotEndTurn(string playerID, bool action)
    {
        if (botEndTurnList.ContainsKey(playerID))
        {
            botEndTurnList[playerID] = action;
        }
        else
        {
            botEndTurnList.Add(playerID, action);
        }
    }
    /// <summary>
    /// Drops all flags, which then read as false.
    /// </summary>
    public void CleaBotEndTurn()
    {
        botEndTurnList.Clear();
    }



    /// <summary>
    /// Accumulates for bots only. The first call stores value as given, so +2 then -1 leaves 1.
    /// </summary>
    public void ChangeBotEnergyChange(string playerID, int value)
    {
        if (PlayerIsBot(playerID))
        {
            if (botEnergyChangeList.ContainsKey(playerID))
            {
                botEnergyChangeList[playerID] += value;
            }
            else
            {
                botEnergyChangeList.Add(playerID, value);
            }
        }
    }

    /// <summary>
    /// Removes the key, so GetBotEnergyChange reads 0 afterwards.
    /// </summary>
    public void ClearBotEnergyChange(string playerID)
    {
        if (botEnergyChangeList.ContainsKey(playerID))
        {
            botEnergyChangeList.Remove(playerID);
        }
    }

    public void ClearBotEnergyChange()
    {
        botEnergyChangeList.Clear();
    }

    /// <summary>
    /// Returns 0 when no change has been recorded.
    /// </summary>
    public int GetBotEnergyChange(string playerID)
    {
        if (botEnergyChangeList.ContainsKey(playerID))
        {
            return botEnergyChangeList[playerID];
        }
        return 0;
    }
    /// <summary>
    /// Sets cardsPlayed to 0 directly on the shared PlayerInfo object of every bot; human players
    /// keep their count.
    /// </summary>
    public void ClearBotCardsPlayed()
    {
        foreach (PlayerInfo p in players.value)
        {
            if (p.bot)
            {
                p.cardsPlayed = 0;
            }
        }
    }



    /// <summary>
    /// Chooses which selectable player receives a card and adds 1 to that player's botCardOffset,
    /// so consecutive calls can take earlier picks into account. The default is the bot itself if
    /// selectable, otherwise the first entry. Power 2 picks at random. selectedPlayers must not be
    /// empty, since the final increment needs a chosen player.
    /// </summary>
    public PlayerInfo PickDistributeCard(PlayerInfo bot, List<PlayerInfo> selectedPlayers, bool isHeroStage)
    {
        PlayerInfo returnValue = null;

        int powerLevel = 0;

        if (isHeroStage)
        {
            powerLevel = bot.heroPower;
        }
        else
        {
            powerLevel = bot.trialPower;
        }

        if (selectedPlayers.Count > 0)
        {
            if (selectedPlayers.Contains(bot))
            {
                returnValue = bot;
            }
            else
            {
                returnValue = selectedPlayers[0];
            }
            if (powerLevel == 2)
            {
                returnValue = selectedPlayers[UnityEngine.Random.Range(0, selectedPlayers.Count)];
            }
            else if (powerLevel >= 6)
            {
                int bestTotal = 99;
                foreach (PlayerInfo p in selectedPlayers)
                {
                    if ((p.cardCount + p.botCardOffset) < bestTotal)
                    {
                        returnValue = p;
                        bestTotal = p.cardCount;
                    }

                }
                // At power 6 and up, overrides the lowest-count choice in favour of the bot when
                // the bot holds at most one card, including its offset.
                if ((bot.cardCount + bot.botCardOffset) <= 1)
                {
                    if (selectedPlayers.Contains(bot))
                    {
                        returnValue = bot;
                    }
                }

            }


        }

        // Applied to whichever player was chosen, including the bot itself.
        returnValue.botCardOffset += 1;

        return returnValue;
    }


    /// <summary>
    /// Chooses a player to lose a card, preferring opponents, meaning players whose
    /// _Dark_DO_NOT_USE differs from the bot's. Allies are considered only when no opponent is
    /// selectable.
    /// </summary>
    public PlayerInfo PickRemoveCard(PlayerInfo bot, List<PlayerInfo> selectedPlayers, bool isHeroStage)
    {
        PlayerInfo returnValue = null;
        int powerLevel = 0;

        if (isHeroStage)
        {
            powerLevel = bot.heroPower;
        }
        else
        {
            powerLevel = bot.trialPower;
        }

        // True when at least one selectable player is on the other side from the bot.
        bool opponentCheck = false;
        //check opponents
        foreach (PlayerInfo p in selectedPlayers)
        {
            if (p._Dark_DO_NOT_USE != bot._Dark_DO_NOT_USE)
            {
                opponentCheck = true;
                break;
            }
        }
        //remove them from opponents first
        foreach (PlayerInfo p in selectedPlayers)
        {
            // Takes the first opponent in list order, or the first entry when there are no
            // opponents.
            if (p._Dark_DO_NOT_USE != bot._Dark_DO_NOT_USE)
            {
                returnValue = p;
                break;
            }
            else
            {
                if (!opponentCheck)
                {
                    returnValue = p;
                    break;
                }
            }
        }

        //remove random players
        if (powerLevel == 2)
        {
            // Power 2 ignores sides and picks at random.
            returnValue = selectedPlayers[UnityEngine.Random.Range(0, selectedPlayers.Count)];
        }

        //check for the person with the most cards stop allys getting removed if they are top 
        if (powerLevel >= 6)
        {
            // Power 6 and up picks the eligible player with the most cards, keeping the first one
            // on ties. If every eligible count is 0, the side-first default stays. Example:
            // opponents with 4 and 6 cards give the 6-card one even if an ally holds 8.
            int cardTotal = 0;
            foreach (PlayerInfo p in selectedPlayers)
            {
                if ((p._Dark_DO_NOT_USE == bot._Dark_DO_NOT_USE) && (!opponentCheck))
                {
                    if (p.cardCount > cardTotal)
                    {
                        returnValue = p;
                        cardTotal = p.cardCount;
                    }
                }
                if (p._Dark_DO_NOT_USE != bot._Dark_DO_NOT_USE)
                {
                    if (p.cardCount > cardTotal)
                    {
                        returnValue = p;
                        cardTotal = p.cardCount;
                    }
                }
            }

        }


        return returnValue;
    }

    /// <summary>
    /// Defaults to the first entry; power 2 picks at random; power 4 and up picks the lowest
    /// EnergyLevel, keeping the first on ties.
    /// </summary>
    public PlayerInfo PickRemoveEnergyPlayer(PlayerInfo bot, List<PlayerInfo> selectedPlayers, int energyAmount, bool isHeroStage)
    {
        PlayerInfo returnValue = null;
        int powerLevel = 0;
        if (isHeroStage)
        {
            powerLevel = bot.heroPower;
        }
        else
        {
            powerLevel = bot.trialPower;
        }

        if (selectedPlayers.Count > 0)
        {
            returnValue = selectedPlayers[0];
        }

        if (powerLevel == 2)
        {
            returnValue = selectedPlayers[UnityEngine.Random.Range(0, selectedPlayers.Count)];
        }

        if (powerLevel >= 4)
        {
            int lowestEnergy = int.MaxValue;
            foreach (PlayerInfo p in selectedPlayers)
            {
                if (p.EnergyLevel < lowestEnergy)
                {
                    returnValue = p;
                    lowestEnergy = p.EnergyLevel;
                }
            }
        }

        //removes the lowest number of energy
        if (powerLevel >= 6)
        {
            // The inner break ends only that level's scan, so the final choice is the first player
            // at the highest level not above energyAmount. Example: energies [0, 3, 5] with
            // energyAmount 4 give the player at 3. If no player is at or below energyAmount, the
            // lowest-energy pick stays.
            for (int i = 0; i <= energyAmount; i++)
            {
                foreach (PlayerInfo p in selectedPlayers)
                {
                    if (p.EnergyLevel == i)
                    {
                        returnValue = p;
                        break;
                    }
                }
            }
        }

        return returnValue;

    }

    /// <summary>
    /// Same selection rules as PickRemoveEnergyPlayer, applied to each hero card's energy field.
    /// </summary>
    public UI_Mat_Card PickRemoveEnergyHero(PlayerInfo bot, List<UI_Mat_Card> selectedHeroes, int energyAmount, bool isHeroStage)
    {
        UI_Mat_Card returnValue = null;
        int powerLevel = 0;
        if (isHeroStage)
        {
            powerLevel = bot.heroPower;
        }
        else
        {
            powerLevel = bot.trialPower;
        }

        if (selectedHeroes.Count > 0)
        {
            returnValue = selectedHeroes[0];
        }

        if (powerLevel == 2)
        {
            returnValue = selectedHeroes[UnityEngine.Random.Range(0, selectedHeroes.Count)];
        }

        if (powerLevel >= 4)
        {


            int lowestEnergy = int.MaxValue;
            foreach (UI_Mat_Card m in selectedHeroes)
            {
                if (m.energy < lowestEnergy)
                {
                    returnValue = m;
                    lowestEnergy = m.energy;
                }
            }
        }
        //removes the lowest number of energy
        if (powerLevel >= 6)
        {
            // As in PickRemoveEnergyPlayer, this ends on the first hero at the highest energy
            // level not above energyAmount, or keeps the lowest-energy pick.
            for (int i = 0; i <= energyAmount; i++)
            {
                foreach (UI_Mat_Card h in selectedHeroes)
                {
                    if (h.energy == i)
                    {
                        returnValue = h;
                        break;
                    }
                }
            }
        }

        return returnValue;

    }




    /// <summary>
    /// Returns either a player id or a hero element value, with the other left as null or -1. Each
    /// picker runs whenever its list is non-empty. When both lists have entries the player is kept,
    /// except at power 2, where a coin flip can keep the hero instead.
    /// </summary>
    public Tuple<string, int> PickRemoveEnergyHeroPlayer(PlayerInfo bot, List<PlayerInfo> selectedPlayers, List<UI_Mat_Card> selectedHeroes, int energyAmount, bool isHeroStage)
    {
        string playerID = null;
        int heroElement = -1;

        int powerLevel = 0;
        if (isHeroStage)
        {
            powerLevel = bot.heroPower;
        }
        else
        {
            powerLevel = bot.trialPower;
        }

        if (selectedPlayers.Count > 0)
        {
            playerID = PickRemoveEnergyPlayer(bot, selectedPlayers, energyAmount, isHeroStage).id;
        }
        if (selectedHeroes.Count > 0)
        {
            // The hero field is cast to int, so the tuple carries its numeric value.
            heroElement = (int)PickRemoveEnergyHero(bot, selectedHeroes, energyAmount, isHeroStage).hero;
        }


        if (selectedPlayers.Count > 0 && selectedHeroes.Count > 0)
        {
            bool takePlayer = true;
            if (powerLevel == 2)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    takePlayer = true;
                }
                else
                {
                    takePlayer = false;
                }
            }

            if (takePlayer)
            {
                heroElement = -1;
            }
            else
            {
                playerID = null;
            }
        }

        return new Tuple<string, int>(playerID, heroElement);
    }

    //Picks the cards the bot discards from its hand
    public List<int> PickCardsToDiscard(PlayerInfo bot, int numberToDiscard, bool isHeroStage)
    {

        // Works on a copy of the hand so picks don't repeat. The stored hand is unchanged, and the
        // caller receives the IDs to discard.
        List<int> discardCards = new List<int>();
        List<int> hand = new List<int>();
        hand.AddRange(botHands[bot.id]);

        int powerLevel = 0;
        if (isHeroStage)
        {
            powerLevel = bot.heroPower;
        }
        else
        {
            powerLevel = bot.trialPower;
        }

        int cardCountAdjust = 0;

        // Each pass discards at most one card. Picking stops once bot.cardCount minus the passes
        // so far reaches 0; for example, cardCount 2 with numberToDiscard 3 yields two IDs.
        for (int i = 0; i < numberToDiscard; i++)
        {
            // If there are still cards in hand, randomly discard one
            if ((bot.cardCount - cardCountAdjust) > 0)
            {
                // Below power 6, this random pick is final.
                int cardID = hand[UnityEngine.Random.Range(0, hand.Count)];

                if (powerLevel >= 6)
                {
                    // Power 6 and up prefers an energy card from a doubled suit through
                    // GetDuplicateElementCard. Failing that, it takes the first spell whose
                    // SpellType isn't 5.
                    int duplicateElement = GetDuplicateElementCard(hand);
                    if (duplicateElement == -1)
                    {
                        foreach (int cID in hand)
                        {
                            if (cardDeck.value[cID].CardType == 6 && cardDeck.value[cID].SpellType != 5)
                            {
                                duplicateElement = cID;
                                break;
                            }
                        }

                        // Power 7 and up replaces that choice with the first such spell whose suit
                        // no other card in hand shares, counting only other cards whose SpellType
                        // isn't 5. For example, a suit-2 spell with no other suit-2 card is chosen
                        // first.
                        if (powerLevel >= 7)
                        {
                            for (int j = 0; j < hand.Count; j++)
                            {
                                int elementCheck = 0;
                                if (cardDeck.value[hand[j]].CardType == 6 && cardDeck.value[hand[j]].SpellType != 5)
                                {
                                    for (int k = 0; k < hand.Count; k++)
                                    {
                                        if (k != j && cardDeck.value[hand[k]].SpellType != 5 && cardDeck.value[hand[j]].CardSuit == cardDeck.value[hand[k]].CardSuit)
                                        {
                                            elementCheck++;
                                        }
                                    }

                                    if (elementCheck == 0)
                                    {
                                        duplicateElement = hand[j];
                                        break;
                                    }
                                }
                            }
                        }

                        // Last fallback: the first card that is either a non-type-5 spell or not a
                        // spell at all. A hand holding only SpellType 5 spells keeps the random
                        // pick.
                        if (duplicateElement == -1)
                        {
                            foreach (int cID in hand)
                            {
                                if ((cardDeck.value[cID].CardType == 6 && cardDeck.value[cID].SpellType != 5) || cardDeck.value[cID].CardType != 6)
                                {
                                    duplicateElement = cID;
                                    break;
                                }
                            }
                        }

                    }
                    if (duplicateElement != -1)
                    {
                        cardID = duplicateElement;
                    }
                }

                // Removing the card from the copy keeps later passes from choosing the same entry.
                hand.Remove(cardID);
                discardCards.Add(cardID);
            }
            cardCountAdjust++;
        }

        return discardCards;
    }

    #region Controlling Trial Timer

    /// <summary>
    /// Running time for the key from Trial_Timer_System; PickTrialCard treats 0, 2 and 999 as
    /// special values.
    /// </summary>
    int GetCurrentTimer(string key)
    {
        return Trial_Timer_System.me.GetRunningTime(key);
    }

    /// <summary>
    /// Configured total for the key, used in PickTrialCard's half-way and last-two comparisons.
    /// </summary>
    int GetTotalTimer(string key)
    {
        return Trial_Timer_System.me.GetTimeFromData(key);
    }

    #endregion
}
