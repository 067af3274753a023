/*
 * Shows three cards built from the given card IDs, slides them in one after another, and lets the
 * player take them one at a time. The first pick drops to the hand, the next two rise away, and
 * after the third the panel fades out and the done callback fires half a second later. Show_Menu
 * must run first, since it fills deckCardList and cards, which stay index-aligned. clickPos counts
 * picks and drives both the prompt text in OnClick and the re-layout in RemoveCard, while picked
 * IDs are overwritten with -1 so DistributeRest can finish the remaining picks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Threading.Tasks;

public class UI_Trial_Sulpicius : MonoBehaviour
{
    [SerializeField]
    private GameObject AnimationParent;
    [SerializeField]
    private GameObject Background;

    [SerializeField]
    private GameObject LocatorParent;
    [SerializeField]
    private GameObject cardRef;

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private GameObject TooltipParent;

    /// <summary>
    /// Card IDs in slot order, matching cards; OnClick writes -1 over a picked ID, so entries other
    /// than -1 are still on offer. The array is kept by reference, so this marking also changes the
    /// caller's array.
    /// </summary>
    private int[] deckCardList;
    /// <summary>
    /// Instantiated card objects; index i shows deckCardList[i].
    /// </summary>
    private List<GameObject> cards;
    /// <summary>
    /// Cleared and given one listener on every Show_Menu; Close_Anim invokes it after the fade.
    /// </summary>
    public UnityEvent doneEvent;
    /// <summary>
    /// Fetched again on each Show_Menu; Show_Tooltip reads its value to choose the string table for
    /// the tooltip body.
    /// </summary>
    public Int_Reference Room_GameType;

    /// <summary>
    /// Number of picks made so far, 0 to 3; reset in Show_Menu.
    /// </summary>
    int clickPos;

    private void Start()
    {
    }

    /// <summary>
    /// Only the first three entries of DeckCardID are shown, so it needs at least three. A click
    /// passes the slot index 0 to 2 to clickEvent, then the card ID in that slot to OnClick.
    /// </summary>
    public void Show_Menu(int[] DeckCardID, UnityAction doneEvent, UnityAction<int> clickEvent)
    {
        Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");

        // Clearing first stops listeners from an earlier opening from firing again.
        this.doneEvent.RemoveAllListeners();
        this.doneEvent.AddListener(doneEvent);

        clickPos = 0;
        deckCardList = DeckCardID;
        cards = new List<GameObject>();


        // Stagger for the entry tweens: card 0 starts after 0.25 s, card 1 after 0.5 s, card 2
        // after 0.75 s.
        float extraDelay = 0.25f;

        for (int i = 0; i < 3; i++)
        {
            // Copies of i, so each click and tween lambda keeps its own slot rather than the loop
            // variable's final value.
            int index = i;
            GameObject newCard = Instantiate(cardRef);
            newCard.transform.SetParent(LocatorParent.transform, false);
            // Starts off to the right at x 1200; the delayed tween slides it to the x of
            // LocatorParent child position + 1, so the targets are children 1 to 3.
            newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(1200, 0);
            LeanTween.cancel(newCard);

            newCard.GetComponent<CanvasGroup>().alpha = 1;
            // Under child 3, child 0 gets the card-specific image, child 1 the card-type image,
            // and child 2 starts opaque and fades to 0 over 2 s after the card's delay.
            newCard.transform.GetChild(3).GetChild(2).GetComponent<CanvasGroup>().alpha = 1;

            int position = i;
            LeanTween.delayedCall(base.gameObject, extraDelay, () => { LeanTween.moveX(newCard.GetComponent<RectTransform>(), LocatorParent.transform.GetChild(position + 1).GetComponent<RectTransform>().anchoredPosition.x, 1f).setEaseOutExpo(); });
            LeanTween.delayedCall(base.gameObject, extraDelay, () => { LeanTween.alphaCanvas(newCard.transform.GetChild(3).GetChild(2).GetComponent<CanvasGroup>(), 0, 2f).setEaseOutExpo(); });
            
            cards.Add(newCard);
            extraDelay += 0.25f;


            // UI IDs above 49 are drawn as energy cards, all others as spells.
            int cardUIID = Hand_To_UI.me.cardNumberToUIID(DeckCardID[i]);
            if (cardUIID > 49)
            {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Energy_File(cardUIID), newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>());
            }
            else
            {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.spell), newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Spell_File(cardUIID), newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>());

                // For spells the second digit of the UI ID becomes the tooltip variation: UI ID 23
                // gives "23" and variation 3. Energy cards do not set it here, so they keep the
                // prefab's value.
                string value = cardUIID.ToString();
                newCard.GetComponent<UI_Trial_Sulpicius_Button>().variation = (int)char.GetNumericValue(value[1]);
            }

            newCard.GetComponent<Button>().onClick.AddListener(() => { clickEvent(index); OnClick(DeckCardID[position]); });
        }

        //add navigational input
        for (int i = 0; i < cards.Count; i++)
        {
            // Explicit navigation wraps around: left from card 0 goes to card 2, and right from
            // card 2 goes to card 0.
            Navigation navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;

            switch (i)
            {
                case 0:
                    navigation.selectOnLeft = cards[2].GetComponent<Button>();
                    navigation.selectOnRight = cards[i + 1].GetComponent<Button>();
                    break;
                case 1:
                    navigation.selectOnLeft = cards[i - 1].GetComponent<Button>();
                    navigation.selectOnRight = cards[i + 1].GetComponent<Button>();
                    break;
                case 2:
                    navigation.selectOnLeft = cards[i - 1].GetComponent<Button>();
                    navigation.selectOnRight = cards[0].GetComponent<Button>();
                    break;
            }

            cards[i].GetComponent<Button>().navigation = navigation;
        }
        // Selecting card 0 runs its highlight and tooltip and gives keyboard or gamepad input a
        // starting point.
        cards[0].GetComponent<Button>().Select();

        //audio
        GetComponent<Text_Resrouces>().Get_String("TrialText", "SULPICIUS_ABILITY_1", title, true);
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
        Open_Anim();
    }

    /// <summary>
    /// Cancelling first stops unfinished tweens from a previous open or close from fighting these.
    /// The panel fades in from alpha 0 while scaling from 1.1 down to 1, and Background tweens back
    /// to the origin and to 0 X rotation.
    /// </summary>
    private void Open_Anim()
    {
        //cleanup
        LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);

        //set
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);

        //move
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();
        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();
    }

    /// <summary>
    /// The panel fades and grows to 1.1 over 0.5 s, and doneEvent waits the same 0.5 s, so
    /// listeners run once the fade ends. Besides the third pick, the error paths in RemoveCard and
    /// OnClick also call this.
    /// </summary>
    public void Close_Anim()
    {
        //cleanup
        LeanTween.cancel(AnimationParent);

        //move
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();

        LeanTween.delayedCall(0.5f, () => { doneEvent.Invoke(); });
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// Makes the remaining picks in slot order until clickPos reaches 3. Example with no picks yet:
    /// slot 0 goes to the hand, and slots 1 and 2 go away, after which the panel closes.
    /// </summary>
    public void DistributeRest()
    {
        while (clickPos < 3)
        {
            for (int i = 0; i < 3; i++)
            {
                if (deckCardList[i] != -1)
                {
                    OnClick(deckCardList[i]);
                }
            }
        }
    }

    /// <summary>
    /// OnClick has already raised clickPos but has not yet marked the ID -1, so this search still
    /// finds it. With repeated IDs, both this search and OnClick's marking choose the last matching
    /// slot, so they agree.
    /// </summary>
    public void RemoveCard(int cardID, bool toHand)
    {
        int position = -1;
        for (int i = 0; i < deckCardList.Length; i++)
        {
            if (cardID.Equals(deckCardList[i]))
            {
                position = i;
            }
        }

        // An ID that is not listed closes the panel without moving any card.
        if (position == -1)
        {
            Debug.LogError("Something went wrong with the cardID search. UI_Trial_Sulpicius");
            Close_Anim();
            return;
        }

        LeanTween.cancel(cards[position]);
        cards[position].GetComponent<UI_Trial_Sulpicius_Button>().Deselect();
        // A disabled Button takes no more clicks, and the button script skips its highlight for
        // it.
        cards[position].GetComponent<Button>().enabled = false;
        // The card going to the hand drops to y -500; the others rise to y 500.
        if(toHand)
        {
            LeanTween.moveY(cards[position].GetComponent<RectTransform>(), -500, 0.5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.moveY(cards[position].GetComponent<RectTransform>(), 500, 0.5f).setEaseOutExpo();
        }

        // After the first pick, the two remaining cards are centred as a pair at x -175 and 175
        // and the left one is selected. Example: removing slot 1 moves slot 0 to -175 and slot 2
        // to 175.
        if (clickPos == 1)
        {
            switch (position)
            {
                case 0:
                    cards[1].GetComponent<Button>().Select();
                    LeanTween.cancel(cards[1]);
                    LeanTween.cancel(cards[2]);
                    LeanTween.moveX(cards[1].GetComponent<RectTransform>(), -175, 0.5f).setEaseOutExpo();
                    LeanTween.moveX(cards[2].GetComponent<RectTransform>(), 175, 0.5f).setEaseOutExpo();
                    break;
                case 1:
                    cards[0].GetComponent<Button>().Select();
                    LeanTween.cancel(cards[0]);
                    LeanTween.cancel(cards[2]);
                    LeanTween.moveX(cards[0].GetComponent<RectTransform>(), -175, 0.5f).setEaseOutExpo();
                    LeanTween.moveX(cards[2].GetComponent<RectTransform>(), 175, 0.5f).setEaseOutExpo();
                    break;
                case 2:
                    cards[0].GetComponent<Button>().Select();
                    LeanTween.cancel(cards[0]);
                    LeanTween.cancel(cards[1]);
                    LeanTween.moveX(cards[0].GetComponent<RectTransform>(), -175, 0.5f).setEaseOutExpo();
                    LeanTween.moveX(cards[1].GetComponent<RectTransform>(), 175, 0.5f).setEaseOutExpo();
                    break;
            }
        }
        else
        {
            // From the second pick on, every card except the leaving one slides to x 0. Only a
            // card still within y -50 to 50, one not yet sent up or down, is selected, so after
            // the third pick nothing is selected.
            if (position != 0)
                LeanTween.moveX(cards[0].GetComponent<RectTransform>(), 0, 0.5f).setEaseOutExpo();
            if (position != 1)
                LeanTween.moveX(cards[1].GetComponent<RectTransform>(), 0, 0.5f).setEaseOutExpo();
            if (position != 2)
                LeanTween.moveX(cards[2].GetComponent<RectTransform>(), 0, 0.5f).setEaseOutExpo();

            for (int i = 0; i < 3; i++)
            {
                if (i != position && cards[i].GetComponent<RectTransform>().anchoredPosition.y < 50 && cards[i].GetComponent<RectTransform>().anchoredPosition.y > -50)
                {
                    cards[i].GetComponent<Button>().Select();
                }
            }
        }
    }

    /// <summary>
    /// Each call advances clickPos, sets the prompt for the next pick and animates the card out.
    /// Pick one goes to the hand, picks two and three go away, and the third also closes the panel.
    /// Any later call only logs and closes again.
    /// </summary>
    public void OnClick(int cardID)
    {
        int clickORID = -1;

        switch (clickPos)
        {
            case 0:
                clickPos++;
                clickORID = cardID;
                GetComponent<Text_Resrouces>().Get_String("TrialText", "SULPICIUS_ABILITY_2", title, true);
                RemoveCard(clickORID, true);

                break;
            case 1:
                clickPos++;
                clickORID = cardID;
                GetComponent<Text_Resrouces>().Get_String("TrialText", "SULPICIUS_ABILITY_3", title, true);
                RemoveCard(clickORID, false);
                break;
            case 2:
                clickPos++;
                clickORID = cardID;
                RemoveCard(clickORID, false);
                Close_Anim();
                break;
            default:
                Debug.LogError("Too many cards have been selected? UI_Trial_Sulpicius");
                Close_Anim();
                return;
        }

        // Scanning from the end picks the same slot as RemoveCard's search when IDs repeat.
        for (int i = deckCardList.Length - 1; i >= 0; i--)
        {
            if (deckCardList[i] == cardID)
            {
                deckCardList[i] = -1;
                break;
            }
        }
    }


    /// <summary>
    /// Fades the tooltip in and loads its title and body for this variation; for example, variation
    /// 3 uses keys SPELL_TITLE_3 and SPELL_TEXT_3. When Room_GameType is 1, the body comes from
    /// HeroTakeoverTextStrings instead of HeroTextStrings.
    /// </summary>
    public void Show_Tooltip(int variation)
    {
        LeanTween.cancel(TooltipParent);
        LeanTween.alphaCanvas(TooltipParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        if (Room_GameType.value == 1)
        {
            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation, TooltipParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>(), false);
            GetComponent<Text_Resrouces>().Get_String("HeroTakeoverTextStrings", "SPELL_TEXT_" + variation, TooltipParent.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>(), false);
        }
        else
        {
            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation, TooltipParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>(), false);
            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + variation, TooltipParent.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>(), false);
        }
    }

    public void Hide_Tooltip()
    {
        // Cancelling the fade-in lets a quick select then deselect still end hidden.
        LeanTween.cancel(TooltipParent);
        LeanTween.alphaCanvas(TooltipParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
    }


    /// <summary>
    /// With trial caching on and the name already cached, the sprite is set at once. Otherwise the
    /// load starts, an image without a sprite turns black while waiting, and after the await the
    /// color tweens from black to white over 0.1 s. Being async void, Show_Menu does not wait, so
    /// the six loads overlap.
    /// </summary>
    private async void UpdateImageAsync(string sprite, Image img)
    {
        if (Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite))
        {
            img.sprite = Resource_Master.imageCache[sprite];
            return;
        }

        Task<Sprite> x = Resource_Master.Get_Graphic(sprite);
        if (img.sprite == null)
            img.color = Color.black;

        img.sprite = await x;
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate(
            (float val) =>
            {
                img.color = Color.Lerp(Color.black, Color.white, val);
            }
        ).setEaseOutExpo();
    }
}
