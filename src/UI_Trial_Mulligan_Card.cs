/*
 * One mulligan card: it stores its deck value, its UI id and the owning panel, slides in from
 * off-screen, and toggles its redraw state when clicked. Init must run before anything else,
 * because it sets parent, the values and Room_GameType and hooks up the click handler. Pointer
 * enter and exit and select and deselect all feed into Highlight and Unhighlight. These scale the
 * card and show either an arrow (UI ids above 49) or a spell info panel. OnButton passes the deck
 * value to the panel's ToggleRedraw and flips the card's own redraw visuals.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
public class UI_Trial_Mulligan_Card : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private int deckValue;
    private int uiValue;
    private UI_Trial_Mulligan parent;

    /// <summary>
    /// Local mirror of whether this card's deck value is in the panel's redraw list; it stays in
    /// step only because OnButton flips both together.
    /// </summary>
    private bool redraw = false;

    public CanvasGroup redrawParent;
    public TextMeshProUGUI redrawText;
    public CanvasGroup redrawBlocker;

    public CanvasGroup selectionOutline;

    public CanvasGroup selectionArrow;

    public CanvasGroup spellInfoParent;

    public GameObject animationParent;

    public GameObject selectionPulse;

    public Int_Reference Room_GameType;

    bool isSelected = false;

    /// <summary>
    /// LeanTween unique id of the current hover scale tween, or -1 if none has been started.
    /// </summary>
    private int scaleTweenId = -1;
    /// <summary>
    /// Called by the panel's delayed call, and it must run once before the card takes input,
    /// because interaction stays off until the slide-in completes.
    /// </summary>
    public void Init(int deckValue, int uiValue, UI_Trial_Mulligan parent, bool side)
    {
        Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");

        this.parent = parent;
        this.deckValue = deckValue;
        this.uiValue = uiValue;

        GetComponent<Button>().onClick.AddListener(OnButton);
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;

        // Clears earlier tweens on the animated child before moving it off-screen, 1920 units left
        // when side is false and right otherwise.
        LeanTween.cancel(animationParent);

        if (!side)
        {
            animationParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-1920f, 0f);
        }
        else
        {
            animationParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(1920f, 0f);
        }

        GetComponent<CanvasGroup>().alpha = 1f;
        // Only after the 1 s slide does the card accept clicks and raycasts, and it plays a 1.5 s
        // pulse that settles to full scale while fading out.
        LeanTween.moveX(animationParent.GetComponent<RectTransform>(), 0f, 1f).setEaseOutExpo().setOnComplete(() => {

            gameObject.GetComponent<CanvasGroup>().interactable = true;
            gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;

            LeanTween.cancel(selectionPulse);
            selectionPulse.GetComponent<CanvasGroup>().alpha = 1f;
            LeanTween.scale(selectionPulse.GetComponent<RectTransform>(), Vector3.one, 1.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(selectionPulse.GetComponent<CanvasGroup>(), 0f, 1.5f).setEaseOutExpo();
        });

        GetComponent<Text_Resrouces>().Get_String("TrialText", "MULLIGAN_REDRAW", redrawText);

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Mulligan_Card_Appear", 0);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        isSelected = true;
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isSelected = false;
        Unhighlight();
    }

    /// <summary>
    /// Keyboard or gamepad selection plays a pass-by sound, while pointer enter does not; otherwise
    /// the two paths behave the same.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_PassbyCard_Play", 0);
        isSelected = true;
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        Unhighlight();
    }
    /// <summary>
    /// The order matters only for keeping the two in step: the panel list and the local redraw flag
    /// are flipped in the same call.
    /// </summary>
    public void OnButton()
    {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Mulligan_Redraw", 0);
        parent.ToggleRedraw(deckValue);

        redraw = !redraw;

        LeanTween.cancel(redrawParent.gameObject);
        LeanTween.cancel(redrawBlocker.gameObject);

        // When marked, the redraw overlay and blocker fade in over 0.5 s and the overlay scales to
        // 1. When unmarked, both fade out and the overlay grows back to 1.1.
        if (redraw)
        {
            LeanTween.alphaCanvas(redrawParent, 1f, 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(redrawBlocker, 1f, 0.5f).setEaseOutExpo();

          
            LeanTween.scale(redrawParent.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
        }
        else
        {
            LeanTween.alphaCanvas(redrawParent, 0f, 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(redrawBlocker, 0f, 0.5f).setEaseOutExpo();

            LeanTween.scale(redrawParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 1f).setEaseOutExpo();
        }
    }

    private void Highlight()
    {
        // Cancels only the earlier scale tween by its id; cancelling every tween on
        // animationParent would also stop the slide-in moveX.
        if (scaleTweenId >= 0) LeanTween.cancel(scaleTweenId);

        scaleTweenId = LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 1f).setEaseOutExpo().uniqueId;

        LeanTween.cancel(selectionOutline.gameObject);
        LeanTween.alphaCanvas(selectionOutline, 1f, 0.5f).setEaseOutExpo();

        // For UI ids above 49 only the arrow is shown; any other id gets the spell info panel with
        // its title and text.
        if (uiValue > 49)
        {
            LeanTween.cancel(selectionArrow.gameObject);

            LeanTween.alphaCanvas(selectionArrow, 1f, 0.5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(spellInfoParent.gameObject);

            LeanTween.alphaCanvas(spellInfoParent, 1f, 0.5f).setEaseOutExpo();


            // The key suffix is the second digit character of the UI id, so id 23 gives
            // SPELL_TITLE_3. When Room_GameType is 1 the body text comes from the
            // HeroTakeoverTextStrings table, and the title always comes from HeroTextStrings.
            if (Room_GameType.value == 1)
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + uiValue.ToString().ToCharArray()[1], spellInfoParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTakeoverTextStrings", "SPELL_TEXT_" + uiValue.ToString().ToCharArray()[1], spellInfoParent.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
            }
            else
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + uiValue.ToString().ToCharArray()[1], spellInfoParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + uiValue.ToString().ToCharArray()[1], spellInfoParent.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>());
            }




            // Places the info panel at the card's world position, then moves it 205 anchored units
            // down.
            spellInfoParent.GetComponent<RectTransform>().position = gameObject.GetComponent<RectTransform>().position;
            Vector2 pos = spellInfoParent.GetComponent<RectTransform>().anchoredPosition;
            pos.y -= 205f;
            spellInfoParent.GetComponent<RectTransform>().anchoredPosition = pos;
        }
    }

    /// <summary>
    /// Reverses Highlight with shorter 0.3 s fades and leaves the spell texts as they are.
    /// </summary>
    private void Unhighlight()
    {
        if (scaleTweenId >= 0) LeanTween.cancel(scaleTweenId);

        scaleTweenId = LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo().uniqueId;

        LeanTween.cancel(selectionOutline.gameObject);
        LeanTween.alphaCanvas(selectionOutline, 0f, 0.3f).setEaseOutExpo();
        if (uiValue > 49)
        {
            LeanTween.cancel(selectionArrow.gameObject);

            LeanTween.alphaCanvas(selectionArrow, 0f, 0.3f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(spellInfoParent.gameObject);

            LeanTween.alphaCanvas(spellInfoParent, 0f, 0.3f).setEaseOutExpo();
        }
    }
}
