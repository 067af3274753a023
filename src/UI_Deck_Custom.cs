/*
 * Drives a deck editing screen for three deck slots, with a storage list of owned cards filtered
 * by one of four elements and a deck list for the slot being edited. Owned cards from storageDeck
 * and the slot's cards loaded from deckSave are grouped into lists whose CardID holds a copy
 * count. SwitchStorage and SwitchDeck rebuild the UI from those groups, while StorageToDeck and
 * DeckToStorage move single copies and patch the existing UI cards. After each move UpdateValues
 * expands the deck groups back into editDeck, recounts totals and enables saving only for a deck
 * of exactly MaxCards. Saving and resetting write the slot into the shared deck save, equipping
 * sets the current slot, and each sends a packet; unsaved changes make Init and ClosePanel ask for
 * confirmation first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UnityEngine.Video;

public class UI_Deck_Custom : MonoBehaviour
{
    /// <summary>
    /// Deck limits: MaxCards is the total a deck must reach exactly before it can be saved, and the
    /// other two cap CardType 6 cards and CardType 5 cards as StorageToDeck adds them.
    /// </summary>
    [Header("Config Values")]
    public int MaxCards = 80;
    public int MaxSpells = 40;
    public int MaxElements = 80;

    public RectTransform background;

    [Header("Top Bar")]
    public TextMeshProUGUI storageTitle;
    public TextMeshProUGUI deckTitle;
    public Image topBarImage;
    public Button resetDefaults;
    public Button saveButton;
    public Button equipButton;

    /// <summary>
    /// Tab buttons for deck slots 0, 1 and 2; SelectTab marks one of them selected, and StartMenu
    /// selects A when loading ends.
    /// </summary>
    public UI_Deck_Custom_Slot_Button slotButtonA;
    public UI_Deck_Custom_Slot_Button slotButtonB;
    public UI_Deck_Custom_Slot_Button slotButtonC;

    [Header("Bottom Bar")]
    public TextMeshProUGUI elementTooltip;
    public GameObject elementParent;

    public CanvasGroup totalsParent;
    public TextMeshProUGUI totalTag;
    public TextMeshProUGUI totalCurrent;
    public TextMeshProUGUI totalMax;

    public TextMeshProUGUI elementTag;
    public TextMeshProUGUI elementCurrent;
    public TextMeshProUGUI elementMax;

    public TextMeshProUGUI spellTag;
    public TextMeshProUGUI spellCurrent;
    public TextMeshProUGUI spellMax;

    [Header("Storage Group")]
    public RectTransform storageParent;
    public GameObject storageCardRef;
    /// <summary>
    /// Tooltip panel faded by ShowSpell and HideSpell; its first child holds the title, description
    /// and status texts at children 0, 1 and 2.
    /// </summary>
    public GameObject spellParent;
    public CanvasGroup storageScrollbar;

    [Header("Deck Group")]
    public RectTransform deckParent;
    public GameObject deckCardRef;
    public CanvasGroup deckScrollbar;

    /// <summary>
    /// These three are fetched from the shared data library in Start, replacing whatever the
    /// inspector held.
    /// </summary>
    public PlayerSaveObj playerSave;
    public Int_Reference currentDeckSlot;
    /// <summary>
    /// Shared list that DeckListObj reads a slot's cards from and writes saved decks into.
    /// </summary>
    public IntList_Reference deckSave;

    /// <summary>
    /// Slot currently shown; set only by Init and used by saving, equipping and the equip button's
    /// slot letter.
    /// </summary>
    int displaySlot;

    /// <summary>
    /// Element whose storage cards are shown; SwitchStorage skips the rebuild when asked for this
    /// element while storage is already shown.
    /// </summary>
    Resource_Master.EnergyElement filterElement;

    [Header("Deck Objects")]
    public DeckListObj storageDeck;
    /// <summary>
    /// Flat list of the edited slot's cards, one entry per copy; UpdateEditDeck regenerates it from
    /// deckStoreList after each change.
    /// </summary>
    DeckListObj editDeck;

    /// <summary>
    /// Owned cards grouped by CompareCardData, one entry per kind, with CardID holding the owned
    /// count.
    /// </summary>
    List<CardData> cardStoreList;

    /// <summary>
    /// Deck cards grouped the same way and kept in MakeSortID order, with CardID holding the count
    /// in the deck.
    /// </summary>
    List<CardData> deckStoreList;
    /// <summary>
    /// Index-aligned with cardStoreList: how many copies of each group the edited deck uses, so
    /// owned minus used is what storage still offers.
    /// </summary>
    List<int> cardStoreUsed;

    /// <summary>
    /// Counts refreshed by UpdateValues and checked by StorageToDeck and ShowSpell against the Max
    /// limits.
    /// </summary>
    int inDeckTotal;
    int inDeckSpellTotal;
    int inDeckElementTotal;

    /// <summary>
    /// Checked by ShowSpell to pick the locked status line for spell or energy cards.
    /// </summary>
    bool energyLock = false;
    bool spellLock = false;

    /// <summary>
    /// True once a card moves between lists; cleared by saving, resetting or a confirmed discard.
    /// While true, Init and ClosePanel ask for confirmation and the save button can be enabled.
    /// </summary>
    bool changeMade = false;

    GameObject loadingcanvas;

    /// <summary>
    /// Set 0.5 seconds after Start; StartMenu waits for it, so the loading screen stays at least
    /// that long even if image caching finishes sooner.
    /// </summary>
    bool canFinishLoading = false;

    /// <summary>
    /// Takes playerSave, currentDeckSlot and deckSave from the shared library first, since the top
    /// bar colour below and every later load, save and equip read them.
    /// </summary>
    private void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        currentDeckSlot = System_Scriptable_Data_Library.instance.Get_Int("CurrentDeckSlot");
        deckSave = System_Scriptable_Data_Library.instance.Get_Int_List("deckSave");

        // The control bar is optional; when present it is shown with the deck menu title.
        if (ControlBarRemaster.instance != null)
        {
            ControlBarRemaster.instance.ShowBar();
            ControlBarRemaster.instance.DisplayTitle("DECK_MENU");
        }

        // Falls back to the main camera when the canvas has none assigned.
        if (GetComponent<Canvas>().worldCamera == null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_STORAGE_TITLE", storageTitle);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_DECK_TITLE", deckTitle);

        // In the filter row, children 0 to 3 are the element buttons and child 4 is the row's
        // label.
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_FILTER", elementParent.transform.GetChild(4).GetComponent<TextMeshProUGUI>());

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_RESET", resetDefaults.GetComponent<TextMeshProUGUI>());

        Color dark;
        ColorUtility.TryParseHtmlString("#330000", out dark);

        Color light;
        ColorUtility.TryParseHtmlString("#301D36", out light);

        // The top bar colour depends on the player's skin setting.
        if (playerSave.lightSkin)
        {
            topBarImage.color = dark;
        }
        else
        {

            topBarImage.color = light;
        }

        // Each element button rebuilds storage for its element; the child order red, green, blue,
        // yellow matches the tabs SwitchStorage highlights.
        elementParent.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { SwitchStorage(Resource_Master.EnergyElement.red); });
        elementParent.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { SwitchStorage(Resource_Master.EnergyElement.green); });
        elementParent.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { SwitchStorage(Resource_Master.EnergyElement.blue); });
        elementParent.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { SwitchStorage(Resource_Master.EnergyElement.yellow); });

        saveButton.onClick.AddListener(SaveDeck);
        equipButton.onClick.AddListener(EquipDeck);

        resetDefaults.onClick.AddListener(ResetDefeault);

        // Caches images with an empty request map and then calls StartMenu, which polls if this
        // finishes before canFinishLoading is set.
        StartCoroutine(Resource_Master.Cache_Trial_Images(new Dictionary<int, List<int>>(), delegate { StartMenu(); }));

        LeanTween.delayedCall(0.5f, delegate { canFinishLoading = true; });
    }

    /// <summary>
    /// Polls every 0.1 seconds until the 0.5 second delay from Start has passed, then triggers
    /// FinishLoading and selects slot A.
    /// </summary>
    void StartMenu()
    {
        if (!canFinishLoading)
        {
            LeanTween.delayedCall(0.1f, StartMenu);
            return;
        }

        EventManager.TriggerEvent("FinishLoading");

        slotButtonA.Select();
    }

    /// <summary>
    /// Loads a slot into the editor. With unsaved changes it only raises a confirmation: confirming
    /// clears changeMade and re-enters Init with the new slot, while declining re-highlights the
    /// tab of the slot still on screen through SelectTab.
    /// </summary>
    public void Init(int slot)
    {
        if (changeMade)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(59,
                NotificationMaster.NotificationType.notice, 1f,
                new UnityEngine.Events.UnityAction(delegate
                {
                    changeMade = false;
                    Init(slot);
                }),
                new UnityEngine.Events.UnityAction(delegate
                {
                    SelectTab(displaySlot);
                })));

            return;
        }

        displaySlot = slot;

        // Drops the previous slot's grouped lists so SwitchStorage and SwitchDeck rebuild them for
        // the new deck.
        editDeck = null;
        cardStoreList = null;
        deckStoreList = null;
        cardStoreUsed = null;

        editDeck = ScriptableObject.CreateInstance<DeckListObj>();
        // The slot's cards come from deckSave, so this reads the last saved or reset state, not
        // any unsaved edits.
        editDeck = DeckListObj.GetSlotFromSave(deckSave, slot);
        changeMade = false;

        inDeckTotal = editDeck.values.Count;

        // Setting the filter to blue first makes it differ from red, so a storage list that is
        // already shown is not skipped by the same-element check and is rebuilt for the new slot.
        filterElement = Resource_Master.EnergyElement.blue;
        SwitchStorage(Resource_Master.EnergyElement.red);
        SwitchDeck();

        UpdateValues();
    }

    /// <summary>
    /// True from the start of a storage rebuild until its fade-in completes; further SwitchStorage
    /// calls wait for it to clear.
    /// </summary>
    bool storageFadeIn;

    /// <summary>
    /// True while storage cards for filterElement are on screen; switching to another element first
    /// fades these out.
    /// </summary>
    bool storageShown;

    /// <summary>
    /// Rebuilds the storage list for one element in up to two passes. If storage is shown, the
    /// first pass fades it out over 0.25 seconds, destroys the old cards and calls itself again.
    /// The second pass groups storageDeck into cardStoreList, counts copies editDeck already uses
    /// into cardStoreUsed, spawns one card per group of the matching suit and fades in over 0.5
    /// seconds. Calls made during a fade-in are retried every 0.1 seconds.
    /// </summary>
    public void SwitchStorage(Resource_Master.EnergyElement element)
    {
        if (storageFadeIn)
        {
            LeanTween.delayedCall(0.1f, delegate { SwitchStorage(element); });
            return;
        }

        LeanTween.cancel(storageParent);

        // All four tabs are dimmed to half alpha, then the chosen one is recoloured and made
        // opaque.
        Color grey;
        ColorUtility.TryParseHtmlString("#E9C668", out grey);

        elementParent.transform.GetChild(0).GetComponent<Image>().color = grey;
        elementParent.transform.GetChild(1).GetComponent<Image>().color = grey;
        elementParent.transform.GetChild(2).GetComponent<Image>().color = grey;
        elementParent.transform.GetChild(3).GetComponent<Image>().color = grey;

        elementParent.transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 0.5f;
        elementParent.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 0.5f;
        elementParent.transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
        elementParent.transform.GetChild(3).GetComponent<CanvasGroup>().alpha = 0.5f;

        Color white;
        int suit = 0;

        // Element to suit number, the inverse of suitToElement: red 1, yellow 2, blue 3, green 4.
        switch (element)
        {
            case Resource_Master.EnergyElement.red:
                ColorUtility.TryParseHtmlString("#D3231B", out white);
                elementParent.transform.GetChild(0).GetComponent<Image>().color = white;
                elementParent.transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 1;
                suit = 1;
                break;

            case Resource_Master.EnergyElement.green:
                ColorUtility.TryParseHtmlString("#00B250", out white);
                elementParent.transform.GetChild(1).GetComponent<Image>().color = white;
                elementParent.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 1;
                suit = 4;
                break;

            case Resource_Master.EnergyElement.blue:
                ColorUtility.TryParseHtmlString("#0091C8", out white);
                elementParent.transform.GetChild(2).GetComponent<Image>().color = white;
                elementParent.transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 1;
                suit = 3;
                break;

            case Resource_Master.EnergyElement.yellow:
                ColorUtility.TryParseHtmlString("#E2BC2F", out white);
                elementParent.transform.GetChild(3).GetComponent<Image>().color = white;
                elementParent.transform.GetChild(3).GetComponent<CanvasGroup>().alpha = 1;
                suit = 2;
                break;
        }

        // Tabs are recoloured even when the element is unchanged; the early return then leaves the
        // current cards as they are.
        if(storageShown)
        {
            if (element == filterElement) return;

            // Input is blocked during the fade-out so cards about to be destroyed cannot be
            // clicked.
            storageParent.GetComponent<CanvasGroup>().interactable = false;
            storageParent.GetComponent<CanvasGroup>().blocksRaycasts = false;

            LeanTween.cancel(storageParent);
            LeanTween.cancel(storageScrollbar.gameObject);

            LeanTween.alphaCanvas(storageScrollbar, 0, 0.25f).setEaseOutExpo();
            LeanTween.alphaCanvas(storageParent.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo().setOnComplete(delegate {

                // The loop stops above index 0, so the first child is kept.
                for (int loop = storageParent.transform.childCount - 1; loop > 0; loop--)
                {
                    LeanTween.cancel(storageParent.transform.GetChild(loop).gameObject);
                    Destroy(storageParent.transform.GetChild(loop).gameObject);
                }

                storageShown = false;
                SwitchStorage(element);
            });

            return;
        }
        else
        {
            // Clears any cards left under the parent while storage was not marked shown.
            if (storageParent.transform.childCount > 1)
            {
                for (int loop = storageParent.transform.childCount - 1; loop > 0; loop--)
                {
                    LeanTween.cancel(storageParent.transform.GetChild(loop).gameObject);
                    Destroy(storageParent.transform.GetChild(loop).gameObject);
                }
            }
        }

        filterElement = element;

        storageShown = true;
        storageFadeIn = true;

        storageParent.GetComponent<CanvasGroup>().interactable = true;
        storageParent.GetComponent<CanvasGroup>().blocksRaycasts = true;

        LeanTween.cancel(storageParent);

        // Both lists are rebuilt in full on every pass; cardStoreUsed stays index-aligned with
        // cardStoreList.
        if(cardStoreList == null)
        {
            cardStoreList = new List<CardData>();

            cardStoreUsed = new List<int>();
        }
        else
        {
            cardStoreList.Clear();
            cardStoreUsed.Clear();
        }

        // Each owned card joins the first group CompareCardData matches or starts a new one.
        // Example: three identical cards give one entry with CardID 3 and a used count of 0.
        for (int storageSearch = 0; storageSearch < storageDeck.values.Count; storageSearch++)
        {
            int match = -1;

            for(int cardSearch = 0; cardSearch < cardStoreList.Count; cardSearch++)
            {
                if(CompareCardData(cardStoreList[cardSearch], storageDeck.values[storageSearch]))
                {
                    match = cardSearch;
                    break;
                }
            }

            if(match == -1)
            {
                CardData card = storageDeck.values[storageSearch];
                cardStoreList.Add(new CardData { CardName = card.CardName, CardType = card.CardType, CardSuit = card.CardSuit, SpellType = card.SpellType });
                cardStoreUsed.Add(0);

                // In the grouped storage list CardID is reused as the owned copy count, not an
                // identifier; each new group starts at 1 and later duplicates add to it. The entry
                // is a copy, so storageDeck.values keeps its cards' ids.
                cardStoreList[cardStoreList.Count - 1].CardID = 1;
            }
            else
            {
                cardStoreList[match].CardID += 1;
            }
        }

        // Counts how many of each group the edited deck already holds; deck cards that match no
        // owned group are not counted.
        for (int inDeckSearch = 0; inDeckSearch < editDeck.values.Count; inDeckSearch++)
        {
            int match = -1;

            for (int cardSearch = 0; cardSearch < cardStoreList.Count; cardSearch++)
            {
                if (CompareCardData(cardStoreList[cardSearch], editDeck.values[inDeckSearch]))
                {
                    match = cardSearch;
                    break;
                }
            }

            if(match != -1)
            {
                cardStoreUsed[match]++; 
            }
        }

        // Cards are spawned in cardStoreList order, skipping other suits, which is the order
        // DeckToStorage counts when it finds a storage card by index.
        for (int addCards = 0; addCards < cardStoreList.Count; addCards++)
        {
            if (cardStoreList[addCards].CardSuit == suit)
            {
                GameObject newCard = Instantiate(storageCardRef);
                newCard.transform.SetParent(storageParent.transform, false);
                newCard.SetActive(true);

                Resource_Master.CardType cardType = Resource_Master.CardType.energy;

                // Only CardType 6 is shown as a spell; every other type is shown as energy.
                if (cardStoreList[addCards].CardType == 6)
                {
                    cardType = Resource_Master.CardType.spell;
                }

                // Copies still free in storage: owned count minus copies in the deck. Example:
                // owned 4 with 3 used shows 1.
                int showCount = cardStoreList[addCards].CardID - cardStoreUsed[addCards];

                int spellType = cardStoreList[addCards].SpellType;

                if(cardType == Resource_Master.CardType.energy)
                {
                    // Energy cards take their variant from the free count instead of SpellType: 7
                    // gives 2, 3 gives 3, and 5 or 10 give 0, which the clamp raises to 1.
                    spellType = showCount % 5;
                    spellType = Mathf.Clamp(spellType, 1, 5);
                }

                int showIndex = addCards;

                newCard.GetComponent<UI_Deck_Custom_StorageCard>().Init(element, cardType, spellType,
                    showCount, cardStoreList[showIndex], this);
            }
        }

        int cardCount = storageParent.transform.childCount;
         
        LeanTween.cancel(storageScrollbar.gameObject);
        LeanTween.alphaCanvas(storageScrollbar, 1, 0.5f).setEaseOutExpo();

        // Alpha is reset to 0 so new cards never appear at full opacity; storageFadeIn clears only
        // when the fade completes.
        storageParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(storageParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().setOnComplete(delegate {
            storageFadeIn = false; });
    }

    /// <summary>
    /// Raises TabHit and marks and highlights the tab button for a slot; slots outside 0 to 2
    /// change no button.
    /// </summary>
    void SelectTab(int slot)
    {
        EventManager.TriggerEvent("TabHit");

        switch (slot)
        {
            case 0:
                slotButtonA.selected = true;
                slotButtonA.Highlight();
                break;

            case 1:
                slotButtonB.selected = true;
                slotButtonB.Highlight();
                break;

            case 2:
                slotButtonC.selected = true;
                slotButtonC.Highlight();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Same roles as storageFadeIn and storageShown, for the deck list.
    /// </summary>
    bool deckFadeIn;
    bool deckShown;
    /// <summary>
    /// Rebuilds the deck list from editDeck the way SwitchStorage does for storage: fade out and
    /// destroy if shown, then on a second pass group the cards, sort the groups and spawn one deck
    /// card per group before fading in over 0.5 seconds.
    /// </summary>
    public void SwitchDeck()
    {
        if (deckFadeIn)
        {
            LeanTween.delayedCall(0.1f, delegate { SwitchDeck(); });
            return;
        }

        if (deckShown)
        {
            LeanTween.cancel(deckParent);

            deckParent.GetComponent<CanvasGroup>().interactable = false;
            deckParent.GetComponent<CanvasGroup>().blocksRaycasts = false;

            LeanTween.cancel(deckScrollbar.gameObject);

            LeanTween.alphaCanvas(deckScrollbar, 0, 0.25f).setEaseOutExpo();
            // Old deck cards are destroyed only after the fade-out finishes; the method then runs
            // again to build the new list.
            LeanTween.alphaCanvas(deckParent.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo().setOnComplete(delegate {

                if (deckParent.transform.childCount > 1)
                {
                    for (int loop = deckParent.transform.childCount - 1; loop > 0; loop--)
                    {
                        LeanTween.cancel(deckParent.transform.GetChild(loop).gameObject);
                        Destroy(deckParent.transform.GetChild(loop).gameObject);
                    }
                }

                deckShown = false;
                SwitchDeck();
            });

            return;
        }

        deckShown = true;
        deckFadeIn = true;

        LeanTween.cancel(deckParent);

        deckParent.GetComponent<CanvasGroup>().alpha = 0;
        
        deckParent.GetComponent<CanvasGroup>().interactable = true;
        deckParent.GetComponent<CanvasGroup>().blocksRaycasts = true;

        if(deckStoreList == null)
        {
            deckStoreList = new List<CardData>();
        }
        else
        {
            deckStoreList.Clear();
        }


        // Unlike the storage grouping, a new group holds the editDeck card itself, so setting
        // CardID here also changes that card in editDeck.values; UpdateEditDeck later replaces
        // that list with fresh copies.
        for (int inDeckSearch = 0; inDeckSearch < editDeck.values.Count; inDeckSearch++)
        {
            int match = -1;

            for (int cardSearch = 0; cardSearch < deckStoreList.Count; cardSearch++)
            {
                if (CompareCardData(editDeck.values[inDeckSearch], deckStoreList[cardSearch]))
                {
                    match = cardSearch;
                    break;
                }
            }

            if (match != -1)
            {
                deckStoreList[match].CardID++;
            }
            else
            {
                deckStoreList.Add(editDeck.values[inDeckSearch]);
                deckStoreList[deckStoreList.Count - 1].CardID = 1;
            }
        }

        // Selection sort by MakeSortID: each pass finds the smallest id among the remaining groups
        // and swaps it into place, so energy groups come before spells, each in element and then
        // variant order. StorageToDeck's insertion relies on this order.
        for (int doSort = 0; doSort < deckStoreList.Count; doSort++)
        {
            int pos = doSort;
            int currentBest = int.MaxValue;

            for (int searchpos = doSort; searchpos < deckStoreList.Count; searchpos++)
            {
                int sortID = MakeSortID(deckStoreList[searchpos].CardType, deckStoreList[searchpos].CardSuit, deckStoreList[searchpos].SpellType);

                if (sortID < currentBest)
                {
                    currentBest = sortID;
                    pos = searchpos;
                }
            }

            CardData storageData = deckStoreList[pos];
            CardData doData = deckStoreList[doSort];

            deckStoreList[pos] = doData;
            deckStoreList[doSort] = storageData;
        }

        for (int addCards = 0; addCards < deckStoreList.Count; addCards++)
        {
            GameObject newCard = Instantiate(deckCardRef);
            // Deck cards are parented next to the template, in deckStoreList order.
            newCard.transform.SetParent(deckCardRef.transform.parent, false);
            newCard.SetActive(true);

            Resource_Master.CardType cardType = Resource_Master.CardType.energy;

            if (deckStoreList[addCards].CardType == 6)
            {
                cardType = Resource_Master.CardType.spell;
            }

            Resource_Master.EnergyElement element = suitToElement(deckStoreList[addCards].CardSuit);

            int spellType = deckStoreList[addCards].SpellType;

            if (cardType == Resource_Master.CardType.energy)
            {
                // Energy groups take their shown variant from the count in the deck, with the same
                // modulo 5 and clamp as storage.
                spellType = deckStoreList[addCards].CardID % 5;
                spellType = Mathf.Clamp(spellType, 1, 5);
            }

            int showIndex = addCards;

            newCard.GetComponent<UI_Deck_Custom_DeckCard>().Init(element, cardType, spellType,
                deckStoreList[showIndex].CardID, true,
                 deckStoreList[showIndex], this);
        }

        LeanTween.cancel(deckScrollbar.gameObject);
        LeanTween.alphaCanvas(deckScrollbar, 1, 0.5f).setEaseOutExpo();

        LeanTween.alphaCanvas(deckParent.GetComponent<CanvasGroup>(), 1, 0.5f).setOnComplete(delegate { deckFadeIn = false; });
    }

    /// <summary>
    /// Decides whether two cards belong to one group. When a has CardType 5, only type and suit
    /// must match and SpellType is ignored; otherwise SpellType must match too. Only a's type picks
    /// the rule, so argument order matters. CardID and CardName are never compared.
    /// </summary>
    bool CompareCardData(CardData a, CardData b)
    {
        bool same = true;

        if (a.CardType == 5)
        {
            if (a.CardType != b.CardType ||
                        a.CardSuit != b.CardSuit)
            {
                same = false;
            }
        }
        else
        {
            if (a.CardType != b.CardType ||
                        a.CardSuit != b.CardSuit ||
                        a.SpellType != b.SpellType)
            {
                same = false;
            }
        }

        return same;
    }

    /// <summary>
    /// Fades in the tooltip for a hovered card, looks up the title and description keys in
    /// HeroTextStrings, and picks one status line: out of storage when count is 0, then the spell
    /// and element locks, then a full deck, otherwise in storage. Only the last case uses the
    /// highlight colour at full alpha; the others are white at half alpha. The panel then follows
    /// pos until the next ShowSpell or HideSpell.
    /// </summary>
    public void ShowSpell(string title, string description, int count, Resource_Master.CardType cardType, RectTransform pos)
    {
        LeanTween.cancel(spellParent);
        LeanTween.alphaCanvas(spellParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", description, spellParent.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", title, spellParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());

        if (count == 0)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_TOOLTIP_OUTSTORAGE", spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>());

            spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = Color.white;
            spellParent.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
        }
        else if(spellLock && cardType == Resource_Master.CardType.spell)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_TOOLTIP_SPELLLOCK", spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>());

            spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = Color.white;
            spellParent.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
        }
        else if (energyLock && cardType == Resource_Master.CardType.energy)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_TOOLTIP_ELEMENTLOCK", spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>());

            spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = Color.white;
            spellParent.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
        }
        else if (inDeckTotal >= MaxCards)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_TOOLTIP_DECKFULL", spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>());

            spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = Color.white;
            spellParent.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
        }
        else
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_TOOLTIP_INSTORAGE", spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>());

            Color grey;
            ColorUtility.TryParseHtmlString("#E9C668", out grey);

            spellParent.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = grey;
            spellParent.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 1;
        }

        // Only one follow coroutine runs at a time; the previous one is stopped before a new one
        // starts.
        if(spellMove != null)
            StopCoroutine(spellMove);

        spellMove = StartCoroutine(UpdateSpellPos(pos));
    }

    Coroutine spellMove;

    /// <summary>
    /// Never ends on its own. Each frame it places the panel at the target's world position and
    /// then shifts its anchored position 173 right and 225 down, so the offset is in the panel's
    /// local units.
    /// </summary>
    IEnumerator UpdateSpellPos(RectTransform position)
    {
        while(true)
        {
            spellParent.GetComponent<RectTransform>().position = position.position;

            Vector3 pos = spellParent.GetComponent<RectTransform>().anchoredPosition;

            pos = new Vector3(pos.x + 173, pos.y - 225, pos.z);
            spellParent.GetComponent<RectTransform>().anchoredPosition = pos;

            yield return null;
        }
    }

    /// <summary>
    /// Counts are refreshed first so the limit checks see the current deck. Returns false when the
    /// total or the card kind's limit is reached or no storage group of this card has a free copy;
    /// nothing changes in that case.
    /// </summary>
    public bool StorageToDeck(CardData toMove)
    {
        UpdateValues();

        if (inDeckTotal >= MaxCards) return false;

        if (toMove.CardType == 6 && inDeckSpellTotal >= MaxSpells) return false;

        if (toMove.CardType == 5 && inDeckElementTotal >= MaxElements) return false;

        int match = -1;

        // Takes the first matching storage group that still has a free copy; used equal to owned
        // means none is left.
        for (int storageSearch = 0; storageSearch < cardStoreList.Count; storageSearch++)
        {
            if(CompareCardData(toMove, cardStoreList[storageSearch]))
            {
                if (cardStoreUsed[storageSearch] < cardStoreList[storageSearch].CardID)
                {
                    match = storageSearch;
                    break;
                }
            }
        }

        if (match == -1) return false;

        int editMatch = -1;

        // Finds the deck group for this card, if the deck already has one.
        for (int deckSearch = 0; deckSearch < deckStoreList.Count; deckSearch++)
        {
            if (CompareCardData(toMove, deckStoreList[deckSearch]))
            {
                editMatch = deckSearch;
                break;
            }
        }


        if(editMatch == -1)
        {
            Debug.Log("Storage match not in deck.");

            // Defaults to the end of the list; the card goes before the first group with a larger
            // sort id, so equal ids go after existing ones. Example: sort id 23 placed among ids
            // 12, 21, 52 lands at index 2.
            int insertAt = deckStoreList.Count;

            int compareSort = MakeSortID(toMove.CardType, toMove.CardSuit, toMove.SpellType);

            for (int deckSearch = 0; deckSearch < deckStoreList.Count; deckSearch++)
            {
                int sortID = MakeSortID(deckStoreList[deckSearch].CardType, deckStoreList[deckSearch].CardSuit, deckStoreList[deckSearch].SpellType);

                if (compareSort < sortID)
                {
                    insertAt = deckSearch;
                    break;
                }
            }

            // The new group is a fresh CardData with count 1, so toMove itself is left unchanged.
            CardData newCard = new CardData();
            newCard.CardName = toMove.CardName;
            newCard.CardSuit = toMove.CardSuit;
            newCard.CardType = toMove.CardType;
            newCard.SpellType = toMove.SpellType;
            newCard.CardID = 1;

            GameObject deckUI_Card = Instantiate(deckCardRef);
            deckUI_Card.transform.SetParent(deckCardRef.transform.parent, false);
            // The sibling index is one above the list index, since child 0 of the deck parent is
            // never part of the list.
            deckUI_Card.transform.SetSiblingIndex(insertAt + 1);
            deckUI_Card.SetActive(true);

            Resource_Master.CardType cardType = Resource_Master.CardType.energy;

            if (newCard.CardType == 6)
            {
                cardType = Resource_Master.CardType.spell;
            }

            Resource_Master.EnergyElement element = suitToElement(newCard.CardSuit);

            int spellType = newCard.SpellType;

            if (cardType == Resource_Master.CardType.energy)
            {
                spellType = newCard.CardID % 5;
                spellType = Mathf.Clamp(spellType, 1, 5);
            }

            deckUI_Card.GetComponent<UI_Deck_Custom_DeckCard>().Init(element, cardType, spellType,
                newCard.CardID, true,
                 newCard, this);

            // The UI card is created before the list insert, but both use insertAt, so child
            // insertAt + 1 and list index insertAt stay aligned.
            deckStoreList.Insert(insertAt, newCard);
        }
        else
        {
            deckStoreList[editMatch].CardID++;

            if (editMatch + 1 == 0)
                Debug.LogError("Wrong index");

            // The existing deck card at list index + 1 is told to show one more copy.
            deckParent.transform.GetChild(editMatch + 1).GetComponent<UI_Deck_Custom_DeckCard>().AddCard();
        }

        // Marks one more copy of the storage group as used, so the next free-copy check sees it.
        cardStoreUsed[match]++;

        changeMade = true;

        // Rebuilds editDeck and the counts and, with changeMade now set, updates the save button.
        UpdateValues();

        return true;
    }

    /// <summary>
    /// Returns one copy from the deck to storage. It frees a used copy in the first matching
    /// storage group, returning false only when that group has none in use, and when the card's
    /// element is the one shown it tells that storage card to show one more. It then lowers the
    /// deck group's count, removing the group at count 1, marks a change and recounts. The deck UI
    /// card is not touched here.
    /// </summary>
    public bool DeckToStorage(CardData toMove)
    {
        int filteredStorageIndex = 0;

        // filteredStorageIndex counts groups of the shown element up to and including the match.
        // Storage cards were spawned in this order after the kept child 0, so that count is the
        // match's child index; for example, the third shown-element group is child 3.
        for (int storageSearch = 0; storageSearch < cardStoreList.Count; storageSearch++)
        {
            if (suitToElement(cardStoreList[storageSearch].CardSuit) == filterElement)
                filteredStorageIndex++;

            if (CompareCardData(toMove, cardStoreList[storageSearch]))
            {
                if (cardStoreUsed[storageSearch] - 1 < 0) return false;

                cardStoreUsed[storageSearch]--;

                if (suitToElement(toMove.CardSuit) == filterElement && filteredStorageIndex > 0)
                {
                    storageParent.transform.GetChild(filteredStorageIndex).GetComponent<UI_Deck_Custom_StorageCard>().AddCard();
                }

                break;
            }
        }

        // A count of 1 means the last copy is leaving, so the whole group is removed from
        // deckStoreList.
        for (int deckSearch = 0; deckSearch < deckStoreList.Count; deckSearch++)
        {
            if (CompareCardData(toMove, deckStoreList[deckSearch]))
            {
                if (deckStoreList[deckSearch].CardID > 1)
                {
                    deckStoreList[deckSearch].CardID--;
                }
                else
                {
                    Debug.Log("Remove from deck list");
                    deckStoreList.RemoveAt(deckSearch);
                }
            }
        }

        changeMade = true;

        UpdateValues();

        return true;
    }

    /// <summary>
    /// Refreshes everything derived from the deck: expands deckStoreList into editDeck, recomputes
    /// the total and the CardType 5 and 6 counts that the limit checks read, writes the counter
    /// labels and sets the save and equip buttons.
    /// </summary>
    void UpdateValues()
    {
        UpdateEditDeck();

        inDeckTotal = editDeck.values.Count;
        totalCurrent.text = editDeck.values.Count.ToString();

        int inDeckSpell = 0;
        int inDeckElement = 0;

        for(int values = 0; values < editDeck.values.Count; values++)
        {
            if(editDeck.values[values].CardType == 5)
            {
                inDeckElement++;
            }
            else if(editDeck.values[values].CardType == 6)
            {
                inDeckSpell++;
            }
        }

        inDeckElementTotal = inDeckElement;
        inDeckSpellTotal = inDeckSpell;

        elementCurrent.text = inDeckElement.ToString();
        spellCurrent.text = inDeckSpell.ToString();

        totalMax.text = MaxCards.ToString();
        elementMax.text = MaxElements.ToString();
        spellMax.text = MaxSpells.ToString();

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_CARD_TAG", totalTag);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_ELEMENT_TAG", elementTag);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_SPELL_LIMIT", spellTag);

        // Saving needs both an unsaved change and a deck of exactly MaxCards; at 79 of 80 the
        // button shows the error text and stays disabled.
        if(changeMade)
        {
            if(inDeckTotal == MaxCards)
            {
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_SAVE"
                    , saveButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                saveButton.interactable = true;
            }
            else
            {
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_SAVE_ERROR"
                    , saveButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                saveButton.interactable = false;
            }
        }
        else
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_BUTTON_SAVED"
                    , saveButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            saveButton.interactable = false;
        }

        // The slot already equipped shows the equipped text with the button disabled and its slot
        // letter hidden.
        if(currentDeckSlot.value == displaySlot)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_EQUIPPED"
                    , equipButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            equipButton.interactable = false;
            equipButton.transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_EQUIP"
                    , equipButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            equipButton.interactable = true;
            equipButton.transform.GetChild(1).gameObject.SetActive(true);
        }

        // Slots 0, 1 and 2 show A, B and C on the equip button; any other slot keeps the previous
        // text.
        switch (displaySlot)
        {
            case 0:
                equipButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "A";
                break;
            case 1:
                equipButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "B";
                break;
            case 2:
                equipButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "C";
                break;
        }
    }

    /// <summary>
    /// Expands the grouped deck into one fresh CardData per copy in deckStoreList order, giving
    /// each a running CardID. Example: groups with counts 2 and 1 give three cards with ids 0, 1
    /// and 2. Does nothing until SwitchDeck has built deckStoreList.
    /// </summary>
    void UpdateEditDeck()
    {
        if (deckStoreList == null) return;

        List<CardData> returnList = new List<CardData>();

        int index = 0;

        for (int loop = 0; loop < deckStoreList.Count; loop++)
        {
            int count = deckStoreList[loop].CardID;

            for(int copy = 0; copy < count; copy++)
            {
                CardData copyData = new CardData();

                copyData.CardName = deckStoreList[loop].CardName;
                copyData.CardSuit = deckStoreList[loop].CardSuit;
                copyData.CardType = deckStoreList[loop].CardType;
                copyData.SpellType = deckStoreList[loop].SpellType;

                copyData.CardID = index;

                returnList.Add(copyData);

                index++;
            }
        }

        editDeck.values = returnList;
    }

    /// <summary>
    /// Fades the tooltip out over 0.5 seconds and stops it following its card.
    /// </summary>
    public void HideSpell()
    {
        LeanTween.cancel(spellParent);
        LeanTween.alphaCanvas(spellParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        if (spellMove != null)
            StopCoroutine(spellMove);
    }

    /// <summary>
    /// Converts raw type and suit numbers to the enums and defers to the enum overload; CardType 6
    /// means spell and any other value energy.
    /// </summary>
    public static int MakeCardID(int cardType, int suit, int variation)
    {
        Resource_Master.EnergyElement element = suitToElement(suit);

        Resource_Master.CardType type = Resource_Master.CardType.energy;

        if (cardType == 6) type = Resource_Master.CardType.spell;


        return MakeCardID(type, element, variation);
    }

    /// <summary>
    /// Adds a band per type and element to the variant: energy blue, red, yellow and green start at
    /// 50, 60, 70 and 80, and spells at 10, 20, 30 and 40. Example: a green spell with variant 3
    /// gives 43. Any other card type gets no band, leaving just the variant.
    /// </summary>
    public static int MakeCardID(Resource_Master.CardType cardType, Resource_Master.EnergyElement element, int variation)
    {
        int cardID = 0;

        if (cardType == Resource_Master.CardType.energy)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.blue:
                    cardID += 50;
                    break;
                case Resource_Master.EnergyElement.red:
                    cardID += 60;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    cardID += 70;
                    break;
                case Resource_Master.EnergyElement.green:
                    cardID += 80;
                    break;
                default:
                    cardID += 50;
                    break;
            }
        }
        else if(cardType == Resource_Master.CardType.spell)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.blue:
                    cardID += 10;
                    break;
                case Resource_Master.EnergyElement.red:
                    cardID += 20;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    cardID += 30;
                    break;
                case Resource_Master.EnergyElement.green:
                    cardID += 40;
                    break;
                default:
                    cardID += 10;
                    break;
            }
        }

        cardID += variation;

        return cardID;
    }

    /// <summary>
    /// Same conversion as MakeCardID, for the sort key.
    /// </summary>
    int MakeSortID(int cardType, int suit, int variation)
    {
        Resource_Master.EnergyElement element = suitToElement(suit);

        Resource_Master.CardType type = Resource_Master.CardType.energy;

        if (cardType == 6) type = Resource_Master.CardType.spell;

        return MakeSortID(type, element, variation);

    }

    /// <summary>
    /// Sort key for deck groups: energy red, green, blue and yellow at 10, 20, 30 and 40, then
    /// spells at 50 to 80 in the same element order, plus the variant. Bands stay apart while the
    /// variant is 0 to 9; for example, red energy variant 2 gives 12 and blue spell variant 1 gives
    /// 71.
    /// </summary>
    int MakeSortID(Resource_Master.CardType cardType, Resource_Master.EnergyElement element, int variation)
    {
        int cardID = 0;

        if (cardType == Resource_Master.CardType.energy)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.red:
                    cardID += 10;
                    break;
                case Resource_Master.EnergyElement.green:
                    cardID += 20;
                    break;
                case Resource_Master.EnergyElement.blue:
                    cardID += 30;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    cardID += 40;
                    break;
                default:
                    cardID += 10;
                    break;
            }
        }
        else if (cardType == Resource_Master.CardType.spell)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.red:
                    cardID += 50;
                    break;
                case Resource_Master.EnergyElement.green:
                    cardID += 60;
                    break;
                case Resource_Master.EnergyElement.blue:
                    cardID += 70;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    cardID += 80;
                    break;
                default:
                    cardID += 50;
                    break;
            }
        }

        cardID += variation;

        return cardID;
    }

    /// <summary>
    /// Suits 1 to 4 map to red, yellow, blue and green; any other suit falls back to red.
    /// </summary>
    public static Resource_Master.EnergyElement suitToElement(int suit)
    {
        Resource_Master.EnergyElement element = Resource_Master.EnergyElement.red;

        switch (suit)
        {
            case 1:
                element = Resource_Master.EnergyElement.red;
                break;
            case 2:
                element = Resource_Master.EnergyElement.yellow;
                break;
            case 3:
                element = Resource_Master.EnergyElement.blue;
                break;
            case 4:
                element = Resource_Master.EnergyElement.green;
                break;
        }

        return element;
    }

    /// <summary>
    /// Writes editDeck into this slot's entry of deckSave, marks the state saved so the button
    /// disables, and sends a SaveDeck packet.
    /// </summary>
    void SaveDeck()
    {
        deckSave.value = DeckListObj.GenerateDeckString(deckSave, editDeck, displaySlot);

        Debug.LogError(string.Join(",", deckSave.value));

        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationAgree", 0);

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_BUTTON_SAVED"
                    , saveButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        saveButton.interactable = false;

        changeMade = false;
        
        // The packet body is the slot number, a bar, then the values from DeckListObj.DeckToSave
        // joined with commas.
        PacketMaker.me.makePacket(PacketType.SaveDeck, (displaySlot.ToString() + "|" + string.Join(",", DeckListObj.DeckToSave(editDeck))));
    }

    /// <summary>
    /// Makes the displayed slot the current one, updates the equip button as UpdateValues does for
    /// an equipped slot, raises DeckEquipped and sends a SetActiveDeck packet holding the slot
    /// number.
    /// </summary>
    void EquipDeck()
    {
        currentDeckSlot.value = displaySlot;

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_EQUIPPED"
                    , equipButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        equipButton.interactable = false;
        equipButton.transform.GetChild(1).gameObject.SetActive(false);

        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationAgree", 0);
        currentDeckSlot.value = displaySlot;
        EventManager.TriggerEvent("DeckEquipped");

        PacketMaker.me.makePacket(PacketType.SetActiveDeck, displaySlot.ToString());

    }

    /// <summary>
    /// Asks for confirmation; only the confirm action resets, and the other action does nothing.
    /// </summary>
    void ResetDefeault()
    {
        NotificationMaster.instance.NewNotification(new NotificationMaster.notification(60,
            NotificationMaster.NotificationType.notice, 1f,
            new UnityEngine.Events.UnityAction(delegate { DoReset(); }),
            new UnityEngine.Events.UnityAction(delegate { })));
    }

    /// <summary>
    /// changeMade is cleared first so the Init call below loads directly instead of asking again.
    /// The default deck is written into deckSave before Init because Init reads the slot back from
    /// deckSave; a SaveDeck packet then sends the default out.
    /// </summary>
    void DoReset()
    {
        changeMade = false;

        editDeck = DeckListObj.GenerateDefaultDeck(editDeck);
        deckSave.value = DeckListObj.GenerateDeckString(deckSave, editDeck, displaySlot);

        Init(displaySlot);

        PacketMaker.me.makePacket(PacketType.SaveDeck, (displaySlot.ToString() + "|" + string.Join(",", DeckListObj.DeckToSave(editDeck))));
    }

    /// <summary>
    /// With unsaved changes it asks first; confirming clears changeMade and calls ClosePanel again,
    /// which then closes. Closing goes through the background's panel animator, closing this panel
    /// and opening panel 9.
    /// </summary>
    public void ClosePanel()
    {
        if (changeMade)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(59,
                NotificationMaster.NotificationType.notice, 1f,
                new UnityEngine.Events.UnityAction(delegate
                {
                    changeMade = false;
                    ClosePanel();
                }),
                new UnityEngine.Events.UnityAction(delegate { })));
        }
        else
        {
            background.GetComponent<MenuPanelAnimator>().ClosePanel();
            background.GetComponent<MenuPanelAnimator>().OpenPanel(9);
        }
    }

    /// <summary>
    /// Removes StartMenu as a DeckLoadDone listener so the event cannot call it on a destroyed
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.StopListening("DeckLoadDone", StartMenu);
    }
}
