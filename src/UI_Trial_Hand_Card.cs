/*
 * A single hand card that rises and fades in its arrow and selection art when hovered or selected,
 * shows a tooltip, and on click reports its hand index through shared data values before asking
 * the hand menu to remove it. Pointer and EventSystem callbacks drive Select_Anim and
 * Deselect_Anim, and SetFocused sets how far the card drops back. SetActive starts or stops a
 * looping highlight pulse and also decides whether a click confirms the card or plays an error
 * sound. Spell cards all share the static spellInfo panel, while other cards toggle a tooltip that
 * is already under their own first child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Localization.Components;
using TMPro;

public class UI_Trial_Hand_Card : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private bool isMoused;
    public bool isSelected;
    private bool isSelectedMobile = false;
    private bool isActive;
    public bool isFocus;

    public int position;
    public int variation;
    public bool isSpell;
    public bool anim_open;

    public IntList_Reference clickedCards;
    public Int_Reference clickedOut;

    [SerializeField]
    private GameObject arrow;
    [SerializeField]
    private GameObject selection;
    [SerializeField]
    private GameObject mask;
    [SerializeField]
    private GameObject selectableHighlight;
    private bool highlightAnimDone = true;

	public Int_Reference Room_GameType;

	private Coroutine activeAnim;


	// Start is called before the first frame update
	void Start()
    {
        // Resolves the shared values by key and replaces whatever was assigned in the inspector,
        // so OnClick and DisplayTooltip need Start to have run first.
        clickedCards = System_Scriptable_Data_Library.instance.Get_Int_List("CardsClicked");
        clickedOut = System_Scriptable_Data_Library.instance.Get_Int("SelectedCard");
		Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
		GetComponent<Button>().onClick.AddListener(OnClick);
    }

    //Mouse/Joystick Selection --START
    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
        Select_Anim();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
        Deselect_Anim();
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
        Select_Anim();
        // The pass-by sound plays only for EventSystem selection, not for mouse hover.
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_PassbyCard_Play", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        Deselect_Anim();

    }
    //Mouse/Joystick Selection --END




    //Selection Animation --START
    public void Select_Anim() //push
    {
        anim_open = true;

        // Any tween still running on these four objects is cancelled first, so a half-finished
        // pull cannot fight this push.
        LeanTween.cancel(arrow.gameObject);
        LeanTween.cancel(selection.gameObject);
        LeanTween.cancel(mask.gameObject);
        LeanTween.cancel(selectableHighlight.transform.parent.gameObject);

        arrow.gameObject.SetActive(true);
        // Alpha is reset to 0 so the fade always starts from invisible, even if a previous
        // fade-out was only partway done.
        arrow.GetComponent<CanvasGroup>().alpha = 0;

        selection.gameObject.SetActive(true);
        selection.GetComponent<CanvasGroup>().alpha = 0;

		LeanTween.alphaCanvas(arrow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(selection.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

		LeanTween.moveY(selection.GetComponent<RectTransform>(), 50f, 0.5f).setEaseOutExpo();
        LeanTween.moveY(mask.GetComponent<RectTransform>(), 50f, 0.5f).setEaseOutExpo();
        LeanTween.moveY(selectableHighlight.transform.parent.GetComponent<RectTransform>(), 50f, 0.5f).setEaseOutExpo();


		// The tooltip is shown on every push. Deselect_Anim hides it only for spells, so a
		// non-spell card's tooltip state is left as it is.
		DisplayTooltip(position);
	}

    private void Deselect_Anim() //pull
    {
        //Play Animation: Deselect
        anim_open = false;
        // Leaving the card clears the touch first-tap flag, so the next tap on a touch device only
        // selects the card again.
        isSelectedMobile = false;
        LeanTween.cancel(arrow.gameObject);
        LeanTween.cancel(selection.gameObject);
        LeanTween.cancel(mask.gameObject);
        LeanTween.cancel(selectableHighlight.transform.parent.gameObject);

        LeanTween.alphaCanvas(arrow.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(selection.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        //Moves the Back up, and down at different points.
        if (isFocus) //if in ownership
        {
            LeanTween.moveY(selection.GetComponent<RectTransform>(), -30f, 0.5f).setEaseOutExpo();
            LeanTween.moveY(mask.GetComponent<RectTransform>(), -30f, 0.5f).setEaseOutExpo();
            LeanTween.moveY(selectableHighlight.transform.parent.GetComponent<RectTransform>(), -30f, 0.5f).setEaseOutExpo();
        }
        else //if not in ownership
        {
            LeanTween.moveY(selection.GetComponent<RectTransform>(), -70f, 0.5f).setEaseOutExpo();
            LeanTween.moveY(mask.GetComponent<RectTransform>(), -70f, 0.5f).setEaseOutExpo();
            LeanTween.moveY(selectableHighlight.transform.parent.GetComponent<RectTransform>(), -70f, 0.5f).setEaseOutExpo();
        }

		if (isSpell) { 
			HideTooltip(); 
		}

	}
    //Selection Animation --END

    //Activate Animation --START
    public void SetActive(bool value)
    {
        isActive = value;
        if (isActive)
        {
			// Any running pulse loop is stopped before a new one starts, so at most one loop
			// drives the highlight.
			if (activeAnim != null) { StopCoroutine(activeAnim); }
			activeAnim = StartCoroutine(activeActionAnim());
            

		}
		else
        {
			if (activeAnim != null) { StopCoroutine(activeAnim); }
			// Cancelling the pulse tween also cancels its completion callback, which could leave
			// highlightAnimDone false. This fade-out sets it back to true, so a later
			// SetActive(true) can start a pulse right away.
			LeanTween.cancel(selectableHighlight);

            //Open Animation
            LeanTween.scale(selectableHighlight.GetComponent<RectTransform>(), Vector2.one, 1.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(selectableHighlight.GetComponent<CanvasGroup>(), 0, 1.5f).setEaseOutExpo().setOnComplete(() =>
            {
                highlightAnimDone = true;
            });
        }
    }
	#region Active Action Card
	/// <summary>
	/// Checks every frame and starts a new pulse only once the previous one has finished. Each
	/// pulse grows the highlight from 0.9 to 1 scale and fades it from alpha 1 to 0 over 1.5 s, so
	/// pulses repeat back to back until StopCoroutine is called.
	/// </summary>
	IEnumerator activeActionAnim()
	{
		while (true)
		{
			if (highlightAnimDone)
			{
				highlightAnimDone = false;
				LeanTween.cancel(selectableHighlight);

				//Reset Size and Alph
				selectableHighlight.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);
				selectableHighlight.GetComponent<CanvasGroup>().alpha = 1;

				//Open Animation
				LeanTween.scale(selectableHighlight.GetComponent<RectTransform>(), Vector2.one, 1.5f).setEaseOutExpo();
				LeanTween.alphaCanvas(selectableHighlight.GetComponent<CanvasGroup>(), 0, 1.5f).setEaseOutExpo().setOnComplete(() =>
				{
					highlightAnimDone = true;
				});
			}

			yield return null;
		}
	}

	#endregion

	public void SetFocused(bool value)
    {
        //If this is the one inspecting
        isFocus = value;
        
        // A selected card stays raised. It picks up the new resting height the next time it is
        // deselected.
        if (!isSelected)
        {
            Deselect_Anim();
        }
    }
    //Activate Animation --END

    //Returns if the card can be clicked
    public bool GetActive()
    {
        return isActive;
    }


    //Button Click
    public void OnClick()
    {
        if (isActive)
        {
            //On first touch, only select the card
            if (!isSelectedMobile && Input_Master.instance.inputType == Input_Master.ControlType.Touch)
            {
                isSelectedMobile = true;
            }

            //On second click, confirm card
            else
            {
                if(isSpell)
				{
					HideTooltip();
				}

				UI_Trial_Hand menu = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>();

                // position is 1-based, so a card at position 1 reads menu.cards[0]. The hand index
                // is read here, before Remove_Card is called for the same position.
                clickedCards.value.Add(menu.cards[position - 1].systemHandIndex);
                clickedOut.value = menu.cards[position - 1].systemHandIndex;

                menu.Remove_Card(position);
                Trial_To_UI.me.handUpdate(true);
            }
        }
        else
        {
            //play error
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_CardCannotbeUsed3", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    public void DisplayTooltip(int position)
	{
		GameObject tooltipToDisplay;

		if (isSpell)
		{
			LeanTween.cancel(UI_Trial_Hand.spellInfo);
			LeanTween.alphaCanvas(UI_Trial_Hand.spellInfo.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

			// Game type 1 takes the spell body text from a different table, while the title comes
			// from the same table in both cases.
			if (Room_GameType.value == 1) //If using the portrait elements
			{
				gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation, UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
				gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTakeoverTextStrings", "SPELL_TEXT_" + variation, UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
			}
			else
			{
				gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation, UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
				gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + variation, UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
			}

            UI_Trial_Hand.spellInfo.GetComponent<UI_Trial_Hand_SpellInfo>().target = gameObject.GetComponent<RectTransform>();

            if (isActive)
            {
                // The touch lookup writes to the same text field as the line below it, so on touch
                // its string replaces the non-touch one.
                ColorUtility.TryParseHtmlString("#E9C668", out Color color);
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_ACTIVE", UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>()); // get first string for non touch device
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_ACTIVE_TOUCH", UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>()); // get second string for touch device
                }
                UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = color;
            }
            else
            {
                // Inactive spells show their hint in white at 80% opacity instead of the active
                // gold colour.
                Color color = Color.white;
                color.a = 0.8f;

                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL_INACTIVE", UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>());
                UI_Trial_Hand.spellInfo.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().color = color;
            }
		}
		else
		{
            // enable card tooltip.  It's already parented to the card and just needs to be enabled.

            if (isActive)
            {
                // Relies on child order: child 0 holds the card Image, and its first child holds
                // the inactive message. Only one of the two is visible at a time.
                transform.GetChild(0).GetComponent<Image>().enabled = true;
                transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            else
            {
				transform.GetChild(0).GetComponent<Image>().enabled = false;
				transform.GetChild(0).GetChild(0).gameObject.SetActive(true);

				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_ENERGY_INACTIVE", transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
            }
        }
	}

	public void HideTooltip()
	{
		// The shared panel's tweens are cancelled first, so a fade-in still running from another
		// card cannot override this fade-out.
		LeanTween.cancel(UI_Trial_Hand.spellInfo);
		LeanTween.alphaCanvas(UI_Trial_Hand.spellInfo.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
	}
}
