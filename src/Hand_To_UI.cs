/*
 * Keeps the trial hand UI in step with the player's hand data and sends or applies small
 * hand-related network messages. checkHandCards draws the hand entries added since the last sync
 * and removes UI cards whose hand index is gone, using drawCardByID to turn a card index into the
 * type, colour and spell shown. Incoming card messages go to Deck_System.me.CardDrawDiscard,
 * converting a two-digit UI card number into a card index with UInumtoCard when needed, and
 * cardNumberToUIID builds such numbers from card data. Other code reaches the component through
 * the static me set in Start, and handUI must be set, which getHand does lazily.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Hand_To_UI : MonoBehaviour
{

    public IntList_Reference hand;
    public CardList_Reference Cards;
    /// <summary>
    /// The number of hand entries already drawn on the UI; checkHandCards starts drawing from this
    /// index.
    /// </summary>
    int handCount;
    public UI_Trial_Hand handUI;
    public UI_Trial_Manager UIManager;

    public static Hand_To_UI me;

    public Int_Reference myId;
    public IntList_Reference passList;

    public New_SOLTERIO_WebData check_net_point;

    public New_SOLTERIO_WebData doneNet;

    public UnityEvent turnPassEvent;

    public Int_Reference stage;

    public ObservableIntList_Refrence handtest;



    // Start is called before the first frame update

    void Start()
    {
        me = this;
    }

    void Value_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Debug.Log("hand changed value");
    }



    public void endTurnButtonOn()
    {
        // The button is found by child position under the hand UI. Clearing first stops repeated
        // calls from stacking duplicate listeners; the pass event then runs before the UI skip
        // handler.
        Button skip = handUI.transform.GetChild(4).GetChild(0).GetComponent<Button>();
        skip.onClick.RemoveAllListeners();
        skip.onClick.AddListener(() =>
        {
            turnPassEvent.Invoke();
        });    
        skip.onClick.AddListener(() =>
        {
            handUI.OnSkipClick();
        });
        // The end turn button is only displayed when the local player is in the participating
        // list.
        if (GameplayTrial.me.participatingList.value.Contains(int.Parse(GameplayTrial.me.myPlayerInfo.id)))
        {
            handUI.DisplayEndTurn();
        }
    }

    public void endTurnButtonOff()
    {
        handUI.transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        handUI.HideEndTurn();
    }

    public void checkHand()
    {

    }

    public void sendCheck(int action)
    {
        // The payload is [player id, action], written to the check point.
        List<int> temp = new List<int>();
        temp.Add(myId.value);
        temp.Add(action);
        check_net_point.data = temp;
    }

    public void sendBotCheck(int botPlayerID, int action)
    {
        if (Trial_Bot_Hand.instance.PlayerIsBot(botPlayerID))
        {
            List<int> temp = new List<int>();
            temp.Add(botPlayerID);
            temp.Add(action);
            check_net_point.data = temp;
        }
    }

    public void setCheckFromMSG(New_SOLTERIO_WebData webdata)
    {
        // The data is [id, flag]: flag 0 shows that player's cancel mark and any other value hides
        // it.
        int id = ((List<int>)webdata.data)[0];
        if (((List<int>)webdata.data)[1] == 0)
        {
            UIManager.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Show_Cancel();
        }
        else
        {
            UIManager.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Hide_Cancel();
        }
    }

    public void getHand()
    {
        if (handUI == null)
        {
            if (UIManager.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand) != null)
            {
                handUI = UIManager.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>();
            }
        }
    }

    public void checkHandCards()
    {
        // Only entries appended since the last sync are drawn: with handCount 3 and 5 entries,
        // entries 3 and 4 are drawn.
        for (int i = handCount; i < hand.value.Count; i++)
        {
            if (i == -1)
            {
                Debug.LogError("Recived a value that can't be drawn oh no");
            }
            else
            {
                drawCardByID(hand.value[i]);
            }
        }
        // UI cards whose systemHandIndex no longer appears in the hand are removed.
        for (int i = 0; i < handUI.cards.Count; i++)
        {
            if (!hand.value.Contains(handUI.cards[i].systemHandIndex))
            {
                handUI.Remove_Card(handUI.cards[i].position);
            }
        }

        handCount = hand.value.Count;

    }

    public void dropCardFromUI(int i)
    {
        // Searching backwards removes only the last UI card with that hand index.
        for (int j = handUI.cards.Count - 1; j >= 0; j--)
        {
            Debug.Log("UIhandIndex: " + handUI.cards[j].systemHandIndex + " looking for: " + i);

            if (handUI.cards[j].systemHandIndex == i)
            {

                handUI.Remove_Card(handUI.cards[j].position);
                return;
            }
        }
        Debug.LogWarning("Card with index: " + i + " was not found on the UI.");
    }

    public void reciveCard(New_SOLTERIO_WebData web)
    {
        // The data is [player, card, flag]: flag -1 draws the card and -2 draws with the second
        // option set. Any exception here, such as a list with no third entry, falls back to
        // treating entry 1 as a UI card number.
        List<int> Cardinfo = (List<int>)web.data;
        try
        {
            if (Cardinfo[2] == -1)
            {
                Deck_System.me.CardDrawDiscard(Cardinfo[0], Cardinfo[1], true, false, false);
            }

            if (Cardinfo[2] == -2)
            {
                Deck_System.me.CardDrawDiscard(Cardinfo[0], Cardinfo[1], true, true, false);
            }
        }
        catch
        {
            Deck_System.me.CardDrawDiscard(Cardinfo[0], UInumtoCard(Cardinfo[1]), true, false, false);
        }

    }
    public void reciveCard(int card)
    {

        Debug.Log("Card to draw ID" + card);
        Deck_System.me.CardDrawDiscard(myId.value, card, true, false, false);

    }

    public void drawCardByID(int id)
    {
        // id is an index into Cards. Suits not listed keep element value 0, and any type other
        // than Energy is shown as a spell.
        CardData data = Cards.value[id];
        UI_Trial_Hand.HandCard.Element colorPick = 0;
        UI_Trial_Hand.HandCard.Type type;
        if (Cards.value[id].CardType == (int)TypeOfCards.Energy)
        {
            type = UI_Trial_Hand.HandCard.Type.energy;
        }
        else
        {
            type = UI_Trial_Hand.HandCard.Type.spell;
        }


        switch (Cards.value[id].CardSuit)
        {
            case (int)CardSuits.Taurus:
                colorPick = UI_Trial_Hand.HandCard.Element.red;
                break;
            case (int)CardSuits.Parthenos:
                colorPick = UI_Trial_Hand.HandCard.Element.yellow;
                break;
            case (int)CardSuits.Aquarii:
                colorPick = UI_Trial_Hand.HandCard.Element.blue;
                break;
            case (int)CardSuits.Pluto:
                colorPick = UI_Trial_Hand.HandCard.Element.green;
                break;
        }
        handUI.Add_Card(id, Cards.value[id].CardID, colorPick, data.SpellType, type);
    }


    internal List<int> getCardIDList(List<int> value)
    {
        List<int> toReturn = new List<int>();
        foreach (var cardNum in value)
        {
            toReturn.Add(cardNumberToUIID(cardNum));
        }
        return toReturn;
    }

    /// <summary>
    /// The second decimal digit is the spell type, and numbers over 50 are energy cards with 50
    /// removed before picking the suit. Example: 72 gives spell 2, energy, and 22 falls in
    /// Parthenos; 23 gives spell 3, trial, Taurus. Returns the first matching card index, or -1.
    /// </summary>
    public int UInumtoCard(int cardNum)
    {
        int toreturn = -1;

        int type = -1;
        int suit = -1;
        int hero = -1;
        int id = int.Parse(cardNum.ToString()[1].ToString(), new CultureInfo("en-US"));

        if (cardNum > 50)
        {
            type = (int)TypeOfCards.Energy;
            cardNum -= 50;
            if (cardNum < 10)
            {
                suit = (int)CardSuits.Aquarii;
            }
            else if (cardNum < 20)
            {
                suit = (int)CardSuits.Taurus;
            }
            else if (cardNum < 30)
            {
                suit = (int)CardSuits.Parthenos;
            }
            else
            {
                suit = (int)CardSuits.Pluto;
            }


        }
        else
        {
            type = (int)TypeOfCards.Trial;


            if (cardNum < 20)
            {
                suit = (int)CardSuits.Aquarii;
            }
            else if (cardNum < 30)
            {
                suit = (int)CardSuits.Taurus;
            }
            else if (cardNum < 40)
            {
                suit = (int)CardSuits.Parthenos;
            }
            else
            {
                suit = (int)CardSuits.Pluto;
            }
        }

        CardData check = null;
        for (int i = 0; i < Cards.value.Count; i++)
        {

            check = Cards.value[i];

            if (check.CardType == type && check.CardSuit == suit && check.SpellType == id)
            {

                Debug.Log("Found match of: " + check.CardID + " at " + i);
                return i;
            }
        }

        return toreturn;




    }

    /// <summary>
    /// Builds a UI number: 40 if CardType is 5, plus a suit offset (Aquarii 10, Taurus 20,
    /// Parthenos 30, Pluto 40), plus SpellType. For example Taurus, spell 3 and another type give
    /// 23.
    /// </summary>
    public int cardNumberToUIID(int id)
    {
        int toReturn;


        CardData data = Cards.value[id];

        toReturn = 0;

        if (data.CardType == 5)
            toReturn += 40;

        switch ((CardSuits)data.CardSuit)
        {
            case CardSuits.Taurus:
                toReturn += 20;
                break;
            case CardSuits.Parthenos:
                toReturn += 30;
                break;
            case CardSuits.Aquarii:
                toReturn += 10;
                break;
            case CardSuits.Pluto:
                toReturn += 40;
                break;
        }



        toReturn += data.SpellType;

        return toReturn;
    }


}
