/*
 * Animates the trial play mat and keeps its record of which heroes sit on each of the two sides.
 * Deck and seal calls clone template cards beside locator objects and tween them between locator
 * positions with Move_Card. UpdateImageAsync fills in the card art. Hero calls keep GodHeroes,
 * DevilHeroes, the two index counters and HeroCardObjects in step, so every add, flip or removal
 * also moves the remaining cards into new slots and resizes that side's backing space.
 * Draw_Seal_Card and Return_Seal_Card refuse to run while SealMax is 0, and Start_Seals is what
 * sets it. Cooldowns pass between each UI_Mat_Card, Trial_Cooldown_Manager and the per-card flip
 * flags that ClearCooldownFlipCheck resets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Most references are serialized fields set in the Inspector, and the child layout under them is
/// part of this class's contract, because the code reaches locators, tokens and card layers by
/// child index.
/// </summary>
public class UI_Trial_Mat : MonoBehaviour
{
    #region Deck Variables
    /// <summary>
    /// Templates cloned for each deck, seal and hero card. SealCard is also a live scene object,
    /// because seal copies are parented beside it and the top of the seal stack is found by sibling
    /// order under its parent.
    /// </summary>
    [SerializeField] private GameObject DeckCard;
    [SerializeField] private GameObject SealCard;
    [SerializeField] private GameObject HeroCard;

    /// <summary>
    /// Backing panels whose width follows the hero count on each side: 240 plus 220 per card,
    /// updated only while the side holds fewer than seven.
    /// </summary>
    [SerializeField] private GameObject GodSpace;
    [SerializeField] GameObject DevilSpace;

    /// <summary>
    /// Locator children mark positions. For the deck, child 0 is the spawn point, 1 the pile, 2 the
    /// current player's target and 3 to 10 the other targets. For seals, child 0 is where a new
    /// seal starts and 1 is where it rests.
    /// </summary>
    [SerializeField] GameObject DeckLocatorParent;
    [SerializeField] GameObject SealLocatorParent;

    /// <summary>
    /// Children 0 to 6 are the seven hero slots, and child 7 is where a newly added card appears
    /// before it slides into its slot.
    /// </summary>
    [SerializeField] GameObject GodHeroLocatorParent;
    [SerializeField] GameObject DevilHeroLocatorParent;

    /// <summary>
    /// Index of the last filled slot on each side, so -1 means empty. Each add, flip and removal
    /// keeps it equal to that side's list count minus one.
    /// </summary>
    private int GodHeroIndex = -1;
    private int DevilHeroIndex = -1;

    [SerializeField] Image Background;

    [SerializeField] GameObject PlaymatParent;
    [SerializeField] RectTransform GodCardParent;
    [SerializeField] RectTransform DevilCardParent;
    [SerializeField] GameObject SealTokenParent;

    [SerializeField] private GameObject godSummonButton;
    [SerializeField] private GameObject devilSummonButton;

    /// <summary>
    /// Set when a side takes its seventh hero. While it is set, Enable_Summon hides that side's
    /// button instead of showing it. Removing a hero from the side, or flipping one away from it,
    /// clears the flag.
    /// </summary>
    private bool godHeroSummonLimited = false;
    private bool devilHeroSummonLimited = false;

    /// <summary>
    /// Heroes in slot order for each side, so list position i matches hero locator child i.
    /// HeroCardObjects maps each hero on either side to its card root, and the root's child 1 holds
    /// the UI_Mat_Card.
    /// </summary>
    private List<MainMenuHeroScoll.Heroes> GodHeroes = new List<MainMenuHeroScoll.Heroes>();
    private List<MainMenuHeroScoll.Heroes> DevilHeroes = new List<MainMenuHeroScoll.Heroes>();
    public Dictionary<MainMenuHeroScoll.Heroes, GameObject> HeroCardObjects = new Dictionary<MainMenuHeroScoll.Heroes, GameObject>();

    /// <summary>
    /// SealMax is the seal total set by Start_Seals (1 to 15) and SealCount is how many have been
    /// drawn. A SealMax of 0 marks the seal UI as not started.
    /// </summary>
    [SerializeField] private int SealMax;
    [SerializeField] private int SealCount;

    /// <summary>
    /// Mirrors the last EnableHeroes call, so newly added cards get the same active state.
    /// </summary>
    private bool heroesEnabled = true;

    /// <summary>
    /// Raised when the last card of the opening shuffle starts its move.
    /// </summary>
    public UnityEvent DeckDrawn;
    #endregion

    /// <summary>
    /// Shared list of summoned hero ids, looked up in Start. A hero whose int value is in it is
    /// left out of the summon menu.
    /// </summary>
    public IntList_Reference summonedHeros;

    public Int_Reference currentStage;

    private Int_Reference heroOrder;

    /// <summary>
    /// Both shared references are fetched here, and Update, Get_Unsummoned_Heroes and
    /// Open_Summon_Menu read them afterwards.
    /// </summary>
    void Start()
    {
        summonedHeros = System_Scriptable_Data_Library.instance.Get_Int_List("SummonList");
        currentStage = System_Scriptable_Data_Library.instance.Get_Int("currentStage");
    }

    private void Update()
    {
        // F5 removes the ids 21, 22 and 23 from the shared summon list, so the matching heroes
        // count as unsummoned again.
        if (Input.GetKeyDown(KeyCode.F5))
        {
            summonedHeros.value.Remove(21);
            summonedHeros.value.Remove(22);
            summonedHeros.value.Remove(23);
        }

        // Outside stage 5, every hero card is made inactive. EnableHeroes clears heroesEnabled, so
        // this fires once and fires again only after something turns heroes back on.
        if (currentStage.value != 5 && heroesEnabled)
        {
            EnableHeroes(false);
            Debug.Log("Disabling Heroes");
        }
    }

    #region Deck Functions
    public void Start_Deck()
    {
        // Each of the five shuffle cards starts 0.1 s after the one before (delays 0, 0.1, 0.2,
        // 0.3 and 0.4). Each travels from spawn to pile over 1 s and is destroyed on arrival.
        float extraTime = 0;

        for (int i = 0; i < 5; i++)
        {
            GameObject tempCard = Instantiate(DeckCard);
            // Cards share the locators' parent, so a locator's anchoredPosition can be copied
            // straight across as the card's start point.
            tempCard.transform.SetParent(DeckLocatorParent.transform.parent, false);
            tempCard.GetComponent<RectTransform>().anchoredPosition = DeckLocatorParent.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;

            // The lambda captures this iteration's tempCard, so each delayed call moves its own
            // card.
            LeanTween.delayedCall(gameObject, extraTime, () =>
            {
                Move_Card(tempCard, DeckLocatorParent.transform.GetChild(1).gameObject, 1, true);
            }
            );

            extraTime += 0.1f;
        }   

        //Final card destroys itself
        GameObject finalCard = Instantiate(DeckCard);
        // The sixth card starts at 0.5 s and moves with destroy set to false, so it stays at the
        // pile locator. DeckDrawn is invoked as its 1 s move begins, not when it lands.
        finalCard.transform.SetParent(DeckLocatorParent.transform.parent, false);
        finalCard.GetComponent<RectTransform>().anchoredPosition = DeckLocatorParent.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
        LeanTween.delayedCall(gameObject, extraTime, () =>
        {
            Move_Card(finalCard, DeckLocatorParent.transform.GetChild(1).gameObject, 1, false);

            DeckDrawn?.Invoke();
        }
        );

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_StartMatch_CardShuffle");
    }

    /// <summary>
    /// positionOnScreen only matters for draws to the other side.
    /// </summary>
    public void Draw_Deck_Card(bool currentPlayer, int positionOnScreen)
    {
        // Only 0 to 7 are accepted, because the other-side targets are locator children 3 to 10.
        // Anything else logs and falls back to 0, which means child 3.
        if (positionOnScreen < 0 || positionOnScreen > 7)
        {
            Debug.Log("Trying to draw a deck card to an incorrect position.");
            positionOnScreen = 0;
        }

        GameObject targetLocator = null;

        // The current player's card always goes to child 2 and ignores positionOnScreen. The draw
        // sound plays only in the other branch.
        if (currentPlayer)
        {
            targetLocator = DeckLocatorParent.transform.GetChild(2).gameObject;
        }
        else
        {
            targetLocator = DeckLocatorParent.transform.GetChild(3 + positionOnScreen).gameObject;

            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Card_Draw");
        }

        GameObject tempCard = Instantiate(DeckCard);
        // The clone's root Image is switched off, so the card travels without that image showing.
        // It starts on the pile, wobbles, and is destroyed after its 2 s move.
        tempCard.GetComponent<Image>().enabled = false;
        tempCard.transform.SetParent(DeckLocatorParent.transform.parent, false);
        tempCard.GetComponent<RectTransform>().anchoredPosition = DeckLocatorParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition;

        tempCard.GetComponent<Trial_Mat_Card_Wobble>().canWobble = true;

        Move_Card(tempCard, targetLocator, 2f, true);
    }
    #endregion

    #region Seal Functions
    public void Start_Seals(int sealCount)
    {
        // Clamps to the range 1 to 15. For example, 0 becomes 1 and 20 becomes 15; values inside
        // the range are kept as given.
        if (sealCount < 1)
        {
            Debug.LogWarning("Max seals cannot be lower than 1");
            sealCount = 1;
        }
        else if (sealCount > 15)
        {
            Debug.LogWarning("Max seals cannot be greater than 15");
            sealCount = 15;
        }

        SealMax = sealCount;


        // Child 0 is the template token and stays in place, so the clones sit at children 1 to
        // SealMax. That is why the seal functions index tokens by the count itself rather than the
        // count minus one.
        GameObject sealToken = SealTokenParent.transform.GetChild(0).gameObject;

        for (int i = 0; i < SealMax; i++)
        {
            GameObject token = Instantiate(sealToken);
            token.SetActive(true);
            token.transform.SetParent(SealTokenParent.transform, false);

            // New tokens fade to 0.3 alpha, the unfilled look that Draw_Seal_Card raises to 1 and
            // Return_Seal_Card restores.
            LeanTween.alphaCanvas(token.GetComponent<CanvasGroup>(), 0.3f, 0.5f).setEaseOutExpo();
        }

        // The template seal card is given the energy card face.
        UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), SealCard.transform.GetChild(0).GetChild(1).GetComponent<Image>());

    }

    /// <summary>
    /// side selects the card face and token layer. Per the layer comments below, 0 is god, 1 is
    /// neutral and 2 is devil; any other value behaves like 0.
    /// </summary>
    public void Draw_Seal_Card(int side)
    {
        // SealMax stays 0 until Start_Seals runs unless it is set in the Inspector, so this stops
        // tokens from being indexed before they exist.
        if (SealMax == 0)
        {
            Debug.LogWarning("Seal cards have not been initalised on the UI");
            return;
        }

        // The count only rises up to SealMax. A draw beyond that logs and changes nothing.
        if (SealCount < SealMax)
        {
            SealCount++;
        }
        else
        {
            Debug.LogWarning("Tried to add a seal when the maximum number of seals to win has already been reached");
            return;
        }

        bool thisSide;
        // Sides 0 and 1 both count as the god side for the seal art. Only other values, such as 2,
        // select the devil art.
        if (side == 0 || side == 1)
        {
            thisSide = true;
        }
        else
        {
            thisSide = false;
        }

        Debug.Log("Draw Seal: " + SealCount);

        // Each draw adds a fresh seal card as the last child beside SealCard, sliding it from
        // locator 0 to locator 1 over 0.5 s. This copy becomes the top of the stack.
        GameObject tempCard = Instantiate(SealCard);
        tempCard.transform.SetParent(SealCard.transform.parent, false);
        tempCard.GetComponent<RectTransform>().anchoredPosition = SealLocatorParent.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
        Move_Card(tempCard, SealLocatorParent.transform.GetChild(1).gameObject, 0.5f, false);

        // Inner child 2 starts fully visible and fades out over 2 s.
        tempCard.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 1;
        LeanTween.alphaCanvas(tempCard.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 0, 2).setEaseOutExpo();

        // With the new card now last, the previous top is at childCount - 2. It is faded and
        // destroyed 0.6 s later, just after the 0.5 s slide has covered it. On the first draw
        // there is no earlier drawn seal, so nothing is removed.
        if (SealCount != 1)
        {
            //Destroy old card
            GameObject toDestroy = SealCard.transform.parent.GetChild(SealCard.transform.parent.childCount - 2).gameObject;
            LeanTween.delayedCall(0.6f, () =>
            {
                LeanTween.alphaCanvas(toDestroy.GetComponent<CanvasGroup>(), 0, 0.1f).setEaseOutExpo().setDestroyOnComplete(true);
            });
        }


        // Side 2 uses the devil hero card face, and every other value uses the energy face.
        if (side == 2)
        {
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil), tempCard.transform.GetChild(0).GetChild(1).GetComponent<Image>());
        }
        else
        {
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), tempCard.transform.GetChild(0).GetChild(1).GetComponent<Image>());
        }

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_RoundAppear_Play");

        //Update Seal tokens
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount).gameObject);
        // Tweens on the token and all three of its layers are cancelled first, so an unfinished
        // fade from Return_Seal_Card cannot override the values set below.
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount).GetChild(0).gameObject);
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount).GetChild(1).gameObject);
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount).GetChild(2).gameObject);

        // The token for the seal just drawn is at index SealCount, because the clones start at
        // child 1.
        LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();

        // Exactly one layer ends up visible: child 1 for side 1, child 2 for side 2, and child 0
        // for any other value, including 0.
        if (side == 1)
        {
            //Neutral
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(0).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(2).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
        }
        else if (side == 2)
        {
            //To Devil
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(0).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(2).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        }
        else
        {
            //To God
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount).GetChild(2).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        }



        // The seal that reaches SealMax always uses seal file 1. Other counts pick a multiple from
        // the first divisor that fits SealCount, tested in the order 4, 3, 2.
        if (SealCount == SealMax)
        {
            UpdateImageAsync(Resource_Master.Get_Seal_File(1, thisSide), tempCard.transform.GetChild(0).GetChild(0).GetComponent<Image>());
        }
        else
        {
            // Worked values: 4, 8 and 12 give 5; 3, 6 and 9 give 4; 2, 10 and 14 give 3; 1, 5, 7
            // and 11 give 2. The % 1 test is always true, so multiple never stays 0.
            int multiple = 0;
            if (SealCount % 4 == 0)
                multiple = 5;
            else if (SealCount % 3 == 0)
                multiple = 4;
            else if (SealCount % 2 == 0)
                multiple = 3;
            else if (SealCount % 1 == 0)
                multiple = 2;

            UpdateImageAsync(Resource_Master.Get_Seal_File(multiple, thisSide), tempCard.transform.GetChild(0).GetChild(0).GetComponent<Image>());
        }
    }

    /// <summary>
    /// Reverses Draw_Seal_Card: it lowers the count, places the card for the new count underneath,
    /// and removes the top card.
    /// </summary>
    public void Return_Seal_Card(int side)
    {
        if (SealMax == 0)
        {
            Debug.LogWarning("Seal cards have not been initalised on the UI");
            return;
        }

        // The count never goes below 0. A return with no seals logs and stops before any token or
        // card changes.
        if (SealCount != 0)
        {
            SealCount--;
        }
        else
        {
            Debug.LogWarning("Tried to remove a seal card when the player had no seal cards remaining, aborting.");
            return;
        }

        Debug.Log("Return Seal: " + SealCount);

        bool thisSide;
        if (side == 0 || side == 1)
        {
            thisSide = true;
        }
        else
        {
            thisSide = false;
        }

        // While seals remain, a replacement card for the lower count is built at the rest locator
        // and slotted at childCount - 2, just under the current top card. Example: with cards
        // [..., X], the new card lands before X and X stays last, ready to be removed below.
        if (SealCount != 0)
        {
            GameObject tempCard = Instantiate(SealCard);
            tempCard.transform.SetParent(SealCard.transform.parent, false);
            tempCard.transform.SetSiblingIndex(SealCard.transform.parent.childCount - 2);

            tempCard.GetComponent<RectTransform>().anchoredPosition = SealLocatorParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition;
            tempCard.GetComponent<CanvasGroup>().alpha = 1;

            // No final-seal case is needed here, because a count that started at most at SealMax
            // is below it after the decrement. The same divisor table as in Draw_Seal_Card
            // applies.
            int multiple = 0;
            if (SealCount % 4 == 0)
                multiple = 5;
            else if (SealCount % 3 == 0)
                multiple = 4;
            else if (SealCount % 2 == 0)
                multiple = 3;
            else if (SealCount % 1 == 0)
                multiple = 2;

            UpdateImageAsync(Resource_Master.Get_Seal_File(multiple, thisSide), tempCard.transform.GetChild(0).GetChild(0).GetComponent<Image>());


            // The face again follows side: 2 gives the devil face, anything else the energy face.
            if (side == 2)
            {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil), tempCard.transform.GetChild(0).GetChild(1).GetComponent<Image>());
            }
            else
            {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), tempCard.transform.GetChild(0).GetChild(1).GetComponent<Image>());
            }

        }

        //Destroy old card
        GameObject toDestroy = SealCard.transform.parent.GetChild(SealCard.transform.parent.childCount - 1).gameObject;
        // The last child is the top card, even after the insertion above. It is moved under
        // PlaymatParent and placed third from last. When the count reached 0, no replacement was
        // made and this is simply the card being returned.
        toDestroy.transform.SetParent(PlaymatParent.transform, false);
        toDestroy.transform.SetSiblingIndex(PlaymatParent.transform.childCount - 3);
        // Any running tween on it, such as a draw slide, is cancelled before the exit animation.
        // The scale tween destroys the card when it finishes.
        LeanTween.cancel(toDestroy);
        LeanTween.scale(toDestroy, new Vector3(1.2f, 1.2f, 1), 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
        LeanTween.alphaCanvas(toDestroy.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability2_Popup");



        //Update Seal tokens
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount + 1).gameObject);
        // SealCount + 1 is the token of the seal just returned, that is, the count before the
        // decrement. Its pending tweens are cancelled before it is reset.
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount + 1).GetChild(0).gameObject);
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount + 1).GetChild(1).gameObject);
        LeanTween.cancel(SealTokenParent.transform.GetChild(SealCount + 1).GetChild(2).gameObject);

        // The token drops back to 0.3 alpha with layer 0 shown and layers 1 and 2 hidden.
        LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount + 1).GetComponent<CanvasGroup>(), 0.3f, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount + 1).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount + 1).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(SealTokenParent.transform.GetChild(SealCount + 1).GetChild(2).GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
    }
    #endregion

    #region Hero Functions
    /// <summary>
    /// Returns true only when a card was created; it returns false for a duplicate hero or a full
    /// side.
    /// </summary>
    public bool Add_Hero(MainMenuHeroScoll.Heroes hero, bool side, int variationID, PlayerInfo Player)
    {
        // A hero can be on the mat only once. A second add logs and returns false without changing
        // anything.
        if (HeroCardObjects.ContainsKey(hero))
        {
            Debug.LogError("Trying to add a hero that is already in play.");
            return false;
        }

        // The popup sound plays before the capacity check, so a rejected add to a full side still
        // plays it.
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability3_Popup");

        if (side)
        {
            // GodHeroIndex + 1 > 6 means slots 0 to 6 are all filled, which is seven heroes. The
            // add is then refused and the return popup is shown.
            if (GodHeroIndex + 1 > 6)
            {
                Debug.LogError("ERROR: Only 7 Heroes can be summoned to a given side.");

                Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_RETURN", true);

                return false;
            }

            // At index 5 the incoming hero takes the seventh slot. The limit popup shows, the side
            // is flagged and its summon button is hidden, and the add still goes ahead.
            if (GodHeroIndex == 5)
            {
                Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_MAKARI", true);

                godHeroSummonLimited = true;
                Disable_Summon(true);
            }

            // The index is raised before the card is created, so the card targets slot
            // GodHeroIndex, the position of the hero just appended.
            GodHeroIndex += 1;
            GodHeroes.Add(hero);

            GameObject tempCard = Instantiate(HeroCard);
            tempCard.transform.SetParent(GodCardParent, false);

            HeroCardObjects.Add(hero, tempCard);

            // The card component receives the caller's variationID unchanged; the value is
            // remapped below only for the art lookup.
            tempCard.transform.GetChild(1).GetComponent<UI_Mat_Card>().Init(hero, side, variationID, Player);
            tempCard.transform.GetChild(1).GetComponent<UI_Mat_Card>().active = heroesEnabled;

            // God art uses 2 * (variationID + 1) - 1, so 0 gives 1 and 2 gives 5. The devil branch
            // drops the final decrement, so god art takes odd numbers and devil art even ones.
            variationID++;
            variationID *= 2;
            variationID--;

            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.heroGod), tempCard.transform.GetChild(1).GetChild(1).GetComponent<Image>());
            UpdateImageAsync(Resource_Master.Get_Hero_File(hero, variationID), tempCard.transform.GetChild(1).GetChild(0).GetComponent<Image>());

            // Overlay child 4 starts fully visible and fades out over 2 s while the card slides
            // from spawn locator 7 to its slot in 0.5 s.
            tempCard.transform.GetChild(1).GetChild(4).GetComponent<CanvasGroup>().alpha = 1;
            LeanTween.alphaCanvas(tempCard.transform.GetChild(1).GetChild(4).GetComponent<CanvasGroup>(), 0, 2).setEaseOutExpo();

            tempCard.GetComponent<RectTransform>().anchoredPosition = GodHeroLocatorParent.transform.GetChild(7).GetComponent<RectTransform>().anchoredPosition;
            Move_Card(tempCard, GodHeroLocatorParent.transform.GetChild(GodHeroIndex).gameObject, 0.5f, false);

            // The space widens only for the first six cards. With GodHeroIndex 2 (three heroes)
            // the width is 240 + 220 * 3 = 900, and it stays at 240 + 220 * 6 = 1560 once a
            // seventh is added.
            if (GodHeroIndex < 6)
            {
                LeanTween.cancel(GodSpace);
                LeanTween.size(GodSpace.GetComponent<RectTransform>(), new Vector2(240 + (220 * (GodHeroIndex + 1)), GodSpace.GetComponent<RectTransform>().sizeDelta.y), 0.5f).setEaseOutExpo();
            }

            tempCard.transform.GetChild(1).GetComponent<UI_Mat_Card>().InitFromOffCooldown((int)hero, side);
        }
        else
        {
            // Same rules as the god branch, using the devil list, index, space and limit popup.
            if (DevilHeroIndex + 1 > 6)
            {
                Debug.LogError("ERROR: Only 7 Heroes can be summoned to a given side.");

                Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_RETURN", true);

                return false;
            }

            if (DevilHeroIndex == 5)
            {
                Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_MUKAKI", true);

                devilHeroSummonLimited = true;
                Disable_Summon(false);
            }

            DevilHeroIndex += 1;
            DevilHeroes.Add(hero);

            GameObject tempCard = Instantiate(HeroCard);
            tempCard.transform.SetParent(DevilCardParent, false);

            HeroCardObjects.Add(hero, tempCard);

            tempCard.transform.GetChild(1).GetComponent<UI_Mat_Card>().Init(hero, side, variationID, Player);
            tempCard.transform.GetChild(1).GetComponent<UI_Mat_Card>().active = heroesEnabled;

            // The devil art id is 2 * (variationID + 1), so 0 gives 2 and 1 gives 4.
            variationID++;
            variationID *= 2;

            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil), tempCard.transform.GetChild(1).GetChild(1).GetComponent<Image>());
            UpdateImageAsync(Resource_Master.Get_Hero_File(hero, variationID), tempCard.transform.GetChild(1).GetChild(0).GetComponent<Image>());

            tempCard.transform.GetChild(1).GetChild(4).GetComponent<CanvasGroup>().alpha = 1;
            LeanTween.alphaCanvas(tempCard.transform.GetChild(1).GetChild(4).GetComponent<CanvasGroup>(), 0, 2).setEaseOutExpo();

            tempCard.GetComponent<RectTransform>().anchoredPosition = DevilHeroLocatorParent.transform.GetChild(7).GetComponent<RectTransform>().anchoredPosition;
            Move_Card(tempCard, DevilHeroLocatorParent.transform.GetChild(DevilHeroIndex).gameObject, 0.5f, false);

            if (DevilHeroIndex < 6)
            {
                LeanTween.cancel(DevilSpace);
                LeanTween.size(DevilSpace.GetComponent<RectTransform>(), new Vector2(240 + (220 * (DevilHeroIndex + 1)), DevilSpace.GetComponent<RectTransform>().sizeDelta.y), 0.5f).setEaseOutExpo();
            }

            tempCard.transform.GetChild(1).GetComponent<UI_Mat_Card>().InitFromOffCooldown((int)hero, side);
        }

        return true;
    }

    /// <summary>
    /// Moves a hero to the next free slot on the other side and closes the gap it leaves behind.
    /// </summary>
    public void Flip_Hero(MainMenuHeroScoll.Heroes hero)
    {
        // Flipping needs the hero to be on the mat already; otherwise only a warning is logged.
        if (HeroCardObjects.ContainsKey(hero))
        {

            // The side comes from GodHeroes membership, so any hero not found there is treated as
            // devil.
            bool currentSide = false;
            if (GodHeroes.Contains(hero))
            {
                currentSide = true;                    
            }

            Debug.Log("Fliping hero side is: " + currentSide);

            // Cooldown state is handled before the capacity check. Without the flip lock, a hero
            // on cooldown has it cleared at once. With the lock, the card is only marked with
            // cooldownFlipCheck, which makes the next CheckCooldowns process it whichever side's
            // turn it is.
            if (!HeroCardObjects[hero].transform.GetChild(1).GetComponent<UI_Mat_Card>().cooldownFlipLock)
            {
                if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
                {
                    DeactivateCooldown(hero);
                }
            }
            else
            {
                HeroCardObjects[hero].transform.GetChild(1).GetComponent<UI_Mat_Card>().cooldownFlipCheck = true;
            }


            GameObject heroObj = HeroCardObjects[hero];

            if (currentSide)
            {
                //god to devil

                if (DevilHeroIndex + 1 > 6)
                {
                    // The devil side already holds seven heroes, so the hero is passed to
                    // Hero_Stage.me.UnsummonHero with true. No list, index or space in this class
                    // changes here.
                    Hero_Stage.me.UnsummonHero((int)hero, true);

                    return;
                }

                // This flip fills the devil side's seventh slot, so that side is flagged and its
                // summon button hidden. The god side loses a hero, so its own flag is cleared just
                // below.
                if (DevilHeroIndex == 5)
                {
                    Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_MUKAKI", true);

                    devilHeroSummonLimited = true;
                    Disable_Summon(false);
                }


                godHeroSummonLimited = false;

                // The position is read before removal so the shift loop knows where the gap
                // opened.
                int index = GodHeroes.IndexOf(hero);
                Debug.Log("Index value: " + index);

                //Flip Card
                GodHeroes.Remove(hero);
                DevilHeroes.Add(hero);

                Debug.Log("heros shifted");

                GodHeroIndex--;
                DevilHeroIndex++;

                LeanTween.cancel(heroObj);

                Move_Card(heroObj, DevilHeroLocatorParent.transform.GetChild(DevilHeroIndex).gameObject,0.5f, false);
                // Order matters here. Move_Card cancels every tween on the card, so the delayed
                // reparent has to be scheduled after it or it would be cancelled too.
                LeanTween.delayedCall(heroObj, 0.1f, () => {  
                    heroObj.transform.SetParent(DevilCardParent.transform, false); 
                });
                // This runs at once, while the card is still under the god parent; the SetParent
                // call 0.1 s later places it under the devil parent.
                heroObj.transform.SetAsFirstSibling();

                heroObj.transform.GetChild(1).GetComponent<UI_Mat_Card>().Flip_Card();

                //Shift other yucky cards forward
                for (int i = GodHeroes.Count - 1; i >= index; i--)
                {
                    // Walks back from the last god hero to the gap, moving each hero to the slot
                    // that matches its new list position. Example: with gods [A, B, C, D],
                    // flipping B leaves [A, C, D], so D goes to slot 2 and C to slot 1. If the
                    // flipped hero was last, the loop does nothing.
                    Move_Card(HeroCardObjects[GodHeroes[i]], GodHeroLocatorParent.transform.GetChild(i).gameObject, 0.5f, false);
                    HeroCardObjects[GodHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>().Deselect_Anim();
                    Debug.Log("Finished shift: " + i);
                }

                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability2_Popup");
            }
            else
            {
                //devil to god

                if (GodHeroIndex + 1 > 6)
                {
                    // Mirror of the god-to-devil path with the sides swapped. A full god side
                    // sends the hero to Hero_Stage instead of flipping it.
                    Hero_Stage.me.UnsummonHero((int)hero, true);

                    return;
                }


                if (GodHeroIndex == 5)
                {
                    Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_MAKARI", true);

                    godHeroSummonLimited = true;
                    Disable_Summon(true);
                }

                devilHeroSummonLimited = false;

                int index = DevilHeroes.IndexOf(hero);
                Debug.Log("Index value: " + index);

                //Flip Card
                DevilHeroes.Remove(hero);
                GodHeroes.Add(hero);

                Debug.Log("heros shifted");

                DevilHeroIndex--;
                GodHeroIndex++;

                LeanTween.cancel(heroObj);

                Move_Card(heroObj, GodHeroLocatorParent.transform.GetChild(GodHeroIndex).gameObject, 0.5f, false);
                LeanTween.delayedCall(heroObj, 0.1f, () => {
                    heroObj.transform.SetParent(GodCardParent.transform, false);
                });
                heroObj.transform.SetAsFirstSibling();

                heroObj.transform.GetChild(1).GetComponent<UI_Mat_Card>().Flip_Card();

                //Shift other yucky cards forward
                for (int i = DevilHeroes.Count - 1; i >= index; i--)
                {
                    Move_Card(HeroCardObjects[DevilHeroes[i]], DevilHeroLocatorParent.transform.GetChild(i).gameObject, 0.5f, false);
                    HeroCardObjects[DevilHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>().Deselect_Anim();
                    Debug.Log("Finished shift: " + i);
                }

                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability3_Popup");
            }



            // Both spaces are resized because a flip changes the count on both sides.
            if (DevilHeroIndex < 6)
            {
                LeanTween.cancel(DevilSpace);
                LeanTween.size(DevilSpace.GetComponent<RectTransform>(), new Vector2(240 + (220 * (DevilHeroIndex + 1)), DevilSpace.GetComponent<RectTransform>().sizeDelta.y), 0.5f).setEaseOutExpo();
            }

            if (GodHeroIndex < 6)
            {
                LeanTween.cancel(GodSpace);
                LeanTween.size(GodSpace.GetComponent<RectTransform>(), new Vector2(240 + (220 * (GodHeroIndex + 1)), GodSpace.GetComponent<RectTransform>().sizeDelta.y), 0.5f).setEaseOutExpo();
            }
        }
        else
        {
            Debug.LogWarning("Trying to flip a hero that hasn't been added to the mat yet.");
        }
    }

    /// <summary>
    /// Called from hero stage when unsummoning.  Routes a hero to an off cooldown slot.
    /// </summary>
    public void Unsummon_Hero(MainMenuHeroScoll.Heroes hero, bool displayLimitPopup)
    {
        //Remove from the post hero
        Post_Hero.me.RemovePostHero((int)hero);

        //Handle route to proper side
        bool currentSide = false;
        // The side is read before Remove_Hero drops the hero from its list, because
        // MoveToOffCooldown needs it.
        if (GodHeroes.Contains(hero))
        {
            currentSide = true;
        }

        // A flip-locked hero on cooldown is moved to off cooldown on its current side. An ordinary
        // cooldown is set to -1 so the manager stops tracking it. A hero with no cooldown is left
        // alone.
        if (Get_Hero(hero).cooldownFlipLock)
        {
            if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
            {
                Trial_Cooldown_Manager.instance.MoveToOffCooldown((int)hero, currentSide);
            }
        }
        else if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
        {
            //This is a hero that was on normal cooldown, must be reset to remove it from the cooldown manager
            Trial_Cooldown_Manager.instance.SetCooldown((int)hero, -1);
        }
        


        //Finally remove it
        Remove_Hero(hero);

        // The limit popup appears only when the caller passes true.
        if (displayLimitPopup)
        {
            Debug.LogWarning("Only 7 Heroes can be summoned to a given side, returning to store.");
            Hero_Stage.me.Display_Popup("POPUP_SUMMON_LIMIT_RETURN", true);
        }
    }

    public void Remove_Hero(MainMenuHeroScoll.Heroes hero)
    {
        // Removing a hero that is not on the mat only logs a warning.
        if (HeroCardObjects.ContainsKey(hero))
        {
            bool currentSide = false;

            if (GodHeroes.Contains(hero))
            {
                currentSide = true;
            }

            GameObject heroObj = HeroCardObjects[hero];

            if (currentSide)
            {
                // Removing a hero frees a slot, so the side's limit flag clears. Its summon button
                // stays hidden until Enable_Summon is called again.
                godHeroSummonLimited = false;

                int index = GodHeroes.IndexOf(hero);

                GodHeroes.Remove(hero);
                // The hero leaves HeroCardObjects before the shift, so the loop touches only the
                // cards that stay. heroObj was read above, so it can still be animated out.
                HeroCardObjects.Remove(hero);

                GodHeroIndex--;


                //Shift other yucky cards forward
                for (int i = GodHeroes.Count - 1; i >= index; i--)
                {
                    // Closes the gap the same way Flip_Hero does, moving each later card back one
                    // slot.
                    Move_Card(HeroCardObjects[GodHeroes[i]], GodHeroLocatorParent.transform.GetChild(i).gameObject, 0.5f, false);
                    HeroCardObjects[GodHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>().Deselect_Anim();
                }

            }
            else
            {
                devilHeroSummonLimited = false;

                int index = DevilHeroes.IndexOf(hero);

                DevilHeroes.Remove(hero);
                HeroCardObjects.Remove(hero);

                DevilHeroIndex--;


                //Shift other yucky cards forward
                for (int i = DevilHeroes.Count - 1; i >= index; i--)
                {
                    Move_Card(HeroCardObjects[DevilHeroes[i]], DevilHeroLocatorParent.transform.GetChild(i).gameObject, 0.5f, false);
                    HeroCardObjects[DevilHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>().Deselect_Anim();
                }
            }

            //Animate unsummon
            LeanTween.cancel(heroObj);
            // The card grows to 1.2 scale and fades out over 0.5 s, and it is destroyed when the
            // scale tween finishes.
            LeanTween.scale(heroObj, new Vector3(1.2f, 1.2f, 1), 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
            LeanTween.alphaCanvas(heroObj.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

            // Both spaces are recomputed from the current indices, though only one side changed.
            if (DevilHeroIndex < 6)
            {
                LeanTween.cancel(DevilSpace);
                LeanTween.size(DevilSpace.GetComponent<RectTransform>(), new Vector2(240 + (220 * (DevilHeroIndex + 1)), DevilSpace.GetComponent<RectTransform>().sizeDelta.y), 0.5f).setEaseOutExpo();
            }

            if (GodHeroIndex < 6)
            {
                LeanTween.cancel(GodSpace);
                LeanTween.size(GodSpace.GetComponent<RectTransform>(), new Vector2(240 + (220 * (GodHeroIndex + 1)), GodSpace.GetComponent<RectTransform>().sizeDelta.y), 0.5f).setEaseOutExpo();
            }

        }
        else
        {
            Debug.LogWarning("Trying to remove a hero that hasn't been added to the mat yet.");
        }
    }

    public UI_Mat_Card Get_Hero(MainMenuHeroScoll.Heroes hero)
    {
        // Looks the card up with GetComponentInChildren. A hero not on the mat logs an error and
        // yields null, so callers need to check the result.
        if (HeroCardObjects.ContainsKey(hero))
        {
            return HeroCardObjects[hero].GetComponentInChildren<UI_Mat_Card>();
        }
        else
        {
            Debug.LogError("Hero could not be found on mat. Hhero: " + hero.ToString() + " ID: " + (int)hero);
            return null;
        }
    }

    public int GetHeroCount(bool godSide)
    {
        // Counts come straight from the side lists, so each is between 0 and 7.
        if (godSide)
        {
            return GodHeroes.Count;
        }
        else
        {
            return DevilHeroes.Count;
        }
    }

    public MainMenuHeroScoll.Heroes[] GetSideHeroes(bool godSide)
    {
        // ToArray returns a copy, so callers cannot reorder or edit the side lists through it.
        if (godSide)
        {
            return GodHeroes.ToArray();
        }
        else
        {
            return DevilHeroes.ToArray();
        }
    }

    public int GetHeroEnergyCount(bool godSide)
    {
        // Sums the energy of each card on one side, skipping heroes without a card entry. An empty
        // side returns 0, and energies 2, 0 and 3 give 5.
        int total = 0;

        if (godSide)
        {
            for (int i = 0; i < GodHeroes.Count; i++)
            {
                if (HeroCardObjects.ContainsKey(GodHeroes[i]))
                {
                    total += HeroCardObjects[GodHeroes[i]].GetComponentInChildren<UI_Mat_Card>().energy;
                }
            }
        }
        else
        {
            for (int i = 0; i < DevilHeroes.Count; i++)
            {
                if (HeroCardObjects.ContainsKey(DevilHeroes[i]))
                {
                    total += HeroCardObjects[DevilHeroes[i]].GetComponentInChildren<UI_Mat_Card>().energy;
                }
            }
        }

        return total;
    }

    public void EnableHeroes(bool active)
    {
        // Applies to every card on both sides and records the state in heroesEnabled for Add_Hero
        // and Update.
        for (int i = 0; i < GodHeroes.Count; i++)
        {
            HeroCardObjects[GodHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>().active = active;
        }

        for (int i = 0; i < DevilHeroes.Count; i++)
        {
            HeroCardObjects[DevilHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>().active = active;
        }

        heroesEnabled = active;
    }

    /// <summary>
    /// called every time player ends turn, enemy ends turn, or when flipping a stone
    /// </summary>
    public void CheckCooldowns(bool godSide)
    {
        //Check heroes on god side
        for (int i = 0; i < GodHeroes.Count; i++)
        {
            UI_Mat_Card card = HeroCardObjects[GodHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>();
            // && binds tighter than ||. A card is processed when it is on cooldown and godSide is
            // true, or when it carries cooldownFlipCheck from a flip, whatever the side. A
            // cooldown at 0 or below is toggled off; a higher one ticks down.
            if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)GodHeroes[i]) && godSide || card.cooldownFlipCheck)
            {
                //Hero is on cooldown and it's your turn, or you just flipped the damn thing
                if (Trial_Cooldown_Manager.instance.GetCooldown((int)GodHeroes[i]) <= 0)
                {
                    card.ToggleCooldown();
                }
                else
                {
                    card.TickDownCooldown();
                }
            }
        }

        //Check heroes on devil side
        for (int i = 0; i < DevilHeroes.Count; i++)
        {
            UI_Mat_Card card = HeroCardObjects[DevilHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>();
            // Same test for the devil side, which is processed when godSide is false or the card
            // was just flipped.
            if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)DevilHeroes[i]) && !godSide || card.cooldownFlipCheck)
            {
                //Hero is on cooldown and it's your turn, or you just flipped the damn thing

                if (Trial_Cooldown_Manager.instance.GetCooldown((int)DevilHeroes[i]) <= 0)
                {
                    card.ToggleCooldown();
                }
                else
                {
                    card.TickDownCooldown();
                }
            }
        }

        //Tick down heros on off cooldown
        Trial_Cooldown_Manager.instance.TickOffCooldowns(godSide);
    }

    public void SnapshotHeroEnergy()
    {
        //Check heroes on god side
        for (int i = 0; i < GodHeroes.Count; i++)
        {
            // Each on-mat hero's entry, keyed by its int value, is overwritten with the card's
            // current energy. Entries for heroes no longer on the mat are kept.
            UI_Mat_Card card = HeroCardObjects[GodHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>();

            int energy = card.energy;

            if (heroSnapShot.ContainsKey((int)GodHeroes[i]))
            {
                heroSnapShot[(int)GodHeroes[i]] = energy;
            }
            else
            {
                heroSnapShot.Add((int)GodHeroes[i], energy);
            }
        }

        //Check heroes on devil side
        for (int i = 0; i < DevilHeroes.Count; i++)
        {
            UI_Mat_Card card = HeroCardObjects[DevilHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>();
            
            int energy = card.energy;

            if (heroSnapShot.ContainsKey((int)DevilHeroes[i]))
            {
                heroSnapShot[(int)DevilHeroes[i]] = energy;
            }
            else
            {
                heroSnapShot.Add((int)DevilHeroes[i], energy);
            }
        }
    }

    public void ClearCooldownFlipCheck()
    {
        //Check heroes on god side
        for (int i = 0; i < GodHeroes.Count; i++)
        {
            // Clears every card's flip flag, so later CheckCooldowns calls again handle only the
            // cards whose side matches the turn.
            UI_Mat_Card card = HeroCardObjects[GodHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>();
            if (card.cooldownFlipCheck)
            {
                card.cooldownFlipCheck = false;
            }
        }

        //Check heroes on devil side
        for (int i = 0; i < DevilHeroes.Count; i++)
        {
            UI_Mat_Card card = HeroCardObjects[DevilHeroes[i]].transform.GetChild(1).GetComponent<UI_Mat_Card>();
            if (card.cooldownFlipCheck)
            {
                card.cooldownFlipCheck = false;
            }
        }
    }

    /// <summary>
    /// Maps a hero's int value to its energy. SnapshotHeroEnergy fills it, and this class only adds
    /// or overwrites entries, never removes them.
    /// </summary>
    public Dictionary<int, int> heroSnapShot = new Dictionary<int, int>();

    public void DeactivateCooldown(MainMenuHeroScoll.Heroes hero)
    {
        if (HeroCardObjects.ContainsKey(hero))
        {
            UI_Mat_Card card = HeroCardObjects[hero].transform.GetChild(1).GetComponent<UI_Mat_Card>();

            // ToggleCooldown switches the card's state either way, so it is called only when the
            // manager's state is the opposite of the one wanted. Otherwise the method logs and
            // leaves the card as it is.
            if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
            {
                card.ToggleCooldown();
                return;
            }
            else
            {
                Debug.LogWarning("Tried to deactivate the cooldown on a Hero who already is not in cooldown: " + hero);
            }
        }
        else
        {
            Debug.LogError("Tried to deactivate the cooldown on a Hero who is not on the Mat: " + hero);
        }
    }

    public void ActivateCooldown(MainMenuHeroScoll.Heroes hero)
    {
        if (HeroCardObjects.ContainsKey(hero))
        {

            UI_Mat_Card card = HeroCardObjects[hero].transform.GetChild(1).GetComponent<UI_Mat_Card>();
            // Mirror check: toggles only when the hero is not yet on cooldown.
            if (!Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
            {
                card.ToggleCooldown();

                return;
            }
            else
            {
                Debug.LogWarning("Tried to activate the cooldown on a Hero who already is in cooldown: " + hero);
            }
        }
        else
        {
            Debug.LogError("Tried to activate the cooldown on a Hero who is not on the Mat: " + hero);
        }
    }

    #endregion

    #region General Functions

    /// <summary>
    /// Ids of the running alpha tween on each summon button, or -1 when none has started. The old
    /// tween is cancelled before each new fade so two fades never pull one button's alpha in
    /// opposite directions.
    /// </summary>
    private int godButtonTween = -1;
    private int devilButtonTween = -1;

    public void Enable_Summon(bool side)
    {
        if (side)
        {
            // A limited side never gets its button shown. The call hides it and returns, and the
            // other side's button stays as it is.
            if (godHeroSummonLimited)
            {
                Disable_Summon(side);

                return;
            }

            if(godButtonTween != -1)
            {
                LeanTween.cancel(godButtonTween);
            }

            // Showing one side's button hides the other's, fading it out and disabling both its
            // Button and its UI_Mat_Summon_Button while it is invisible.
            godButtonTween = LeanTween.alphaCanvas(godSummonButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().id;
            godSummonButton.GetComponent<Button>().enabled = true;
            godSummonButton.GetComponent<UI_Mat_Summon_Button>().enabled = true;

            if (devilButtonTween != -1)
            {
                LeanTween.cancel(devilButtonTween);
            }

            devilButtonTween = LeanTween.alphaCanvas(devilSummonButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().id;
            devilSummonButton.GetComponent<Button>().enabled = false;
            devilSummonButton.GetComponent<UI_Mat_Summon_Button>().enabled = false;
        }
        else
        {
            if (devilHeroSummonLimited)
            {
                Disable_Summon(side);

                return;
            }

            if (godButtonTween != -1)
            {
                LeanTween.cancel(godButtonTween);
            }

            godButtonTween = LeanTween.alphaCanvas(godSummonButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().id;
            godSummonButton.GetComponent<Button>().enabled = false;
            godSummonButton.GetComponent<UI_Mat_Summon_Button>().enabled = false;

            if (devilButtonTween != -1)
            {
                LeanTween.cancel(devilButtonTween);
            }

            devilButtonTween = LeanTween.alphaCanvas(devilSummonButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().id;
            devilSummonButton.GetComponent<Button>().enabled = true;
            devilSummonButton.GetComponent<UI_Mat_Summon_Button>().enabled = true;
        }
    }

    public void Disable_Summon(bool side)
    {
        // Hides only the given side's button and leaves the other untouched.
        if (side)
        {
            if (godButtonTween != -1)
            {
                LeanTween.cancel(godButtonTween);
            }

            godButtonTween = LeanTween.alphaCanvas(godSummonButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().id;
            godSummonButton.GetComponent<Button>().enabled = false;
            godSummonButton.GetComponent<UI_Mat_Summon_Button>().enabled = false;
        }
        else
        {
            if (devilButtonTween != -1)
            {
                LeanTween.cancel(devilButtonTween);
            }

            devilButtonTween = LeanTween.alphaCanvas(devilSummonButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().id;
            devilSummonButton.GetComponent<Button>().enabled = false;
            devilSummonButton.GetComponent<UI_Mat_Summon_Button>().enabled = false;

        }
    }

    public List<MainMenuHeroScoll.Heroes> Get_Unsummoned_Heroes()
    {
        // Returns every enum value whose int is absent from the shared summon list, in enum order.
        // The list is empty when every hero is summoned.
        MainMenuHeroScoll.Heroes[] allHeroes = (MainMenuHeroScoll.Heroes[])System.Enum.GetValues(typeof(MainMenuHeroScoll.Heroes));
        List<MainMenuHeroScoll.Heroes> temp = new List<MainMenuHeroScoll.Heroes>();

        for (int i = 0; i < allHeroes.Length; i++)
        {
            if (!summonedHeros.value.Contains((int)allHeroes[i]))
            {
                temp.Add(allHeroes[i]);
            }    
        }

        return temp;
    }

    public void Open_Summon_Menu(bool side)
    {
        // When Get_Menu yields null, only a warning is logged.
        GameObject summonMenu = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon);
        if (summonMenu != null)
        {
            MainMenuHeroScoll.Heroes[] allHeroes = (MainMenuHeroScoll.Heroes[])System.Enum.GetValues(typeof(MainMenuHeroScoll.Heroes));
            List<MainMenuHeroScoll.Heroes> temp = new List<MainMenuHeroScoll.Heroes>();
            List<int> tempInt = new List<int>();

            // Builds the same unsummoned set as Get_Unsummoned_Heroes, but as parallel enum and
            // int lists that Show_Menu takes together.
            for (int i = 0; i < allHeroes.Length; i++)
            {
                if (!summonedHeros.value.Contains((int)allHeroes[i]))
                {
                    temp.Add(allHeroes[i]);
                    tempInt.Add((int)allHeroes[i]);
                }
            }

            // The emptiness check goes through the mat menu's own UI_Trial_Mat rather than the
            // lists built above. With nothing left to summon, a notification is raised instead of
            // opening the menu.
            if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Unsummoned_Heroes().ToArray().Length != 0)
            {
                summonMenu.GetComponent<UI_Trial_Summon>().menuInteractable = true;
                summonMenu.GetComponent<UI_Trial_Summon>().Show_Menu(tempInt.ToArray(), temp.ToArray(), side);
            }
            else
            {
                NotificationMaster.instance.NewNotification(new NotificationMaster.notification(56, NotificationMaster.NotificationType.notice, -1f, () => {}, null));
                Debug.Log("no heros cant show summon");

            }


        }
        else
        {
            Debug.LogWarning("UI_Trial_Mat tried to open the Summon Menu when it's not active. Are the buttons active outside the hero stage? Or are you in the hero stage but the Summon Menu hasn't been updated yet?");
        }
    }

    void Move_Card(GameObject card, GameObject destinationLocator, float speed, bool destroy)
    {
        // Does nothing if either object is null. Any tween on the card is cancelled first,
        // including a delayedCall registered on it, so a newer move replaces an older one. The
        // card is also made fully opaque.
        if (card != null && destinationLocator != null)
        {
            LeanTween.cancel(card);
            card.GetComponent<CanvasGroup>().alpha = 1;
            // speed is the tween length in seconds, so a larger value means a slower move:
            // Draw_Deck_Card's 2 takes twice as long as Start_Deck's 1. When destroy is true, the
            // card is destroyed on arrival.
            LeanTween.move(card.GetComponent<RectTransform>(), destinationLocator.GetComponent<RectTransform>().anchoredPosition3D, speed).setEaseOutExpo().setDestroyOnComplete(destroy);
        }
    }

    async private void UpdateImageAsync(string sprite, Image img)
    {
        // With trial caching on, a cached sprite is assigned at once and no fade runs.
        if (Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite))
        {
            img.sprite = Resource_Master.imageCache[sprite];
            return;
        }
        
        // The load starts first. An image with no sprite is tinted black so nothing shows until
        // the sprite arrives.
        Task<Sprite> loadTask = Resource_Master.Get_Graphic(sprite);
        if (img.sprite == null)
        {
            img.color = Color.black;
        }

        // This is async void, so callers start the load and carry on, and loads for different
        // images can run at the same time.
        img.sprite = await loadTask;

        // After loading, the colour fades from black to white over 0.1 s, even when the image
        // already had a sprite and was never tinted.
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) => {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
    #endregion
}
