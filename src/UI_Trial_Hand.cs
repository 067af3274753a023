/*
 * Drives the on-screen hand for a trial: it creates, lays out, removes and enables card objects,
 * and animates the side bar, end-turn button and tooltip panels under the same transform. Add_Card
 * and Remove_Card keep `cards` in on-screen order with 1-based positions. After each change they
 * rebuild explicit button navigation and tween every card's x position, using a spacing that
 * shrinks as the hand grows. Which cards are active comes either from a selectionRule or from
 * card-ID and color lists that GetSelectableCards derives from the trial cards' suits, and each
 * such pass ends by refreshing open card tooltips. UI parts are reached by child index (1 side
 * bar, 3 card images, 4 end-turn panel, 5 spell info), and tweens already running on an object are
 * cancelled before new ones start.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Trial_Hand : MonoBehaviour {
	[SerializeField] GameObject cardParent;
	[SerializeField] GameObject referenceCard;
	[SerializeField] TextMeshProUGUI cardCountText;

	/// <summary>
	/// Spacing in pixels between neighbouring cards, indexed by `step`; stepPoint holds the
	/// matching card-count thresholds, so both arrays must stay the same length.
	/// </summary>
	int[] steps = new int[] { 300, 210, 140, 90, 68, 38, 30, 10 };
	/// <summary>
	/// With the up-then-down checks in Add_Card and Calculate_Card_x_Position, step k is used while
	/// the count lies from stepPoint[k-1]+1 to stepPoint[k]. For example, 1–4 cards space 300, 5–6
	/// space 210 and 7–8 space 140.
	/// </summary>
	int[] stepPoint = new int[] { 4, 6 ,8, 11, 16, 21, 33, 45};
	float currentSpacing;

	int currentCardMax = 5;
	int step = 0;
	int cardCount = 0;
	/// <summary>
	/// Target y that new cards rise to from -300. Nothing in this class assigns it, so it stays at
	/// its default of 0.
	/// </summary>
	int currentYPos;

	/// <summary>
	/// Rules read by the parameterless Update_Selectable_Cards. Element rules compare only the
	/// element, so cards whose element is none fail every element_X rule and pass every
	/// element_not_X rule.
	/// </summary>
	public enum selectionRule { none, energy, energy_spell, spell, element_blue, element_red, element_yellow, element_green, element_not_blue, element_not_red, element_not_yellow, element_not_green, all }
	/// <summary>
	/// Static, so every instance shares it; each Start overwrites it with its own child 5.
	/// </summary>
	public static GameObject spellInfo;

	private selectionRule currentSelectionRule;
	private bool currentFocusRule;

	[Serializable]
	public struct HandCard{ 
		public enum Element { none = 0, blue = 1, red = 2, yellow = 3, green = 4 }
		public enum Type { energy, spell}

		public int systemHandIndex;
		public int systemCardID;
		/// <summary>
		/// 1-based slot in the hand; for every entry it equals its list index + 1, and card 1 sits
		/// rightmost at x 0.
		/// </summary>
		public int position;
		public Element element;
		public int variationNumber;
		public Type type;
		public GameObject cardInHand;
		/// <summary>
		/// Only written by the ID/color overload of Update_Selectable_Cards. The constructor sets
		/// it to true, and that includes the rebuilds done in Remove_Card.
		/// </summary>
		public bool cardPlayable;
		
		public HandCard(int systemHandIndex, int systemCardID,int position, Element element, int variationNumber, Type type, GameObject cardInHand){
			this.systemHandIndex = systemHandIndex;
			this.systemCardID = systemCardID;
			this.position = position;
			this.element = element;
			this.variationNumber = variationNumber;
			this.type = type;
			this.cardInHand = cardInHand;
			cardPlayable = true;
		}
	}

	/// <summary>
	/// Kept in position order; Add_Card appends and Remove_Card renumbers the entries after the
	/// removed one.
	/// </summary>
	public List<HandCard> cards = new List<HandCard>();
	public List<IntList_data> spellLists = new List<IntList_data>();

	public Int_Reference CatoHero;
	private Int_Reference Room_GameType;

	/// <summary>
	/// Side shown by the side bar; the default of true means the first ChangeSide(true) does
	/// nothing.
	/// </summary>
	private bool isGod = true;

    // Start is called before the first frame update
    void Start()
    {
		// Resets the layout state; a hand of up to four cards uses step 0 and spacing 300.
		currentCardMax = 5;
		currentSpacing = 300;
		cardCount = 0;
		step = 0;
		spellInfo = transform.GetChild(5).gameObject;
        // Static handle to the hand; when several instances exist, the last one to run Start is
        // kept.
        me = this;

        // Both subscriptions are removed again in OnDestroy.
        EventManager.StartListening("HideHandMulligan", HideCardVisibility);
		EventManager.StartListening("ShowHandMulligan", ShowCardVisibility);
	}


	void Update(){
		// Polls the shared Input_Master's cancel and select buttons once per frame.
		Input_Master.instance.GetCancelButton();
		Input_Master.instance.GetSelectButton();
	}

	#region Public functions

	public void lockHand()
	{
		// With rule none, every card is made inactive.
		currentSelectionRule = selectionRule.none;
		Update_Selectable_Cards();
	}

	public void lockEnergy()
	{
		// Rule spell leaves only spell cards active, so energy cards are locked.
		currentSelectionRule = selectionRule.spell;
		Update_Selectable_Cards();
	}

	public void update_Hand_Rules_Based_On_Trial_List(CardList_Reference TrialCards){
		// iterate through each trial card
		// for the red trial card
		// we want to allow any card with the color red, any spell that is equal to red+1 and red+2
		// AND any other card that is not the color of red+1 and red+2
		Tuple<List<int>, List<HandCard.Element>> CardData = GetSelectableCards(TrialCards.value);
		List<int> spellIDs = CardData.Item1;
		List<HandCard.Element> colors = CardData.Item2;
		Update_Selectable_Cards(spellIDs, colors);
	}

    public void update_Hand_Rules_Based_On_Trial_List_No_Energy(CardList_Reference TrialCards) {
		Debug.LogError("The phantom hand has been called.");
		Tuple<List<int>, List<HandCard.Element>> CardData = GetSelectableCards(TrialCards.value);
        List<int> spellIDs = CardData.Item1;
        List<HandCard.Element> colors = CardData.Item2;
        // With no colors, an energy card stays playable only if its card ID is in the list.
        colors.Clear();
        Update_Selectable_Cards(spellIDs, colors);
    }

	public void update_Hand_Rules_Based_On_Trial_List_No_Energy_No_SPELLE(CardList_Reference TrialCards)
	{
		Tuple<List<int>, List<HandCard.Element>> CardData = GetSelectableCards(TrialCards.value);
		List<int> spellIDs = CardData.Item1;
		List<HandCard.Element> colors = CardData.Item2;
		colors.Clear();
		// 4, 9, 14 and 19 are added exactly once, by GetSelectableCards' final AddRange. One
		// Remove each therefore drops them completely.
		spellIDs.Remove(4);
        spellIDs.Remove(9);
        spellIDs.Remove(14);
        spellIDs.Remove(19);
        Update_Selectable_Cards(spellIDs, colors);
    }

	#endregion

	/// <summary>
	/// Treats card IDs as four blocks of five. For each trial card, the suit adds a color and that
	/// block's middle pair (for example suit 1 adds red, 2 and 3). Each color present then adds the
	/// first pair of the other three blocks, and the last ID of every block is always allowed. The
	/// ID list may hold duplicates, for example red plus yellow both add 10 and 11.
	/// </summary>
	public static Tuple<List<int>,List<HandCard.Element>> GetSelectableCards(List<CardData> trialCards)
	{
		List<HandCard.Element> colors = new List<HandCard.Element>();
        List<int> spellIDs = new List<int>();
        // iterate through each trial card and use the colors to determine the selectable cards
        foreach (CardData data in trialCards)
        {
			// Suit 1 is red, 2 yellow, 3 blue, and any other value, including 0, falls to green.
			if (data.CardSuit == 1)
			{
				colors.Add(HandCard.Element.red);
				spellIDs.Add(2);
				spellIDs.Add(3);
			}
			else if (data.CardSuit == 2)
            {
                colors.Add(HandCard.Element.yellow);
                spellIDs.Add(7);
                spellIDs.Add(8);
            }
            else if (data.CardSuit == 3)
            {
				colors.Add(HandCard.Element.blue);
                spellIDs.Add(12);
                spellIDs.Add(13);
            }
            else
            {
				colors.Add(HandCard.Element.green);
				spellIDs.Add(17);
				spellIDs.Add(18);
			}
        }
		if (colors.Contains(HandCard.Element.red))
		{
			spellIDs.Add(5);
			spellIDs.Add(6);
			spellIDs.Add(10);
			spellIDs.Add(11);
			spellIDs.Add(15);
			spellIDs.Add(16);
		}
		if (colors.Contains(HandCard.Element.yellow))
		{ 
			spellIDs.Add(0);
			spellIDs.Add(1);
			spellIDs.Add(10);
			spellIDs.Add(11);
			spellIDs.Add(15);
			spellIDs.Add(16);
		}
		if (colors.Contains(HandCard.Element.blue))
		{
			spellIDs.Add(0);
			spellIDs.Add(1);
			spellIDs.Add(5);
			spellIDs.Add(6);
			spellIDs.Add(15);
			spellIDs.Add(16);
		}
		if (colors.Contains(HandCard.Element.green))
		{
			spellIDs.Add(0);
			spellIDs.Add(1);
			spellIDs.Add(5);
			spellIDs.Add(6);
			spellIDs.Add(10);
			spellIDs.Add(11);
		}
		// List.Remove drops only the first occurrence, and only the first color found in red,
		// yellow, blue, green order is handled. For example, with red, blue and green trial cards
		// the ID 1 was added twice, so one copy survives.
		if (trialCards.Count > 1)
		{
            if (colors.Contains(HandCard.Element.red))
            {
                spellIDs.Remove(1);
            }
            else if (colors.Contains(HandCard.Element.yellow))
            {
				spellIDs.Remove(6);
            }
            else if (colors.Contains(HandCard.Element.blue))
            {
                spellIDs.Remove(11);
            }
            else if (colors.Contains(HandCard.Element.green))
            {
				spellIDs.Remove(16);
			}
        }
		
		spellIDs.AddRange(new int[] { 4, 9, 14, 19 });
		return Tuple.Create(spellIDs, colors);
    }

	public void Add_Card(int systemHandIndex, int systemCardID, HandCard.Element element, int variation, HandCard.Type type){
		// The count is checked before it is incremented, so the "n/20" counter fades in once the
		// 16th card arrives.
		if (cardCount >= 15){
			LeanTween.cancel(cardCountText.gameObject);
			LeanTween.alphaCanvas(cardCountText.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
		}

		cardCount++;
		cardCountText.text = cardCount.ToString() + "/20";

		// The clone starts from a hidden template, so it must be activated, and it is parented
		// without keeping world position.
		GameObject newCard = Instantiate(referenceCard);
		newCard.SetActive(true);
		newCard.transform.SetParent(cardParent.transform, false);

		if (cards.Count == 0)
        {
			// Both branches give the new card position cards.Count after the add; for an empty
			// hand that is 1.
			cards.Add(new HandCard(systemHandIndex, systemCardID, 1, element, variation, type, newCard));
			newCard.GetComponent<UI_Trial_Hand_Card>().position = 1;
		}
		else { 
			cards.Add(new HandCard(systemHandIndex, systemCardID, cards.Count + 1, element, variation, type, newCard));
			newCard.GetComponent<UI_Trial_Hand_Card>().position = cards.Count;
		}
		
		if (type == HandCard.Type.energy)
		{
			// Child 3 holds the face image (child 0) and card back (child 1). The element is cast
			// straight to Resource_Master.EnergyElement, so the two enums' values must line up.
			UpdateImageAsync(Resource_Master.Get_Energy_File((Resource_Master.EnergyElement)element, variation), newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>()); //in
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>()); //back
			newCard.GetComponent<UI_Trial_Hand_Card>().isSpell = false;
			newCard.GetComponent<UI_Trial_Hand_Card>().variation = variation;
		}
		else {
			UpdateImageAsync(Resource_Master.Get_Spell_File((Resource_Master.EnergyElement)element, variation), newCard.transform.GetChild(3).GetChild(0).GetComponent<Image>()); //in
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.spell), newCard.transform.GetChild(3).GetChild(1).GetComponent<Image>()); //back
			newCard.GetComponent<UI_Trial_Hand_Card>().isSpell = true;
			newCard.GetComponent<UI_Trial_Hand_Card>().variation = variation;
		}
		// This moves step by at most one. For example, at exactly 4 cards step rises to 1 and then
		// falls straight back to 0, while at 5 cards it stays at 1.
		if (cards.Count >= stepPoint[step])
		{
			step++;
		}
		if (step > 0 && cards.Count <= stepPoint[step -1])
		{
			step--;
		}
		currentSpacing = steps[step];
		currentCardMax = stepPoint[step];

		AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TrialCardElement_ShuffleEnd", 0, -1);

		//calculate the card's position
		Vector2 pos = newCard.GetComponent<RectTransform>().anchoredPosition;
		// A new card starts at its final x and 300 below the row, then tweens up; other cards
		// shift in Calculate_Card_x_Position.
		pos.x = -currentSpacing * (cards.Count - 1);
		pos.y = -300f;
		newCard.GetComponent<RectTransform>().anchoredPosition = pos;

		LeanTween.moveY(newCard.GetComponent<RectTransform>(), currentYPos, 0.5f).setEaseOutExpo();

		// Applies the focus last set by Set_Hand_Focus, so cards drawn later match the cards
		// already in hand.
		newCard.GetComponent<UI_Trial_Hand_Card>().SetFocused(currentFocusRule);
        Set_Button_Navigation();
		Calculate_Card_x_Position();
	}

	/// <summary>
	/// `position` is the 1-based hand slot. The counter check happens before the decrement, so the
	/// counter fades out when the hand drops to 14.
	/// </summary>
	public void Remove_Card(int position){
		// remove the value at index
		if (cardCount <= 15){
			LeanTween.cancel(cardCountText.gameObject);
			LeanTween.alphaCanvas(cardCountText.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
		}
			
		cardCount--;
		cardCountText.text = cardCount.ToString() + "/20";

		if (cards.Count == 0) { return; }

		HandCard cardToRemove = cards[position - 1];

		// Hands selection to a neighbour before the card is removed, while cards.Count still
		// includes it. Index position-2 is the card to its right, and index position is the card
		// to its left. With no neighbour, the selection is cleared.
		if (cardToRemove.cardInHand.GetComponent<UI_Trial_Hand_Card>().isSelected && cards.Count > 0)
		{
			if (cardToRemove.position - 2 >= 0)
			{
                cards[cardToRemove.position - 2].cardInHand.GetComponent<Button>().Select();
            }
			else if (cardToRemove.position < cards.Count)
			{
                cards[cardToRemove.position].cardInHand.GetComponent<Button>().Select();
            }
            else
            {
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		cards.Remove(cardToRemove);

		// Every card after the removed one moves down one slot. The entry is rebuilt because
		// HandCard is a struct, and the card component's position is kept in step with it.
		for (int i = position - 1; i < cards.Count; i++){
			//sync up each card's positions
			cards[i] = new HandCard(cards[i].systemHandIndex, cards[i].systemCardID, cards[i].position - 1, cards[i].element, cards[i].variationNumber, cards[i].type, cards[i].cardInHand);
			cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().position = cards[i].position;
		}
		Set_Button_Navigation();
		Calculate_Card_x_Position();
		AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TrialCardElement_ShuffleEnd", 0, -1);

		// The removed card slides down over 0.5 s and is destroyed only when that tween ends; the
		// local copy keeps the lambda pointing at the right object.
		LeanTween.moveY(cardToRemove.cardInHand.GetComponent<RectTransform>(), -300, 0.5f).setEaseOutExpo();
		GameObject cardObjectToDestroy = cardToRemove.cardInHand;
		LeanTween.delayedCall(0.5f, () => 
		{
			Destroy(cardObjectToDestroy);
		});
	}

	/// <summary>
	/// Re-runs the step adjustment and then tweens every card to -spacing × (position - 1). For
	/// example, 3 cards at spacing 300 land at 0, -300 and -600.
	/// </summary>
	public void Calculate_Card_x_Position(){
		if (cards.Count >= stepPoint[step]){
			step++;
		}
		if (step > 0 && cards.Count <= stepPoint[step - 1]){
			step--;
		}

		currentSpacing = steps[step];
		currentCardMax = stepPoint[step];

		for (int i = 0; i < cards.Count; i++){
			//-(300 * position) is the equation of moveX of the left position
			LeanTween.moveX(cards[i].cardInHand.GetComponent<RectTransform>(), -currentSpacing * (cards[i].position - 1), 0.5f).setEaseOutExpo();
		}
	}

	#region set all the card's button navigation
	/// <summary>
	/// Cards with higher positions lie further left, so Right goes to the previous active card and
	/// Left to the next one, wrapping around the ends.
	/// </summary>
	public void Set_Button_Navigation()
    {
		for (int i = 0; i < cards.Count; i++)
		{
			Navigation nav = new Navigation();
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnRight = cards[Get_Previous_Button_Navigation(i)].cardInHand.GetComponent<Button>();
			nav.selectOnLeft = cards[Get_Next_Button_Navigation(i)].cardInHand.GetComponent<Button>();
            cards[i].cardInHand.GetComponent<Button>().navigation = nav;
        }
    }

    /// <summary>
    /// Searches the cards of the hand for the next card that has an acceptable UIhandCard rule
    /// </summary>
    /// <param name="startIndex">The starting index of the Card </param>
    /// <returns>Returns the index of the first acceptable card or the same index of the input</returns>
    private int Get_Next_Button_Navigation(int startIndex)
    {
        bool foundReturnCard = false;
        for (int i = startIndex + 1; i < cards.Count; i++)
        {
            if (cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().GetActive())
            {
                foundReturnCard = true;
                return i;
            }
        }
        if (!foundReturnCard)
        {
            for (int i = 0; i <= startIndex; i++)
            {
                if (cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().GetActive())
                {
                    foundReturnCard = true;
                    return i;
                }
            }
        }
        return startIndex;
    }

    /// <summary>
    /// Searches the cards of the hand for the previous card that has an acceptable UIhandCard rule
    /// </summary>
    /// <param name="startIndex">The starting index of the Card</param>
    /// <returns>Returns the index of the first acceptable card or the same index of the input</returns>
    private int Get_Previous_Button_Navigation(int startIndex)
    {
        bool foundReturnCard = false;
        for (int i = startIndex - 1; i >= 0; i--)
        {
            if (cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().GetActive())
            {
                foundReturnCard = true;
                return i;
            }
        }
        if (!foundReturnCard)
        {
            for (int i = cards.Count-1; i >= startIndex; i--)
            {
                if (cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().GetActive())
                {
                    foundReturnCard = true;
                    return i;
                }
            }
        }
        return startIndex;
    }
	#endregion

	#region Trial_Bar
	/// <summary>
	/// Animated switch between sides; calling it with the side already shown does nothing.
	/// </summary>
	public void ChangeSide(bool isGod){
		if (isGod == this.isGod) { return; }

		this.isGod = isGod;

		LeanTween.cancel(transform.GetChild(1).gameObject);
		LeanTween.cancel(transform.GetChild(1).GetChild(0).gameObject);
		LeanTween.cancel(transform.GetChild(1).GetChild(1).gameObject);

		// Capturing the current color lets a switch made mid-animation continue from whatever
		// color is on screen.
		start_col = transform.GetChild(1).GetComponent<Image>().color;

		if (isGod){
			LeanTween.alphaCanvas(transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>(), 0, 1).setEaseOutExpo();
			LeanTween.alphaCanvas(transform.GetChild(1).GetChild(1).GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();
			ColorUtility.TryParseHtmlString("#FFC399", out end_col);
		} else {
			LeanTween.alphaCanvas(transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();
			LeanTween.alphaCanvas(transform.GetChild(1).GetChild(1).GetComponent<CanvasGroup>(), 0, 1).setEaseOutExpo();
			ColorUtility.TryParseHtmlString("#221326", out end_col);
		}
		// Tweens 0→1 over one second; UpdateSideBarColour lerps between start_col and end_col at
		// each value.
		LeanTween.value(transform.GetChild(1).gameObject, UpdateSideBarColour, 0f, 1f, 1f).setEaseOutExpo();
	}

	void UpdateSideBarColour(float value){
		transform.GetChild(1).GetComponent<Image>().color = Color.Lerp(start_col, end_col, value);
	}

	/// <summary>
	/// Instant version of ChangeSide. It also sets the audio parameter PlayerSide to 0 or 1, but
	/// cancels no running side-bar tweens.
	/// </summary>
	public void SetSide(bool isGod){
		this.isGod = isGod;

		Color tempColor;

		if (isGod){
			transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;
			transform.GetChild(1).GetChild(1).GetComponent<CanvasGroup>().alpha = 1;
			ColorUtility.TryParseHtmlString("#FFC399", out tempColor);
			transform.GetChild(1).GetComponent<Image>().color = tempColor;
            AudioControlSystem.ParameterTrigger("PlayerSide", 0);
		} else {
			transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().alpha = 1;
			transform.GetChild(1).GetChild(1).GetComponent<CanvasGroup>().alpha = 0;
			ColorUtility.TryParseHtmlString("#221326", out tempColor);
			transform.GetChild(1).GetComponent<Image>().color = tempColor;
			AudioControlSystem.ParameterTrigger("PlayerSide", 1);
		}
	}
	#endregion

	#region End Turn

	/// <summary>
	/// LeanTween id of the pending delayed end-turn show; -1 means none is pending.
	/// </summary>
	private int endTurnShow = -1;

	public void DisplayEndTurn(){
		// Cancelling the earlier delayed call means repeated calls restart the one-second delay
		// instead of stacking several shows.
		if (endTurnShow != -1)
		{
			LeanTween.cancel(endTurnShow);
			endTurnShow = -1;
		}
		endTurnShow = LeanTween.delayedCall(1f, () =>
		{
            transform.GetChild(4).GetChild(0).GetComponent<Button>().enabled = true;
            transform.GetChild(4).GetChild(0).GetComponent<Button>().interactable = true;

            LeanTween.cancel(transform.GetChild(4).gameObject);
			LeanTween.alphaCanvas(transform.GetChild(4).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
			gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "BUTTON_TURN_END", transform.GetChild(4).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
			// Room_GameType is looked up on first use and cached. Values 0 and 1 choose the
			// tooltip text, and any other value leaves the tooltip text as it was.
			if (Room_GameType == null) {
				Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
			}
			if (Room_GameType.value == 0) {
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TOOLTIP_TURN_SKIP", transform.GetChild(4).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>());
			} else if (Room_GameType.value == 1) {
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TOOLTIP_TAKEOVER_TURN_SKIP", transform.GetChild(4).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>());
			}
		}).id;
	}

    public void ShowTrialTooltip(){
		// Blocks the button for 0.5 s. The re-enable call is tied to the button object, so
		// cancelling that object also drops an earlier pending re-enable.
		transform.GetChild(4).GetChild(0).GetComponent<Button>().interactable = false;
        LeanTween.cancel(transform.GetChild(4).GetChild(0).gameObject);
        LeanTween.delayedCall(transform.GetChild(4).GetChild(0).gameObject, 0.5f, () => {
            transform.GetChild(4).GetChild(0).GetComponent<Button>().interactable = true;
        });

        LeanTween.cancel(transform.GetChild(4).GetChild(1).gameObject);
		LeanTween.alphaCanvas(transform.GetChild(4).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
	}
	public void HideTrialrialTooltip() {
        LeanTween.cancel(transform.GetChild(4).GetChild(1).gameObject);
        LeanTween.alphaCanvas(transform.GetChild(4).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }

    public void OnSkipClick()
    {
		AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_EndTurn", 0, -1);
    }

	public void HideEndTurn(){
		// Cancels a pending DisplayEndTurn so a delayed show cannot reappear after this hide.
		if (endTurnShow != -1)
		{
			LeanTween.cancel(endTurnShow);
			endTurnShow = -1;
		}

		transform.GetChild(4).GetChild(0).GetComponent<Button>().enabled = false;
        transform.GetChild(4).GetChild(0).GetComponent<Button>().interactable = false;
		
		LeanTween.cancel(transform.GetChild(4).gameObject);
		LeanTween.alphaCanvas(transform.GetChild(4).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
	}
	#endregion

	#region Card_Visibility

	void ShowCardVisibility() {
		// Input is switched on immediately, while the fade-in takes one second; hiding cuts input
		// first and fades out in 0.5 s.
		cardParent.GetComponent<CanvasGroup>().blocksRaycasts = true;
		cardParent.GetComponent<CanvasGroup>().interactable = true;

		LeanTween.cancel(cardParent);
		LeanTween.alphaCanvas(cardParent.GetComponent<CanvasGroup>(), 1, 1).setEaseOutExpo();
	}

	void HideCardVisibility()
    {
		cardParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
		cardParent.GetComponent<CanvasGroup>().interactable = false;

		LeanTween.cancel(cardParent);
		LeanTween.alphaCanvas(cardParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
	}

	#endregion
	public void Set_Hand_Focus(bool handFocused){
		// Stored so Add_Card can apply the same focus to cards added later.
		currentFocusRule = handFocused;
        for (int i = 0; i < cards.Count; i++)
        {
			cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetFocused(currentFocusRule);
        }
	}

	public void Update_Selection_Rule(selectionRule newRule)
    {
		currentSelectionRule = newRule;
		//update all of the selectability based on this
		Update_Selectable_Cards();

    }

	/// <summary>
	/// Calls Select_Anim again on each card whose anim_open is set, so open cards are refreshed
	/// after active states change.
	/// </summary>
	public void Update_Card_Tooltip(){
		for (int i = 0; i < cards.Count; i++)
		{
			UI_Trial_Hand_Card card = cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>();
            if (card.anim_open)
			{
				card.Select_Anim();
			}
		}
	}

	#region Variation Updates
	//this is for selecting certain cards in the hand that should be playable
	private void Update_Selectable_Cards(List<int> spellIDs, List<HandCard.Element> colors)
    {
		// A card is active if its card ID is listed, or if it is energy and its element is listed.
		// The result is also stored in cardPlayable, copied out and written back because HandCard
		// is a struct.
		bool active;
		for (int i = 0; i < cards.Count; i++)
		{
			active = false;
			if (spellIDs.Contains(cards[i].systemCardID))
			{
				active = true;
			}
			if (cards[i].type == HandCard.Type.energy && colors.Contains(cards[i].element))
			{
				active = true;
			}
			HandCard card = cards[i];
			card.cardPlayable = active;
			cards[i] = card;
            cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(active);
        }
		Update_Card_Tooltip();
	}
	//this is for checking if you pick a card to remove variations
	private void Update_Selectable_Cards(List<HandCard.Type> Types, List<HandCard.Element> colors, List<int> variation)
	{
		// Both checks require the card's type to be listed: a spell also needs its variation
		// listed, and an energy card its element.
		bool active = false;
		for (int i = 0; i < cards.Count; i++)
		{
			active = false;
			if (Types.Contains(cards[i].type) && cards[i].type == HandCard.Type.spell && variation.Contains(cards[i].variationNumber))
			{
				active = true;
			}
			if (Types.Contains(cards[i].type) && cards[i].type == HandCard.Type.energy && colors.Contains(cards[i].element) && cards[i].type == HandCard.Type.energy && colors.Contains(cards[i].element))
			{
				active = true;
			}
			cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(active);
        }
		Update_Card_Tooltip();
	}
	//this is for selecting android cards and such and a few other things
	private void Update_Selectable_Cards(List<HandCard.Type> Types, List<HandCard.Element> colors, bool spellsIgnoreColor)
	{
        Debug.Log(cards[0].systemHandIndex);
        // Type membership sets the first result. The color check then replaces it for every card
        // except spells when spellsIgnoreColor is true, so a card of an unlisted type still
        // becomes active if its color is listed.
        bool active = true;
		for (int i = 0; i < cards.Count; i++)
		{
			if (Types.Contains(cards[i].type))
			{
				active = true;
			}
			else
			{
				active = false;
			}
            if (!(cards[i].type == HandCard.Type.spell & spellsIgnoreColor))
            {
                if (colors.Contains(cards[i].element))
                {
                    active = true;
                }
                else
                {
                    active = false;
                }
            }
            cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(active);
		}
        Update_Card_Tooltip();
    }
	/// <summary>
	/// Applies currentSelectionRule to every card's active state. Unlike the ID/color overload, it
	/// leaves cardPlayable unchanged.
	/// </summary>
	private void Update_Selectable_Cards()
	{
		for (int i = 0; i < cards.Count; i++)
        {
			switch (currentSelectionRule)
			{
				case selectionRule.none:
					cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
					break;
				case selectionRule.energy:
					if (cards[i].type == HandCard.Type.energy)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.energy_spell:
					cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
					break;
				case selectionRule.spell:
					if (cards[i].type == HandCard.Type.spell)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_blue:
					if (cards[i].element == HandCard.Element.blue)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_red:
					if (cards[i].element == HandCard.Element.red)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_green:
					if (cards[i].element == HandCard.Element.green)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_yellow:
					if (cards[i].element == HandCard.Element.yellow)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_not_blue:
					if (cards[i].element != HandCard.Element.blue)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_not_red:
					if (cards[i].element != HandCard.Element.red)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_not_green:
					if (cards[i].element != HandCard.Element.green)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.element_not_yellow:
					if (cards[i].element != HandCard.Element.yellow)
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
                    }
					else
					{
                        cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(false);
                    }
					break;
				case selectionRule.all:
					cards[i].cardInHand.GetComponent<UI_Trial_Hand_Card>().SetActive(true);
					break;
				default: break;
            }
		}
		Update_Card_Tooltip();
    }
    #endregion

    private async void UpdateImageAsync(string sprite, Image img){
		// Uses the shared cache only when trial caching is on and the key exists. Otherwise it
		// loads the sprite asynchronously, and the caller does not wait for it.
		if (Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite)){
			img.sprite = Resource_Master.imageCache[sprite];
		} else {
			Task<Sprite> task = Resource_Master.Get_Graphic(sprite);
			// An image with no sprite yet is shown black while loading. Once loaded, the tint
			// always tweens from black to white over 0.1 s.
			if (img.sprite == null){
				img.color = Color.black;
			}
			img.sprite = await task;
			LeanTween.value(img.gameObject, 0f, 1f, .1f).setOnUpdate((float val) =>
			{
				img.color = Color.Lerp(Color.black, Color.white, val);
			}).setEaseOutExpo();
		}
	}

	#region UI_Radial_Trial
	public static UI_Trial_Hand me;

    /// <summary>
    /// Endpoints of the side-bar color tween, set in ChangeSide and read by UpdateSideBarColour.
    /// </summary>
    private Color start_col, end_col;

    #endregion

    private void OnDestroy()
    {
		// Matches the subscriptions made in Start, so the events no longer call into this
		// destroyed object.
		EventManager.StopListening("HideHandMulligan", HideCardVisibility);
		EventManager.StopListening("ShowHandMulligan", ShowCardVisibility);
	}
}
