/*
 * Shows on-screen notifications of four kinds (sliding push tiles, wider verbose tiles, coin-gain
 * tiles, and modal notices with a Yes button) from a single persistent instance. NewNotification
 * is the entry point: it lazily loads the localized text table, queues the request by retrying
 * every 0.05s while another notification is active, then hands it to one Display method. Each
 * Display method resets its panel, fills in text, starts the slide and fade tweens, and then
 * either schedules its matching Close method or waits for a "NotificationDone" event or a select
 * press. All kinds share the ActiveNotification flag, which the Close methods clear at the end of
 * their tweens; that flag both releases the queue and stops the background scroll coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using USE_ScriptableObjectDropdown;
using static MatchFinder;

public class NotificationMaster : MonoBehaviour
{
    /// <summary>
    /// One notification request, passed by value. textID is a row in the text table, except that
    /// resourceCoin shows it as the "+N" amount and a notice with -1 shows a fixed Yes/No dialog.
    /// time is how long the tile stays up in seconds, and -1 means it stays until
    /// "NotificationDone" is raised.
    /// </summary>
    public struct notification
    {
        public int textID;
        public float time;
        public NotificationType type;
        /// <summary>
        /// Run when the notification finishes closing; for a notice only the Yes path calls it.
        /// </summary>
        public UnityAction pass;
        public UnityAction cancel;

        public notification(int id, NotificationType notifyType, float time, UnityAction pass, UnityAction cancel = null)
        {
            this.textID = id;
            this.type = notifyType;
            this.time = time;
            this.pass = pass;
            this.cancel = cancel;
        }
    }

    // NOTICE:: Editing this class will need to be revised because of GameObjects moving around 

    private enum LocalizationColumOrder
    {
        /// <summary>
        /// Columns per locale in the text table; id is listed but excluded from the per-locale
        /// stride, so each locale spans four columns.
        /// </summary>
        id = 0,
        heading = 1,
        line = 2,
        yes = 3,
        no = 4,
    }

    /// <summary>
    /// Selects which Display method NewNotification runs; only notice blocks the screen and takes
    /// input.
    /// </summary>
    public enum NotificationType
    {
        push, notice, verbrosePush, resourceCoin
    }

    /// <summary>
    /// Dimming layer behind notices, faded to 0.75 alpha while one is open.
    /// </summary>
    [SerializeField] CanvasGroup NoticeBackground;

    /// <summary>
    /// Scene panels that are reused for every push, verbose and coin notification; their child
    /// order is hard-wired by the GetChild paths below.
    /// </summary>
    [SerializeField] GameObject Push;
    [SerializeField] GameObject Verbrose;
    /// <summary>
    /// Prefab cloned for each notice and destroyed when it closes.
    /// </summary>
    [SerializeField] GameObject Notice;
    [SerializeField] GameObject ResourceCoin;

    /// <summary>
    /// Singleton set in Start; a second instance destroys its own GameObject.
    /// </summary>
    public static NotificationMaster instance;
    public PlayerSaveObj playerSave;
    public LocalSave localSave;

    int numberOfLocale = 0;

    /// <summary>
    /// True from the moment a notification is displayed until its close sequence ends; it gates the
    /// queue in NewNotification and keeps ScrollBar running.
    /// </summary>
    bool ActiveNotification = false;
    // The listener that closes the waiting notification on "NotificationDone"; its close removes it.
    UnityAction closeOnDone;

    /// <summary>
    /// Static, so the table is parsed once and shared by every instance.
    /// </summary>
    static Csv notificationText;

    /// <summary>
    /// Texture-offset units per second along x and y for the scrolling tile background.
    /// </summary>
    [SerializeField] float scrollSpeed;
    [SerializeField] float scrollySpeed;

    public int settingMenuLocale = 0;

    private const string fileName = "NotificationText";

    /// <summary>
    /// Tile background tints, chosen by playerSave.lightSkin.
    /// </summary>
    Color god;
    Color devil;

    /// <summary>
    /// Kind of the notification now showing; used with ActiveNotification to decide whether a new
    /// request waits.
    /// </summary>
    NotificationType currentNotificationDisplayed;
    /// <summary>
    /// Latest cloned notice; CloseNotice destroys whichever object this points to at close time.
    /// </summary>
    GameObject currentNotice;

    // --------------------- TEXT --------------------- //

    private void Start()
    {
        // The save references are fetched before the singleton check, so a duplicate briefly sets
        // them before it is destroyed.
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        localSave = System_Scriptable_Data_Library.instance.UI_LocalSave;

        ColorUtility.TryParseHtmlString("#230000", out god);
        ColorUtility.TryParseHtmlString("#301D36", out devil);


        // The first instance survives scene loads; later ones remove themselves, and their
        // OnDestroy also logs the error.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);

            // The same column count read first is used to parse the table, so both reads must use
            // the same resource.
            if (notificationText == null)
            {
                int colums = Csv.TryReadNofCol(Resources.Load<TextAsset>(fileName));
                Csv.TryReadFromFile(Resources.Load<TextAsset>(fileName), colums, out notificationText);
            }
        }       
        else
            Destroy(this.gameObject);
    }

    /// <summary>
    /// Waits for the localization system to initialize before displaying, because the text lookup
    /// reads LocalizationSettings.SelectedLocale.
    /// </summary>
    public IEnumerator NewNotificationAsync(notification newItem)
    {
        yield return LocalizationSettings.InitializationOperation;

        NewNotification(newItem);
    }

    public void NewNotification(notification newItem)
    {
        // Covers calls that arrive before Start has loaded the table.
        if (notificationText == null)
        {
            int colums = Csv.TryReadNofCol(Resources.Load<TextAsset>(fileName));
            Csv.TryReadFromFile(Resources.Load<TextAsset>(fileName), colums, out notificationText);
        }


        // Clears the UI selection for a notice even when the request will wait, and again on each
        // retry.
        if (NotificationType.notice == newItem.type)
            EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);


        // Waiting happens in two cases: the new item is a notice, or neither the current nor the
        // new item is a notice. A push arriving while a notice is open is displayed at once over
        // it.
        if (ActiveNotification)
        {
            // IF: New notification is a Notice, and the current is not, WAIT
            // IF: New notification is a Notice, and the current IS, Recall with any notification for Reassignment of Notice
            // IF: New notification is not a Notice, but may be be overwritten by a Notice, WAIT

            if ((currentNotificationDisplayed != NotificationType.notice && newItem.type != NotificationType.notice)
                || newItem.type == NotificationType.notice)
            {
                // Polls every 0.05s on this GameObject until a Close method clears
                // ActiveNotification; queued requests are not ordered, since each retries on its
                // own.
                LeanTween.delayedCall(gameObject, 0.05f, () =>
                {
                    NewNotification(newItem);
                });

                return;
            }
        }


        // Exactly one panel is driven per request; enum values outside these four show nothing but
        // still mark the manager active.
        switch (newItem.type)
        {
            case NotificationType.push:
                DisplayPush(newItem);
                break;
            case NotificationType.notice:
                DisplayNotice(newItem);
                break;
            case NotificationType.verbrosePush:
                DisplayVerbrose(newItem);
                break;
            case NotificationType.resourceCoin:
                DisplayCoin(newItem);
                break;
        }

        // Set only after display, so a notice can read the previous kind when it retries.
        currentNotificationDisplayed = newItem.type;
        ActiveNotification = true;

        Camera_Check();
    }

    public void Camera_Check()
    {
    }

    /// <summary>
    /// Restarts the push tile from a known state; cancelling first also drops pending delayed calls
    /// from an earlier ClosePush, such as a SetActive(false) that would hide this new tile.
    /// </summary>
    private void DisplayPush(notification newItem)
    {
        // Stop Tweening //

        LeanTween.cancel(Push);
        LeanTween.cancel(Push.transform.GetChild(0).gameObject);
        LeanTween.cancel(Push.transform.GetChild(0).GetChild(0).gameObject);
        LeanTween.cancel(Push.transform.GetChild(0).GetChild(1).gameObject);
        LeanTween.cancel(Push.transform.GetChild(0).GetChild(2).gameObject);

        // Reset Alphas //

        Push.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;
        // The heading and line CanvasGroups start hidden and fade in after the slide.
        Push.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0f;

        // Set To Start //

        Push.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(500, -29);
        // Places the tile and its background 500 units to the right, off screen, so the moveX
        // tweens slide them in.
        Push.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(500, 0);

        // Set Notification and display text //

        Push.SetActive(true);

        if (playerSave.lightSkin)
            Push.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = god;
        else
            Push.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = devil;

        // The scroller runs only while ActiveNotification is true; that flag is set at the end of
        // NewNotification, after this call, and the coroutine's first step runs before then.
        StartCoroutine(ScrollBar(Push.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject));

        // ---- Audio Change ---- //
        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_PassiveNotification", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        // ---- //

        Dictionary<string, string> localized = GetLocalizedNotificationText(newItem.textID);

        // Looked up from the table row of textID in the selected locale's columns; underscores in
        // the line have already become line breaks.
        Push.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = localized["heading"];
        Push.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = localized["line"]; 

        // Start Tween // 

        LeanTween.moveX(Push.transform.GetChild(0).GetComponent<RectTransform>(), 20, 0.5f).setEaseOutExpo();
        // The tile reaches x 20 in 0.5s and its background reaches 0 in 1s, both easing out.
        LeanTween.moveX(Push.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), 0, 1f).setEaseOutExpo();
        // Text fades in once the tile has arrived, 0.5s after display.
        LeanTween.delayedCall(Push, 0.5f, () => LeanTween.alphaCanvas(Push.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(Push, 0.5f, () => LeanTween.alphaCanvas(Push.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
        

        // If the notification has time assigned to it, proceed with destroying, else reassign to wait for player input //
        if (newItem.time != -1)
            ClosePush(newItem);
        else
        {
            // The change is to the local copy that the lambda captures, so when the event fires
            // the close delays become 0s, 0.3s and 1.8s.
            newItem.time = -0.5f;
            // The lambda is stored in closeOnDone so that the Close method can unregister exactly
            // this listener.
            EventManager.StartListening("NotificationDone", closeOnDone = () => ClosePush(newItem));
        }
    }

    /// <summary>
    /// Schedules the reverse animation relative to now; all delays are on the Push object, so a new
    /// DisplayPush cancels them.
    /// </summary>
    private void ClosePush(notification newItem)
    {
        // Removes the waiting listener if one was stored.
        EventManager.StopListening("NotificationDone", closeOnDone);

        // Tween in reverse //

        LeanTween.delayedCall(Push, newItem.time + 0.5f, () => LeanTween.alphaCanvas(Push.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(Push, newItem.time + 0.5f, () => LeanTween.alphaCanvas(Push.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(Push, newItem.time + 0.8f, () => LeanTween.moveX(Push.transform.GetChild(0).GetComponent<RectTransform>(), 500, 1f).setEaseOutExpo());
        LeanTween.delayedCall(Push, newItem.time + 0.8f, () => LeanTween.moveX(Push.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), 500, 0.8f).setEaseOutExpo());

        // Reset isActive and Disactivate Push //

        LeanTween.delayedCall(Push, newItem.time + 2.3f, () => ActiveNotification = false);
        // The flag, the hide and the pass callback all fire together at time + 2.3s, after the
        // slide-out has finished.
        LeanTween.delayedCall(Push, newItem.time + 2.3f, () => Push.SetActive(false));

        if(newItem.pass != null)
            LeanTween.delayedCall(Push, newItem.time + 2.3f, () => newItem.pass());
    }

    /// <summary>
    /// Same sequence as DisplayPush on the wider Verbrose panel, which starts and exits 700 units
    /// to the right. It clears three text alphas but fades in only the heading and line.
    /// </summary>
    private void DisplayVerbrose(notification newItem)
    {
        // Stop Tweening //

        LeanTween.cancel(Verbrose);
        LeanTween.cancel(Verbrose.transform.GetChild(0).gameObject);
        LeanTween.cancel(Verbrose.transform.GetChild(0).GetChild(0).gameObject);
        LeanTween.cancel(Verbrose.transform.GetChild(0).GetChild(1).gameObject);
        LeanTween.cancel(Verbrose.transform.GetChild(0).GetChild(2).gameObject);
        LeanTween.cancel(Verbrose.transform.GetChild(0).GetChild(3).gameObject);
        

        // Reset Alphas //

        Verbrose.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;
        Verbrose.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0f;
        Verbrose.transform.GetChild(0).GetChild(3).GetComponent<CanvasGroup>().alpha = 0f;

        // Set To Start //

        Verbrose.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(700, -29);
        Verbrose.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(700, 0);

        // Set Notification and display text //

        Verbrose.SetActive(true);

        if (playerSave.lightSkin)
            Verbrose.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = god;
        else
            Verbrose.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = devil;

        StartCoroutine(ScrollBar(Verbrose.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject));

        // ---- Audio Change ---- //
        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_PassiveNotification", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        // ---- //

        Dictionary<string, string> localized = GetLocalizedNotificationText(newItem.textID);

        Verbrose.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = localized["heading"];
        Verbrose.transform.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = localized["line"];
        
        // Start Tween // 

        LeanTween.moveX(Verbrose.transform.GetChild(0).GetComponent<RectTransform>(), 20, 0.5f).setEaseOutExpo();
        LeanTween.moveX(Verbrose.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), 0, 1f).setEaseOutExpo();
        LeanTween.delayedCall(Verbrose, 0.5f, () => LeanTween.alphaCanvas(Verbrose.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(Verbrose, 0.5f, () => LeanTween.alphaCanvas(Verbrose.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());

        // If the notification has time assigned to it, proceed with destroying, else reassign to wait for player input //
        if (newItem.time != -1)
            CloseVerbrose(newItem);
        else
        {
            // Same -0.5 shift as in DisplayPush, so the event-driven close runs early.
            newItem.time = -0.5f;
            EventManager.StartListening("NotificationDone", closeOnDone = () => CloseVerbrose(newItem));
        }
    }

    /// <summary>
    /// Mirrors ClosePush with a 700-unit exit; the timings are identical.
    /// </summary>
    private void CloseVerbrose(notification newItem)
    {
        EventManager.StopListening("NotificationDone", closeOnDone);

        // Tween in reverse //

        LeanTween.delayedCall(Verbrose, newItem.time + 0.5f, () => LeanTween.alphaCanvas(Verbrose.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(Verbrose, newItem.time + 0.5f, () => LeanTween.alphaCanvas(Verbrose.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(Verbrose, newItem.time + 0.8f, () => LeanTween.moveX(Verbrose.transform.GetChild(0).GetComponent<RectTransform>(), 700, 1f).setEaseOutExpo());
        LeanTween.delayedCall(Verbrose, newItem.time + 0.8f, () => LeanTween.moveX(Verbrose.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), 700, 0.8f).setEaseOutExpo());

        // Reset isActive and Disactivate Push //

        LeanTween.delayedCall(Verbrose, newItem.time + 2.3f, () => ActiveNotification = false);
        LeanTween.delayedCall(Verbrose, newItem.time + 2.3f, () => Verbrose.SetActive(false));

        if (newItem.pass != null)
            LeanTween.delayedCall(Verbrose, newItem.time + 2.3f, () => newItem.pass());
    }

    /// <summary>
    /// Decides how a notice closes. With time -1 it registers the "NotificationDone" listener and
    /// ends. Otherwise it polls the select button once per frame and closes with Yes on the first
    /// frame it reports true.
    /// </summary>
    private IEnumerator WaitForPlayerInput(notification newItem)
    {
        if (newItem.time == -1)
        {
            newItem.time = -0.5f;
            EventManager.StartListening("NotificationDone", closeOnDone = () => CloseNotice(newItem, true));
            yield break;
        }

        while (!Input_Master.instance.GetSelectButton())
            yield return null;

        CloseNotice(newItem, true);
    }

    /// <summary>
    /// Coin tile: it first shows "+textID", then at 2.25s swaps the text for the time field
    /// formatted as a whole number. It always closes after 5s, whatever the time field holds.
    /// </summary>
    private void DisplayCoin(notification newItem)
    {
        // Stop Tweening //

        LeanTween.cancel(ResourceCoin);
        // Cancelling clears the pending CloseCoin from an earlier coin, so a new coin restarts the
        // 5-second life.
        LeanTween.cancel(ResourceCoin.transform.GetChild(0).gameObject);
        LeanTween.cancel(ResourceCoin.transform.GetChild(0).GetChild(0).gameObject);
        LeanTween.cancel(ResourceCoin.transform.GetChild(0).GetChild(1).gameObject);
        LeanTween.cancel(ResourceCoin.transform.GetChild(0).GetChild(2).gameObject);


        // Reset Alphas //

        ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;
        ResourceCoin.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>().alpha = 0f;

        // Set To Start //

        ResourceCoin.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(500, -29);
        // Starts off screen at x 500, like the push tile.
        ResourceCoin.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(500, 0);

        // Set Notification and display text //

        ResourceCoin.SetActive(true);

        if (playerSave.lightSkin)
            ResourceCoin.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = god;
        else
            ResourceCoin.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = devil;

        StartCoroutine(ScrollBar(ResourceCoin.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject));

        // ---- Audio Change ---- //
        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_PassiveNotification", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        // ---- //

        ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = "+" + newItem.textID.ToString();

        // Start Tween // 

        LeanTween.moveX(ResourceCoin.transform.GetChild(0).GetComponent<RectTransform>(), 20, 0.5f).setEaseOutExpo();
        // The slide-in uses the same targets and durations as the push tile.
        LeanTween.moveX(ResourceCoin.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), 0, 1f).setEaseOutExpo();
        LeanTween.delayedCall(ResourceCoin, 0.5f, () => LeanTween.alphaCanvas(ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
        LeanTween.delayedCall(ResourceCoin, 0.5f, () => LeanTween.alphaCanvas(ResourceCoin.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());

        // The amount fades out over 0.25s, the text is replaced at 2.25s, then it fades back in.
        LeanTween.delayedCall(ResourceCoin, 2.0f, () => LeanTween.alphaCanvas(ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo());
        // "{0:n0}" adds group separators and drops decimals, for example 12345.6 becomes "12,346"
        // in an English culture.
        LeanTween.delayedCall(ResourceCoin, 2.25f, () => ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = string.Format("{0:n0}", newItem.time));
        LeanTween.delayedCall(ResourceCoin, 2.25f, () => LeanTween.alphaCanvas(ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo());

        // Coin tiles have no wait mode; time is used only as a number to show.
        LeanTween.delayedCall(ResourceCoin, 5.0f, () => CloseCoin(newItem));
    }

    /// <summary>
    /// The fades start at once; the slide-out follows after 0.2s, and the manager is freed after
    /// 1s, or 6s after display.
    /// </summary>
    private void CloseCoin(notification newItem)
    {
        // Tween in reverse //

        LeanTween.alphaCanvas(ResourceCoin.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(ResourceCoin.transform.GetChild(0).GetChild(2).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        // The 500-unit exit matches the start position set in DisplayCoin.
        LeanTween.delayedCall(ResourceCoin, 0.2f, () => LeanTween.moveX(ResourceCoin.transform.GetChild(0).GetComponent<RectTransform>(), 500, 1f).setEaseOutExpo());
        LeanTween.delayedCall(ResourceCoin, 0.2f, () => LeanTween.moveX(ResourceCoin.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), 500, 0.8f).setEaseOutExpo());

        // Reset isActive and Disactivate Push //

        LeanTween.delayedCall(ResourceCoin, 1f, () => ActiveNotification = false);
        // The pass callback is scheduled at the same 1s as the hide.
        LeanTween.delayedCall(ResourceCoin, 1f, () => ResourceCoin.SetActive(false));

        if (newItem.pass != null)
            LeanTween.delayedCall(ResourceCoin, 1f, () => newItem.pass());
    }

    /// <summary>
    /// Returns the heading, line, yes and no strings for a table row in the selected locale, under
    /// those four keys.
    /// </summary>
    private Dictionary<string, string> GetLocalizedNotificationText(int itemID)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        

        // Position of the selected locale in the available list; it assumes the table's locale
        // columns follow that same order.
        int localeInstance = LocalizationSettings.AvailableLocales.Locales.IndexOf(LocalizationSettings.SelectedLocale);
        int colum_offset = (System.Enum.GetNames(typeof(LocalizationColumOrder)).Length - 1) * localeInstance;
        
        // itemID is used directly as the row index, so the row and textID must match.
        string heading  = notificationText[itemID, colum_offset + (int)LocalizationColumOrder.heading];
        string line     = notificationText[itemID, colum_offset + (int)LocalizationColumOrder.line];
        string yes      = notificationText[itemID, colum_offset + (int)LocalizationColumOrder.yes];
        string no       = notificationText[itemID, colum_offset + (int)LocalizationColumOrder.no];

        // Underscores in the source text mark line breaks.
        line = line.Replace("_", "\n");

        dict.Add("heading", heading);
        dict.Add("line", line);
        dict.Add("yes", yes);
        dict.Add("no", no);

        return dict;
    }


    // ---------------------------------------------- //
    // -------------------- Notice ------------------ //

    private void DisplayNotice(notification newItem)
    {
        // Activate background //

        NoticeBackground.gameObject.SetActive(true);

        // textID -1 builds the fixed dialog with hard-coded strings; the background shows at 0.75
        // alpha right away, with no fade.
        if (newItem.textID == -1)
        {
            // Instantiate button sets for the player to pick from //

            NoticeBackground.alpha = 0.75f;

            // A fresh clone per notice, parented to this object; noticeToDestroy keeps it fixed
            // for the lambdas below even if currentNotice changes.
            GameObject noticeToDestroy = Instantiate(Notice, transform);
            currentNotice = noticeToDestroy;

            currentNotice.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text    = "MATCH?";
            currentNotice.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text                = "WOULD YOU LIKE TO RETURN TO THE MAIN MENU??";
            currentNotice.transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text    = "Yes";
            currentNotice.transform.GetChild(3).GetChild(1).GetComponent<TextMeshProUGUI>().text    = "No";


            // The parts are hidden and then revealed one by one: heading at 0.2s, button row at
            // 0.4s, body at 0.5s, Yes at 0.6s and No at 0.8s.
            currentNotice.transform.GetChild(1).gameObject.SetActive(false);
            currentNotice.transform.GetChild(2).gameObject.SetActive(false);
            currentNotice.transform.GetChild(3).GetChild(0).gameObject.SetActive(false);
            currentNotice.transform.GetChild(3).GetChild(1).gameObject.SetActive(false);

            LeanTween.delayedCall(noticeToDestroy, 0.2f, () => currentNotice.transform.GetChild(1).gameObject.SetActive(true));
            LeanTween.delayedCall(noticeToDestroy, 0.4f, () => currentNotice.transform.GetChild(3).gameObject.SetActive(true));
            LeanTween.delayedCall(noticeToDestroy, 0.5f, () => currentNotice.transform.GetChild(2).gameObject.SetActive(true));
            LeanTween.delayedCall(noticeToDestroy, 0.6f, () => currentNotice.transform.GetChild(3).GetChild(0).gameObject.SetActive(true));
            LeanTween.delayedCall(noticeToDestroy, 0.8f, () => currentNotice.transform.GetChild(3).GetChild(1).gameObject.SetActive(true));

            // Yes gets controller focus at 1.4s, after every element is visible.
            LeanTween.delayedCall(noticeToDestroy, 1.4f, () => EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(currentNotice.transform.GetChild(3).GetChild(0).gameObject));
            

            // The prefab's listeners are cleared first. Yes closes through CloseNotice with true,
            // which fades out and runs pass, and also destroys the clone after 0.3s.
            currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.RemoveAllListeners();
            currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.AddListener(() => CloseNotice(newItem, true));
            currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.AddListener(() => LeanTween.delayedCall(noticeToDestroy, 0.3f, () => Destroy(noticeToDestroy)));

            // No closes at once without running pass, and also schedules the 0.3s destroy.
            currentNotice.transform.GetChild(3).GetChild(1).GetComponent<UIButtonUWP>().baseAction.RemoveAllListeners();
            currentNotice.transform.GetChild(3).GetChild(1).GetComponent<UIButtonUWP>().baseAction.AddListener(() => CloseNotice(newItem, false));
            currentNotice.transform.GetChild(3).GetChild(1).GetComponent<UIButtonUWP>().baseAction.AddListener(() => LeanTween.delayedCall(noticeToDestroy, 0.3f, () => Destroy(noticeToDestroy)));
        }
        else
        {
            int localeInstance;

            // -------- Check if one Locale -------- // 

            localeInstance = LocalizationSettings.AvailableLocales.Locales.IndexOf(LocalizationSettings.SelectedLocale);
            
            // Same 4-column locale stride as in GetLocalizedNotificationText.
            int colum_offset = (System.Enum.GetNames(typeof(LocalizationColumOrder)).Length - 1) * localeInstance;
            // This index is only used for the length warning below; the display text comes from
            // GetLocalizedNotificationText, which reads the same row.
            int checkID = newItem.textID;


            // Only logs when the line is over 65 characters or the heading over 32; the text is
            // still shown.
            if (notificationText[checkID, colum_offset + (int)LocalizationColumOrder.line].Length > 65
                || notificationText[checkID, colum_offset + (int)LocalizationColumOrder.heading].Length > 32)
                Debug.Log("<color=yellow>Warning: </color> Text is too long for the Notification box, try removing characters in the .json text source.");

            // -------- Check if one Locale -------- //


            NoticeBackground.alpha = 0f;
            // The background fades in over 0.33s, unlike the -1 dialog.
            LeanTween.alphaCanvas(NoticeBackground, 0.75f, 0.33f);

            // The heading sits one level deeper here (1/0/0) than in the -1 dialog (1/0).
            GameObject noticeToDestroy = Instantiate(Notice, transform);
            currentNotice = noticeToDestroy;

            Dictionary<string, string> localized = GetLocalizedNotificationText(newItem.textID);

            currentNotice.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text  = localized["heading"];
            currentNotice.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text                          = localized["line"];

            // The same staged reveal: heading at 0.2s, button row at 0.4s, body at 0.5s.
            currentNotice.transform.GetChild(1).gameObject.SetActive(false);
            currentNotice.transform.GetChild(2).gameObject.SetActive(false);
            currentNotice.transform.GetChild(3).gameObject.SetActive(false);

            LeanTween.delayedCall(noticeToDestroy, 0.2f, () => currentNotice.transform.GetChild(1).gameObject.SetActive(true));
            LeanTween.delayedCall(noticeToDestroy, 0.4f, () => currentNotice.transform.GetChild(3).gameObject.SetActive(true));
            LeanTween.delayedCall(noticeToDestroy, 0.5f, () => currentNotice.transform.GetChild(2).gameObject.SetActive(true));

            // -------- Picture Selections -------- // 

            if (newItem.textID == (int)MatchMaking_Text_PopUps.Too_Many_Heads)
            {
                // For these two message rows the Yes button's third child gets a per-platform
                // label; platforms not listed keep the prefab text.
                switch (localSave.Platform_Type)
                {
                    case Platforms.Steam:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Steam Image Press";
                        break;
                    case Platforms.Mobile_Android:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Place holder Google Image Press";
                        break;
                    case Platforms.Mobile_IPhone:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Place holder Apple Image Press";
                        break;
                    case Platforms.Xbox:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "XBox Image Press";
                        break;
                    case Platforms.PlayStation:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Playstaion Image Press";
                        break;
                    case Platforms.Nintendo:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "place holder Nintendo Image Press";
                        break;
                }
            }
            else if (newItem.textID == (int)MatchMaking_Text_PopUps.Too_Many_Bodies)
            {
                switch (localSave.Platform_Type)
                {
                    case Platforms.Steam:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Steam Image Press";
                        break;
                    case Platforms.Mobile_Android:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "place holder Google Image Press";
                        break;
                    case Platforms.Mobile_IPhone:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "place holder Apple Image Press";
                        break;
                    case Platforms.Xbox:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "XBox Image Press";
                        break;
                    case Platforms.PlayStation:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Playstaion Image Press";
                        break;
                    case Platforms.Nintendo:
                        currentNotice.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "place holder Nintendo Image Press";
                        break;
                }
            }

            // -------- Picture Selections END -------- // 

            StartCoroutine(WaitForPlayerInput(newItem));
            // The row is hidden here, which cancels its reveal only until the SetActive(true)
            // below; the 0.4s delayed call still runs afterwards.
            currentNotice.transform.GetChild(3).gameObject.SetActive(false);


            // After 0.6s the Yes listeners are replaced with a close-with-Yes, so a press can also
            // end the notice while WaitForPlayerInput is waiting.
            switch (newItem.type)
            {
                case NotificationType.notice:
                    LeanTween.delayedCall(noticeToDestroy, 0.6f, () => currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.RemoveAllListeners());
                    LeanTween.delayedCall(noticeToDestroy, 0.6f, () => currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.AddListener(() => CloseNotice(newItem, true)));
                    break;
                case NotificationType.verbrosePush:
                    LeanTween.delayedCall(noticeToDestroy, 0.6f, () => currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.RemoveAllListeners());
                    LeanTween.delayedCall(noticeToDestroy, 0.6f, () => currentNotice.transform.GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.AddListener(() => CloseNotice(newItem, true)));
                    break; 
                case NotificationType.resourceCoin:
                    break;
            }

            // Only Yes is offered here; the No button stays hidden.
            currentNotice.transform.GetChild(3).GetChild(1).gameObject.SetActive(false);

            currentNotice.transform.GetChild(3).gameObject.SetActive(true);

            // Body and buttons fade to full alpha at 1s and 1.5s, after the staged reveal.
            LeanTween.delayedCall(noticeToDestroy, 1f, () => LeanTween.alphaCanvas(currentNotice.transform.GetChild(2).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
            LeanTween.delayedCall(noticeToDestroy, 1.5f, () => LeanTween.alphaCanvas(currentNotice.transform.GetChild(3).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
            LeanTween.delayedCall(noticeToDestroy, 1.5f, () => LeanTween.alphaCanvas(currentNotice.transform.GetChild(3).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
            LeanTween.delayedCall(noticeToDestroy, 1.5f, () => LeanTween.alphaCanvas(currentNotice.transform.GetChild(3).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo());
        }
    }

    /// <summary>
    /// Shared close for both notice paths. YesPressed true fades the background and schedules the
    /// destroy, then calls pass. False resets at once and skips pass.
    /// </summary>
    private void CloseNotice(notification newItem, bool YesPressed)
    {
        // Unregisters any event listener, so a later "NotificationDone" cannot close a notice that
        // is already gone.
        EventManager.StopListening("NotificationDone", closeOnDone);

        // On Yes, ActiveNotification stays true until the clone is destroyed 0.45s later, which
        // keeps queued requests waiting through the fade.
        if (YesPressed)
        {
            LeanTween.alphaCanvas(NoticeBackground, 0, 0.33f);

            // The delayed destroy is tied to the current clone, so it is dropped if that object is
            // destroyed first.
            if (currentNotice == null)
                Debug.Log(this + " is trying to access or destory the null notice.");
            else
                LeanTween.delayedCall(currentNotice, 0.45f, () => { Destroy(currentNotice); ActiveNotification = false; });

            if (newItem.pass != null)
                newItem.pass.Invoke();
        }
        else
        {
            // On No everything resets in the same frame: background hidden, manager freed, clone
            // destroyed.
            NoticeBackground.alpha = 0;
            ActiveNotification = false;

            if (currentNotice == null)
                Debug.Log(this + " is trying to access or destory the null notice.");
            else
                Destroy(currentNotice);
        }
    }
    // -------------------- Notice END -------------------- //


    // ----------------------------------------------------- //
    // -------------------- Notification ------------------- //

    // --------- Display Notification --------- //
    private IEnumerator ScrollBar(GameObject background)
    {
        // Reads the material the Image renders with and moves its texture offset in place each
        // frame.
        Material pawP = background.GetComponent<Image>().materialForRendering;

        float currentTime = 0;

        // The loop ends on the first frame after a Close method clears ActiveNotification.
        while (ActiveNotification)
        {
            currentTime += Time.deltaTime;

            // The offset grows linearly with elapsed time; for example scrollSpeed 0.1 gives x =
            // 0.2 after 2s, and the texture wrap makes it repeat.
            float x = (currentTime * scrollSpeed);
            float y = (currentTime * scrollySpeed);

            pawP.mainTextureOffset = new Vector2(x, y);

            yield return null;
        }
    }

    /// <summary>
    /// Also fires for duplicates that Start destroys, not only for the surviving instance.
    /// </summary>
    private void OnDestroy()
    {
        Debug.LogError("Destroying notification canvas");
    }
}

/// <summary>
/// Get and set a RectTransform's edge insets from the anchors; right and top are stored negated in
/// offsetMax, so a positive value always means inward.
/// </summary>
public static class RectTransformExtensions 
{

    /// <summary>
    /// Changes only the x of offsetMin and keeps the bottom inset.
    /// </summary>
    public static void SetLeft(this RectTransform rt, float left)
    {
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }

    public static void SetRight(this RectTransform rt, float right)
    {
        // SetRight(10) stores offsetMax.x = -10, and GetRight then returns 10.
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    public static void SetTop(this RectTransform rt, float top)
    {
        // Negated like SetRight; the x of offsetMax is kept.
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    public static void SetBottom(this RectTransform rt, float bottom)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
    }

    /// <summary>
    /// Left and bottom map directly onto offsetMin with no sign change.
    /// </summary>
    public static float GetLeft(this RectTransform rt)
    {
        return rt.offsetMin.x;
    }

    public static float GetRight(this RectTransform rt)
    {
        // Undoes the negation from SetRight.
        return -rt.offsetMax.x;
    }

    public static float GetTop(this RectTransform rt)
    {
        // Undoes the negation from SetTop.
        return -rt.offsetMax.y;
    }

    public static float GetBottom(this RectTransform rt)
    {
        return rt.offsetMin.y;
    }
}
