/*
 * An energy distribution menu. Show_Menu animates the panel in, sets the counter, initialises one
 * UI_Trial_Distribute_Energy_Button per player on the children of PlayerIconParent in list order,
 * links active buttons left and right, selects the first child and subscribes Decrement_Energy to
 * the "EnergySpent" event. Each such event lowers energyLeft by one; reaching zero disables the
 * buttons and calls Close_Menu, which unsubscribes, fades the panel out and invokes onEnd 0.5 s
 * later. The PlayerInfo overload also loads localised texts, routes each button click to the
 * caller's click action, and registers the caller's end action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using System.Globalization;

public class UI_Trial_Distribute_Energy : MonoBehaviour
{
    [SerializeField] private GameObject AnimationParent;
    [SerializeField] private GameObject Background;
    [SerializeField] private GameObject PlayerIconParent;
    [SerializeField] private TextMeshProUGUI energyCount;
    [SerializeField] private GameObject makariHariGraphicParent;
    [SerializeField] private GameObject mukakiGraphicParent;

    [SerializeField] private TextMeshProUGUI menuTitleInfoText;
    [SerializeField] private TextMeshProUGUI toolTipText;
    [SerializeField] private TextMeshProUGUI energyToDistributeText;

    /// <summary>
    /// Remaining energy shown in energyCount; Decrement_Energy only lowers it while above zero, so
    /// it never drops below zero there.
    /// </summary>
    public int energyLeft;
    /// <summary>
    /// Child i of PlayerIconParent belongs to PlayerIDs[i], and every loop here walks only the
    /// first Count children, so PlayerIconParent needs at least that many children.
    /// </summary>
    public List<int> PlayerIDs;
    public UnityEvent onEnd;
    public UnityEvent onClick;
    /// <summary>
    /// Remembers the end action wrapper of the latest opening so the next opening can detach it
    /// from onEnd.
    /// </summary>
    private UnityAction endListener;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// ID-based opening: buttons are initialised with the shared isGod flag, no end action is
    /// registered and no localised text is loaded.
    /// </summary>
    public void Show_Menu(int energyAmount, List<int> PlayerIDs, bool isGod)
    {
        // Cancelling running tweens lets a reopening during the close animation start from a clean
        // state.
        LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);

        // The panel starts invisible at 1.1 scale, reaches full alpha in 0.5 s and settles at
        // scale 1 over 2 s.
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();

        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();

        energyCount.text = energyAmount.ToString();
        energyLeft = energyAmount;

        this.PlayerIDs = PlayerIDs;
        // Only children below Count are switched on; children beyond it keep whatever state an
        // earlier, larger list left them in.
        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            PlayerIconParent.transform.GetChild(i).gameObject.SetActive(true);
            PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().Init(PlayerIDs[i], isGod);
        }

        // Links are built after the buttons are initialised, since the link search reads each
        // button's GetActive.
        Set_Button_Navigation();

        // Requires at least one player, as child 0 receives the initial focus.
        PlayerIconParent.transform.GetChild(0).GetComponent<Button>().Select();

        // Play Sound
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");

        EventManager.StartListening("EnergySpent", Decrement_Energy);
    }

    public void Show_Menu(int energyAmount, List<PlayerInfo> Players, bool isGod, UnityAction endEvent, UnityAction<int, int> clickEvent)
    {
		string text = "CONFIRM_PCONSOLE";
		// Touch input picks the mobile confirm tooltip; any other input type keeps the console
		// text key.
		if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
		{
			text = "CONFIRM_MOBILE";
		}
		base.GetComponent<Text_Resrouces>().Get_String("TrialText", text, this.toolTipText, false);
		base.GetComponent<Text_Resrouces>().Get_String("TrialText", "DISTRIBUTE_ENERGY_TITLE", this.menuTitleInfoText, false);
		base.GetComponent<Text_Resrouces>().Get_String("TrialText", "ENERGY_GIVE", this.energyToDistributeText, false);

		LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);

        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();

        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();

        energyCount.text = energyAmount.ToString();
        energyLeft = energyAmount;

        List<int> IDS = new List<int>();
        foreach (PlayerInfo info in Players)
        {
            // Each id must parse as an integer under the en-US culture, or int.Parse throws and
            // the menu stops opening here.
            IDS.Add(int.Parse(info.id, new CultureInfo("en-US")));
        }

        this.PlayerIDs = IDS;
        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            Debug.Log($"Distrabute energy start: {i}");
            // A for loop shares one variable across iterations, so each lambda gets its own copy;
            // capturing i directly would make every click report index Count.
            int index = i;
            PlayerIconParent.transform.GetChild(i).gameObject.SetActive(true);
            // The button's isGod argument is the negation of the player's _Dark_DO_NOT_USE flag.
            PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().Init(Players[i], !Players[i]._Dark_DO_NOT_USE, () =>
            {
                // PlayerIDs is read at click time, and each click reports an amount of 1 for that
                // player.
                clickEvent(PlayerIDs[index], 1);
            });
        }

        Set_Button_Navigation();

        PlayerIconParent.transform.GetChild(0).GetComponent<Button>().Select();

        // Play Sound
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");

        EventManager.StartListening("EnergySpent", Decrement_Energy);

        Debug.Log("On end starting to add");
        // The end action added by an earlier opening is removed first, so only the current one runs
        // when the menu closes.
        if (endListener != null)
        {
            onEnd.RemoveListener(endListener);
        }
        // endEvent must not be null, or invoking onEnd at close throws a NullReferenceException.
        endListener = () => { endEvent(); };
        onEnd.AddListener(endListener);
        Debug.Log("On end added");

        CheckSide(Players);
	}

    /// <summary>
    /// Entries with _Dark_DO_NOT_USE true fade the mukaki graphic in, entries with it false fade
    /// the makariHari graphic in, each over 3 s. Graphics are only faded in here, so a side absent
    /// from the list keeps its current alpha, and a null list fades neither.
    /// </summary>
    private void CheckSide(List<PlayerInfo> Players)
    {
        bool darkPlayers = false, lightPlayers = false;
        if (Players != null)
        {
            foreach (PlayerInfo info in Players)
            {
                if (info._Dark_DO_NOT_USE)
                {
                    lightPlayers = true;
                }
                else
                {
                    darkPlayers = true;
                }
            }
        }
        if (darkPlayers)
        {
            LeanTween.alphaCanvas(makariHariGraphicParent.GetComponent<CanvasGroup>(), 1, 3).setEaseOutExpo();
        }
        if (lightPlayers)
        {
            LeanTween.alphaCanvas(mukakiGraphicParent.GetComponent<CanvasGroup>(), 1, 3).setEaseOutExpo();
        }
    }

    /// <summary>
    /// With energyLeft 2 and two events, the count shows 1 and pulses, then reaches 0, which
    /// disables the buttons and closes the menu. Events arriving at 0 only disable the buttons
    /// again.
    /// </summary>
    private void Decrement_Energy()
    {
        if (energyLeft > 0)
        {
            energyLeft -= 1;

            energyCount.text = energyLeft.ToString();

            // Animate Count
            LeanTween.cancel(energyCount.transform.parent.gameObject);
            // The count's parent grows to 1.1 and returns to 1, 0.25 s each way; cancelling first
            // keeps rapid events from stacking pulses.
            LeanTween.scale(energyCount.transform.parent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), .25f).setEaseOutQuad().setOnComplete(() =>
            {
                LeanTween.scale(energyCount.transform.parent.GetComponent<RectTransform>(), Vector3.one, .25f).setEaseOutQuad();
            });

            if (energyLeft == 0)
            {
                Disable_Buttons();

                Close_Menu();
            }
        }
        else
        {
            Disable_Buttons();
        }
    }

    /// <summary>
    /// Hands out the remaining energy round-robin: setting i to -1 after the last player restarts
    /// the loop at 0. With 5 energy and players A and B, the order is A, B, A, B, A; once
    /// energyLeft hits 0 the loop runs out.
    /// </summary>
    private void Distribute_Rest()
    {
        Disable_Buttons();

        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            if (energyLeft > 0)
            {
                PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().Add_Energy();
                Decrement_Energy();

                if (i + 1 == PlayerIDs.Count)
                {
                    i = -1;
                }
            }
        }
    }

    /// <summary>
    /// Each of the first Count buttons is made non-interactable, has its Button component disabled
    /// and is marked inactive.
    /// </summary>
    public void Disable_Buttons()
    {
        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            PlayerIconParent.transform.GetChild(i).GetComponent<Button>().interactable = false;
            PlayerIconParent.transform.GetChild(i).GetComponent<Button>().enabled = false;
            PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().SetActive(false);
        }
    }

    /// <summary>
    /// Stops listening first, so EnergySpent events arriving during the fade no longer change the
    /// count.
    /// </summary>
    public void Close_Menu()
    {
        Disable_Buttons();

        EventManager.StopListening("EnergySpent", Decrement_Energy);

        LeanTween.cancel(AnimationParent);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, .5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();

        // The delay matches the 0.5 s fade, so onEnd runs once the panel is invisible; being tied
        // to this GameObject, cancelling its tweens also drops the call.
        LeanTween.delayedCall(this.gameObject, .5f, () =>
        {
            onEnd.Invoke();
        });

        // Play Sound
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1");
    }

    /// <summary>
    /// Uses explicit navigation with only left and right set, so up and down lead nowhere; each
    /// button links to the nearest active button on either side, wrapping around.
    /// </summary>
    public void Set_Button_Navigation()
    {
        for (int i = 0; i < PlayerIDs.Count; i++)
        {
            Button next = PlayerIconParent.transform.GetChild(Get_Next_Button_Navigation(i)).GetComponent<Button>();
            Button previous = PlayerIconParent.transform.GetChild(Get_Previous_Button_Navigation(i)).GetComponent<Button>();

            Navigation new_nav = new Navigation();
            new_nav.mode = Navigation.Mode.Explicit;

            new_nav.selectOnRight = next;
            new_nav.selectOnLeft = previous;

            PlayerIconParent.transform.GetChild(i).GetComponent<Button>().navigation = new_nav;
        }
    }

    /// <summary>
    /// Searches forward, then wraps from 0 up to startIndex, and returns startIndex if nothing is
    /// active. With four buttons and only 0 and 2 active, 2 links to 0, 0 links to 2, and inactive
    /// 3 wraps to 0.
    /// </summary>
    private int Get_Next_Button_Navigation(int startIndex)
    {
        bool found = false;
        for (int i = (startIndex + 1); i < PlayerIDs.Count; i++)
        {
            if (PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().GetActive())
            {
                found = true;

                return i;
            }
        }

        if (!found)
        {
            for (int i = 0; i <= startIndex; i++)
            {
                if (PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().GetActive())
                {
                    found = true;

                    return i;
                }
            }
        }

        return startIndex;
    }

    /// <summary>
    /// Searches backward, then wraps from the last button down to startIndex. With four buttons and
    /// only 0 and 2 active, 0 wraps from 3 and links to 2, and 2 links to 0.
    /// </summary>
    private int Get_Previous_Button_Navigation(int startIndex)
    {
        bool found = false;
        for (int i = (startIndex - 1); i >= 0; i--)
        {
            if (PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().GetActive())
            {
                found = true;

                return i;
            }
        }

        if (!found)
        {
            for (int i = (PlayerIDs.Count - 1); i >= startIndex; i--)
            {
                if (PlayerIconParent.transform.GetChild(i).GetComponent<UI_Trial_Distribute_Energy_Button>().GetActive())
                {
                    found = true;

                    return i;
                }
            }
        }

        return startIndex;
    }
}
