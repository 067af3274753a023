/*
 * Shows the player's level-progress popup. Start takes the player save from the shared data
 * library, then fills localized texts and the reward for the current level, tints the background
 * by the skin flag, and animates an EXP bar for progress within the level. It scales and fades in
 * on open, and the close button reverses this and destroys the object. PlayerSave must be set
 * before SetText and InitMenu, since both read playerEXP.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Events;

public class UI_Level_Progress : MonoBehaviour
{
  public PlayerSaveObj PlayerSave;
	public GameObject backgroundPanel;
	public Button button_close;

	public GameObject RewardParent;

	public TextMeshProUGUI title_text;
	public TextMeshProUGUI tooltip_text;

	public TextMeshProUGUI current_level;
	public TextMeshProUGUI nextLevel_text;
	public TextMeshProUGUI rewardA;
	public TextMeshProUGUI rewardB;

	public GameObject barParent;
	public GameObject animationParent;

	private void Start()
	{
    PlayerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
		SetText();
		button_close.onClick.AddListener(CloseAnim);
		InitMenu();
		OpenAnim();
	}

	public void SetText()
	{
		current_level.text = GetComponent<System_Rewards>().Get_Level_String(System_Rewards.Get_Level(PlayerSave.playerEXP.value));

		Text_Resrouces text_Resrouces = GetComponent<Text_Resrouces>();
		text_Resrouces.Get_String("MenuStringTable", "LEVEL_TITLE_TEXT", title_text, false);
		text_Resrouces.Get_String("MenuStringTable", "LEVEL_TITLE_TOOLTIP", tooltip_text, false);
		text_Resrouces.Get_String("MenuStringTable", "LEVEL_TITLE_REWARD", nextLevel_text, false);
		text_Resrouces.Get_String("TrialText", "VICTORY_REWARD_MONERA", rewardB, false);


		// The reward count is shown with an "x" prefix, using the same level calculation as the
		// level label.
		rewardA.text = "x" + System_Rewards.Get_Level_Reward(System_Rewards.Get_Level(PlayerSave.playerEXP.value));
	}


	public void InitMenu()
	{
		Color DarkRed;
		ColorUtility.TryParseHtmlString("#330000", out DarkRed);
		Color DarkPurple;
		ColorUtility.TryParseHtmlString("#301D36", out DarkPurple);

		if (PlayerSave.lightSkin)
		{
			backgroundPanel.GetComponent<Image>().color = DarkRed;
		}
		else
		{
			backgroundPanel.GetComponent<Image>().color = DarkPurple;
		}
		//calculate level and share of before level
		int displayLevel = System_Rewards.Get_Level(PlayerSave.playerEXP.value);
		// EXP earned within the current level: the value from Get_Exp_Level for the previous level
		// is subtracted. For example, 150 EXP minus 100 gives 50.
		int displayLevelTotal = PlayerSave.playerEXP.value - Mathf.RoundToInt(System_Rewards.Get_Exp_Level(displayLevel - 1));

		// The total is the EXP span between the previous and the current level values, so the bar
		// shows a share of this level only.
		SetBarPosition(displayLevelTotal, Mathf.RoundToInt(System_Rewards.Get_Exp_Level(displayLevel) - System_Rewards.Get_Exp_Level(displayLevel - 1)));

		UpdateImageAsync(Resource_Master.Get_Graphic("RewardCoin"), RewardParent.transform.GetChild(1).GetComponent<Image>());
	}


	public void OpenAnim()
	{
		if (GetComponent<Canvas>().worldCamera == null)
		{
			GetComponent<Canvas>().worldCamera = Camera.main;
		}

		animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
		animationParent.GetComponent<CanvasGroup>().alpha = 0;

		LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
		LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
	}

	public void CloseAnim()
	{

		// The object is destroyed when the 0.3 s scale tween ends, which outlasts the 0.2 s fade.
		LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.3f).setEaseOutExpo().setOnComplete(() => { Destroy(gameObject); });

		LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();

		// Input is turned off at once, so the close button can't be pressed again while closing.
		animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
		animationParent.GetComponent<CanvasGroup>().interactable = false;
	}

	public void SetBarPosition(float value, float total)
	{
		// Full bar width in UI units: 812 * 2 + 45 = 1669.
		float totalWidth = 812 * 2 + 45;
		// Clamping keeps valueShare between 0 and 1.
		value = Mathf.Clamp(value, 0, total);
		float valueShare = value / total;

		// Cancelling earlier tweens stops repeated calls from animating the bar against each
		// other.
		LeanTween.cancel(barParent);

		// Tweens the bar's right inset to totalWidth * (1 - share). At a share of 0.25 that is
		// 1251.75, and a full share gives 0.
		LeanTween.value(barParent, SetBarPos, barParent.GetComponent<RectTransform>().GetRight(), totalWidth - valueShare * totalWidth, 1).setEaseOutExpo();	

		LeanTween.cancel(barParent.transform.GetChild(1).gameObject);
		LeanTween.alphaCanvas(barParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
		// Above 60 percent, the label is anchored 30 units left with a right pivot and drawn in
		// black.
		if (valueShare > 0.6f)
		{
			barParent.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(-30, 0, 0);
			barParent.transform.GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(1.0f, 0.5f);
			barParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
		}
		// Fills the localized meter text with the named EXPValue and EXPTotal arguments.
		GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "BONUS_EXPERIENCE_METER", new object[] { new Dictionary<string, string> { { "EXPValue", value.ToString() }, { "EXPTotal", total.ToString() } } }, barParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>(), false);
	}

	public void SetBarPos(float value)
	{
		barParent.GetComponent<RectTransform>().SetRight(value);
	}

	private async void UpdateImageAsync(Task<Sprite> task, Image img)
	{

		// Keeps the icon's parent hidden until the sprite arrives, then fades it in.
		img.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
		Sprite tsprite = await task;
		img.sprite = tsprite;
		LeanTween.alphaCanvas(img.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

	}



}
