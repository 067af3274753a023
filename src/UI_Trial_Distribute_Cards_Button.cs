/*
 * A selectable player or hero slot in a trial menu. One of three init methods fills the icon child
 * (index 1) with a player's or hero's data, sets which stats light up on selection, and for two of
 * them stores a click action. Event-system select and deselect calls scale that icon and fade the
 * arrow group (child index 0). The Button's onClick runs OnClick, which, when a pick parent is
 * set, may lock the slot through DisableSelection before handing its ID, hero, highlight and
 * function to UI_Trial_Pick.PerformFunction. SetActive switches the slot on or off, moving focus
 * to a navigation neighbour when the selected slot goes off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Globalization;

public class UI_Trial_Distribute_Cards_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    //======= SERIALIZE FIELDS =======\\
    [SerializeField] private PlayerSaveObj playerSave;
    [SerializeField] GameObject PlayerIcon;
    [SerializeField] GameObject SelectionArrow;
    [SerializeField] GameObject SelectionBlocker;
    /// <summary>
    /// Replaced from the shared data library in InitDistributeCards and in the player branch of the
    /// PlayerInfo Pick_Init, so the Inspector value is overwritten before it is compared with a
    /// player id.
    /// </summary>
    [SerializeField] private Int_Reference DataBaseId;

    //======= PRIVATE VARIABLES =======\\
    private bool isMoused;
    /// <summary>
    /// Written by OnSelect and OnDeselect even while inactive, so SetActive knows whether it must
    /// undo highlights and move focus away from this slot.
    /// </summary>
    public bool isSelected;
    /// <summary>
    /// Chooses which parts of the icon light up while the slot is selected: energy, card count,
    /// both, or nothing.
    /// </summary>
    public enum highlightType
    {
        energy,
        card,
        both,
        none
    }
    /// <summary>
    /// Passed on to PerformFunction; within this class only select changes behaviour, making a
    /// click lock the slot through DisableSelection.
    /// </summary>
    public enum selectionFunction
    {
        addition,
        subtraction,
        nothing,
        select
    }
    /// <summary>
    /// Gates the select, deselect and click handling; false until an init method finishes, then
    /// changed by SetActive and DisableSelection.
    /// </summary>
    private bool isActive = false;
    /// <summary>
    /// ID reported to PerformFunction; parsed from PlayerInfo.id or taken directly from the caller,
    /// depending on the init path.
    /// </summary>
    private int PlayerID;
    private MainMenuHeroScoll.Heroes hero;
    private UI_Trial_Pick.selectionType selection;
    public int position;
    public bool isSpell = false;
    private highlightType highlight_type;
    private selectionFunction selection_function;
    private UI_Trial_Distribute_Cards parent;
    /// <summary>
    /// Stays null for slots set up by InitDistributeCards, so their clicks only fire OnClickEvent
    /// and never reach PerformFunction.
    /// </summary>
    private UI_Trial_Pick pick_parent = null;
    /// <summary>
    /// Decided by totalPos in each init method; when false, selection leaves the arrow group's
    /// alpha untouched.
    /// </summary>
    private bool showArrows = false;

    //======= EVENTS =======\\
    public UnityEvent OnClickEvent; // when you hit submit

    //======= START =======\\
    void Start()
    {
        // OnClick is hooked here once; SetActive(false) strips it and SetActive(true) restores it.
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Sets the slot up for card distribution: card count is highlighted on selection, the icon
    /// shows the player's name, icon, energy and cards, and the given action becomes the only
    /// runtime click listener.
    /// </summary>
    public void InitDistributeCards(PlayerInfo player, bool isGod, int totalPos, UI_Trial_Distribute_Cards parent, UnityAction clickAction)
    {
        this.parent = parent;
        highlight_type = highlightType.card;

        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");

        bool isSelf = false;
        // The player counts as self when its id string equals the current DataBaseId written as
        // text; for example id "42" matches a value of 42, while "042" does not.
        if(player.id == DataBaseId.value.ToString())
            isSelf = true;

        string name = player.name;
        string icon = player.Icon;
        int energy = player.EnergyLevel;
        int cardCount = player.cardCount;
        // int.Parse with the en-US culture throws a FormatException for a non-numeric id and an
        // OverflowException for one outside the int range, so ids must be plain integers.
        PlayerID = int.Parse(player.id, new CultureInfo("en-US"));

        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init(PlayerID, name, icon, isGod, energy, cardCount, isSelf);
        if(isSelf)
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_King();
        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();

        // Arrows only for small layouts: totalPos 4 shows them, totalPos 5 hides them.
        if (totalPos <= 4)
        {
            this.showArrows = true;
        }
        else
        {
            this.showArrows = false;
        }

        // RemoveAllListeners drops only runtime listeners, so repeated initialisation never stacks
        // click actions while listeners set in the Inspector stay attached.
        OnClickEvent.RemoveAllListeners();
        OnClickEvent.AddListener(clickAction);

        isActive = true;
    }
    /// <summary>
    /// Pick setup from a bare ID: the hero branch shows the given hero with energy 5 and the
    /// variation stored in the player save, and the other branch shows a fixed name, icon, energy 5
    /// and card count 5, never marked as self. OnClickEvent is left as it was.
    /// </summary>
    public void Pick_Init(UI_Trial_Pick.selectionType type, int playerID, MainMenuHeroScoll.Heroes hero, bool isGod, int totalPos, highlightType highlight, selectionFunction function, UI_Trial_Pick p)
    {
        pick_parent = p;

        highlight_type = highlight;
        selection = type;
        selection_function = function;
        this.hero = hero;

        if (type == UI_Trial_Pick.selectionType.hero)
        {
            int energy = 5;

            PlayerID = playerID;

            Debug.Log(hero);
            int heroVariation = playerSave.GetHeroVariationID(hero);

            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init_Hero(hero, isGod, energy, heroVariation);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
        }
        else
        {
            bool isSelf = false;
            string name = "Compymono";
            string icon = "Profile_9_2";
            int energy = 5;
            int cardCount = 5;
            PlayerID = playerID;

            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init(PlayerID, name, icon, isGod, energy, cardCount, isSelf);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
        }

        // The pick threshold is 8 rather than 4, so totalPos 6 shows arrows here but not in
        // InitDistributeCards.
        if (totalPos <= 8)
        {
            this.showArrows = true;
        }
        else
        {
            this.showArrows = false;
        }

        isActive = true;
    }
    /// <summary>
    /// Pick setup from card and player data: the hero branch reads energy and variation from the
    /// UI_Mat_Card, and the other branch reads the PlayerInfo as InitDistributeCards does. When
    /// type is hero, hero must not be null, because its fields are read there without a check.
    /// </summary>
    public void Pick_Init(UI_Trial_Pick.selectionType type, PlayerInfo playerInfo, UI_Mat_Card hero, bool isGod, int totalPos, highlightType highlight, selectionFunction function, UI_Trial_Pick p, UnityAction clickAction)
    {
        pick_parent = p;

        highlight_type = highlight;
        selection = type;
        selection_function = function;
        // With a null hero the field keeps whatever hero an earlier init stored, and OnClick
        // passes that value on.
        if (hero != null)
        {
            this.hero = hero.hero;
        }

        if (type == UI_Trial_Pick.selectionType.hero)
        {
            int energy = hero.energy;
            Debug.Log(hero);
            int heroVariation = hero.variationID;

            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init_Hero(hero.hero, isGod, energy, heroVariation);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
        }
        else
        {
            DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");

            bool isSelf = false;
            if (playerInfo.id == DataBaseId.value.ToString())
                isSelf = true;

            string name = playerInfo.name;
            string icon = playerInfo.Icon;
            int energy = playerInfo.EnergyLevel;
            int cardCount = playerInfo.cardCount;
            // Same numeric-id requirement as in InitDistributeCards; a non-integer id throws here.
            PlayerID = int.Parse(playerInfo.id, new CultureInfo("en-US"));

            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init(PlayerID, name, icon, isGod, energy, cardCount, isSelf);
            gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
        }

        if (totalPos <= 8)
        {
            this.showArrows = true;
        }
        else
        {
            this.showArrows = false;
        }

        // Replaces earlier runtime click actions so each opening triggers only the latest one.
        OnClickEvent.RemoveAllListeners();
        OnClickEvent.AddListener(clickAction);

        isActive = true;
    }

    //======= MOUSE EVENTS =======\\
    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
    }

    //======= SELECT EVENTS =======\\
    public void OnSelect(BaseEventData eventData)
    {
        // Recorded before the isActive check so SetActive can still react to a slot that was
        // selected while inactive.
        isSelected = true;
        if (isActive)
        {
            switch (highlight_type)
            {
                case highlightType.energy:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(true);
                        break;
                    }
                case highlightType.card:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Cards(true);
                        break;
                    }
                case highlightType.both:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(true);
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Cards(true);
                        break;
                    }
                case highlightType.none:
                    {
                        break;
                    }
            }
            // Play Sound
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_ProfileIcon_Select_Play");

            // Animate Card
            LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);
            // Cancelling first stops any running scale or fade on the icon; forcing alpha to 1
            // makes a half-faded icon fully visible before it grows to 1.1 over 0.5 s.
            gameObject.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 1;
            LeanTween.scale(gameObject.transform.GetChild(1).gameObject, new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();

            // Animate Arrows
            if (showArrows)
            {
                // Arrows fade in over 0.2 s; OnDeselect and SetActive fade them back to 0 at the
                // same speed.
                LeanTween.alphaCanvas(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), 1, .2f).setEaseOutExpo();
            }
        }
    }
    /// <summary>
    /// Mirror of OnSelect: turns the same highlights off, shrinks the icon back to scale 1 and
    /// fades the arrows out, with no sound.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if (isActive)
        {
            switch (highlight_type)
            {
                case highlightType.energy:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(false);
                        break;
                    }
                case highlightType.card:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Cards(false);
                        break;
                    }
                case highlightType.both:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(false);
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Cards(false);
                        break;
                    }
                case highlightType.none:
                    {
                        break;
                    }
            }
            // Animate Card
            LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);
            LeanTween.scale(gameObject.transform.GetChild(1).gameObject, Vector3.one, .5f).setEaseOutExpo();

            // Animate Arrows
            if (showArrows)
            {
                LeanTween.alphaCanvas(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();
            }
        }
    }

    /// <summary>
    /// When the slot is selected, its highlights are set to value, yet the icon always returns to
    /// scale 1 and the arrows fade out, whichever value is passed. isActive is written last, after
    /// the listener and focus changes.
    /// </summary>
    public void SetActive(bool value)
    {
        if (isSelected)
        {
            switch (highlight_type)
            {
                case highlightType.energy:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(value);
                        break;
                    }
                case highlightType.card:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Cards(value);
                        break;
                    }
                case highlightType.both:
                    {
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(value);
                        gameObject.transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Cards(value);
                        break;
                    }
                case highlightType.none:
                    {
                        break;
                    }
            }
            // Animate Card
            LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);
            LeanTween.scale(gameObject.transform.GetChild(1).gameObject, Vector3.one, .5f).setEaseOutExpo();

            // Animate Arrows
            if (showArrows)
            {
                LeanTween.alphaCanvas(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();
            }
        }

        // Deactivation removes every onClick listener, including the OnClick hook added in Start,
        // and activation adds the OnClick hook back.
        if (!value)
        {
            // This also drops any other runtime listeners added to the Button, not only OnClick.
            gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            // Focus moves to the first non-null explicit neighbour, tried left, right, up, then
            // down; with none set, focus stays on this slot.
            if (isSelected)
            {
                if (gameObject.GetComponent<Button>().navigation.selectOnLeft != null)
                {
                    gameObject.GetComponent<Button>().navigation.selectOnLeft.Select();
                }
                else if (gameObject.GetComponent<Button>().navigation.selectOnRight != null)
                {
                    gameObject.GetComponent<Button>().navigation.selectOnRight.Select();
                }
                else if (gameObject.GetComponent<Button>().navigation.selectOnUp != null)
                {
                    gameObject.GetComponent<Button>().navigation.selectOnUp.Select();
                }
                else if (gameObject.GetComponent<Button>().navigation.selectOnDown != null)
                {
                    gameObject.GetComponent<Button>().navigation.selectOnDown.Select();
                }
            }
        }
        else
        {
            // Removing before adding keeps OnClick from being registered twice when an already
            // active slot is activated again.
            gameObject.GetComponent<Button>().onClick.RemoveListener(OnClick);
            gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
        }

        isActive = value;
    }
    public bool GetActive()
    {
        return isActive;
    }

    /// <summary>
    /// With a pick parent, a select function locks the slot for every highlight type before the
    /// parent is told. OnClickEvent fires even when the slot is inactive, though clicks on a
    /// deactivated Button no longer reach here because SetActive(false) removed this listener.
    /// </summary>
    public void OnClick()
    {
        if (isActive)
        {
            switch (highlight_type)
            {
                case highlightType.energy:
                    {
                        break;
                    }
                case highlightType.card:
                    {

                        break;
                    }
                case highlightType.both:
                    {

                        break;
                    }
                case highlightType.none:
                    {
                        break;
                    }
            }

            if (pick_parent != null)
            {
                switch (highlight_type)
                {
                    case highlightType.card:
                        {
                            switch (selection_function)
                            {
                                case selectionFunction.addition:
                                    {
                                        break;
                                    }
                                case selectionFunction.subtraction:
                                    {
                                        break;
                                    }
                                case selectionFunction.nothing:
                                    {
                                        break;
                                    }
                                case selectionFunction.select:
                                    {
                                        DisableSelection();
                                        break;
                                    }
                            }
                            
                            break;
                        }
                    case highlightType.energy:
                        {
                            switch (selection_function)
                            {
                                case selectionFunction.addition:
                                    {
                                        break;
                                    }
                                case selectionFunction.subtraction:
                                    {
                                        break;
                                    }
                                case selectionFunction.nothing:
                                    {
                                        break;
                                    }
                                case selectionFunction.select:
                                    {
                                        DisableSelection();
                                        break;
                                    }
                            }
                            
                            break;
                        }
                    case highlightType.both:
                        {
                            switch (selection_function)
                            {
                                case selectionFunction.addition:
                                    {
                                        break;
                                    }
                                case selectionFunction.subtraction:
                                    {
                                        break;
                                    }
                                case selectionFunction.nothing:
                                    {
                                        break;
                                    }
                                case selectionFunction.select:
                                    {
                                        DisableSelection();
                                        break;
                                    }
                            }
                            
                            break;
                        }
                    case highlightType.none:
                        {
                            if (selection_function == selectionFunction.select)
                            {
                                DisableSelection();
                            }
                            break;
                        }
                }
                // Runs after DisableSelection, so a slot locked by this click is already inactive
                // when the parent reacts.
                pick_parent.PerformFunction(PlayerID, hero, highlight_type, selection_function, selection);
            }
        }
        OnClickEvent.Invoke();
    }

    /// <summary>
    /// Turns the slot off through SetActive(false), then brings the blocker in: it starts at 1.2
    /// scale, fades to full alpha and shrinks to 1 over 0.5 s.
    /// </summary>
    public void DisableSelection()
    {
        SetActive(false);
        isActive = false;

        // Animate Ready
        LeanTween.cancel(SelectionBlocker);
        SelectionBlocker.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
        LeanTween.alphaCanvas(SelectionBlocker.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
        LeanTween.scale(SelectionBlocker.GetComponent<RectTransform>(), Vector3.one, .5f).setEaseOutExpo();

        // With raycasts blocked, pointer clicks land on the blocker rather than on the slot
        // underneath.
        SelectionBlocker.GetComponent<CanvasGroup>().blocksRaycasts = true;
        SelectionBlocker.GetComponent<CanvasGroup>().interactable = true;
    }

    public void Add_Card()
    {
    }

    public void Remove_Energy()
    {
    }
}
