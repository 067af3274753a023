/*
 * Drives a horizontal carousel of hero cards: during a trial, players pick a hero to summon and
 * put energy on it, and in the deck screen the same carousel picks an unlocked hero. Show_Menu
 * builds up to five cards into the five locator slots (0 to 4, slot 2 being the selected middle).
 * Two dictionaries keyed by hero ID, locators (slot) and cards (instance), describe what is on
 * screen, while startIndex..endIndex marks the visible window into the parallel
 * availableHeroIDs/availableHeroes arrays. Shuffle_Left and Shuffle_Right slide that window one
 * slot per step, then Highlight_Middle_Card refreshes the selection, tooltip and energy display.
 * Energy placed per hero lives in Placed_Energy records, and the cost left is the hero's summon
 * cost minus their total, so SetSummonCosts must have filled summonCostList before any card shows
 * a cost. Update turns buttons, keys and mouse drags into shuffles.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Threading.Tasks;

/// <summary>
/// Show_Menu must have built locators and cards before Shuffle_*, Highlight_Middle_Card,
/// Check_Direction_Button_States or Jump_To_Hero run, since they index both dictionaries directly
/// and would throw on a missing hero ID.
/// </summary>
public class UI_Trial_Summon : MonoBehaviour
{
    [Header("Game Objects")]
    [SerializeField] private GameObject AnimationParent;
    [SerializeField] private GameObject Background;
    [SerializeField] private Button LeftButton;
    [SerializeField] private Button RightButton;
    [SerializeField] private GameObject cardRef;
    [SerializeField] private GameObject locatorParent;
    [SerializeField] private GameObject cardParent;
    [SerializeField] private GameObject toolTip;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private PlayerSaveObj playerSave;

    /// <summary>
    /// Hero ID to the energy each player has placed on that hero. It is created lazily and never
    /// cleared by hiding the menu, so placed energy survives a hide and reshow.
    /// </summary>
    private Dictionary<int, Placed_Energy> HeroEnergy;
    /// <summary>
    /// Base cost shared by every hero; SetSummonCosts adds each hero's stage extra cost on top of
    /// it.
    /// </summary>
    public int summonCost;
    /// <summary>
    /// Hero ID to full summon cost, rebuilt by SetSummonCosts; looking up an ID missing from it
    /// throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, int> summonCostList;
    /// <summary>
    /// Hero ID to locator slot index (0 to 4) for each visible card; slot 2 is the middle, selected
    /// position.
    /// </summary>
    private Dictionary<int, int> locators;
    /// <summary>
    /// Hero ID to the card instance currently on screen; the keys always match those of locators.
    /// </summary>
    public Dictionary<int, GameObject> cards = new Dictionary<int, GameObject>();
    /// <summary>
    /// Parallel to availableHeroes. In trial mode the entries are hero enum values; in deck mode
    /// they are the running numbers 1..n from Show_Menu_Deck.
    /// </summary>
    private int[] availableHeroIDs;
    private MainMenuHeroScoll.Heroes[] availableHeroes;

    /// <summary>
    /// Inclusive range of indices into availableHeroIDs whose cards are on screen.
    /// </summary>
    private int startIndex;
    private int endIndex;

    /// <summary>
    /// ID of the card in slot 2, set whenever Highlight_Middle_Card or the deck refresh methods
    /// find it.
    /// </summary>
    int SelectedCardID;
    /// <summary>
    /// Toggled by every card entry or exit, so successive cards slide in from above and below in
    /// turn.
    /// </summary>
    bool enterDirection = false;
    public bool menuVisible = false;
    public bool menuInteractable = false;
    /// <summary>
    /// Horizontal mouse travel, in pixels, a press must exceed before it counts as a drag.
    /// </summary>
    float deadZome = 50;
    /// <summary>
    /// Set only by Show_Menu_Deck and never reset; it turns off costs, the energy display, the
    /// tooltip and closing with cancel.
    /// </summary>
    bool isDeck;
    /// <summary>
    /// Chooses the god or devil border and whether the odd or even artwork variation is loaded.
    /// </summary>
    bool currentSide;
    /// <summary>
    /// Deck panel told about each new middle card; assigned only in deck mode.
    /// </summary>
    UI_Deck_Hero_Panel parent;

    //References
    [SerializeField] Int_Reference DataBaseId;
    [SerializeField] PlayerList_Reference PlayersInGame;
    [SerializeField] PlayerInfo currentPlayer;

    //Drag state
    bool checkDrag;
    bool isDragging;
    Vector3 dragStartPos;
    Vector3 dragDifference;
    Vector3 lastPosition;
    /// <summary>
    /// Counts the shuffles made in the current drag direction; the travel needed for the next
    /// shuffle is 200 or 250 pixels times this value.
    /// </summary>
    int dragMultiplier;
    bool currentDragDirection;
    bool previousDragDirection;
    /// <summary>
    /// Horizontal travel built up since the last shuffle, used to nudge the whole card row along
    /// with the drag.
    /// </summary>
    float dragCardOffset;
    #region System_Functions

    /// <summary>
    /// Pulls shared save data and scriptable references from the data library before Init_Menu
    /// reads them.
    /// </summary>
    void Awake()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        summonCostList = new Dictionary<int, int>();
        Init_Menu();
    }

    /// <summary>
    /// Reads the unsummoned heroes from the mat menu and finds the local player. The try block
    /// turns any failure, such as running outside a trial where the manager or mat menu is absent,
    /// into a log line, leaving availableHeroes and currentPlayer unset.
    /// </summary>
    public void Init_Menu()
    {
        //Get which hero's have already been summoned and which can be summoned and have no energy on them. The mat should always be aware of the current trial instance.
        try
        {
            Debug.Log("Summon Heros: " + UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Unsummoned_Heroes().ToArray().Length);
            availableHeroes = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Unsummoned_Heroes().ToArray();
            List<int> numval = new List<int>();
            foreach (MainMenuHeroScoll.Heroes hero in availableHeroes)
            {
                numval.Add((int)hero);
            }
            availableHeroIDs = numval.ToArray();

            if (HeroEnergy == null) HeroEnergy = new Dictionary<int, Placed_Energy>();
            // The local player is the entry whose id string equals DataBaseId; if several match,
            // the last one wins.
            foreach(PlayerInfo p in PlayersInGame.value)
            {
                if(p.id == DataBaseId.value.ToString())
                {
                    currentPlayer = p;
                }
            }
        }
        catch (System.Exception)
        {
            Debug.Log("Not in trial, fix later");
        }
    }

    /// <summary>
    /// Builds each hero's full cost as summonCost plus the extraCost of every Hero_Stage entry with
    /// a matching heroId. Example: summonCost 3 and one matching entry with extraCost 2 gives 5. It
    /// reads the availableHeroes field as it stands, which in Show_Menu is before the passed
    /// heroPairs are stored; a repeated hero makes Add throw.
    /// </summary>
    public void SetSummonCosts()
    {
        if (!isDeck)
        {
            summonCostList = new Dictionary<int, int>();

            for (int i = 0; i < availableHeroes.Length; i++)
            {
                int newNum = summonCost;
                if (!isDeck)
                {
                    for (int h = 0; h < Hero_Stage.me.heros.value.Count; h++)
                    {
                        if (Hero_Stage.me.heros.value[h].heroId == (int)availableHeroes[i])//find the hero that matches the heroID in panel options
                        {
                            //apply the cost
                            newNum += Hero_Stage.me.heros.value[h].extraCost;
                        }
                    }
                }

                summonCostList.Add((int)availableHeroes[i], newNum);
            }

            // An empty list here means no heroes were available, so every later cost lookup would
            // throw.
            if (summonCostList.Count == 0)
            {
                Debug.LogError("Summon menu could not initalise hero summon costs.");
            }
        }
    }

    /// <summary>
    /// heroIDs and heroPairs are parallel arrays: the first gives card keys, the second the hero
    /// shown. side picks the god or devil presentation for every card built here.
    /// </summary>
    public void Show_Menu(int[] availableHeroIDs, MainMenuHeroScoll.Heroes[] heroPairs, bool side)
    {
        //Only allow players to show the menu if they have available heroes to summon.

        //Update local player save info
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        // In trial mode, when no hero is left to summon, it posts a notification and returns
        // before any state changes.
        if (!isDeck && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Unsummoned_Heroes().ToArray().Length == 0)
        {
            Debug.Log("no heros to summon");
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(56, NotificationMaster.NotificationType.notice, -1f, () => { }, null));
            return;
        }
        SetSummonCosts();

        // Turns the raycaster on so the cards can receive clicks; Hide_Menu turns it back off.
        base.gameObject.GetComponent<GraphicRaycaster>().enabled = true;
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        if (HeroEnergy == null) HeroEnergy = new Dictionary<int, Placed_Energy>();

        // A menu that is not interactable stops here, after the raycaster is enabled and costs are
        // set, but before any card is built.
        if (!menuInteractable)
        {
            return;
        }

        // Cards still on screen are faded out and replaced. Otherwise, on first show or after
        // Hide_Cards has cleared locators, the panel plays its entry animation.
        if (locators != null)
        {
            if (locators.Count != 0)
            {
                Hide_Cards();
            }
            else
            {
                LeanTween.cancel(AnimationParent);
                LeanTween.cancel(Background);

                AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
                AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);

                LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
                LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
                LeanTween.rotateX(Background, 0, 1f).setEaseOutExpo();
            }
        }
        else
        {
            LeanTween.cancel(AnimationParent);
            LeanTween.cancel(Background);

            AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
            AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);

            LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
            LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
            LeanTween.rotateX(Background, 0, 1f).setEaseOutExpo();
        }

        // New dictionaries for the new cards; the old instances are already fading out and are
        // destroyed by their tweens.
        locators = new Dictionary<int, int>();
        cards = new Dictionary<int, GameObject>();
        this.availableHeroIDs = availableHeroIDs;
        this.availableHeroes = heroPairs;

        // The window starts at the first hero, so heroes 0 to 4 fill slots 0 to 4 and hero 2
        // starts in the middle.
        startIndex = 0;

        menuVisible = true;

        currentSide = side;

        // With startIndex at 0, i is both the index into the arrays and the locator slot.
        for (int i = 0; i < 5; i++)
        {
            if (i < availableHeroIDs.Length)
            {
                GameObject newCard = Instantiate(cardRef);
                newCard.GetComponent<UI_Trial_Summon_Card>().Init(availableHeroIDs[i], this, isDeck);
                if (!isDeck)
                {
                    newCard.GetComponent<UI_Trial_Summon_Card>().UpdateEnergyLeft(GetCostLeft(availableHeroIDs[i]), false);
                }
                newCard.transform.SetParent(cardParent.transform, false);
                newCard.GetComponent<RectTransform>().anchoredPosition = locatorParent.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition;


                // Artwork loads in a coroutine, so the card appears first and gets its images a
                // few frames later.
                StartCoroutine(SetCardArtwork(newCard, i, -1, false));

                newCard.SetActive(true);

                //Card appearing animation
                if (!enterDirection)
                {
                    enterDirection = true;
                    Vector3 pos = newCard.GetComponent<RectTransform>().anchoredPosition;
                    newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y + 460f, pos.z);
                    LeanTween.cancel(newCard);
                    LeanTween.move(newCard.GetComponent<RectTransform>(), pos, 1f).setEaseOutExpo();
                }
                else
                {
                    enterDirection = false;
                    Vector3 pos = newCard.GetComponent<RectTransform>().anchoredPosition;
                    newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y - 460f, pos.z);
                    LeanTween.cancel(newCard);
                    LeanTween.move(newCard.GetComponent<RectTransform>(), pos, 1f).setEaseOutExpo();
                }

                locators.Add(availableHeroIDs[i], i);
                cards.Add(availableHeroIDs[i], newCard);

                // After the loop endIndex is one less than the number of cards built, five at
                // most.
                endIndex = i;
            }
        }

        // With three or fewer heroes the first sits in slot 0 and nothing is in the middle yet.
        // Example: three heroes in slots 0, 1, 2 move to 2, 3, 4 after two right shifts, so the
        // first hero is selected.
        if (availableHeroIDs.Length <= 3)
        {
            Shuffle_Right(2);
        }

        Check_Direction_Button_States();
        Highlight_Middle_Card();

        // Localised tooltip and title text go into children 7 and 8 of the first child, the same
        // objects Show_Menu_Deck hides.
        base.gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "MENU_SUMMON_TOOLTIP", base.transform.GetChild(0).GetChild(7).GetComponent<TextMeshProUGUI>(), false);

        base.gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "MENU_SUMMON_TITLE", base.transform.GetChild(0).GetChild(8).GetComponent<TextMeshProUGUI>(), false);
    }

    /// <summary>
    /// Fades the panel out over 0.5 seconds and removes the cards, but keeps the component, its
    /// costs and placed energy.
    /// </summary>
    public void Hide_Menu()
    {
        LeanTween.cancel(AnimationParent);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

        menuVisible = false;

        //Stop the card select screen from detecting clicks when it isn't visible.
        //This means the player can click the heros on the mat. 
        base.gameObject.GetComponent<GraphicRaycaster>().enabled = false;

        Hide_Cards();
    }

    /// <summary>
    /// When visible, the removal waits 0.5 seconds to match Hide_Menu's fade; otherwise the menu is
    /// removed at once.
    /// </summary>
    public void Destroy_Menu()
    {
        if (menuVisible)
        {
            Hide_Menu();
            LeanTween.delayedCall(base.gameObject, 0.5f, () =>
            {
                UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon);
            });
        }
        else
        {
            UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon);
        }
    }

    /// <summary>
    /// Each visible card fades over 0.3 seconds and LeanTween destroys it at the end. The
    /// dictionaries are cleared at once, so a following Show_Menu starts fresh, while startIndex
    /// and endIndex keep their old values.
    /// </summary>
    private void Hide_Cards()
    {
        // With no cards this also returns before hiding the tooltip.
        if (cards.Count == 0)
        {
            return;
        }

        for (int i = startIndex; i <= endIndex; i++)
        {
            GameObject card = cards[availableHeroIDs[i]];

            LeanTween.cancel(card);
            LeanTween.alphaCanvas(card.GetComponent<CanvasGroup>(), 0f, 0.3f).setDestroyOnComplete(true);
        }

        cards.Clear();
        locators.Clear();

        toolTip.GetComponent<UI_Trial_Tooltip>().Hide_Panel();
    }

    /// <summary>
    /// Hides the trial-only panel art, texts, tooltip and close button, then shows every hero the
    /// save has any skin for, using the running numbers 1..n as card IDs.
    /// </summary>
    public void Show_Menu_Deck(UI_Deck_Hero_Panel parent, bool side)
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        // display none
        base.transform.GetChild(0).GetChild(0).GetComponent<Image>().enabled = false;
        base.transform.GetChild(0).GetChild(1).GetComponent<Image>().enabled = false;
        base.transform.GetChild(0).GetChild(7).GetComponent<TextMeshProUGUI>().enabled = false;
        base.transform.GetChild(0).GetChild(8).GetComponent<TextMeshProUGUI>().enabled = false;
        toolTip.SetActive(false);
        closeButton.SetActive(false);
        Background.GetComponent<Image>().enabled = false;
        isDeck = true;
        this.parent = parent;

        MainMenuHeroScoll.Heroes[] allHeroes = (MainMenuHeroScoll.Heroes[])System.Enum.GetValues(typeof(MainMenuHeroScoll.Heroes));

        List<MainMenuHeroScoll.Heroes> heroPairs = new List<MainMenuHeroScoll.Heroes>();
        List<int> heroNumbers = new List<int>();

        int increment = 0;

        // The save must be initialised before its unlock lookups are used.
        if (!playerSave.hasInitalised)
        {
            playerSave.Init();
        }
        foreach (MainMenuHeroScoll.Heroes hero in allHeroes)
        {
            string heroname = Resource_Master.Get_Hero_Name(hero);
            heroname += "_0";
            // A hero whose base skin, suffix _0, is unlocked is always listed. Otherwise it is
            // listed only if some other skin index is unlocked.
            if (!playerSave.CheckUnlock(heroname))
            {
                ExpansionPackObject obj = Resource_Master.Get_Hero_Data(hero);
                int skinIndex = -1;
                // skinIndex ends as the highest unlocked index. Example: skins 1 and 3 unlocked
                // gives 3.
                for (int i = 0; i < obj.nameReferences.Count; i++)
                {
                    if (playerSave.CheckUnlock(Resource_Master.Get_Hero_Name(hero) + "_" + i.ToString()))
                    {
                        skinIndex = i;
                    }
                }
                if (skinIndex != -1)
                {
                    // When the save has no skin key recorded for this hero, the highest unlocked
                    // skin is added so artwork lookups can find one.
                    if(playerSave.GetHeroSkinUnlockKey(hero) == null)
                    {
                        playerSave.AddSkin("SKIN_"+Resource_Master.Get_Hero_Name(hero) + "_" + skinIndex.ToString());
                    }
                    heroPairs.Add(hero);
                    increment++;
                    heroNumbers.Add(increment);
                }
            }
            else
            {
                heroPairs.Add(hero);
                increment++;
                heroNumbers.Add(increment);
            }
        }

        // Fewer than three unlocked heroes is logged as a sign that the save was not initialised
        // properly.
        if (heroNumbers.Count < 3)
        {
            Debug.LogError("Something wrong with playerSave initalisation." + playerSave.unlocks.Count);
        }
        // Deck mode forces the menu interactable so Show_Menu does not return early.
        menuInteractable = true;
        Show_Menu(heroNumbers.ToArray(), heroPairs.ToArray(), side);
    }
    #endregion

    #region Card_Selection_GUI
    /// <summary>
    /// Each step moves every visible card one slot left and brings the next hero in on the right.
    /// Example: heroes 0 to 4 in slots 0 to 4; one step drops hero 0, moves 1 to 4 into slots 0 to
    /// 3, and creates hero 5 in slot 4.
    /// </summary>
    public void Shuffle_Left(int positions)
    {
        for (int i = 0; i < positions; i++)
        {
            //If middle card is already on the right side then there is no point shuffling any more.
            if (locators[availableHeroIDs[endIndex]] == 2)
            {
                break;
            }

            //make card dissapear if it is off to the left
            if (locators[availableHeroIDs[startIndex]] == 0)
            {
                GameObject card = cards[availableHeroIDs[startIndex]];
                LeanTween.cancel(card);

                //Card dissapearing animation
                Vector3 pos = card.GetComponent<RectTransform>().anchoredPosition;
                if (!enterDirection)
                {
                    enterDirection = true;
                    LeanTween.move(card.GetComponent<RectTransform>(), new Vector3(pos.x, pos.y + 460f, pos.z), 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
                }
                else
                {
                    enterDirection = false;
                    LeanTween.move(card.GetComponent<RectTransform>(), new Vector3(pos.x, pos.y - 480f, pos.z), 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
                }
                LeanTween.scale(card.GetComponent<RectTransform>(), new Vector3(0.8f, 0.8f, 1), 0.5f).setEaseOutExpo();


                // Removing the entries before moving startIndex keeps locators and cards matched
                // to the visible window.
                locators.Remove(availableHeroIDs[startIndex]);
                cards.Remove(availableHeroIDs[startIndex]);
                startIndex++;
            }

            for (int c = startIndex; c <= endIndex; c++)
            {
                GameObject card = cards[availableHeroIDs[c]];

                LeanTween.cancel(card);
                // The target is the locator child one below the card's current slot; the slot
                // number is lowered afterwards.
                LeanTween.move(card.GetComponent<RectTransform>(), locatorParent.transform.GetChild(locators[availableHeroIDs[c]] - 1).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
                LeanTween.scale(card.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

                locators[availableHeroIDs[c]] -= 1;
            }
            // A new card is created only while heroes remain beyond endIndex.
            if (endIndex + 1 < availableHeroIDs.Length)
            {

                //Make card appear if it does need to appear.
                GameObject newCard = Instantiate(cardRef);
                newCard.GetComponent<UI_Trial_Summon_Card>().Init(availableHeroIDs[endIndex + 1], this, isDeck);
                if (!isDeck)
                {
                    newCard.GetComponent<UI_Trial_Summon_Card>().UpdateEnergyLeft(GetCostLeft(availableHeroIDs[endIndex + 1]), false);
                }
                newCard.transform.SetParent(cardParent.transform, false);
                // Read after the loop above lowered the slots, so this is one past the current
                // last card, at most 4.
                int index = locators[availableHeroIDs[endIndex]] + 1;
                newCard.GetComponent<RectTransform>().anchoredPosition = locatorParent.transform.GetChild(index).GetComponent<RectTransform>().anchoredPosition;

                StartCoroutine(SetCardArtwork(newCard, endIndex + 1, -1, false));

                newCard.SetActive(true);

                //Card appearing animation
                Vector3 pos = newCard.GetComponent<RectTransform>().anchoredPosition;

                // Starts enlarged at 1.4 and shrinks to the 1.1 used by the other moving cards.
                newCard.GetComponent<RectTransform>().localScale = new Vector3(1.4f, 1.4f, 1);
                LeanTween.cancel(newCard);
                if (!enterDirection)
                {
                    enterDirection = true;
                    newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y + 460f, pos.z);

                }
                else
                {
                    enterDirection = false;
                    newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y - 480f, pos.z);

                }
                LeanTween.scale(newCard.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
                LeanTween.move(newCard.GetComponent<RectTransform>(), pos, 0.5f).setEaseOutExpo();
                endIndex++;
                locators.Add(availableHeroIDs[endIndex], index);
                cards.Add(availableHeroIDs[endIndex], newCard);
                // This toggle undoes the one just made, so the next step's outgoing card leaves in
                // the opposite vertical direction to this step's.
                enterDirection = !enterDirection;
            }
        }

        Check_Direction_Button_States();
        Highlight_Middle_Card();
    }

    /// <summary>
    /// Mirror of Shuffle_Left: each step moves every visible card one slot right and brings the
    /// previous hero in on the left. Steps stop once the first hero reaches slot 2.
    /// </summary>
    public void Shuffle_Right(int positions)
    {

        for (int i = 0; i < positions; i++)
        {
            //If middle card is already on the left side then there is no point shuffling any more.
            if (locators[availableHeroIDs[startIndex]] == 2)
            {
                break;
            }

            //make card dissapear if it is off to the right
            if (locators[availableHeroIDs[endIndex]] == 4)
            {
                GameObject card = cards[availableHeroIDs[endIndex]];
                LeanTween.cancel(card);

                //Card dissapearing animation
                Vector3 pos = card.GetComponent<RectTransform>().anchoredPosition;
                if (!enterDirection)
                {
                    enterDirection = true;
                    LeanTween.move(card.GetComponent<RectTransform>(), new Vector3(pos.x, pos.y + 460f, pos.z), 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
                }
                else
                {
                    enterDirection = false;
                    LeanTween.move(card.GetComponent<RectTransform>(), new Vector3(pos.x, pos.y - 480f, pos.z), 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
                }
                LeanTween.scale(card.GetComponent<RectTransform>(), new Vector3(0.8f, 0.8f, 1), 0.5f).setEaseOutExpo();

                locators.Remove(availableHeroIDs[endIndex]);
                cards.Remove(availableHeroIDs[endIndex]);
                endIndex--;
            }

            // Walks from right to left, raising each card's slot by one.
            for (int c = endIndex; c >= startIndex; c--)
            {
                GameObject card = cards[availableHeroIDs[c]];

                LeanTween.cancel(card);
                LeanTween.move(card.GetComponent<RectTransform>(), locatorParent.transform.GetChild(locators[availableHeroIDs[c]] + 1).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
                LeanTween.scale(card.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

                locators[availableHeroIDs[c]] += 1;
            }
            // A card is added only when there are earlier heroes; its slot is one below the
            // current first card, which is at least 1 after the loop.
            if (startIndex > 0)
            {
                //Make card appear if it does need to appear.
                GameObject newCard = Instantiate(cardRef);
                newCard.GetComponent<UI_Trial_Summon_Card>().Init(availableHeroIDs[startIndex - 1], this, isDeck);
                if (!isDeck)
                {
                    newCard.GetComponent<UI_Trial_Summon_Card>().UpdateEnergyLeft(GetCostLeft(availableHeroIDs[startIndex - 1]), false);
                }
                newCard.transform.SetParent(cardParent.transform, false);
                int index = locators[availableHeroIDs[startIndex]] - 1;
                newCard.GetComponent<RectTransform>().anchoredPosition = locatorParent.transform.GetChild(index).GetComponent<RectTransform>().anchoredPosition;

                StartCoroutine(SetCardArtwork(newCard, startIndex - 1, -1, false));

                // Starts shrunk at 0.8 and grows to 1.1 as it eases in.
                newCard.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 1);

                newCard.SetActive(true);

                //Card appearing animation
                Vector3 pos = newCard.GetComponent<RectTransform>().anchoredPosition;
                LeanTween.cancel(newCard);
                if (!enterDirection)
                {
                    enterDirection = true;
                    newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y + 460f, pos.z);
                }
                else
                {
                    enterDirection = false;
                    newCard.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y - 480f, pos.z);
                }
                LeanTween.scale(newCard.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
                LeanTween.move(newCard.GetComponent<RectTransform>(), pos, 0.5f).setEaseOutExpo();
                startIndex--;
                locators.Add(availableHeroIDs[startIndex], index);
                cards.Add(availableHeroIDs[startIndex], newCard);
                // This toggle undoes the one just made, matching Shuffle_Left.
                enterDirection = !enterDirection;
            }

        }

        Check_Direction_Button_States();
        Highlight_Middle_Card();
    }
    /// <summary>
    /// Flips the side and reloads every visible card's artwork with the crossfade, so borders and
    /// variations switch together.
    /// </summary>
    public void Deck_Change_Side()
    {
        currentSide = !currentSide;
        GameObject card = null;
        for (int c = startIndex; c <= endIndex; c++)
        {
            card = cards[availableHeroIDs[c]];
            SelectedCardID = availableHeroIDs[c];
            StartCoroutine(SetCardArtwork(card, c, -1, true));
        }
    }
    /// <summary>
    /// Reloads only the card in slot 2, with the crossfade.
    /// </summary>
    public void Deck_Update_Middle_Card()
    {
        GameObject card = null;
        for (int c = startIndex; c <= endIndex; c++)
        {
            if (locators[availableHeroIDs[c]] == 2)
            {
                card = cards[availableHeroIDs[c]];
                SelectedCardID = availableHeroIDs[c];
                StartCoroutine(SetCardArtwork(card, c, -1, true));
            }
        }
    }
    /// <summary>
    /// Sets a card's hero image (child 3/0) and border (child 3/1). cardIndex indexes
    /// availableHeroes, not the locator slot. A variation of -1 reads the hero's recorded skin key;
    /// any other value is used as the skin number.
    /// </summary>
    IEnumerator SetCardArtwork(GameObject card, int cardIndex, int variation, bool animate)
    {
        // In deck mode, a hero whose base skin is locked is listed only through another skin, so
        // the card also shows the not-found overlay.
        if (isDeck && !playerSave.CheckUnlock(Resource_Master.Get_Hero_Name(availableHeroes[cardIndex]) + "_0"))
        {
            card.transform.GetChild(3).GetChild(2).gameObject.SetActive(true);
            GetComponent<Text_Resrouces>().Get_String("TrialText", "SUMMON_HERO_NOT_FOUND", card.transform.GetChild(3).GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>(), false);

        }
        string[] skinUnlockKey = new string[] { "" };
        if (variation == -1)
        {
            // The key is split on underscores and its last piece is taken as the skin number. With
            // no recorded key the result is null and variationIndex stays 1.
            skinUnlockKey = playerSave.GetHeroSkinUnlockKey(availableHeroes[cardIndex])?.Split('_');
        }
        else
        {
            skinUnlockKey[0] = variation.ToString();
        }
        int variationIndex = 1;
        if (skinUnlockKey != null)
        {
            // Parsing with en-US culture keeps the digits readable regardless of device locale; a
            // last piece that is not an integer throws.
            variationIndex = int.Parse(skinUnlockKey[skinUnlockKey.Length - 1], new System.Globalization.CultureInfo("en-US"));
            // Skin n maps to file variation (n+1)*2, one less on the god side. Example: skin 2
            // gives 6, or 5 when currentSide is true.
            variationIndex++;
            variationIndex *= 2;
            if (currentSide)
            {
                variationIndex--;
            }
        }
        // Copies of the current images are made and removed after 0.3 seconds, while the card's
        // own images restart at scale 1.2 and alpha 0 and ease to 0.95 and alpha 1 over the same
        // time.
        if (animate)
        {
            var oldHero = Instantiate(card.transform.GetChild(3).GetChild(0).gameObject);
            var oldBorder = Instantiate(card.transform.GetChild(3).GetChild(1).gameObject);
            oldBorder.transform.SetAsFirstSibling();
            oldHero.transform.SetAsFirstSibling();

            LeanTween.cancel(card.transform.GetChild(3).GetChild(0).gameObject);
            LeanTween.cancel(card.transform.GetChild(3).GetChild(1).gameObject);
            card.transform.GetChild(3).GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);
            card.transform.GetChild(3).GetChild(1).GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);

            card.transform.GetChild(3).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;
            card.transform.GetChild(3).GetChild(1).GetComponent<CanvasGroup>().alpha = 0;
            LeanTween.alphaCanvas(card.transform.GetChild(3).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
            LeanTween.alphaCanvas(card.transform.GetChild(3).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
            LeanTween.scale(card.transform.GetChild(3).GetChild(0).GetComponent<RectTransform>(), new Vector3(0.95f, 0.95f, 1), 0.3f).setEaseOutExpo();
            LeanTween.scale(card.transform.GetChild(3).GetChild(1).GetComponent<RectTransform>(), new Vector3(0.95f, 0.95f, 1), 0.3f).setEaseOutExpo();

            LeanTween.delayedCall(oldHero, 0.3f, () =>
            {
                Destroy(oldHero);
            });
            LeanTween.delayedCall(oldBorder, 0.3f, () =>
            {
                Destroy(oldBorder);
            });
        }

        int frameCount = 0;
        // All three images, the hero art and both borders, must be cached for the instant path;
        // otherwise both images are loaded.
        if (Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(Resource_Master.Get_Hero_File(availableHeroes[cardIndex], variationIndex)) && Resource_Master.imageCache.ContainsKey(Resource_Master.Get_Card_File(Resource_Master.CardType.heroGod)) && Resource_Master.imageCache.ContainsKey(Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil)))
        {
            if (currentSide)
            {
                card.transform.GetChild(3).GetChild(1).GetComponent<Image>().sprite = Resource_Master.imageCache[Resource_Master.Get_Card_File(Resource_Master.CardType.heroGod)];
            }
            else
            {
                card.transform.GetChild(3).GetChild(1).GetComponent<Image>().sprite = Resource_Master.imageCache[Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil)];
            }
            card.transform.GetChild(3).GetChild(0).GetComponent<Image>().sprite = Resource_Master.imageCache[Resource_Master.Get_Hero_File(availableHeroes[cardIndex], variationIndex)];
            // Cached sprites are assigned at once with no fade, and the coroutine ends.
            yield break;

        }
        else
        {

            // The images are blackened while loading, then lerp from black to white once the
            // sprites arrive.
            card.transform.GetChild(3).GetChild(0).GetComponent<Image>().color = Color.black;
            card.transform.GetChild(3).GetChild(1).GetComponent<Image>().color = Color.black;

            Task<Sprite> hsp = Resource_Master.Get_Hero_Sprite(availableHeroes[cardIndex], variationIndex);

            Task<Sprite> hsb;

            if (currentSide)
            {
                hsb = Resource_Master.Get_Card_Border(Resource_Master.CardType.heroGod);
            }
            else
            {
                hsb = Resource_Master.Get_Card_Border(Resource_Master.CardType.heroDevil);
            }

            // Polls both tasks once per frame rather than blocking the main thread; if either
            // faults, reading Result below throws inside the coroutine.
            while (!hsp.IsCompleted || !hsb.IsCompleted)
            {

                frameCount++;
                yield return null;
            }
            card.transform.GetChild(3).GetChild(0).GetComponent<Image>().sprite = hsp.Result;
            card.transform.GetChild(3).GetChild(1).GetComponent<Image>().sprite = hsb.Result;

            LeanTween.value(card.transform.GetChild(3).GetChild(0).gameObject, 0, 1, 0.2f).setOnUpdate((float val) =>
            {
                card.transform.GetChild(3).GetChild(0).GetComponent<Image>().color = Color.Lerp(Color.black, Color.white, val);

            }).setEaseOutExpo();

            LeanTween.value(card.transform.GetChild(3).GetChild(1).gameObject, 0, 1, 0.2f).setOnUpdate((float val) =>
            {
                card.transform.GetChild(3).GetChild(1).GetComponent<Image>().color = Color.Lerp(Color.black, Color.white, val);

            }).setEaseOutExpo();
        }
    }

    /// <summary>
    /// Same cache-or-load approach for a single Image by graphic name. Blackening only an empty
    /// image leaves any existing sprite showing until the new one arrives, after which it fades in
    /// from black over 0.1 seconds. As an async void method, its exceptions do not reach any
    /// caller.
    /// </summary>
    async void UpdateImageAsync(string sprite, Image img)
    {
        if (Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite))
        {
            img.sprite = Resource_Master.imageCache[sprite];
        }
        else
        {
            Task<Sprite> sp = Resource_Master.Get_Graphic(sprite);


            if (img.sprite == null)
            {
                img.color = Color.black;
            }

            img.sprite = await sp;

            LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
            {
                img.color = Color.Lerp(Color.black, Color.white, val);

            }).setEaseOutExpo();
        }

    }
    /// <summary>
    /// Selects the card in slot 2 and resets every other visible card. Deselected cards return to
    /// scale 1 with child 0 hidden; in trial mode child 1 slides and fades out and their energy
    /// left is refreshed. The middle card grows to 1.1, its child 0 shows, and in trial mode its
    /// energy panel appears and the tooltip opens.
    /// </summary>
    private void Highlight_Middle_Card()
    {
        GameObject card = null;
        int cardIndex = 0;
        for (int c = startIndex; c <= endIndex; c++)
        {
            if (locators[availableHeroIDs[c]] == 2)
            {
                card = cards[availableHeroIDs[c]];
                SelectedCardID = availableHeroIDs[c];
                cardIndex = c;

                // In deck mode the parent panel opens for the middle hero at once.
                if (isDeck)
                {
                    string[] skinUnlockKey = playerSave.GetHeroSkinUnlockKey(availableHeroes[c]).Split('_');
                    int variation = 1;
                    if (skinUnlockKey != null)
                    {
                        // The same skin-to-variation mapping as SetCardArtwork, but one is always
                        // subtracted, giving the odd index whatever currentSide is. Example: skin
                        // 0 gives 1.
                        variation = int.Parse(skinUnlockKey[skinUnlockKey.Length - 1], new System.Globalization.CultureInfo("en-US"));
                        variation++;
                        variation *= 2;
                        variation--;

                    }
                    parent.OpenMenu(availableHeroes[c], currentSide, variation);

                }

            }
            else
            {
                GameObject deselectedCard = cards[availableHeroIDs[c]];

                LeanTween.cancel(deselectedCard.transform.GetChild(0).gameObject);
                if (!isDeck)
                {
                    LeanTween.cancel(deselectedCard.transform.GetChild(1).gameObject);
                    LeanTween.scale(deselectedCard.transform.GetChild(1).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                    LeanTween.moveY(deselectedCard.transform.GetChild(1).GetComponent<RectTransform>(), -250f, 0.2f).setEaseOutExpo();
                    LeanTween.alphaCanvas(deselectedCard.transform.GetChild(1).GetComponent<CanvasGroup>(), 0f, 0.3f).setEaseOutExpo();

                    deselectedCard.GetComponent<UI_Trial_Summon_Card>().UpdateEnergyLeft(GetCostLeft(availableHeroIDs[c]), false);
                }

                LeanTween.cancel(deselectedCard.transform.GetChild(3).gameObject);
                LeanTween.scale(deselectedCard.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                LeanTween.scale(deselectedCard.transform.GetChild(3).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(deselectedCard.transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.3f).setEaseOutExpo();

                deselectedCard.GetComponent<UI_Trial_Summon_Card>().Deselect();
            }
        }
        // A null card means no visible card is in slot 2, so nothing is selected.
        if (card != null)
        {
            LeanTween.cancel(card.transform.GetChild(0).gameObject);

            if (!isDeck)
            {
                LeanTween.cancel(card.transform.GetChild(1).gameObject);
                LeanTween.scale(card.transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
                LeanTween.moveY(card.transform.GetChild(1).GetComponent<RectTransform>(), -250f, 0.2f).setEaseOutExpo();
                LeanTween.alphaCanvas(card.transform.GetChild(1).GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();
            }
            LeanTween.cancel(card.transform.GetChild(3).gameObject);
            LeanTween.scale(card.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
            LeanTween.scale(card.transform.GetChild(3).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(card.transform.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();

            card.GetComponent<UI_Trial_Summon_Card>().MakeSelected();

            if (!isDeck)
            {
                Show_Tooltip(availableHeroes[cardIndex], SelectedCardID);
                card.GetComponent<UI_Trial_Summon_Card>().UpdateEnergyLeft(GetCostLeft(SelectedCardID), true);
            }
        }
        else
        {
            Debug.LogWarning("The middle card cannot be found, is the hero summoning menu in an invalid position?");
        }
    }

    /// <summary>
    /// Left is disabled once the first hero is in the middle and right once the last one is, since
    /// further shuffles in that direction would stop at once.
    /// </summary>
    private void Check_Direction_Button_States()
    {
        if (locators[availableHeroIDs[startIndex]] == 2)
        {
            LeftButton.interactable = false;
        }
        else
        {
            LeftButton.interactable = true;
        }
        if (locators[availableHeroIDs[endIndex]] == 2)
        {
            RightButton.interactable = false;
        }
        else
        {
            RightButton.interactable = true;
        }
    }

    /// <summary>
    /// The hero must be visible, or the locators lookup throws. A card in slot 4 shuffles left
    /// twice and one in slot 0 shuffles right twice, so the clicked hero ends in the middle.
    /// </summary>
    public void Jump_To_Hero(int heroID)
    {
        //Called from clicking the hero in the mat when you want to summon it.
        if (isDragging) return;//stop heros beign nuked by a mouse press while dragging in the select summon menu



        int index = locators[heroID];

        int shiftAmount = Math.Abs(index - 2);

        if (index > 2)
        {
            Shuffle_Left(shiftAmount);
        }
        else if (index < 2)
        {
            Shuffle_Right(shiftAmount);
        }
        else
        {
            Debug.LogWarning("Trying to jump to the middle hero. This means the hero most likely isn't able to be given energy while being in the selected position.");
        }
    }

    /// <summary>
    /// Energy left is the cost minus all placed energy. With the local player at zero energy the
    /// state is summonNoEnergy. Otherwise one left, or any less than the full cost while player ID
    /// 1 has energy on this hero, gives summonReady; a full cost gives summonAddEnergy. Example:
    /// cost 4 with 3 placed leaves 1, so summonReady.
    /// </summary>
    public void Show_Tooltip(MainMenuHeroScoll.Heroes hero, int heroID)
    {
        if (!menuVisible)
        {
            //Menu is not visible, no need to show tooltip
            return;
        }

        toolTip.GetComponent<UI_Trial_Tooltip>().Hide_Panel();

        //calculate how much energy the hero has left.
        int energyLeft = summonCostList[heroID];
        // A hero with no entry has had no energy placed, so the full cost remains.
        if (HeroEnergy.ContainsKey(heroID))
        {
            energyLeft = summonCostList[heroID] - HeroEnergy[heroID].Get_Total_Energy();
        }

        //Set the tooltip to be in the correct state compared to energy left on the hero.
        UI_Trial_Tooltip.Action state = UI_Trial_Tooltip.Action.summonAddEnergy;

        bool playerHasEnergy = true;

        if (currentPlayer.EnergyLevel == 0)
        {
            playerHasEnergy = false;
        }
        
        if (playerHasEnergy)
        {
            if (energyLeft == 1)
            {
                state = UI_Trial_Tooltip.Action.summonReady;
            }
            else if (energyLeft == summonCostList[heroID])
            {
                state = UI_Trial_Tooltip.Action.summonAddEnergy;
            }
            else if (energyLeft < summonCostList[heroID])
            {
                // Reaching this branch means energy was placed, so the HeroEnergy entry exists.
                if (HeroEnergy[heroID].Get_Player_Energy(1) > 0)
                {
                    state = UI_Trial_Tooltip.Action.summonReady;
                }
            }
        }
        else
        {
            state = UI_Trial_Tooltip.Action.summonNoEnergy;
        }


        toolTip.GetComponent<UI_Trial_Tooltip>().Show_Panel(hero, state, energyLeft, null, currentSide, true);
    }

    /// <summary>
    /// Same formula as the tooltip. Example: cost 5 with 2 and 1 placed by two players returns 2.
    /// Nothing clamps the value, so it can go to zero or below.
    /// </summary>
    private int GetCostLeft(int heroID)
    {
        if (HeroEnergy.ContainsKey(heroID))
        {
            return (summonCostList[heroID] - HeroEnergy[heroID].Get_Total_Energy());
        }
        return (summonCostList[heroID]);
    }

    /// <summary>
    /// Linear search through availableHeroIDs; an ID that is absent gives 0, the same result as the
    /// first entry.
    /// </summary>
    private int heroIDtoIndex(int heroID)
    {
        for (int i = 0; i < availableHeroIDs.Length; i++)
        {
            if (availableHeroIDs[i] == heroID)
            {
                return i;
            }
        }
        return 0;
    }

    private void Update_Tooltip()
    {

    }

    /// <summary>
    /// Runs every frame. Cancel hides the menu in trial mode whether or not it is visible; the
    /// other input is read only while visible. The right key calls Shuffle_Left because the row
    /// moves left to bring the next hero in from the right.
    /// </summary>
    public void Update()
    {
        //Update function checks to see if user is pressing direction buttons.
        if (Input_Master.instance.GetCancelButton() && !isDeck)
        {
            Hide_Menu();
        }
        Input_Master.instance.GetSelectButton();

        if (!menuVisible)
        {
            //Menu is not visible, no need to check for input
            return;
        }

        if (Input_Master.instance.GetRightButton())
        {
            Shuffle_Left(1);
        }

        if (Input_Master.instance.GetLeftButton())
        {
            Shuffle_Right(1);
        }

        // A press starts a possible drag with multiplier 1, so the first shuffle needs a full
        // threshold of travel.
        if (Input_Master.instance.GetMouseDown())
        {
            checkDrag = true;
            dragStartPos = Input.mousePosition;
            dragMultiplier = 1;
        }

        // Release ends the drag and, with the offset at zero, eases the card row back to its rest
        // position.
        if (Input_Master.instance.GetMouseButtonUP())
        {
            checkDrag = false;
            isDragging = false;
            dragCardOffset = 0;
            Card_Drag_Offset();
        }

        if (checkDrag)
        {
            lastPosition = dragDifference;
            // Positive x means the pointer has moved left of where the press, or the last reset,
            // started.
            dragDifference = dragStartPos - Input.mousePosition;

            dragCardOffset += Math.Abs(dragDifference.x - lastPosition.x);
            // currentDragDirection is false when the pointer moved right this frame and true
            // otherwise, including when it did not move.
            if (lastPosition.x - dragDifference.x > 0)
            {
                currentDragDirection = false;
            }
            else
            {
                currentDragDirection = true;
            }

            // Within the 50-pixel dead zone nothing happens, so small jitters on a click are not
            // drags.
            if (Math.Abs(dragDifference.x) > deadZome)
            {
                isDragging = true;
                if (dragDifference.x > 0)
                {
                    // A reversal restarts the measurement from here with multiplier 0. The next
                    // shuffle then fires as soon as the new travel clears the dead zone.
                    if (currentDragDirection != previousDragDirection)
                    {
                        dragMultiplier = 0;
                        dragCardOffset = 0;
                        dragStartPos = Input.mousePosition;
                        dragDifference = dragStartPos - Input.mousePosition;
                    }
                    previousDragDirection = currentDragDirection;
                    // Leftward drags shuffle every 200 pixels. Example: multiplier 1 shuffles past
                    // 200 pixels, then multiplier 2 needs more than 400 measured from the same
                    // start.
                    if (Math.Abs(dragDifference.x) > 200 * dragMultiplier && RightButton.interactable)
                    {
                        Shuffle_Left(1);
                        dragCardOffset = 0;
                        dragMultiplier++;
                    }

                    Card_Drag_Offset();
                }
                else
                {
                    if (currentDragDirection != previousDragDirection)
                    {
                        dragMultiplier = 0;
                        dragCardOffset = 0;
                        dragStartPos = Input.mousePosition;
                        dragDifference = dragStartPos - Input.mousePosition;
                    }
                    previousDragDirection = currentDragDirection;
                    // Rightward drags need 250 pixels per step and are blocked once the left
                    // button is disabled.
                    if (Math.Abs(dragDifference.x) > 250 * dragMultiplier && LeftButton.interactable)
                    {

                        Shuffle_Right(1);
                        dragCardOffset = 0;
                        dragMultiplier++;
                    }
                    Card_Drag_Offset();
                }
            }
        }

    }
    /// <summary>
    /// Eases cardParent's left offset over one second toward two thirds of the drag travel, clamped
    /// to 200 pixels either way. Example: travel 150 moving left targets -100; after release the
    /// offset 0 returns it to 0.
    /// </summary>
    private void Card_Drag_Offset()
    {
        if (currentDragDirection)
        {
            LeanTween.cancel(cardParent);
            LeanTween.value(cardParent, UpdateCardParentReansform, cardParent.GetComponent<RectTransform>().GetLeft(), Math.Max(-dragCardOffset / 1.5f, -200), 1f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(cardParent);
            LeanTween.value(cardParent, UpdateCardParentReansform, cardParent.GetComponent<RectTransform>().GetLeft(), Math.Min(dragCardOffset / 1.5f, 200), 1f).setEaseOutExpo();
        }
    }
    #endregion
    /// <summary>
    /// Tween callback that writes each interpolated value to cardParent's left offset.
    /// </summary>
    void UpdateCardParentReansform(float value)
    {
        cardParent.GetComponent<RectTransform>().SetLeft(value);
    }
    /// <summary>
    /// Adds a player's energy to a hero, creating the record on first use. A visible card gets the
    /// player marker and, in trial mode, its new energy left. When the players menu exists and the
    /// card is visible, that menu is told the player spent energy on this card.
    /// </summary>
    public void Give_Hero_Energy(int heroID, int PlayerID, int energyAmount)
    {
        if (HeroEnergy.ContainsKey(heroID))
        {
            HeroEnergy[heroID].Add_Energy(PlayerID, energyAmount);
        }
        else
        {
            HeroEnergy.Add(heroID, new Placed_Energy(PlayerID, energyAmount));
        }

        if (cards.ContainsKey(heroID))
        {
            cards[heroID].GetComponent<UI_Trial_Summon_Card>().Add_Player(PlayerID);
            if (!isDeck && HeroEnergy.ContainsKey(heroID))
            {
                cards[heroID].GetComponent<UI_Trial_Summon_Card>().UpdateEnergyLeft(summonCostList[heroID] - HeroEnergy[heroID].Get_Total_Energy(), false);
            }
        }
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players) != null)
        {
            if (cards.ContainsKey(heroID))
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().Player_Use_Energy(PlayerID, cards[heroID].transform, true);
            }
        }
        Debug.LogError("Give Hero Energy: " + Get_Hero_Energy(heroID).ToString() + " hero ID: " + heroID.ToString());
    }
    /// <summary>
    /// Subtracts energy and removes the player's marker from a visible card only when that player's
    /// count is exactly zero afterwards. The hero's record is kept even when its total falls to
    /// zero.
    /// </summary>
    public void Remove_Hero_Energy(int heroID, int PlayerID, int energyAmount)
    {
        if (HeroEnergy.ContainsKey(heroID))
        {
            HeroEnergy[heroID].Remove_Energy(PlayerID, energyAmount);

            if (HeroEnergy[heroID].Get_Player_Energy(PlayerID) == 0)
            {
                if (cards.ContainsKey(heroID))
                {
                    cards[heroID].GetComponent<UI_Trial_Summon_Card>().Remove_Player(PlayerID);
                }
            }

        }
        else
        {
            Debug.LogWarning("Hero: " + heroID + " does not have any energy from " + PlayerID + " and you're trying to remove energy from it.");
        }

    }

    /// <summary>
    /// Total energy placed on the hero from all players; 0 when none was ever placed.
    /// </summary>
    public int Get_Hero_Energy(int heroID)
    {
        if (HeroEnergy.ContainsKey(heroID))
        {
            return HeroEnergy[heroID].Get_Total_Energy();
        }
        else
        {
            return 0;
        }


    }

    /// <summary>
    /// Player IDs in the same order as Get_Energy_List, so index i of both describes one
    /// contribution; null when the hero has no record.
    /// </summary>
    public int[] Get_Player_List(int heroID)
    {
        if (HeroEnergy.ContainsKey(heroID))
        {
            return HeroEnergy[heroID].Get_Player_List();
        }
        return null;
    }

    /// <summary>
    /// Counts parallel to Get_Player_List; null when the hero has no record.
    /// </summary>
    public int[] Get_Energy_List(int heroID)
    {
        if (HeroEnergy.ContainsKey(heroID))
        {
            return HeroEnergy[heroID].Get_Energy_List();
        }
        return null;
    }

    /// <summary>
    /// Maps a card ID back to its hero through the parallel arrays; an unknown ID gives IndexOf -1,
    /// and indexing with it throws IndexOutOfRangeException.
    /// </summary>
    public MainMenuHeroScoll.Heroes get_Hero(int cardID)
    {
        return availableHeroes[Array.IndexOf(availableHeroIDs, cardID)];
    }

    /// <summary>
    /// Two parallel lists in which index i pairs a player ID with the energy that player placed.
    /// Add_Energy merges repeat deposits, so each player appears once.
    /// </summary>
    private class Placed_Energy
    {
        public List<int> playerID;
        public List<int> energyCount;

        public Placed_Energy()
        {
            playerID = new List<int>();
            energyCount = new List<int>();
        }
        public Placed_Energy(int playerID, int energyCount)
        {
            this.playerID = new List<int>();
            this.energyCount = new List<int>();
            this.playerID.Add(playerID);
            this.energyCount.Add(energyCount);
        }

        /// <summary>
        /// A known player's count grows in place; a new player is appended to both lists together,
        /// keeping them aligned.
        /// </summary>
        public void Add_Energy(int playerID, int energyCount)
        {
            if (this.playerID.Contains(playerID))
            {
                this.energyCount[this.playerID.IndexOf(playerID)] += energyCount;
            }
            else
            {
                this.playerID.Add(playerID);
                this.energyCount.Add(energyCount);
            }
        }

        /// <summary>
        /// Returns false and logs when the player has no entry or their count is already zero or
        /// less; otherwise subtracts and returns true.
        /// </summary>
        public bool Remove_Energy(int playerID, int energyCount)
        {
            if (this.playerID.Contains(playerID))
            {
                if (this.energyCount[this.playerID.IndexOf(playerID)] > 0)
                {
                    this.energyCount[this.playerID.IndexOf(playerID)] -= energyCount;
                    return true;
                }
                else
                {
                    Debug.LogError("Tried to remove energy from a player that does not have any energy left on this hero. " + playerID + " " + energyCount);
                    return false;
                }
            }
            else
            {
                Debug.LogError("Tried to remove energy from a player that does not have any energy on a hero " + playerID + " " + energyCount);
                return false;
            }
        }

        /// <summary>
        /// Sums every player's count. Example: counts 2 and 1 give 3.
        /// </summary>
        public int Get_Total_Energy()
        {
            int total = 0;
            for (int i = 0; i < energyCount.Count; i++)
            {
                total += energyCount[i];
            }
            return total;
        }

        /// <summary>
        /// A player with no entry counts as 0 rather than throwing.
        /// </summary>
        public int Get_Player_Energy(int playerID)
        {
            if (this.playerID.Contains(playerID))
            {
                return energyCount[this.playerID.IndexOf(playerID)];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// ToArray returns a new array, so callers cannot change the stored list through it.
        /// </summary>
        public int[] Get_Player_List()
        {
            return playerID.ToArray();
        }

        public int[] Get_Energy_List()
        {
            return energyCount.ToArray();
        }

    }

}
