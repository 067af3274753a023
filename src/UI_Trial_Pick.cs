/*
 * Runs a modal pick panel. Each Show_Menu overload sets the title and picksLeft, then activates
 * and initializes one PlayerGroup child per player id and hero, or one elementParent child per
 * element. Start_Menu then animates the panel in and builds explicit button navigation.
 * PerformFunction lowers picksLeft, refreshes the counters, and at exactly zero disables the
 * buttons and calls Close_Menu, which fades out and fires onEnd half a second later. PlayerIDs,
 * heroList and picksLeft are shared state: the disabling, navigation and distribution loops all
 * walk the first PlayerIDs.Count + heroList.Count children of PlayerGroup.
 */
using FMOD.Studio;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class UI_Trial_Pick : MonoBehaviour
{
	/// <summary>
	/// The element overloads of Show_Menu map red, green, blue and yellow to elementParent children
	/// 0 to 3. The none value matches no branch, so it gets no button.
	/// </summary>
	public enum elements
	{
		none,
		red,
		yellow,
		blue,
		green
	}

	/// <summary>
	/// Handed to each button's Pick_Init and passed back into PerformFunction. For the element
	/// type, PerformFunction skips the highlight switch and goes straight to the counter update.
	/// </summary>
	public enum selectionType
	{
		player,
		hero,
		element
	}

	/// <summary>
	/// Start_Menu animates this root in from alpha 0 and scale 1.1, and Close_Menu animates it back
	/// out. Each call reads its CanvasGroup and RectTransform.
	/// </summary>
	[SerializeField]
	private GameObject AnimationParent;

	[SerializeField]
	private GameObject Background;

	[SerializeField]
	private TextMeshProUGUI CardCount;

	[SerializeField]
	private GameObject SpellParent;

	/// <summary>
	/// Holds the pick buttons in index order, with players in the first children and heroes right
	/// after them. Vertical navigation treats it as rows of seven, and the code moves it to y 50
	/// when seven or fewer buttons are shown.
	/// </summary>
	[SerializeField]
	private GameObject PlayerGroup;

	[SerializeField]
	private TextMeshProUGUI title;

	[SerializeField]
	private TextMeshProUGUI tooltip;

	/// <summary>
	/// Its first child receives the localized instruction picked in Set_Text. Set_Text hides the
	/// whole group for the nothing function or a none highlight.
	/// </summary>
	[SerializeField]
	private GameObject cardLeftGroup;

	/// <summary>
	/// cardImageGroup, energyImageGroup and selectImageGroup each show picksLeft in their first
	/// child. Set_Text activates the one that fits the highlight, while PerformFunction updates and
	/// pulses all three.
	/// </summary>
	[SerializeField]
	private GameObject cardImageGroup;

	[SerializeField]
	private GameObject energyImageGroup;

	[SerializeField]
	private GameObject selectImageGroup;

	[SerializeField]
	private GameObject elementParent;

	/// <summary>
	/// CheckSide fades this group to full opacity when any entry counts as light: a player without
	/// _Dark_DO_NOT_USE, or a hero in the LightHeros list. mukakiGraphicParent does the same for
	/// the other entries.
	/// </summary>
	[SerializeField]
	private GameObject makariHariGraphicParent;

	[SerializeField]
	private GameObject mukakiGraphicParent;

	/// <summary>
	/// Numeric player ids for the buttons now shown, in child order. Its count plus heroList's
	/// count decides how many PlayerGroup children the loops visit, so both must describe the
	/// current buttons.
	/// </summary>
	public List<int> PlayerIDs = new List<int>();

	/// <summary>
	/// Hero values for the buttons placed after the players. Some overloads replace it and others
	/// leave it as the previous call set it.
	/// </summary>
	public List<MainMenuHeroScoll.Heroes> heroList = new List<MainMenuHeroScoll.Heroes>();

	/// <summary>
	/// Assigned only by the element overloads. Set_Text reads it to choose its element branch
	/// before looking at the function.
	/// </summary>
	private UI_Trial_Pick.selectionType selectable;

	/// <summary>
	/// Picks still allowed. Each Show_Menu sets it, PerformFunction lowers it by one per call, and
	/// the counter texts display it. Only an exact value of 0 after a decrement closes the menu.
	/// </summary>
	public int picksLeft;

	/// <summary>
	/// Fired by Close_Menu after the fade-out. The public overloads remove every listener and add
	/// their own doneAction, so only the latest caller is notified.
	/// </summary>
	public UnityEvent onEnd;

	private void Start()
	{
		// Fills the tooltip text once at startup with the CONFIRM_PCONSOLE entry of the TrialText
		// table, via the Text_Resrouces component on this object.
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "CONFIRM_PCONSOLE", tooltip, false);
	}

	private void Show_Menu(List<int> PlayerIDs, string tooltipRef, int numberToPick, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function)
	{
		// The caller's list reference is stored, not copied, so later changes by the caller change
		// what the navigation and disabling loops walk.
		this.PlayerIDs = PlayerIDs;
		picksLeft = numberToPick;
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		// Seven or fewer buttons raise the group to y 50. Larger counts keep the group where it
		// already is.
		if (PlayerIDs.Count <= 7)
		{
			PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 50, 0);
		}
		for (int i = 0; i < PlayerIDs.Count; i++)
		{
			// Child i must exist in PlayerGroup, so the list cannot be longer than the group's
			// child count.
			PlayerGroup.transform.GetChild (i).gameObject.SetActive (true);
			bool flag = true;
			PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.player, PlayerIDs[i], MainMenuHeroScoll.Heroes.base_mukaki, flag, PlayerIDs.Count, highlightType, function, this);
		}
		// Set_Text reads picksLeft, so it runs after the assignment above. Start_Menu comes last
		// because its navigation pass checks which buttons are active.
		Set_Text(highlightType, function);
		Start_Menu();
	}

	public void Show_Menu(List<PlayerInfo> Players, string tooltipRef, int numberToPick, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function, UnityAction doneAction, UnityAction<int> clickAction)
	{
		// A fresh list is built here, so ids from an earlier menu are dropped. heroList is not
		// touched.
		this.PlayerIDs = new List<int>();
		foreach (PlayerInfo playerInfo in Players)
		{
			UnityEngine.Debug.Log("adding to list: " + playerInfo.id);
			// Ids arrive as strings and are parsed with a fixed en-US culture, so the result does
			// not depend on the device locale. A non-numeric id makes int.Parse throw before any
			// button is set up.
			this.PlayerIDs.Add(int.Parse(playerInfo.id, new CultureInfo("en-US")));
		}
		picksLeft = numberToPick;
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		if (PlayerIDs.Count <= 7)
		{
			PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 50, 0);
		}
		for (int i = 0; i < this.PlayerIDs.Count; i++)
		{
			// These per-iteration copies give each click delegate its own index and id. For
			// example, the button at child 2 calls clickAction with PlayerIDs[2], not with the
			// last id in the loop.
			int playersID = i;
			int ID = this.PlayerIDs[i];
			PlayerGroup.transform.GetChild (i).gameObject.SetActive (true);
			// A player counts as light unless _Dark_DO_NOT_USE is set. CheckSide applies the same
			// test when choosing which side graphic to fade in.
			bool flag = !Players[i]._Dark_DO_NOT_USE;
			UnityEngine.Debug.Log(i.ToString() + " out of " + PlayerIDs.Count.ToString());
			PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.player, Players[playersID], null, flag, PlayerIDs.Count, highlightType, function, this, delegate ()
			{
				clickAction(ID);
			});
		}
		Set_Text(highlightType, function);
		// Old listeners are removed first so that a doneAction from an earlier menu does not fire
		// when this one closes.
		onEnd.RemoveAllListeners();
		onEnd.AddListener(doneAction);
		CheckSide(Players, null);
		Start_Menu();
		Debug.Log ("player list at end of start is: " + PlayerIDs.Count);
	}

	private void Show_Menu(List<MainMenuHeroScoll.Heroes> heroList, string tooltipRef, int numberToPick, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function)
	{
		this.heroList = heroList;
		picksLeft = numberToPick;
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		if (heroList.Count <= 7)
		{
			PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 50, 0);
		}
		for (int i = 0; i < heroList.Count; i++)
		{
			PlayerGroup.transform.GetChild (i).gameObject.SetActive (true);
			bool flag = true;
			PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.hero, -1, heroList[i], flag, heroList.Count, highlightType, function, this);
		}
		Set_Text(highlightType, function);
		Start_Menu();
	}

	public void Show_Menu(List<UI_Mat_Card> heroList, string tooltipRef, int numberToPick, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function, UnityAction doneAction, UnityAction<int> clickAction)
	{
		// Only the hero values go into heroList. The buttons themselves receive the full
		// UI_Mat_Card objects.
		List<MainMenuHeroScoll.Heroes> list = new List<MainMenuHeroScoll.Heroes>();
		foreach (UI_Mat_Card ui_Mat_Card in heroList)
		{
			list.Add(ui_Mat_Card.hero);
		}
		this.heroList = list;
		picksLeft = numberToPick;
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		if (heroList.Count <= 7)
		{
			PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 50, 0);
		}
		for (int j = 0; j < heroList.Count; j++)
		{
			// The hero number is copied per iteration so each button's delegate reports its own
			// hero to clickAction.
			int heroId = (int)heroList[j].hero;
			PlayerGroup.transform.GetChild (j).gameObject.SetActive (true);
			bool lightSideBool = false;
			// A hero is light when its int value is in the LightHeros list from the data library.
			// Any other hero is passed as false.
			if (System_Scriptable_Data_Library.instance.Get_Int_List("LightHeros").value.Contains((int)heroList[j].hero))
			{
				lightSideBool = true;
			}
			PlayerGroup.transform.GetChild(j).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.hero, null, heroList[j], lightSideBool, heroList.Count, highlightType, function, this, delegate ()
			{
				clickAction(heroId);
			});
		}
		Set_Text(highlightType, function);
		onEnd.RemoveAllListeners();
		onEnd.AddListener(doneAction);
		CheckSide(null, heroList);
		Start_Menu();
	}

	private void Show_Menu(List<int> PlayerIDs, List<MainMenuHeroScoll.Heroes> heroList, string tooltipRef, int numberToPick, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function)
	{
		// Both lists are stored by reference, and players are laid out before heroes.
		this.heroList = heroList;
		this.PlayerIDs = PlayerIDs;
		picksLeft = numberToPick;
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		// Players and heroes share one strip. A total of up to 7 raises the group, 8 to 14 keeps
		// its position, and more than 14 closes the menu at once. For example, 10 players plus 5
		// heroes gives 15.
		if (heroList.Count + PlayerIDs.Count <= 7)
		{
			PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 50, 0);
		}
		else if (heroList.Count + PlayerIDs.Count > 14)
		{
			Debug.LogError("Pick menu can't take this many heroes + players. Closing");
			// Emptying both lists before Close_Menu makes its Disable_Buttons pass visit zero
			// children.
			this.heroList = new List<MainMenuHeroScoll.Heroes>();
			this.PlayerIDs = new List<int>();
			Close_Menu();
			return;
		}
		for (int i = 0; i < PlayerIDs.Count; i++)
		{
			PlayerGroup.transform.GetChild (i).gameObject.SetActive (true);
			bool flag = true;
			PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.player, PlayerIDs[i], MainMenuHeroScoll.Heroes.base_mukaki, flag, PlayerIDs.Count + heroList.Count, highlightType, function, this);
		}
		for (int j = 0; j < heroList.Count; j++)
		{
			// Heroes start right after the players. With 3 players, hero 0 uses child 3 and hero 1
			// uses child 4.
			PlayerGroup.transform.GetChild (j + PlayerIDs.Count).gameObject.SetActive (true);
			bool lightsideBool = true;
			PlayerGroup.transform.GetChild(j + PlayerIDs.Count).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.hero, -1, heroList[j], lightsideBool, PlayerIDs.Count + heroList.Count, highlightType, function, this);
		}
		Set_Text(highlightType, function);
		Start_Menu();
	}

	public void Show_Menu(List<PlayerInfo> Players, List<UI_Mat_Card> heroes, string tooltipRef, int numberToPick, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function, UnityAction doneAction, UnityAction<Tuple<string, int>> clickAction)
	{
		UnityEngine.Debug.Log("start show");
		this.heroList = new List<MainMenuHeroScoll.Heroes>();
		this.PlayerIDs = new List<int>();
		foreach (PlayerInfo playerInfo in Players)
		{
			// Same en-US parsing as the player-only overload. A non-numeric id throws before the
			// lists are complete.
			this.PlayerIDs.Add(int.Parse(playerInfo.id, new CultureInfo("en-US")));
		}
		foreach (UI_Mat_Card ui_Mat_Card in heroes)
		{
			this.heroList.Add(ui_Mat_Card.hero);
		}
		picksLeft = numberToPick;
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		if (heroList.Count + this.PlayerIDs.Count <= 7)
		{
			PlayerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 50, 0);
		}
		else if (heroList.Count + this.PlayerIDs.Count > 14)
		{
			Debug.LogError("Pick menu can't take this many heroes + players. Closing");
			this.heroList.Clear();
			this.PlayerIDs.Clear();
			Close_Menu();
			return;
		}
		for (int i = 0; i < this.PlayerIDs.Count; i++)
		{
			int playerID = this.PlayerIDs[i];
			PlayerGroup.transform.GetChild (i).gameObject.SetActive (true);
			bool flag = !Players[i]._Dark_DO_NOT_USE;
			// Player clicks report the id as text with -1 as the hero, and hero clicks below
			// report null with the hero number. The callback can tell which kind was clicked by
			// which half is set.
			Tuple<string, int> result = new Tuple<string, int>(playerID.ToString(), -1);
			PlayerGroup.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.player, Players[i], null, flag, this.PlayerIDs.Count + heroList.Count, highlightType, function, this, delegate ()
			{
				clickAction(result);
			});
		}
		for (int j = 0; j < this.heroList.Count; j++)
		{
			int heroId = (int)this.heroList[j];
			PlayerGroup.transform.GetChild (j + this.PlayerIDs.Count).gameObject.SetActive (true);
			// This overload takes the light hero list from Deck_System.me, while the hero-only
			// overload and CheckSide read LightHeros from the data library.
			bool lightsideBool = Deck_System.me.lightHeros.value.Contains((int)heroes[j].hero);
			Tuple<string, int> result = new Tuple<string, int>(null, heroId);
			PlayerGroup.transform.GetChild(j + this.PlayerIDs.Count).GetComponent<UI_Trial_Distribute_Cards_Button>().Pick_Init(UI_Trial_Pick.selectionType.hero, null, heroes[j], lightsideBool, this.PlayerIDs.Count + heroList.Count, highlightType, function, this, delegate ()
			{
				clickAction(result);
			});
		}
		Set_Text(highlightType, function);
		onEnd.RemoveAllListeners();
		onEnd.AddListener(doneAction);
		// CheckSide receives the original PlayerInfo and UI_Mat_Card lists, not the derived ids
		// and hero values.
		CheckSide(Players, heroes);
		Start_Menu();
	}

	public void Show_Menu(UI_Trial_Pick.elements[] elementsToDisplay, int numberOfPicks, string tooltipRef)
	{
		picksLeft = numberOfPicks;
		this.selectable = UI_Trial_Pick.selectionType.element;
		PlayerGroup.SetActive (false);
		elementParent.SetActive (true);
		// Each element has a fixed child: red 0, green 1, blue 2, yellow 3. A repeated element
		// just initializes the same child again.
		foreach (UI_Trial_Pick.elements elements in elementsToDisplay)
		{
			if (elements != elements.red)
			{
				if (elements != elements.green)
				{
					if (elements != elements.blue)
					{
						if (elements == elements.yellow)
						{
							elementParent.transform.GetChild (3).gameObject.SetActive (true);
							elementParent.transform.GetChild(3).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this);
						}
					}
					else
					{
						elementParent.transform.GetChild (2).gameObject.SetActive (true);
						elementParent.transform.GetChild(2).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this);
					}
				}
				else
				{
					elementParent.transform.GetChild (1).gameObject.SetActive (true);
					elementParent.transform.GetChild(1).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this);
				}
			}
			else
			{
				elementParent.transform.GetChild (0).gameObject.SetActive (true);
				elementParent.transform.GetChild(0).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this);
			}
		}
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		// Because selectable is element here, Set_Text only fills the select counter and the
		// ELEMENT_PICKS_LEFT instruction, whatever arguments it gets.
		Set_Text(UI_Trial_Distribute_Cards_Button.highlightType.none, UI_Trial_Distribute_Cards_Button.selectionFunction.nothing);
		Start_Menu();
	}

	public void Show_Menu(UI_Trial_Pick.elements[] elementsToDisplay, int numberOfPicks, string tooltipRef, UnityAction doneAction, UnityAction<int> clickAction)
	{
		picksLeft = numberOfPicks;
		this.selectable = UI_Trial_Pick.selectionType.element;
		PlayerGroup.SetActive (false);
		elementParent.SetActive (true);
		// Same child layout as the overload above, but the click codes follow another order: red
		// 1, yellow 2, blue 3, green 4.
		foreach (UI_Trial_Pick.elements elements in elementsToDisplay)
		{
			if (elements != elements.red)
			{
				if (elements != elements.green)
				{
					if (elements != elements.blue)
					{
						if (elements == elements.yellow)
						{
							elementParent.transform.GetChild (3).gameObject.SetActive (true);
							elementParent.transform.GetChild (3).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this, delegate ()
							{
								clickAction(2);
							});
						}
					}
					else
					{
						elementParent.transform.GetChild (2).gameObject.SetActive (true);
						elementParent.transform.GetChild(2).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this, delegate ()
						{
							clickAction(3);
						});
					}
				}
				else
				{
					elementParent.transform.GetChild (1).gameObject.SetActive (true);
					elementParent.transform.GetChild (1).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this, delegate ()
					{
						clickAction(4);
					});
				}
			}
			else
			{
				elementParent.transform.GetChild (0).gameObject.SetActive (true);
				elementParent.transform.GetChild(0).GetComponent<UI_Trial_Pick_Element_Button>().Init(elements, this, delegate ()
				{
					clickAction(1);
				});
			}
		}
		gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", tooltipRef, title, false);
		Set_Text(UI_Trial_Distribute_Cards_Button.highlightType.none, UI_Trial_Distribute_Cards_Button.selectionFunction.nothing);
		onEnd.RemoveAllListeners();
		onEnd.AddListener(doneAction);
		Start_Menu();
	}

	/// <summary>
	/// flag records that at least one light entry was seen and flag2 that at least one other entry
	/// was seen. A null list is simply skipped, so callers pass null for the kind they do not show.
	/// </summary>
	private void CheckSide(List<PlayerInfo> Players, List<UI_Mat_Card> heroes)
	{
		bool flag = false;
		bool flag2 = false;
		if (Players != null)
		{
			foreach (PlayerInfo playerInfo in Players)
			{
				if (playerInfo._Dark_DO_NOT_USE)
				{
					flag2 = true;
				}
				else
				{
					flag = true;
				}
			}
		}
		if (heroes != null)
		{
			IntList_Reference heroString = System_Scriptable_Data_Library.instance.Get_Int_List("LightHeros");
			foreach (UI_Mat_Card ui_Mat_Card in heroes)
			{
				if (heroString.value.Contains((int)ui_Mat_Card.hero))
				{
					flag = true;
				}
				else
				{
					flag2 = true;
				}
			}
		}
		// When both kinds appear, both graphics fade in over 3 seconds; for example, one dark
		// player and one light hero set both flags. Nothing here fades either graphic back out.
		if (flag)
		{
			LeanTween.alphaCanvas(makariHariGraphicParent.GetComponent<CanvasGroup> (), 1f, 3f).setEaseOutExpo();
		}
		if (flag2)
		{
			LeanTween.alphaCanvas(mukakiGraphicParent.GetComponent<CanvasGroup> (), 1f, 3f).setEaseOutExpo();
		}
	}

	/// <summary>
	/// Plays the appear sound and resets the panel to its start state before tweening it into view.
	/// </summary>
	private void Start_Menu()
	{
		AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
		// Running tweens are cancelled first, so a close animation still in progress does not
		// fight the opening one when the menu reopens quickly.
		LeanTween.cancel(AnimationParent, false);
		LeanTween.cancel(Background, false);
		// The start values are set explicitly, so every opening animates from transparent at 110
		// percent scale to opaque at normal size.
		AnimationParent.GetComponent<CanvasGroup>().alpha = 0f;
		AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
		LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
		LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
		// The background slides to the origin and rotates back to 0 on X. Whatever offset or tilt
		// it had before is the starting point of this animation.
		LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
		LeanTween.rotateX(Background, 0f, 1f).setEaseOutExpo();
		// Navigation is built last because it depends on which buttons Pick_Init has already made
		// active.
		Set_Button_Navigation();
	}

	public void Set_Text(UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function)
	{
		if (this.selectable == UI_Trial_Pick.selectionType.element)
		{
			this.selectImageGroup.SetActive(true);
			this.selectImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
			// Element menus show the select counter and the ELEMENT_PICKS_LEFT instruction, then
			// return without changing cardLeftGroup's active state.
			gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ELEMENT_PICKS_LEFT", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
			return;
		}
		// The counter follows the highlight: energy uses energyImageGroup, card uses
		// cardImageGroup, and both uses selectImageGroup. The instruction key pairs that highlight
		// with giving or taking, or TRIAL_SELECT for select.
		switch (function)
		{
		case UI_Trial_Distribute_Cards_Button.selectionFunction.addition:
			this.cardLeftGroup.SetActive(true);
			switch (highlightType)
			{
			case UI_Trial_Distribute_Cards_Button.highlightType.energy:
				this.energyImageGroup.SetActive(true);
				this.energyImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ENERGY_GIVE", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
				break;
			case UI_Trial_Distribute_Cards_Button.highlightType.card:
				this.cardImageGroup.SetActive(true);
				this.cardImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "CARD_GIVE", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
				break;
			case UI_Trial_Distribute_Cards_Button.highlightType.both:
				this.selectImageGroup.SetActive(true);
				this.selectImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "CARD_ENERGY_GIVE", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
				return;
			default:
				break;
			}
			break;
		case UI_Trial_Distribute_Cards_Button.selectionFunction.subtraction:
			this.cardLeftGroup.SetActive(true);
			switch (highlightType)
			{
			case UI_Trial_Distribute_Cards_Button.highlightType.energy:
				this.energyImageGroup.SetActive(true);
				this.energyImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ENERGY_TAKE", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
				return;
			case UI_Trial_Distribute_Cards_Button.highlightType.card:
				this.cardImageGroup.SetActive(true);
				this.cardImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "CARD_TAKE", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
				return;
			case UI_Trial_Distribute_Cards_Button.highlightType.both:
				this.selectImageGroup.SetActive(true);
				this.selectImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
				gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "CARD_ENERGY_SUBTRACT", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
				break;
			default:
				break;
			}
			break;
		case UI_Trial_Distribute_Cards_Button.selectionFunction.nothing:
			this.cardLeftGroup.SetActive(false);
			break;
		case UI_Trial_Distribute_Cards_Button.selectionFunction.select:
			this.cardLeftGroup.SetActive(true);
			this.selectImageGroup.SetActive(true);
			this.selectImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
			gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TRIAL_SELECT", this.cardLeftGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
			break;
		default:
			break;
		}
		// A none highlight hides the instruction even if an addition, subtraction or select branch
		// above turned it on. The branches that return early never have a none highlight, so
		// skipping this check there changes nothing.
		if (highlightType == UI_Trial_Distribute_Cards_Button.highlightType.none)
		{
			this.cardLeftGroup.SetActive(false);
		}
	}

	public void Disable_Buttons()
	{
		// Each button is shut off three ways: not interactable, Button component disabled, and its
		// own SetActive(false). The last one also makes the navigation helpers treat it as
		// inactive.
		for (int i = 0; i < this.PlayerIDs.Count + this.heroList.Count; i++)
		{
			PlayerGroup.transform.GetChild (i).GetComponent<Button> ().interactable = false;
			PlayerGroup.transform.GetChild (i).GetComponent<Button> ().enabled = false;
			PlayerGroup.transform.GetChild (i).GetComponent<UI_Trial_Distribute_Cards_Button> ().SetActive (false);
		}
	}

	public void PerformFunction(int playerID, MainMenuHeroScoll.Heroes hero, UI_Trial_Distribute_Cards_Button.highlightType highlightType, UI_Trial_Distribute_Cards_Button.selectionFunction function, UI_Trial_Pick.selectionType type)
	{
		UI_Trial_Pick.selectionType selectionType = type;
		if (selectionType != UI_Trial_Pick.selectionType.element)
		{
			switch (highlightType)
			{
			case UI_Trial_Distribute_Cards_Button.highlightType.card:
				switch (function)
				{
				case UI_Trial_Distribute_Cards_Button.selectionFunction.addition:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.subtraction:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.nothing:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.select:
					break;
				default:
					break;
				}
				break;
			case UI_Trial_Distribute_Cards_Button.highlightType.energy:
				switch (function)
				{
				case UI_Trial_Distribute_Cards_Button.selectionFunction.addition:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.subtraction:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.nothing:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.select:
					break;
				default:
					break;
				}
				break;
			case UI_Trial_Distribute_Cards_Button.highlightType.both:
				switch (function)
				{
				case UI_Trial_Distribute_Cards_Button.selectionFunction.addition:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.subtraction:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.nothing:
					break;
				case UI_Trial_Distribute_Cards_Button.selectionFunction.select:
					break;
				default:
					break;
				}
				break;
			case UI_Trial_Distribute_Cards_Button.highlightType.none:
				break;
			default:
				break;
			}
		}
		// For example, with picksLeft at 2, one call leaves 1 on all three counters, and a second
		// call reaches 0, disables the buttons and closes. A call made at 0 goes to -1 and does
		// not close.
		this.picksLeft--;
		// Each counter's tween is cancelled before a new pulse to 110 percent and back, 0.25 s
		// each way, so rapid picks restart the pulse instead of stacking scales.
		LeanTween.cancel(this.cardImageGroup.gameObject, false);
		LeanTween.scale(this.cardImageGroup.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutQuad().setOnComplete(delegate ()
		{
			LeanTween.scale(this.cardImageGroup.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
		});
		LeanTween.cancel(this.energyImageGroup.gameObject, false);
		LeanTween.scale(this.energyImageGroup.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutQuad().setOnComplete(delegate ()
		{
			LeanTween.scale(this.energyImageGroup.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
		});
		LeanTween.cancel(this.selectImageGroup.gameObject, false);
		LeanTween.scale(this.selectImageGroup.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.25f).setEaseOutQuad().setOnComplete(delegate ()
		{
			LeanTween.scale(this.selectImageGroup.GetComponent<RectTransform>(), Vector3.one, 0.25f).setEaseOutQuad();
		});
		// All three counters are updated, not only the visible one, so whichever group Set_Text
		// activated shows the new count.
		this.cardImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
		this.energyImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
		this.selectImageGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = this.picksLeft.ToString();
		AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_EnergyDistribute", 0, -1, STOP_MODE.ALLOWFADEOUT);
		if (this.picksLeft == 0)
		{
			this.Disable_Buttons();
			this.Close_Menu();
		}
	}

	private void Distribute_Rest()
	{
		// The buttons are disabled before the automatic clicks so the user cannot pick while the
		// remaining picks are handed out.
		this.Disable_Buttons();
		for (int i = 0; i < this.PlayerIDs.Count + this.heroList.Count; i++)
		{
			// Nothing in this loop changes picksLeft itself, so the loop ends only when the
			// OnClick calls bring it to 0 or below. With no buttons in the lists, the loop never
			// runs.
			if (this.picksLeft <= 0)
			{
				break;
			}
			PlayerGroup.transform.GetChild (i).GetComponent<UI_Trial_Distribute_Cards_Button> ().OnClick ();
			if (i + 1 == this.PlayerIDs.Count + this.heroList.Count)
			{
				// Setting i to -1 makes the increment restart at child 0, so clicks cycle through
				// the buttons. For example, with 3 buttons and 5 picks left, children 0, 1, 2, 0,
				// 1 are clicked if each click lowers picksLeft by one.
				i = -1;
			}
		}
	}

	public void Close_Menu()
	{
		AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1", 0, -1, STOP_MODE.ALLOWFADEOUT);
		Disable_Buttons ();
		LeanTween.cancel(AnimationParent, false);
		// Input is blocked immediately, before the fade-out finishes.
		this.AnimationParent.GetComponent<CanvasGroup>().interactable = false;
		this.AnimationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
		LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
		LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
		// The 0.5 s delay matches the fade length, so onEnd listeners run once the panel is fully
		// transparent.
		LeanTween.delayedCall(gameObject, 0.5f, delegate ()
		{
			onEnd.Invoke();
		});
	}

	public void Set_Button_Navigation()
	{
		// Every child in use gets explicit links, so navigation ignores automatic layout-based
		// neighbours.
		for (int i = 0; i < this.PlayerIDs.Count + this.heroList.Count; i++)
		{
            var rightbutton = PlayerGroup.transform.GetChild (this.Get_Next_Button_Navigation (i)).GetComponent<Button> ();
            var leftbutton = PlayerGroup.transform.GetChild (this.Get_Previous_Button_Navigation (i)).GetComponent<Button>();
            var updown = PlayerGroup.transform.GetChild (this.Get_Vertical_Navigation (i)).GetComponent<Button> ();

            // Up and down both go to the button seven children away, since the strip holds at most
            // two rows of seven.
            PlayerGroup.transform.GetChild (i).GetComponent<Button> ().navigation = new UnityEngine.UI.Navigation () {
				mode = Navigation.Mode.Explicit,
                selectOnRight = rightbutton,
                selectOnLeft = leftbutton,
                selectOnUp = updown,
                selectOnDown = updown
            };
		}
	}

	/// <summary>
	/// Returns the first active child after startIndex, wrapping around to search from 0 up to
	/// startIndex. For example, with 5 buttons and start 4, it returns child 0 if that one is
	/// active. If none is active, it returns startIndex.
	/// </summary>
	private int Get_Next_Button_Navigation(int startIndex)
	{
		bool flag = false;
		for (int i = startIndex + 1; i < this.PlayerIDs.Count + this.heroList.Count; i++)
		{
			if (PlayerGroup.transform.GetChild (i).GetComponent<UI_Trial_Distribute_Cards_Button> ().GetActive ())
			{
				flag = true;
				return i;
			}
		}
		if (!flag)
		{
			for (int j = 0; j <= startIndex; j++)
			{
				if (PlayerGroup.transform.GetChild (j).GetComponent<UI_Trial_Distribute_Cards_Button> ().GetActive ())
				{
					flag = true;
					return j;
				}
			}
		}
		return startIndex;
	}

	/// <summary>
	/// Returns the nearest active child below startIndex, or else wraps to search from the last
	/// child down to startIndex. For example, with 5 buttons and start 0, it returns child 4 if
	/// active. If none is active, it returns startIndex.
	/// </summary>
	private int Get_Previous_Button_Navigation(int startIndex)
	{
		bool flag = false;
		for (int i = startIndex - 1; i >= 0; i--)
		{
			if (PlayerGroup.transform.GetChild (i).GetComponent<UI_Trial_Distribute_Cards_Button> ().GetActive ())
			{
				flag = true;
				return i;
			}
		}
		if (!flag)
		{
			for (int j = this.PlayerIDs.Count + this.heroList.Count - 1; j >= startIndex; j--)
			{
				if (PlayerGroup.transform.GetChild (j).GetComponent<UI_Trial_Distribute_Cards_Button> ().GetActive ())
				{
					flag = true;
					return j;
				}
			}
		}
		return startIndex;
	}

	private int Get_Vertical_Navigation(int startIndex)
	{
		// An index below 7 looks at child index+7, and any other index looks at index-7. For
		// example, 3 goes to 10 and 10 goes to 3 when the target is active, otherwise the button
		// links to itself. PlayerGroup must have child index+7 even when fewer buttons are in use.
		if (startIndex < 7)
		{
			if (PlayerGroup.transform.GetChild (startIndex + 7).GetComponent<UI_Trial_Distribute_Cards_Button> ().GetActive ())
			{
				return startIndex + 7;
			}
		}
		else if (PlayerGroup.transform.GetChild (startIndex - 7).GetComponent<UI_Trial_Distribute_Cards_Button> ().GetActive ())
		{
			return startIndex - 7;
		}
		return startIndex;
	}
}
