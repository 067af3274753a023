/*
 * Runs the card-distribution overlay of a trial. Each player button hands out the next card from a
 * copied list, and a short row of card objects animates forward as cards are given. Show_Menu must
 * run first: it copies the cards, wires each player button to a callback and builds the button
 * navigation. It then calls Begin_Display, which spawns up to four cards into the slots under
 * CardGroup. Each click calls getCard and then Decrement_Cards, which advances the row through
 * Add_UI_Card and calls Close_Menu once cardsLeft reaches zero. Close_Menu fades the overlay out
 * and invokes onEndEvent half a second later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Globalization;
using System.Linq;

public class UI_Trial_Distribute_Cards : MonoBehaviour
{
    [SerializeField] private GameObject AnimationParent;
    [SerializeField] private GameObject Background;

    [SerializeField] private TextMeshProUGUI CardCount;

    [SerializeField] private GameObject SpellParent;

    [SerializeField] private GameObject PlayerGroup;
    [SerializeField] private GameObject CardGroup;
    [SerializeField] private GameObject makariHariGraphicParent;
    [SerializeField] private GameObject mukakiGraphicParent;

    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI cardsLeftText;
    [SerializeField] private TextMeshProUGUI confirmTooltip;

    public Int_Reference Room_GameType;


    /// <summary>
    /// Parsed player ids, in the same order as the first PlayerIDs.Count children of PlayerGroup.
    /// Every per-index loop below walks this count, not the child count.
    /// </summary>
    private List<int> PlayerIDs;
    private List<int> CardList;

    /// <summary>
    /// Counts down from CardList.Count as cards are given, while cardIndex counts up. After each
    /// handled click the two add up to CardList.Count.
    /// </summary>
    private int cardsLeft;
    /// <summary>
    /// Index in CardList of the next card to hand out. It is reset to 0 in Begin_Display and
    /// advanced only by getCard.
    /// </summary>
    private int cardIndex;

    public UnityEvent onEndEvent;
    public UnityEvent onClickEvent;

    private void Start()
    {
    }

    /// <summary>
    /// Entry point. It needs Players.Count to be no more than the number of children under
    /// PlayerGroup. It also needs CardList to be non-empty, because Begin_Display indexes the first
    /// card and the first UI card after its spawn loop.
    /// </summary>
    public void Show_Menu(List<int> CardList, List<PlayerInfo> Players, bool isGod, UnityAction<int, int> OnClick, UnityAction OnEnd)
    {

        // Use LeanTween to animate the CanvasGroup alpha value and scale
        LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);
        // Resets the start values before tweening, so reopening always animates from transparent
        // and 1.1x scale down to 1. The earlier cancels stop a half-finished close animation from
        // fighting this one.
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0f;
        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();
        SetText();
        // Copies the cards into a new list, so later changes to the caller's list do not shift
        // what getCard returns.
        this.CardList = new List<int>();
        this.CardList.AddRange(CardList);
        CardCount.text = CardList.Count.ToString();
        cardsLeft = CardList.Count;

        PlayerIDs = new List<int>();
        for (int i = 0; i < Players.Count; i++)
        {
            // A C# for loop shares one variable i across iterations. Copying it here gives each
            // button callback its own player index.
            var index = i;
            // Ids must be integer strings. The fixed en-US culture keeps parsing independent of
            // the device locale, and a non-numeric id throws FormatException.
            PlayerIDs.Add(int.Parse(Players[i].id, new CultureInfo("en-US")));
            PlayerGroup.transform.GetChild(i).gameObject.SetActive(true);
            // The fourth argument is PlayerIDs.Count just after the Add, so it is the 1-based
            // position of this player. For example, the third player gets 3.
            PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().InitDistributeCards(Players[i], !Players[i]._Dark_DO_NOT_USE, PlayerIDs.Count, this,
                () =>
                {
                    Debug.Log("Give card to: " + PlayerIDs[index].ToString());
                    // The card is fetched before Decrement_Cards runs. By the time Add_UI_Card
                    // reads CardList[cardIndex], that index already points at the next card to
                    // give.
                    OnClick.Invoke(PlayerIDs[index], getCard());
                    Decrement_Cards();
                });
        }

        // With four or fewer players only the first row of buttons is used, and the group is
        // shifted to the fixed position (-370, 50).
        if (PlayerIDs.Count <= 4)
        {
            PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(-370f, 50f, 0f);
        }


        Set_Button_Navigation();
        PlayerGroup.transform.GetChild(0).GetComponent<Button>().Select();

        // Clearing the runtime listeners first means only this call's OnEnd fires when the menu
        // closes, not one left over from an earlier opening.
        onEndEvent.RemoveAllListeners();
        onEndEvent.AddListener(OnEnd);
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
        CheckSide(Players);
        Begin_Display();
    }

    private void SetText()
    {
        GetComponent<Text_Resrouces>().Get_String("TrialText", "CONFIRM_PCONSOLE", confirmTooltip);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "DISTRIBUTE_CARDS_TITLE", titleText);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "CARD_GIVE", cardsLeftText);
    }

    /// <summary>
    /// Fades in makariHariGraphicParent if any player has _Dark_DO_NOT_USE false, and
    /// mukakiGraphicParent if any has it true. A null list fades in neither.
    /// </summary>
    private void CheckSide(List<PlayerInfo> Players)
    {
        var P1Bool = false;
        var P2Bool = false;

        if (Players != null)
        {
            foreach (var p in Players)
            {
                if (p._Dark_DO_NOT_USE)
                {
                    P2Bool = true;
                }
                else
                {
                    P1Bool = true;
                }
            }
        }


        if (P1Bool) {
            LeanTween.alphaCanvas(makariHariGraphicParent.GetComponent<CanvasGroup>(), 1f, 3f).setEaseOutExpo();
        }

        if (P2Bool) {
            LeanTween.alphaCanvas(mukakiGraphicParent.GetComponent<CanvasGroup>(), 1f, 3f).setEaseOutExpo();
        }
    }

    /// <summary>
    /// Returns the card at cardIndex and then advances it by one. Calling it after every card has
    /// been given indexes past the end of CardList and throws.
    /// </summary>
    public int getCard()
    {
        Debug.Log(DisplayIndex + " " + DisplayPos + " " + cardsLeft + " " + CardList.Count);
        return CardList[cardIndex++];
    }

    /// <summary>
    /// Turns off the buttons, then repeatedly calls Add_Card and OnClick on the player buttons
    /// while cardsLeft is above zero.
    /// </summary>
    private void Distribute_Rest()
    {
        Disable_Buttons();

        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            if (cardsLeft > 0)
            {
                PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().Add_Card();
                PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().OnClick();

                // Resetting i at the last player keeps the loop cycling over the players. The loop
                // can only end once cardsLeft has dropped to zero.
                if (i + 1 == PlayerIDs.Count)
                {
                    i = 0;
                }
            }
        }
    }

    /// <summary>
    /// Makes both the Unity Button and the custom button script inert for every shown player, so no
    /// further card can be requested.
    /// </summary>
    public void Disable_Buttons()
    {
        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            PlayerGroup.transform.GetChild(i).GetComponent<Button>().interactable = false;
            PlayerGroup.transform.GetChild(i).GetComponent<Button>().enabled = false;
            PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().SetActive(false);
        }
    }

    /// <summary>
    /// Handles one given card. It advances the on-screen row, lowers the count and pulses the
    /// counter's parent. On the last card it closes the menu. When nothing is left it only disables
    /// the buttons.
    /// </summary>
    private void Decrement_Cards()
    {
        Debug.Log("trying to decrement");
        if (cardsLeft > 0)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_ElementCards_Distributed", 0, -1);
            // This must run before cardsLeft changes. Add_UI_Card works purely from UI_Cards,
            // DisplayPos and DisplayIndex, and those still describe the row as it was before this
            // click.
            Add_UI_Card();
            cardsLeft--;
            CardCount.text = (cardsLeft).ToString();
            LeanTween.cancel(CardCount.transform.parent.gameObject);
            // The pulse scales up to 1.1 in 0.25 s and then back to 1 in another 0.25 s.
            // Cancelling first stops rapid clicks from stacking scale tweens.
            LeanTween.scale(CardCount.transform.parent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.0f), 0.25f).setEaseOutQuad().setOnComplete(() => LeanTween.scale(CardCount.transform.parent.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad() );

            // The buttons are switched off before the fade, so a click during the 0.5 s close
            // cannot call getCard past the end of the list.
            if (cardsLeft == 0)
            {
                Disable_Buttons();
                Close_Menu();
            }
        }
        else
        {
            Disable_Buttons();
        }
    }

    /// <summary>
    /// Blocking interaction and raycasts on the CanvasGroup at once stops input on the fading
    /// overlay even before its alpha reaches 0.
    /// </summary>
    public void Close_Menu()
    {
        Disable_Buttons();
        LeanTween.cancel(AnimationParent);
        AnimationParent.GetComponent<CanvasGroup>().interactable = false;
        AnimationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
        // onEndEvent fires after a delay that matches the 0.5 s fade, so listeners run only once
        // the overlay has disappeared.
        LeanTween.delayedCall(gameObject, 0.5f, () => { onEndEvent.Invoke(); });
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1", 0, -1);
    }

    /// <summary>
    /// Card objects currently on screen, front first. Index 0 is the card the next click gives
    /// away.
    /// </summary>
    List<GameObject> UI_Cards;
    /// <summary>
    /// Index in CardList of the card most recently spawned into the row.
    /// </summary>
    int DisplayIndex;
    /// <summary>
    /// Slot index (0 to 3) under CardGroup of the rearmost card in the row, or -1 before any card
    /// is spawned.
    /// </summary>
    int DisplayPos;
    /// <summary>
    /// Builds a graphic id by adding 40 for Spell type, a suit bonus (fire 10, earth 20, wind 30,
    /// chaos 40, other suits 0) and then SpellType. For example, a non-Spell fire card with
    /// SpellType 4 gives 0 + 10 + 4 = 14.
    /// </summary>
    private int CardToUIid(CardData card)
    {
        var UI_card = 0;
        if (card.CardType == (int)Card_Class.Card_Type.Spell)
        {
            UI_card += 40;
        }

        switch (card.CardSuit)
        {
            case (int)Card_Class.Card_Suit.earth:
                UI_card += 20;
                break;
            case (int)Card_Class.Card_Suit.wind:
                UI_card += 30;
                break;
            case (int)Card_Class.Card_Suit.fire:
                UI_card += 10;
                break;
            case (int)Card_Class.Card_Suit.chaos:
                UI_card += 40;
                break;
        }
        UI_card += card.SpellType;

        return UI_card;
    }
    /// <summary>
    /// Restarts the row for a new list. It spawns at most the first four cards, one per CardGroup
    /// slot, each sliding in over 2 s from the right and rotating to its slot's angle.
    /// </summary>
    private void Begin_Display()
    {
        cardIndex = 0;
        DisplayPos = -1;
        UI_Cards = new List<GameObject>();
        // Loop that spawns cards in order
        for (var i = 0; i < CardList.Count; i++)
        {
            // The row has only four slots (0 to 3). Any further cards are spawned later by
            // Add_UI_Card as front cards leave.
            if (i > 3) break;
            DisplayIndex = i;
            DisplayPos++;
            if (DisplayPos > 3)
            {
                DisplayPos = 0;
            }

            // Instantiate a new game object
            var newCard = Instantiate(CardGroup.transform.GetChild(0).gameObject);

            // Set the parent of the new game object to CardGroup
            newCard.transform.SetParent(CardGroup.transform, false);

            // Set the local position and rotation of the new game object
            newCard.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
            // Every card starts off to the right at x = 600, so the move tween below visibly
            // slides it into its slot.
            newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(600f, -28.17f, 0f);

            // Activate the new game object
            newCard.SetActive(true);
            UI_Cards.Add(newCard);
            // Animate the new game object to its final position and rotation

            LeanTween.cancel(newCard);
            LeanTween.move(newCard.GetComponent<RectTransform>(), CardGroup.transform.GetChild(DisplayPos).GetComponent<RectTransform>().anchoredPosition, 2).setEaseOutExpo();
            LeanTween.rotateLocal(newCard, CardGroup.transform.GetChild(DisplayPos).GetComponent<RectTransform>().localEulerAngles, 2).setEaseOutExpo();

            // Move the new game object to sibling index 4
            newCard.transform.SetSiblingIndex(4);

            // Get the card data from the list of card data
            var UI_ID = CardList[DisplayIndex];
            // CardList holds indexes into the deck, so the stored value is resolved through
            // cardDeck before being turned into a graphic id.
            UI_ID = CardToUIid(Deck_System.me.cardDeck.value[UI_ID]);

            // Set the sprite of the card image based on whether it's an energy card or a spell card
            if (UI_ID >= 50)
            {
                // Ids of 50 or more use the energy graphic and border, and lower ids use the spell
                // versions. Both images load asynchronously and fade in from black.
                UpdateImageAsync(Resource_Master.Get_Energy_Graphic(UI_ID), newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.energy), newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            }
            else
            {
                UpdateImageAsync(Resource_Master.Get_Spell_Graphic(UI_ID), newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.spell), newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            }
        }
        Debug.Log("UI_Card Count: " + UI_Cards.Count.ToString() + " CardList Count: " + CardList.Count.ToString() + " DisplayIndex: " + DisplayIndex.ToString());
        // cardIndex is 0 here, so the tooltip describes the first card to be given, which is also
        // UI_Cards[0].
        Check_Tooltip(CardToUIid(Deck_System.me.cardDeck.value[CardList[cardIndex]]));
        // Fading in child 0 of the front card marks it as the card the next click hands out.
        LeanTween.cancel(UI_Cards[0].transform.GetChild(0).gameObject);
        LeanTween.alphaCanvas(UI_Cards[0].transform.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
    }
    private void Add_UI_Card()
    {
        // Loop through all cards that need to be moved up
        var firstCard = UI_Cards[0];
        // The removed card keeps its reference in firstCard. It drops to y = -600 and is destroyed
        // once its 0.5 s move has finished.
        UI_Cards.RemoveAt(0);
        LeanTween.cancel(firstCard);
        var target = firstCard.GetComponent<RectTransform>().anchoredPosition;
        target.y = -600f;
        LeanTween.move(firstCard.GetComponent<RectTransform>(), target, 0.5f).setEaseOutExpo();
        LeanTween.delayedCall(firstCard, 0.5f, () => { Destroy(firstCard); });
        // After the removal, UI_Cards[i - 1] is the card that sat in slot i, so each one moves one
        // slot forward. For example, with DisplayPos 3 the list entries 2, 1 and 0 move to slots
        // 2, 1 and 0.
        for (var i = DisplayPos; i > 0; i--)
        {
            var GotoIndex = i - 1;

            var OneLess = UI_Cards[GotoIndex];
            LeanTween.cancel(OneLess);
            var newPos = CardGroup.transform.GetChild(GotoIndex).GetComponent<RectTransform>().anchoredPosition;
            var newRot = CardGroup.transform.GetChild(GotoIndex).GetComponent<RectTransform>().localEulerAngles;
            LeanTween.move(OneLess.GetComponent<RectTransform>(), newPos, 0.5f).setEaseOutExpo();
            LeanTween.rotateLocal(OneLess, newRot, 0.5f).setEaseOutExpo();
        }
        // When DisplayPos is 0, the removed card was the last one on screen. cardIndex then equals
        // CardList.Count, and reading CardList[cardIndex] for the tooltip would be out of range.
        if (DisplayPos > 0)
        {
            LeanTween.cancel(UI_Cards[0].transform.GetChild(0).gameObject);
            LeanTween.alphaCanvas(UI_Cards[0].transform.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
            LeanTween.cancel(firstCard.transform.GetChild(0).gameObject);
            LeanTween.alphaCanvas(firstCard.transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();

            // Points the tooltip at the card now at the front, which getCard will return next.
            Check_Tooltip(CardToUIid(Deck_System.me.cardDeck.value[CardList[cardIndex]]));

            DisplayIndex++;

            // When no unspawned card remains, the row shrinks instead of refilling. With six
            // cards, the first two clicks spawn cards 4 and 5. The third click takes DisplayIndex
            // to 6 and DisplayPos from 3 to 2, and the following clicks shrink it to 1 and then 0.
            if (DisplayIndex + 1 > CardList.Count)
            {
                DisplayPos--;
                return;
            }

            // Instantiate a new game object derived from CardGroup button index 0
            var _newCard = Instantiate(CardGroup.transform.GetChild(0).gameObject);

            // Set the parent of the new game object to CardGroup
            _newCard.transform.SetParent(CardGroup.transform, false);

            // Set the local position and rotation of the new game object
            _newCard.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
            // The refill card is built like those in Begin_Display, entering from x = 600. It
            // moves over 0.5 s rather than 2 s.
            _newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(600f, -28.17f, 0f);

            // Activate the new game object
            _newCard.SetActive(true);
            UI_Cards.Add(_newCard);
            // Animate the new game object to its final position and rotation

            LeanTween.cancel(_newCard);
            // DisplayPos is unchanged in this path, so the new card takes the rear slot that the
            // shift has just freed.
            LeanTween.move(_newCard.GetComponent<RectTransform>(), CardGroup.transform.GetChild(DisplayPos).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
            LeanTween.rotateLocal(_newCard, CardGroup.transform.GetChild(DisplayPos).GetComponent<RectTransform>().localEulerAngles, 0.5f).setEaseOutExpo();

            // Move the new game object to sibling index 4
            _newCard.transform.SetSiblingIndex(4);

            Debug.Log("Display Index: " + DisplayIndex.ToString());
            // Get the card data from the list of card data
            var _UI_ID = CardList[DisplayIndex];
            _UI_ID = CardToUIid(Deck_System.me.cardDeck.value[_UI_ID]);

            // Set the sprite of the card image based on whether it's an energy card or a spell card
            if (_UI_ID >= 50)
            {
                UpdateImageAsync(Resource_Master.Get_Energy_Graphic(_UI_ID), _newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.energy), _newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            }
            else
            {
                UpdateImageAsync(Resource_Master.Get_Spell_Graphic(_UI_ID), _newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.spell), _newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            }
        }
    }

    /// <summary>
    /// Shows the spell panel for ids below 50 and hides it otherwise. Any exception raised while
    /// filling the text is caught and only logged.
    /// </summary>
    private void Check_Tooltip(int cardID)
    {
        Debug.LogWarning("Checking Tooltip: " + cardID.ToString());
        try
        {
            if (cardID < 50)
            {
                LeanTween.cancel(SpellParent);
                LeanTween.alphaCanvas(SpellParent.GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();
                // The second digit of the id picks the string key. For id 14, A[1] is '4', which
                // gives "SPELL_TITLE_4". A one-digit id has no A[1], so it throws into the catch
                // below.
                var A = cardID.ToString().ToCharArray();
                // Reassigns the public Room_GameType field on every call, so the game mode is read
                // fresh for each tooltip.
                Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
                // Titles come from HeroTextStrings in both branches. Only the body text differs:
                // it comes from HeroTakeoverTextStrings when the mode is Hero, and from
                // HeroTextStrings otherwise.
                if(Room_GameType.value == (int)Room_Class.Game_Mode.Hero)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + A[1].ToString(), SpellParent.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTakeoverTextStrings", "SPELL_TEXT_" + A[1].ToString(), SpellParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                }
                else
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + A[1].ToString(), SpellParent.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + A[1].ToString(), SpellParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                }
            }
            else
            {
                LeanTween.cancel(SpellParent);
                LeanTween.alphaCanvas(SpellParent.GetComponent<CanvasGroup>(), 0f, 0.3f).setEaseOutExpo();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Distribute Cards Exception: " + e.Message);
        }
    }

    /// <summary>
    /// Sets explicit gamepad or keyboard navigation for each shown button. Left and right wrap
    /// around among the buttons whose script reports GetActive, while up and down jump between rows
    /// of four.
    /// </summary>
    public void Set_Button_Navigation()
    {
        for(int i = 0; i < PlayerIDs.Count; i++)
        {
            // GetChild takes the index returned by the helper methods. Each helper falls back to i
            // itself when no other active button is found, so a lone button navigates to itself.
            var button_right = PlayerGroup.transform.GetChild(Get_Next_Button_Navigation(i)).GetComponent<Button>();
            var button_left = PlayerGroup.transform.GetChild(Get_Previous_Button_Navigation(i)).GetComponent<Button>();
            var button_vertical = PlayerGroup.transform.GetChild(Get_Vertical_Navigation(i)).GetComponent<Button>();


            var UI_Navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit, // use explicit mode to define custom navigation
                selectOnRight = button_right, // set the next button as the right navigation target
                selectOnLeft = button_left, // set the previous button as the left navigation target
                selectOnUp = button_vertical,
                selectOnDown = button_vertical
            };
            PlayerGroup.transform.GetChild(i).GetComponent<Button>().navigation = UI_Navigation;
        }
    }

    /// <summary>
    /// Looks forward from startIndex for the next active button and then wraps to the start. With
    /// three active buttons, Get_Next_Button_Navigation(2) finds nothing after 2 and returns 0.
    /// </summary>
    private int Get_Next_Button_Navigation(int startIndex)
    {
        var hasActiveButton = false;
        for (var i = startIndex + 1; i < PlayerIDs.Count; i++)
        {
            if (PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().GetActive())
            {
                hasActiveButton = true;
                return i;
            }
        }

        if (!hasActiveButton)
        {
            for (var i = 0; i <= startIndex; i++)
            {
                if (PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().GetActive())
                {
                    hasActiveButton = true;
                    return i;
                }
            }
        }

        // Reached only when no button in the shown range is active.
        return startIndex;
    }

    /// <summary>
    /// Mirror of the next-button search. It looks backward from startIndex and then wraps from the
    /// last shown player down to startIndex. With three active buttons, index 0 returns 2.
    /// </summary>
    private int Get_Previous_Button_Navigation(int startIndex)
    {
        var hasActiveButton = false;
        for (var i = startIndex - 1; i >= 0; i--)
        {
            if (PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().GetActive())
            {
                hasActiveButton = true;
                return i;
            }
        }

        if (!hasActiveButton)
        {
            for (var i = PlayerIDs.Count - 1; i >= startIndex; i--)
            {
                if (PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().GetActive())
                {
                    hasActiveButton = true;
                    return i;
                }
            }
        }
        return startIndex;
    }

    /// <summary>
    /// Buttons are laid out in rows of four, so the button directly above or below is four indexes
    /// away. If that button is not active, the method returns startIndex.
    /// </summary>
    private int Get_Vertical_Navigation(int startIndex)
    {
        if(startIndex < 4)
        {
            // This reads child startIndex + 4 even when it lies beyond PlayerIDs.Count.
            // PlayerGroup must therefore hold that child whenever a player with an index under 4
            // is shown.
            if (PlayerGroup.transform.GetChild(startIndex + 4).GetComponent<UI_Trial_Distribute_Cards_Button>().GetActive())
            {
                return startIndex + 4;
            }
        }
        else
        {
            if (PlayerGroup.transform.GetChild(startIndex - 4).GetComponent<UI_Trial_Distribute_Cards_Button>().GetActive())
            {
                return startIndex - 4;
            }
        }

        return startIndex;
    }

    /// <summary>
    /// async void, so callers continue immediately. The sprite is assigned on Unity's main thread
    /// once the task completes, and then it tweens from black to white in 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        // An Image with no sprite yet is blacked out first, so it stays hidden until the loaded
        // sprite fades in.
        if (img.sprite == null)
        {
            img.color = Color.black;
        }

        img.sprite = await task;

        // The tween is tied to the image's GameObject, so the color lerp runs on the same object
        // whose sprite was just set.
        LeanTween.value(img.gameObject, 0f, 1f, 0.1f).setOnUpdate((value) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, value);
        })
        .setEaseOutExpo();
    }
}
