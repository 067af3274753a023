/*
 * Drives one sub-chapter entry in a chapter's list: Init fills its index, title, status labels and
 * icon, and puts it in the plain state. Pointer enter and selection highlight it. Highlighting
 * tints it by the side flag, asks the parent UI_Story_Chapter to show this sub-chapter's
 * background and scrolls the list to centre the entry. A click opens a "UI_Story_Begin" screen for
 * this sub-chapter's data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Threading.Tasks;


public class UI_Story_SubChapter_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private UI_Story_Chapter parent;

    private SubChapterInfo data;
    private int position;
    private bool bookmark;
    private bool side;
    private bool complete;

    public GameObject cmLogo;
    public TextMeshProUGUI index;
    public TextMeshProUGUI subChapterName;

    public TextMeshProUGUI buttonText;

    public TextMeshProUGUI clearedText;
    public TextMeshProUGUI newText;

    public CanvasGroup gradient;

    public GameObject buttonParent;

    private bool isSelected;
    private bool isMoused;

    /// <summary>
    /// Init must run before any highlight, because Highlight uses parent and data.
    /// </summary>
    public void Init(UI_Story_Chapter parent, int index, SubChapterInfo subChapter, bool complete, bool bookmark, bool side)
    {
        this.parent = parent;
        this.bookmark = bookmark;
        this.side = side;
        this.complete = complete;

        data = subChapter;
        position = index;

        // The index shows as a dot followed by the number. For index 3 it shows ".3".
        this.index.text = "." + index.ToString();

        GetComponent<Text_Resrouces>().Get_String("StoryText", data.TitleKey, subChapterName);

        // The button text is chosen in priority order. A bookmarked sub-chapter reads as continue
        // even when it is also complete, a completed one reads as replay, and any other reads as
        // new.
        if (bookmark)
        {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_CONTINUE_BUTTON", buttonText);
        } else if (complete)
        {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_REPLAY_BUTTON", buttonText);
        } else
        {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_NEW_BUTTON", buttonText);
        }

        // Exactly one of the two status labels is made visible: cleared for a completed
        // sub-chapter, new otherwise.
        if (complete)
        {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_CLEARED_TITLE", clearedText);
            clearedText.GetComponent<CanvasGroup>().alpha = 1f;
        } else
        {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_NEW_TITLE", newText);
            newText.GetComponent<CanvasGroup>().alpha = 1f;
        }

        UpdateIconAsync(Resource_Master.Get_Graphic(data.ImageKey), cmLogo.transform.GetChild(0).GetComponent<Image>());

        GetComponent<Button>().onClick.AddListener(OnClick);

        // Sets the resting look straight away, so every entry starts unhighlighted and with its
        // buttons hidden.
        Unhighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;

        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;

        Unhighlight();
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;

        Highlight();

        // Only keyboard or controller selection plays the hover sound. Pointer enter highlights
        // the entry without any sound.
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Hovering-SubChapter");
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;

        Unhighlight();
    }

    /// <summary>
    /// The background colour depends on side, with one colour for true and another for false. The
    /// panel alpha is tweened to 1, the same target Unhighlight uses.
    /// </summary>
    public void Highlight()
    {
        Color oc;
        ColorUtility.TryParseHtmlString("#E9C668", out oc);

        Color nc;
        if (side)
        {
            ColorUtility.TryParseHtmlString("#330000", out nc);
        } else
        {
            ColorUtility.TryParseHtmlString("#301D36", out nc);
        }

        transform.GetChild(0).GetComponent<Image>().color = nc;
        index.color = oc;
        subChapterName.color = oc;

        LeanTween.cancel(cmLogo.gameObject);
        LeanTween.scale(cmLogo.GetComponent<RectTransform>(), Vector3.one, .5f).setEaseOutExpo();

        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject.GetComponent<RectTransform>(), new Vector3(1.05f, 1.05f, 1f), .5f).setEaseOutExpo();

        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();

        LeanTween.alphaCanvas(gradient, 1f, .5f);

        buttonParent.SetActive(true);

        // Each highlight replaces the shared chapter background, so whichever entry was
        // highlighted last decides the background shown.
        parent.UpdateSubChapterBackground(data.BackgroundImage, data.backgroundImagePos);

        // Expects a ScrollRectEnsureVisible component on this entry's grandparent, which is the
        // scroll view holding the list.
        transform.parent.parent.GetComponent<ScrollRectEnsureVisible>().CenterOnItem(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Dims the first child to black at 80% alpha, turns the text white, shrinks the logo to 0.9
    /// and hides the action buttons.
    /// </summary>
    public void Unhighlight()
    {
        Color oc = Color.black;
        oc.a = .8f;

        transform.GetChild(0).GetComponent<Image>().color = oc;
        index.color = Color.white;
        subChapterName.color = Color.white;


        LeanTween.cancel(cmLogo.gameObject);
        LeanTween.scale(cmLogo.GetComponent<RectTransform>(), new Vector3(.9f, .9f,1f), .5f).setEaseOutExpo();

        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject.GetComponent<RectTransform>(), Vector3.one, .5f).setEaseOutExpo();

        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();

        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 0f, .5f);

        buttonParent.SetActive(false);
    }

    /// <summary>
    /// Each click loads and creates a new begin screen. The true argument is passed to
    /// UI_Story_Begin.Init as given.
    /// </summary>
    private async void OnClick()
    {
        GameObject storyBegin = Instantiate(await Resource_Master.Get_GameObject("UI_Story_Begin"));

        storyBegin.SetActive(true);

        storyBegin.GetComponent<UI_Story_Begin>().Init(data, true);

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_ClickSubChapter");
    }

    /// <summary>
    /// Hides the logo image, waits for the sprite to load, then fades it in over 0.5 seconds.
    /// </summary>
    private async void UpdateIconAsync(Task<Sprite> task, Image icon)
    {
        icon.transform.GetComponent<CanvasGroup>().alpha = 0;

        Sprite iconImage = await task;
        icon.sprite = iconImage;

        LeanTween.alphaCanvas(icon.transform.GetComponent<CanvasGroup>(), 1f, .5f).setEaseOutExpo();
    }
}
