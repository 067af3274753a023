/*
 * Runs the hero detail panel of the deck menu. OpenMenu fills the localized name, title, side
 * description, expansion and mode texts, loads the hero art for the chosen variation and side,
 * rebuilds the skin list when the hero changes and sets the background colour. Change_Side flips
 * the side and redoes the side-dependent parts, and both tell the UI_Trial_Summon found at child
 * path 0/1/0. Shared state decides whether changes snap or animate: the current hero, variation
 * and side, isShown and the two background colours. A SKIN_UPDATE event marks skins as changed, so
 * Close_Menu saves them once before the panel is destroyed.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;

public class UI_Deck_Hero_Panel : MonoBehaviour
{
    [Header("Dev Options")]
    public bool allowUnwhitelistedSkins;

    [Header("Function Objects")]
    [SerializeField] private Image heroImage;
    [SerializeField] private TextMeshProUGUI heroNameText;
    [SerializeField] private TextMeshProUGUI heroTitleText, heroDetailsNameText;
    [SerializeField] private TextMeshProUGUI heroDrscriptionText, expansionPackText;

    [SerializeField] private TextMeshProUGUI changeSideButtonText, viewArtworkButtonText;
    [SerializeField] private TextMeshProUGUI sideText;

    [SerializeField] private TextMeshProUGUI skinSelectorTitle;

    [SerializeField] private GameObject skinListParent;

    [SerializeField] private CanvasGroup heroPanelParent;

    [SerializeField] private Image backgroundColour;

    [SerializeField] private PlayerSaveObj playerSave;

    private MainMenuHeroScoll.Heroes currentHero;
    /// <summary>
    /// Variations come in odd/even pairs: odd is the side-true art and even the side-false art.
    /// </summary>
    private int currentVariation;
    public bool currentSide;

    /// <summary>
    /// Picks the mode label in OpenMenu: 0 standard, 1 takeover; any other value leaves that text
    /// unchanged.
    /// </summary>
    private int currentGameMode;

    /// <summary>
    /// isShown stays false until the first OpenMenu completes, and afterwards it makes changes
    /// animate. skinChanged is set by SKIN_UPDATE and read on close.
    /// </summary>
    private bool isShown, skinChanged;

    private Color oldCol, newCol;

    /// <summary>
    /// Gets the shared player save and initialises it if needed, then points the canvas at the main
    /// camera. The SKIN_UPDATE listener added here is removed in OnDestroy.
    /// </summary>
    private void OnEnable()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        if (!playerSave.hasInitalised) playerSave.Init();

        gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
        gameObject.transform.GetChild(0).GetChild(1).GetChild(0).
            GetComponent<UI_Trial_Summon>().Show_Menu_Deck(this, playerSave.lightSkin);

        EventManager.StartListening("SKIN_UPDATE", Skin_Updated);
    }

    public void OnExit()
    {
    }

    /// <summary>
    /// Can be called repeatedly. prevHero is captured before the fields are overwritten, so the
    /// skin list is rebuilt only when the hero actually changes.
    /// </summary>
    public void OpenMenu(MainMenuHeroScoll.Heroes hero, bool side, int variation)
    {
        MainMenuHeroScoll.Heroes prevHero = currentHero;

        currentHero = hero;
        currentVariation = variation;
        currentSide = side;

        LeanTween.cancel(heroPanelParent.gameObject);
        LeanTween.cancel(heroImage.gameObject);
        LeanTween.cancel(heroImage.transform.parent.gameObject);
        LeanTween.cancel(heroNameText.gameObject);
        LeanTween.cancel(heroTitleText.gameObject);
        LeanTween.cancel(heroDetailsNameText.gameObject);
        LeanTween.cancel(heroDrscriptionText.gameObject);
        LeanTween.cancel(expansionPackText.gameObject);
        LeanTween.cancel(sideText.gameObject);

        LeanTween.alphaCanvas(heroPanelParent, 1.0f, 0.5f).setEaseOutExpo();


        ExpansionPackObject heroData = Resource_Master.Get_Hero_Data(hero);
        Text_Resrouces textRef = gameObject.GetComponent<Text_Resrouces>();

        textRef.Get_String("HeroTextStrings", heroData.heroNameKey, heroNameText);
        textRef.Get_String("HeroTextStrings", heroData.heroTitleKey, heroTitleText);

        textRef.Get_String("MenuStringTable", "TITLE_CHANGE_SKIN", skinSelectorTitle);
        textRef.Get_String("MenuStringTable", "BUTTON_CHANGE_SIDE", changeSideButtonText);
        textRef.Get_String("MenuStringTable", "BUTTON_VIEW_ARTWORK", viewArtworkButtonText);

        if (side)
        {
            textRef.Get_String("HeroTextStrings", heroData.heroGodDescriptionKey, heroDrscriptionText);
            textRef.Get_String("MenuStringTable", "TITLE_SIDE_MAKARI", sideText);
        }
        else
        {
            textRef.Get_String("HeroTextStrings", heroData.heroDevilDescriptionKey, heroDrscriptionText);
            textRef.Get_String("MenuStringTable", "TITLE_SIDE_MUKAKI", sideText);
        }

        textRef.Get_String("HeroTextStrings", heroData.expansionPackKey + "_LOWER", expansionPackText);

        switch (currentGameMode)
        {
            case 0:
                textRef.Get_String("MenuStringTable", "DECK_MODE_STANDARD", heroDetailsNameText);
                break;
            case 1:
                textRef.Get_String("MenuStringTable", "DECK_MODE_TAKEOVER", heroDetailsNameText);
                break;
        }

        // The first open applies the art at once. Later opens wait 0.2 s so the old image can fade
        // out before the new sprite is applied.
        float delayTime = 0.0f;

        if (isShown) delayTime = 0.2f;

        // The requested variation is moved within its pair to match currentSide: variation 3 with
        // side false loads 4, and 4 with side true loads 3. The sprite load starts now; only
        // applying it waits for delayTime.
        if (currentVariation % 2 != 0)
        {
            if (!currentSide) 
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation + 1);
                
                LeanTween.delayedCall(gameObject, delayTime, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                }); 
            }
            else
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation);

                LeanTween.delayedCall(gameObject, delayTime, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
        }
        else
        {
            if (currentSide)
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation - 1);

                LeanTween.delayedCall(gameObject, delayTime, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
            else
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation);

                LeanTween.delayedCall(gameObject, delayTime, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
        }

        LeanTween.cancel(heroImage.gameObject);
        LeanTween.cancel(heroImage.transform.parent.gameObject);

        // Fades the image out over delayTime, then back in over 0.2 s.
        LeanTween.alphaCanvas(heroImage.GetComponent<CanvasGroup>(), 0.0f, delayTime).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.alphaCanvas(heroImage.GetComponent<CanvasGroup>(), 1.0f, 0.2f).setEaseOutExpo();
        });

        // After the delay, the frame jumps to scale 1.1 and eases back to 1 over 5 s, a slow
        // zoom-out on the new art.
        LeanTween.delayedCall(gameObject, delayTime, () =>
        {
            heroImage.transform.parent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.0f);
        });

        LeanTween.delayedCall(gameObject, delayTime, () =>
        {
            LeanTween.scale(heroImage.transform.parent.GetComponent<RectTransform>(), Vector3.one, 5f).setEaseOutExpo();
        });

        // Maps a variation pair to a zero-based index into deckMenuImagePos: odd v gives (v + 1) /
        // 2 − 1 and even v gives v / 2 − 1, so 3 and 4 both give 1.
        int imageIndex = variation;

        if (variation % 2 != 0)
        {
            imageIndex++;
            imageIndex /= 2;
            imageIndex--;
        }
        else
        {
            imageIndex /= 2;
            imageIndex--;
        }

        // The stored position must be a whole number. It is parsed with en-US rules, and its
        // negative is applied as the image's top offset.
        LeanTween.delayedCall(gameObject, delayTime, () =>
        {
            heroImage.GetComponent<RectTransform>().SetTop(-int.Parse(heroData.deckMenuImagePos[imageIndex],
            CultureInfo.CreateSpecificCulture("en-US")));
        });

        // Child 0 is the inactive template and is kept; only the previous hero's buttons are
        // removed.
        if (isShown && prevHero != currentHero)
        {
            for (int i = 1; i < skinListParent.transform.childCount; i++)
            {
                Destroy(skinListParent.transform.GetChild(i).gameObject);
            }
        }

        // The list is built on the first open or on a hero change; reopening the same hero keeps
        // the existing buttons.
        if (!isShown || prevHero != currentHero)
        {
            for (int i = 0; i < heroData.nameReferences.Count; i++)
            {
                // Skin index i is offered if its key (hero name + "_" + i) is whitelisted or
                // unlocked in the save.
                string le_key = Resource_Master.Get_Hero_Name(hero) + "_" + i.ToString();

                bool allowed = false;

                if (playerSave.skinWhitelist.Contains(le_key)) { allowed = true; }

                bool unlocked = playerSave.CheckUnlock(le_key);

                if (unlocked) { allowed = true; }

                //Gods are locked exclusively
                if (i == 0 && (int)hero > 5) { allowed = false; }

                if (allowed)
                {
                    GameObject item = Instantiate(skinListParent.transform.GetChild(0).gameObject);
                    textRef.Get_String("HeroTextStrings", heroData.nameReferences[i], item.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    textRef.Get_String("HeroTextStrings", heroData.artistReference[i], item.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                    string key = "SKIN_" + Resource_Master.Get_Hero_Name(hero) + "_" + i.ToString();
                    item.transform.SetParent(skinListParent.transform, false);

                    item.SetActive(true);

                    // Skin buttons get even variations, (i + 1) × 2, e.g. i = 0 gives 2 and i = 2
                    // gives 6, the side-false member of each pair.
                    int variationIndex = i;

                    variationIndex++;
                    variationIndex *= 2;

                    // The fourth argument is whether the SKIN_ key is on in the skin settings. The
                    // last is the CheckUnlock result, which is false for skins allowed only
                    // through the whitelist.
                    if (playerSave.CheckSkinSetting(key))
                    {
                        item.GetComponent<UI_Deck_Skin_Button>().Initalise(this, hero, variationIndex, true, unlocked);
                    }
                    else
                    {
                        item.GetComponent<UI_Deck_Skin_Button>().Initalise(this, hero, variationIndex, false, unlocked);
                    }
                }
            }
        }

        //Colour Setting
        newCol = Color.black;
        // oldCol is read from the colour currently showing, so a new tween starts smoothly even if
        // it interrupts one still running.
        oldCol = backgroundColour.color;

        if (side) ColorUtility.TryParseHtmlString("#230000", out newCol);
        else ColorUtility.TryParseHtmlString("#221326", out newCol);

        // The first open sets the colour directly; later calls tween from oldCol to newCol over
        // 0.5 s through BackgroundColourHelper.
        if (!isShown) { backgroundColour.color = newCol; }
        else
        {
            LeanTween.cancel(backgroundColour.gameObject);
            LeanTween.value(backgroundColour.gameObject, BackgroundColourHelper, 0, 1, .5f).setEaseOutExpo();
        }

        isShown = true;
    }

    /// <summary>
    /// Only records the change; saving waits for Close_Menu, so it happens once per panel session.
    /// </summary>
    private void Skin_Updated()
    {
        skinChanged = true;
    }

    /// <summary>
    /// Saves skin settings if any changed, then runs the panel animator's open and close calls. The
    /// panel object is destroyed 0.6 s later rather than at once.
    /// </summary>
    public void Close_Menu()
    {
        if (skinChanged) { playerSave.SaveSkinSettings(); }

        gameObject.transform.GetChild(0).GetComponent<MenuPanelAnimator>().OpenPanel(9);
        gameObject.transform.GetChild(0).GetComponent<MenuPanelAnimator>().ClosePanel();

        LeanTween.delayedCall(gameObject, 0.6f, () =>
        {
            Destroy(gameObject);
        });
    }

    private void BackgroundColourHelper(float value)
    {
        backgroundColour.color = Color.Lerp(oldCol, newCol, value);
    }

    private bool isChanging;

    /// <summary>
    /// Flips the side for the current hero and variation. isChanging ignores repeat calls until 0.4
    /// s later, after the 0.2 s fade and sprite swap have begun.
    /// </summary>
    public void Change_Side()
    {
        if (isChanging) return;

        isChanging = true;

        ExpansionPackObject heroData = Resource_Master.Get_Hero_Data(currentHero);
        Text_Resrouces textRef = gameObject.GetComponent<Text_Resrouces>();

        currentSide = !currentSide;

        if (currentSide)
        {
            textRef.Get_String("HeroTextStrings", heroData.heroGodDescriptionKey, heroDrscriptionText);
            textRef.Get_String("MenuStringTable", "TITLE_SIDE_MAKARI", sideText);
        }
        else
        {
            textRef.Get_String("HeroTextStrings", heroData.heroDevilDescriptionKey, heroDrscriptionText);
            textRef.Get_String("MenuStringTable", "TITLE_SIDE_MUKAKI", sideText);
        }

        //Colour Setting
        newCol = Color.black;
        oldCol = backgroundColour.color;

        if (currentSide) ColorUtility.TryParseHtmlString("#230000", out newCol);
        else ColorUtility.TryParseHtmlString("#301D36", out newCol);

        if (!isShown) { backgroundColour.color = newCol; }
        else
        {
            LeanTween.cancel(backgroundColour.gameObject);
            LeanTween.value(backgroundColour.gameObject, BackgroundColourHelper, 0, 1, .5f).setEaseOutExpo();
        }


        // Uses the same odd/even pairing as OpenMenu, with a fixed 0.2 s delay because the panel
        // is already showing.
        if (currentVariation % 2 != 0)
        {
            if (!currentSide)
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation + 1);
                LeanTween.delayedCall(gameObject, 0.2f, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
            else
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation);
                LeanTween.delayedCall(gameObject, 0.2f, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
        }
        else
        {
            if (currentSide)
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation - 1);
                LeanTween.delayedCall(gameObject, 0.2f, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
            else
            {
                Task<Sprite> sp = Resource_Master.Get_Hero_Sprite(currentHero, currentVariation);
                LeanTween.delayedCall(gameObject, 0.2f, () =>
                {
                    UpdateImageAsync(sp, heroImage);
                });
            }
        }

        LeanTween.cancel(heroImage.gameObject);
        LeanTween.cancel(heroImage.transform.parent.gameObject);

        LeanTween.alphaCanvas(heroImage.GetComponent<CanvasGroup>(), 0.0f, 0.2f).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.alphaCanvas(heroImage.GetComponent<CanvasGroup>(), 1.0f, 0.2f).setEaseOutExpo();
        });

        LeanTween.delayedCall(gameObject, 0.2f, () =>
        {
            heroImage.transform.parent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.0f);
        });

        LeanTween.delayedCall(gameObject, 0.2f, () =>
        {
            LeanTween.scale(heroImage.transform.parent.GetComponent<RectTransform>(), Vector3.one, 5f).setEaseOutExpo();
        });

        LeanTween.delayedCall(gameObject, 0.4f, () =>
        {
            isChanging = false;
        });

        gameObject.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<UI_Trial_Summon>().Deck_Change_Side();
    }

    public async void View_Artwork()
    {
        GameObject le_artwork = await Resource_Master.Get_GameObject("UI_Artwork_Viewer");
        Instantiate(le_artwork).GetComponent<UI_Deck_Artwork_View>().Show_Menu_Deck(currentHero, currentSide, currentVariation);
    }

    /// <summary>
    /// The image is blacked out if it has no sprite, so the awaited sprite fades up from black to
    /// white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null) { img.color = Color.black; }

        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }

    private void OnDestroy()
    {
        EventManager.StopListening("SKIN_UPDATE", Skin_Updated);
    }

    /// <summary>
    /// Asks the summon display to refresh its middle card after a skin choice.
    /// </summary>
    public void ChangeSkin(int variation)
    {
        gameObject.transform.GetChild(0).GetChild(1).GetChild(0).
            GetComponent<UI_Trial_Summon>().Deck_Update_Middle_Card();
    }
}
