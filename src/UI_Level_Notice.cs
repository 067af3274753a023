/*
 * Shows a timed popup announcing a level up, rank up or rank down. Init is the entry point. It
 * reads the player save, tints the bar background, fills in the title and the before/after values,
 * and shows one icon. It then starts the card motion, plays a sound and hands off to
 * OpenAnimation. OpenAnimation staggers fades and scales with LeanTween delayed calls and
 * schedules CloseAnimation at 4 seconds, which fades the whole object out and destroys it.
 * CardAnimation moves three left cards and three right cards, with each right card mirroring its
 * left card at negated X.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using TMPro;

public class UI_Level_Notice : MonoBehaviour
{
	/// <summary>
	/// Init activates only one of these two icons, chosen by the change type, but OpenAnimation
	/// scales both.
	/// </summary>
	[SerializeField] GameObject levelIcon;
	[SerializeField] GameObject rankIcon;
	/// <summary>
	/// The first child of this object must carry an Image; Init tints it, and OpenAnimation fades
	/// and rescales the whole group.
	/// </summary>
	[SerializeField] CanvasGroup barParent;
	
	[SerializeField] TextMeshProUGUI title;
	/// <summary>
	/// previousValue, arrow and nextValue each need a CanvasGroup, because OpenAnimation fades them
	/// in through it.
	/// </summary>
	[SerializeField] TextMeshProUGUI previousValue;
	[SerializeField] CanvasGroup arrow;
	[SerializeField] TextMeshProUGUI nextValue;

	/// <summary>
	/// Each card needs a CanvasGroup for the alpha tweens in CardAnimation.
	/// </summary>
	[SerializeField] RectTransform leftCard1;
	[SerializeField] RectTransform leftCard2;
	[SerializeField] RectTransform leftCard3;

	[SerializeField] RectTransform rightCard1;
	[SerializeField] RectTransform rightCard2;
	[SerializeField] RectTransform rightCard3;

	/// <summary>
	/// Cached from the data library in Init; nothing else in this class assigns it.
	/// </summary>
	PlayerSaveObj playerSave;

	public enum ChangeType
	{
		levelUp, rankUp, rankDown
	}

	/// <summary>
	/// Call this once after the popup is created; everything else in the class is driven from here.
	/// </summary>
	public void Init(ChangeType type)
	{
		playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
		
		int currentExp = playerSave.playerEXP.value;
		int currentRank = playerSave.playerRank.value;
		
		// Both colours are forced to 0.8 alpha, and the player's lightSkin flag picks which one
		// tints the bar background.
		Color bkgColor;
		ColorUtility.TryParseHtmlString("#230000", out bkgColor);
		Color bkgCol;
		ColorUtility.TryParseHtmlString("#301D36", out bkgCol);
		bkgColor.a = 0.8f;
		bkgCol.a = 0.8f;
		if (playerSave.lightSkin)
			barParent.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = bkgColor;
		else
			barParent.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = bkgCol;

		switch (type)
		{
			case ChangeType.levelUp:
				GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "LEVEL_NOTICE_UP", title);
				// The before value is the level one below the current one, so a save at level 5
				// reads 4 then 5.
				previousValue.text = GetComponent<System_Rewards>().Get_Level_String(System_Rewards.Get_Level(currentExp) - 1);
				nextValue.text = GetComponent<System_Rewards>().Get_Level_String(System_Rewards.Get_Level(currentExp));
				levelIcon.SetActive(true);
                // The cards slide in one second later rather than together with the bar.
                LeanTween.delayedCall(1, () => { CardAnimation(true); });

                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_LevelUp");
				break;

			case ChangeType.rankUp:
				GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "LEVEL_NOTICE_R_UP", title);
				previousValue.text = GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(currentRank) - 1);
				nextValue.text = GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(currentRank));
				rankIcon.SetActive(true);
                LeanTween.delayedCall(1, () => { CardAnimation(true); });

                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_RankUp");
				break;

			case ChangeType.rankDown:
				GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "LEVEL_NOTICE_R_DOWN", title);
				// For a drop the before value is one rank above, so landing on rank 3 reads 4 then
				// 3.
				previousValue.text = GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(currentRank) + 1);
				nextValue.text = GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(currentRank));
				rankIcon.SetActive(true);
                // This is called at once because the rank-down path sets the cards in place
                // immediately and adds its own one-second delay before they move off.
                CardAnimation(false);

                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_RankDown");
				break;
		}

		OpenAnimation();
	}

	void OpenAnimation()
	{
		barParent.gameObject.SetActive(true);

		// Clears tweens still running on these objects so they don't fight the ones started below.
		LeanTween.cancel(gameObject);
		LeanTween.cancel(levelIcon);
		LeanTween.cancel(rankIcon);

		LeanTween.scale(levelIcon.GetComponent<RectTransform>(), Vector2.one, 2f).setEaseOutExpo();
		LeanTween.scale(rankIcon.GetComponent<RectTransform>(), Vector2.one, 2f).setEaseOutExpo();
		LeanTween.scale(levelIcon.GetComponent<RectTransform>(), Vector2.one, 2f).setEaseOutExpo();
		LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
		
		// The bar starts hidden and fades in from 0.5 s; at the same moment its scale jumps to 1.1
		// and then eases back to 1 over one second.
		barParent.alpha = 0;
		LeanTween.delayedCall(0.5f, () =>
		{
			LeanTween.alphaCanvas(barParent, 1f, 0.5f).setEaseOutExpo();
		});
		
		LeanTween.delayedCall(0.5f, () =>
		{
			barParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
		});
		
		LeanTween.delayedCall(0.5f, () =>
		{
			LeanTween.scale(barParent.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
		});
		
		// The title starts enlarged and begins shrinking at 0.5 s, alongside the spacing tween.
		title.GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1f);
		LeanTween.delayedCall(0.5f, () =>
		{
			LeanTween.scale(title.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
		});
		LeanTween.delayedCall(0.5f, () =>
		{
			// Character spacing eases from -5 to 10 over 5 seconds through UpdateTextSpacing; the
			// tween is keyed to the bar's GameObject.
			LeanTween.value(barParent.gameObject, UpdateTextSpacing, -5f, 10f, 5f).setEaseOutExpo();
		});
		
		LeanTween.delayedCall(1f, () =>
		{
			// The old value and the arrow appear at 1 s and the new value at 1.5 s, so the change
			// reads left to right.
			LeanTween.alphaCanvas(previousValue.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
		});
		
		LeanTween.delayedCall(1f, () =>
		{
			LeanTween.alphaCanvas(arrow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
		});
		
		LeanTween.delayedCall(1.5f, () =>
		{
			LeanTween.alphaCanvas(nextValue.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
		});

		// The close is scheduled relative to when OpenAnimation starts.
		LeanTween.delayedCall(4, CloseAnimation);
	}

	void CloseAnimation()
	{
		LeanTween.cancel(gameObject);
		LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
		// This delayed call is tied to gameObject, unlike the ones in OpenAnimation.
		LeanTween.delayedCall(gameObject, 0.5f, ()=> {
			// This object must also carry a VideoPlayer; it is stopped before the popup is
			// destroyed.
			GetComponent<VideoPlayer>().Stop();
			Destroy(gameObject);
		});
	}

	/// <summary>
	/// When positive is true, the cards tween from wherever they sit to their target X. The outer
	/// card starts first and each inner card follows 0.25 s later. When positive is false, the
	/// cards are snapped into the fanned layout at full alpha. After one second they slide to -200
	/// (left) or 200 (right) and fade, taking 0.5 s, 1.5 s and 2 s for cards 1, 2 and 3.
	/// </summary>
	void CardAnimation(bool positive)
    {
		// X targets for cards 1 to 3; the right-side cards use the negated values.
		float pos1 = 0;
		float pos2 = 285;
		float pos3 = 545;

		if (positive)
		{
			LeanTween.moveX(leftCard3, pos3, 0.5f).setEaseOutExpo();
			LeanTween.alphaCanvas(leftCard3.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			LeanTween.delayedCall(0.25f, () =>
			{
				LeanTween.moveX(leftCard2, pos2, 0.5f).setEaseOutExpo();
				LeanTween.alphaCanvas(leftCard2.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			});
			LeanTween.delayedCall(0.5f, () =>
			{
				LeanTween.moveX(leftCard1, pos1, 0.5f).setEaseOutExpo();
				LeanTween.alphaCanvas(leftCard1.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			});

			LeanTween.moveX(rightCard3, -pos3, 0.5f).setEaseOutExpo();
			LeanTween.alphaCanvas(rightCard3.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			LeanTween.delayedCall(0.25f, () =>
			{
				LeanTween.moveX(rightCard2, -pos2, 0.5f).setEaseOutExpo();
				LeanTween.alphaCanvas(rightCard2.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			});
			LeanTween.delayedCall(0.5f, () =>
			{
				LeanTween.moveX(rightCard1, -pos1, 0.5f).setEaseOutExpo();
				LeanTween.alphaCanvas(rightCard1.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			});
		}
			
		else
        {
			// In the fanned layout, card 1 sits at Y 0, card 2 at 115 and card 3 at -115.
			leftCard1.anchoredPosition = new Vector2(pos1, 0);
			leftCard2.anchoredPosition = new Vector2(pos2, 115);
			leftCard3.anchoredPosition = new Vector2(pos3, -115);
			rightCard1.anchoredPosition = new Vector2(-pos1, 0);
			rightCard2.anchoredPosition = new Vector2(-pos2, 115);
			rightCard3.anchoredPosition = new Vector2(-pos3, -115);

			leftCard1.GetComponent<CanvasGroup>().alpha = 1;
			leftCard2.GetComponent<CanvasGroup>().alpha = 1;
			leftCard3.GetComponent<CanvasGroup>().alpha = 1;
			rightCard1.GetComponent<CanvasGroup>().alpha = 1;
			rightCard2.GetComponent<CanvasGroup>().alpha = 1;
			rightCard3.GetComponent<CanvasGroup>().alpha = 1;

			LeanTween.delayedCall(1f, () =>
			{
				LeanTween.moveX(leftCard1, -200f, 0.5f).setEaseInExpo();
				LeanTween.alphaCanvas(leftCard1.GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
				LeanTween.delayedCall(0.5f, () =>
				{
					LeanTween.moveX(leftCard2, -200f, 1.5f).setEaseInExpo();
					LeanTween.alphaCanvas(leftCard2.GetComponent<CanvasGroup>(), 0f, 1.5f).setEaseOutExpo();
				});
				LeanTween.delayedCall(1f, () =>
				{
					LeanTween.moveX(leftCard3, -200f, 2f).setEaseInExpo();
					LeanTween.alphaCanvas(leftCard3.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo();
				});

				LeanTween.moveX(rightCard1, 200f, 0.5f).setEaseInExpo();
				LeanTween.alphaCanvas(rightCard1.GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
				LeanTween.delayedCall(0.5f, () =>
				{
					LeanTween.moveX(rightCard2, 200f, 1.5f).setEaseInExpo();
					LeanTween.alphaCanvas(rightCard2.GetComponent<CanvasGroup>(), 0f, 1.5f).setEaseOutExpo();
				});
				LeanTween.delayedCall(1f, () =>
				{
					LeanTween.moveX(rightCard3, 200f, 2f).setEaseInExpo();
					LeanTween.alphaCanvas(rightCard3.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo();
				});
			});
		}
	}

	/// <summary>
	/// Per-frame callback for the LeanTween.value tween started in OpenAnimation.
	/// </summary>
	void UpdateTextSpacing(float value)
	{
		title.characterSpacing = value;
	}
}
