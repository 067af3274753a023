/*
 * Runs a full-screen artwork viewer for hero cards on its own camera, either for one hero
 * variation (Show_Menu_Deck) or as a slideshow of several heroes (show_store_heroes). Awake builds
 * the viewer camera and wires both child canvases to it, and each show method loads the background
 * and starts the entrance tweens. In the slideshow, show_store_heroes queues one sprite-loading
 * task per hero into sprites. DisplayNextCard and PrepareNextCard then alternate and advance
 * displayPos, while ChangeSide and FinishChangeSide switch the current and pending cards to the
 * other side. Once displayPos passes the last hero, the music is told to end, WaitForMusicEndAnim
 * fades the scene, and Close_Menu tears it down.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_Deck_Artwork_View : MonoBehaviour
{
    #region Field Refrances    
    /// <summary>
    /// The full-screen backdrop image. Its size is set from the main camera's pixel height in Awake
    /// and Show_Menu_Deck, and its z position is tweened for the slow push effects.
    /// </summary>
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image heroCard;
    [SerializeField]
    private Image cardBorder;
    [SerializeField]
    private TextMeshProUGUI expansionTitle;
    [SerializeField]
    private TextMeshProUGUI artist;
    [SerializeField]
    private GameObject heroName;
    [SerializeField]
    private GameObject heroTitle;
    [SerializeField]
    private Image astatosLogo;

    [SerializeField]
    private GameObject cardParent;

    [SerializeField]
    private CanvasGroup highlight;

    /// <summary>
    /// Shown at slideshow start but disabled and transparent. DisplayNextCard enables it and fades
    /// it in a second after each card, and PrepareNextCard disables it again.
    /// </summary>
    [SerializeField]
    private Button nextButton;
    [SerializeField]
    private GameObject exitButton;
    [SerializeField]
    private GameObject vitus;
    [SerializeField]
    private GameObject volesus;
    [SerializeField]
    private GameObject gradient;
    #endregion

    /// <summary>
    /// Plays once in Show_Menu_Deck and as each slideshow card is sent off. PrepareNextCard
    /// triggers it only when another card remains.
    /// </summary>
    [SerializeField]
    private BgGlowFX flash;
    /// <summary>
    /// Full-screen cover. WaitForMusicEndAnim makes it block raycasts and fades it to opaque over
    /// 13 s, and Close_Menu uses it to hide the teardown.
    /// </summary>
    [SerializeField]
    private CanvasGroup blocker;
    /// <summary>
    /// Replaced in Start by the shared instance from System_Scriptable_Data_Library, so a value set
    /// in the inspector is not used after Start.
    /// </summary>
    [SerializeField]
    private PlayerSaveObj playerSave;
    [SerializeField]
    private GameObject particles;
    /// <summary>
    /// Canvas group that is made opaque at the start of each show method and faded out 0.2 s later,
    /// covering the frames before the loaded background appears.
    /// </summary>
    [SerializeField]
    private GameObject fadeIn;
    /// <summary>
    /// show_store_heroes adds ChangeSide as a click listener on both change-side buttons. Their
    /// canvas groups are made non-interactable while a card is moving or flipping.
    /// </summary>
    [SerializeField]
    private GameObject changeSideButton;
    [SerializeField]
    private GameObject changeSideCardButton;

    #region Non Serialized Fields
    /// <summary>
    /// Created in Awake and used by both child canvases. OnDestroy destroys its GameObject, so it
    /// lives exactly as long as this viewer.
    /// </summary>
    private Camera menuCam;

    /// <summary>
    /// One sprite-loading task per slideshow hero, in the same order as currentDisplaySet. An entry
    /// may still be running when DisplayNextCard reads it, and UpdateImageAsync awaits it.
    /// </summary>
    private List<Task<Sprite>> sprites;
    /// <summary>
    /// True selects the heroGod border and the odd sprite of each variation pair; false selects the
    /// heroDevil border and the even sprite. It starts from playerSave.lightSkin and ChangeSide
    /// flips it.
    /// </summary>
    private bool side;
    /// <summary>
    /// Index of the next card to show. After DisplayNextCard it is one past the card on screen,
    /// which is why FinishChangeSide works from displayPos - 1.
    /// </summary>
    private int displayPos;
    /// <summary>
    /// Parallel arrays from show_store_heroes: entry i of currentDisplayVar is the zero-based
    /// variation for hero i, so it must be at least as long as currentDisplaySet.
    /// </summary>
    private MainMenuHeroScoll.Heroes[] currentDisplaySet;
    private int[] currentDisplayVar;
    #endregion

    /// <summary>
    /// Runs after Awake, so side is not set during Awake. show_store_heroes reads it only inside a
    /// delayed call.
    /// </summary>
    private void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        side = playerSave.lightSkin;
    }

    private void Awake()
    {
        // Makes the first grandchild under each of the two child canvases fully visible.
        // Close_Menu later destroys these same two objects.
        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().alpha = 1.0f;
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().alpha = 1.0f;
        sprites = new List<Task<Sprite>>();

        //////////////////////////////MENU CAMERA////////////////////////////////////
        GameObject menuCamObj = new GameObject();
        menuCamObj.AddComponent<Camera>();
        menuCamObj.AddComponent<CameraAspect>().canvas_scale = gameObject.GetComponent<CanvasScaleHelper>().canvas_scale;
        menuCamObj.GetComponent<CameraAspect>().nonStandardRes = true;
        menuCamObj.GetComponent<CameraAspect>().UpdateAspect();
        menuCam = menuCamObj.GetComponent<Camera>();
        // Both child canvases render through the new camera, which Close_Menu later moves into the
        // main camera's stack.
        transform.GetChild(1).GetComponent<Canvas>().worldCamera = menuCam;
        transform.GetChild(0).GetComponent<Canvas>().worldCamera = menuCam;
        // The backdrop width follows the main camera's pixel height; for example, 1080 px gives
        // 3261.6 units. Show_Menu_Deck sets it again with a larger height.
        background.GetComponent<RectTransform>().sizeDelta = new Vector2(Camera.main.pixelHeight * 3.02f, 10000.0f);
        vitus.GetComponent<RectTransform>().sizeDelta = new Vector2(Camera.main.pixelHeight * 0.7f, 100000.0f);
        volesus.GetComponent<RectTransform>().sizeDelta = new Vector2(Camera.main.pixelHeight * 0.7f, 100000.0f);
        // pixelWidth is an int, so the division truncates before conversion: 1920 px gives a
        // uniform scale of 9, not 9.6.
        particles.GetComponent<RectTransform>().localScale = new Vector3(Camera.main.pixelWidth / 200, Camera.main.pixelWidth / 200, Camera.main.pixelWidth / 200);
        // Copies the UI camera's projection matrix so the viewer projects the same way. With
        // clearFlags set to Nothing, this camera draws on top of what is already rendered instead
        // of clearing it.
        menuCam.projectionMatrix = CameraManager.GetUICam().projectionMatrix;
        menuCam.clearFlags = CameraClearFlags.Nothing;
        menuCam.backgroundColor = Color.black;
        menuCam.depth = 0;
    }

    /// <summary>
    /// Shows one hero variation. The side parameter shadows the field, and only the parameter is
    /// used here, so the field is neither read nor changed. The background load is awaited first,
    /// and everything else runs in a delayed call 0.2 s later. There, border, artwork and texts are
    /// requested without awaiting and the entrance tweens start at once, so images and text may
    /// arrive after the tweens begin.
    /// </summary>
    public async void Show_Menu_Deck(MainMenuHeroScoll.Heroes hero, bool side, int variation)
    {
        background.GetComponent<RectTransform>().sizeDelta = new Vector2(Camera.main.pixelHeight * 3.02f, 100000.0f);
        particles.GetComponent<RectTransform>().localScale = new Vector3(Camera.main.pixelWidth / 200, Camera.main.pixelWidth / 200, Camera.main.pixelWidth / 200);
        fadeIn.GetComponent<CanvasGroup>().alpha = 1.0f;
        background.sprite = await Resource_Master.Get_Graphic("Backgrounds/Background2");
        fadeIn.GetComponent<CanvasGroup>().alpha = 1.0f;
        LeanTween.delayedCall(0.2f, () =>
        {
            LeanTween.alphaCanvas(fadeIn.GetComponent<CanvasGroup>(), 0.0f, 0.25f).setEaseOutExpo();
            if (side)
            {
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.heroGod), cardBorder);
            }
            else
            {
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.heroDevil), cardBorder);
            }
            // Variations come in pairs (1,2), (3,4) and so on, and side false picks the even
            // member while side true picks the odd one. For example, variation 3 gives sprite 4 on
            // side false and sprite 3 on side true; variation 4 also gives 4 and 3.
            if (!side)
            {
                if (variation % 2 != 0)
                {
                    UpdateImageAsync(Resource_Master.Get_Hero_Sprite(hero, variation + 1), heroCard);
                }
                else
                {
                    UpdateImageAsync(Resource_Master.Get_Hero_Sprite(hero, variation), heroCard);
                }
            }
            else
            {
                if (variation % 2 != 0)
                {
                    UpdateImageAsync(Resource_Master.Get_Hero_Sprite(hero, variation), heroCard);
                }
                else
                {
                    UpdateImageAsync(Resource_Master.Get_Hero_Sprite(hero, variation - 1), heroCard);
                }
            }
            ExpansionPackObject pack = Resource_Master.Get_Hero_Data(hero);
            // num is the zero-based pair index: variation 1 or 2 gives 0, and 3 or 4 gives 1. For
            // example, 3 becomes (3 + 1) / 2 - 1 = 1 and 4 becomes 4 / 2 - 1 = 1.
            int num = variation;
            if (variation % 2 != 0)
            {
                num += 1;
                num = num / 2;
                num -= 1;
            }
            else
            {
                num = num / 2;
                num -= 1;
            }
            // For hero values 0 to 5, pair 0 uses the hero's main name key; for values above 5,
            // pair 1 does. Every other pair takes its name from nameReferences[num], so that array
            // must cover the highest pair used.
            if (num == 0 && (int)hero < 6)
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName.GetComponent<TextMeshProUGUI>());
            }
            else
            {
                if (num == 1 && (int)hero > 5)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName.GetComponent<TextMeshProUGUI>());
                }
                else
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.nameReferences[num], heroName.GetComponent<TextMeshProUGUI>());
                }
            }
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroTitleKey, heroTitle.GetComponent<TextMeshProUGUI>());
            // The artist text is indexed by pair on every path, including pairs that use the main
            // name key.
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.artistReference[num], artist, true);
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.expansionPackKey + "_LOWER", expansionTitle, true);

            LeanTween.alphaCanvas(astatosLogo.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setEaseOutExpo();
            LeanTween.moveZ(background.GetComponent<RectTransform>(), 0, 4.0f).setEaseOutQuad();
            flash.DoAnimate();
            // Slides the card parent in by tweening a value from -700 to 0 over 1 s and passing
            // each step to Card_Parent_Animation_Helper.
            LeanTween.value(cardParent, Card_Parent_Animation_Helper, -700, 0.0f, 1.0f).setEaseOutExpo();
            highlight.alpha = 1.0f;
            LeanTween.alphaCanvas(highlight, 0.0f, 2.0f).setEaseOutExpo();

            // Name and title fade in 0.5 s after the rest, which is 0.7 s after the background
            // loaded.
            LeanTween.delayedCall(0.5f, () => { LeanTween.alphaCanvas(heroName.GetComponent<CanvasGroup>(), 1.0f, 0.5f).setEaseOutExpo(); });
            LeanTween.delayedCall(0.5f, () => { LeanTween.alphaCanvas(heroTitle.GetComponent<CanvasGroup>(), 1.0f, 0.5f).setEaseOutExpo(); });
        });
    }

    /// <summary>
    /// Starts the slideshow. The three graphics are awaited one after another before anything
    /// visible changes. The rest runs 0.2 s later in a delayed call, which queues all sprite loads,
    /// resets the controls and schedules the first DisplayNextCard a further 1 s on.
    /// </summary>
    public async void show_store_heroes(MainMenuHeroScoll.Heroes[] heroes, int[] variations)
    {
        background.sprite = await Resource_Master.Get_Graphic("Backgrounds/Background2");
        volesus.GetComponent<Image>().sprite = await Resource_Master.Get_Graphic("Sprites/VO-M-B");
        vitus.GetComponent<Image>().sprite = await Resource_Master.Get_Graphic("Sprites/V-M-B");
        fadeIn.GetComponent<CanvasGroup>().alpha = 1.0f;
        LeanTween.delayedCall(0.2f, () => {
            LeanTween.alphaCanvas(fadeIn.GetComponent<CanvasGroup>(), 0.0f, 0.25f).setEaseOutExpo();

        // Loads start here but are not awaited, so later heroes can still be loading while earlier
        // cards are shown.
        for (int i = 0; i < heroes.Length; i++)
        {
            // The stored variation is zero-based and becomes (v + 1) * 2, which is always even: 0
            // gives 2 and 1 gives 4. The side test below then takes that even sprite on side false
            // and the one below it on side true, so 2 gives 1 and 4 gives 3.
            int variation = variations[i];
            variation += 1;
            variation *= 2;
            MainMenuHeroScoll.Heroes hero = heroes[i];
            if (!side)
            {
                if (variation % 2 != 0)
                {
                    sprites.Add(Resource_Master.Get_Hero_Sprite(hero, variation + 1));
                }
                else
                {
                    sprites.Add(Resource_Master.Get_Hero_Sprite(hero, variation));
                }
            }
            else
            {
                if (variation % 2 != 0)
                {
                    sprites.Add(Resource_Master.Get_Hero_Sprite(hero, variation));
                }
                else
                {
                    sprites.Add(Resource_Master.Get_Hero_Sprite(hero, variation - 1));
                }
            }
        }

        // Resets the slideshow position. The next button is shown but stays disabled and
        // transparent until the first card has arrived.
        displayPos = 0;
        exitButton.SetActive(false);
        nextButton.gameObject.SetActive(true);
        nextButton.enabled = false;
        nextButton.GetComponent<CanvasGroup>().alpha = 0;
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "ARTWORK_VIEWER_NEXT_BUTTON", nextButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        changeSideButton.SetActive(true);
        changeSideButton.GetComponent<Button>().onClick.AddListener(ChangeSide);
        changeSideButton.GetComponent<CanvasGroup>().alpha = 0;
        changeSideButton.GetComponent<CanvasGroup>().interactable = false;

        changeSideCardButton.SetActive(true);
        changeSideCardButton.GetComponent<Button>().onClick.AddListener(ChangeSide);

        // The label key follows side: true shows the ARTWORK_VIEWER_CHANGE_MAKARI text and false
        // the ARTWORK_VIEWER_CHANGE_MUKAKI text. ChangeSide updates it the same way.
        if (side)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "ARTWORK_VIEWER_CHANGE_MAKARI", changeSideButton.GetComponent<TextMeshProUGUI>());
        }
        else
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "ARTWORK_VIEWER_CHANGE_MUKAKI", changeSideButton.GetComponent<TextMeshProUGUI>());
        }

        vitus.SetActive(true);
        volesus.SetActive(true);
        gradient.SetActive(true);

        // The background is pushed back to z = -300 and eased to 0 over 4 s, with vitus and
        // volesus eased to 0 alongside it.
        Vector3 tempPos = background.GetComponent<RectTransform>().anchoredPosition;
        background.GetComponent<RectTransform>().anchoredPosition = new Vector3(tempPos.x, tempPos.y, -300.0f);
        LeanTween.moveZ(background.GetComponent<RectTransform>(), 0, 4.0f).setEaseOutQuad();
        LeanTween.moveZ(vitus.GetComponent<RectTransform>(), 0, 4.0f).setEaseOutQuad();
        LeanTween.moveZ(volesus.GetComponent<RectTransform>(), 0, 4.0f).setEaseOutQuad();

        LeanTween.alphaCanvas(gradient.GetComponent<CanvasGroup>(), 0.4f, 2.0f).setEaseOutExpo();
        // These are stored only here, inside the delayed call, so DisplayNextCard and
        // FinishChangeSide must not run before this point.
        currentDisplaySet = heroes;
        currentDisplayVar = variations;
        // The flash plays at 0.5 s and the first card appears at 1 s, both counted from this
        // delayed call.
        LeanTween.delayedCall(0.5f, flash.DoAnimate);
        LeanTween.delayedCall(1.0f, DisplayNextCard);
        });
    }

    /// <summary>
    /// Assigns a sprite once its task finishes. An Image with no sprite yet is tinted black, so it
    /// shows as a dark block rather than white while loading. An Image that already has a sprite
    /// keeps showing the old one until the new one arrives. Callers cannot await this, so several
    /// updates can run at once and each finishes on its own.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if(img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await task;
        // Restores white so the loaded sprite is drawn untinted.
        img.color = Color.white;
    }

    /// <summary>
    /// Shows currentDisplaySet[displayPos] and advances displayPos, or ends the slideshow when no
    /// heroes remain. show_store_heroes and PrepareNextCard call it, and it calls itself while
    /// waiting for a sprite entry.
    /// </summary>
    public void DisplayNextCard()
    {
        if (displayPos >= currentDisplaySet.Length)
        {
            // Sets the music's Ending parameter. When the track ends, the callback closes the
            // viewer, resets Ending to 0 and starts the main menu music with 2.0 passed to
            // PlayMusic.
            AudioControlSystem.SetMusicParameter("Ending", 1.0f);
            StartCoroutine(AudioControlSystem.ActionOnEndOfTrack(() => {
                Close_Menu();

                AudioControlSystem.SetMusicParameter("Ending", 0.0f);

                AudioControlSystem.PlayMusic("event:/Music/Main Menu", 2.0f);
            }));
            ControlBarRemaster.instance.ShowBar();
            WaitForMusicEndAnim();
            return;
        }

        // Polls every 0.01 s until an entry exists for this position. The call is tied to this
        // GameObject, so cancelling that object's tweens stops the polling.
        if (sprites[displayPos] == null)
        {
            LeanTween.delayedCall(gameObject, 0.01f, DisplayNextCard);
            return;
        }

        // The change-side controls come back 1 s later, after the card has moved in. Cancelling
        // first stops any fade still running on that button.
        LeanTween.delayedCall(gameObject, 1.0f, () =>
        {
            changeSideButton.GetComponent<CanvasGroup>().interactable = true;
            changeSideCardButton.GetComponent<CanvasGroup>().interactable = true;
            LeanTween.cancel(changeSideButton);
            LeanTween.alphaCanvas(changeSideButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        }
        );

        if (side)
        {
            UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.heroGod), cardBorder);
        }
        else
        {
            UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.heroDevil), cardBorder);
        }
        UpdateImageAsync(sprites[displayPos], heroCard);
        ExpansionPackObject pack = Resource_Master.Get_Hero_Data(currentDisplaySet[displayPos]);
        // num is the stored zero-based variation plus one. A value of 1 uses the main name key for
        // hero values below 6, and a value of 2 does so for values above 5. Otherwise
        // nameReferences and artistReference are read at num - 1, the raw variation.
        int num = currentDisplayVar[displayPos];
        num += 1;

        if (num == 1 && (int)pack.hero < 6)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName.GetComponent<TextMeshProUGUI>());
        }
        else
        {
            if (num == 2 && (int)pack.hero > 5)
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName.GetComponent<TextMeshProUGUI>());
            }
            else
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.nameReferences[num - 1], heroName.GetComponent<TextMeshProUGUI>());
            }
        }
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroTitleKey, heroTitle.GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.artistReference[num - 1], artist, true);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.expansionPackKey + "_LOWER", expansionTitle, true);

        //Have to reset position and scale of card and card parent so we can transition
        cardParent.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
        // The card starts 700 units up at 90% scale, with card, name and title anchored to the top
        // centre of the card parent. The moveY below carries it to -350 over 1 s.
        cardParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 700.0f);
        heroCard.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
        heroTitle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -520.0f);
        heroName.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -470.0f);
        heroTitle.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
        heroName.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
        cardParent.GetComponent<CanvasGroup>().alpha = 1;

        // Anchors and pivots are set explicitly each time so the positions above mean the same
        // thing on every card.
        cardParent.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
        cardParent.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
        cardParent.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        heroCard.transform.parent.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1.0f);
        heroCard.transform.parent.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1.0f);
        heroCard.transform.parent.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        heroName.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1.0f);
        heroName.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1.0f);
        heroName.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        heroTitle.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1.0f);
        heroTitle.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1.0f);
        heroTitle.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);

        heroName.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
        heroTitle.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
        // Name and title start hidden and fade in 1 s later, once the card has arrived.
        heroName.GetComponent<CanvasGroup>().alpha = 0;
        heroTitle.GetComponent<CanvasGroup>().alpha = 0;

        LeanTween.moveY(cardParent.GetComponent<RectTransform>(), -350.0f, 1.0f).setEaseInOutExpo();
        // Cancelling first keeps a highlight fade from the previous card from fighting the new 4 s
        // fade.
        LeanTween.cancel(highlight.gameObject);
        highlight.alpha = 1.0f;
        LeanTween.alphaCanvas(highlight, 0.0f, 4.0f).setEaseOutExpo();
        LeanTween.alphaCanvas(astatosLogo.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setEaseOutExpo();
        LeanTween.delayedCall(1.0f, () => { LeanTween.alphaCanvas(heroName.GetComponent<CanvasGroup>(), 1.0f, 0.5f).setEaseOutExpo(); });
        LeanTween.delayedCall(1.0f, () => { LeanTween.alphaCanvas(heroTitle.GetComponent<CanvasGroup>(), 1.0f, 0.5f).setEaseOutExpo(); });
        // The next button is enabled and faded in only after the 1 s arrival.
        LeanTween.delayedCall(1.0f, () => { nextButton.enabled = true; });
        LeanTween.delayedCall(1.0f, () => { LeanTween.alphaCanvas(nextButton.GetComponent<CanvasGroup>(), 1.0f, 0.5f).setEaseOutExpo(); });

        // Incremented last, so while this card is on screen, displayPos already points at the next
        // one.
        displayPos++;
    }

    /// <summary>
    /// Sends the current card off: plays a clip, scales the card parent to 110% while fading it out
    /// over 0.5 s, hides the next and change-side controls, then calls DisplayNextCard after 1 s.
    /// The flash plays only when another card remains; with three heroes, displayPos is 3 after the
    /// last card and the flash is skipped.
    /// </summary>
    public void PrepareNextCard()
    {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_EndTurn", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        // Cancelling tweens on the card parent stops the previous arrival from still moving it
        // while it fades.
        LeanTween.cancel(cardParent);
        LeanTween.scale(cardParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.0f), 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(cardParent.GetComponent<CanvasGroup>(), 0.0f, 0.5f).setEaseOutExpo();
        if (displayPos < currentDisplaySet.Length)
        {
            flash.DoAnimate();
        }
        nextButton.enabled = false;
        LeanTween.alphaCanvas(nextButton.GetComponent<CanvasGroup>(), 0.0f, 0.5f).setEaseOutExpo();

        changeSideButton.GetComponent<CanvasGroup>().interactable = false;
        changeSideCardButton.GetComponent<CanvasGroup>().interactable = false;
        LeanTween.cancel(changeSideButton);
        LeanTween.alphaCanvas(changeSideButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.delayedCall(1.0f, DisplayNextCard);
    }

    /// <summary>
    /// Receives each value of the LeanTween.value tween in Show_Menu_Deck, from -700 up to 0, and
    /// passes it to SetRight on the card parent's RectTransform.
    /// </summary>
    private void Card_Parent_Animation_Helper(float value)
    {
        cardParent.GetComponent<RectTransform>().SetRight(value);
    }

    /// <summary>
    /// Closing sequence while the music finishes. The blocker takes all input, the next button is
    /// made non-interactive and loses its hover colour component, and tweens on the logo, texts and
    /// side figures are cancelled so the fades and pull-backs below start cleanly. The blocker
    /// reaches full opacity after 13 s, before the 15 s z tweens end.
    /// </summary>
    public void WaitForMusicEndAnim()
    {
        blocker.blocksRaycasts = true;
        nextButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
        nextButton.GetComponent<CanvasGroup>().interactable = false;
        Destroy(nextButton.GetComponent<UI_HoverOver_ColorShift>());
        LeanTween.cancel(nextButton.gameObject);
        LeanTween.cancel(astatosLogo.gameObject);
        LeanTween.cancel(expansionTitle.gameObject);
        LeanTween.cancel(artist.gameObject);
        LeanTween.cancel(vitus);
        LeanTween.cancel(volesus);
        LeanTween.delayedCall(0.1f, () =>
        {
            LeanTween.alphaCanvas(nextButton.GetComponent<CanvasGroup>(), 0.0f, 1.0f).setEaseOutExpo();
        });
        LeanTween.alphaCanvas(astatosLogo.GetComponent<CanvasGroup>(), 0.0f, 1.0f).setEaseOutExpo();
        LeanTween.alphaCanvas(artist.GetComponent<CanvasGroup>(), 0.0f, 1.0f).setEaseOutExpo();
        LeanTween.alphaCanvas(expansionTitle.GetComponent<CanvasGroup>(), 0.0f, 1.0f).setEaseOutExpo();
        // The background eases to z -50 and vitus and volesus to -150 over 15 s.
        LeanTween.moveZ(background.GetComponent<RectTransform>(), -50, 15.0f).setEaseOutQuad();
        LeanTween.moveZ(vitus.GetComponent<RectTransform>(), -150, 15.0f).setEaseOutQuad();
        LeanTween.moveZ(volesus.GetComponent<RectTransform>(), -150, 15.0f).setEaseOutQuad();
        LeanTween.alphaCanvas(blocker, 1.0f, 13.0f).setEaseOutQuad();
    }

    //call to close menu and add back backgound to camera stack
    //also destroy camera
    public void Close_Menu()
    {
        // URP only accepts Overlay cameras in a base camera's stack, so the render type is
        // switched before the Add.
        menuCam.GetUniversalAdditionalCameraData().renderType = CameraRenderType.Overlay;
        Camera.main.GetUniversalAdditionalCameraData().cameraStack.Add(menuCam);
        EventManager.TriggerEvent("refreshStore");

        // Fades the blocker in over 0.2 s and destroys the two child-canvas contents at 0.21 s,
        // once they are covered. The blocker then fades out from 0.2 s over 0.3 s, and this object
        // is destroyed at 0.5 s, after that fade ends, which triggers OnDestroy.
        LeanTween.cancel(blocker.gameObject);
        blocker.blocksRaycasts = true;
        LeanTween.alphaCanvas(blocker, 1.0f, 0.2f).setEaseOutExpo();
        LeanTween.delayedCall(0.21f, () => { Destroy(gameObject.transform.GetChild(0).GetChild(0).gameObject); });
        LeanTween.delayedCall(0.21f, () => { Destroy(gameObject.transform.GetChild(1).GetChild(0).gameObject); });
        LeanTween.delayedCall(0.2f, () => { LeanTween.alphaCanvas(blocker, 0.0f, 0.3f); }).setEaseOutExpo();
        LeanTween.delayedCall(0.5f, () => { Destroy(gameObject); });
        ControlBarRemaster.instance.ShowBar();
    }

    /// <summary>
    /// Flips side and turns the card: the card parent's first child rotates to -90 degrees about Y
    /// and moves to z 100 over 0.25 s. It is edge-on when FinishChangeSide swaps the art 0.25 s
    /// later. Both change-side buttons stay non-interactable until FinishChangeSide restores them.
    /// </summary>
    public async void ChangeSide()
    {
        side = !side;
        LeanTween.cancel(changeSideButton);
        changeSideButton.GetComponent<CanvasGroup>().interactable = false;
        changeSideCardButton.GetComponent<CanvasGroup>().interactable = false;
        LeanTween.alphaCanvas(changeSideButton.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();

        if (side)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "ARTWORK_VIEWER_CHANGE_MAKARI", changeSideButton.GetComponent<TextMeshProUGUI>());
        }
        else
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "ARTWORK_VIEWER_CHANGE_MUKAKI", changeSideButton.GetComponent<TextMeshProUGUI>());
        }

        LeanTween.rotateLocal(cardParent.transform.GetChild(0).gameObject, new Vector3(0, -90, 0), 0.25f).setEaseOutExpo();
        LeanTween.moveZ(cardParent.transform.GetChild(0).GetComponent<RectTransform>(), 100.0f, 0.25f).setEaseOutExpo();
        LeanTween.delayedCall(gameObject, 0.25f, () => { FinishChangeSide(); });
        if(side)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Appear", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Appear", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Second half of the flip. It awaits the border for the new side, then rebuilds the sprite
    /// tasks from the card on screen (displayPos - 1) to the end, using the same pairing as
    /// show_store_heroes, so cards not yet shown also use the new side. It awaits the current
    /// card's sprite before rotating back to 0 and z 0 over 0.5 s, and re-enables the buttons 0.25
    /// s after that.
    /// </summary>
    private async void FinishChangeSide()
    {
        if (side)
        {
            cardBorder.sprite = await Resource_Master.Get_Card_Border(Resource_Master.CardType.heroGod);
        }
        else
        {
            cardBorder.sprite = await Resource_Master.Get_Card_Border(Resource_Master.CardType.heroDevil);
        }
        for(int i = displayPos - 1; i < currentDisplaySet.Length; i++)
        {
            int variation = currentDisplayVar[i];
            variation += 1;
            variation *= 2;
            MainMenuHeroScoll.Heroes hero = currentDisplaySet[i];
            if (!side)
            {
                if (variation % 2 != 0)
                {
                    sprites[i] = Resource_Master.Get_Hero_Sprite(hero, variation + 1);
                }
                else
                {
                    sprites[i] = Resource_Master.Get_Hero_Sprite(hero, variation);
                }
            }
            else
            {
                if (variation % 2 != 0)
                {
                    sprites[i] = Resource_Master.Get_Hero_Sprite(hero, variation);
                }
                else
                {
                    sprites[i] = Resource_Master.Get_Hero_Sprite(hero, variation - 1);
                }
            }
        }
        heroCard.sprite = await sprites[displayPos - 1];
        LeanTween.rotateLocal(cardParent.transform.GetChild(0).gameObject, new Vector3(0, 0, 0), 0.5f).setEaseOutExpo();
        LeanTween.moveZ(cardParent.transform.GetChild(0).GetComponent<RectTransform>(), 0.0f, 0.5f).setEaseOutExpo();
        LeanTween.delayedCall(gameObject, 0.25f, () => {
            LeanTween.cancel(changeSideButton);
            changeSideButton.GetComponent<CanvasGroup>().interactable = true;
            changeSideCardButton.GetComponent<CanvasGroup>().interactable = true;
            LeanTween.alphaCanvas(changeSideButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        }
        );
    }

    /// <summary>
    /// The camera built in Awake sits on a separate, unparented GameObject, so it is destroyed here
    /// explicitly along with this viewer.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(menuCam.gameObject);
    }
}
