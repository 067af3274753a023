/*
 * Drives one hero card on the trial mat: it tilts toward the pointer, highlights on hover or
 * selection, shows a tooltip whose action depends on game state, and turns clicks into shared
 * click or long-tap events. Start pulls shared data references from
 * System_Scriptable_Data_Library, and the public Init must run before tooltips work, because it
 * sets the hero, the side and the initalised flag. Update runs every frame: it tracks pointer
 * containment, eases the tilt rotation, polls the long-tap audio cues and opens or closes the
 * tooltip. Cooldown state lives in Trial_Cooldown_Manager keyed by the hero's int value; this card
 * only mirrors that state with its overlay animations. Flip_Card swaps the card's art between its
 * two sides.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Threading.Tasks;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Linq;

/// <summary>
/// Lives on a child of a card root: this object's children 0 and 1 hold the hero art and the frame,
/// and its parent's children 0, 1 and 2 are the highlight layers and the ability token.
/// </summary>
public class UI_Mat_Card : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    [SerializeField] private GameObject EnergyImage;
    [SerializeField] private TextMeshProUGUI EnergyText;
    [SerializeField] private CanvasGroup CooldownParent;
    [SerializeField] private TextMeshProUGUI CooldownText;
    public MainMenuHeroScoll.Heroes hero;
    public bool active;
    /// <summary>
    /// True while a cooldown count above zero is displayed. AnimateCooldownLength uses it to choose
    /// between showing the number and sliding the overlay away.
    /// </summary>
    public bool cooldownFlipLock = false;
    /// <summary>
    /// Set when a card returns from off-cooldown on a different side than it left. It is cleared on
    /// the next tick.
    /// </summary>
    public bool cooldownFlipCheck = false;
    private bool side;
    public int variationID;
    public int energy;
    /// <summary>
    /// On touch input the first tap only selects the card and shows its tooltip text; the next tap
    /// acts on it.
    /// </summary>
    private bool selectedMobile;

    [SerializeField] private HeroList_Reference heroList;
    private bool isPassive;
    [SerializeField] private IntList_Reference oneOffs;
    /// <summary>
    /// Makes OnGodAbility run at most once per card, the first frame the hero is found in the
    /// one-off list.
    /// </summary>
    private bool oneOffCheck = true;
    private bool isGodCard;
    [SerializeField] private Int_Reference abilityCost;
    [SerializeField] private IntList_Reference lightActiveHeros;
    [SerializeField] private IntList_Reference darkActiveHeros;
    private bool abilityActive;
    public PlayerInfo summonPlayer;
    [SerializeField] private Int_Reference DataBaseId;
    [SerializeField] private PlayerList_Reference PlayersInGame;
    [SerializeField] private PlayerInfo currentPlayer;
    /// <summary>
    /// Tween ids are -1 until the first highlight or deselect, so cancelling is skipped before any
    /// tween exists.
    /// </summary>
    private int cardTweenA = -1;
    private int cardTweenB = -1;
    private int scaleTween = -1;
    private Int_Reference GodCardCooldown_Takeover;
    private IntList_Reference GodCardCooldownState;
    private Int_Reference Room_GameType;
    private bool playerClick;
    private FMOD.Studio.EventInstance eventInstance;
    /// <summary>
    /// Edge flags that make each long-tap sound start once per threshold crossing rather than every
    /// frame.
    /// </summary>
    private bool whiteDotTriggered, circleTriggered;
    public Int_Reference heroClickedID;
    public EventInstance clickEvent;
    public EventInstance longTapEvent;
    public Int_Reference currentStage;
    public Float_Refrence playerTapTime;

    /// <summary>
    /// Resolves the shared data references by key. It also wires OnClick to the Button on this
    /// object, so a Button component is required.
    /// </summary>
    void Start() {
        lightActiveHeros = System_Scriptable_Data_Library.instance.Get_Int_List("LightActive");
        darkActiveHeros = System_Scriptable_Data_Library.instance.Get_Int_List("ActiveDark");
        clickEvent = System_Scriptable_Data_Library.instance.Get_Event_Data("MatHeroClickedEvent");
        longTapEvent = System_Scriptable_Data_Library.instance.Get_Event_Data("UnityLongEvent");
        heroList = System_Scriptable_Data_Library.instance.Get_Hero_Data("heroList");
        oneOffs = System_Scriptable_Data_Library.instance.Get_Int_List("oneTimeCast");
        abilityCost = System_Scriptable_Data_Library.instance.Get_Int("heroCost");
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        heroClickedID = System_Scriptable_Data_Library.instance.Get_Int("MatHeroClickedID");
        playerTapTime = System_Scriptable_Data_Library.instance.Get_Float_Data("TapTime");
        currentStage = System_Scriptable_Data_Library.instance.Get_Int("currentStage");
        GodCardCooldownState = System_Scriptable_Data_Library.instance.Get_Int_List("GodCardCooldownState");
    }

    Camera mainCam;
    RectTransform currentRect;

    bool isMoused, isSelected, highlited;
    float x_mouse, y_mouse;
    int tweenID;
    Vector2 lastPos;

    void Update() {
        // Caches the camera and the parent rect lazily. Seeding lastPos here makes the first
        // frame's velocity zero.
        if(mainCam == null || currentRect == null) {
            mainCam = Camera.main;
            currentRect = transform.parent.GetComponent<RectTransform>();
            lastPos = currentRect.anchoredPosition;
        }

        // Zeroed every frame so the tilt target returns to flat whenever the pointer is not over a
        // hovered or selected card.
        x_mouse = 0;
        y_mouse = 0;

        if(isMoused || isSelected) {
            // The hover flag alone is not enough; the pointer must actually be inside the rect.
            // The local point is rotated into tilt axes, so x tilt comes from -y and y tilt from
            // x.
            if(RectTransformUtility.RectangleContainsScreenPoint(currentRect, Input.mousePosition, mainCam)) {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(currentRect, Input.mousePosition, mainCam, out Vector2 localPoint);
                x_mouse = -localPoint.y;
                y_mouse = localPoint.x;

                if(!highlited) {
                    highlight_anim();
                }
            } else if(highlited) {
                Deselect_Anim();
                highlited = false;
                selectedMobile = false;
                UI_Cursor.instance.canHold = false;
            }
        } else if(highlited) {
            Deselect_Anim();
            highlited = false;
            selectedMobile = false;
            UI_Cursor.instance.canHold = false;
        }

        //Set Current Position
        Vector3 workingVEC = (Vector3)((currentRect.anchoredPosition - lastPos) / Time.deltaTime);
        lastPos = currentRect.anchoredPosition;

        //Set Card Position
        Vector3 workingObj = Vector3.zero;
        // Worked example: a local point of (24, -36) gives x_mouse 36 and y_mouse 24. Dividing by
        // 12 gives 3 and 2, and the clamp turns these into 2 and 2.
        workingObj.x = x_mouse;
        workingObj.y = y_mouse;

        workingObj.x /= 12;
        workingObj.y /= 12;

        workingObj.x = Mathf.Clamp(workingObj.x, -2, 2);
        workingObj.y = Mathf.Clamp(workingObj.y, -2, 2);

        // Worked example: moving 7 units right in a 0.02 s frame gives a velocity of 350, so 350 /
        // 14 = 25 is added to y, and the next clamp cuts it to 20.
        workingObj.x += -workingVEC.y / 14;
        workingObj.y += workingVEC.x / 14;

        workingObj.x = Mathf.Clamp(workingObj.x, -20, 20);
        workingObj.y = Mathf.Clamp(workingObj.y, -20, 20);

        // Cancelling the previous rotation tween every frame means only the newest target eases in
        // over 0.5 s, which keeps the tilt smooth without tweens stacking up.
        LeanTween.cancel(tweenID);

        tweenID = LeanTween.rotateLocal(currentRect.gameObject, workingObj, 0.5f).setEaseOutExpo().id;

        bool godAbility = false;
        // A hero in the one-off cast list counts as a god ability. The grey tint runs only on the
        // first frame it is found.
        foreach(int item in oneOffs.value)
        {
            if(item == ((int)hero))
            {
                godAbility = true;
                if(oneOffCheck)
                {
                    OnGodAbility();
                    oneOffCheck = false;
                }
            }
        }

        //Turn ON the circle if these conditions are ticked
        if(!isPassive && !godAbility && active)
        {
            LongTapSound();
        }

        // During stage 5 a right click on a highlighted active card acts as a long tap.
        if(active && highlited && currentStage.value == 5 && Input.GetMouseButtonDown(1))
        {
            heroClickedID.value = (int)hero;
            longTapEvent.value.Invoke();
        }

        // tooltipShown limits the tooltip to one opening per hover entry. Leaving the rect hides
        // it at once and then starts a fresh delayed re-check, stopping any pending one.
        if(initalised) {
            if(RectTransformUtility.RectangleContainsScreenPoint(currentRect, Input.mousePosition, mainCam)) {
                if(tooltipShown < 1 && highlited) {
                    tooltipShown++;
                    ShowTooltip(hero, false);
                    return;
                }
            } else if(tooltipShown > 0) {
                tooltipShown = 0;
                HideTooltip();

                if(delayCheck != null) {
                    StopCoroutine(delayCheck);
                }
                delayCheck = StartCoroutine(DelayTooltipHide());
            }
        }
    }

    private bool initalised;

    int tooltipShown;

    Coroutine delayCheck;

    /// <summary>
    /// Re-checks twice, at 0.21 s and 0.42 s after leaving, and hides the tooltip again each time
    /// the pointer is still outside the rect.
    /// </summary>
    IEnumerator DelayTooltipHide()
	{
		yield return new WaitForSeconds(0.21f);
		if(!RectTransformUtility.RectangleContainsScreenPoint(currentRect, Input.mousePosition, mainCam))
		{
			HideTooltip();
		}
		yield return new WaitForSeconds(0.21f);
		if(!RectTransformUtility.RectangleContainsScreenPoint(currentRect, Input.mousePosition, mainCam))
		{
			HideTooltip();
		}
	}

    /// <summary>
    /// Sets the card's identity and derived flags. Only stage 5 makes the card active. Both lookup
    /// loops keep the last match; if nothing matches, currentPlayer and isPassive keep their
    /// previous values.
    /// </summary>
    private void Init(MainMenuHeroScoll.Heroes hero, bool side, int variationID) {
        this.hero = hero;
        this.side = side;
        this.variationID = variationID;

        initalised = true;

        currentStage = System_Scriptable_Data_Library.instance.Get_Int("currentStage");
        if(currentStage.value == 5)
        {
            active = true;
        }
        else
        {
            active = false;
        }

        foreach(PlayerInfo playersss in PlayersInGame.value)
        {
            if(playersss.id == DataBaseId.value.ToString())
            {
                currentPlayer = playersss;
            }
        }

        foreach(HeroData heross in heroList.value)
        {
            if(heross.heroId == (int)hero)
            {
                isPassive = heross.passiveHero;
            }
        }

        // Hero value 0 and base_makari are the two god cards. ToggleCooldown and ShowTooltip
        // repeat the same test.
        if ((int)hero == 0 || hero == MainMenuHeroScoll.Heroes.base_makari)
        {
            isGodCard = true;
        }
        else
        {
            isGodCard = false;
        }

        // Falls back to 1 energy. After the public Init, this happens only when abilityCost is 0,
        // for example Set_Energy(0) followed by Set_Energy(1).
        if(energy == 0)
        {
            Set_Energy(1);
        }

        // Needs a Text_Resrouces component on this object to fill the cooldown label.
        GetComponent<Text_Resrouces>().Get_String("TrialText", "CARD_COOLDOWN_TOOLTIP", CooldownText, false);
    }

    /// <summary>
    /// summonPlayer must be set here, before ShowTooltip reads its name. Energy is set before the
    /// private Init so the zero check sees the cost.
    /// </summary>
    public void Init(MainMenuHeroScoll.Heroes hero, bool side, int variation, PlayerInfo summonPlayer) {
        this.summonPlayer = summonPlayer;
        Set_Energy(abilityCost.value);
        Init(hero, side, variation);
    }

    /// <summary>
    /// Each call pulses the energy icon to 1.1 and back over two 0.25 s tweens. Sounds play only
    /// within 0.5 s of a player click, and only when the value rises or falls.
    /// </summary>
    public void Set_Energy(int energy) {
        int oldEnergy = this.energy;

        this.energy = energy;

        LeanTween.cancel(EnergyImage);
        LeanTween.scale(EnergyImage.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutExpo().setOnComplete(() => {
            LeanTween.scale(EnergyImage.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutExpo();
        });

        EnergyText.text = energy.ToString();

        if(playerClick) {
            if(this.energy > oldEnergy) {
                AudioControlSystem.SFXSwitchBoard("AddHeroEnergy", "Trial");
            } else if(this.energy < oldEnergy) {
                AudioControlSystem.SFXSwitchBoard("LoseEnergy", "Trial");
            }
        }
    }

    private bool tokenShown;

    /// <summary>
    /// The token is the parent's child 2. tokenShown makes repeated calls no-ops; the token fades
    /// in while shrinking from 1.1 to 1.
    /// </summary>
    public void Activate_Ability_Token() {
        if(tokenShown) {
            return;
        }

        tokenShown = true;

        LeanTween.cancel(this.gameObject.transform.parent.GetChild(2).gameObject);
        this.gameObject.transform.parent.GetChild(2).gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.alphaCanvas(this.gameObject.transform.parent.GetChild(2).gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        LeanTween.scale(this.gameObject.transform.parent.GetChild(2).gameObject.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();



        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Appear");
    }

    /// <summary>
    /// Reverses Activate_Ability_Token, fading the token out and growing it back to 1.1. A second
    /// call does nothing.
    /// </summary>
    public void Hide_Ability_Token() {
        if(!tokenShown) {
            return;
        }

        tokenShown = false;

        LeanTween.cancel(this.gameObject.transform.parent.GetChild(2).gameObject);
        LeanTween.alphaCanvas(this.gameObject.transform.parent.GetChild(2).gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
        LeanTween.scale(this.gameObject.transform.parent.GetChild(2).gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Flips the hero's cooldown in the manager and then writes its length: 1 by default, the
    /// takeover rule for god cards in game type 1, or -1 when toggled off.
    /// </summary>
    public void ToggleCooldown() {
        int newCooldown = 1;
        if((int)hero == 0 || hero == MainMenuHeroScoll.Heroes.base_makari)
        {
            Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
            // In game type 0 god cards return before any toggle, so their cooldown state never
            // changes.
            if(Room_GameType.value == 0)
            {
                return;
            }
        }

        Trial_Cooldown_Manager.instance.ToggleCooldown((int)hero);

        LeanTween.cancel(CooldownParent.gameObject);
        if(Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero)) {
            if((int)hero == 0 || hero == MainMenuHeroScoll.Heroes.base_makari)
            {
                Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
                if(Room_GameType.value == 1)
                {
                    newCooldown = TakeoverGodCooldown();
                }
            }
            // For a god card's repeat cooldown, TakeoverGodCooldown has already written this same
            // value.
            Trial_Cooldown_Manager.instance.SetCooldown((int)hero, newCooldown);
            LeanTween.alphaCanvas(CooldownParent, 1f, 0.5f).setEaseOutExpo();
            LeanTween.scale(CooldownParent.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            LeanTween.cancel(CooldownParent.transform.GetChild(1).gameObject);
            // The overlay's child 1 is forced to full alpha; it is dimmed to 0.4 once the count
            // reaches zero.
            CooldownParent.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            // -1 is the value written when the cooldown is toggled off.
            Trial_Cooldown_Manager.instance.SetCooldown((int)hero, -1);
            LeanTween.alphaCanvas(CooldownParent, 0f, 0.5f).setEaseOutExpo();
            LeanTween.scale(CooldownParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 1f).setEaseOutExpo();
        }
    }

    /// <summary>
    /// Does anything only when the manager holds an off-cooldown entry that is not -1. The count is
    /// read after the entry has been moved. A zero count unlocks and dims the overlay; a larger
    /// count locks and animates the number.
    /// </summary>
    public void InitFromOffCooldown(int heroID, bool summoningSide) {
        if(Trial_Cooldown_Manager.instance.GetOffCooldown(heroID) != -1) {
            if(summoningSide != Trial_Cooldown_Manager.instance.GetOffSide(heroID))
            {
                cooldownFlipCheck =  true;
            }
            Trial_Cooldown_Manager.instance.MoveFromOffCooldown(heroID);

            int cooldowns = Trial_Cooldown_Manager.instance.GetCooldown(heroID);

            LeanTween.alphaCanvas(CooldownParent, 1f, 0.5f).setEaseOutExpo();
            LeanTween.scale(CooldownParent.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            LeanTween.cancel(CooldownParent.transform.GetChild(1).gameObject);
            CooldownParent.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 1f;

            if(cooldowns == 0)
            {
                cooldownFlipLock = false;
                LeanTween.cancel(CooldownParent.transform.GetChild(1).gameObject);
                LeanTween.alphaCanvas(CooldownParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.4f, 0.5f).setEaseOutExpo();
            }
            else
            {
                cooldownFlipLock = true;
                AnimateCooldownLength();
            }
        }
    }

    /// <summary>
    /// Calls on a hero that is not on cooldown only log. A count of zero after the tick unlocks the
    /// card and dims the overlay, and the count display is refreshed either way.
    /// </summary>
    public void TickDownCooldown() {
        if(Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero)) {
            Trial_Cooldown_Manager.instance.TickCooldown((int)hero);
            cooldownFlipCheck = false;

            if(Trial_Cooldown_Manager.instance.GetCooldown((int)hero) == 0) {

                // One or more cards will be unlocked from flip. Reset associated variables.
                cooldownFlipLock = false;

                
                LeanTween.cancel(CooldownParent.transform.GetChild(1).gameObject);
                LeanTween.alphaCanvas(CooldownParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.4f, 0.5f).setEaseOutExpo();
            }

            AnimateCooldownLength();
        } else {
            Debug.Log("Cooldown already ended.");
        }
    }

    /// <summary>
    /// The shared GodCardCooldownState list outlives this card. A god's first cooldown therefore
    /// lasts 1, and every later one uses the takeover value, so with a takeover of 3 the sequence
    /// is 1, then 3, 3 and so on.
    /// </summary>
    private int TakeoverGodCooldown()
    {
        GodCardCooldownState = System_Scriptable_Data_Library.instance.Get_Int_List("GodCardCooldownState");
        if(!GodCardCooldownState.value.Contains((int)hero))
        {
            //Is First Time on Cooldown for current God, add to List and move on to special cooldown period
            GodCardCooldownState.value.Add((int)hero);

            return 1;
        }
        else
        {
            GodCardCooldown_Takeover = System_Scriptable_Data_Library.instance.Get_Int("GodCardCooldown_Takeover");
            Trial_Cooldown_Manager.instance.SetCooldown((int)hero, GodCardCooldown_Takeover.value);

            //Set The God's next cooldown, show display.
            CooldownParent.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = GodCardCooldown_Takeover.value + " " + "<sprite=33>";
            cooldownFlipLock = true;
            AnimateCooldownLength();

            return GodCardCooldown_Takeover.value;
        }
    }

    bool animatingCooldown;

    /// <summary>
    /// Re-entrant calls retry every 0.1 s until the running animation clears its flag.
    /// </summary>
    public void AnimateCooldownLength() {
        if(animatingCooldown) {
            LeanTween.delayedCall(0.1f, AnimateCooldownLength);
            return;
        }

        animatingCooldown = true;

        // Unlocked: the count fades out and the overlay's top slides from its current offset to 0
        // over 0.5 s. The flag clears when the fade completes.
        if(!cooldownFlipLock)
        {
            LeanTween.alphaCanvas(CooldownParent.transform.GetChild(2).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() => {
                animatingCooldown = false;
            });

            float topPoint = CooldownParent.GetComponent<RectTransform>().GetTop();
            LeanTween.value(CooldownParent.transform.GetChild(2).gameObject, topPoint, 0, 0.5f).setEaseOutExpo().setOnUpdate((float value) => {
                CooldownParent.GetComponent<RectTransform>().SetTop(value);
            });
        }
        else
        {
            // Locked: the count is captured now and the top is set to -50. The number shrinks and
            // fades, then the new text pops from 1.1 to 1. The flag clears after a fixed 1 s.
            int cooldownCount = Trial_Cooldown_Manager.instance.GetCooldown((int)hero);

            CooldownParent.GetComponent<RectTransform>().SetTop(-50);

            LeanTween.alphaCanvas(CooldownParent.transform.GetChild(2).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
            LeanTween.scale(CooldownParent.transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(0.9f, 0.9f, 1f), 0.5f).setEaseOutExpo().setOnComplete(() => {
                CooldownParent.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = cooldownCount + " " + "<sprite=33>";
                CooldownParent.transform.GetChild(2).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);

                LeanTween.alphaCanvas(CooldownParent.transform.GetChild(2).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
                LeanTween.scale(CooldownParent.transform.GetChild(2).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
            });

            LeanTween.delayedCall(1, () => {
                animatingCooldown = false;
            });
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isMoused = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        isMoused = false;
    }

    /// <summary>
    /// When the pointer is over the card, Update highlights it instead, so this branch covers
    /// keyboard or controller selection.
    /// </summary>
    public void OnSelect(BaseEventData eventData) {
        isSelected = true;

        if(!highlited && !isMoused) {
            highlight_anim();
        }
    }

	/// <summary>
	/// Deselection always drops the highlight, the touch selection and the cursor hold, whatever
	/// the pointer is doing.
	/// </summary>
	public void OnDeselect(BaseEventData eventData)
	{
        isSelected = false;

        Deselect_Anim();
        highlited = false;
        selectedMobile = false;
        UI_Cursor.instance.canHold = false;
    }

    /// <summary>
    /// Plays the hover sound and scales the parent's children 0 and 1 to 1.1. The parent becomes
    /// the last sibling so it draws above the other cards. Energy colours are inverted to white on
    /// black.
    /// </summary>
    private void highlight_anim()
    {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Hover");
        highlited = true;
        if(cardTweenA != -1) {
            LeanTween.cancel(cardTweenA);
            LeanTween.cancel(cardTweenB);
            LeanTween.cancel(scaleTween);
        }
        cardTweenA = LeanTween.scale(this.transform.parent.GetChild(0).gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), 0.5f).setEaseOutExpo().id;
        cardTweenB = LeanTween.scale(this.transform.parent.GetChild(1).gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), 0.5f).setEaseOutExpo().id;
        this.gameObject.transform.parent.SetAsLastSibling();

        EnergyImage.GetComponent<Image>().color = Color.white;
        EnergyText.color = Color.black;	
        
        //TURN ON THE CIRCLE IF THIS CONDITIONS ARE TICKED
        bool godAbility = false;
        foreach(int item in oneOffs.value)
        {
            if(item == ((int)hero))
            {
                godAbility = true;
            }
        }
        // Cursor hold is granted only to active, non-passive, non-one-off heroes. On touch this
        // happens only after the selecting tap; otherwise it is granted immediately.
        if(!isPassive && !godAbility && active)
        {
            if(selectedMobile && Input_Master.instance.inputType == Input_Master.ControlType.Touch) {
                UI_Cursor.instance.canHold = true;
            }
            if(Input_Master.instance.inputType != Input_Master.ControlType.Touch) {
                UI_Cursor.instance.canHold = true;
            }
        }

        scaleTween = LeanTween.alphaCanvas(this.transform.parent.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo().id;
    }

    /// <summary>
    /// Polled each frame. The loading loop stops immediately on left release or when the card loses
    /// its highlight.
    /// </summary>
    public void LongTapSound()
    {

        if(Input.GetMouseButtonUp(0))
        {
            AudioControlSystem.StopAudioEvent(eventInstance, 0f, FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        if(!highlited)
        {
            AudioControlSystem.StopAudioEvent(eventInstance, 0f, FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        // The finish sound fires once each time the cursor's inner dot passes 0.9 alpha, and it
        // re-arms when the alpha drops back.
        if(UI_Cursor.instance.gameObject.transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().alpha > 0.9)
        {
            if(!whiteDotTriggered)
            {
                whiteDotTriggered = true;
                AudioControlSystem.SFXSwitchBoard("ActivateFinish", "Trial");
                
            }
        }
        else
        {
            whiteDotTriggered = false;
        }

        // The loading loop starts once each time the cursor ring fill passes 0.21, and it re-arms
        // when the fill falls back.
        if(UI_Cursor.instance.gameObject.transform.GetChild(0).GetComponent<Image>().fillAmount > 0.21)
        {
            if(!circleTriggered)
            {
                circleTriggered = true;
                eventInstance = AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_ActivateLoad");
            }
        }
        else
        {
            circleTriggered = false;
        }
    }

    /// <summary>
    /// Toggles the side and crossfades the art. Copies of the current art and frame are parented
    /// here and fade out over 0.5 s before being destroyed, while the new sprites load underneath.
    /// </summary>
    public void Flip_Card() {
        side = !side;

        Deselect_Anim();

        int variation = variationID;

        // Art index is (variationID + 1) * 2, minus 1 on the true side. For variationID 0 that
        // gives 1 for the true side and 2 for the other side.
        variation++;
        variation *= 2;

        GameObject tmp_prev_heroFace = Instantiate(this.gameObject.transform.GetChild(1).gameObject);
        GameObject tmp_prev_heroCard = Instantiate(this.gameObject.transform.GetChild(0).gameObject);

        tmp_prev_heroCard.transform.SetParent(this.transform, false);
        tmp_prev_heroFace.transform.SetParent(this.transform, false);
        LeanTween.alphaCanvas(tmp_prev_heroFace.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
        LeanTween.alphaCanvas(tmp_prev_heroCard.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo().setDestroyOnComplete(true);

        if(side) {
            variation--;

            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.heroGod), this.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>());
        } else {
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil), this.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>());
        }

        UpdateImageAsync(Resource_Master.Get_Hero_File(hero, variation), this.gameObject.transform.GetChild(0).gameObject.GetComponent<Image>());
    }

    /// <summary>
    /// Returns both highlight layers to scale 1, fades the parent's child 0 out over 0.2 s and
    /// restores black-on-white energy colours.
    /// </summary>
    public void Deselect_Anim()
    {
        if(cardTweenA != -1) {
            LeanTween.cancel(cardTweenA);
            LeanTween.cancel(cardTweenB);
            LeanTween.cancel(scaleTween);
        }
        cardTweenA = LeanTween.scale(this.transform.parent.GetChild(0).gameObject.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo().id;
        cardTweenB = LeanTween.scale(this.transform.parent.GetChild(1).gameObject.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo().id;
        scaleTween = LeanTween.alphaCanvas(this.transform.parent.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo().id;

        EnergyImage.GetComponent<Image>().color = Color.black;
        EnergyText.color = Color.white;
    }

    /// <summary>
    /// Refreshes the shared references and the current player, hides any open panel, then picks one
    /// tooltip action. This method reads summonPlayer.name, so the public Init must have set
    /// summonPlayer.
    /// </summary>
    public void ShowTooltip(MainMenuHeroScoll.Heroes hero, bool justText) {
        lightActiveHeros = System_Scriptable_Data_Library.instance.Get_Int_List("LightActive");
        darkActiveHeros = System_Scriptable_Data_Library.instance.Get_Int_List("ActiveDark");
        oneOffs = System_Scriptable_Data_Library.instance.Get_Int_List("oneTimeCast");
        abilityCost = System_Scriptable_Data_Library.instance.Get_Int("heroCost");
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        foreach(PlayerInfo playersss in PlayersInGame.value)
        {
            if(playersss.id == DataBaseId.value.ToString())
            {
                currentPlayer = playersss;
            }
        }

        GameObject tool_tip = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Tooltip);
        tool_tip.GetComponent<UI_Trial_Tooltip>().Hide_Panel();

        string imageA = summonPlayer.name;
        bool noPlayers = false;
        UI_Trial_Tooltip.Action button = UI_Trial_Tooltip.Action.heroAddEnergy;

        // A current player with zero or negative EnergyLevel selects the "No" family of actions.
        if(currentPlayer.EnergyLevel <= 0)
        {
            noPlayers = true;
        }

        abilityActive = false;
        // An ability counts as active when the hero is in either the light or the dark active list
        // and is not passive.
        foreach(int checkBox in lightActiveHeros.value)
        {
            if(checkBox == ((int)hero) && !isPassive)
            {
                abilityActive = true;
            }
        }
        foreach(int checkBox in darkActiveHeros.value)
        {
            if(checkBox == ((int)hero) && !isPassive)
            {
                abilityActive = true;
            }
        }

        bool correctStance = true;
        // The stance is correct only when side differs from currentPlayer._Dark_DO_NOT_USE.
        if(side != !currentPlayer._Dark_DO_NOT_USE)
        {
            correctStance = false;
        }

        bool godAbility = false;
        foreach(int item in oneOffs.value)
        {
            if(item == ((int)hero))
            {
                godAbility = true;
            }
        }

        bool godAttack = false;
        // Because && binds before ||, this reads as hero 0 on the true side, or base_makari on the
        // false side.
        if(((int)hero) == 0 && side == true || hero == MainMenuHeroScoll.Heroes.base_makari && side == false)
        {
            godAttack = true;
        }

        // Order of precedence: passive, then ability active (cancel), god attack (flipped),
        // one-off (locked), on cooldown, energy below cost, and finally ability available. The
        // energy branch of each choice picks the Add or No variant.
        if(correctStance)
        {
            if(!noPlayers)
            {
                if(!isPassive)
                {
                    if(!abilityActive)
                    {
                        if(godAttack)
                        {
                            button = UI_Trial_Tooltip.Action.godAddFlipped;
                        }
                        else if(!godAbility)
                        {
                            if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
                            {
                                button = UI_Trial_Tooltip.Action.heroOnCool;
                            }
                            else if(this.energy < abilityCost.value)
                            {
                                button = UI_Trial_Tooltip.Action.heroAddEnergy;
                            }
                            else if(this.energy >= abilityCost.value)
                            {
                                button = UI_Trial_Tooltip.Action.heroAddAbility;
                            }
                        }
                        else
                        {
                            button = UI_Trial_Tooltip.Action.godAddLocked;
                        }   
                    }
                    else
                    {
                        button = UI_Trial_Tooltip.Action.heroCancelAbility;
                    }
                }
                else
                {
                    button = UI_Trial_Tooltip.Action.heroAddPasive;
                }
            }
            else
            {
                if(!isPassive)
                {
                    if(!abilityActive)
                    {
                        if(godAttack)
                        {
                            button = UI_Trial_Tooltip.Action.godNoFlipped;
                        }
                        else if(!godAbility)
                        {
                            if (Trial_Cooldown_Manager.instance.IsOnCooldown((int)hero))
                            {
                                button = UI_Trial_Tooltip.Action.heroOnCoolNoEnergy;
                            }
                            else if(this.energy < abilityCost.value)
                            {
                                button = UI_Trial_Tooltip.Action.heroNoEnergy;
                            }
                            else if(this.energy >= abilityCost.value)
                            {
                                button = UI_Trial_Tooltip.Action.heroNoAbility;
                            }
                        }
                        else
                        {
                            button = UI_Trial_Tooltip.Action.godNoLocked;
                        }
                    }
                    else
                    {
                        button = UI_Trial_Tooltip.Action.heroCancelNoEnergy;
                    }
                }
                else
                {
                    button = UI_Trial_Tooltip.Action.heroNoPassive;
                }
            }
        }
        else
        {
            // A wrong stance offers only diminish actions, chosen by whether the card holds any
            // energy, or the No variant when the player has none.
            if(!noPlayers)
            {
                if(this.energy > 0)
                {
                    button = UI_Trial_Tooltip.Action.heroAddDiminish;
                }
                else if(this.energy <= 0)
                {
                    button = UI_Trial_Tooltip.Action.heroTurnDiminish;
                }
            }
            else
            {
                button = UI_Trial_Tooltip.Action.heroNoDiminish;
            }
        }

        // justText refreshes the text of a panel that is already open; otherwise the panel is
        // shown anchored on the parent rect.
        if(justText)
        {
            tool_tip.GetComponent<UI_Trial_Tooltip>().UpdateText(hero, button, abilityCost.value, imageA, side, this.gameObject.transform.parent.GetComponent<RectTransform>(), active);    
        }
        else
        {
            tool_tip.GetComponent<UI_Trial_Tooltip>().Show_Panel(hero, button, abilityCost.value, imageA, side, this.gameObject.transform.parent.GetComponent<RectTransform>(), active);
        }
    }

    public void HideTooltip() {
        GameObject tool_tip = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Tooltip);
        tool_tip.GetComponent<UI_Trial_Tooltip>().Hide_Panel(hero);
    }

    /// <summary>
    /// Only active, highlighted cards in stage 5 respond. On touch, the first tap selects the card
    /// and shows its tooltip without acting. A tap time under 1.5 counts as a click, and anything
    /// longer fires the long-tap event.
    /// </summary>
    public void OnClick() {
        if(active && highlited && currentStage.value == 5)
        {
            if(!selectedMobile && Input_Master.instance.inputType == Input_Master.ControlType.Touch) {

                selectedMobile = true;
                UI_Cursor.instance.canHold = true;
                ShowTooltip(hero, true);
                return;
            } else if(playerTapTime.value < 1.5f) {
                // Bounce feedback: each highlight layer drops to scale 1 over 0.2 s, then returns
                // to 1.1.
                LeanTween.cancel(this.transform.parent.GetChild(0).gameObject);
                LeanTween.scale(this.transform.parent.GetChild(0).gameObject.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseOutExpo().setOnComplete(() => {
                    LeanTween.scale(this.transform.parent.GetChild(0).gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), 0.2f).setEaseOutExpo();
                });
                LeanTween.cancel(this.transform.parent.GetChild(1).gameObject);
                LeanTween.scale(this.transform.parent.GetChild(1).gameObject.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseOutExpo().setOnComplete(() => {
                    LeanTween.scale(this.transform.parent.GetChild(1).gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), 0.2f).setEaseOutExpo();
                });
                
                
                highlited = true;
                // Opens a 0.5 s window in which Set_Energy plays its gain or loss sound.
                playerClick = true;

                StartCoroutine(ClickCheckCountdown());

                if(UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players) != null && currentPlayer.EnergyLevel > 0) {
                    // The player id is parsed as an integer with a fixed en-US culture, so the
                    // result does not depend on device locale. A non-numeric id makes int.Parse
                    // throw a FormatException.
                    UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().Player_Use_Energy(int.Parse(currentPlayer.id, new System.Globalization.CultureInfo("en-US")), this.transform, true);
                } else {
                    AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_HeroCantUse_3");
                }

                // The hero id is published before the event is invoked, so listeners read the id
                // of the card that was clicked.
                heroClickedID.value = (int)hero;
                clickEvent.value.Invoke();
            }
            else
            {
                heroClickedID.value = (int)hero;
                longTapEvent.value.Invoke();
            }

            // Both click paths end by refreshing the tooltip text to reflect the new state.
            ShowTooltip(hero, true);
        }
    }

    /// <summary>
    /// Runs only after Init. It eases the tint from white to grey over 0.5 s.
    /// </summary>
    private void OnGodAbility()
    {
        if(initalised)
        {
            LeanTween.value(0, 1, 0.5f).setEaseOutExpo().setOnUpdate((float value) => {
                SetGodBorderColour(value);
            });
        }
    }

    private void SetGodBorderColour(float value)
    {
        Color whiteColour = Color.white;
        Color greyColour = new Color(0.7f, 0.7f, 0.7f, 1.0f);

        // At a value of 0.5 the lerp gives a grey of 0.85, which is applied to the frame child and
        // to this object's own image.
        Color newColour = Color.Lerp(whiteColour, greyColour, value);

        gameObject.transform.GetChild(1).GetComponent<Image>().color = newColour;
        gameObject.transform.GetComponent<Image>().color = newColour;
    }

    /// <summary>
    /// A cache hit sets the sprite at once with no fade. Otherwise, an empty image is blacked out
    /// while the load runs, and the loaded sprite fades from black to white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(string sprite, Image img) {
        if(Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite)) {
            img.sprite = Resource_Master.imageCache[sprite];

            return;
        }

        Task<Sprite> getImg = Resource_Master.Get_Graphic(sprite);

        if(img.sprite == null) {
            img.color = Color.black;
        }

        img.sprite = await getImg;

        LeanTween.value(img.gameObject, 0f, 1f, 0.1f).setOnUpdate((float val) => {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }

    /// <summary>
    /// Ends the playerClick window that Set_Energy checks before playing its sounds.
    /// </summary>
    IEnumerator ClickCheckCountdown() {
        yield return new WaitForSeconds(0.5f);
        playerClick = false;
    }
}
