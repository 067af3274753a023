/*
 * Drives a two-view title menu: a grid of section buttons and, for the section at openId, a list
 * of title entries with a completion bar. On enable it waits a frame. If PlayerStats has fresh
 * stats, it recomputes every title's progress and opens the section view; if not, it shows a
 * loading overlay. Open_Menu cross-fades the two CanvasGroups and rebuilds whichever view is
 * opening. UpdateTitleProgress and its two static helpers turn per-mode stat dictionaries into
 * each title's currentProgress. Section buttons are built once and reused, while list entries are
 * destroyed and rebuilt on every list open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UI_Profile_Title_Menu : MonoBehaviour
{
    /// <summary>
    /// Cross-faded by Open_Menu; only one group is made interactive at a time.
    /// </summary>
    [SerializeField] private CanvasGroup sectionGroup, listGroup;

    /// <summary>
    /// Replaced in Start by the shared save from System_Scriptable_Data_Library. On the first
    /// enable OnEnable runs before Start, so that OnEnable reads the serialized value.
    /// </summary>
    [SerializeField] private PlayerSaveObj playerSave;

    /// <summary>
    /// Templates cloned for section buttons and list entries; each clone is activated explicitly,
    /// so it shows whatever the template's own active state.
    /// </summary>
    [SerializeField] private GameObject sectionObj, listingObj;

    /// <summary>
    /// Child 0 of each parent is never rebuilt, destroyed or animated; generated entries live at
    /// child index 1 and up.
    /// </summary>
    [SerializeField] private RectTransform sectionParent, listParent;

    [SerializeField] private Button closeMenuButton;
    [SerializeField] private TextMeshProUGUI title, subtitle, infoA, infoB;

    [SerializeField] private Button returnButton;
    [SerializeField] private RectTransform infoBarParent;

    [SerializeField] private Image infoImage, infoBackground;

    /// <summary>
    /// The position of a section in this list is the id given to its button and the index that
    /// openId refers to.
    /// </summary>
    public List<Sections> sections;

    public enum OpenType { section, list}

    [System.Serializable]
    public struct Sections
    {
        public string title;
        public string subtitle;
        public string graphicKey;
        public string requirementKey;
        public List<Title_Data> titles;
    }

    /// <summary>
    /// Index into sections read by Init_List; it must be valid before Open_Menu(OpenType.list)
    /// runs.
    /// </summary>
    public int openId;

    /// <summary>
    /// Holds the most recently started instance, so other code can reach the menu statically.
    /// </summary>
    public static UI_Profile_Title_Menu me;

    private void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        me = this;
        // Returning always rebuilds and re-animates the section view.
        returnButton.onClick.AddListener(() => { Open_Menu(OpenType.section); });
    }

    private void OnEnable()
    {
        // The coroutine yields one frame first, so Start has already set playerSave and me by the
        // time it checks the stats.
        StartCoroutine(preLoadCompletionData());
        // Uses the same skin-dependent colours that Init_Sections puts on the section buttons.
        if (playerSave.lightSkin)
        {
            Color c1 = new Color();
            ColorUtility.TryParseHtmlString("#330000", out c1);
            infoBackground.color = c1;
            infoBackground.color = c1;
        }
        else
        {
            Color c2 = new Color();
            ColorUtility.TryParseHtmlString("#301D36", out c2);
            infoBackground.color = c2;
            infoBackground.color = c2;
        }
    }

    /// <summary>
    /// Rebuilds the view being opened, then fades the other group out and the new one in with a
    /// small scale change.
    /// </summary>
    public void Open_Menu(OpenType openTo)
    {
        CanvasGroup toClose = null;
        CanvasGroup toOpen = null;

        switch (openTo)
        {
            case OpenType.section:
                toClose = listGroup;
                toOpen = sectionGroup;
                Init_Sections();
                UpdateExitButton(true);
                break;
            case OpenType.list:
                toClose = sectionGroup;
                toOpen = listGroup;
                Init_List();
                UpdateExitButton(false);
                break;
            default:
                toClose = listGroup;
                toOpen = sectionGroup;
                Init_Sections();
                UpdateExitButton(true);
                break;
        }

        // Cancelling first stops tweens left from a previous switch, which would otherwise keep
        // pushing alpha or scale toward their old targets.
        LeanTween.cancel(toClose.gameObject);
        LeanTween.cancel(toOpen.gameObject);

        LeanTween.alphaCanvas(toClose, 0f, 0.3f).setEaseOutExpo();
        LeanTween.scale(toClose.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.4f).setEaseOutExpo();

        LeanTween.alphaCanvas(toOpen, 1f, 0.3f).setEaseOutExpo();
        // The opening group starts hidden and enlarged, then fades and shrinks into place.
        toOpen.alpha = 0f;
        toOpen.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(toOpen.GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();

        // Both groups ignore input during the transition. Only the opening group gets it back
        // after 0.4 s, the length of the scale tween, so the closed group stays unclickable.
        toOpen.interactable = false;
        toOpen.blocksRaycasts = false;
        toClose.interactable = false;
        toClose.blocksRaycasts = false;
        LeanTween.delayedCall(toOpen.gameObject, 0.4f, () =>
        {
            toOpen.interactable = true;
            toOpen.blocksRaycasts = true;
            return;
        });
    }

    /// <summary>
    /// Re-animates existing section buttons. On the first call, when the parent holds only child 0,
    /// it also creates one button per unlocked section. Each button fades and grows in 0.1 s after
    /// the one before it.
    /// </summary>
    private void Init_Sections()
    {
        float delay = 0f;
        for (int i = 1; i < sectionParent.transform.childCount; i++)
        {
            // Per-iteration copies let each closure keep its own index and delay; with three
            // existing buttons the delays are 0, 0.1 and 0.2 s.
            float inDelay = delay;
            int index = i;
            LeanTween.cancel(sectionParent.transform.GetChild(index).gameObject);
            sectionParent.transform.GetChild(index).GetComponent<CanvasGroup>().alpha = 0f;
            sectionParent.transform.GetChild(index).GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);
            LeanTween.delayedCall(sectionParent.transform.GetChild(index).gameObject, inDelay, () =>
            {
                LeanTween.alphaCanvas(sectionParent.transform.GetChild(index).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
                LeanTween.scale(sectionParent.transform.GetChild(index).GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
                return;
            });
            
            ///Check the color of the objects
            if (playerSave.lightSkin)
            {
                Color c = new Color();
                ColorUtility.TryParseHtmlString("#330000", out c);
                sectionParent.transform.GetChild(index).GetComponent<Image>().color = c;
            }
            else
            {
                Color c = new Color();
                ColorUtility.TryParseHtmlString("#301D36", out c);
                sectionParent.transform.GetChild(index).GetComponent<Image>().color = c;
            }
            // Existing buttons are not recreated on later opens, so each one refreshes its own
            // values here.
            sectionParent.transform.GetChild(index).GetComponent<UI_Profile_Title_Button>().UpdateValues();
            //Move delay
            delay += .1f;
        }

        // Any child beyond index 0 means the buttons were built on an earlier call, so creation is
        // skipped.
        if (sectionParent.transform.childCount > 1)
        {
            return;
        }
        //Instantiate group for each section
        Text_Resrouces resources = GetComponent<Text_Resrouces>();
        for (int i = 0; i < sections.Count; i++)
        {
            // Locked sections get no button. The id passed on is i, the position in sections, so
            // ids can skip numbers when a section is locked.
            if (playerSave.CheckUnlock(sections[i].requirementKey))
            {
                GameObject newButton = Instantiate(sectionObj);
                newButton.SetActive(true);
                newButton.transform.SetParent(sectionParent.transform, false);
                newButton.GetComponent<UI_Profile_Title_Button>().Init_Button(playerSave, this, sections[i], i);
                newButton.GetComponent<CanvasGroup>().alpha = 0f;
                newButton.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);
                // On this path the loop above ran no iterations, so delay is still 0 and the first
                // new button starts at once.
                float inDelay = delay;
                LeanTween.delayedCall(newButton.gameObject, inDelay, () =>
                {
                    LeanTween.alphaCanvas(newButton.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
                    LeanTween.scale(newButton.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
                    return;
                });
                delay += .1f;
            }
        }
    }

    /// <summary>
    /// Builds the list view for sections[openId]. It fills the texts and image, slides the info
    /// background in, sizes the completion bar and replaces every entry.
    /// </summary>
    private void Init_List()
    {
        float delay = 0f;
        //Start by updating the texts
        Text_Resrouces resources = GetComponent<Text_Resrouces>();
        resources.Get_String("TitleText", "BUTTON_RETURN", returnButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        resources.Get_String("TitleText", sections[openId].title, title);
        resources.Get_String("TitleText", sections[openId].subtitle, subtitle);
        // An empty graphicKey leaves infoImage and its parent's fade as they were.
        if(sections[openId].graphicKey != "")
            UpdateImageAsync(Resource_Master.Get_Graphic(sections[openId].graphicKey), infoImage);
        resources.Get_String("TitleText", "INFO_TEXT_A", infoA);
        resources.Get_String("TitleText", "INFO_TEXT_B", infoB);

        //Background animation
        LeanTween.cancel(infoBackground.gameObject);
        // Resets to x = -35 each time, so every open replays the same 1 s slide to x = -5.
        infoBackground.GetComponent<RectTransform>().anchoredPosition = new Vector2(-35, -140);
        LeanTween.moveX(infoBackground.GetComponent<RectTransform>(), -5, 1f).setEaseOutExpo();
        float percentage = 0f;
        float totalCompleted = 0f;

        // A title counts as completed once currentProgress reaches totalToUnlock, so the count
        // depends on updateTitles having run.
        for (int i = 0; i < sections[openId].titles.Count; i++)
        {
            if (sections[openId].titles[i].totalToUnlock <= sections[openId].titles[i].currentProgress)
            {
                totalCompleted += 1f;
            }
        }
        percentage = totalCompleted / sections[openId].titles.Count;
        // The bar's right inset shrinks as completion grows across 520 units. With 3 of 4 titles
        // completed, percentage is 0.75, the inset is 520 - 390 = 130, and the label reads 3/4.
        infoBarParent.SetRight(520f - (percentage * 520f));

        infoBarParent.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = totalCompleted.ToString() + "/" + sections[openId].titles.Count.ToString();

        float objOffset = 30;
        Color hexColor;
        ColorUtility.TryParseHtmlString("#E9C668", out hexColor);

        // At half or more, the label group sits 30 units inside the bar's right end,
        // right-pivoted, with black text. Below half it sits 30 units past the end, left-pivoted,
        // in hexColor.
        if (percentage >= 0.5f)
        {
            infoBarParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector2(-objOffset, 0f);
            infoBarParent.transform.GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(1f, 0.5f);
            infoBarParent.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            infoBarParent.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
        }
        else
        {
            infoBarParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector2(objOffset, 0f);
            infoBarParent.transform.GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
            infoBarParent.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = hexColor;
            infoBarParent.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().color = hexColor;
        }

        resources.Get_String("TitleText", "PROGRESS_TEXT", infoBarParent.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>());

        ///Cleanup list
        if (listParent.transform.childCount > 1)
        {
            for (int i = listParent.transform.childCount - 1; i > 0; i--)
            {
                Destroy(listParent.transform.GetChild(i).gameObject);
            }
        }

        // Destroy only takes effect at the end of the frame, so the new entries are built in a
        // call 0.1 s later, after the old ones have left the hierarchy.
        LeanTween.delayedCall(gameObject, 0.1f, () =>
        {
            ///Get Achievements
            for (int i = 0; i < sections[openId].titles.Count; i++)
            {
                GameObject newButton = Instantiate(listingObj);
                newButton.SetActive(true);
                newButton.transform.SetParent(listParent.transform, false);
                newButton.GetComponent<UI_Profile_Title_Achievement_Button>().Init(playerSave, sections[openId].titles[i], sections[openId].graphicKey);
                newButton.GetComponent<CanvasGroup>().alpha = 0f;
                newButton.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);
                // delay belongs to Init_List and is captured by this callback; it is still 0 when
                // the callback starts, so entries appear at 0, 0.1, 0.2 s and so on.
                float inDelay = delay;
                LeanTween.delayedCall(newButton.gameObject, inDelay, () =>
                {
                    LeanTween.alphaCanvas(newButton.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
                    LeanTween.scale(newButton.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
                    return;
                });
                delay += .1f;
            }
        });
        
    }

    public void UpdateExitButton(bool close)
    {
    }

    private void OnDisable()
    {
        UpdateExitButton(true);
    }

    /// <summary>
    /// Hides the image's parent CanvasGroup, awaits the sprite, then assigns it and fades the
    /// parent in over 0.5 s; img's parent must carry a CanvasGroup. As an async void method, it
    /// lets the caller carry on without waiting for the sprite.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        img.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
        Sprite target = await task;
        img.sprite = target;
        LeanTween.alphaCanvas(img.transform.parent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
    }
    
    
    /// <summary>
    /// Branches on whether PlayerStats already holds updated stats.
    /// </summary>
    private IEnumerator preLoadCompletionData()
    {
        yield return null;
        
        if (!PlayerStats.me.statsUpdated)
        {
            // Stats are not ready, so a loading overlay is shown and finished when the
            // UI_Manual_Open event fires; this branch does not open the menu itself.
            LoadingCanvasComponent loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
            loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);
            EventManager.StartListening("UI_Manual_Open",() =>
            {
                // Unity's null test also catches an overlay destroyed in the meantime.
                if(loadingCanvas != null)
                    loadingCanvas.Finish_Loading();
            });
        }
        else
        {
            updateTitles();
            Open_Menu(OpenType.section);
            yield break;
        }
    }
    
    /// <summary>
    /// Hands the raw stats string to PlayerStats, then recomputes every title's progress so the
    /// next view built reads current values.
    /// </summary>
    public void updateStats(string stats)
    {
        PlayerStats.me.updateStats(stats);
        updateTitles();
    }
    
    /// <summary>
    /// Runs UpdateTitleProgress over every title of every section, locked sections included.
    /// </summary>
    public void updateTitles()
    {
        foreach (var sec in sections)
        {
            foreach (var t in sec.titles)
            {
                UpdateTitleProgress(t);
            }
        }
    }

    /// <summary>
    /// Sets currentProgress from the unlock type and game type; unknown types get -1. Only
    /// ALWAYS_UNLOCKED also sets unlocked.
    /// </summary>
    public static void UpdateTitleProgress(Title_Data t)
    {
        ///Check type first
        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.ALWAYS_UNLOCKED)
        {
            t.unlocked = true;
            t.currentProgress = 1;
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.REACH_LEVEL)
        {
            // Progress is the level derived from PlayerEXP, plus one.
            t.currentProgress = System_Rewards.Get_Level(System_Scriptable_Data_Library.instance.Get_Int("PlayerEXP").value) + 1;
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.PLAY_GAMES)
        {
            // STANDARD and TAKEOVER read one mode; any other game type, ANY included, adds both
            // counts together.
            t.currentProgress = (t.gameType == TITLE_GAME_TYPE.STANDARD) ? PlayerStats.me.standardGames : (t.gameType == TITLE_GAME_TYPE.TAKEOVER) ? PlayerStats.me.takeOverGames : PlayerStats.me.standardGames + PlayerStats.me.takeOverGames;
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.WIN_GAMES)
        {
            t.currentProgress = (t.gameType == TITLE_GAME_TYPE.STANDARD) ? PlayerStats.me.standardGamesWon : (t.gameType == TITLE_GAME_TYPE.TAKEOVER) ? PlayerStats.me.takeOverGamesWon : PlayerStats.me.standardGamesWon + PlayerStats.me.takeOverGamesWon;
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.CAST_ANY_SPELL)
        {
            t.currentProgress = AggregateStat(PlayerStats.me.spellsUsedStandard, PlayerStats.me.spellsUsedTakeover, t.gameType);
            return;
        }
        
        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.CAST_SPECIFIC_SPELL)
        {
            // unlockParam holds ids separated by '|'; "3|7" sums the counts recorded for ids 3 and
            // 7.
            t.currentProgress = AggregateSpecificStatEntries(PlayerStats.me.spellsUsedStandard, PlayerStats.me.spellsUsedTakeover, t.gameType, t.unlockParam.Split('|'));
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.USE_ANY_HERO)
        {
            t.currentProgress = AggregateStat(PlayerStats.me.heroUsedStandard, PlayerStats.me.heroUsedTakeover, t.gameType);
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.SUMMON_ANY_HERO)
        {
            t.currentProgress = AggregateStat(PlayerStats.me.heroSummonedStandard, PlayerStats.me.heroSummonedTakeover, t.gameType);
            return;
        }
        
        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.USE_SPECIFIC_HERO)
        {
            t.currentProgress = AggregateSpecificStatEntries(PlayerStats.me.heroUsedStandard, PlayerStats.me.heroUsedTakeover, t.gameType, t.unlockParam.Split('|'));
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.SUMMON_SPECIFIC_HERO)
        {
            t.currentProgress = AggregateSpecificStatEntries(PlayerStats.me.heroSummonedStandard, PlayerStats.me.heroSummonedTakeover, t.gameType, t.unlockParam.Split('|'));
            return;
        }

        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.FLIP_ANY_HERO)
        {
            t.currentProgress = AggregateStat(PlayerStats.me.heroFlippedStandard, PlayerStats.me.heroFlippedTakeover, t.gameType);
            return;
        }
        
        if (t.titleUnlockType == TITLE_UNLOCK_TYPE.FLIP_SPECIFIC_HERO)
        {
            t.currentProgress = AggregateSpecificStatEntries(PlayerStats.me.heroFlippedStandard, PlayerStats.me.heroFlippedTakeover, t.gameType, t.unlockParam.Split('|'));
            return;
        }

        t.currentProgress = -1;
    } 
    
    /// <summary>
    /// Sums every count in the selected mode dictionaries; ANY adds both, any other type gives 0.
    /// </summary>
    public static int AggregateStat(Dictionary<int, int> standardStat, Dictionary<int, int> takeoverStat, TITLE_GAME_TYPE type)
    {
        int cnt = 0;
        if (type == TITLE_GAME_TYPE.STANDARD || type == TITLE_GAME_TYPE.ANY)
        {
            foreach (var standSkill in standardStat.Keys)
            {
                cnt += standardStat[standSkill];
            }
        }

        if (type == TITLE_GAME_TYPE.TAKEOVER || type == TITLE_GAME_TYPE.ANY)
        {
            foreach (var takeoverSkill in takeoverStat.Keys)
            {
                cnt += takeoverStat[takeoverSkill];
            }
        }

        return cnt;
    }

    /// <summary>
    /// Like AggregateStat, but only for the listed ids, which are parsed with en-US rules. An id
    /// missing from a dictionary adds 0, a repeated id is counted again, and a non-integer entry
    /// makes int.Parse throw. With type ANY, standard {3:2}, takeover {3:1, 7:4} and entries
    /// ["3","7"], the result is 2 + 1 + 0 + 4 = 7.
    /// </summary>
    public static int AggregateSpecificStatEntries(Dictionary<int, int> standardStat, Dictionary<int, int> takeoverStat, TITLE_GAME_TYPE type, string[] entries)
    {
        int cnt = 0;

        foreach (string entry in entries)
        {
            int skillEntry = int.Parse(entry, new CultureInfo("en-US"));

            if (type == TITLE_GAME_TYPE.STANDARD || type == TITLE_GAME_TYPE.ANY)
            {
                cnt += standardStat.ContainsKey(skillEntry) ? standardStat[skillEntry] : 0;
            }
            
            if (type == TITLE_GAME_TYPE.TAKEOVER || type == TITLE_GAME_TYPE.ANY)
            {
                cnt += takeoverStat.ContainsKey(skillEntry) ? takeoverStat[skillEntry] : 0;
            }
        }
        
        return cnt;
    }
    
}
