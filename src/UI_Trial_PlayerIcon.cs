/*
 * Drives one player's portrait tile on the trial screen. Init or Init_Hero fills in the name,
 * profile image, energy and card counters and side colours. After that, Update polls the shared
 * game state through CheckValues each frame unless dontAutoUpdate is set. Local Update_Energy,
 * Update_Cards and Change_Cards calls set checkBuffer so that one poll is skipped while that state
 * catches up. Turn markers use show/hide pairs guarded by bool flags, and a hand popup shows suit
 * counts on hover or selection or a timed single-card view, with popupLock, wholeHandLock and
 * cardPopupQueue deciding whether it stays, returns or chains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Implementing the pointer and select handler interfaces lets the EventSystem open and close the
/// hand popup both on mouse hover and on UI navigation selection.
/// </summary>
public class UI_Trial_PlayerIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI playerName;
    /// <summary>
    /// Besides its own Image and CanvasGroup, this object's parent is used by the disconnect
    /// methods: the parent's children 1 and 2 are the two disconnect overlays.
    /// </summary>
    [SerializeField] private GameObject profileImage;

    /// <summary>
    /// Both counter objects share a layout: the root Image is recoloured, child 0 holds the number
    /// text and child 1 is a flash overlay with a CanvasGroup that plays when the value rises.
    /// </summary>
    [SerializeField] private GameObject energy;
    [SerializeField] private GameObject cards;

    /// <summary>
    /// Each marker needs a RectTransform and a CanvasGroup, because it is shown and hidden purely
    /// by scale and alpha tweens and is never deactivated.
    /// </summary>
    [SerializeField] private GameObject king;
    [SerializeField] private GameObject turnOk;
    [SerializeField] private GameObject turnCancel;
    [SerializeField] private GameObject heroTag;

    /// <summary>
    /// Child 0 and child 1 form the whole-hand view, and the four children of child 1 are the suit
    /// count texts. Child 2 is the single-card view: its children 0 to 3 are card images and child
    /// 4 is the caption text.
    /// </summary>
    [SerializeField] private GameObject handPopup;
    public enum PopupType { wholeHand, energyCard, spellCard };

    /// <summary>
    /// Holds the suit counts last shown in the whole-hand view, in the order OnPointerEnter fills
    /// them: red, green, blue, yellow. When Update_Popup_Count gets a non-null array, this field
    /// takes that array reference.
    /// </summary>
    public int[] E_Counts = new int[4];

    /// <summary>
    /// When true, Update skips CheckValues, so the counters change only through Update_Energy,
    /// Update_Cards and Change_Cards.
    /// </summary>
    public bool dontAutoUpdate;

    /// <summary>
    /// Graphic key in the form prefix_number_suffix. Init_Hero, Set_Profile and Change_Profile
    /// split it on underscores and parse the middle part, so it needs at least three parts and a
    /// numeric middle part.
    /// </summary>
    private string currentProfile;

    private string playerNameString;

    /// <summary>
    /// Current side of the tile. Change_Side compares against it so that a repeat request does not
    /// shift the profile number a second time.
    /// </summary>
    public bool isGodSide;
    /// <summary>
    /// Gates the hover and select popup. While this and wholeHandLock are both false, Update forces
    /// any visible popup closed.
    /// </summary>
    public bool canDisplayHand;

    /// <summary>
    /// These flags mirror whether each turn marker is shown, which makes every Show and Hide call a
    /// no-op when the marker is already in that state.
    /// </summary>
    private bool isKing;
    private bool isOk;
    private bool isCancel;

    /// <summary>
    /// Chooses the gold counter palette and the name plate tint, and decides which sounds play on
    /// counter and marker changes.
    /// </summary>
    private bool isPlayer;
    /// <summary>
    /// Set by Init_Hero and cleared by Init. It switches CheckValues from the player list to the
    /// hero's energy.
    /// </summary>
    private bool isHero;

    private bool playerShown;

    /// <summary>
    /// The values currently on screen. New values are compared against these to decide whether to
    /// animate, flash and play sounds.
    /// </summary>
    public int currentEnergy;
    public int currentCards;

    /// <summary>
    /// Compared against each parsed PlayerInfo.id in CheckValues, and used directly as the index
    /// into Deck_System.me.playerSuits on hover and select.
    /// </summary>
    public int PlayerID;

    /// <summary>
    /// Cast to int when CheckValues asks Hero_Stage for the hero's energy.
    /// </summary>
    private MainMenuHeroScoll.Heroes heroRef;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The 0.2 alpha threshold stops the forced hide from being called again once the popup has
        // mostly faded.
        if (!(canDisplayHand || wholeHandLock) && handPopup.GetComponent<CanvasGroup>().alpha > 0.2f)
        {
            HidePopup();
        }

        if (!dontAutoUpdate)
        {
            CheckValues();
        }
    }

    /// <summary>
    /// Sets up a regular player tile. isPlayer is stored before Set_Side runs, because Set_Side
    /// reads it to decide whether to tint the name plate.
    /// </summary>
    public void Init(int PlayerID, string name, string profileID, bool isGod, int energyAmount, int cardNum, bool isPlayer)
    {
        playerName.text = name;
        playerNameString = name;

        this.PlayerID = PlayerID;

        currentProfile = profileID;
        this.isPlayer = isPlayer;
        isHero = false;

        currentEnergy = energyAmount;
        currentCards = cardNum;

        // The initial counts are written straight to the text with no bounce or sound, unlike the
        // Update_ methods.
        energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = energyAmount.ToString();
        cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = cardNum.ToString();
        if (isPlayer)
        {
            // The local player gets a name plate tinted by side at 0.8 alpha and gold counters
            // with black text. Other players get a black plate at 0.8 alpha and white name text.
            Color PlayerBackground = new Color();
            if (isGod)
            {
                ColorUtility.TryParseHtmlString("#4D0808", out PlayerBackground);
            }
            else
            {
                ColorUtility.TryParseHtmlString("#421F4D", out PlayerBackground);
            }
            PlayerBackground.a = 0.8f;
            playerName.transform.parent.gameObject.GetComponent<Image>().color = PlayerBackground;

            // The same variable is reused for the gold colour. A six-digit HTML code parses with
            // alpha 1, so the counters and name are fully opaque.
            ColorUtility.TryParseHtmlString("#E9C668", out PlayerBackground);
            energy.GetComponent<Image>().color = PlayerBackground;
            cards.GetComponent<Image>().color = PlayerBackground;
            energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            playerName.color = PlayerBackground;
        }
        else
        {
            playerName.color = Color.white;
            Color PlayerBackground = Color.black;
            PlayerBackground.a = 0.8f;
            playerName.transform.parent.gameObject.GetComponent<Image>().color = PlayerBackground;
        }

        // Enabling interaction and raycasts lets pointer and select events reach this tile. When
        // canDisplayHand is false, the CanvasGroup keeps its scene settings.
        if (canDisplayHand)
        {
            gameObject.GetComponent<CanvasGroup>().interactable = true;
            gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        isGodSide = isGod;
        Set_Side(isGod);
        // Passing false loads currentProfile unchanged, since the caller already supplied the
        // side-specific key.
        Set_Profile(false);
        Show_Player();
    }

    /// <summary>
    /// Sets up a hero tile: the card counter is hidden, the hero tag is shown, and the name comes
    /// from localized hero strings. Unlike Init, it leaves isPlayer, PlayerID and the fade-in
    /// untouched.
    /// </summary>
    public void Init_Hero(MainMenuHeroScoll.Heroes hero, bool isGod, int energyAmount, int variation)
    {
        playerNameString = "";
        isHero = true;

        currentEnergy = energyAmount;

        energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = energyAmount.ToString();
        cards.GetComponent<CanvasGroup>().alpha = 0;
        heroTag.GetComponent<CanvasGroup>().alpha = 1;
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TRIAL_PLAYER_PROFILE_HERO", heroTag.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);

        heroRef = hero;
        ExpansionPackObject data = Resource_Master.Get_Hero_Data(hero);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", data.heroNameKey, playerName, false);
        // variation indexes the hero's profilePics. The listed number is used for the god side and
        // is raised by one for the other side, so "h_2_p" with isGod false becomes "h_3_p".
        currentProfile = data.profilePics[variation];
        string[] s = currentProfile.Split('_');
        // Parsing with a fixed en-US culture keeps the result independent of the device locale.
        int id = int.Parse(s[1], CultureInfo.CreateSpecificCulture("en-US"));
        if (!isGod)
        {
            id++;
        }
        currentProfile = s[0] + "_" + id.ToString() + "_" + s[2];

        isGodSide = isGod;
        Set_Side(isGod);
        Set_Profile(false);
    }    

    /// <summary>
    /// Cancelling first stops a running hide. Alpha is then snapped to 1, so the visible effect is
    /// the tile settling from 1.1 scale to 1 over one second.
    /// </summary>
    public void Show_Player()
    {
        Debug.Log("Showing player");
        LeanTween.cancel(gameObject);
        gameObject.GetComponent<CanvasGroup>().alpha = 1;
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);

        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
        playerShown = true;        
    }

    /// <summary>
    /// This reverses Show_Player: the tile fades to 0 over 0.5 seconds while growing back to 1.1
    /// over one second.
    /// </summary>
    public void Hide_Player()
    {
        Debug.Log("hide player");
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 1f).setEaseOutExpo();
        playerShown = false;
    }

    public void Update_Energy(int newValue)
    {
        // An unchanged value returns before any sound, flash or bounce.
        if(newValue == currentEnergy)
        {
            Debug.Log("Calling to update energy count on a player profile to the existing value. No need to update.");
            return;
        }

        // For the local player, a rise flashes child 1 by scaling it from 0 to 1 while fading it
        // from 1 to 0 over 0.5 seconds. The sound choice uses the raw newValue before clamping, so
        // from 0 with newValue -2 the decrease sound plays and the count stays 0.
        if (isPlayer && currentEnergy < newValue)
        { 
            energy.transform.GetChild(1).gameObject.LeanCancel();
            energy.transform.GetChild(1).localScale = Vector3.zero;
            energy.transform.GetChild(1).GetComponent<RectTransform>().LeanScale(Vector3.one, 0.5f).setEaseOutExpo();
            energy.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 1;
            energy.transform.GetChild(1).GetComponent<CanvasGroup>().LeanAlpha(0, 0.5f).setEaseOutExpo();
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IncreaseEnergy");
        }
        else if (isPlayer)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_DecreaseEnergy");
        }

        // Negative values are clamped to zero before display.
        if(newValue < 0)
        {
            currentEnergy = 0;
        }
        else
        {
            currentEnergy = newValue;
        }
        energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentEnergy.ToString();
        // Cancelling the running bounce first means a rapid second update restarts the 0.25 second
        // grow and 0.25 second shrink from the current scale, instead of two tweens fighting over
        // it.
        LeanTween.cancel(energy);
        LeanTween.scale(energy.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.25f).setEaseOutQuad().setOnComplete(() => {
            LeanTween.scale(energy.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
        });

        // Setting the flag makes the next CheckValues skip one frame, so the shared state is not
        // compared against this new value before it has been updated.
        SendCheck();
    }

    public void Update_Cards(int newValue)
    {
        // Update_Cards follows the same steps as Update_Energy, with the card counter, its flash
        // overlay and card sounds.
        Debug.Log("cards updating: " + currentCards + " " + newValue);

        if (newValue == currentCards)
        {
            Debug.Log("Calling to update card count on a player profile to the existing value. No need to update.");
            return;
        }

        if (isPlayer && currentCards < newValue)
        {
            cards.transform.GetChild(1).gameObject.LeanCancel();
            cards.transform.GetChild(1).localScale = Vector3.zero;
            cards.transform.GetChild(1).GetComponent<RectTransform>().LeanScale(Vector3.one, 0.5f).setEaseOutExpo();
            cards.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 1;
            cards.transform.GetChild(1).GetComponent<CanvasGroup>().LeanAlpha(0, 0.5f).setEaseOutExpo();
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_CardIncrease");
        }
        else if (isPlayer)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_CardDecrease");
        }

        if (newValue < 0)
        {
            currentCards = 0;
        }
        else
        {
            currentCards = newValue;
        }
        cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentCards.ToString();
        LeanTween.cancel(cards);
        LeanTween.scale(cards.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.25f).setEaseOutQuad().setOnComplete(() => {
            LeanTween.scale(cards.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
        });

        SendCheck();
    }

    /// <summary>
    /// One-frame skip flag, set by SendCheck and consumed by CheckValues.
    /// </summary>
    bool checkBuffer;

    /// <summary>
    /// True while the single-card view is up. Together with wholeHandLock, it makes HidePopup
    /// return to the whole hand instead of closing.
    /// </summary>
    public bool cardPopupShown;
    /// <summary>
    /// Set when a whole-hand popup is opened locked, and cleared by HidePopup. It keeps Update from
    /// force-hiding the popup even when canDisplayHand is false.
    /// </summary>
    public bool wholeHandLock;
    /// <summary>
    /// In this class it is only cleared, when a spell popup closes and cardPopupQueue is empty.
    /// </summary>
    public bool spellPopup;

    /// <summary>
    /// Applies a relative change without equality check, clamping, flash or sound, then bounces the
    /// counter. From 3, a changeVal of -5 displays -2 until CheckValues resyncs it.
    /// </summary>
    public void Change_Cards(int changeVal)
    {
        Debug.LogError("cards updateing: " + currentCards + " " + changeVal);
        currentCards += changeVal;
        cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentCards.ToString();
        LeanTween.cancel(cards);
        LeanTween.scale(cards.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.25f).setEaseOutQuad().setOnComplete(() => {
            LeanTween.scale(cards.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
        });

        SendCheck();
    }

    private void SendCheck()
    {
        checkBuffer = true;
    }

    /// <summary>
    /// Outside the skip frame, this pulls the authoritative energy and card counts and bounces a
    /// counter only when its value differs. No sounds play on this path.
    /// </summary>
    private void CheckValues()
    {
        if (checkBuffer)
        {
            // To add some leeway for if this this function has been called from within other code where the
            // values of Deck_System and Hero_Game may not yet have updated until the end of the frame
            checkBuffer = false;
            return;
        }

        // Nothing is compared while there is no Hero_Stage instance.
        if(Hero_Stage.me == null)
        {
            return;
        }

        if (!isHero)
        {
            foreach (PlayerInfo player in Hero_Stage.me.players.value)
            {
                // Player ids are stored as strings and parsed every frame. A non-numeric id makes
                // Int32.Parse throw a FormatException.
                if (System.Int32.Parse(player.id, CultureInfo.CreateSpecificCulture("en-US")) == PlayerID)
                {
                    if (currentEnergy != player.EnergyLevel)
                    {
                        currentEnergy = player.EnergyLevel;
                        energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentEnergy.ToString();
                        LeanTween.cancel(energy);
                        LeanTween.scale(energy.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.25f).setEaseOutQuad().setOnComplete(() => {
                            LeanTween.scale(energy.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
                        });
                    }

                    if (currentCards != player.cardCount)
                    {
                        currentCards = player.cardCount;

                        cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentCards.ToString();
                        LeanTween.cancel(cards);
                        LeanTween.scale(cards.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.25f).setEaseOutQuad().setOnComplete(() => {
                            LeanTween.scale(cards.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
                        });
                    }
                }
            }
        }
        else
        {
            // We don't need to grab anything from Deck_System in this scenario. So we get the hero's energy and then update as necessary.
            int checkEnergy = Hero_Stage.me.getMatHero((int)heroRef).energy;

            if(currentEnergy != checkEnergy)
            {
                currentEnergy = checkEnergy;
                energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = currentEnergy.ToString();
                LeanTween.cancel(energy);
                LeanTween.scale(energy.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.25f).setEaseOutQuad().setOnComplete(() => {
                    LeanTween.scale(energy.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
                });
            }
        }
    }

    /// <summary>
    /// Active paints the counter white with black text. Inactive restores the palette Init gave it:
    /// gold with black text for the local player, black with white text otherwise.
    /// </summary>
    public void Highlight_Energy(bool active)
    {
        if (active)
        {
            energy.GetComponent<Image>().color = Color.white;
            energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
        }
        else
        {
            if (isPlayer)
            {
                Color PlayerEnergy;
                ColorUtility.TryParseHtmlString("#E9C668", out PlayerEnergy);
                energy.GetComponent<Image>().color = PlayerEnergy;
                energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            }
            else
            {
                energy.GetComponent<Image>().color = Color.black;
                energy.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
            }
        }
    }

    /// <summary>
    /// Same colour switch as Highlight_Energy, applied to the card counter.
    /// </summary>
    public void Highlight_Cards(bool active)
    {
        if (active)
        {
            cards.GetComponent<Image>().color = Color.white;
            cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
        }
        else
        {
            if(isPlayer)
            {
                Color PlayerEnergy;
                ColorUtility.TryParseHtmlString("#E9C668", out PlayerEnergy);
                cards.GetComponent<Image>().color = PlayerEnergy;
                cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            }
            else
            {
                cards.GetComponent<Image>().color = Color.black;
                cards.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
            }
        }
    }

    public void Show_King()
    {
        if (isKing)
        {
            // If King, no need to refresh the tween
            // Ignore call to display King tween.
            return;
        }

        // The flag is set before the tween, so repeat calls during the animation return early. The
        // coin sound plays only on the local player's tile.
        isKing = true;
        if (isPlayer)
        {
            AudioControlSystem.SFXSwitchBoard("Select_Coin", "Menu");
        }

        LeanTween.cancel(king);
        // Snapping to 1.2 scale before easing to 1 gives the marker a settle-in effect each time
        // it appears.
        king.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
        LeanTween.scale(king.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
        LeanTween.alphaCanvas(king.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }

    public void Hide_King()
    {
        if (!isKing)
        {
            // If not King, no need to hide King tween. Already hidden.
            return;
        }
        // Fades out over 0.5 seconds. The scale tween to 1 keeps the marker from staying enlarged
        // if it is hidden mid-settle.
        isKing = false;

        LeanTween.cancel(king);
        LeanTween.scale(king.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(king.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }

    public void Show_Ok()
    {
        if (isOk)
        {
            return;
        }

        // Ok and cancel are mutually exclusive, so any shown cancel marker is hidden first.
        if (isCancel)
        {
            Hide_Cancel();
        }

        isOk = true;

        LeanTween.cancel(turnOk);
        turnOk.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
        LeanTween.scale(turnOk.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
        LeanTween.alphaCanvas(turnOk.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        // The tick sound plays only for other players' tiles.
        if (!isPlayer)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Show_Tick");
        }
    }

    public void Hide_Ok()
    {
        if (!isOk)
        {
            return;
        }

        // Clearing the flag before the tween lets a Show_Ok call during the fade-out start a fresh
        // show.
        isOk = false;

        LeanTween.cancel(turnOk);
        LeanTween.scale(turnOk.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(turnOk.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }

    public void Show_Cancel()
    {
        if (isCancel)
        {
            return;
        }

        // Mirrors Show_Ok: any shown ok marker is hidden before the cancel marker appears.
        if (isOk)
        {
            Hide_Ok();
        }

        isCancel = true;

        LeanTween.cancel(turnCancel);
        turnOk.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
        LeanTween.scale(turnCancel.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
        LeanTween.alphaCanvas(turnCancel.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        // The cross sound plays only for other players' tiles.
        if (!isPlayer)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Show_Cross");
        }
    }

    public void Hide_Cancel()
    {
        if (!isCancel)
        {
            return;
        }

        // Mirrors Hide_Ok, fading turnCancel out over 0.5 seconds.
        isCancel = false;

        LeanTween.cancel(turnCancel);
        LeanTween.scale(turnCancel.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(turnCancel.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }

    public void ShowPopup(PopupType popupType, int[] cardData, bool lockPopup)
    {
        // Storing lockPopup in popupLock means hover and select events stop opening or closing the
        // popup while it is locked.
        popupLock = lockPopup;
        handPopup.LeanCancel();
        handPopup.GetComponent<CanvasGroup>().LeanAlpha(1, 0.5f).setEaseOutExpo();

        // The name plate fades out over 0.2 seconds because the popup occupies the same space.
        playerName.transform.parent.gameObject.LeanCancel();
        playerName.transform.parent.gameObject.GetComponent<CanvasGroup>().LeanAlpha(0, 0.2f).setEaseOutExpo();

        // Only a locked whole-hand popup sets wholeHandLock. A locked card popup leaves it as it
        // was, so a locked whole hand opened earlier is remembered underneath the card.
        if(popupType == PopupType.wholeHand && lockPopup)
        {
            wholeHandLock = true;
        }

        BuildPopup(popupType, cardData);
    }

    /// <summary>
    /// Closes the popup, except when a card view sits over a locked whole hand. In that case, it
    /// reopens the whole hand locked with null data, so the previous E_Counts are shown again.
    /// </summary>
    public void HidePopup()
    {
        if(cardPopupShown && wholeHandLock)
        {
            wholeHandLock = false;
            cardPopupShown = false;
            ShowPopup(PopupType.wholeHand, null, true);
            return;
        }

        // Clearing popupLock hands control back to hover and select events.
        cardPopupShown = false;
        popupLock = false;
        handPopup.LeanCancel();
        handPopup.GetComponent<CanvasGroup>().LeanAlpha(0, 0.5f).setEaseOutExpo();

        playerName.transform.parent.gameObject.LeanCancel();
        playerName.transform.parent.gameObject.GetComponent<CanvasGroup>().LeanAlpha(1, 0.2f).setEaseOutExpo();
    }

    /// <summary>
    /// Same steps as HidePopup(), except that hideEndEvent runs 0.25 seconds after the fade begins.
    /// In the early return branch hideEndEvent is called straight after the whole hand is shown again.
    /// </summary>
    public void HidePopup(UnityEngine.Events.UnityAction hideEndEvent)
    {
        // Special case - if the player stops mousing over the popup while the last playing card
        // was being shown, we pre-empt the HidePopup code and display the wholeHand again.
        // Otherwise we'd end up in a situation where the whole hand doesn't appear until the player
        // moves their mouse back into the profile box.

        if(cardPopupShown && wholeHandLock)
        {
            wholeHandLock = false;
            cardPopupShown = false;
            ShowPopup(PopupType.wholeHand, null, true);
            // The callback runs at once here, so a queued spell card replaces the restored whole
            // hand immediately.
            hideEndEvent();
            return;
        }

        cardPopupShown = false;
        popupLock = false;
        handPopup.LeanCancel();
        handPopup.GetComponent<CanvasGroup>().LeanAlpha(0, 0.5f).setEaseOutExpo();

        playerName.transform.parent.gameObject.LeanCancel();
        playerName.transform.parent.gameObject.GetComponent<CanvasGroup>().LeanAlpha(1, 0.2f).setEaseOutExpo();

        // The callback fires after 0.25 seconds, halfway through the 0.5 second fade. A queued
        // popup therefore starts fading back in before the old one is fully gone.
        LeanTween.delayedCall(0.25f, () =>
        {
            hideEndEvent();
        });
    }

    private void BuildPopup(PopupType popupType, int[] cardData)
    {
        // All three sections are switched off first so that only the one this type needs is
        // active.
        handPopup.transform.GetChild(0).gameObject.SetActive(false);
        handPopup.transform.GetChild(1).gameObject.SetActive(false);
        handPopup.transform.GetChild(2).gameObject.SetActive(false);

        switch (popupType)
        {
            case PopupType.wholeHand:
                handPopup.transform.GetChild(0).gameObject.SetActive(true);
                handPopup.transform.GetChild(1).gameObject.SetActive(true);
                // Passing cardData through means a null array keeps the previous counts.
                Update_Popup_Count(cardData);
                break;

            case PopupType.energyCard:
                cardPopupShown = true;
                // The caption goes into child 4 of the single-card view, and the four card images
                // are then cleared so that only the one chosen below is shown.
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_ENERGY", handPopup.transform.GetChild(2).GetChild(4).GetComponent<TextMeshProUGUI>(), false);

                handPopup.transform.GetChild(2).GetChild(0).gameObject.SetActive(false);
                handPopup.transform.GetChild(2).GetChild(1).gameObject.SetActive(false);
                handPopup.transform.GetChild(2).GetChild(2).gameObject.SetActive(false);
                handPopup.transform.GetChild(2).GetChild(3).gameObject.SetActive(false);

                handPopup.transform.GetChild(2).gameObject.SetActive(true);

                // cardData needs at least one element. A value outside 1 to 4 logs an error and
                // leaves no card image active.
                switch(cardData[0])
                {
                    // Red Energy
                    case 1:
                        handPopup.transform.GetChild(2).GetChild(0).gameObject.SetActive(true);
                        break;

                    // Blue Energy
                    case 2:
                        handPopup.transform.GetChild(2).GetChild(1).gameObject.SetActive(true);
                        break;

                    // Green Energy
                    case 3:
                        handPopup.transform.GetChild(2).GetChild(2).gameObject.SetActive(true);
                        break;

                    // Yellow Energy
                    case 4:
                        handPopup.transform.GetChild(2).GetChild(3).gameObject.SetActive(true);
                        break;

                    default:
                        Debug.LogError("Card data format on UI_PlayerIcon Popup is incorrect for the type of menu being displayed");
                        break;
                }

                // Tying the timer to the card view object lets this cancel restart the two-second
                // countdown when a new card arrives before the old one closes.
                LeanTween.cancel(handPopup.transform.GetChild(2).gameObject);
                LeanTween.delayedCall(handPopup.transform.GetChild(2).gameObject, 2f, () =>
                {
                    HidePopup();
                });
                break;

            // Here cardData[0] picks one of five caption keys and cardData[1] is the child index
            // of the image under child 2. For example, {2, 3} activates child 3 with the
            // POPUP_SPELL_2 caption.
            case PopupType.spellCard:
                cardPopupShown = true;

                handPopup.transform.GetChild(2).GetChild(0).gameObject.SetActive(false);
                handPopup.transform.GetChild(2).GetChild(1).gameObject.SetActive(false);
                handPopup.transform.GetChild(2).GetChild(2).gameObject.SetActive(false);
                handPopup.transform.GetChild(2).GetChild(3).gameObject.SetActive(false);

                handPopup.transform.GetChild(2).gameObject.SetActive(true);

                switch (cardData[0])
                {
                    // Action card
                    case 1:
                        handPopup.transform.GetChild(2).GetChild(cardData[1]).gameObject.SetActive(true);
                        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_1", handPopup.transform.GetChild(2).GetChild(4).GetComponent<TextMeshProUGUI>(), false);
                        break;

                    // Target card
                    case 2:
                        handPopup.transform.GetChild(2).GetChild(cardData[1]).gameObject.SetActive(true);
                        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_2", handPopup.transform.GetChild(2).GetChild(4).GetComponent<TextMeshProUGUI>(), false);
                        break;

                    // Cancel/Support card
                    case 3:
                        handPopup.transform.GetChild(2).GetChild(cardData[1]).gameObject.SetActive(true);
                        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_3", handPopup.transform.GetChild(2).GetChild(4).GetComponent<TextMeshProUGUI>(), false);
                        break;

                    // Buff card
                    case 4:
                        handPopup.transform.GetChild(2).GetChild(cardData[1]).gameObject.SetActive(true);
                        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_4", handPopup.transform.GetChild(2).GetChild(4).GetComponent<TextMeshProUGUI>(), false);
                        break;

                    // Debuff card
                    case 5:
                        handPopup.transform.GetChild(2).GetChild(cardData[1]).gameObject.SetActive(true);
                        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_5", handPopup.transform.GetChild(2).GetChild(4).GetComponent<TextMeshProUGUI>(), false);
                        break;

                    default:
                        Debug.LogError("Card data format on UI_PlayerIcon Popup is incorrect for the type of menu being displayed");
                        break;
                }
                LeanTween.cancel(handPopup.transform.GetChild(2).gameObject);
                // After two seconds the popup hides, and its hide callback shows the next queued
                // card or ends the sequence. Two queued entries are therefore each shown for about
                // two seconds in turn before spellPopup is cleared.
                LeanTween.delayedCall(handPopup.transform.GetChild(2).gameObject, 2f, () =>
                {
                    // Queuing to allow multiple playCards to be played in sequence

                    HidePopup(() =>
                    {
                        if (cardPopupQueue.Count > 0)
                        {
                            ShowPopup(PopupType.spellCard, cardPopupQueue.Dequeue(), true);
                        }
                        else
                        {
                            spellPopup = false;
                        }
                    });
                });
                break;
        }

    }    

    /// <summary>
    /// A null cardData keeps the existing E_Counts. Any array given must have at least four
    /// entries, or the text updates throw an IndexOutOfRangeException.
    /// </summary>
    public void Update_Popup_Count(int[] cardData)
    {
        if(cardData != null)
        {
            E_Counts = cardData;
        }

        handPopup.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = E_Counts[0].ToString();
        handPopup.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text = E_Counts[1].ToString();
        handPopup.transform.GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>().text = E_Counts[2].ToString();
        handPopup.transform.GetChild(1).GetChild(3).GetComponent<TextMeshProUGUI>().text = E_Counts[3].ToString();
    }

    private bool moused;
    /// <summary>
    /// Pending spell card data, consumed first-in first-out by the spell popup's hide callback.
    /// </summary>
    public Queue<int[]> cardPopupQueue = new Queue<int[]>();
    /// <summary>
    /// Starts true, so hover and selection do nothing until HidePopup or an unlocked ShowPopup
    /// clears it.
    /// </summary>
    public bool popupLock = true;

    /// <summary>
    /// Reads live suit counts for this player into the order the whole-hand view expects (red,
    /// green, blue, yellow) and opens the popup unlocked.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        moused = true;
        if (!popupLock && canDisplayHand)
        {
            int[] counts = new int[4];
            Deck_System.playerSuitTracker p = Deck_System.me.playerSuits[PlayerID];
            counts[0] = p.red;
            counts[1] = p.green;
            counts[2] = p.blue;
            counts[3] = p.yellow;

            ShowPopup(PopupType.wholeHand, counts, false);
        }
    }

    /// <summary>
    /// An unlocked popup closes when the pointer leaves the tile. A locked popup stays until its
    /// own logic hides it.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        moused = false;
        if (!popupLock && canDisplayHand)
        {
            HidePopup();
        }
    }

    private bool selected;

    /// <summary>
    /// Navigation selection gives the same unlocked whole-hand popup as hovering with the pointer.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        selected = true;
        if (!popupLock && canDisplayHand)
        {
            int[] counts = new int[4];
            Deck_System.playerSuitTracker p = Deck_System.me.playerSuits[PlayerID];
            counts[0] = p.red;
            counts[1] = p.green;
            counts[2] = p.blue;
            counts[3] = p.yellow;

            ShowPopup(PopupType.wholeHand, counts, false);
        }
    }

    /// <summary>
    /// Deselecting closes an unlocked popup, the same way OnPointerExit does.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        selected = false;
        if (!popupLock && canDisplayHand)
        {
            HidePopup();
        }
    }

    #region Player Colours
    /// <summary>
    /// These are the endpoints of the side colour tween, shared between Change_Side and the
    /// Change_Side_Colour callback.
    /// </summary>
    Color start_colour;
    Color end_colour;

    /// <summary>
    /// Applies side colours instantly with no tween. Child 1 of this tile always gets the side
    /// colour at 0.8 alpha, and the name plate is tinted only for the local player, so other
    /// players keep their black plate.
    /// </summary>
    public void Set_Side(bool toGod)
    {
        isGodSide = toGod;

        Color PlayerBackground = Color.white;
        if (toGod)
        {
            ColorUtility.TryParseHtmlString("#4D0808", out PlayerBackground);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#421F4D", out PlayerBackground);
        }
        PlayerBackground.a = 0.8f;
        
        transform.GetChild(1).GetComponent<Image>().color = PlayerBackground;

        if (isPlayer)
        {
            playerName.transform.parent.GetComponent<Image>().color = PlayerBackground;
        }
    }

    /// <summary>
    /// Animated side switch. It returns early on the same side, which also prevents a second
    /// profile number shift.
    /// </summary>
    public void Change_Side(bool toGod)
    {
        if (toGod == isGodSide)
        {
            return;
        }

        isGodSide = toGod;

        // The current colour is captured as the start point, so a switch made during a running
        // tween blends from wherever the colour has reached.
        start_colour = transform.GetChild(1).GetComponent<Image>().color;
        if (toGod)
        {
            ColorUtility.TryParseHtmlString("#4D0808", out end_colour);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#421F4D", out end_colour);
        }

        transform.GetChild(1).gameObject.LeanCancel();
        // The tween drives a value from 0 to 1 over 0.5 seconds, with Change_Side_Colour receiving
        // each step.
        LeanTween.value(transform.GetChild(1).gameObject, Change_Side_Colour, 0, 1f, 0.5f).setEaseOutExpo();

        Change_Profile(toGod);        

        // The turn title is told about the change only for the local player, and only when the
        // manager and that menu both exist.
        if (UI_Trial_Manager.me != null && isPlayer && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title) != null)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title).GetComponent<UI_Trial_Turn_Title>().DisplayChangeSide(toGod);
        }
    }

    private void Change_Side_Colour(float value)
    {
        // Alpha is reset to 0.8 on every step, because the parsed end colour has alpha 1. The
        // start colour keeps whatever alpha the image had.
        end_colour.a = 0.8f;
        transform.GetChild(1).GetComponent<Image>().color = Color.Lerp(start_colour, end_colour, value);

        if (isPlayer)
        {
            playerName.transform.parent.GetComponent<Image>().color = Color.Lerp(start_colour, end_colour, value);
        }
    }
    #endregion

    /// <summary>
    /// With shift true, the middle number moves according to the current isGodSide: down by one for
    /// god, up by one otherwise. Call it after the side is set, or the shift goes the wrong way.
    /// </summary>
    public void Set_Profile(bool shift)
    {
        if (shift)
        {
            string[] s = currentProfile.Split('_');
            int id = int.Parse(s[1], CultureInfo.CreateSpecificCulture("en-US"));
            if (isGodSide)
            {
                id--;
            }
            else
            {
                id++;
            }
            currentProfile = s[0] + "_" + id.ToString() + "_" + s[2];
        }

        // The sprite loads asynchronously and the image fades in from black when it arrives,
        // without the crossfade Change_Profile uses.
        UpdateImageAsync(Resource_Master.Get_Graphic(currentProfile), profileImage.GetComponent<Image>());
    }

    /// <summary>
    /// Shifts the profile number for the new side and crossfades to it. For example, "x_5_y"
    /// becomes "x_4_y" for god, and repeated calls in the same direction keep shifting.
    /// </summary>
    public void Change_Profile(bool isGod)
    {
        string[] s = currentProfile.Split('_');
        int id = int.Parse(s[1], CultureInfo.CreateSpecificCulture("en-US"));
        if (isGod)
        {
            id--;
        }
        else
        {
            id++;
        }
        currentProfile = s[0] + "_" + id.ToString() + "_" + s[2];

        StartCoroutine(SwapProfile(currentProfile));
    }

    bool tweenDone;
    GameObject swapImg;

    /// <summary>
    /// The load starts first. While it runs, a copy of the image showing the old sprite sits behind
    /// the hidden real image, and once the new sprite arrives it pops in from 1.2 scale and fades
    /// in over 0.5 seconds.
    /// </summary>
    private IEnumerator SwapProfile(string imgToLoad)
    {
        Task<Sprite> imgReq = Resource_Master.Get_Graphic(imgToLoad);

        tweenDone = false;

        profileImage.LeanCancel();
        // A copy left by a swap still in progress is reused rather than duplicated.
        if (swapImg == null)
        {
            swapImg = Instantiate(profileImage);
        }

        profileImage.GetComponent<CanvasGroup>().alpha = 0;
        swapImg.GetComponent<CanvasGroup>().alpha = 1;
        swapImg.GetComponent<RectTransform>().SetParent(profileImage.transform.parent, false);
        // Making the copy the first sibling keeps it behind the real image, so the real image
        // covers it as it fades in.
        swapImg.transform.SetAsFirstSibling();
        swapImg.GetComponent<UnityEngine.UI.Image>().sprite = profileImage.GetComponent<UnityEngine.UI.Image>().sprite;

        // Polling IsCompleted each frame keeps the sprite assignment inside the coroutine. If the
        // task faults, reading Result throws an AggregateException.
        while (!imgReq.IsCompleted)
        {
            yield return null;
        }

        profileImage.GetComponent<Image>().sprite = imgReq.Result;

        profileImage.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        profileImage.LeanScale(Vector3.one, 0.5f).setEaseOutExpo();
        profileImage.GetComponent<CanvasGroup>().LeanAlpha(1, 0.5f).setEaseOutExpo().setOnComplete(TweenOver);
    }

    /// <summary>
    /// Once the fade finishes, the copy is destroyed. Unity then reports the destroyed reference as
    /// null, so the next swap creates a fresh copy.
    /// </summary>
    public void TweenOver()
    {
        tweenDone = true;
        Destroy(swapImg);
    }

    #region Disconnect Code
    /// <summary>
    /// Fades in the disconnect overlay (child 1 of the profile image's parent) from 0, and hides
    /// the possible-disconnect overlay, since the two states replace each other.
    /// </summary>
    public void ShowDisconnect()
    {
        profileImage.transform.parent.transform.GetChild(1).gameObject.LeanCancel();
        profileImage.transform.parent.transform.GetChild(1).GetComponent<RectTransform>().LeanScale(Vector3.one, 1f).setEaseOutExpo();
        profileImage.transform.parent.transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 0;
        profileImage.transform.parent.transform.GetChild(1).GetComponent<CanvasGroup>().LeanAlpha(1, 0.5f).setEaseOutExpo();

        HideMaybeDisconnect();
    }

    /// <summary>
    /// Fades the overlay out while growing it to 1.2, so the next ShowDisconnect eases it back down
    /// to 1.
    /// </summary>
    public void HideDisconnect()
    {
        profileImage.transform.parent.transform.GetChild(1).gameObject.LeanCancel();
        profileImage.transform.parent.transform.GetChild(1).GetComponent<RectTransform>().LeanScale(new Vector3(1.2f, 1.2f, 1f), 1f).setEaseOutExpo();
        profileImage.transform.parent.transform.GetChild(1).GetComponent<CanvasGroup>().LeanAlpha(0, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Same tween pattern as ShowDisconnect, applied to the possible-disconnect overlay, child 2.
    /// </summary>
    public void ShowMaybeDisconnect()
    {
        profileImage.transform.parent.transform.GetChild(2).gameObject.LeanCancel();
        profileImage.transform.parent.transform.GetChild(2).GetComponent<RectTransform>().LeanScale(Vector3.one, 1f).setEaseOutExpo();
        profileImage.transform.parent.transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 0;
        profileImage.transform.parent.transform.GetChild(2).GetComponent<CanvasGroup>().LeanAlpha(1, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Mirrors HideDisconnect for child 2, leaving it at 1.2 scale for the next show.
    /// </summary>
    public void HideMaybeDisconnect()
    {
        profileImage.transform.parent.transform.GetChild(2).gameObject.LeanCancel();
        profileImage.transform.parent.transform.GetChild(2).GetComponent<RectTransform>().LeanScale(new Vector3(1.2f, 1.2f, 1f), 1f).setEaseOutExpo();
        profileImage.transform.parent.transform.GetChild(2).GetComponent<CanvasGroup>().LeanAlpha(0, 0.5f).setEaseOutExpo();
    }
    #endregion

    /// <summary>
    /// An empty image is painted black as a placeholder until the task completes. After the await,
    /// the sprite is assigned and its colour tweens from black to white over 0.1 seconds. The tween
    /// starts from black even when a sprite was already present.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if(img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await task;
        LeanTween.value(img.gameObject, 0, 1f, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
}
