/*
 * Builds and drives one row of the story save-slot menu, showing a slot's bookmark, chapter titles
 * and icon, and letting the player load, create or delete that slot. Init must run first: it reads
 * the bookmark passed in and the global StorySave state, fills the labels, sets hasSave and
 * isCurrent, and wires the Load and Delete buttons. Pointer and selection events then switch the
 * row between highlighted and plain looks, and those two flags decide which buttons appear. Load
 * and DoDelete change StorySave and then rebuild the whole menu through ResetMenu.
 */
using System.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using story;

public class UI_Story_Save_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public GameObject background;
    public RectTransform CMicon;
    public TextMeshProUGUI SlotName;
    public TextMeshProUGUI SlotNumber;
    public TextMeshProUGUI time;
    public TextMeshProUGUI chapter;
    public TextMeshProUGUI subChapter;
    public GameObject bookmark;
    public GameObject arrow;
    public Image topBar;
    public Image bottomBar;
    public GameObject loadButton;
    public GameObject deleteButton;
    public CanvasGroup gradient;

    public PlayerSaveObj playerSave;
    private ChapterLibraryObj chapterLibrary;

    /// <summary>
    /// True when the slot's bookmark has a time string; it decides which labels are shown and
    /// whether the delete button appears.
    /// </summary>
    private bool hasSave;
    /// <summary>
    /// True when this slot is StorySave's active slot; the current slot never shows its load button
    /// on highlight.
    /// </summary>
    private bool isCurrent;

    private int slotPos;
    private StorySave.BookmarkData bookmarkData;

    private bool isSelected;
    private bool isMoused;

    public void Init(int slotPos, StorySave.BookmarkData bookData)
    {
        chapterLibrary = System_Scriptable_Data_Library.instance.storyChapterLibrary;

        this.slotPos = slotPos;
        SlotNumber.text = (slotPos + 1).ToString();
        bookmarkData = bookData;

        // Both lookups go through the Text_Resrouces component on this row, keyed under the
        // "StoryText" table.
        GetComponent<Text_Resrouces>().Get_String("StoryText", "SAVE_SLOT_TITLE", SlotName);
        GetComponent<Text_Resrouces>().Get_String("StoryText", "SAVE_DELETE_BUTTON", deleteButton.GetComponent<TextMeshProUGUI>());

        // The row background colour depends on the player's skin setting, so playerSave must
        // already be assigned when Init runs.
        Color bc;
        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#330000", out bc);
        } else
        {
            ColorUtility.TryParseHtmlString("#301D36", out bc);
        }
        background.GetComponent<Image>().color = bc;

        if (slotPos == StorySave.slot)
        {
            bookmark.SetActive(true);
            isCurrent = true;

            // For slot 0 only, the loop checks whether any of slots 0 to 2 has a time string. If
            // none does, slot 0 is stamped with the current time, so the active first slot counts
            // as saved from then on. The bookData passed in is not updated by this stamp.
            if (slotPos == 0)
            {
                bool bookDataNone = false;

                for (int i = 0; i < 3; i++)
                {
                    if (!string.IsNullOrEmpty(StorySave.GetBookmarkData(i).timeString))
                    {
                        bookDataNone = true;
                    }
                }

                if (!bookDataNone)
                {
                    StorySave.BookmarkData tempBookData = StorySave.GetBookmarkData(slotPos);
                    tempBookData.timeString = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                    StorySave.PushBookmarkData(StorySave.slot, tempBookData);
                }
            }
        } else
        {
            bookmark.SetActive(false);
            isCurrent = false;
        }

        // An empty or null time string is the only marker of an empty slot.
        if (string.IsNullOrEmpty(bookData.timeString))
        {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "SAVE_EMPTY_SLOT", chapter);
            
            hasSave = false;
        } else
        {
            hasSave = true;

            time.text = bookData.timeString;
        }

        if (hasSave)
        {
            // A new blank instance stands in until a sub-chapter whose asset name equals the saved
            // name replaces it. If several match, the last one in library order wins.
            SubChapterInfo tempSubInfo = ScriptableObject.CreateInstance<SubChapterInfo>();
            foreach (ChapterInfo c in chapterLibrary.Chapters)
            {
                foreach (SubChapterInfo sc in c.SubChapters)
                {
                    if (sc.name == bookData.subChapterName)
                        tempSubInfo = sc;
                }
            }

            // When no match was found, or the match has an empty title key, the row falls back to
            // the first sub-chapter of the first chapter. That needs the library to have at least
            // one chapter with one sub-chapter.
            if (string.IsNullOrEmpty(tempSubInfo.TitleKey))
            {
                GetComponent<Text_Resrouces>().Get_String("StoryText", chapterLibrary.Chapters[0].TitleKey, chapter);
                GetComponent<Text_Resrouces>().Get_String("StoryText", chapterLibrary.Chapters[0].SubChapters[0].TitleKey, subChapter);
                UpdateIconAsync(Resource_Master.Get_Graphic(chapterLibrary.Chapters[0].SubChapters[0].ImageKey), CMicon.GetComponent<Image>());
            }
            else
            {
                GetComponent<Text_Resrouces>().Get_String("StoryText", tempSubInfo.parentChapter.TitleKey, chapter);
                GetComponent<Text_Resrouces>().Get_String("StoryText", tempSubInfo.TitleKey, subChapter);
                UpdateIconAsync(Resource_Master.Get_Graphic(tempSubInfo.ImageKey), CMicon.GetComponent<Image>());
            }

            string loadString = "SAVE_LOAD_BUTTON";
            GetComponent<Text_Resrouces>().Get_String("StoryText", loadString, loadButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        } else
        {
            string createString = "SAVE_CREATE_BUTTON";
            GetComponent<Text_Resrouces>().Get_String("StoryText", createString, loadButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

            deleteButton.SetActive(false);
        }

        // Listeners are added on every Init call, so calling Init twice on one row would run Load
        // or Delete twice per click.
        loadButton.GetComponent<Button>().onClick.AddListener(Load);

        deleteButton.GetComponent<Button>().onClick.AddListener(Delete);

        // Selecting the current slot's button fires OnSelect, which highlights it as the menu
        // opens.
        if (isCurrent)
            GetComponent<Button>().Select();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;

        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;

        UnHighlight();
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;

        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;

        UnHighlight();
    }

    /// <summary>
    /// Swaps the row's palette: the top bar takes the accent colour, the bottom bar takes the same
    /// colour at 30% alpha, and the text turns black. The previous tweens are cancelled before new
    /// ones start, so quick enter and exit events can't leave two scale tweens fighting over the
    /// row.
    /// </summary>
    public void Highlight()
    {
        Color oc;
        ColorUtility.TryParseHtmlString("#E9C668", out oc);

        topBar.color = oc;
        oc.a = .3f;
        bottomBar.color = oc;
        bookmark.GetComponent<Image>().color = Color.black;
        SlotName.color = Color.black;
        SlotNumber.color = Color.black;
        time.color = Color.black;

        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 1f, .5f).setEaseOutExpo();

        LeanTween.cancel(CMicon.transform.parent.gameObject);
        LeanTween.scale(CMicon.transform.parent.GetComponent<RectTransform>(), Vector2.one, .5f).setEaseOutExpo();

        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject.GetComponent<RectTransform>(), new Vector3(1.05f, 1.05f, 1f), .5f).setEaseOutExpo();

        arrow.SetActive(true);

        // The current slot's load button stays hidden, so the player can't reload the slot that is
        // already active.
        if (!isCurrent)
            loadButton.SetActive(true);

        if (hasSave)
            deleteButton.SetActive(true);
    }

    /// <summary>
    /// Returns the row to its resting look. The icon holder shrinks to 0.9 and the row to scale 1,
    /// and the buttons that Highlight showed are hidden again under the same isCurrent and hasSave
    /// rules.
    /// </summary>
    public void UnHighlight()
    {
        Color oc;
        ColorUtility.TryParseHtmlString("#E9C668", out oc);

        Color nc = Color.black;
        nc.a = .3f;

        topBar.color = nc;
        bottomBar.color = nc;
        bookmark.GetComponent<Image>().color = oc;
        SlotName.color = oc;
        SlotNumber.color = oc;
        time.color = oc;

        LeanTween.cancel(gradient.gameObject);
        LeanTween.alphaCanvas(gradient, 0f, .5f).setEaseOutExpo();

        LeanTween.cancel(CMicon.transform.parent.gameObject);
        LeanTween.scale(CMicon.transform.parent.GetComponent<RectTransform>(), new Vector2(.9f, .9f), .5f).setEaseOutExpo();

        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject.GetComponent<RectTransform>(), Vector3.one, .5f).setEaseOutExpo();

        arrow.SetActive(false);

        if (!isCurrent)
            loadButton.SetActive(false);

        if (hasSave)
            deleteButton.SetActive(false);
    }

    public void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
    }

    /// <summary>
    /// Hides the icon, waits for the sprite task to finish, then fades the icon in over 0.5
    /// seconds. Init does not wait for it.
    /// </summary>
    private async void UpdateIconAsync(Task<Sprite> task, Image icon)
    {
        icon.transform.GetComponent<CanvasGroup>().alpha = 0;

        Sprite iconImage = await task;
        icon.sprite = iconImage;

        LeanTween.alphaCanvas(icon.transform.GetComponent<CanvasGroup>(), 1f, .5f).setEaseOutExpo();
    }

    /// <summary>
    /// Makes this slot the active one first, so StorySave.slot equals slotPos when an empty slot is
    /// stamped with the current time.
    /// </summary>
    public void Load()
    {
        StorySave.UpdateSlot(slotPos);

        if (!hasSave)
        {
            StorySave.BookmarkData tempBookData = StorySave.GetBookmarkData(slotPos);
            tempBookData.timeString = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            StorySave.PushBookmarkData(StorySave.slot, tempBookData);
        }
        
        ResetMenu();
    }

    /// <summary>
    /// Opens a confirmation notification. The first callback deletes the slot and the second puts
    /// the selection back on this row.
    /// </summary>
    public void Delete()
    {
        NotificationMaster.notification tempNot = new NotificationMaster.notification(
            2,
            NotificationMaster.NotificationType.notice,
            1f,
            () =>
            {
                DoDelete();
            },
            () =>
            {
                DontDelete();
            });

        NotificationMaster.instance.NewNotification(tempNot);
    }

    public void DoDelete()
    {
        // Clears the saved flags for this slot and then rebuilds the menu so every row shows the
        // new state.
        StorySave.ResetAllFlags(slotPos);

        ResetMenu();
    }

    public void DontDelete()
    {
        GetComponent<Button>().Select();
    }

    /// <summary>
    /// Raises "ResetSave" before creating a fresh save menu from the "UI_Story_Save" prefab. The
    /// new instance is switched on explicitly after it is created.
    /// </summary>
    public async void ResetMenu()
    {
        EventManager.TriggerEvent("ResetSave");

        GameObject save = Instantiate(await Resource_Master.Get_GameObject("UI_Story_Save"));
        save.SetActive(true);
    }
}
