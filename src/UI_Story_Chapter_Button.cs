/*
 * A chapter button in the story menu that tracks hover and selection for its highlight. When
 * clicked, it opens its chapter's subchapter list on the owning UI_Story_Chapter. Buttons
 * coordinate through the "ChapterClick" event: the clicked button raises it, uses its clicked flag
 * to ignore that event once, and every other listener closes. While open, the highlight state is
 * frozen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Story_Chapter_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private UI_Story_Chapter parent;
    /// <summary>
    /// While true, highlight and unhighlight visuals are skipped and further clicks are ignored.
    /// </summary>
    private bool open;
    /// <summary>
    /// Chooses one of two highlight background colours; UI_Story_Chapter passes the player's
    /// lightSkin setting.
    /// </summary>
    private bool side;
    public TextMeshProUGUI chapterName;
    public TextMeshProUGUI newText;
    public GameObject arrow;
    public GameObject cmLogo;
    public GameObject bookmark;
    public CanvasGroup gradient;
    private ChapterInfo data;
    private bool isSelected;
    private bool isMoused;
    /// <summary>
    /// Set by OnClilck so this button's own ChapterClick event does not close it.
    /// </summary>
    private bool clicked;
    //------------------------------------------------------------------
    //                      Initialisation
    //------------------------------------------------------------------
    public void Init(UI_Story_Chapter parent, ChapterInfo data, bool hasBookmark, bool isAvailable, bool hasNew, bool side)
    {
        this.data = data;
        this.side = side;
        this.parent = parent;

        if (hasBookmark) bookmark.SetActive(true);
        else bookmark.SetActive(false);

        // The new label is filled and shown only when hasNew is true; otherwise its alpha stays as
        // set in the prefab.
        if (hasNew)
        {
            base.GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_NEW_TITLE", newText);
            newText.GetComponent<CanvasGroup>().alpha = 1f;
        }
        
        gameObject.GetComponent<Button>().onClick.AddListener(OnClilck);
        
        // This subscription is removed in OnDestroy.
        EventManager.StartListening("ChapterClick", UnClick);
        base.GetComponent<Text_Resrouces>().Get_String("StoryText", data.TitleKey, chapterName);
        // The chapter image loads in the background and fades in when ready.
        UpdateImageAsync(Resource_Master.Get_Graphic(data.ImageKey), cmLogo.GetComponent<Image>());

        Unhighlight();
    }
    //------------------------------------------------------------------
    //                      Functionality
    //------------------------------------------------------------------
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
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Passby_SubTab_Play");
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        Unhighlight();
    }

    public void Highlight()
    {
        // Centring runs even for an open button, so keyboard navigation keeps the item in view.
        transform.parent.parent.gameObject.GetComponent<ScrollRectEnsureVisible>().CenterOnItem(gameObject.GetComponent<RectTransform>());
        if (open) return;
        
        Color col;
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        Color back;
        if (side) ColorUtility.TryParseHtmlString("#330000", out back);
        else ColorUtility.TryParseHtmlString("#301D36", out back);
        
        GetComponent<Image>().color = back;
        
        LeanTween.cancel(cmLogo.transform.parent.gameObject);
        LeanTween.scale(cmLogo.transform.parent.gameObject.GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 1f, 0.5f);
    }

    void Unhighlight()
    {
        // An open chapter keeps its highlighted look.
        if (open) return;
        Color col = Color.black;
        col.a = 0.8f;
        GetComponent<Image>().color = col;
        LeanTween.cancel(cmLogo.transform.parent.gameObject);
        LeanTween.scale(cmLogo.transform.parent.gameObject.GetComponent<RectTransform>(), new Vector3(0.9f, 0.9f, 1f), 0.5f).setEaseOutExpo();
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();
        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 0f, 0.5f);
    }

    public void OnClilck()
    {
        // Repeat clicks on the open chapter do nothing.
        if (open) return;
        open = true;
        clicked = true;
        LeanTween.cancel(arrow);
        LeanTween.alphaCanvas(arrow.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        arrow.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        LeanTween.moveY(arrow.GetComponent<RectTransform>(), 15f, 0.5f).setEaseOutExpo();
        // The event is raised before Open_SubChapter, so other buttons reset before the new list
        // is built.
        EventManager.TriggerEvent("ChapterClick");
        parent.Open_SubChapter(data);
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Click-TopChapter_Sound");
    }

    public void UnClick()
    {
        // The sender consumes its flag and stays open; the next ChapterClick from another button
        // will close it.
        if (clicked)
        {
            clicked = false;
            return;
        }
        open = false;
        LeanTween.cancel(arrow);
        Unhighlight();
        arrow.GetComponent<CanvasGroup>().alpha = 0f;
    }

    void OnDestroy()
    {
        EventManager.StopListening("ChapterClick", UnClick);
    }

    async void UpdateImageAsync(System.Threading.Tasks.Task<Sprite> task, Image img)
    {
        // The image stays hidden until the sprite arrives, then fades in over 0.5 s.
        img.transform.GetComponent<CanvasGroup>().alpha = 0f;
        Sprite sp = await task;
        img.sprite = sp;
        LeanTween.alphaCanvas(img.transform.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
    }
    //------------------------------------------------------------------
}
