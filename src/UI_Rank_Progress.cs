/*
 * Shows the player's rank progress panel. On Start it fills the rank texts from the string table,
 * colours the background by skin, tweens the progress bar and loads the rank icon, then plays an
 * open animation. Closing animates the panel out and destroys the whole object when the scale
 * tween ends. The bar's fill is driven through SetBarPos, which LeanTween calls on each step with
 * the current right inset.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Rank_Progress : MonoBehaviour
{
    public PlayerSaveObj PlayerSave;

    public GameObject backgroundPanel;
    public Button button_close;

    public GameObject RewardParent;
    public TextMeshProUGUI title_text;
    public TextMeshProUGUI tooltip_text;

    ///Info Panel
    public TextMeshProUGUI current_rank;
    public TextMeshProUGUI progress_tooltip_text;
    public TextMeshProUGUI nextRank_text;

    ///The bar
    public TextMeshProUGUI rankA;
    public TextMeshProUGUI rankB;
    public GameObject barParent;

    public GameObject animationParent;

    // Use this for initialization
    void Start()
    {
        // Overwrites any serialized save with the shared one before SetText and InitMenu read it.
        PlayerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        SetText();
        button_close.onClick.AddListener(CloseAnim);
        InitMenu();
        OpenAnim();
    }

    public void SetText()
    {
        current_rank.text = GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(PlayerSave.playerRank.value), true);

        Text_Resrouces resource = GetComponent<Text_Resrouces>();

        resource.Get_String("MenuStringTable", "RANK_TITLE_TEXT", title_text);
        resource.Get_String("MenuStringTable", "RANK_TITLE_TOOLTIP", tooltip_text);

        resource.Get_String("MenuStringTable", "RANK_TITLE_NEXT", nextRank_text);
        resource.Get_String("MenuStringTable", "RANK_TITLE_CURRENT", progress_tooltip_text);

        // rankA shows the rank after the current one, formatted with the false flag, while the
        // current rank uses true.
        rankA.text = GetComponent<System_Rewards>().Get_Rank_String(GetComponent<System_Rewards>().GetNextRank(PlayerSave.playerRank.value), false);
    }

    public void InitMenu()
    {
        Color darkRed = new Color();
        ColorUtility.TryParseHtmlString("#330000", out darkRed);
        Color darkPurple = new Color();
        ColorUtility.TryParseHtmlString("#301D36", out darkPurple);

        // Same skin-dependent colours as the title menu.
        if (PlayerSave.lightSkin)
        {
            backgroundPanel.GetComponent<Image>().color = darkRed;
        }
        else
        {
            backgroundPanel.GetComponent<Image>().color = darkPurple;
        }


        SetBarPosition(GetComponent<System_Rewards>().Get_Rank_Percentage(PlayerSave.playerRank.value));
        // The icon's parent needs a CanvasGroup; UpdateImageAsync keeps it hidden until the sprite
        // arrives.
        UpdateImageAsync(Resource_Master.Get_Graphic("RankIcon"), RewardParent.transform.GetChild(1).GetComponent<Image>());
    }

    public void OpenAnim()
    {
        // Falls back to the main camera when the canvas has none assigned.
        if (GetComponent<Canvas>().worldCamera == null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }
        animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        animationParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
    }

    public void CloseAnim()
    {
        // The object is destroyed only when the 0.3 s scale tween completes. Input is cut off at
        // once, so the panel cannot be clicked while it fades.
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.3f).setEaseOutExpo().setOnComplete(() => { Destroy(gameObject); });
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        animationParent.GetComponent<CanvasGroup>().interactable = false;
    }

    public void SetBarPosition(float percentage)
    {
        // Bar width in layout units. The right inset runs from maxPos at 0 % to 0 at 100 %, so
        // 0.25 gives 1669 - 417.25 = 1251.75.
        float maxPos = 1669f;
        ///Lean Tween bar to position in the screen
        LeanTween.cancel(barParent);
        // Starts from the bar's current inset, so a repeat call continues from where the last
        // tween stopped.
        LeanTween.value(barParent, SetBarPos, barParent.GetComponent<RectTransform>().GetRight(), maxPos - percentage * maxPos, 1f).setEaseOutExpo();

        LeanTween.cancel(barParent.transform.GetChild(1).gameObject);
        LeanTween.alphaCanvas(barParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();


        // Above 60 % the label moves 30 units inside the bar's right end, right-pivoted, with
        // black text.
        if (percentage > 0.6f)
        {
            barParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(-30, 0, 0);
            barParent.transform.GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
            barParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
        }
    }

    /// <summary>
    /// Step callback for LeanTween.value; each value is written as the bar's right inset.
    /// </summary>
    public void SetBarPos(float value)
    {
        barParent.GetComponent<RectTransform>().SetRight(value);
    }

    /// <summary>
    /// Hides the icon's parent group, awaits the sprite, assigns it and fades the parent back in
    /// over 0.5 s.
    /// </summary>
    private async void UpdateImageAsync(System.Threading.Tasks.Task<Sprite> task, Image img)
    {
        img.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
        Sprite target = await task;
        img.sprite = target;
        LeanTween.alphaCanvas(img.transform.parent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
    }

}
