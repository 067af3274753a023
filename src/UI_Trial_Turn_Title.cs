/*
 * Shows two animated banner overlays for the trial screen: a turn title and a side or influence
 * change notice, each with a localized title and subtitle and a sound. Each banner has its own
 * busy flag, so a request made while that banner is showing is retried every 0.1 seconds until the
 * banner has closed. A banner fades and scales in, then closes itself 1.5 seconds later, and its
 * flag clears after a further 0.5-second fade-out. Start must run before a "your" turn is
 * displayed, because that case reads the player it resolves.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_Trial_Turn_Title : MonoBehaviour
{
    /// <summary>
    /// Main turn title and subtitle; each needs a CanvasGroup, because they are faded through that
    /// component rather than through the text color.
    /// </summary>
    [SerializeField] TextMeshProUGUI Text;
    [SerializeField] TextMeshProUGUI Subtitle;
    /// <summary>
    /// Scaled from 1.2 down to 1 on show. Its own parent carries the CanvasGroup that fades the
    /// whole turn banner in and out.
    /// </summary>
    [SerializeField] GameObject parent;
    [SerializeField] TextMeshProUGUI sideText;
    [SerializeField] TextMeshProUGUI sideSubtitle;
    /// <summary>
    /// Root of the side banner, with a CanvasGroup for the overall fade; its child at index 1 is
    /// the part that gets the scale-in.
    /// </summary>
    [SerializeField] GameObject sideParent;
    [SerializeField] RectTransform leftArrow;
    [SerializeField] RectTransform rightArrow;
    [SerializeField] Image sideGradient;
    /// <summary>
    /// Any Inspector values in these three fields are replaced or set in Start from the shared data
    /// library.
    /// </summary>
    [SerializeField] Int_Reference DataBaseId;
    [SerializeField] PlayerList_Reference PlayersInGame;
    [SerializeField] PlayerInfo currentPlayer;

    /// <summary>
    /// Each flag is true from the moment its banner starts until 0.5 seconds after its close
    /// animation begins, which is 2 seconds in total.
    /// </summary>
    private bool displayed;
    private bool changeSidesDisplayed;

    /// <summary>
    /// Finds this client's entry in the player list by comparing each player's string id with the
    /// integer id turned into text. If several entries match, the last one wins; if none match,
    /// currentPlayer keeps its Inspector value.
    /// </summary>
    private void Start()
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        foreach (var player in PlayersInGame.value)
        {
            if (player.id == DataBaseId.value.ToString())
            {
                currentPlayer = player;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void DisplayTurn(turns turn)
    {
        if (displayed == true)
        {
            LeanTween.delayedCall(gameObject, 0.1f, () => { DisplayTurn(turn); }); // If this animation is already playing, recall this method after 0.1s
            return;
        }
        // This check comes before the flag is set, so returning here leaves the banner free. A
        // queued retry that arrives after the win menu opens is dropped for good.
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Win) != null)
        {
            return; //Don't show turn if someone won!
        }
        displayed = true;
        // Clears any tweens still running from an earlier banner, including the 15-second spacing
        // tween that outlasts the close, so they cannot fight the new ones.
        LeanTween.cancel(parent);
        LeanTween.cancel(parent.transform.parent.gameObject);
        LeanTween.cancel(Text.gameObject);
        LeanTween.cancel(Subtitle.gameObject);
        // Chooses between the two turn sounds: the Mukaki turn uses the Mukaki clip, the Makari
        // turn the Makari clip, and your own turn uses the Makari clip unless the player's
        // _Dark_DO_NOT_USE flag is set.
        bool loopSFX = false;
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_HERO_STAGE", Subtitle, true);
        switch (turn)
        {
            case turns.mukaki:
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_MUKAKI_TURN", Text, false);
                loopSFX = false;
                break;
            case turns.makari_hari:
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_MAKARI_TURN", Text, false);   
                loopSFX = true;
                break;
            case turns.your:
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_YOUR_TURN", Text, false);
                loopSFX = !currentPlayer._Dark_DO_NOT_USE;
                break;
        }
        if(loopSFX == true)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_MakariTurn");
            
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_MukakiTurn");
            
        }
        // Alphas are reset to 0 before the tweens start, so the fade always begins from invisible
        // even if an earlier fade was cut off partway.
        Text.GetComponent<CanvasGroup>().alpha = 0;
        Subtitle.GetComponent<CanvasGroup>().alpha = 0;
        parent.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(parent.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(Text.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(Subtitle.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        parent.transform.localScale = new Vector3(1.2f, 1.2f, 1);
        LeanTween.scale(parent.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        // Character spacing widens from -5 to 15 over 15 seconds with an ease-out, so most of the
        // spread happens early, while the banner is visible.
        LeanTween.value(Text.gameObject, UpdateTextSpacing, -5, 15, 15).setEaseOutExpo();
        // The close is tied to the CanvasGroup owner, so the cancel in the next DisplayTurn also
        // clears a pending close.
        LeanTween.delayedCall(parent.transform.parent.gameObject, 1.5f, () => { Close_Animation(); });
    }
    void UpdateTextSpacing(float value)
    {
        Text.GetComponent<TextMeshProUGUI>().characterSpacing = value;
    }

    /// <summary>
    /// Fades only the outer CanvasGroup; the text alphas stay at 1 until the next show resets them.
    /// </summary>
    void Close_Animation()
    {
        LeanTween.cancel(parent.transform.parent.gameObject);
        LeanTween.alphaCanvas(parent.transform.parent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        // Scheduled on parent, not on the object whose tweens were just cancelled, so the cancel
        // above cannot drop this flag reset.
        LeanTween.delayedCall(parent, 0.5f, () => { displayed = false; });
    }

    /// <summary>
    /// isGod picks the layout: when true the left arrow slides from x -340 to -800 with the first
    /// gradient tint and the Makari subtitle, otherwise the right arrow slides from 340 to 800 with
    /// the second tint and the Mukaki subtitle.
    /// </summary>
    public void DisplayChangeSide(bool isGod)
    {
        if (changeSidesDisplayed == true)
        {
            // The retry is scheduled on the gradient's object, which the show code never cancels,
            // so a queued request survives the cancels that a banner starting meanwhile performs.
            LeanTween.delayedCall(sideGradient.gameObject, 0.1f, () => { DisplayChangeSide(isGod); }); // If this animation is already playing, recall this method after 0.1s
            return;
        }
        changeSidesDisplayed = true;
        LeanTween.cancel(sideParent);
        LeanTween.cancel(sideParent.transform.GetChild(1).gameObject);
        LeanTween.cancel(sideText.gameObject);
        LeanTween.cancel(sideSubtitle.gameObject);
        sideText.GetComponent<CanvasGroup>().alpha = 0;
        sideSubtitle.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(sideParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(sideText.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(sideSubtitle.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        sideParent.transform.GetChild(1).transform.localScale = new Vector3(1.2f, 1.2f, 1);
        LeanTween.scale(sideParent.transform.GetChild(1).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.value(sideText.gameObject, UpdateSideTextSpacing, -5, 15, 15).setEaseOutExpo();
        LeanTween.cancel(leftArrow.gameObject);
        LeanTween.cancel(rightArrow.gameObject);
        leftArrow.GetComponent<CanvasGroup>().alpha = 0;
        rightArrow.GetComponent<CanvasGroup>().alpha = 0;
        // The title is the same for both directions; only the subtitle, arrow, sound and tint
        // depend on isGod.
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_FLIPPING_SIDE", sideText, true);
        if (isGod)
        {
            leftArrow.anchoredPosition = new Vector2(-340, 0);
            LeanTween.moveX(leftArrow, -800, 2f);
            LeanTween.alphaCanvas(leftArrow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            // The arrow fades in over 0.5 seconds, starts fading out at 0.8 seconds and is gone by
            // 1.3 seconds, while its 2-second move is still running.
            LeanTween.delayedCall(leftArrow.gameObject, 0.8f, () => { LeanTween.alphaCanvas(leftArrow.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo(); });
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_FlippingSlide_DeviltoGod");
            Color gradcolor;
            // The parse result is ignored and only the alpha is overridden, so the tint keeps the
            // parsed RGB at 0.3 opacity.
            ColorUtility.TryParseHtmlString("#230000", out gradcolor);
            gradcolor.a = 0.3f;
            sideGradient.color = gradcolor;
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_MAKARI_SIDE", sideSubtitle, false);
        }
        else
        {
            rightArrow.anchoredPosition = new Vector2(340, 0);
            LeanTween.moveX(rightArrow, 800, 2f);
            LeanTween.alphaCanvas(rightArrow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            LeanTween.delayedCall(rightArrow.gameObject, 0.8f, () => { LeanTween.alphaCanvas(rightArrow.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo(); });
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_FlippingSlide_GodToDevil");
            Color gradcolor;
            ColorUtility.TryParseHtmlString("#301D36", out gradcolor);
            gradcolor.a = 0.3f;
            sideGradient.color = gradcolor;
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_MUKAKI_SIDE", sideSubtitle, false);
        }
        LeanTween.delayedCall(sideParent, 1.5f, () => { Close_Side_Animation(); });
    }

    /// <summary>
    /// Shares the side banner and its busy flag with DisplayChangeSide, so the two kinds of notice
    /// queue behind each other and never overlap.
    /// </summary>
    public void DisplayChangeInfulence(bool isGod, bool gain)
    {
        if (changeSidesDisplayed == true)
        {
            LeanTween.delayedCall(sideGradient.gameObject, 0.1f, () => { DisplayChangeInfulence(isGod, gain); }); // If this animation is already playing, recall this method after 0.1s
            return;
        }
        changeSidesDisplayed = true;
        LeanTween.cancel(sideParent);
        LeanTween.cancel(sideParent.transform.GetChild(1).gameObject);
        LeanTween.cancel(sideText.gameObject);
        LeanTween.cancel(sideSubtitle.gameObject);
        sideText.GetComponent<CanvasGroup>().alpha = 0;
        sideSubtitle.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(sideParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(sideText.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(sideSubtitle.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        sideParent.transform.GetChild(1).transform.localScale = new Vector3(1.2f, 1.2f, 1);
        LeanTween.scale(sideParent.transform.GetChild(1).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.value(sideText.gameObject, UpdateSideTextSpacing, -5, 15, 15).setEaseOutExpo();
        LeanTween.cancel(leftArrow.gameObject);
        LeanTween.cancel(rightArrow.gameObject);
        leftArrow.GetComponent<CanvasGroup>().alpha = 0;
        rightArrow.GetComponent<CanvasGroup>().alpha = 0;
        // The arrow direction is true exactly when gain and isGod differ. For example, gain=true
        // with isGod=true gives false (right arrow), and gain=false with isGod=true gives true
        // (left arrow).
        bool dir = true;
        if (gain)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_GAINING_INFULENCE", sideText, true);
            if (isGod)
            {
                dir = false;
            }
            else
            {
                dir = true;
            }
        }
        else
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_LOSING_INFULENCE", sideText, true);
            if (isGod)
            {
                dir = true;
            }
            else
            {
                dir = false;
            }
        }
        // Tint and subtitle follow only isGod, not gain, so they match the side chosen in
        // DisplayChangeSide.
        if (isGod)
        {
            Color gradcolor;
            ColorUtility.TryParseHtmlString("#230000", out gradcolor);
            gradcolor.a = 0.3f;
            sideGradient.color = gradcolor;
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_MAKARI_SIDE", sideSubtitle, false);
        }
        else
        {
            Color gradcolor;
            ColorUtility.TryParseHtmlString("#301D36", out gradcolor);
            gradcolor.a = 0.3f;
            sideGradient.color = gradcolor;
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TITLE_MUKAKI_SIDE", sideSubtitle, false);
        }
        // Unlike DisplayChangeSide, this plays no sound; only the arrow and text differ between
        // gain and loss.
        if (dir == true)
        {
            leftArrow.anchoredPosition = new Vector2(-340, 0);
            LeanTween.moveX(leftArrow, -800, 2f);
            LeanTween.alphaCanvas(leftArrow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            LeanTween.delayedCall(leftArrow.gameObject, 0.8f, () => { LeanTween.alphaCanvas(leftArrow.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo(); });
            
        }
        else
        {
            rightArrow.anchoredPosition = new Vector2(340, 0);
            LeanTween.moveX(rightArrow, 800, 2f);
            LeanTween.alphaCanvas(rightArrow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            LeanTween.delayedCall(rightArrow.gameObject, 0.8f, () => { LeanTween.alphaCanvas(rightArrow.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo(); });
        }
        LeanTween.delayedCall(sideParent, 1.5f, () => { Close_Side_Animation(); });
    }

    void UpdateSideTextSpacing(float value)
    {
        sideText.GetComponent<TextMeshProUGUI>().characterSpacing = value;
    }

    /// <summary>
    /// Called 1.5 seconds after a side banner opens; the flag clears 0.5 seconds later, which
    /// unblocks any queued side or influence requests.
    /// </summary>
    void Close_Side_Animation()
    {
        LeanTween.cancel(sideParent);
        LeanTween.alphaCanvas(sideParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.delayedCall(sideParent, 0.5f, () => { changeSidesDisplayed = false; });
    }

    /// <summary>
    /// Selects the turn title key and sound in DisplayTurn; any other value would leave the
    /// previous title text in place and play the Mukaki sound.
    /// </summary>
    public enum turns
    {
        mukaki,
        makari_hari,
        your
    }
}
