/*
 * Runs a bonus rewards menu: it shows today's and this month's calendar rewards, lets the player
 * claim them, counts down to the next day and month, and trades surplus reward points for coins.
 * Start pulls shared data from System_Scriptable_Data_Library, fixes one UTC timestamp in openTime
 * and asks for pending rewards. It then builds the screen through SetText and InitMenu before
 * playing the open animation. Every calendar lookup, both claim date checks and the countdown
 * coroutine read that single openTime, so the menu keeps showing the day it was opened on. Bars
 * and numbers move through LeanTween, and tween ids are kept so a new tween can cancel the one
 * still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Must sit on an object that also carries Text_Resrouces and Canvas components, because the
/// methods fetch them with GetComponent and use the results directly.
/// </summary>
public class UI_Bonus_Unlock : MonoBehaviour
{
    public TextMeshProUGUI title;

    public TextMeshProUGUI title_dailyReward;

    /// <summary>
    /// Its first child holds the monthly heading text and its second child holds the reward name;
    /// both are read as TextMeshProUGUI.
    /// </summary>
    public GameObject title_monthlyReward;

    public TextMeshProUGUI title_dailyTimer;

    public TextMeshProUGUI title_monthlyTimer;

    public TextMeshProUGUI title_monthlyRewardAmount;

    public Button button_dailyReward;

    public Button button_monthlyReward;

    public Button button_skin_preview;

    public Button button_close;

    /// <summary>
    /// Children are used by index. Child 0's first child is faded out on claim, child 1 is the
    /// reward image, and child 2 holds the amount text (index 0) and the label text (index 1). This
    /// object needs a CanvasGroup, because UpdateImageAsync fades the image's parent.
    /// </summary>
    public GameObject dailyRewardParent;

    /// <summary>
    /// Laid out like dailyRewardParent for children 0 and 1, and it also needs a CanvasGroup for
    /// UpdateImageAsync.
    /// </summary>
    public GameObject monthlyRewardParent;

    public GameObject backgroundPanel;

    public GameObject animationParent;

    /// <summary>
    /// Progress is shown by tweening this object's right edge through SetBarPos. Child 1 is the
    /// points label and carries a CanvasGroup that is faded in.
    /// </summary>
    public GameObject monthlyRewardBar;

    /// <summary>
    /// This and the next three public fields are overwritten in Start from the data library, so
    /// values set in the Inspector do not survive.
    /// </summary>
    public PlayerSaveObj PlayerSave;

    public Reward_Calendar DailyRewards;

    public Reward_Calendar MonthlyRewards;

    public Int_Reference MonthlyPointsCap;

    /// <summary>
    /// This and the next three references are looked up in InitMenu and only read there to fill the
    /// daily progress texts.
    /// </summary>
    private Int_Reference dailyMoneraProgress;

    private Int_Reference dailyMoneraCap;

    private Int_Reference dailyPointsProgress;

    private Int_Reference dailyPointsCap;

    public TextMeshProUGUI title_moneraCap;

    public TextMeshProUGUI title_pointsCap;

    public TextMeshProUGUI title_currentMonera;

    public TextMeshProUGUI title_currentPoints;

    public TextMeshProUGUI title_totalMonera;

    public TextMeshProUGUI title_totalPoints;

    [Header("Exchange Panel")]
    public TextMeshProUGUI title_exchangeTitle;

    public TextMeshProUGUI title_exchangeSubtitle;

    public TextMeshProUGUI title_exchangeTooltip;

    public TextMeshProUGUI title_exchangeProgress;

    public GameObject exchangeReward;

    public Button button_exchangeButton;

    public CanvasGroup exchangeParent;

    public GameObject exchangeRewardBar;

    /// <summary>
    /// Becomes true in InitMenu once total reward points reach the monthly cap; nothing in this
    /// class sets it back to false.
    /// </summary>
    private bool canExchange;

    /// <summary>
    /// Surplus points above the monthly cap that one exchange needs. The same amount is deducted
    /// per exchange and shown as the total on the exchange meter.
    /// </summary>
    private int exchangeValue = 600;

    /// <summary>
    /// Keeps the UpdateTime loop running. It is set true in Start before InitMenu starts the
    /// coroutine.
    /// </summary>
    private bool open;

    /// <summary>
    /// Player time converted to UTC once at open. Day indexes the daily calendar, Month indexes the
    /// monthly calendar, and the claim methods compare its Day to fresh time.
    /// </summary>
    private DateTime openTime;

    /// <summary>
    /// The last integer written to the exchange label by SetExchangeNumber. The next number tween
    /// starts from it, so an interrupted count continues from what is on screen.
    /// </summary>
    private int exchangePointsTempValue;

    /// <summary>
    /// Id of the running exchange bar tween, or -1 before the first one, so SetExchangeBarPos can
    /// cancel it.
    /// </summary>
    private int exchangeBarTweenID = -1;

    /// <summary>
    /// Id of the exchange number tween, or -1 when none is stored; ExchangePoints records it so a
    /// later exchange can cancel it.
    /// </summary>
    private int exchangeNumTween = -1;

    /// <summary>
    /// The data library lookups must come first, because SetText and InitMenu read PlayerSave, the
    /// calendars and the cap. openTime must also be set before InitMenu, which indexes the
    /// calendars with it.
    /// </summary>
    private void Start()
    {
        PlayerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        DailyRewards = System_Scriptable_Data_Library.instance.Get_Calendar_Data("DailyRewards");
        MonthlyRewards = System_Scriptable_Data_Library.instance.Get_Calendar_Data("MonthlyRewards");
        MonthlyPointsCap = System_Scriptable_Data_Library.instance.Get_Int("MonthlyPointsCap");
        // Clears any UI selection so that no button in the new menu starts out highlighted.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
        open = true;
        openTime = TimeZoneInfo.ConvertTimeToUtc(PlayerSave.GetTime());
        // The claim methods later search PlayerSave.pendingRewards for a uuid, and this request is
        // made before any claim button can be pressed.
        PacketMaker.me.makePacket(PacketType.GetPendingRewards);
        SetText();
        button_close.onClick.AddListener(CloseAnim);
        InitMenu();
        OpenAnim();
    }

    /// <summary>
    /// Fills the static headings from the localized string tables; the button labels that depend on
    /// state are set in InitMenu and SetMonthlyBarPos.
    /// </summary>
    private void SetText()
    {
        Text_Resrouces component = GetComponent<Text_Resrouces>();
        component.Get_String("MenuStringTable", "BONUS_TITLE", title);
        component.Get_String("MenuStringTable", "BONUS_DAILY_TITLE", title_dailyReward);
        component.Get_String("MenuStringTable", "BONUS_MONTHLY_TITLE", title_monthlyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        component.Get_String("MenuStringTable", "BONUS_MONERA_CAP", title_moneraCap);
        component.Get_String("MenuStringTable", "BONUS_POINTS_CAP", title_pointsCap);
        component.Get_String("MenuStringTable", "BONUS_BUTTON_PREVIEW", button_skin_preview.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        component.Get_String("MenuStringTable", "BONUS_EXCHANGE_TITLE", title_exchangeTitle);
        component.Get_String("MenuStringTable", "BONUS_EXCHANGE_SUBTITLE", title_exchangeSubtitle);
        component.Get_String("MenuStringTable", "BONUS_EXCHANGE_TOOLTIP", title_exchangeTooltip);
    }

    /// <summary>
    /// Builds the whole state-dependent screen: theme colors, the monthly bar and monthly button
    /// (via SetMonthlyBarPos), the timers, the daily button, both reward displays, the daily caps
    /// and, when allowed, the exchange panel.
    /// </summary>
    public void InitMenu()
    {
        ColorUtility.TryParseHtmlString("#E9C668", out var color);
        ColorUtility.TryParseHtmlString("#4C4C4C", out var color2);
        ColorUtility.TryParseHtmlString("#330000", out var color3);
        ColorUtility.TryParseHtmlString("#301D36", out var color4);
        // Only the grey gets half alpha; it is used as the base color of buttons that cannot be
        // pressed.
        color2.a = 0.5f;
        // lightSkin selects the dark red background for both the main and exchange panels;
        // otherwise both get the dark purple.
        if (PlayerSave.lightSkin)
        {
            backgroundPanel.GetComponent<Image>().color = color3;
            exchangeParent.GetComponent<Image>().color = color3;
        }
        else
        {
            backgroundPanel.GetComponent<Image>().color = color4;
            exchangeParent.GetComponent<Image>().color = color4;
        }
        // Runs before any daily state is read, so the claimed flag and today's points below
        // reflect the current day.
        PlayerSave.CheckDay();
        SetMonthlyBarPos(PlayerSave.GetRewardPoints(), MonthlyPointsCap.value);
        // Starts the countdown now; it uses openTime, which Start has already set.
        StartCoroutine(UpdateTime());
        Text_Resrouces component = GetComponent<Text_Resrouces>();
        // Three daily states, checked in order: already claimed (greyed, art faded, invalid
        // sound), some points earned today (black button wired to Unlock_Daily), or locked
        // (greyed, invalid sound). Listeners are added without clearing earlier ones.
        if (PlayerSave.CheckUnlock("DailyRewardClaimed"))
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_COLLECTED", button_dailyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            Color alternativecColor = button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
            alternativecColor.a = 0.5f;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color2;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor;
            // Fades child 0's first child out and dims the reward image to half, the same look
            // Unlock_Daily gives right after a claim.
            LeanTween.alphaCanvas(dailyRewardParent.transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
            LeanTween.alphaCanvas(dailyRewardParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 1f).setEaseOutExpo();
            button_dailyReward.onClick.AddListener(Play_Invalid_Button_Sound);
        }
        else if (PlayerSave.TodaysRewardPoints.value > 0)
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_UNLOCKED", button_dailyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_dailyReward.GetComponent<Image>().color = Color.black;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = Color.black;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            button_dailyReward.onClick.AddListener(Unlock_Daily);
            button_dailyReward.onClick.AddListener(Play_Ok_Button_Sound);
        }
        else
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_LOCKED", button_dailyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color2;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            Color alternativecColor = button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
            alternativecColor.a = 0.5f;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor;
            button_dailyReward.onClick.AddListener(Play_Invalid_Button_Sound);
        }
        // The entries are indexed by day of month (1 to 31), so the daily calendar needs at least
        // 32 entries and index 0 is never read here.
        switch (DailyRewards.entries[openTime.Day].reward)
        {
            case Reward_Calendar.rewardType.monera:
                UpdateImageAsync(Resource_Master.Get_Graphic("RewardCoin"), dailyRewardParent.transform.GetChild(1).GetComponent<Image>());
                dailyRewardParent.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "x" + DailyRewards.entries[openTime.Day].value;
                component.Get_String("TrialText", "VICTORY_REWARD_MONERA", dailyRewardParent.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            case Reward_Calendar.rewardType.rewardPoints:
                UpdateImageAsync(Resource_Master.Get_Graphic("RewardPoints"), dailyRewardParent.transform.GetChild(1).GetComponent<Image>());
                dailyRewardParent.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "x" + DailyRewards.entries[openTime.Day].value;
                component.Get_String("TrialText", "VICTORY_REWARD_POINTS", dailyRewardParent.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            // Skin rewards use the RewardPoints graphic and put the same skin text into both the
            // amount and label slots, since there is no count to show.
            case Reward_Calendar.rewardType.skin:
                UpdateImageAsync(Resource_Master.Get_Graphic("RewardPoints"), dailyRewardParent.transform.GetChild(1).GetComponent<Image>());
                component.Get_String("TrialText", "VICTORY_REWARD_SKIN", dailyRewardParent.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>());
                component.Get_String("TrialText", "VICTORY_REWARD_SKIN", dailyRewardParent.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
        }
        // The entries are indexed by month (1 to 12), so the monthly calendar needs at least 13
        // entries. The preview button stays visible only for skin rewards.
        switch (MonthlyRewards.entries[openTime.Month].reward)
        {
            case Reward_Calendar.rewardType.monera:
                button_skin_preview.gameObject.SetActive(value: false);
                UpdateImageAsync(Resource_Master.Get_Graphic("RewardCoin"), monthlyRewardParent.transform.GetChild(1).GetComponent<Image>());
                component.Get_String("TrialText", "VICTORY_REWARD_MONERA", title_monthlyReward.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            case Reward_Calendar.rewardType.rewardPoints:
                button_skin_preview.gameObject.SetActive(value: false);
                UpdateImageAsync(Resource_Master.Get_Graphic("RewardPoints"), monthlyRewardParent.transform.GetChild(1).GetComponent<Image>());
                component.Get_String("TrialText", "VICTORY_REWARD_POINTS", title_monthlyReward.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                break;
            case Reward_Calendar.rewardType.skin:
                {
                    button_skin_preview.onClick.AddListener(PreviewSkin);
                    UpdateImageAsync(Resource_Master.Get_Graphic("RewardPoints"), monthlyRewardParent.transform.GetChild(1).GetComponent<Image>());
                    // A skin value is expected to have at least three underscore-separated parts.
                    // For a value shaped like prefix_Name_2, array[1] is "Name", which is matched
                    // against hero names, and array[2] is "2", the index into nameReferences.
                    string[] array = MonthlyRewards.entries[openTime.Month].value.Split('_');
                    string text = "";
                    // The loop does not break, so if several hero names contain array[1], the last
                    // matching enum value wins.
                    foreach (MainMenuHeroScoll.Heroes value in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
                    {
                        if (Resource_Master.Get_Hero_Name(value).Contains(array[1]))
                        {
                            text = Resource_Master.Get_Hero_Name(value);
                        }
                    }
                    // With no match, a generic skin label is written and a warning is logged; the
                    // load below still runs with an empty hero name.
                    if (text == "")
                    {
                        component.Get_String("TrialText", "VICTORY_REWARD_SKIN", title_monthlyReward.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                        Debug.LogWarning("Unable to get hero name from skin key in monthly calendar, something wrong with the unlock key?");
                    }
                    ExpansionPackObject expansionPackObject = Resources.Load<ExpansionPackObject>("HeroData/" + text);
                    // The third key part is parsed with en-US culture and picks which localized
                    // name of the hero to show as the monthly reward.
                    component.Get_String("HeroTextStrings", expansionPackObject.nameReferences[int.Parse(array[2], new CultureInfo("en-US"))], title_monthlyReward.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                    break;
                }
        }
        // Today's earned coins and points are shown against their daily caps as plain numbers.
        dailyMoneraCap = System_Scriptable_Data_Library.instance.Get_Int("DailyMoneraCap");
        dailyPointsCap = System_Scriptable_Data_Library.instance.Get_Int("DailyRewardCap");
        dailyMoneraProgress = System_Scriptable_Data_Library.instance.Get_Int("TodaysMonera");
        dailyPointsProgress = System_Scriptable_Data_Library.instance.Get_Int("TodaysRewardPoints");
        title_currentPoints.text = dailyPointsProgress.value.ToString();
        title_totalPoints.text = dailyPointsCap.value.ToString();
        title_currentMonera.text = dailyMoneraProgress.value.ToString();
        title_totalMonera.text = dailyMoneraCap.value.ToString();
        if (PlayerSave.GetRewardPoints() >= MonthlyPointsCap.value)
        {
            canExchange = true;
        }
        // The exchange panel only appears once the monthly cap is reached. It is made interactive
        // and slides in from x 60 to x 30 over two seconds.
        if (canExchange)
        {
            title_exchangeSubtitle.GetComponent<CanvasGroup>().alpha = 0f;
            exchangeParent.GetComponent<CanvasGroup>().interactable = true;
            exchangeParent.GetComponent<CanvasGroup>().blocksRaycasts = true;
            exchangeParent.GetComponent<CanvasGroup>().alpha = 1f;
            exchangeParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(60f, -540f);
            LeanTween.moveX(exchangeParent.GetComponent<RectTransform>(), 30f, 2f).setEaseOutExpo();
            // val is the surplus over the cap. For example, 1500 points with a cap of 600 gives
            // 900, which fills the exchange bar, since 900 out of 600 is clamped to full.
            int val = PlayerSave.GetRewardPoints() - MonthlyPointsCap.value;
            SetExchangeBarPos(val, exchangeValue);
            ExchangeButtonUpdate();
            // Listeners are cleared first so that InitMenu running again does not wire
            // ExchangePoints twice.
            button_exchangeButton.onClick.RemoveAllListeners();
            button_exchangeButton.onClick.AddListener(ExchangePoints);
            if (exchangeNumTween != -1)
            {
                LeanTween.cancel(exchangeNumTween);
            }
            // Counts the label up from the last shown value to the surplus; the completion
            // callback writes the exact final integer.
            LeanTween.value(button_exchangeButton.transform.GetChild(0).gameObject, SetExchangeNumber, exchangePointsTempValue, val, 1f).setEaseOutExpo().setOnComplete((Action)delegate
            {
                SetExchangeNumber(val);
            });
            // The exchange reward label shows a fixed x100 coin amount.
            exchangeReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "x" + 100;
            component.Get_String("TrialText", "VICTORY_REWARD_MONERA", exchangeReward.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        }
    }

    /// <summary>
    /// Moves the monthly progress bar, updates its label and sets the monthly claim button state.
    /// UnlockRewardPoints calls it again, so adding points can switch the button to unlocked.
    /// </summary>
    private void SetMonthlyBarPos(int value, int total)
    {
        float num = 1034f;
        float a = value;
        float b = total;
        _ = Mathf.Clamp(a, 0f, b);
        // The fill fraction is value/total clamped to 0..1. For example, 300 of 600 gives 0.5, so
        // the right edge tweens to 1034 - 0.5 * 1034 = 517, and a full bar reaches 0.
        float num2 = (float)value / b;
        num2 = Mathf.Clamp(num2, 0f, 1f);
        // Any running bar tween is cancelled first so that two tweens do not fight over the right
        // edge.
        LeanTween.cancel(monthlyRewardBar);
        LeanTween.value(monthlyRewardBar, SetBarPos, monthlyRewardBar.GetComponent<RectTransform>().GetRight(), num - num2 * num, 1f).setEaseOutExpo();
        LeanTween.cancel(monthlyRewardBar.transform.GetChild(1).gameObject);
        LeanTween.alphaCanvas(monthlyRewardBar.transform.GetChild(1).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        // Above 60 percent fill, the label is moved to the right with a right pivot and black text
        // so it stays readable on the filled bar.
        if (num2 > 0.6f)
        {
            monthlyRewardBar.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(-30f, 0f, 0f);
            monthlyRewardBar.transform.GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(1f, 0.5f);
            monthlyRewardBar.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
        }
        // The shown value is clamped to 0..MonthlyPointsCap, so points beyond the cap display as
        // the cap itself.
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BONUS_REWARD_POINT_METER", new object[1]
        {
            new Dictionary<string, string>
            {
                {
                    "rewardPointValue",
                    Mathf.Clamp(value, 0, MonthlyPointsCap.value).ToString()
                },
                {
                    "rewardPointTotal",
                    total.ToString()
                }
            }
        }, monthlyRewardBar.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        Text_Resrouces component = GetComponent<Text_Resrouces>();
        ColorUtility.TryParseHtmlString("#4C4C4C", out var color);
        color.a = 0.5f;
        // Order matters: the claimed flag wins, then an already owned skin, then points at or
        // above the cap (clickable, wired to UnlockMonthly), and otherwise locked.
        if (PlayerSave.CheckUnlock("MonthlyRewardClaimed"))
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_COLLECTED", button_monthlyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            Color alternativecColor = button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
            alternativecColor.a = 0.5f;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor;
            LeanTween.alphaCanvas(monthlyRewardParent.transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
            LeanTween.alphaCanvas(monthlyRewardParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 1f).setEaseOutExpo();
            button_monthlyReward.onClick.AddListener(Play_Invalid_Button_Sound);
        }
        else if (MonthlyRewards.entries[openTime.Month].reward == Reward_Calendar.rewardType.skin && PlayerSave.CheckUnlock(MonthlyRewards.entries[openTime.Month].value))
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_OWNED", button_monthlyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            Color alternativecColor2 = button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
            alternativecColor2.a = 0.5f;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor2;
            LeanTween.alphaCanvas(monthlyRewardParent.transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
            LeanTween.alphaCanvas(monthlyRewardParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 1f).setEaseOutExpo();
            button_monthlyReward.onClick.AddListener(Play_Invalid_Button_Sound);
        }
        else if (PlayerSave.GetRewardPoints() >= MonthlyPointsCap.value)
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_UNLOCKED", button_monthlyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_monthlyReward.GetComponent<Image>().color = Color.black;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = Color.black;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            // Only this branch clears the listeners before wiring UnlockMonthly and the ok sound.
            button_monthlyReward.onClick.RemoveAllListeners();
            button_monthlyReward.onClick.AddListener(UnlockMonthly);
            button_monthlyReward.onClick.AddListener(Play_Ok_Button_Sound);
        }
        else
        {
            component.Get_String("MenuStringTable", "BONUS_BUTTON_LOCKED", button_monthlyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            Color alternativecColor3 = button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
            alternativecColor3.a = 0.5f;
            button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor3;
            button_monthlyReward.onClick.AddListener(Play_Invalid_Button_Sound);
        }
    }

    /// <summary>
    /// LeanTween.value callback that applies each tweened number to the monthly bar's right edge.
    /// </summary>
    public void SetBarPos(float value)
    {
        monthlyRewardBar.GetComponent<RectTransform>().SetRight(value);
    }

    public void OpenAnim()
    {
        // A canvas without a camera gets the main camera assigned before it becomes visible.
        if (GetComponent<Canvas>().worldCamera == null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }
        // Starts 10 percent larger and transparent, then shrinks to normal size over 0.3 s and
        // fades in over 0.2 s.
        animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        animationParent.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
    }

    /// <summary>
    /// Reverses the open animation and destroys the whole menu once the 0.3 s scale tween ends;
    /// Unity stops the UpdateTime coroutine along with the object.
    /// </summary>
    public void CloseAnim()
    {
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.3f).setEaseOutExpo().setOnComplete((Action)delegate
        {
            UnityEngine.Object.Destroy(base.gameObject);
        });
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();
        // Input is cut off at once, so buttons cannot be pressed during the closing animation.
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        animationParent.GetComponent<CanvasGroup>().interactable = false;
    }

    /// <summary>
    /// Claims today's reward. It marks the day claimed, looks for a pending DAILY_ reward uuid,
    /// checks that the day has not changed, sends the claim, applies the reward locally and greys
    /// out the button.
    /// </summary>
    public void Unlock_Daily()
    {
        PlayerSave.AddUnlock("DailyRewardClaimed");
        string text = "";
        // Only the first pending reward whose code starts with DAILY_ is used.
        foreach (PlayerSaveObj.Reward pendingReward in PlayerSave.pendingRewards)
        {
            if (pendingReward.code.StartsWith("DAILY_"))
            {
                text = pendingReward.uuid;
                break;
            }
        }
        // Without a matching pending reward, a notice is shown and no claim is sent.
        if (text == "")
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(58, NotificationMaster.NotificationType.notice, -1f, delegate
            {
            }));
            return;
        }
        DateTime time = TimeZoneInfo.ConvertTimeToUtc(PlayerSave.GetTime());
        // Only the day is compared, so the month and year are not checked; both times are in UTC.
        if (openTime.Day != time.Day)
        {
            Debug.LogWarning("The date has changed while the user has had the rewards menu open.");
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(47, NotificationMaster.NotificationType.notice, -1f, delegate
            {
                CloseAnim();
            }));
        }
        else
        {
            // The packet goes out before the local reward is applied. The reward type and amount
            // come from the calendar entry for openTime's day.
            PacketMaker.me.makePacket(PacketType.ClaimReward, text);
            switch (DailyRewards.entries[openTime.Day].reward)
            {
                case Reward_Calendar.rewardType.monera:
                    UnlockMonera(int.Parse(DailyRewards.entries[openTime.Day].value, new CultureInfo("en-US")));
                    break;
                case Reward_Calendar.rewardType.rewardPoints:
                    UnlockRewardPoints(int.Parse(DailyRewards.entries[openTime.Day].value, new CultureInfo("en-US")));
                    break;
                case Reward_Calendar.rewardType.skin:
                    UnlockSkin(DailyRewards.entries[openTime.Day].value);
                    break;
            }
            Text_Resrouces component = GetComponent<Text_Resrouces>();
            ColorUtility.TryParseHtmlString("#4C4C4C", out var color);
            color.a = 0.5f;
            Color alternativecColor = button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
            component.Get_String("MenuStringTable", "BONUS_BUTTON_COLLECTED", button_dailyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            button_dailyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor;
            // Clearing the listeners removes Unlock_Daily, so a second click only plays the
            // invalid sound.
            button_dailyReward.onClick.RemoveAllListeners();
            button_dailyReward.onClick.AddListener(Play_Invalid_Button_Sound);
            LeanTween.alphaCanvas(dailyRewardParent.transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
            LeanTween.alphaCanvas(dailyRewardParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 1f).setEaseOutExpo();
        }
    }

    public void UnlockMonthly()
    {
        // As on the daily path, the flag is set before the checks below, and a missing pending
        // reward returns here before any claim is sent.
        PlayerSave.AddUnlock("MonthlyRewardClaimed");
        // Only the day of month is compared, so the menu closes whenever the date changes, even
        // within the same month.
        if (openTime.Day != TimeZoneInfo.ConvertTimeToUtc(PlayerSave.GetTime()).Day)
        {
            Debug.LogWarning("The date has changed while the user has had the rewards menu open.");
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(47, NotificationMaster.NotificationType.notice, -1f, delegate
            {
                CloseAnim();
            }));
            return;
        }
        string text = "";
        // Only the first pending reward whose code starts with MONTHLY_ is used.
        foreach (PlayerSaveObj.Reward pendingReward in PlayerSave.pendingRewards)
        {
            if (pendingReward.code.StartsWith("MONTHLY_"))
            {
                text = pendingReward.uuid;
                break;
            }
        }
        if (text == "")
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(58, NotificationMaster.NotificationType.notice, -1f, delegate
            {
            }));
            return;
        }
        // The reward applied comes from the calendar entry for openTime's month.
        PacketMaker.me.makePacket(PacketType.ClaimReward, text);
        switch (MonthlyRewards.entries[openTime.Month].reward)
        {
            case Reward_Calendar.rewardType.monera:
                UnlockMonera(int.Parse(MonthlyRewards.entries[openTime.Month].value, new CultureInfo("en-US")));
                break;
            case Reward_Calendar.rewardType.rewardPoints:
                UnlockRewardPoints(int.Parse(MonthlyRewards.entries[openTime.Month].value, new CultureInfo("en-US")));
                break;
            case Reward_Calendar.rewardType.skin:
                UnlockSkin(MonthlyRewards.entries[openTime.Month].value);
                break;
        }
        Text_Resrouces component = GetComponent<Text_Resrouces>();
        ColorUtility.TryParseHtmlString("#4C4C4C", out var color);
        color.a = 0.5f;
        Color alternativecColor = button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor;
        component.Get_String("MenuStringTable", "BONUS_BUTTON_COLLECTED", button_monthlyReward.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color;
        button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
        button_monthlyReward.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = alternativecColor;
        // Clearing the listeners removes UnlockMonthly, so later clicks only play the invalid
        // sound.
        button_monthlyReward.onClick.RemoveAllListeners();
        button_monthlyReward.onClick.AddListener(Play_Invalid_Button_Sound);
        LeanTween.alphaCanvas(monthlyRewardParent.transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
        LeanTween.alphaCanvas(monthlyRewardParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 1f).setEaseOutExpo();
    }

    /// <summary>
    /// Coins are added through PlayerSave.AddCoins; amount comes from a calendar value parsed with
    /// en-US culture.
    /// </summary>
    private void UnlockMonera(int amount)
    {
        PlayerSave.AddCoins(amount);
    }

    /// <summary>
    /// Adds points locally and redraws the monthly bar. Reaching the cap can switch the monthly
    /// button to unlocked without reopening the menu.
    /// </summary>
    private void UnlockRewardPoints(int amount)
    {
        PlayerSave.rewardPoints.value += amount;
        SetMonthlyBarPos(PlayerSave.GetRewardPoints(), MonthlyPointsCap.value);
    }

    /// <summary>
    /// The whole calendar value is stored as the unlock key, which is what the owned-skin check in
    /// SetMonthlyBarPos looks for.
    /// </summary>
    private void UnlockSkin(string key)
    {
        PlayerSave.AddUnlock(key);
    }

    /// <summary>
    /// Opens an artwork viewer for this month's skin reward, finding the hero the same way InitMenu
    /// does.
    /// </summary>
    private async void PreviewSkin()
    {
        string value = MonthlyRewards.entries[openTime.Month].value;
        string[] val = value.Split('_');
        // base_mukaki is used when no hero name contains the key's second part.
        MainMenuHeroScoll.Heroes hero = MainMenuHeroScoll.Heroes.base_mukaki;
        foreach (MainMenuHeroScoll.Heroes value2 in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
        {
            if (Resource_Master.Get_Hero_Name(value2).Contains(val[1]))
            {
                hero = value2;
            }
        }
        // The listener is removed while the viewer loads, so repeated clicks cannot open several
        // viewers; it is added back after the viewer is shown.
        button_skin_preview.onClick.RemoveAllListeners();
        GameObject gameObject = UnityEngine.Object.Instantiate(await Resource_Master.Get_GameObject("UI_Artwork_Viewer"));
        // The viewer index is (n + 1) * 2 for the key's third part n. For example, 2 gives 6.
        int num = int.Parse(val[2], new CultureInfo("en-US"));
        num++;
        num *= 2;
        gameObject.GetComponent<UI_Deck_Artwork_View>().Show_Menu_Deck(hero, PlayerSave.lightSkin, num);
        button_skin_preview.onClick.AddListener(PreviewSkin);
    }

    /// <summary>
    /// Updates both countdown labels once per real-time second from values computed once at open,
    /// then decrements them locally rather than rereading the clock.
    /// </summary>
    private IEnumerator UpdateTime()
    {
        DateTime startOfDay = new DateTime(openTime.Year, openTime.Month, openTime.Day);
        TimeSpan dailyTimeLeft = startOfDay - openTime;
        // 864000000000 ticks is one day. For example, opening at 18:30:00 gives -18:30:00 + 24h =
        // 5:30:00 left until the next midnight.
        dailyTimeLeft = new TimeSpan(864000000000L + dailyTimeLeft.Ticks);
        // Builds elapsed time as Day whole days plus the time of day; the constants are one day,
        // hour, minute and second in ticks.
        TimeSpan monthlyTimeLeft = new TimeSpan(864000000000L * openTime.Day + 36000000000L * openTime.Hour + 600000000L * openTime.Minute + 10000000L * openTime.Second);
        // Subtracted from (days in month + 1) days, this gives the time to the start of next
        // month. For example, day 28 at 18:30:00 in a 30-day month gives 31d - 28d 18:30:00 = 2d
        // 5:30:00.
        monthlyTimeLeft = new TimeSpan(864000000000L * (DateTime.DaysInMonth(openTime.Year, openTime.Month) + 1) - monthlyTimeLeft.Ticks);
        // One more second is taken off the monthly count, so the example above displays 2d
        // 5:29:59.
        monthlyTimeLeft = new TimeSpan(monthlyTimeLeft.Ticks - 10000000);
        Text_Resrouces txt = GetComponent<Text_Resrouces>();
        while (open)
        {
            // Once the daily count drops below zero, the label is no longer rewritten and keeps
            // its last text.
            if (dailyTimeLeft.Ticks >= 0)
            {
                txt.Get_String("MenuStringTable", "BONUS_DAILY_METER", new object[1]
                {
                    new Dictionary<string, string>
                    {
                        {
                            "dailyMeterHours",
                            dailyTimeLeft.Hours.ToString()
                        },
                        {
                            "dailyMeterMinutes",
                            dailyTimeLeft.Minutes.ToString()
                        },
                        {
                            "dailyMeterSeconds",
                            dailyTimeLeft.Seconds.ToString()
                        }
                    }
                }, title_dailyTimer);
            }
            // More than one day left uses the plural-days string, exactly one day uses the
            // singular string, and under a day uses the plain meter; a negative count writes
            // nothing.
            if (monthlyTimeLeft.Days > 1)
            {
                txt.Get_String("MenuStringTable", "BONUS_MONTHLY_METER_PLURALDAYS", new object[1]
                {
                    new Dictionary<string, string>
                    {
                        {
                            "monthlyMeterDays",
                            monthlyTimeLeft.Days.ToString()
                        },
                        {
                            "monthlyMeterHours",
                            monthlyTimeLeft.Hours.ToString()
                        },
                        {
                            "monthlyMeterMinutes",
                            monthlyTimeLeft.Minutes.ToString()
                        },
                        {
                            "monthlyMeterSeconds",
                            monthlyTimeLeft.Seconds.ToString()
                        }
                    }
                }, title_monthlyTimer);
            }
            else if (monthlyTimeLeft.Days > 0)
            {
                txt.Get_String("MenuStringTable", "BONUS_MONTHLY_METER_SINGULARDAY", new object[1]
                {
                    new Dictionary<string, string>
                    {
                        {
                            "monthlyMeterDays",
                            monthlyTimeLeft.Days.ToString()
                        },
                        {
                            "monthlyMeterHours",
                            monthlyTimeLeft.Hours.ToString()
                        },
                        {
                            "monthlyMeterMinutes",
                            monthlyTimeLeft.Minutes.ToString()
                        },
                        {
                            "monthlyMeterSeconds",
                            monthlyTimeLeft.Seconds.ToString()
                        }
                    }
                }, title_monthlyTimer);
            }
            else if (monthlyTimeLeft.Ticks >= 0)
            {
                txt.Get_String("MenuStringTable", "BONUS_MONTHLY_METER", new object[1]
                {
                    new Dictionary<string, string>
                    {
                        {
                            "monthlyMeterDays",
                            monthlyTimeLeft.Days.ToString()
                        },
                        {
                            "monthlyMeterHours",
                            monthlyTimeLeft.Hours.ToString()
                        },
                        {
                            "monthlyMeterMinutes",
                            monthlyTimeLeft.Minutes.ToString()
                        },
                        {
                            "monthlyMeterSeconds",
                            monthlyTimeLeft.Seconds.ToString()
                        }
                    }
                }, title_monthlyTimer);
            }
            // Real-time waiting keeps the countdown ticking even if Time.timeScale is changed.
            yield return new WaitForSecondsRealtime(1f);
            // 10000000 ticks is one second.
            dailyTimeLeft = dailyTimeLeft.Subtract(new TimeSpan(10000000L));
            monthlyTimeLeft = monthlyTimeLeft.Subtract(new TimeSpan(10000000L));
        }
    }

    /// <summary>
    /// Hides the image's parent, waits for the sprite task and then fades the parent back in over
    /// 0.5 s. The caller does not wait, so InitMenu continues while sprites load.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        img.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
        Sprite sprite = await task;
        img.sprite = sprite;
        LeanTween.alphaCanvas(img.transform.parent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
    }

    public void Play_Ok_Button_Sound()
    {
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Valid_Play");
    }

    public void Play_Invalid_Button_Sound()
    {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_HeroCantUse_3");
    }

    /// <summary>
    /// Trades exchangeValue surplus points for the exchange reward. It checks the surplus again on
    /// every click, because the button stays wired even when the surplus is too small.
    /// </summary>
    public void ExchangePoints()
    {
        // For example, 1500 points with a cap of 600 leaves 900, which is enough; after the
        // exchange, 900 points leave a surplus of 300.
        int num = PlayerSave.GetRewardPoints() - MonthlyPointsCap.value;
        if (num < exchangeValue)
        {
            Play_Invalid_Button_Sound();
            return;
        }
        Play_Ok_Button_Sound();
        // The packet is sent before the points are taken off locally.
        PacketMaker.me.makePacket(PacketType.ClaimReward, "EXCHANGE_POINTS");
        PlayerSave.rewardPoints.value -= exchangeValue;
        // Refreshes the button for the new total; with a surplus of 300 left, it turns grey with
        // the A label.
        ExchangeButtonUpdate();
        num = PlayerSave.GetRewardPoints() - MonthlyPointsCap.value;
        // With a surplus of 300 out of 600, the bar tweens to a right edge of 717 - 0.5 * 717 =
        // 358.5.
        SetExchangeBarPos(num, exchangeValue);
        // Cancelling the previous number tween stops an older count from overwriting the new one.
        if (exchangeNumTween != -1)
        {
            LeanTween.cancel(exchangeNumTween);
        }
        exchangeNumTween = LeanTween.value(button_exchangeButton.transform.GetChild(0).gameObject, SetExchangeNumber, exchangePointsTempValue, num, 1f).setEaseOutExpo().setOnComplete((Action)delegate
        {
            SetExchangeNumber(num);
        }).id;
    }

    /// <summary>
    /// Draws the exchange bar on the same principle as the monthly bar, over a 717-unit span.
    /// </summary>
    private void SetExchangeBarPos(int value, int total)
    {
        if (exchangeBarTweenID != -1)
        {
            LeanTween.cancel(exchangeBarTweenID);
        }
        float num = 717f;
        float a = value;
        float b = total;
        _ = Mathf.Clamp(a, 0f, b);
        float num2 = (float)value / b;
        num2 = Mathf.Clamp(num2, 0f, 1f);
        // The id is stored so the next call can cancel this tween before starting another.
        exchangeBarTweenID = LeanTween.value(exchangeRewardBar, SetExchangePos, exchangeRewardBar.GetComponent<RectTransform>().GetRight(), num - num2 * num, 1f).setEaseOutExpo().id;
    }

    /// <summary>
    /// LeanTween.value callback that moves the exchange bar's right edge.
    /// </summary>
    private void SetExchangePos(float value)
    {
        exchangeRewardBar.GetComponent<RectTransform>().SetRight(value);
    }

    /// <summary>
    /// Called on every frame of the number tween. The float is truncated to an int and remembered
    /// in exchangePointsTempValue before the label is rewritten against exchangeValue.
    /// </summary>
    private void SetExchangeNumber(float value)
    {
        int num = (int)value;
        exchangePointsTempValue = num;
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BONUS_REWARD_POINT_METER", new object[1]
        {
            new Dictionary<string, string>
            {
                {
                    "rewardPointValue",
                    num.ToString()
                },
                {
                    "rewardPointTotal",
                    exchangeValue.ToString()
                }
            }
        }, title_exchangeProgress);
    }

    /// <summary>
    /// Chooses the exchange button look from the current surplus: at least exchangeValue gives the
    /// B label on black with a gold hover; otherwise it gets the A label on grey with a
    /// half-transparent gold hover.
    /// </summary>
    private void ExchangeButtonUpdate()
    {
        ColorUtility.TryParseHtmlString("#4C4C4C", out var color);
        ColorUtility.TryParseHtmlString("#E9C668", out var color2);
        if (PlayerSave.GetRewardPoints() - MonthlyPointsCap.value >= exchangeValue)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BONUS_EXCHANGE_BUTTON_B", button_exchangeButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            button_exchangeButton.GetComponent<Image>().color = Color.black;
            button_exchangeButton.GetComponent<UI_HoverOver_ColorShift>().BaseColor = Color.black;
            button_exchangeButton.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            button_exchangeButton.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = color2;
        }
        else
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BONUS_EXCHANGE_BUTTON_A", button_exchangeButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            Color color3 = color2;
            color3.a = 0.5f;
            button_exchangeButton.GetComponent<UI_HoverOver_ColorShift>().BaseColor = color;
            button_exchangeButton.GetComponent<UI_HoverOver_ColorShift>().BaseSecond = Color.white;
            button_exchangeButton.GetComponent<UI_HoverOver_ColorShift>().AlternativecColor = color3;
        }
    }
}
