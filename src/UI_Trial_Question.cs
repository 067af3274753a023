/*
 * Shows a yes/no trial prompt with a hero card that slides in from one side while the whole panel
 * fades in. Open_Menu fills localized text, rewires both buttons, picks the god or devil card art
 * and resting pose from the side flag, then runs Open_Anim. A click runs the caller's action and
 * then DisableButtons, which locks both buttons until the next Open_Menu resets them. Either
 * Close_Anim overload fades the panel out and, after 0.5 seconds, runs the completion callbacks
 * and clears altDoneEvent.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_Trial_Question : MonoBehaviour
{
    [SerializeField] private GameObject AnimationParent;
    [SerializeField] private GameObject Background;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI subtitle;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;
    [SerializeField] private GameObject UI_Card;
    [SerializeField] private Image cardImage;
    [SerializeField] private Image cardBorder;
    [SerializeField] private RectTransform godPos;
    [SerializeField] private RectTransform devilPos;
    [SerializeField] private CanvasGroup makariGraphic;
    [SerializeField] private CanvasGroup mukakiGraphic;

    private void OnEnable()
    {

    }

    /// <summary>
    /// The four text arguments are keys into the "TrialText" table, not display text. A null action
    /// hides its button, so a prompt can offer one choice or none.
    /// </summary>
    public void Open_Menu(string title, string subtitle, string optionYes, string optionNo, MainMenuHeroScoll.Heroes hero, bool side, int variation, UnityAction yesAction, UnityAction noAction)
    {
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", title, this.title);
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", subtitle, this.subtitle);
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", optionYes, yesButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", optionNo, noButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        // Clears listeners left from the previous opening, so a reused panel never fires old
        // actions alongside the new ones.
        yesButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();

        // Stops any dim tween that DisableButtons may still be running before alpha is restored to
        // 1. Otherwise that tween would pull the alpha back toward 0.5.
        LeanTween.cancel(yesButton.gameObject);
        LeanTween.cancel(noButton.gameObject);
        yesButton.GetComponent<CanvasGroup>().alpha = 1;
        noButton.GetComponent<CanvasGroup>().alpha = 1;
        yesButton.enabled = true;
        noButton.enabled = true;

        if (yesAction != null)
        {
            yesButton.gameObject.SetActive(true);
            yesButton.onClick.AddListener(yesAction);
            // DisableButtons is added after the caller's action, so the action runs first and both
            // buttons are then locked against a second answer.
            yesButton.onClick.AddListener(DisableButtons);
        }
        else
            yesButton.gameObject.SetActive(false);

        if (noAction != null)
        {
            noButton.gameObject.SetActive(true);
            noButton.onClick.AddListener(noAction);
            noButton.onClick.AddListener(DisableButtons);
        }
        else
            noButton.gameObject.SetActive(false);

        // The card variation comes from the hero's entry on the UI_Trial_Mat menu.
        var heroInfo = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Hero(hero);
        int variationGod = heroInfo.variationID;

        // Each variation owns two consecutive sprite indices: god uses 2v+1 and devil uses 2v+2.
        // For example, variationID 3 gives sprite 7 for god and 8 for devil.
        variationGod *= 2;

        if (side == true)
        {
            UpdateImageAsync(Resource_Master.Get_Hero_Sprite(hero, variationGod + 1), cardImage);
            UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.heroGod), cardBorder);
            // The card starts off-screen at x=1150 (the devil card at -1150) and eases to the
            // side's anchor position and rotation over 1 second. The side graphic fades in over 3
            // seconds.
            UI_Card.GetComponent<RectTransform>().anchoredPosition = new Vector2(1150, 0);

            LeanTween.move(UI_Card.GetComponent<RectTransform>(), godPos.anchoredPosition, 1).setEaseOutExpo();
            LeanTween.rotateLocal(UI_Card, godPos.eulerAngles, 1).setEaseOutExpo();
            LeanTween.alphaCanvas(makariGraphic, 1, 3).setEaseOutExpo();
        }
        else
        {
            UpdateImageAsync(Resource_Master.Get_Hero_Sprite(hero, variationGod + 2), cardImage);
            UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.heroDevil), cardBorder);
            UI_Card.GetComponent<RectTransform>().anchoredPosition = new Vector2(-1150, 0);

            LeanTween.move(UI_Card.GetComponent<RectTransform>(), devilPos.anchoredPosition, 1).setEaseOutExpo();
            LeanTween.rotateLocal(UI_Card, devilPos.eulerAngles, 1).setEaseOutExpo();
            LeanTween.alphaCanvas(mukakiGraphic, 1, 3).setEaseOutExpo();
        }

        Open_Anim();
    }

    /// <summary>
    /// Cancels running panel tweens first so a close fade still in progress cannot fight the open.
    /// It then resets the panel to transparent at 1.1 scale, fades it in over 0.5 seconds and
    /// settles the scale to 1 over 2 seconds.
    /// </summary>
    private void Open_Anim()
    {
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
        LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);

        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();

        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();
    }

    /// <summary>
    /// Setting Button.enabled to false stops clicks. Only Open_Menu turns the buttons back on.
    /// </summary>
    public void DisableButtons()
    {
        LeanTween.alphaCanvas(yesButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(noButton.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo();
        yesButton.enabled = false;
        noButton.enabled = false;
    }

    /// <summary>
    /// Expects altDoneEvent to be set beforehand. It runs once the 0.5 second fade ends and is then
    /// cleared so it fires only once.
    /// </summary>
    public void Close_Anim()
    {
        LeanTween.cancel(AnimationParent);

        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

        LeanTween.delayedCall(0.5f, () =>
        {
            altDoneEvent();
            altDoneEvent = null;
        });
    }

    public void Close_Anim(UnityAction doneEvent)
    {
        LeanTween.cancel(AnimationParent);

        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

        // Runs doneEvent first, then altDoneEvent if one is set, then clears altDoneEvent so a
        // later close does not repeat it.
        LeanTween.delayedCall(0.5f, () =>
        {
            doneEvent();
            altDoneEvent?.Invoke();
            altDoneEvent = null;
        });
    }
    /// <summary>
    /// This is fire-and-forget. The image is blacked out only when it has no sprite yet, so an
    /// existing sprite stays visible while the load runs. Once loaded, the color fades from black
    /// to white over 0.1 seconds.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null)
            img.color = Color.black;
        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) => { 
            img.color = Color.Lerp(Color.black, Color.white, val); 
            }).setEaseOutExpo();
    }
    /// <summary>
    /// Public completion hook that both Close_Anim overloads consume and then clear.
    /// </summary>
    public UnityAction altDoneEvent;
}
