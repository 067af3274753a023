/*
 * Drives a two-sided energy wager panel. Open_Menu finds the local player in the shared player
 * list, resets both tallies, wires the submit button and its localized texts, and then plays the
 * opening tween. Add_Energy puts one point on the Makari or Mukaki card, refreshes the counts and
 * widens the leading side's gradient through Set_Background. Close_Anim_Start shows the outcome
 * for whichever side leads; 0.5 s later Close_Anim_Finish fades the panel, and 0.5 s after that
 * onAnimationClose is raised. The side flag, both tallies and playerEnergyRemaining are all set in
 * Open_Menu, so it must run before the other calls.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_Trial_Alkaios : MonoBehaviour
{
    [SerializeField] GameObject AnimationParent;
    [SerializeField] GameObject Background;
    [SerializeField] GameObject MukakiWagerParent;
    [SerializeField] GameObject MakariHariWagerParent;
    [SerializeField] GameObject SubmissionButton;
    [SerializeField] GameObject totalWager;

    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI tooltip;
    [SerializeField] TextMeshProUGUI totalTooltip;

    [SerializeField] GameObject makariHariGradient;
    [SerializeField] GameObject mukakiGradient;
    [SerializeField] CanvasGroup mukakiEmblem;
    [SerializeField] CanvasGroup makariEmblem;

    [SerializeField] Int_Reference DataBaseId;
    [SerializeField] PlayerList_Reference PlayersInGame;
    [SerializeField] PlayerInfo currentPlayer;
    /// <summary>
    /// Local count of submissions still allowed. Open_Menu copies it from the matched player's
    /// EnergyLevel, EnergySpamCheck lowers it by one per click, and Open_Menu and Open_Anim read it
    /// to decide whether the button can be used.
    /// </summary>
    public int playerEnergyRemaining;
    /// <summary>
    /// Tallies shown on the two wager cards. Each Open_Menu resets both to zero, and they are
    /// compared to pick the gradient widths and the closing outcome.
    /// </summary>
    public int mukakiEnergy;
    public int makariEnergy;

    /// <summary>
    /// True when the player's _Dark_DO_NOT_USE flag is false. True makes the Makari card the
    /// player's own side and false makes it the Mukaki card.
    /// </summary>
    bool side;

    public UnityEvent onAnimationClose = new UnityEvent();

    void OnEnable()
    {
        
    }

    /// <summary>
    /// Must run before Add_Energy or the close calls, because it sets currentPlayer, side and the
    /// tallies that they read.
    /// </summary>
    public void Open_Menu(UnityAction doneEvent, UnityAction clickEvent)
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        // The player whose id string equals the stored DataBaseId is taken. If several match, the
        // last one wins; if none match, currentPlayer keeps its previous value.
        foreach (PlayerInfo player in PlayersInGame.value)
        {
            if (player.id == DataBaseId.value.ToString())
            {
                currentPlayer = player;
                playerEnergyRemaining = player.EnergyLevel;
            }
        }

        side = !currentPlayer._Dark_DO_NOT_USE;
        // open
        mukakiEnergy = 0;
        makariEnergy = 0;

        // Clearing the listeners first stops a reopen from stacking handlers. On each click the
        // caller's clickEvent then runs before EnergySpamCheck.
        SubmissionButton.GetComponent<Button>().onClick.RemoveAllListeners();
        SubmissionButton.GetComponent<Button>().onClick.AddListener(() => { clickEvent(); });
        SubmissionButton.GetComponent<Button>().onClick.AddListener(() => { EnergySpamCheck() ; });
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_1", title);
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_2", tooltip);
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_3", totalTooltip);
        // On each wager card, child 1 is the label text and child 0 is the image whose own child 0
        // shows the count. Add_Energy relies on the same layout.
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_4", MakariHariWagerParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_5", MukakiWagerParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_6", SubmissionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
        // With no energy the button is disabled, set to half opacity and relabeled. The delayed
        // activation in Open_Anim also skips it, so it stays off.
        if (playerEnergyRemaining <= 0)
        {
            SubmissionButton.GetComponent<Button>().enabled = false;
            LeanTween.alphaCanvas(SubmissionButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_7", SubmissionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        }

        // The player's own card is tinted with the colour parsed here. The result of
        // TryParseHtmlString is ignored.
        Color tColor;
        ColorUtility.TryParseHtmlString("#E9C668", out tColor);
        if (side)
        {
            MakariHariWagerParent.transform.GetChild(0).GetComponent<Image>().color = tColor;
            MakariHariWagerParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = tColor;
        }
        else
        {
            MukakiWagerParent.transform.GetChild(0).GetComponent<Image>().color = tColor;
            MukakiWagerParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = tColor;
        }

        Open_Anim();
    }

    public void Activate_Button()
    {
        SubmissionButton.GetComponent<Button>().enabled = true;
        LeanTween.alphaCanvas(SubmissionButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Adds one point to the player's own side while currentPlayer.EnergyLevel is positive, then
    /// disables the button once that level is zero or less. It reads EnergyLevel from the player
    /// record, not playerEnergyRemaining.
    /// </summary>
    void Give_Energy()
    {
        if (currentPlayer.EnergyLevel > 0)
        {
            Add_Energy(side);
        }
        if (currentPlayer.EnergyLevel <= 0)
        {
            SubmissionButton.GetComponent<Button>().enabled = false;
            LeanTween.alphaCanvas(SubmissionButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_7", SubmissionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        }
        
    }

    /// <summary>
    /// isGod true adds to Makari and false adds to Mukaki. Each call raises exactly one tally by
    /// one and pulses that card. It plays the increase clip when the point goes to the player's own
    /// side and the decrease clip otherwise.
    /// </summary>
    public void Add_Energy(bool isGod)
    {
        AudioControlSystem.SFXSwitchBoard("AlkaiosBet", "Trial");
        if (isGod)
        {
            makariEnergy++;
            // Cancelling first stops a pulse that is still running, so rapid calls restart from
            // the current scale instead of piling up scale tweens.
            LeanTween.cancel(MakariHariWagerParent);
            LeanTween.scale(MakariHariWagerParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.25f)
            .setEaseOutExpo()
            .setOnComplete(() =>
            {
                LeanTween.scale(MakariHariWagerParent.GetComponent<RectTransform>(), Vector3.one, 0.25f)
                .setEaseOutExpo();
            });

        }
        else
        {
            mukakiEnergy++;
            LeanTween.cancel(MukakiWagerParent);
            LeanTween.scale(MukakiWagerParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.25f)
            .setEaseOutExpo()
            .setOnComplete(() =>
            {
                LeanTween.scale(MukakiWagerParent.GetComponent<RectTransform>(), Vector3.one, 0.25f)
                .setEaseOutExpo();
            });
        }

        if (isGod == side)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Menu_IncreaseEnergy");
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Menu_DecreaseEnergy");
        }

        totalWager.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = (makariEnergy + mukakiEnergy).ToString();
        MakariHariWagerParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = makariEnergy.ToString();
        MukakiWagerParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = mukakiEnergy.ToString();

        // The leading side's gradient gets position 1 (width 2) and the other gets position 0
        // (width 1). A tie resets both to width 1 and turns the total badge black. For example,
        // with makari 3 and mukaki 1, the Makari gradient scales to 2, the Mukaki gradient to 1,
        // and the badge takes the Makari colour.
        if (mukakiEnergy == makariEnergy)
        {
            Set_Background(true, 0);
            Set_Background(false, 0);
            totalWager.GetComponent<Image>().color = Color.black;
            totalWager.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        }
        else if (mukakiEnergy > makariEnergy)
        {
            Set_Background(true, 0);
            Set_Background(false ,1);
            Color tColor;
            ColorUtility.TryParseHtmlString("#301D36", out tColor);
            totalWager.GetComponent<Image>().color = tColor;
            totalWager.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        }
        else if (makariEnergy > mukakiEnergy)
        {
            Set_Background(true, 1);
            Set_Background(false, 0);
            Color tColor;
            ColorUtility.TryParseHtmlString("#330000", out tColor);
            totalWager.GetComponent<Image>().color = tColor;
            totalWager.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        }

        LeanTween.cancel(totalWager);
        LeanTween.scale(totalWager.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.25f)
           .setEaseOutExpo()
           .setOnComplete(() =>
           {
               LeanTween.scale(totalWager.GetComponent<RectTransform>(), Vector3.one, 0.25f)
               .setEaseOutExpo();
           });

        // The button state here follows currentPlayer.EnergyLevel, which this class never changes
        // itself.
        if (currentPlayer.EnergyLevel <= 0)
        {
            SubmissionButton.GetComponent<Button>().enabled = false;
            LeanTween.alphaCanvas(SubmissionButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_7", SubmissionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        }

    }

    /// <summary>
    /// Maps position to an X scale: 0 gives 1, 1 gives 2, 2 gives 3 and 3 gives 0, and any other
    /// value falls back to 1. isGod true targets the Makari gradient and false the Mukaki one.
    /// </summary>
    void Set_Background(bool isGod, int position)
    {
        float val = 1;
        switch (position)
        {
            case 1:
                val = 2;
                break;
            case 2:
                val = 3;
                break;
            case 3:
                val = 0;
                break;
        }
        if (isGod)
        {
            LeanTween.cancel(makariHariGradient);
            LeanTween.scaleX(makariHariGradient, val, 0.5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(mukakiGradient);
            LeanTween.scaleX(mukakiGradient, val, 0.5f).setEaseOutExpo();
        }
    }

    void Open_Anim()
    {
        // Cancelling running tweens first lets a reopen during a close start cleanly from the
        // alpha and scale reset below.
        LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);

        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2f).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();

        // Restores the tie layout and both emblems, undoing what Close_Anim_Start changed on the
        // previous close.
        Set_Background(true, 0);
        Set_Background(false, 0);
        totalWager.GetComponent<Image>().color = Color.black;
        totalWager.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        mukakiEmblem.alpha = 1;
        makariEmblem.alpha = 1;
        // The button becomes usable after 2 s if energy remains, matching the length of the scale and move tweens.
        LeanTween.delayedCall(2f, () =>
        {
            if (playerEnergyRemaining > 0)
                Activate_Button();
        });
    }

    /// <summary>
    /// On a tie both gradients shrink to 0. Otherwise the winner's gradient widens to 3, the
    /// loser's returns to 1, the loser's emblem fades out and the winner's chime plays. The button
    /// is disabled and faded out at once, and Close_Anim_Finish runs after 0.5 s, matching the
    /// tween length.
    /// </summary>
    public void Close_Anim_Start()
    {
        if (mukakiEnergy == makariEnergy)
        {
            Set_Background(true, 3);
            Set_Background(false, 3);
            
        }
        else if (mukakiEnergy > makariEnergy)
        {
            Set_Background(true, 0);
            Set_Background(false, 2);
            LeanTween.alphaCanvas(makariEmblem, 0, 0.5f).setEaseOutExpo();
            AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Trial_MukakiChime");
        }
        else if (makariEnergy > mukakiEnergy)
        {
            Set_Background(true, 2);
            Set_Background(false, 0);
            LeanTween.alphaCanvas(mukakiEmblem, 0, 0.5f).setEaseOutExpo();
            AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Trial_MakariChime");
        }

        SubmissionButton.GetComponent<Button>().enabled = false;
        LeanTween.alphaCanvas(SubmissionButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        LeanTween.delayedCall(0.5f, Close_Anim_Finish);
    }

    void Close_Anim_Finish()
    {
        // Only a tie plays the flip clip, because each other outcome already played a chime in
        // Close_Anim_Start.
        if(mukakiEnergy == makariEnergy)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Menu_IdentityCards_Flip_1");
        }
        LeanTween.cancel(AnimationParent);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

        // onAnimationClose fires once the 0.5 s fade-out ends, about 1 s after Close_Anim_Start.
        LeanTween.delayedCall(0.5f, () =>
        {
            onAnimationClose.Invoke();
        });
    }

    /// <summary>
    /// Runs after the caller's clickEvent on each submit click and lowers the local count by one.
    /// When the count reaches zero it removes all button listeners, so later clicks do nothing even
    /// if the button is re-enabled. It then disables, fades and relabels the button and plays the
    /// refusal clip. For example, starting with 2 energy, the second click shuts the button.
    /// </summary>
    void EnergySpamCheck()
    {
        playerEnergyRemaining -= 1;
        if(playerEnergyRemaining <= 0)
        {
            SubmissionButton.GetComponent<Button>().onClick.RemoveAllListeners();
            SubmissionButton.GetComponent<Button>().enabled = false;
            LeanTween.alphaCanvas(SubmissionButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "ALKAIOS_ABILITY_7", SubmissionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            AudioControlSystem.PlayClip("event:/SFX_Trial/Seldazo_Sfx_Menu_CardCannotbeUsed3");
        }
    }
}
