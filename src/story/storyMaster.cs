/*
 * Runs a scripted story scene from a CSV table in which each row holds a speaker, a command code
 * and one localized text column per locale, and rows are consumed one at a time as scriptPos walks
 * down the table. Update polls the static moveToNext flag and calls ProcessNextLine, which runs
 * the row's command (background, sprites, audio, camera, overlay, decision, flag logic, scene
 * link) and then either sets moveToNext again at once or hands over to a coroutine or callback
 * that sets it when finished. Loading mid-scene goes through the StartScene overloads, which
 * rebuild background, camera, audio and sprites by scanning the rows before the start row. Skip,
 * auto and menu state live in static fields shared with the log, pause and interlude screens, and
 * progress is written through StorySave as flags, persistent keys and bookmarks. Start must run
 * before the other members, since it resolves the shared references they all read.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace story
{
    /// <summary>
    /// Most scene state is held in static fields, so values survive from one scene to the next
    /// until Start or Start_Interlude_Topic resets them.
    /// </summary>
    public class storyMaster : MonoBehaviour
    {
        /// <summary>
        /// StartScene overwrites sceneName with the resource path it loaded, and the flag and
        /// decision lookups quote it in their warnings.
        /// </summary>
        [Header("Scene Info")]
        public string sceneName;
        /// <summary>
        /// sceneFileName and sceneStartFlag are shared references fetched in Start and rewritten
        /// before any scene change, so the next instance of this component reads which script to
        /// open and at which flag. The value "Interlude" makes Start open the interlude instead of
        /// a script.
        /// </summary>
        public String_Reference sceneFileName;
        public String_Reference sceneStartFlag;
        /// <summary>
        /// When musicQueue holds a stored audio queue, the restore pass in StartScene replays it
        /// once and does not rebuild music or ambience from the script rows; every exit path clears
        /// it.
        /// </summary>
        private String_Reference musicQueue;
        /// <summary>
        /// Carries skipDecisionLock across a scene load as a bool string: StartScene parses it, and
        /// every exit path resets it to the text of false.
        /// </summary>
        private String_Reference skipLockLoad;

        /// <summary>
        /// Return_To_Story writes 1 into this shared integer before the loading screen starts.
        /// </summary>
        private Int_Reference mainMenuOpen;

        //Base data for the chapters
        public static ChapterLibraryObj chapterLibrary;
        /// <summary>
        /// Start_Interlude_Scene walks interludeIntroLibrary from its last chapter backwards to
        /// choose an intro script. The static chapterLibrary above is filled in Start and searched
        /// by the static GetCurrentChapterInfo, which is why it cannot be an instance field.
        /// </summary>
        public ChapterLibraryObj interludeLibrary;
        public ChapterLibraryObj interludeIntroLibrary;
        [Header("Debug")]
        public int DEBUG_LOADLOCATION = 0;
        public bool DEBUG_FORCESKIPALL = false;
        [Header("Text Data")]
        private static Csv storyText = null;
        /// <summary>
        /// Built from the CharacterData resource; it supplies localized speaker names and the x
        /// offset and scale factor that ChangeSprite and SpriteAnimate apply to each character's
        /// sprite.
        /// </summary>
        private Dictionary<string, Story_Character_Data.charData> charDatabase;

        /// <summary>
        /// Serialized, but Start overwrites it from the data library; it supplies the locale index
        /// used to pick text columns and the light skin choice used for the bar colours.
        /// </summary>
        [SerializeField]
        private PlayerSaveObj playerSave;
        /// <summary>
        /// Supplies SkipMode, AutoMode and AutoAdjustment, read by CanISkip, SetText and
        /// GetAutoTime.
        /// </summary>
        private LocalSave localSave;

        //dialogue data
        [Header("Scene Objects")]
        [SerializeField] private GameObject backgroundParentObj;
        /// <summary>
        /// Its first four children are the templates cloned for the left, centre, right and
        /// off-screen sprite slots; the clones are reparented under it and drawn in sibling order.
        /// </summary>
        [SerializeField] private GameObject characterParentObj;
        [SerializeField] private GameObject sceneNameObj;
        /// <summary>
        /// speakerNameObj, dialogueLineObj and newLineObj each need a CanvasGroup for their fades,
        /// and the first two also a TextMeshProUGUI for the text.
        /// </summary>
        [SerializeField] private GameObject speakerNameObj;
        [SerializeField] private GameObject dialogueLineObj;
        [SerializeField] private GameObject newLineObj;
        /// <summary>
        /// Faded in for a speaker prefixed with 'a' and faded out again when the next row has a
        /// different speaker.
        /// </summary>
        [SerializeField] private CanvasGroup asideBackground;
        /// <summary>
        /// Holds the DecisionMaster that shows the options of a 'q' row.
        /// </summary>
        [SerializeField] private GameObject decisionObj;
        /// <summary>
        /// Full-screen tint driven by OverlayMaster; it needs both an Image and a CanvasGroup.
        /// </summary>
        [SerializeField] private GameObject overlayImage;
        [SerializeField] private GameObject SceneEndImage;
        [SerializeField] private GameObject SceneEndImage2;
        /// <summary>
        /// Active only while RunDialogue waits for the player to advance a line.
        /// </summary>
        [SerializeField] private GameObject advanceDialogueButton;
        /// <summary>
        /// Holds the UI_Story_FullscreenText used for fullscreen lines and for the letter-by-letter
        /// reveal of ordinary lines.
        /// </summary>
        [SerializeField] private GameObject fullScreenTextParent;
        /// <summary>
        /// waitIndicator runs during waits of 3.5 seconds or more; autoNewineIndicator runs under
        /// the text while a timed '&gt;' hold is active.
        /// </summary>
        [SerializeField] private UI_Story_WaitIndicator waitIndicator;
        [SerializeField] private UI_Story_WaitIndicator autoNewineIndicator;
        /// <summary>
        /// SceneCamera moves this object to frame the scene, while CameraShake offsets its parent
        /// so the shake adds to the framed position.
        /// </summary>
        [SerializeField] private GameObject sceneCamParent;
        /// <summary>
        /// CrossFadeCamera renders this camera once into a temporary texture to take a snapshot of
        /// the current view.
        /// </summary>
        [SerializeField] private Camera sceneCamera;
        [SerializeField] private Camera UICamera;
        /// <summary>
        /// Needs a RawImage and a CanvasGroup; it shows the camera snapshot during a cross fade.
        /// </summary>
        [SerializeField] private GameObject bufferLayer;
        /// <summary>
        /// Start shows one of its first two children and sets its scaler match value according to
        /// the screen's aspect ratio.
        /// </summary>
        [SerializeField] private GameObject backgroundCanvas;
        /// <summary>
        /// Opaque at start and faded out in Start; faded in again before a scene link, when it also
        /// blocks input.
        /// </summary>
        [SerializeField] private CanvasGroup fadeOutCanvas;

        //Log
        [Header("Log Variables")]
        [SerializeField] private UI_Story_Log logParent;
        /// <summary>
        /// Its listener is swapped between Show_Log and Hide_Log so the same button opens and
        /// closes the log.
        /// </summary>
        [SerializeField] private Button logButton;
        /// <summary>
        /// log_Names and log_Lines are parallel lists: entry i of one pairs with entry i of the
        /// other, and RunDialogue keeps them at 50 entries or fewer.
        /// </summary>
        private List<string> log_Names;
        private List<string> log_Lines;

        //Pause
        [Header("Pause Variables")]
        [SerializeField] private UI_Story_Pause pauseParent;
        /// <summary>
        /// Its listener is swapped between Show_Pause and Hide_Pause, and Show_Interlude replaces
        /// it with Return_To_Story.
        /// </summary>
        [SerializeField] private Button pauseButton;

        //Interlude
        [Header("Interlude Variables")]
        [SerializeField] private GameObject interludeParent;
        /// <summary>
        /// Holds the popup shown when AddMementos grants mementos.
        /// </summary>
        [SerializeField] private GameObject interludePopupParent;
        /// <summary>
        /// Selects the interlude rules in FirstRunCheck, CanISkip and LinkNextScene.
        /// </summary>
        private bool inInterlude;
        

        /// <summary>
        /// Children 0, 1 and 2 of actionParent are the can't-skip, skip and auto notices, as
        /// SetText fills them and ShowActionTooltip indexes them.
        /// </summary>
        [Header("Skip / Auto Notices")]
        [SerializeField] private GameObject actionParent;
        
        /// <summary>
        /// Both bars get the same colour in Start, chosen by the player's light skin setting.
        /// </summary>
        [Header("Theme Objects")]
        [SerializeField] private Image topBar;
        [SerializeField] private Image bottomBar;

        //flags
        private static bool moveToNext;
        /// <summary>
        /// Row of the next script line to run. ProcessNextLine increments it before acting on the
        /// current row, so a jump that overwrites it takes effect on the next call. It is static so
        /// the static SaveBookmark can read it.
        /// </summary>
        public static int scriptPos = 0;
        /// <summary>
        /// Once set, the next Update that consumes moveToNext calls ExitScene instead of reading a
        /// row, and SaveBookmark stores -1 for the scene.
        /// </summary>
        private static bool endReached;
        /// <summary>
        /// True while the log or pause menu is open; it blocks skip and auto toggling, cancels both
        /// if they are on, and holds the dialogue wait loop.
        /// </summary>
        public static bool menuLock;
        /// <summary>
        /// Set by the advance button or by AutoModeAdvance; RunDialogue clears it before and after
        /// each wait so a stale press cannot advance the next line.
        /// </summary>
        private static bool clickAdvance;
        /// <summary>
        /// True while a '&gt;' row's timer runs; RunDialogue holds the line until
        /// AutoAdvanceDialogue clears it.
        /// </summary>
        private static bool autoAdvance;
        /// <summary>
        /// Makes the stored musicQueue replay happen once per scene start; Start and
        /// Start_Interlude_Topic clear it.
        /// </summary>
        private static bool musicLoaded;

        //camera shake stuff
        public AnimationCurve shakeCurve;
        /// <summary>
        /// shakeCurve is sampled by Shake for the camera and textShakeCurve by TextShake, each
        /// against seconds elapsed since its effect began.
        /// </summary>
        public AnimationCurve textShakeCurve;
        /// <summary>
        /// Advanced by Shake each frame; CameraShake resets it to 0 and stops once it reaches 0.3
        /// seconds.
        /// </summary>
        private float shakeTimer;
        private bool standardCamera;
        /// <summary>
        /// Marks that the current TextShake has already spawned its echo copy of the dialogue line.
        /// </summary>
        private bool textShake;

        //skip
        public static bool skip;
        /// <summary>
        /// skip is on while the skip button is held and skipping is allowed. skipLock suspends
        /// skip's effect without releasing it: the speed-ups in ProcessNextLine, RunDialogue and
        /// HideSprite all test skip &amp;&amp; !skipLock. It is set at scene end, during
        /// fade-to-overlay, trial lines, mementos and the interlude, and cleared when a normal line
        /// is shown or an overlay tween finishes.
        /// </summary>
        public static bool skipLock;
        /// <summary>
        /// Toggled by the auto button; RunDialogue then schedules an advance after GetAutoTime
        /// seconds for each line.
        /// </summary>
        public static bool auto;

        /// <summary>
        /// Serializes RunDialogue: a second call waits until the running one has faded its line
        /// out.
        /// </summary>
        private bool dialogueActive;

        /// <summary>
        /// Set by an aside speaker and cleared when the next row has a different speaker.
        /// </summary>
        private bool isAside;
        /// <summary>
        /// currCharacter, currLine and currChangeName keep the row's speaker, text and name-change
        /// flag so DelayCutscene can start RunDialogue after a sprite fade delay.
        /// </summary>
        private string currCharacter;
        private string currLine;
        private bool currChangeName;

        //tween states and IDs
        private Coroutine textFade;
        /// <summary>
        /// canptSkipTween is the LeanTween id of the timer that hides the can't-skip notice, and
        /// autoTween the id of the pending auto advance; -1 means none is pending.
        /// </summary>
        private int canptSkipTween = -1;
        private int autoTween = -1;

        //loading observer
        private Task<Sprite> nextImage;
        /// <summary>
        /// nextImage (above) stays non-null from the start of a background load until
        /// FinishChangeBackground, which makes later ChangeBackground calls wait their turn;
        /// tempBackground is the clone fading in over the current background.
        /// </summary>
        private GameObject tempBackground;

        /// <summary>
        /// Non-null while ChangeSprite loads a sprite, so other ChangeSprite calls wait; HideSprite
        /// also clears it when it finishes.
        /// </summary>
        private Task<Sprite> nextSprite;
        /// <summary>
        /// Maps slot number (1 left, 2 centre, 3 right, 4 off-screen) to the character key shown
        /// there; SpriteAnimate looks speakers up by slot through it.
        /// </summary>
        private Dictionary<int, string> spriteKeyOnSreen = new Dictionary<int, string>();

        private int nextPos;

        /// <summary>
        /// sprites and spritePos are parallel lists created on the first ChangeSprite: spritePos
        /// holds "left", "centre", "right" or "off", and IndexOf on it gives the index of that
        /// slot's GameObject in sprites.
        /// </summary>
        private List<GameObject> sprites;
        private List<string> spritePos;
        private GameObject tempSprite;

        /// <summary>
        /// Per-slot shown flags; the hide and replace paths only search spritePos for a slot whose
        /// flag is set.
        /// </summary>
        private bool sprite_left_shown;
        private bool sprite_centre_shown;
        private bool sprite_right_shown;
        private bool sprite_offscreen_shown;
        /// <summary>
        /// HideSprite waits while this is true and then sets it; HideSprite and ChangeSprite clear
        /// it when done.
        /// </summary>
        private bool spriteLock;

        /// <summary>
        /// RunDialogue waits while this is true; DelayCutscene clears it when its wait ends.
        /// </summary>
        private bool delayActive;
        /// <summary>
        /// SceneCamera waits while a cross fade is still repositioning the camera.
        /// </summary>
        private bool crossfadeMoving;
        private bool cameraMoving;
        /// <summary>
        /// Cached by SceneCamera and CrossFadeCamera so the tween callbacks UpdateCamX and
        /// UpdateCamY can move it.
        /// </summary>
        private RectTransform sceneRect;
        /// <summary>
        /// Seconds elapsed in the running TextShake, which stops after one second.
        /// </summary>
        private float textTimer;
        private int overlayTween;

        /// <summary>
        /// Camera offsets per depth, indexed by the position digit of a 'z' row. Indices 1 to 9
        /// form a three by three grid read row by row, with x stepping from positive through 0 to
        /// negative and y from the top row to the bottom row; index 0 equals the centre entry,
        /// index 5. Deeper tables hold larger offsets.
        /// </summary>
        private Vector2[] CamPos_depth2 = new Vector2[10]
        {
            new Vector2(0, 0), new Vector2(300, 140), new Vector2(0, 140), new Vector2(-300, 140), new Vector2(300, 0), new Vector2(0, 0), new Vector2(-300, 0), new Vector2(300, -60), new Vector2(0, -60), new Vector2(-300, -60)
        };

        private Vector2[] CamPos_depth3 = new Vector2[10]
{
            new Vector2(0, 0), new Vector2(600, 280), new Vector2(0, 280), new Vector2(-600, 280), new Vector2(600, 0), new Vector2(0, 0), new Vector2(-600, 0), new Vector2(600, -130), new Vector2(0, -130), new Vector2(-600, -130)
        };

        private Vector2[] CamPos_depth4 = new Vector2[10]
{
            new Vector2(0, 0), new Vector2(920, 400), new Vector2(0, 400), new Vector2(-920, 400), new Vector2(920, 0), new Vector2(0, 0), new Vector2(-920, 0), new Vector2(920, -190), new Vector2(0, -190), new Vector2(-920, -190)
        };

        private string decisionFlag1;
        private string decisionFlag2;

        /// <summary>
        /// Flag names of the current 'q' row in option order; DecisionJump uses choice - 1 to index
        /// it, since options are numbered from 1.
        /// </summary>
        private List<string> decisionFlags;
        /// <summary>
        /// Guards LinkNextScene and ExitScene so only the first exit request of a scene runs.
        /// </summary>
        private bool exiting;

        /// <summary>
        /// When true, CanISkip refuses to skip unless SkipMode is 1. It is set on reaching a branch
        /// that no save has seen, and carried across loads through skipLockLoad.
        /// </summary>
        public static bool skipDecisionLock = false;

        /// <summary>
        /// The sub-chapter CanISkip tests, looked up on its first call and cached by setting
        /// skipCheckChapterSet.
        /// </summary>
        private SubChapterInfo skipCheckSubChapter;
        private bool skipCheckChapterSet;

        /// <summary>
        /// The interlude sub-chapter being played; null for a normal scene, which makes the
        /// interlude save paths skip.
        /// </summary>
        private SubChapterInfo currentInterlude;

        /// <summary>
        /// True while a notice tween runs; ShowActionTooltip retries a request after 0.1 seconds
        /// instead of starting a second tween.
        /// </summary>
        private bool actionTween;

        /// <summary>
        /// Resolves shared references, resets the static state left by a previous scene, wires the
        /// buttons, then starts either the interlude or the scene named in sceneFileName. The first
        /// row only runs 0.5 seconds later through ContinueStarting, so the layout and fade set-up
        /// below finish before any script row is processed.
        /// </summary>
        private void Start()
        {
            playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
            localSave = System_Scriptable_Data_Library.instance.UI_LocalSave;
            sceneFileName = System_Scriptable_Data_Library.instance.Get_String("sceneFileName");
            sceneStartFlag = System_Scriptable_Data_Library.instance.Get_String("sceneStartFlag");
            musicQueue = System_Scriptable_Data_Library.instance.Get_String("MusicQueue");
            skipLockLoad = System_Scriptable_Data_Library.instance.Get_String("skipLockLoad");
            mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");

            chapterLibrary = System_Scriptable_Data_Library.instance.storyChapterLibrary;

            // Must follow the playerSave assignment, since it reads the locale.
            LocaleHelper();

            // These fields are static and keep their values from the last scene, so each is reset
            // before any scene starts.
            scriptPos = 0;
            storyText = null;
            menuLock = false;
            moveToNext = false;
            endReached = false;
            musicLoaded = false;
            skip = false;
            skipLock = false;

            skipDecisionLock = false;
            auto = false;

            log_Names = new List<string>();
            log_Lines = new List<string>();

            // Both buttons start in their opening state; the show and hide methods swap the
            // listeners from here on.
            logButton.onClick.AddListener(Show_Log);
            pauseButton.onClick.AddListener(Show_Pause);
            AudioControlSystem.ClearStoryQueue();
            StorySave.Init();
            // Reads localSave, so it must run after the references above are set.
            SetText();
            // The "Interlude" value makes Start pick an interlude intro script instead of loading
            // a normal scene.
            if (sceneFileName.value == "Interlude")
            {
                inInterlude = true;
                Start_Interlude_Scene();
            }
            else
            {
                StartScene(sceneFileName.value, sceneStartFlag.value);
            }

            

            // A screen wider than 16:9 (for example 2560x1080, ratio about 2.37 against 1.78)
            // makes the first two child canvases match height, shows the first background child
            // and makes the background canvas match width; 16:9 or narrower uses the opposite
            // settings and shows the second child.
            if ((float)Screen.width / (float)Screen.height > (16F / 9F))
            {
                transform.GetChild(0).GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
                transform.GetChild(1).GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
                backgroundCanvas.transform.GetChild(0).gameObject.SetActive(true);
                backgroundCanvas.transform.GetChild(1).gameObject.SetActive(false);
                backgroundCanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0f;
            }
            else
            {
                transform.GetChild(0).GetComponent<CanvasScaler>().matchWidthOrHeight = 0f;
                transform.GetChild(1).GetComponent<CanvasScaler>().matchWidthOrHeight = 0f;
                backgroundCanvas.transform.GetChild(0).gameObject.SetActive(false);
                backgroundCanvas.transform.GetChild(1).gameObject.SetActive(true);
                backgroundCanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
            }
            // The hex strings are fixed, so TryParseHtmlString fills newCol; both bars share the
            // result.
            Color newCol;
            if (playerSave.lightSkin)
            {
                ColorUtility.TryParseHtmlString("#1A0000", out newCol);
            }
            else
            {
                ColorUtility.TryParseHtmlString("#120814", out newCol);
            }

            topBar.color = newCol;
            bottomBar.color = newCol;

            // Any fade still running is cancelled first; the canvas is forced opaque and eased to
            // clear over one second while no longer blocking input.
            LeanTween.cancel(fadeOutCanvas.gameObject);
            fadeOutCanvas.alpha = 1f;
            LeanTween.alphaCanvas(fadeOutCanvas, 0f, 1f).setEaseOutExpo();
            fadeOutCanvas.interactable = false;
            fadeOutCanvas.blocksRaycasts = false;
        }

        /// <summary>
        /// Starts a script from its top: loads the text if not cached, always rebuilds the
        /// character table, shows the title, hides the dialogue widgets and points scriptPos at row
        /// 2, the first row after the header and title rows. Unlike the int overload it runs no
        /// restore pass, so background, sprites and audio come from the rows as they play.
        /// </summary>
        public void StartScene(string Source)
        {
            if (ControlBarRemaster.instance != null)
            {
                ControlBarRemaster.instance.HideBar();
            }
            

            if (storyText == null)
            {
                Csv.TryReadFromFile(Resources.Load<TextAsset>(Source), 8, out storyText);
            }
            Csv.TryReadFromFile(Resources.Load<TextAsset>("CharacterData"), 8, out Csv charData);
            charDatabase = Story_Character_Data.CreateData(charData);

            sceneName = Source;
            // Row 1 holds the scene title, read from the column of the current locale.
            sceneNameObj.GetComponent<TextMeshProUGUI>().text = storyText[1, 3 + playerSave.GetLocale()];
            speakerNameObj.GetComponent<CanvasGroup>().alpha = 0;
            dialogueLineObj.GetComponent<CanvasGroup>().alpha = 0;
            newLineObj.GetComponent<CanvasGroup>().alpha = 0;
            scriptPos = 2;

            // Processing begins 0.5 seconds later, when ContinueStarting sets moveToNext for
            // Update.
            LeanTween.delayedCall(0.5f, ContinueStarting);
        }

        /// <summary>
        /// Turns a start flag into a row. An empty flag starts at the top, or at DEBUG_LOADLOCATION
        /// in development builds. A named 'f' row is looked up first; if none matches, the flag is
        /// read as a bookmark row number, where a negative number (stored for a finished scene) or
        /// text that is not a number restarts from the top.
        /// </summary>
        public void StartScene(string Source, string Flag)
        {
            if (string.IsNullOrEmpty(Flag))
            {
                if (Debug.isDebugBuild || Application.isEditor)
                {
                    if (DEBUG_LOADLOCATION != 0)
                    {
                        StartScene(Source, DEBUG_LOADLOCATION);
                        return;
                    }
                }
                StartScene(Source, 0);
                return;
            }

            if (storyText == null)
            {
                Csv.TryReadFromFile(Resources.Load<TextAsset>(Source), 8, out storyText);
            }

            // GetFlagPos returns 0 when no 'f' row matches, and the check below treats 0 as a
            // miss; script rows start at row 2, so no real flag row is 0.
            int pos = GetFlagPos(Flag);
            if (pos == 0)
            {
                // For example "57" resumes at row 57 and "-1", the bookmark of a finished scene,
                // restarts from row 2.
                if (int.TryParse(Flag, out pos))
                {
                    if (pos < 0)
                    {
                        Debug.LogWarning("Tried to load a bookmark that has already cleared this scene. Will start scene from the beginning instead.");
                        StartScene(Source, 0);
                        return;
                    }
                    else
                    {
                        StartScene(Source, pos);
                        return;
                    }
                }
                else
                {
                    Debug.Log("can't load from bookmark");
                }
                StartScene(Source, 0);
                return;
            }

            StartScene(Source, pos);

        }

        /// <summary>
        /// Starts at a given row and restores the state that row would have had. Row 0 delegates to
        /// the plain start, and rows 1 and 2 clamp to row 2. A backward pass finds the latest
        /// background, camera, ambience and music rows; a forward pass rebuilds which character
        /// holds each slot and follows earlier decisions; then the sprites are spawned and
        /// processing begins after 0.5 seconds.
        /// </summary>
        public void StartScene(string Source, int pos)
        {
            if (pos == 0)
            {
                StartScene(Source);
                return;
            }
            else
            {
                //preset the character & bg flags
                if (pos > 2)
                {
                    scriptPos = pos;
                }
                else
                {
                    scriptPos = 2;
                }
            }

            if (storyText == null)
            {
                Csv.TryReadFromFile(Resources.Load<TextAsset>(Source), 8, out storyText);
            }
            // The table is built only when absent, so a scene reached through this overload keeps
            // any table already loaded.
            if (charDatabase == null)
            {
                Csv.TryReadFromFile(Resources.Load<TextAsset>("CharacterData"), 8, out Csv charData);
                charDatabase = Story_Character_Data.CreateData(charData);
            }

            // A null table here means the resource could not be read; returning leaves the scene
            // idle, because moveToNext is never set.
            if (storyText == null)
            {
                Debug.LogError("Critical error, cutscene text couldn't be found. The game will now be broken. :(");
                return;
            }

            sceneName = Source;
            sceneNameObj.GetComponent<TextMeshProUGUI>().text = storyText[1, 3 + playerSave.GetLocale()];
            speakerNameObj.GetComponent<CanvasGroup>().alpha = 0;
            dialogueLineObj.GetComponent<CanvasGroup>().alpha = 0;
            newLineObj.GetComponent<CanvasGroup>().alpha = 0;

            // A stored queue is replayed only once per scene start; musicLoaded stays set even
            // when there was nothing to replay.
            if (!string.IsNullOrEmpty(musicQueue.value) && !musicLoaded)
            {
                AudioControlSystem.ReplayStoryQueue(musicQueue.value);
            }
            musicLoaded = true;

            // TryParse leaves skipDecisionLock false when the stored text is not a bool.
            bool.TryParse(skipLockLoad.value, out skipDecisionLock);

            // Each Completed flag keeps only the first match met while walking backwards, which is
            // the latest such row before the start row.
            bool camCompleted = false;
            bool ambCompleted = false;
            bool musCompleted = false;

            string scriptLine = "";
            string charLeft = null, charCentre = null, charRight = null, charOff = null;
            bool bgCompleted = false;

            List<string> flags = new List<string>();

            // Walks from the start row back to row 2; i may be moved by the 'f' case below.
            for (int i = scriptPos; i >= 2; i--)
            {
                scriptLine = storyText[i, 2];
                if (scriptLine != "")
                {
                    switch (scriptLine[0])
                    {
                        // A flag row whose third character is not '1' marks a branch target. The
                        // walk jumps to the decision row that leads to it, so rows of the other
                        // branches in between are never applied, and the flag is remembered for
                        // the forward pass. The loop's decrement then continues just above the
                        // decision; if GetDecisionPos finds nothing it returns 0 and the walk
                        // stops.
                        case 'f':
                            //only unlock flags which are set past when loading in
                            if (!scriptLine[2].Equals('1'))
                            {
                                string[] flagContent = scriptLine.Split('_');

                                int newPos = GetDecisionPos(flagContent[1]);
                                flags.Add(flagContent[1]);
                                i = newPos;
                                Debug.Log("loading flag added " + flagContent[1]);
                            }
                            break;
                        // The second character is the vertical position digit passed to
                        // ChangeBackground. Two fields use the default scale-and-fade entry; three
                        // fields give a fade time, cut to 0.5 seconds when skip is in effect.
                        case 'b':
                            if (!bgCompleted)
                            {
                                string[] details = scriptLine.Split('_');
                                if (details.Length == 2)
                                {
                                    StartCoroutine(ChangeBackground(details[1], (int)char.GetNumericValue(scriptLine[1]), -1));
                                }
                                else if (details.Length == 3)
                                {
                                    float value = float.Parse(details[2], new System.Globalization.CultureInfo("en-US"));
                                    if (!skipLock && skip)
                                    {
                                        value = 0.5f;
                                    }
                                    StartCoroutine(ChangeBackground(details[1], (int)char.GetNumericValue(scriptLine[1]), value));
                                }

                                bgCompleted = true;
                            }
                            break;
                        // The camera is restored with transition "0", the instant swap, at the
                        // depth digit (third character) and position digit (fourth character) of
                        // the latest camera row.
                        case 'z':
                            if (!camCompleted)
                            {
                                camCompleted = true;
                                string[] test = scriptLine.Split('_');
                                StartCoroutine(SceneCamera((int)char.GetNumericValue(scriptLine[2]), (int)char.GetNumericValue(scriptLine[3]), "0"));
                            }
                            break;
                        // Only the latest ambience row counts; it is marked as handled even when a
                        // stored queue means nothing is played.
                        case 'v':
                            if (!ambCompleted)
                            {
                                string[] ambData = scriptLine.Split('_');
                                switch (scriptLine[1])
                                {
                                    case '1':
                                        if (string.IsNullOrEmpty(musicQueue.value))
                                        {
                                            AudioControlSystem.StorySheduleMusic("event:/AMB/" + ambData[1]);
                                        }
                                        break;
                                    case '2':
                                        if (string.IsNullOrEmpty(musicQueue.value))
                                        {
                                            AudioControlSystem.StoryStopMusic(float.Parse(ambData[2], new System.Globalization.CultureInfo("en-US")), "event:/AMB/" + ambData[1]);
                                        }
                                        break;
                                }
                                ambCompleted = true;
                            }
                            break;
                        // The search ends on the latest music row, so only that row is replayed,
                        // and sub-code 0 ends it without sound. When a stored queue exists the
                        // whole case is skipped and older music rows are never examined.
                        case 'm':
                            if (!musCompleted && string.IsNullOrEmpty(musicQueue.value))
                            {
                                string[] musData = scriptLine.Split('_');
                                switch (scriptLine[1])
                                {
                                    case '0':
                                        musCompleted = true;
                                        break;
                                    case '1':
                                        AudioControlSystem.StorySheduleMusic("event:/Music/" + musData[1]);
                                        break;
                                    case '2':
                                        AudioControlSystem.StoryStopMusic(float.Parse(musData[2], new System.Globalization.CultureInfo("en-US")), "event:/Music/" + musData[1]);
                                        break;
                                    case '3':
                                        AudioControlSystem.StoryParameterQueue(musData[1], float.Parse(musData[2], new System.Globalization.CultureInfo("en-US")));
                                        break;
                                    case '4':
                                        AudioControlSystem.StorySwitchboard(musData[1]);
                                        break;
                                    case '5':
                                        AudioControlSystem.StorySheduleMusic("event:/SFX_Story/Astatos_Sfx_Story_" + musData[1]);
                                        break;
                                    case '6':
                                        AudioControlSystem.StorySpecialQueue(musData[1], float.Parse(musData[2], new System.Globalization.CultureInfo("en-US")));
                                        break;
                                }
                                musCompleted = true;
                            }
                            break;
                    }

                }
            }

            // charLeft, charCentre, charRight and charOff hold the latest 'c' row for each slot,
            // with any later 'a' rows for that character appended after '|'.
            for (int i = 1; i < scriptPos; i++)
            {
                scriptLine = storyText[i, 2];
                if (!string.IsNullOrEmpty(scriptLine))
                {
                    // A decision whose option flag was recorded by the backward pass sends i to
                    // that flag's row, so the forward pass follows the branch the save took.
                    // skipDecisionLock is then set only if no save holds the scene-prefixed flag,
                    // the same name DecisionJump unlocks.
                    if (scriptLine[0].Equals('q'))
                    {
                        string[] decisionFlags = scriptLine.Split('_');
                        for (int j = 0; j < decisionFlags.Length; j++)
                        {
                            if (flags.Contains(decisionFlags[j]))
                            {
                                i = GetFlagPos(decisionFlags[j]);
                                Debug.Log("forward load pass jumping to flag " + decisionFlags[j]);
                                string[] pathSplit = sceneFileName.value.Split('/');
                                if (StorySave.GetFlagExistsAllSaves(pathSplit[pathSplit.Length - 1] + "-" + decisionFlags[j]))
                                {
                                    skipDecisionLock = false;
                                }
                                else
                                {
                                    skipDecisionLock = true;
                                }

                            }
                        }
                    }
                    // A hide row empties its slot; the slot digit is the second character, as in
                    // 'c' rows.
                    if (scriptLine[0].Equals('h'))
                    {
                        if (scriptLine[1].Equals('1')) charLeft = null;
                        else if (scriptLine[1].Equals('2')) charCentre = null;
                        else if (scriptLine[1].Equals('3')) charRight = null;
                        else if (scriptLine[1].Equals('4')) charOff = null;
                    }
                    // Clears the target slot and any other slot holding the same character
                    // (compared by the name field after the first underscore), then stores the
                    // row. This keeps one slot per character, the same rule ChangeSprite applies.
                    if (scriptLine[0].Equals('c'))
                    {
                        string[] test = scriptLine.Split('_');
                        spriteKeyOnSreen.TryGetValue((int)char.GetNumericValue(scriptLine[1]), out string key);

                        //empty the old position flag
                        if (scriptLine[1].Equals('1')) charLeft = null;
                        else if (scriptLine[1].Equals('2')) charCentre = null;
                        else if (scriptLine[1].Equals('3')) charRight = null;
                        else if (scriptLine[1].Equals('4')) charOff = null;

                        //empty any old same character flags in any positions
                        if (charLeft != null)
                        {
                            if (charLeft.Split('_')[1].Equals(test[1]))
                            {
                                charLeft = null;
                            }
                        }
                        if (charCentre != null)
                        {
                            if (charCentre.Split('_')[1].Equals(test[1]))
                            {
                                charCentre = null;
                            }
                        }
                        if (charRight != null)
                        {
                            if (charRight.Split('_')[1].Equals(test[1]))
                            {
                                charRight = null;
                            }
                        }
                        if (charOff != null)
                        {
                            if (charOff.Split('_')[1].Equals(test[1]))
                            {
                                charOff = null;
                            }
                        }


                        if (scriptLine[1].Equals('1')) charLeft = scriptLine;
                        else if (scriptLine[1].Equals('2')) charCentre = scriptLine;
                        else if (scriptLine[1].Equals('3')) charRight = scriptLine;
                        else if (scriptLine[1].Equals('4')) charOff = scriptLine;

                    }
                    // An animation row is attached to whichever slot holds the named character.
                    if (scriptLine[0].Equals('a'))
                    {
                        string[] spriteAni = scriptLine.Split('_');
                        if (charLeft != null)
                        {
                            if (charLeft.Split('_')[1].Equals(spriteAni[1]))
                            {
                                charLeft = charLeft + "|" + scriptLine;
                            }
                        }
                        if (charCentre != null)
                        {
                            if (charCentre.Split('_')[1].Equals(spriteAni[1]))
                            {
                                charCentre = charCentre + "|" + scriptLine;
                            }
                        }
                        if (charRight != null)
                        {
                            if (charRight.Split('_')[1].Equals(spriteAni[1]))
                            {
                                charRight = charRight + "|" + scriptLine;
                            }
                        }
                        if (charOff != null)
                        {
                            if (charOff.Split('_')[1].Equals(spriteAni[1]))
                            {
                                charOff = charOff + "|" + scriptLine;
                            }
                        }

                    }
                }
            }

            // Slots are spawned off-screen first, then left, centre and right; ChangeSprite waits
            // on nextSprite, so the loads run in this order. steps[0] is the 'c' row: in
            // "c12_name_pose", for example, the third character 2 is the mode (mirrored), the name
            // is the second field and the pose file the third.
            if (!string.IsNullOrEmpty(charOff))
            {
                string[] steps = charOff.Split('|');
                string[] test = steps[0].Split('_');
                StartCoroutine(ChangeSprite(test[2], test[1], (int)char.GetNumericValue(test[0][2]), 4, -1));
            }

            if (!string.IsNullOrEmpty(charLeft))
            {
                string[] steps = charLeft.Split('|');
                string[] test = steps[0].Split('_');
                StartCoroutine(ChangeSprite(test[2], test[1], (int)char.GetNumericValue(test[0][2]), 1, -1));
            }



            if (!string.IsNullOrEmpty(charCentre))
            {
                string[] steps = charCentre.Split('|');
                string[] test = steps[0].Split('_');
                StartCoroutine(ChangeSprite(test[2], test[1], (int)char.GetNumericValue(test[0][2]), 2, -1));
            }
            if (!string.IsNullOrEmpty(charRight))
            {
                string[] steps = charRight.Split('|');
                string[] test = steps[0].Split('_');
                StartCoroutine(ChangeSprite(test[2], test[1], (int)char.GetNumericValue(test[0][2]), 3, -1));
            }

            LeanTween.delayedCall(0.5f, ContinueStarting);
        }

        /// <summary>
        /// Scheduled by the StartScene overloads; it lets Update begin reading rows.
        /// </summary>
        private void ContinueStarting()
        {
            moveToNext = true;
        }

        /// <summary>
        /// Drives the script and the skip and auto input each frame. moveToNext is consumed first,
        /// so at most one row is processed per frame: rows with no text set it again and run on the
        /// next frame. Skip needs the button held and CanISkip to agree, and auto is a toggle; an
        /// open menu cancels both.
        /// </summary>
        public void Update()
        {

            if (moveToNext)
            {
                // ProcessNextLine set endReached together with moveToNext, so the scene exits with
                // saving on the following frame.
                if (endReached)
                {
                    Debug.Log("Done");
                    ExitScene(true);
                    moveToNext = false;
                    return;
                }
                else
                {
                    moveToNext = false;
                    ProcessNextLine();
                }
            }
            if (!menuLock)
            {
                // A press when skipping is allowed turns skip on. Otherwise the can't-skip notice
                // shows and a one-second timer hides it; a newer press cancels the older timer so
                // the notice stays up a full second after the last press.
                if (Input_Master.instance.Story_Skip_Button_Down() && CanISkip())
                {
                    skip = true;
                    ShowActionTooltip(true, 1);
                    AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StorySkipRelease_On_Sound");
                }
                else if (Input_Master.instance.Story_Skip_Button_Down() && !CanISkip())
                {
                    ShowActionTooltip(true, 0);
                    if (canptSkipTween != -1)
                    {
                        LeanTween.cancel(canptSkipTween);
                    }
                    canptSkipTween = LeanTween.delayedCall(1f, () =>
                    {
                        ShowActionTooltip(false, 0);
                    }).id;
                    AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_HeroCantUse_3");
                }
            }
            else
            {
                // With a menu open skip is switched off at once, even if the button is still held.
                if (skip)
                {
                    skip = false;
                    ShowActionTooltip(false, 1);
                    AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StorySkipRelease_Off_Sound");
                }
            }
            // Releasing the button ends skip on the first frame it is no longer held.
            if (skip && !Input_Master.instance.Story_Skip_Button_Held())
            {
                ShowActionTooltip(false, 1);
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StorySkipRelease_Off_Sound");
                skip = false;
            }
            if (!menuLock)
            {
                // Turning auto off also cancels any scheduled advance so it cannot fire later.
                if (Input_Master.instance.Story_Auto_Button_Down())
                {
                    if (auto)
                    {
                        ShowActionTooltip(false, 2);
                        auto = false;
                        if (autoTween != -1)
                        {
                            LeanTween.cancel(autoTween);
                            autoTween = -1;
                        }
                        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StoryAuto_Off_Sound");
                    }
                    else
                    {
                        ShowActionTooltip(true, 2);
                        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StoryAuto_On_Sound");
                        auto = true;
                    }
                }
            }
            else
            {
                // Opening a menu switches auto off and cancels its pending advance.
                if (auto)
                {
                    ShowActionTooltip(false, 2);
                    auto = false;
                    if (autoTween != -1)
                    {
                        LeanTween.cancel(autoTween);
                        autoTween = -1;
                    }
                    AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StoryAuto_Off_Sound");
                }
            }

        }

        /// <summary>
        /// Runs one row. scriptPos is incremented before the command acts, so jumps overwrite it
        /// cleanly and SaveBookmark can store scriptPos - 1. Each row ends in one of three ways:
        /// moveToNext is set at once for rows with no text, a coroutine or callback sets it later
        /// (RunDialogue, DelayCutscene, decisions, flag jumps), or the scene exits.
        /// </summary>
        private void ProcessNextLine()
        {
            string character = storyText[scriptPos, 1];
            string scriptLine = storyText[scriptPos, 2];
            string line = storyText[scriptPos, 3 + playerSave.GetLocale()];

            // "end" or "kick" in any of the three columns stops the script: "end" exits with
            // saving on the next frame through Update, while "kick" exits at once without saving.
            if (character.Equals("end") || scriptLine.Equals("end") || line.Equals("end"))
            {
                skipLock = true;
                endReached = true;
                moveToNext = true;
                return;
            }
            else if (character.Equals("kick") || scriptLine.Equals("kick") || line.Equals("kick"))
            {
                skipLock = true;
                ExitScene(false);
                return;
            }
            else if (character.Equals("") && scriptLine.Equals("") && line.Equals(""))
            {
                scriptPos++;
                moveToNext = true;
                return;
            }
            // A speaker starting with '*' releases skipLock and hides fullscreen text: "*" alone
            // hides the whole fullscreen menu, a longer value only its text. A speaker starting
            // with "ff" shows the fullscreen background.
            if (character != "")
            {
                if (character[0].Equals('*'))
                {
                    skipLock = false;
                    if (character.Length > 1)
                    {
                        fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().HideText();
                    }
                    else
                    {
                        fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().HideMenu();
                    }
                }

                if (character[0].Equals('f') && character[1].Equals('f'))
                {
                    fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().ShowBackground();
                }
            }

            // "INT" opens the interlude screen; moveToNext stays false, so the script halts here
            // until an interlude topic starts a new scene.
            if (scriptLine == "INT")
            {
                scriptPos++;
                autoAdvance = false;
                moveToNext = false;
                Show_Interlude();
                return;
            }
            else
            {
                autoAdvance = false;

                scriptPos++;
                if (scriptLine != "")
                {
                    switch (scriptLine[0])
                    {
                        // Flag rows and rows starting with a backquote do nothing when reached;
                        // flags matter only as jump targets.
                        case 'f':
                            break;
                        case '`':
                            break;
                        // "b2_file" fades in with the default scale effect, while "b2_file_1.5"
                        // fades over 1.5 seconds, or 0.5 seconds when skip is in effect.
                        case 'b':
                            string[] details = scriptLine.Split('_');
                            if (details.Length == 2)
                            {
                                StartCoroutine(ChangeBackground(details[1], (int)char.GetNumericValue(scriptLine[1]), -1));
                            }
                            else if (details.Length == 3)
                            {
                                float value = float.Parse(details[2], new System.Globalization.CultureInfo("en-US"));
                                if (!skipLock && skip)
                                {
                                    value = 0.5f;
                                }
                                StartCoroutine(ChangeBackground(details[1], (int)char.GetNumericValue(scriptLine[1]), value));
                            }
                            else
                            {
                                Debug.LogError("Malformed background flag.");
                            }
                            break;
                        // With a fourth field the sprite fades in before the line runs. For
                        // "c21_name_pose_1" the script waits 1 second while ChangeSprite fades
                        // over 1.5 seconds (it scales the time by 1.5). scriptLine becomes "w" so
                        // the text block below neither advances nor starts the dialogue;
                        // DelayCutscene does that instead, starting RunDialogue when the row has
                        // text.
                        case 'c':
                            //Load sprite for character 
                            string[] spriteInfo = scriptLine.Split('_');
                            //spriteInfo[1] = character name, [2] = character pose, [3] = fade time
                            if (spriteInfo.Length > 3)
                            {
                                delayActive = true;
                                if (string.IsNullOrEmpty(line))
                                {
                                    StartCoroutine(DelayCutscene(float.Parse(spriteInfo[3], new System.Globalization.CultureInfo("en-US")), true));
                                }
                                else
                                {
                                    StartCoroutine(DelayCutscene(float.Parse(spriteInfo[3], new System.Globalization.CultureInfo("en-US")), false));
                                }
                                StartCoroutine(ChangeSprite(spriteInfo[2], spriteInfo[1], (int)char.GetNumericValue(scriptLine[2]), (int)char.GetNumericValue(scriptLine[1]), float.Parse(spriteInfo[3], new System.Globalization.CultureInfo("en-US"))));
                                scriptLine = "w";
                            }
                            else
                            {
                                StartCoroutine(ChangeSprite(spriteInfo[2], spriteInfo[1], (int)char.GetNumericValue(scriptLine[2]), (int)char.GetNumericValue(scriptLine[1]), -1));
                            }
                            break;
                        // The third character is the hide mode. Modes 3 and up read a time from
                        // the field after the underscore (for example "h14_0.8" slides slot 1 left
                        // over 0.8 seconds); lower modes pass 0 and HideSprite supplies its own
                        // time.
                        case 'h':
                            if ((int)char.GetNumericValue(scriptLine[2]) >= 3)
                            {
                                _ = float.TryParse(scriptLine.Split('_')[1], System.Globalization.NumberStyles.AllowDecimalPoint, new System.Globalization.CultureInfo("en-US"), out float hideSpeed);
                                StartCoroutine(HideSprite((int)char.GetNumericValue(scriptLine[1]), (int)char.GetNumericValue(scriptLine[2]), hideSpeed));
                            }
                            else
                            {
                                StartCoroutine(HideSprite((int)char.GetNumericValue(scriptLine[1]), (int)char.GetNumericValue(scriptLine[2]), 0));
                            }

                            break;
                        // "w_2.5" waits 2.5 seconds, or none when skip is in effect, then
                        // advances; the text column is not shown.
                        case 'w':
                            delayActive = true;
                            string[] waitInfo = scriptLine.Split('_');
                            _ = float.TryParse(waitInfo[1], System.Globalization.NumberStyles.AllowDecimalPoint, new System.Globalization.CultureInfo("en-US"), out float waitTime);
                            if (!skipLock && skip)
                            {
                                waitTime = 0;
                            }
                            // A four-field wait measures against a music event in the story queue
                            // instead of waiting a fixed time.
                            if (waitInfo.Length == 4)
                            {
                                switch (waitInfo[2])
                                {
                                    case "MusicDiff":
                                        // The event's playback time is subtracted and the
                                        // difference scaled by 0.001: a value of 12000 against a
                                        // playback time of 9500 gives 2.5 seconds. A playback time
                                        // of 0 means no wait.
                                        int time = AudioControlSystem.GetInstancePlayBackTime(AudioControlSystem.GetInstanceFromStoryQueue("event:/Music/" + waitInfo[3]));
                                        if (time == 0)
                                        {
                                            waitTime = 0;
                                            break;
                                        }
                                        waitTime = waitTime - time;
                                        waitTime = waitTime * 0.001f;
                                        break;
                                    // The wait becomes the time left until the named event ends,
                                    // scaled by 0.001, regardless of the number in the row.
                                    case "AutoDiff":
                                        waitTime = AudioControlSystem.GetTimeUntilEndOfEvent(AudioControlSystem.GetInstanceFromStoryQueue("event:/Music/" + waitInfo[3]));
                                        waitTime = waitTime * 0.001f;
                                        Debug.Log("Remember to chec if this doesn't work once the event has finished already: " + waitTime);
                                        break;
                                }
                                
                            }
                            StartCoroutine(DelayCutscene(waitTime, true));
                            break;
                        // ">_3" holds the line for 3 seconds without accepting input and then
                        // moves on; under skip the hold is 0.
                        case '>':
                            autoAdvance = true;
                            float time2SkipLoad = float.Parse(scriptLine.Split('_')[1], new System.Globalization.CultureInfo("en-US"));
                            if (!skipLock && skip)
                            {
                                time2SkipLoad = 0f;
                            }
                            StartCoroutine(AutoAdvanceDialogue(time2SkipLoad));
                            break;
                        // Sub-code 1 starts a story sound and sub-code 2 stops it with the fade
                        // length in the third field.
                        case 's':
                            string[] sfxData = scriptLine.Split('_');
                            switch (scriptLine[1])
                            {
                                case '1':
                                    AudioControlSystem.StorySheduleMusic("event:/SFX_Story/Astatos_Sfx_Story_" + sfxData[1]);
                                    break;
                                case '2':
                                    string oldMusicName = "event:/SFX_Story/Astatos_Sfx_Story_" + sfxData[1];
                                    AudioControlSystem.StoryStopMusic(float.Parse(sfxData[2], new System.Globalization.CultureInfo("en-US")), oldMusicName);
                                    break;
                            }
                            break;
                        // Sub-codes: 1 starts a music event, 2 stops one with the fade length from
                        // the third field, 3 sets a parameter, 4 calls the switchboard, 5 starts a
                        // story sound through the music queue, and 6 queues a special value.
                        case 'm':
                            string[] musData = scriptLine.Split('_');
                            switch (scriptLine[1])
                            {
                                case '1':
                                    AudioControlSystem.StorySheduleMusic("event:/Music/" + musData[1]);
                                    break;
                                case '2':
                                    AudioControlSystem.StoryStopMusic(float.Parse(musData[2], new System.Globalization.CultureInfo("en-US")), "event:/Music/" + musData[1]);
                                    break;
                                case '3':
                                    AudioControlSystem.StoryParameterQueue(musData[1], float.Parse(musData[2], new System.Globalization.CultureInfo("en-US")));
                                    break;
                                case '4':
                                    AudioControlSystem.StorySwitchboard(musData[1]);
                                    break;
                                case '5':
                                    AudioControlSystem.StorySheduleMusic("event:/SFX_Story/Astatos_Sfx_Story_" + musData[1]);
                                    break;
                                case '6':
                                    AudioControlSystem.StorySpecialQueue(musData[1], float.Parse(musData[2], new System.Globalization.CultureInfo("en-US")));
                                    break;
                            }
                            break;
                        // Ambience uses the same start and stop layout as sound rows, under its
                        // own event path.
                        case 'v':
                            string[] ambData = scriptLine.Split('_');
                            switch (scriptLine[1])
                            {
                                case '1':
                                    AudioControlSystem.StorySheduleMusic("event:/AMB/" + ambData[1]);
                                    break;
                                case '2':
                                    AudioControlSystem.StoryStopMusic(float.Parse(ambData[2], new System.Globalization.CultureInfo("en-US")), "event:/AMB/" + ambData[1]);
                                    break;
                            }
                            break;
                        // The text column holds the option texts separated by '|', and the flag
                        // fields after the first underscore name each option's target flag in the
                        // same order.
                        case 'q':
                            AudioControlSystem.PlayClip("event:/SFX_Story/Astatos_Sfx_Story_Decision_Appear");
                            string[] questions = line.Split('|');
                            string[] flags = scriptLine.Split('_');

                            // Reaching a decision always releases skip, so options are never
                            // passed over.
                            if (skip)
                            {
                                skip = false;
                                ShowActionTooltip(false, 1);
                                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StorySkipRelease_Off_Sound");
                            }

                            decisionFlags = new List<string>();

                            // Registers Selection_1 to Selection_n; copying i into val binds each
                            // lambda to its own option number instead of the loop variable.
                            for (int i = 1; i < flags.Length; i++)
                            {
                                int val = i;
                                EventManager.StartListening("Selection_" + val, () => DecisionJump(val));
                                decisionFlags.Add(flags[val]);
                            }

                            // Both lists begin with a false entry for questions[0], so option i of
                            // the row sits at index i in all three arrays.
                            List<bool> decisionOptions = new List<bool>();
                            List<bool> decisionSkip = new List<bool>();
                            decisionOptions.Add(false);
                            decisionSkip.Add(false);
                            // Flags are stored under the script file's last path segment plus '-':
                            // a scene file "a/b/c" gives the prefix "c-".
                            string[] splitPath = sceneFileName.value.Split('/');
                            string prefix = splitPath[splitPath.Length - 1] + "-";
                            int JFindex = -1;

                            // If the current save already holds a flag of this decision, the first
                            // such option is the only one enabled, so replays repeat the earlier
                            // choice. Options without a flag in this save are disabled, and
                            // decisionSkip marks those that any save has chosen.
                            for (int i = 0; i < decisionFlags.Count; i++)
                            {
                                if (StorySave.GetFlagExists(prefix + decisionFlags[i]))
                                {
                                    if (JFindex == -1)
                                    {
                                        JFindex = i;
                                        decisionOptions.Add(true);
                                        decisionSkip.Add(true);
                                    }
                                }
                                else
                                {
                                    decisionOptions.Add(false);

                                    if (StorySave.GetFlagExistsAllSaves(prefix + decisionFlags[i]))
                                    {
                                        decisionSkip.Add(true);
                                    }
                                    else
                                    {
                                        decisionSkip.Add(false);
                                    }


                                }

                            }

                            // When this save has taken none of the options, every option is
                            // enabled.
                            if (JFindex == -1)
                            {
                                for (int i = 0; i < decisionFlags.Count; i++)
                                {
                                    decisionOptions[i + 1] = true;
                                }
                            }

                            // A guard so at least one option can be chosen and the scene cannot
                            // stall.
                            if (!decisionOptions.Contains(true))
                            {
                                Debug.LogError("Impossible decision, allowing the player to select the first option to prevent possible softlock. (Don't ignore in dev)");
                                decisionOptions[1] = true;
                            }

                            if (questions.Length != decisionOptions.Count)
                            {
                                Debug.LogError("Flag & Option texts are different lengths. The deicison function will break.");
                            }

                            // No moveToNext here: the selection event calls DecisionJump, which
                            // moves on to the chosen branch.
                            decisionObj.GetComponent<DecisionMaster>().Init(questions, decisionOptions.ToArray(), decisionSkip.ToArray());

                            break;
                        // The third and fourth characters are the depth and position digits; the
                        // third underscore field is the transition code with its speed.
                        case 'z':
                            string[] movement = scriptLine.Split('_');
                            StartCoroutine(SceneCamera((int)char.GetNumericValue(scriptLine[2]), (int)char.GetNumericValue(scriptLine[3]), movement[2]));

                            break;
                        // The second character is the mode and the third the colour. Under skip, a
                        // fade to the overlay sets skipLock until its tween finishes and a fade
                        // away releases it; for example "o01_1.5" fades to black over 1.5 seconds.
                        case 'o':
                            string[] overlayInfo = scriptLine.Split('_');
                            int mode = (int)char.GetNumericValue(scriptLine[1]);
                            if (skip && mode == 0)
                            {
                                skipLock = true;
                            }
                            else if (skip && mode == 1)
                            {
                                skipLock = false;
                            }
                            OverlayMaster(mode, (int)char.GetNumericValue(scriptLine[2]), float.Parse(overlayInfo[1], new System.Globalization.CultureInfo("en-US")));
                            break;
                        // The slot digit, the animation code and its amount come from the row; the
                        // false argument lets the animation play.
                        case 'a':
                            string[] sprite = scriptLine.Split('_');
                            SpriteAnimate((int)char.GetNumericValue(scriptLine[1]), sprite[1], float.Parse(sprite[2], new System.Globalization.CultureInfo("en-US")), false);
                            break;
                        // "l0_scene" or "l0_scene_flag" links to another scene, setting endReached
                        // and skipLock first; "l1_flag" jumps within this script. When the row has
                        // no text, moveToNext is still set below, and the ExitScene call Update
                        // then makes returns at once because an exit has already begun.
                        case 'l':
                            //load in a new scene
                            string[] scenePath = scriptLine.Split('_');
                            switch (scriptLine[1])
                            {
                                case '0':
                                    endReached = true;
                                    skipLock = true;
                                    if (scenePath.Length == 2)
                                    {
                                        LinkNextScene(scenePath[1], "");
                                    }
                                    else
                                    {
                                        LinkNextScene(scenePath[1], scenePath[2]);
                                    }
                                    break;
                                case '1':
                                    LinkWithinScene(scenePath[1]);
                                    break;
                            }
                            break;
                        // "+", "-" and "=" change a flag, as in "^_name_+_1". The comparison
                        // operators test it and jump to one of two flags, as in
                        // "^_name_>=_3_yes_no", which goes to flag "yes" when the value is 3 or
                        // more.
                        case '^':
                            string[] flag = scriptLine.Split('_');
                            if (flag[2].Equals("+") || flag[2].Equals("-") || flag[2].Equals("="))
                            {
                                ModifyFlag(flag[1], flag[2], flag[3]);
                            }
                            if (flag[2].Equals(">") || flag[2].Equals("<") || flag[2].Equals(">=") || flag[2].Equals("<=") || flag[2].Equals("=="))
                            {
                                CheckFlag(flag[1], flag[2], flag[3], flag[4], flag[5]);
                            }
                            break;
                        // The second field picks the action: u unlocks a persistent key, c checks
                        // one and jumps to one of two flags, d deletes one, and s sets one to the
                        // integer in the fourth field.
                        case 'u':
                            string[] persistent = scriptLine.Split('_');
                            if (persistent[1].Equals("u"))
                            {
                                Debug.LogError("Persistent Unlocked");
                                UnlockPersistent(persistent[2]);
                            }
                            else if (persistent[1].Equals("c"))
                            {
                                CheckPersistent(persistent[2], persistent[3], persistent[4]);
                            }
                            else if (persistent[1].Equals("d"))
                            {
                                DeletePersistent(persistent[2]);
                            }
                            else if (persistent[1].Equals("s"))
                            {
                                Debug.LogError("Persistent Set");
                                SetPersistent(persistent[2], int.Parse(persistent[3], new System.Globalization.CultureInfo("en-US")));
                            }
                            else
                            {
                                Debug.LogError("Interlude unlock function called but malformed.");
                            }
                            break;
                        // Adds the memento count in the second field once per unique key in the
                        // third; delayActive is set so the row waits for the popup delay.
                        case 'i':
                            string[] memento = scriptLine.Split('_');
                            delayActive = true;
                            AddMementos(int.Parse(memento[1], new System.Globalization.CultureInfo("en-US")), memento[2]);
                            break;
                        // Starts a one-second shake of the dialogue text.
                        case 'e':
                            StartCoroutine(TextShake());
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A placeholder with a first character, so the scriptLine[0] checks below are
                    // safe on rows with no command.
                    scriptLine = "null";
                }

                // "n" or an empty text column means no dialogue. The row advances at once unless
                // it is a wait, decision or memento row, which advance through their own coroutine
                // or callback.
                if (line.Equals("n") || line.Equals(""))
                {
                    if (scriptLine[0] != 'w' && scriptLine[0] != 'q' && scriptLine[0] != 'i')
                    {
                        UpdateSpriteColor(null);
                        moveToNext = true;
                    }
                }
                else if (line != "")
                {
                    //checks whether the next line has a different speaker, so the name gets hidden.
                    bool changeName = false;
                    // scriptPos already points at the next row, so this compares the next speaker
                    // with this one; only a change hides the name and the aside backing after this
                    // line.
                    if (storyText[scriptPos, 1] != character)
                    {
                        changeName = true;
                        isAside = false;
                    }
                    currCharacter = character;
                    currLine = line;
                    currChangeName = changeName;
                    // Text on a decision row is its option list, and wait and memento rows do not
                    // show theirs; a 'c' row rewritten to "w" gets its dialogue from
                    // DelayCutscene.
                    if (line != "" && scriptLine[0] != 'q' && scriptLine[0] != 'w' && scriptLine[0] != 'i')
                        StartCoroutine(RunDialogue(character, line, changeName));
                }
                else
                {
                    UpdateSpriteColor(null);
                }

            }
        }

        /// <summary>
        /// Shows one line and waits for the player. It waits out any delay, reads the speaker
        /// prefix, waits for the previous line to finish, shows the line in the box or in
        /// fullscreen, logs it, then waits for input, auto, skip or a timed hold before fading out
        /// and setting moveToNext. Keep the single moveToNext at the end: it is what carries the
        /// script to the next row.
        /// </summary>
        IEnumerator RunDialogue(string character, string line, bool changeName)
        {
            while (delayActive)
            {
                yield return null;
            }
            UpdateSpriteColor(character);
            character = character.ToLower();
            bool fullscreenDisplay = false;
            UI_Story_FullscreenText.position fullPos = UI_Story_FullscreenText.position.centre;

            // Prefixes: '*' changes nothing here; 'a' is an aside and is stripped ("aname" becomes
            // "name"); "f_", "l_" and "r_" show fullscreen text centred, left or right; "t_" uses
            // the trial layout, locks skip and turns auto off. Any other first letter is an
            // ordinary speaker.
            switch (character.Length > 0 ? character[0] : ' ')
            {
                case '*':
                    break;
                case 'a':
                    if (character.Length > 1)
                    {
                        character = character.Remove(0, 1);
                    }
                    LeanTween.alphaCanvas(asideBackground, 1, 0.4f).setEaseOutExpo();
                    isAside = true;
                    break;
                case 'f':
                    if (character[1].Equals('_'))
                    {
                        fullscreenDisplay = true;
                        fullPos = UI_Story_FullscreenText.position.centre;
                    }
                    break;
                case 'l':
                    if (character[1].Equals('_'))
                    {
                        fullscreenDisplay = true;
                        fullPos = UI_Story_FullscreenText.position.left;
                    }
                    break;
                case 'r':
                    if (character[1].Equals('_'))
                    {
                        fullscreenDisplay = true;
                        fullPos = UI_Story_FullscreenText.position.right;
                    }
                    break;
                case 't':
                    if (character[1].Equals('_'))
                    {
                        fullscreenDisplay = true;
                        skipLock = true;
                        if (auto)
                        {
                            auto = false;
                            if (autoTween != -1)
                            {
                                LeanTween.cancel(autoTween);
                                autoTween = -1;
                            }
                            ShowActionTooltip(false, 2);
                            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StoryAuto_Off_Sound");
                        }

                        fullPos = UI_Story_FullscreenText.position.trial;
                    }
                    break;
            }
            
            // Waits for any earlier RunDialogue to finish so two lines never share the box.
            while (dialogueActive)
            {
                yield return null;
            }
            dialogueActive = true;

            //now comes the horrible display manager
            if (fullscreenDisplay)
            {
                // The name after the underscore is used, so "l_name" becomes "name"; the key "a"
                // gives an empty fullscreen name.
                character = character.Split('_')[1];
                string charFullscreen;
                if (character != "a")
                {
                    charFullscreen = "<sprite=29> " + Story_Character_Data.Get_Localisd_Name(charDatabase, character, playerSave.GetLocale()) + " <sprite=30>";
                }
                else
                {
                    charFullscreen = "";
                }
                fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().DisplayLine(fullPos, charFullscreen, line);
            } else {
                fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().HideMenu();
            }

            // A speaker with no localized name yields an empty string, and the name box then shows
            // no bracketing sprites.
            character = Story_Character_Data.Get_Localisd_Name(charDatabase, character, playerSave.GetLocale());

            if (character != "")
            {
                speakerNameObj.GetComponent<TextMeshProUGUI>().text = "<sprite=29> " + character + " <sprite=30>";
            }
            else
            {
                speakerNameObj.GetComponent<TextMeshProUGUI>().text = character;
            }

            // Box lines release skipLock and play the letter reveal unless skip is on; any reveal
            // still running from the previous line is stopped first.
            if (!fullscreenDisplay)
            {
                dialogueLineObj.GetComponent<TextMeshProUGUI>().text = line;
                skipLock = false;
                
                if (textFade != null)
                {
                    StopCoroutine(textFade);
                }
                if (!skip)
                {
                    textFade = StartCoroutine(fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().AnimateVertexColors(dialogueLineObj.GetComponent<TextMeshProUGUI>()));
                }
            }
            else
            {
                dialogueLineObj.GetComponent<TextMeshProUGUI>().text = "";
            }


            // One frame passes before the fade starts and before ShowNewline and GetAutoTime read
            // textInfo.
            yield return null;

            //current log entry
            dialogueLineObj.GetComponent<CanvasGroup>().alpha = 0;
            // At 50 entries the oldest pair is dropped before the new one is added.
            if (log_Names.Count >= 50)
            {
                log_Names.RemoveAt(0);
                log_Lines.RemoveAt(0);
            }
            log_Names.Add(character);
            log_Lines.Add(line);

            // The fade takes 0.4 seconds normally and 0.2 when skip is in effect.
            float moveSpeed = 0.4f;
            if (skip && !skipLock)
            {
                moveSpeed = 0.2f;
            }

            if (!fullscreenDisplay)
            {
                LeanTween.alphaCanvas(dialogueLineObj.GetComponent<CanvasGroup>(), 1, moveSpeed).setEaseOutExpo();
                LeanTween.alphaCanvas(speakerNameObj.GetComponent<CanvasGroup>(), 1, moveSpeed).setEaseOutExpo();
            }

            // Waits 0.1 seconds less than the fade, for example 0.3 seconds at normal speed,
            // before the line accepts input.
            yield return new WaitForSeconds(moveSpeed - 0.1f);
            if (!autoAdvance)
            {
                ShowNewline();

                clickAdvance = false;
                advanceDialogueButton.SetActive(true);
                autoTween = -1;
                if (auto)
                {
                    // In auto mode an advance is scheduled after the reading time from
                    // GetAutoTime; AutoModeAdvance then sets clickAdvance once no menu is open.
                    autoTween = LeanTween.delayedCall(GetAutoTime(dialogueLineObj.GetComponent<TextMeshProUGUI>()), () =>
                    {
                        StartCoroutine(AutoModeAdvance());
                    }).id;
                }
                // Loops until the select button or clickAdvance ends it, and keeps looping while a
                // menu is open. Skip in effect breaks out at once, and so does auto when no
                // advance is scheduled, so turning auto on during a wait advances immediately.
                while ((!Input_Master.instance.GetSelectButton() && !clickAdvance) || menuLock)
                {
                    if ((skip && !skipLock) || (auto && autoTween == -1))
                    {
                        break;
                    }
                    yield return null;
                }
                advanceDialogueButton.SetActive(false);
                clickAdvance = false;
                if (autoTween != -1)
                {
                    LeanTween.cancel(autoTween);
                }
            }
            else
            {
                //hold still, but no line and wait out the time.
                clickAdvance = false;
                // For a timed hold no input is taken; the loop only ends when the timer clears
                // autoAdvance or skip takes effect.
                ShowWaitLine();
                while (autoAdvance)
                {
                    if (skip && !skipLock)
                    {
                        break;
                    }
                    yield return null;
                }
                HideWaitLine();
            }

            AudioControlSystem.PlayClip("event:/SFX_Story/Astatos_Sfx_Menu_FastForwardMessageV3");

            //if end of line and this wasn't initialised as a fullscreen message
            if (fullscreenDisplay && fullPos == UI_Story_FullscreenText.position.centre)
            {
                fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().HideLines(UI_Story_FullscreenText.position.centre, "", "");
            }
            HideNewline();

            float timescale = 0.4f;
            if (skip && !skipLock)
            {
                timescale = 0.2f;
            }

            LeanTween.alphaCanvas(dialogueLineObj.GetComponent<CanvasGroup>(), 0, timescale).setEaseOutExpo();

            // The name and the aside backing fade out only when the next row has a different
            // speaker, so consecutive lines from one speaker keep them up.
            if (changeName)
            {
                //name hiding
                LeanTween.alphaCanvas(speakerNameObj.GetComponent<CanvasGroup>(), 0, timescale).setEaseOutExpo();
                LeanTween.alphaCanvas(asideBackground, 0, 0.4f).setEaseOutExpo();
            }

            yield return new WaitForSeconds(timescale);

            //this to end the current execution after all is done :)
            dialogueActive = false;
            moveToNext = true;
        }

        /// <summary>
        /// Called by the advance button; ignored while a menu is open.
        /// </summary>
        public void ButtonAdvanceText()
        {
            if (!menuLock)
            {
                clickAdvance = true;
            }
        }

        /// <summary>
        /// Places the next-line marker below the last text line and bobs it. With 2 lines it starts
        /// at y = -335 - 90 = -425 and ping-pongs to -415.
        /// </summary>
        public void ShowNewline()
        {
            //stupid custom movement due to multi-row display.
            LeanTween.cancel(newLineObj);
            newLineObj.GetComponent<RectTransform>().localScale = Vector3.one;
            newLineObj.GetComponent<CanvasGroup>().alpha = 0;
            LeanTween.alphaCanvas(newLineObj.GetComponent<CanvasGroup>(), 1, 1f).setEaseOutExpo();
            newLineObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -335 + -45 * dialogueLineObj.GetComponent<TextMeshProUGUI>().textInfo.lineCount);
            LeanTween.moveY(newLineObj.GetComponent<RectTransform>(), (-325 + -45 * dialogueLineObj.GetComponent<TextMeshProUGUI>().textInfo.lineCount), 1f).setEaseOutCirc().setLoopPingPong();
        }

        /// <summary>
        /// Tweens on the marker are cancelled first so the bob cannot fight the fade out.
        /// </summary>
        public void HideNewline()
        {
            LeanTween.cancel(newLineObj);
            LeanTween.scale(newLineObj, new Vector3(1.1f, 1.1f, 1.1f), 0.4f).setEaseOutExpo();
            LeanTween.alphaCanvas(newLineObj.GetComponent<CanvasGroup>(), 0, 1).setEaseOutExpo();
        }

        /// <summary>
        /// Puts the timed-hold indicator below the text: one line of text places it at y = -365.
        /// </summary>
        public void ShowWaitLine()
        {
            autoNewineIndicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -320 + -45 * dialogueLineObj.GetComponent<TextMeshProUGUI>().textInfo.lineCount);
            autoNewineIndicator.StartNextLineParticle();
        }

        public void HideWaitLine()
        {
            autoNewineIndicator.Stop();
        }

        /// <summary>
        /// Loads a background and fades it in over the current one. Position 1, 2 or 3 sets the
        /// image's y offset to -525, 115 or 755; any other value keeps the template's offset. A
        /// time of -1 scales from 1.1 to 1 with a 0.5-second fade; any other time fades over that
        /// many seconds. Calls run one at a time because each waits until nextImage is cleared.
        /// </summary>
        IEnumerator ChangeBackground(string file, int position, float time)
        {
            while (nextImage != null)
            {
                yield return null;
            }
            // The clone is made first sibling and then the original is moved in front of it, which
            // leaves the clone drawn above the original.
            tempBackground = Instantiate(backgroundParentObj);
            tempBackground.transform.SetParent(backgroundParentObj.transform.parent, false);
            tempBackground.transform.SetAsFirstSibling();
            backgroundParentObj.transform.SetAsFirstSibling();
            tempBackground.GetComponent<CanvasGroup>().alpha = 0;

            nextImage = Resource_Master.Get_Graphic("Backgrounds/" + file);

            while (!nextImage.IsCompleted)
            {
                yield return null;
            }

            // The load is awaited before its Result is used.
            tempBackground.transform.GetChild(0).GetComponent<Image>().sprite = nextImage.Result;
            tempBackground.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            
            switch (position)
            {
                case 1:
                    //top
                    tempBackground.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -525);
                    break;
                case 2:
                    //middle
                    tempBackground.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 115);
                    break;
                case 3:
                    //bottom
                    tempBackground.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 755);
                    break;
            }
            if (time == -1f)
            {
                tempBackground.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                LeanTween.scale(tempBackground.gameObject, Vector3.one, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(tempBackground.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().setOnComplete(FinishChangeBackground);
            }
            else
            {
                tempBackground.transform.localScale = Vector3.one;
                LeanTween.alphaCanvas(tempBackground.GetComponent<CanvasGroup>(), 1, time).setEaseOutExpo().setOnComplete(FinishChangeBackground);
            }
            

        }

        /// <summary>
        /// Called when the fade-in finishes: copies the clone's sprite and offset onto the original
        /// background, then destroys the clone. The offset is matched against the exact values
        /// ChangeBackground set, so other offsets leave the original's position unchanged. Clearing
        /// nextImage lets the next ChangeBackground start.
        /// </summary>
        private void FinishChangeBackground()
        {
            switch (tempBackground.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y)
            {
                case -525f:
                    //top
                    backgroundParentObj.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -525);
                    break;
                case 115f:
                    //middle
                    backgroundParentObj.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 115);
                    break;
                case 755f:
                    //bottom
                    backgroundParentObj.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 755);
                    break;
            }
            backgroundParentObj.transform.GetChild(0).GetComponent<Image>().sprite = nextImage.Result;
            backgroundParentObj.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            backgroundParentObj.GetComponent<CanvasGroup>().alpha = 1;

            LeanTween.cancel(tempBackground);
            LeanTween.cancel(backgroundParentObj);
            nextImage = null;

            Destroy(tempBackground);
        }

        /// <summary>
        /// Loads a character pose into slot position (1 left, 2 centre, 3 right, 4 off-screen),
        /// removing the same character from any other slot and fading out whatever held this slot.
        /// Mode 2 mirrors the sprite and its offset. A negative fadeSpeed means the default
        /// 0.4-second fade with a pop-in scale; any other value is scaled by 1.5. Calls run one at
        /// a time because each waits until nextSprite is cleared.
        /// </summary>
        IEnumerator ChangeSprite(string file, string character, int mode, int position, float fadeSpeed)
        {
            if (sprites == null)
            {
                sprites = new List<GameObject>();
                spritePos = new List<string>();
            }
            while (nextSprite != null)
            {
                yield return null;
            }

            var easeStyle = LeanTweenType.easeOutExpo;
            // For example a fade of 1 becomes 1.5 seconds, while -1 becomes 0.4 and later triggers
            // the pop-in.
            if(fadeSpeed < 0)
            {
                fadeSpeed = 0.4f;
                easeStyle = LeanTweenType.easeOutExpo;
            }
            else
            {
                easeStyle = LeanTweenType.easeOutExpo;
                fadeSpeed *= 1.5f;
            }

            // The slot map is updated before loading, so the character counts as on-screen in this
            // slot from now on.
            if (spriteKeyOnSreen.TryGetValue(position, out string oldSprite))
            {
                spriteKeyOnSreen.Remove(position);
            }
            spriteKeyOnSreen.Add(position, character);

            nextSprite = Resource_Master.Get_Graphic("Sprites/" + file);

            // A null task means the load could not start and is only logged.
            if (nextSprite == null)
            {
                Debug.LogError("Sprite loading error caught, did you make a mistake in the script?");
            }
            else
            {
                while (!nextSprite.IsCompleted)
                {
                    yield return null;
                }
            }

            

            // One slot per character: the same key in any other slot is removed, and that slot's
            // sprite fades out and is destroyed.
            for (int i = 1; i <= 4; i++)
            {
                spriteKeyOnSreen.TryGetValue(i, out string tester);

                if (tester != null && tester.Equals(character) && i != position)
                {
                    spriteKeyOnSreen.Remove(i);
                    switch (i)
                    {
                        case 1:
                            if (sprite_left_shown)
                            {
                                int index = spritePos.IndexOf("left");
                                if (index >= 0)
                                {
                                    GameObject old = sprites[index];
                                    sprites.RemoveAt(index);
                                    spritePos.RemoveAt(index);
                                    LeanTween.cancel(old);
                                    LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                                }
                                sprite_left_shown = false;
                            }
                            break;
                        case 2:
                            if (sprite_centre_shown)
                            {
                                int index = spritePos.IndexOf("centre");
                                if (index >= 0)
                                {
                                    GameObject old = sprites[index];
                                    sprites.RemoveAt(index);
                                    spritePos.RemoveAt(index);
                                    LeanTween.cancel(old);
                                    LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                                }
                            }
                            break;
                        case 3:
                            if (sprite_right_shown)
                            {
                                int index = spritePos.IndexOf("right");
                                if (index >= 0)
                                {
                                    GameObject old = sprites[index];
                                    sprites.RemoveAt(index);
                                    spritePos.RemoveAt(index);
                                    LeanTween.cancel(old);
                                    LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                                }
                            }
                            break;
                        case 4:
                            if (sprite_offscreen_shown)
                            {
                                int index = spritePos.IndexOf("off");
                                if (index >= 0)
                                {
                                    GameObject old = sprites[index];
                                    sprites.RemoveAt(index);
                                    spritePos.RemoveAt(index);
                                    LeanTween.cancel(old);
                                    LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                                }
                            }
                            break;
                    }
                }
            }

            // The character's x offset is mirrored for mode 2: an offset of 30 places a left-slot
            // sprite at x = -490, or at -550 when mirrored.
            Story_Character_Data.charData data = Story_Character_Data.Get_Character_Data(charDatabase, character);
            float offsetX = data.xOffset;

            if (mode == 2)
            {
                offsetX = -offsetX;
            }

            // Each slot clones its own template from characterParentObj and fades out the sprite
            // already there, keeping sprites and spritePos aligned.
            switch (position)
            {
                case 1:
                    //left mid
                    tempSprite = Instantiate(characterParentObj.transform.GetChild(0).gameObject);

                    //clean sprites
                    if (sprite_left_shown)
                    {
                        int index = spritePos.IndexOf("left");
                        if (index >= 0)
                        {
                            GameObject old = sprites[index];
                            sprites.RemoveAt(index);
                            spritePos.RemoveAt(index);
                            LeanTween.cancel(old);
                            LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                        }
                    }
                    tempSprite.GetComponent<RectTransform>().anchoredPosition = new Vector3(-520 + offsetX, -180, 0); 

                    spritePos.Add("left");
                    sprites.Add(tempSprite);
                    sprite_left_shown = true;
                    break;
                case 2:
                    //centre position
                    tempSprite = Instantiate(characterParentObj.transform.GetChild(1).gameObject);

                    if (sprite_centre_shown)
                    {
                        int index = spritePos.IndexOf("centre");
                        if (index >= 0)
                        {
                            GameObject old = sprites[index];
                            sprites.RemoveAt(index);
                            spritePos.RemoveAt(index);
                            LeanTween.cancel(old);
                            LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                        }
                    }
                    tempSprite.GetComponent<RectTransform>().anchoredPosition = new Vector3(0+offsetX, -180, 0);

                    spritePos.Add("centre");
                    sprites.Add(tempSprite);

                    sprite_centre_shown = true;

                    break;
                case 3:
                    //right mid
                    tempSprite = Instantiate(characterParentObj.transform.GetChild(2).gameObject);

                    if (sprite_right_shown)
                    {
                        int index = spritePos.IndexOf("right");
                        if (index >= 0)
                        {
                            GameObject old = sprites[index];
                            sprites.RemoveAt(index);
                            spritePos.RemoveAt(index);
                            LeanTween.cancel(old);
                            LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                        }
                    }
                    tempSprite.GetComponent<RectTransform>().anchoredPosition = new Vector3(520+ offsetX, -180, 0);
                    spritePos.Add("right");
                    sprites.Add(tempSprite);

                    sprite_right_shown = true;
                    break;
                case 4:
                    //off screen pos for offscreen sprites
                    tempSprite = Instantiate(characterParentObj.transform.GetChild(3).gameObject);

                    if (sprite_offscreen_shown)
                    {
                        int index = spritePos.IndexOf("off");
                        if (index >= 0)
                        {
                            GameObject old = sprites[index];
                            sprites.RemoveAt(index);
                            spritePos.RemoveAt(index);
                            LeanTween.cancel(old);
                            LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, fadeSpeed).setEase(easeStyle).setDestroyOnComplete(true);
                        }
                    }

                    tempSprite.GetComponent<RectTransform>().anchoredPosition = new Vector3(1100+ offsetX, -180, 0);

                    spritePos.Add("off");
                    sprites.Add(tempSprite);

                    sprite_offscreen_shown = true;
                    break;
            }




            if (mode == 2)
            {
                // Scale is 0.845 plus the character's scale factor; with a factor of 0.05 the
                // sprite is 0.895, and mode 2 negates x to flip it.
                tempSprite.transform.localScale = new Vector3(-0.845f - data.scaleFactor, 0.845f + data.scaleFactor, 1f);
            }
            else
            {
                tempSprite.transform.localScale = new Vector3(0.845f + data.scaleFactor, 0.845f + data.scaleFactor, 1f);
            }

            nextPos = position;
            
            tempSprite.transform.SetParent(characterParentObj.transform, false);
            tempSprite.transform.SetAsLastSibling();
            tempSprite.GetComponent<CanvasGroup>().alpha = 0;

            tempSprite.GetComponent<Image>().sprite = nextSprite.Result;

            //large box expanding effec
            if (fadeSpeed == 0.4f)
            {
                Vector2 newScale = tempSprite.transform.localScale;
                if (mode == 2)
                {
                    tempSprite.transform.localScale = new Vector3(newScale.x - 0.08f, newScale.y + 0.08f, 1);
                }
                else
                {
                    tempSprite.transform.localScale = new Vector3(newScale.x + 0.08f, newScale.y + 0.08f, 1);
                }
                LeanTween.scale(tempSprite.gameObject, newScale, fadeSpeed + 0.1f).setEaseOutExpo();
            }

            LeanTween.alphaCanvas(tempSprite.GetComponent<CanvasGroup>(), 1, fadeSpeed + 0.1f).setEaseOutExpo();


            // Clearing nextSprite releases the next waiting ChangeSprite.
            nextSprite = null;
            spriteLock = false;
        }

        /// <summary>
        /// Removes the sprite in a slot. Modes 0 and 1 fade over 0.4 seconds, 3 fades over the
        /// given time, 2 destroys at once, and 4 and 5 slide to x = -1120 or 1120 over the given
        /// time (1 second if zero or less). Under skip, modes 4 and 5 become mode 0. spriteLock
        /// makes hides run one at a time, and each releases it after its animation time.
        /// </summary>
        IEnumerator HideSprite(int position, int mode, float time)
        {
            while (spriteLock)
            {
                yield return null;
            }
            spriteLock = true;

            // The slot is cleared from the map before the animation so later rows see it as empty.
            if (spriteKeyOnSreen.TryGetValue(position, out string oldSpritePos))
            {
                spriteKeyOnSreen.Remove(position);
            }

            if ((mode == 4 || mode == 5) && (skip && !skipLock))
            {
                mode = 0;
            }

            if (mode == 0 || mode == 1 || mode == 3)
            {
                if (mode == 0 || mode == 1)
                {
                    time = 0.4f;
                }
                switch (position)
                {
                    case 1:
                        if (sprite_left_shown)
                        {
                            int index = spritePos.IndexOf("left");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);

                                LeanTween.cancel(old);
                                LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_left_shown = false;
                        break;
                    case 2:
                        if (sprite_centre_shown)
                        {
                            int index = spritePos.IndexOf("centre");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);

                                LeanTween.cancel(old);
                                LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_centre_shown = false;
                        break;
                    case 3:
                        if (sprite_right_shown)
                        {
                            int index = spritePos.IndexOf("right");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);

                                LeanTween.cancel(old);
                                LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_right_shown = false;
                        break;
                    case 4:
                        if (sprite_offscreen_shown)
                        {
                            int index = spritePos.IndexOf("off");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);

                                LeanTween.cancel(old);
                                LeanTween.alphaCanvas(old.GetComponent<CanvasGroup>(), 0, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_offscreen_shown = false;
                        break;
                }
                // The coroutine waits out the fade before releasing the lock.
                yield return new WaitForSeconds(time);

                nextSprite = null;
                spriteLock = false;
            }
            else if (mode == 2)
            {
                switch (position)
                {
                    case 1:
                        if (sprite_left_shown)
                        {
                            int index = spritePos.IndexOf("left");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                Destroy(old);
                            }
                        }
                        sprite_left_shown = false;
                        break;
                    case 2:
                        if (sprite_centre_shown)
                        {
                            int index = spritePos.IndexOf("centre");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                Destroy(old);
                            }
                        }
                        sprite_centre_shown = false;
                        break;
                    case 3:
                        if (sprite_right_shown)
                        {
                            int index = spritePos.IndexOf("right");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                Destroy(old);
                            }
                        }
                        sprite_right_shown = false;
                        break;
                    case 4:
                        if (sprite_offscreen_shown)
                        {
                            int index = spritePos.IndexOf("off");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                Destroy(old);
                            }
                        }
                        sprite_offscreen_shown = false;
                        break;
                }
                nextSprite = null;
                spriteLock = false;
            }
            else if (mode == 4 || mode == 5)
            {
                float xVal = 0;
                if (mode == 4)
                {
                    xVal = -1120f;
                }
                else
                {
                    xVal =  1120f;
                }

                // A slide needs a duration, so zero or less becomes one second.
                if (time <= 0)
                {
                    time = 1;
                }

                switch (position)
                {
                    case 1:
                        if (sprite_left_shown)
                        {
                            int index = spritePos.IndexOf("left");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                LeanTween.cancel(old);
                                LeanTween.moveX(old.GetComponent<RectTransform>(), xVal, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_left_shown = false;
                        break;
                    case 2:
                        if (sprite_centre_shown)
                        {
                            int index = spritePos.IndexOf("centre");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                LeanTween.cancel(old);
                                LeanTween.moveX(old.GetComponent<RectTransform>(), xVal, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_centre_shown = false;
                        break;
                    case 3:
                        if (sprite_right_shown)
                        {
                            int index = spritePos.IndexOf("right");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                LeanTween.cancel(old);
                                LeanTween.moveX(old.GetComponent<RectTransform>(), xVal, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_right_shown = false;
                        break;
                    case 4:
                        if (sprite_offscreen_shown)
                        {
                            int index = spritePos.IndexOf("off");
                            if (index >= 0)
                            {
                                GameObject old = sprites[index];
                                sprites.RemoveAt(index);
                                spritePos.RemoveAt(index);
                                LeanTween.cancel(old);
                                LeanTween.moveX(old.GetComponent<RectTransform>(), xVal, time).setEaseOutExpo().setDestroyOnComplete(true);
                            }
                        }
                        sprite_offscreen_shown = false;
                        break;
                }
                yield return new WaitForSeconds(time);

                nextSprite = null;
                spriteLock = false;
            }
        }

        /// <summary>
        /// Plays an animation on the sprite in a slot. "0" and unknown codes do nothing; "j" scales
        /// the sprite up by value for 0.25 seconds and back to its rest size, and makes it fully
        /// opaque. The skip parameter, not the static field, suppresses the animation. A slot with
        /// no character, or with no sprite object, returns quietly.
        /// </summary>
        private void SpriteAnimate(int pos, string mode, float value, bool skip)
        {
            spriteKeyOnSreen.TryGetValue(pos, out string speaker);

            if (speaker == null)
            {
                Debug.LogWarning(scriptPos + ": Tried to animate sprite but there's no sprite in position: " + pos);
                return;
            }

            string posKey = "";

            switch (pos){
                case 1:
                    posKey = "left";
                    break;
                case 2:
                    posKey = "centre";
                    break;
                case 3:
                    posKey = "right";
                    break;
                case 4:
                    posKey = "off";
                    break;
            }

            GameObject sprite;
            int index = spritePos.IndexOf(posKey);
            if (index >= 0)
            {
                sprite = sprites[index];
            }
            else
            {
                return;
            }
            
            Story_Character_Data.charData data = Story_Character_Data.Get_Character_Data(charDatabase, speaker);
            Vector3 startSize = Vector3.one;

            // A negative x scale marks a mirrored sprite, so the rest size keeps the flip and the
            // jump grows x in the negative direction.
            if (sprite.GetComponent<RectTransform>().localScale.x < 0)
            {
                startSize = new Vector3(-0.845f - data.scaleFactor, 0.845f + data.scaleFactor, 1);
            }
            else
            {
                startSize = new Vector3(0.845f + data.scaleFactor, 0.845f + data.scaleFactor, 1);
            }

            switch (mode)
            {
                case "0":
                    //do nothing

                    break;
                case "j":
                    if (!skip)
                    {
                        LeanTween.cancel(sprite);
                        if (startSize.x < 0)
                        {
                            LeanTween.scale(sprite.GetComponent<RectTransform>(), new Vector3(startSize.x - value, startSize.y + value, 1), 0.25f).setEaseOutExpo().setOnComplete(() =>
                            {
                                LeanTween.scale(sprite, startSize, 0.25f).setEaseOutExpo();
                            });
                        }
                        else
                        {
                            LeanTween.scale(sprite.GetComponent<RectTransform>(), new Vector3(startSize.x + value, startSize.y + value, 1), 0.25f).setEaseOutExpo().setOnComplete(() =>
                            {
                                LeanTween.scale(sprite, startSize, 0.25f).setEaseOutExpo();
                            });
                        }
                        LeanTween.alphaCanvas(sprite.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                    }
                    break;
                default:
                    //do nothing
                    break;
            }
        }

        private void UpdateSpriteColor(string characterSpeaking)
        {
        }

        /// <summary>
        /// Color.Lerp clamps val to 0..1, so 0 gives start and 1 gives end.
        /// </summary>
        private void UpdateColour(Image sprite, Color start, Color end, float val)
        {
            sprite.color = Color.Lerp(start, end, val);
        }
        
        /// <summary>
        /// Waits time seconds, then clears delayActive and either advances the script or starts
        /// RunDialogue with the stored line. Waits of 3.5 seconds or more show the wait indicator
        /// for their length.
        /// </summary>
        IEnumerator DelayCutscene(float time, bool advanceAtEnd)
        {
            bool longDelay = false;
            if (time >= 3.5f)
            {
                longDelay = true;
                waitIndicator.StartParticle();
            }
            yield return new WaitForSeconds(time);

            delayActive = false;
            if (longDelay)
            {
                waitIndicator.Stop();
            }

            if (advanceAtEnd)
            {
                moveToNext = true;
            }
            else
            {
                StartCoroutine(RunDialogue(currCharacter, currLine, currChangeName));
            }
        }

        /// <summary>
        /// Ends a timed '&gt;' hold after time seconds by clearing autoAdvance, which RunDialogue
        /// polls.
        /// </summary>
        IEnumerator AutoAdvanceDialogue(float time)
        {
            yield return new WaitForSeconds(time);
            autoAdvance = false;
        }

        /// <summary>
        /// Frames the scene by depth (0 to 3) and position (0 to 9). The transition's first
        /// character is the mode and the rest its speed: "20.8" eases out over 0.8 seconds. Modes 4
        /// and 5 only shake and leave the framing alone. It waits while a cross fade is moving the
        /// camera.
        /// </summary>
        IEnumerator SceneCamera(int depth, int position, string transition)
        {
            while (crossfadeMoving)
            {
                yield return null;
            }

            float.TryParse(transition.Substring(1, transition.Length - 1), System.Globalization.NumberStyles.AllowDecimalPoint, new System.Globalization.CultureInfo("en-US"), out float transitionSpeed);
            sceneRect = sceneCamParent.GetComponent<RectTransform>();


            int zPos = 0;
            int horPos = 0;
            int verPos = 0;
            if (transition[0] != '4' && transition[0] != '5')
            {
                LeanTween.cancel(sceneCamParent);

                // Depth 1, 2 and 3 set z to -150, -300 and -450 and read x and y from the matching
                // table; depth 0 and invalid depths reset to the origin.
                switch (depth)
                {
                    case 0:
                        zPos = 0;
                        horPos = 0;
                        verPos = 0;
                        break;
                    case 1:
                        zPos = -150;
                        horPos = (int)CamPos_depth2[position].x;
                        verPos = (int)CamPos_depth2[position].y;
                        break;
                    case 2:
                        zPos = -300;
                        horPos = (int)CamPos_depth3[position].x;
                        verPos = (int)CamPos_depth3[position].y;
                        break;
                    case 3:
                        zPos = -450;
                        horPos = (int)CamPos_depth4[position].x;
                        verPos = (int)CamPos_depth4[position].y;
                        break;
                    default:
                        zPos = 0;
                        horPos = 0;
                        verPos = 0;
                        Debug.LogError("Camera flag has invalid depth at scriptPos " + scriptPos);
                        break;
                }
            }

            // '0' jumps at once, '1' cross fades, '2' eases out exponentially, '3' eases out
            // quadratically, '4' shakes vertically and '5' horizontally; the easing modes clear
            // cameraMoving when the z tween ends.
            switch (transition[0])
            {
                case '0':
                    //sudden swap
                    sceneRect.SetLeft(horPos);
                    sceneRect.SetTop(verPos);
                    sceneCamParent.transform.LeanSetLocalPosZ(zPos);
                    break;
                case '1':
                    //cross fade.
                    cameraMoving = true;
                    StartCoroutine(CrossFadeCamera(new Vector3(horPos, verPos, zPos)));
                    break;
                case '2':
                    //ease to destination
                    cameraMoving = true;
                    LeanTween.value(sceneCamParent, UpdateCamX, sceneRect.GetLeft(), horPos, transitionSpeed).setEaseOutExpo();
                    LeanTween.value(sceneCamParent, UpdateCamY, sceneRect.GetTop(), verPos, transitionSpeed).setEaseOutExpo();
                    LeanTween.value(sceneCamParent, UpdateCamZ, sceneCamParent.GetComponent<RectTransform>().localPosition.z, zPos, transitionSpeed).setEaseOutExpo().setOnComplete(()
                        =>
                        {
                            cameraMoving = false;
                        });
                    break;
                case '3':
                    //ease to destination
                    cameraMoving = true;
                    LeanTween.value(sceneCamParent, UpdateCamX, sceneRect.GetLeft(), horPos, transitionSpeed).setEaseOutQuad();
                    LeanTween.value(sceneCamParent, UpdateCamY, sceneRect.GetTop(), verPos, transitionSpeed).setEaseOutQuad();
                    LeanTween.value(sceneCamParent, UpdateCamZ, sceneCamParent.GetComponent<RectTransform>().localPosition.z, zPos, transitionSpeed).setEaseOutQuad().setOnComplete(()
                        =>
                    {
                        cameraMoving = false;
                    });
                    break;
                case '4':
                    StartCoroutine(CameraShake(true));
                    break;
                case '5':
                    StartCoroutine(CameraShake(false));
                    break;
            }

        }

        /// <summary>
        /// UpdateCamX, UpdateCamY and UpdateCamZ are tween callbacks that move the camera object
        /// along one axis.
        /// </summary>
        private void UpdateCamX(float value)
        {
            sceneRect.SetLeft(value);
        }

        private void UpdateCamY(float value)
        {
            sceneRect.SetTop(value);
        }

        /// <summary>
        /// These offset the parent of the camera object, the same object CameraShake moves.
        /// </summary>
        private void UpdateShakeX(float value)
        {
            sceneCamParent.transform.parent.GetComponent<RectTransform>().SetLeft(value);
        }

        private void UpdateShakeY(float value)
        {
            sceneCamParent.transform.parent.GetComponent<RectTransform>().SetTop(value);
        }

        private void UpdateCamZ(float value)
        {
            sceneCamParent.transform.LeanSetLocalPosZ(value);
        }

        /// <summary>
        /// Hides a camera jump behind a snapshot: the scene camera is rendered once into a
        /// temporary screen-sized texture, shown on the buffer layer over 0.1 seconds, the camera
        /// is moved under it, and the snapshot fades out over one second before the texture is
        /// released.
        /// </summary>
        IEnumerator CrossFadeCamera(Vector3 newPos)
        {
            crossfadeMoving = true;


            RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);

            sceneCamera.targetTexture = rt;
            sceneCamera.Render();
            sceneCamera.targetTexture = null;

            GameObject tempObj = bufferLayer;
            tempObj.GetComponent<RawImage>().texture = rt;
            tempObj.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            tempObj.GetComponent<CanvasGroup>().alpha = 0;

            LeanTween.alphaCanvas(tempObj.GetComponent<CanvasGroup>(), 1, 0.1f).setEaseOutExpo();

            yield return new WaitForSeconds(0.1f);

            sceneRect = sceneCamParent.GetComponent<RectTransform>();
            sceneRect.SetLeft(newPos.x);
            sceneRect.SetTop(newPos.y);
            sceneCamParent.transform.LeanSetLocalPosZ(newPos.z);

            crossfadeMoving = false;

            LeanTween.cancel(tempObj);
            LeanTween.alphaCanvas(tempObj.GetComponent<CanvasGroup>(), 0, 1f).setEaseOutExpo();
            yield return new WaitForSeconds(1f);
            RenderTexture.ReleaseTemporary(rt);

            cameraMoving = false;
        }

        /// <summary>
        /// Shakes the camera's parent for 0.3 seconds on one axis, offsetting it by up to 100 times
        /// the curve-scaled noise, then sets that axis back to 0.
        /// </summary>
        IEnumerator CameraShake(bool Vertical)
        {
            shakeTimer = 0f;
            var startPos = new float();

            if (Vertical)
            {
                startPos = sceneCamParent.transform.parent.GetComponent<RectTransform>().GetTop();
            }
            else
            {
                startPos = sceneCamParent.transform.parent.GetComponent<RectTransform>().GetLeft();
            }


            while (shakeTimer < 0.3f)
            {
                var val = Shake(1f, 0.3f, shakeCurve);
                if (Vertical)
                {
                    sceneCamParent.transform.parent.GetComponent<RectTransform>().SetTop(startPos + (val * 100f));
                }
                else
                {
                    sceneCamParent.transform.parent.GetComponent<RectTransform>().SetLeft(startPos + (val * 100f));
                }

                yield return null;
            }
            if (Vertical)
            {
                sceneCamParent.transform.parent.GetComponent<RectTransform>().SetTop(0);
            }
            else
            {
                sceneCamParent.transform.parent.GetComponent<RectTransform>().SetLeft(0);
            }
        }

        /// <summary>
        /// Advances shakeTimer by the frame time and returns Perlin noise along the timer, divided
        /// by shakeDamper, multiplied by shakeCurve at the elapsed time.
        /// </summary>
        private float Shake(float shakeDamper, float shakeTime, AnimationCurve curve)
        {
            shakeTimer += Time.deltaTime;


            float noise = Mathf.PerlinNoise(shakeTimer / shakeDamper, 0);

            return noise * shakeCurve.Evaluate(shakeTimer);
        }

        /// <summary>
        /// Jitters the dialogue line for one second, up to 20 units sideways and 5 vertically,
        /// scaled by textShakeCurve, then restores its x to 0 and its starting y. After the first
        /// frame a copy of the line is spawned that grows to 1.2 and fades, and is destroyed when
        /// faded.
        /// </summary>
        IEnumerator TextShake()
        {
            textShake = false;
            textTimer = 0;
            var startPos = dialogueLineObj.GetComponent<RectTransform>().anchoredPosition.y;
            while (textTimer < 1)
            {
                textTimer += Time.deltaTime;
                var noise = Mathf.PerlinNoise(textTimer / 0.5f, 0);
                var noise2 = Mathf.PerlinNoise(-textTimer+2, 0);
                var shake = textShakeCurve.Evaluate(textTimer);
                var noiseVal = noise * shake;
                var noiseVal2 = noise2 * shake;
                var val = new Vector3(noiseVal2 * 20f, (startPos + (noiseVal * 5)), 0f);

                dialogueLineObj.GetComponent<RectTransform>().anchoredPosition = val;
                yield return null;
                if (!textShake)
                {
                    textShake = true;
                    GameObject textCopy = Instantiate(dialogueLineObj);
                    textCopy.transform.SetParent(dialogueLineObj.transform.parent, false);
                    LeanTween.alphaCanvas(textCopy.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
                    LeanTween.scale(textCopy.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.7f).setEaseOutExpo();
                    LeanTween.delayedCall(0.2f, () =>
                    {
                        LeanTween.alphaCanvas(textCopy.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setDestroyOnComplete(true);
                    });
                    StartCoroutine(fullScreenTextParent.GetComponent<UI_Story_FullscreenText>().AnimateVertexColors(textCopy.GetComponent<TextMeshProUGUI>()));
                }
            }
            dialogueLineObj.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, startPos, 0);
        }

        /// <summary>
        /// Drives the full-screen tint. Colour 0 or 1 is black, 2 white and 3 a fixed custom
        /// colour. Mode 0 fades in, 1 fades out, and 2 flashes: half the time up, half down. A time
        /// of 0 applies mode 0 or 1 at once. skipLock is released when a mode 0 or 1 fade ends, or
        /// at once for time 0.
        /// </summary>
        private void OverlayMaster(int mode, int colour, float time)
        {
            switch (colour)
            {
                case 0:
                    overlayImage.GetComponent<Image>().color = Color.black;
                    break;
                case 1:
                    overlayImage.GetComponent<Image>().color = Color.black;
                    break;
                case 2:
                    overlayImage.GetComponent<Image>().color = Color.white;
                    break;
                case 3:
                    overlayImage.GetComponent<Image>().color = new Color(0.511748f, 0.9433962f, 0.5698882f);
                    break;
                default:
                    Debug.LogWarning("Overlay master with incorrect colour value at " + scriptPos);
                    break;
            }
            if(overlayTween != -1)
            {
                LeanTween.cancel(overlayTween);
            }
            if (time == 0)
            {
                switch (mode)
                {
                    case 0:
                        overlayImage.GetComponent<CanvasGroup>().alpha = 1;
                        break;
                    case 1:
                        overlayImage.GetComponent<CanvasGroup>().alpha = 0;
                        break;
                    case 2:
                        Debug.LogWarning("overlay in flash mode with time = 0, this will have no effect.");
                        break;
                }
                skipLock = false;

                return;
            }

            switch (mode)
            {
                case 0:
                    LeanTween.alphaCanvas(overlayImage.GetComponent<CanvasGroup>(), 1, time).setEaseOutExpo().setOnComplete(()
                        =>
                        {
                            skipLock = false;
                        });
                    break;
                case 1:
                    LeanTween.alphaCanvas(overlayImage.GetComponent<CanvasGroup>(), 0, time).setEaseOutExpo().setOnComplete(()
                        =>
                        {
                            skipLock = false;
                        });
                    break;
                case 2:
                    LeanTween.alphaCanvas(overlayImage.GetComponent<CanvasGroup>(), 1, time / 2).setEaseOutExpo().setOnComplete(()
                        =>
                        {
                            LeanTween.alphaCanvas(overlayImage.GetComponent<CanvasGroup>(), 0, time / 2).setEaseOutExpo();
                        });
                    break;
            }

        }

        /// <summary>
        /// Called through Selection_n with the 1-based option number. It unlocks the scene-prefixed
        /// flag of the chosen option the first time that option is taken in this save, then jumps
        /// to that option's flag one second later, after the selection sound.
        /// </summary>
        private void DecisionJump(int choice)
        {
            AudioControlSystem.PlayClip("event:/SFX_Story/Astatos_Sfx_Story_Decision_Select");
            Debug.Log("Jumping choice " + choice);
            //only unlock flags of decisions once per callback, duh.
            string[] sceneSplit = sceneFileName.value.Split('/');
            string prefix = sceneSplit[sceneSplit.Length - 1] + "-";
            string fullFlag = prefix + decisionFlags[choice - 1];
            if (!StorySave.GetFlagExists(fullFlag))
            {
                StorySave.UnlockFlag(fullFlag);
                Debug.Log("Unlocking Flag " + fullFlag);
            }

            for (int i = 0; i < decisionFlags.Count; i++)
            {
                int val = i;
                EventManager.StopListening("Selection_" + val, () => DecisionJump(val));
            }

            LeanTween.delayedCall(1f, () =>
            {
                JumpToFlag(decisionFlags[choice - 1]);
            });
            
        }

        

        /// <summary>
        /// Moves scriptPos to the 'f' row named fl and sets moveToNext. The row found is the flag
        /// row, a no-op, so the branch begins on the row after it. A missing flag is logged and
        /// scriptPos stays put. It also records a "JF_" flag for the file and flag, and locks
        /// skipping if no save has reached this branch before.
        /// </summary>
        private void JumpToFlag(string fl)
        {
            int tempCount = 2;
            string scL = storyText[tempCount, 2];

            bool found = false;
            while (scL != "end")
            {
                scL = storyText[tempCount, 2];
                if (scL != "")
                {
                    if (scL[0].Equals('f'))
                    {
                        string[] details = scL.Split('_');
                        if (details[1].Equals(fl))
                        {
                            scriptPos = tempCount;
                            found = true;
                            break;
                        }
                    }
                }
                tempCount++;
            }
            if (!found)
            {
                Debug.LogError("Flag [" + fl + "] could not be found in [" + sceneName + "]");
            }

            SubChapterInfo currScene = GetCurrentChapterInfo(StorySave.currentSubChapter);
            if (currScene != null)
            {
                string[] pathSplit = currScene.ScriptFileName.Split('/');
                string fullFileName = pathSplit[pathSplit.Length - 1];

                // A branch some save has already reached stays skippable; a new one releases skip
                // and locks it until the player has played through.
                if (StorySave.GetFlagExistsAllSaves("JF_" + fullFileName + "_" + fl))
                {
                    skipDecisionLock = false;
                }
                else
                {
                    if (skip)
                    {
                        skip = false;
                        ShowActionTooltip(false, 1);
                    }
                    skipDecisionLock = true;
                }

                if (!StorySave.GetFlagExists("JF_" + fullFileName + "_" + fl))
                {
                    StorySave.UnlockFlag("JF_" + fullFileName + "_" + fl);
                }
            }

            moveToNext = true;
        }

        /// <summary>
        /// Returns the row of the 'f' row named fl, or 0 when none exists, which the callers treat
        /// as not found. The scan stops on a row whose command column is "end".
        /// </summary>
        private int GetFlagPos(string fl)
        {
            int tempCount = 0;
            string scL = storyText[tempCount, 2];

            while (scL != "end")
            {
                scL = storyText[tempCount, 2];
                if (scL != "")
                {
                    if (scL[0].Equals('f'))
                    {
                        string[] details = scL.Split('_');
                        if (details[1].Equals(fl))
                        {
                            return tempCount;
                        }
                    }
                }
                tempCount++;
            }
            Debug.LogWarning("Flag [" + fl + "] could not be found in [" + sceneName + "]");
            return 0;
        }

        /// <summary>
        /// Returns the row that leads to flag fl: a decision listing it, an "l1" jump to it, or a
        /// comparison row naming it as either target. The restore pass uses this to step back from
        /// a branch to where it was chosen; 0 means not found.
        /// </summary>
        private int GetDecisionPos(string fl)
        {
            int tempCount = 0;
            string scL = storyText[tempCount, 2];
            while (scL != "end")
            {
                scL = storyText[tempCount, 2];
                if (scL != "")
                {
                    if (scL[0].Equals('q'))
                    {
                        string[] details = scL.Split('_');

                        for (int i = 0; i < details.Length; i++)
                        {
                            if (details[i].Equals(fl))
                            {
                                return tempCount;
                            }
                        }

                        if (details[1].Equals(fl))
                        {
                            return tempCount;
                        }
                    }
                    if (scL[0].Equals('l'))
                    {
                        if (scL[1].Equals('1') && scL.Split('_')[1].Equals(fl))
                        {
                            return tempCount;
                        }
                    }

                    if (scL[0].Equals('^'))
                    {
                        string[] details = scL.Split('_');
                        if (details[2].Equals(">") || details[2].Equals("<") || details[2].Equals("==") || details[2].Equals(">=") || details[2].Equals("<="))
                        {
                            if (details[4].Equals(fl) || details[5].Equals(fl))
                            {
                                return tempCount;
                            }
                        }
                    }
                }
                tempCount++;
            }
            Debug.LogWarning("Decision with flag [" + fl + "] could not be found in [" + sceneName + "]");
            return 0;
        }

        /// <summary>
        /// Leaves for another scene. A name in the chapter library becomes the next script and
        /// start flag, completing the leaving scene's unlock key and bookmark. "Interlude" loads
        /// the interlude, exiting instead when the current scene was already complete. Any other
        /// name exits. A loading screen starts after a one-second fade, with audio faded and the
        /// carried values cleared.
        /// </summary>
        private void LinkNextScene(string nextScene, string nextFlag)
        {
            if (exiting)
            {
                return;
            }
            exiting = true;
            endReached = true;

            SubChapterInfo tempScriptInfo = GetCurrentChapterInfo(nextScene);
            // GetCurrentChapterInfo returns an empty placeholder for an unknown name, so an empty
            // script file name is how an unknown scene is detected.
            if (!string.IsNullOrEmpty(tempScriptInfo.ScriptFileName))
            {
                Debug.Log("Loading to new scene");
                sceneFileName.value = tempScriptInfo.ScriptFileName;
                sceneStartFlag.value = nextFlag;


                SubChapterInfo leavingScene = GetCurrentChapterInfo(StorySave.currentSubChapter);
                StorySave.currentSubChapter = tempScriptInfo.name;
                if (leavingScene.onCompleteUnlockKey != "")
                {
                    StorySave.UnlockPersistent(leavingScene.onCompleteUnlockKey);
                    SaveBookmark();
                }
            }
            else if (nextScene == "Interlude")
            {
                if (!inInterlude)
                {
                    if (!FirstRunCheck())
                    {
                        // exiting is cleared before ExitScene so its own guard lets it run.
                        exiting = false;
                        ExitScene(true);
                        return;
                    }

                    SetOnCompleteFlag();
                }

                Debug.Log("Loading to new Interlude scene");
                sceneFileName.value = "Interlude";
                sceneStartFlag.value = "";
                if (currentInterlude != null)
                {
                    SaveInterludeComplete();
                }
            }
            else
            {
                exiting = false;
                ExitScene(true);
                return;
            }
            // The loading canvas is created at once but started only after the one-second fade to
            // opaque.
            var loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());


            LeanTween.cancel(fadeOutCanvas.gameObject);
            LeanTween.alphaCanvas(fadeOutCanvas, 1f, 1f).setEaseOutExpo();
            fadeOutCanvas.interactable = true;
            fadeOutCanvas.blocksRaycasts = true;

            musicQueue.value = "";
            skipLockLoad.value = false.ToString();
            AudioControlSystem.FadeoutAll();

            LeanTween.delayedCall(gameObject, 1f, () =>
            {
                loadingCanvas.Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 3, false);
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_BeginStory");
            });
            Debug.Log("Link scene script done. " + sceneFileName.value);
        }

        /// <summary>
        /// Ends the scene: optionally completes it, completes a running interlude, fades all audio,
        /// clears the carried queue and skip lock, and hands over to the pause menu's exit. The
        /// exiting guard makes repeated calls return.
        /// </summary>
        private void ExitScene(bool save)
        {
            if (exiting)
            {
                return;
            }
            exiting = true;
            endReached = true;
            //save progress

            if (save)
            {
                SetOnCompleteFlag();
            }

            if (currentInterlude != null)
            {
                SaveInterludeComplete();
            }
            //fade out audio
            AudioControlSystem.FadeoutAll();
            musicQueue.value = "";
            skipLockLoad.value = false.ToString();

            Debug.Log("Exit Reached:");
            pauseParent.GetComponent<UI_Story_Pause>().Exit_Game(save);
        }

        /// <summary>
        /// Unlocks the scene's completion key and saves a bookmark; scenes with an empty key change
        /// nothing.
        /// </summary>
        private void SetOnCompleteFlag()
        {
            SubChapterInfo leavingScene = GetCurrentChapterInfo(StorySave.currentSubChapter);
            if (leavingScene != null)
            {
                if (leavingScene.onCompleteUnlockKey != "")
                {
                    StorySave.UnlockPersistent(leavingScene.onCompleteUnlockKey);
                    SaveBookmark();
                }
            }
        }

        /// <summary>
        /// Searches every chapter of the static library for a sub-chapter named subChapterObjName.
        /// It never returns null: with no match it returns a freshly created empty instance, and
        /// with several matches the last one wins.
        /// </summary>
        private static SubChapterInfo GetCurrentChapterInfo(string subChapterObjName)
        {
            SubChapterInfo result = ScriptableObject.CreateInstance<SubChapterInfo>();
            foreach (ChapterInfo ch in chapterLibrary.Chapters)
            {
                foreach (SubChapterInfo sch in ch.SubChapters)
                {
                    if (subChapterObjName == sch.name)
                    {
                        result = sch;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Jumps within the script; the flag row itself runs next as a no-op.
        /// </summary>
        private void LinkWithinScene(string nextFlag)
        {
            scriptPos = GetFlagPos(nextFlag);
            moveToNext = true;
        }

        /// <summary>
        /// Changes a save flag, only on the first play of the scene. The flag is created if
        /// missing. The value is a literal integer or, failing that, another flag's value (0 if
        /// that flag is missing). With the flag at 2, "+" and "3" give 5, and "=" and a flag
        /// holding 7 give 7.
        /// </summary>
        private void ModifyFlag(string saveFlag, string operat0r, string value)
        {
            if (!FirstRunCheck())
            {
                return;
            }
            saveFlag = saveFlag.Normalize();
            if (!StorySave.GetFlagExists(saveFlag))
            {
                StorySave.UnlockFlag(saveFlag);
            }

            int bookmarkFlag = StorySave.GetFlagValue(saveFlag);

            int modVal;
            if (int.TryParse(value, out modVal))
            {
                int.TryParse(value, out modVal);
            }
            else if (!StorySave.GetFlagExists(value))
            {
                Debug.LogWarning("Flag value in modify flag option does not exist yet.");
                modVal = 0;
            }
            else
            {
                modVal = StorySave.GetFlagValue(value);
            }

            Debug.LogWarning("Uppdating [flag] " + saveFlag + " [Operation] " + bookmarkFlag + operat0r + modVal);

            switch (operat0r)
            {
                case "+":
                    StorySave.SetFlagValue(saveFlag, bookmarkFlag + modVal);
                    break;
                case "-":
                    StorySave.SetFlagValue(saveFlag, bookmarkFlag - modVal);
                    break;
                case "=":
                    StorySave.SetFlagValue(saveFlag, modVal);
                    break;
                default:
                    Debug.LogWarning("Incorrect operator on modify flag");
                    break;
            }
            Debug.LogWarning("New flag value: " + StorySave.GetFlagValue(saveFlag));

        }

        /// <summary>
        /// Compares a flag, or a persistent key of that name, with a literal or with another flag
        /// or key, then jumps to trueSceneFlag or falseSceneFlag. A missing subject jumps to the
        /// false target. For example a value of 2 with "&gt;=" and "3" is false.
        /// </summary>
        private void CheckFlag(string saveFlag, string operat0r, string value, string trueSceneFlag, string falseSceneFlag)
        {
            saveFlag = saveFlag.Normalize();
            int bookmarkFlag = -1;
            if (StorySave.GetFlagExists(saveFlag))
            {
                bookmarkFlag = StorySave.GetFlagValue(saveFlag);
            }
            else if (StorySave.GetPersistentExists(saveFlag))
            {
                bookmarkFlag = StorySave.GetPersistentValue(saveFlag);
            }
            else
            {
                Debug.LogWarning("Flag being checked doesn't exist, false result.");
                JumpToFlag(falseSceneFlag);
                return;
            }

            int modVal;
            if (int.TryParse(value, out modVal))
            {
                int.TryParse(value, out modVal);
            }
            else if (StorySave.GetFlagExists(value))
            {
                modVal = StorySave.GetFlagValue(value);
            }
            else if (StorySave.GetPersistentExists(value))
            {
                modVal = StorySave.GetPersistentValue(value);
            }
            else
            {
                Debug.LogWarning("Flag value in check flag option does not exist yet.");
                modVal = 0;
            }

            Debug.LogError("Checking flag " + saveFlag + " equates to " + bookmarkFlag + operat0r + modVal);

            bool condition;
            switch (operat0r)
            {
                case "<":
                    condition = bookmarkFlag < modVal;
                    break;
                case ">":
                    condition = bookmarkFlag > modVal;
                    break;
                case "<=":
                    condition = bookmarkFlag <= modVal;
                    break;
                case ">=":
                    condition = bookmarkFlag >= modVal;
                    break;
                case "==":
                    condition = bookmarkFlag == modVal;
                    break;
                default:
                    condition = false;
                    Debug.LogWarning("Incorrect operator on check flag");
                    break;
            }

            Debug.LogWarning("Flag check result = " + condition);

            if (condition)
            {
                JumpToFlag(trueSceneFlag);
            }
            else
            {
                JumpToFlag(falseSceneFlag);
            }
        }

        /// <summary>
        /// Unlocks a persistent key on the first play of the scene only, leaving an existing key
        /// untouched.
        /// </summary>
        private void UnlockPersistent(string flag)
        {
            if (!FirstRunCheck())
            {
                return;
            }
            if (flag != null)
            {
                if (!StorySave.GetPersistentExists(flag))
                {
                    StorySave.UnlockPersistent(flag);
                }
            }
        }

        /// <summary>
        /// Jumps to trueSceneFlag if the persistent key exists, otherwise to falseSceneFlag.
        /// </summary>
        private void CheckPersistent(string saveFlag, string trueSceneFlag, string falseSceneFlag)
        {
            saveFlag = saveFlag.Normalize();
            if (StorySave.GetPersistentExists(saveFlag))
            {
                Debug.Log("Persistent flag exists: " + saveFlag + " Jumping to: " + trueSceneFlag);
                JumpToFlag(trueSceneFlag);
            }
            else
            {
                Debug.Log("Persistent flag doesn't exist: " + saveFlag + " Jumping to: " + falseSceneFlag);
                JumpToFlag(falseSceneFlag);
            }
        }

        /// <summary>
        /// Deletes a persistent key, on the first play only.
        /// </summary>
        private void DeletePersistent(string saveFlag)
        {
            if (!FirstRunCheck())
            {
                return;
            }
            if (StorySave.GetPersistentExists(saveFlag))
            {
                Debug.LogWarning("Deleting persistent flag as per story script:" + saveFlag);
                StorySave.DeletePersistent(saveFlag);
            }
            else
            {
                Debug.Log("Tried to delete persistent flag, but it doesn't exist. Perhaps this scene has already been played.");
            }
        }

        /// <summary>
        /// Sets a persistent key, creating it first if needed, only on the first play of the scene.
        /// </summary>
        private void SetPersistent(string saveFlag, int value)
        {
            saveFlag = saveFlag.Normalize();
            if (!FirstRunCheck())
            {
                Debug.LogWarning("Tried to set persistent but it is not the first run of this scene.");
                return; //can't be set, not the first time we play this scene.
            }
            else
            {
                if (StorySave.GetPersistentExists(saveFlag))
                {
                    StorySave.SetPersistent(saveFlag, value);
                    Debug.LogError("Setting persistent flag: " + saveFlag + " to value: " + value);
                }
                else
                {
                    StorySave.UnlockPersistent(saveFlag);
                    StorySave.SetPersistent(saveFlag, value);
                    Debug.LogError("Can't see persistent flag, because it doesn't exist. " + saveFlag +" to value " + value);
                }

                
            }

        }

        /// <summary>
        /// True when this is the first play. An interlude counts as played when its "_Progress" key
        /// holds -3, or, without a progress key, when its completion key exists. A normal scene
        /// counts as played when its completion key exists.
        /// </summary>
        private bool FirstRunCheck()
        {
            //return true if okay to load in
            if (inInterlude)
            {
                if (currentInterlude != null)
                {
                    if (StorySave.GetPersistentExists(currentInterlude.onCompleteUnlockKey + "_Progress"))
                    {
                        if (StorySave.GetPersistentValue(currentInterlude.onCompleteUnlockKey + "_Progress") == -3)
                        {
                            return false;
                        }
                    }
                    else if (StorySave.GetPersistentExists(currentInterlude.onCompleteUnlockKey))
                    {
                        return false;
                    }
                }
            }
            else
            {
                SubChapterInfo leavingScene = GetCurrentChapterInfo(StorySave.currentSubChapter);
                if (!string.IsNullOrEmpty(leavingScene.onCompleteUnlockKey))
                {
                    if (StorySave.GetPersistentExists(leavingScene.onCompleteUnlockKey))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A finished scene stores bookmark position -1 rather than a row. Otherwise it stores the row
        /// before the cursor, which is the row being shown, because the cursor was advanced on
        /// read.
        /// </summary>
        public static void SaveBookmark()
        {
            SubChapterInfo scriptInfo = GetCurrentChapterInfo(StorySave.currentSubChapter);

            // The error is only logged; the bookmark is still pushed below.
            if (string.IsNullOrEmpty(scriptInfo.ScriptFileName))
            {
                Debug.LogError("Unable to update bookmark as the storySave wasn't loaded fully.");
            }

            StorySave.BookmarkData tempBookmark = new StorySave.BookmarkData();
            tempBookmark.subChapterName = scriptInfo.name;
            // A finished scene stores -1, which StartScene reads as "start from the top".
            if (endReached == true)
            {
                tempBookmark.bookmarkPos = -1;
            }
            else
            {
                tempBookmark.bookmarkPos = scriptPos - 1;
            }
            // The current story audio queue is saved so a resumed scene can replay it; the
            // playback position is always 0.
            tempBookmark.audioTrack = AudioControlSystem.GetStoryQueue();
            tempBookmark.audioPos = 0f;

            // Local time, formatted day/month/year and 24-hour hours and minutes.
            tempBookmark.timeString = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            tempBookmark.skipDecisionLock = skipDecisionLock;


            StorySave.PushBookmarkData(StorySave.slot, tempBookmark);
        }

        /// <summary>
        /// Completes the running interlude: a "_Progress" value of -2 becomes -3, and the
        /// completion key is unlocked if missing. The slot is written only when one of these
        /// changed.
        /// </summary>
        private void SaveInterludeComplete()
        {
            if (currentInterlude != null)
            {
                bool saveNeeded = false;
                if (StorySave.GetPersistentExists(currentInterlude.onCompleteUnlockKey + "_Progress"))
                {
                    if (StorySave.GetPersistentValue(currentInterlude.onCompleteUnlockKey + "_Progress") == -2)
                    {
                        StorySave.SetPersistent(currentInterlude.onCompleteUnlockKey + "_Progress", -3);
                        saveNeeded = true;
                    }
                }
                if (!StorySave.GetPersistentExists(currentInterlude.onCompleteUnlockKey))
                {
                    StorySave.UnlockPersistent(currentInterlude.onCompleteUnlockKey);
                    saveNeeded = true;
                }
                if (saveNeeded)
                {
                    StorySave.SaveSlot(StorySave.slot);
                }
            }
        }

        /// <summary>
        /// Decides whether skip may start. A scene can be skipped once any save has completed it;
        /// an interlude once any save reached progress -3 or, without a progress key, unlocked its
        /// completion key. SkipMode 2 forbids skipping and skipDecisionLock blocks it, but SkipMode
        /// 1 allows it regardless, since it is checked last.
        /// </summary>
        private bool CanISkip()
        {
            //whether script has been played by a save file
            bool skippable = false;

            if (inInterlude)
            {
                Debug.Log("Interlude skip");
                if (currentInterlude != null)
                {
                    if (StorySave.GetPersistentExistsAllSaves(currentInterlude.onCompleteUnlockKey + "_Progress"))
                    {
                        if (StorySave.GetPersistentValueAllSaves(currentInterlude.onCompleteUnlockKey + "_Progress").Contains(-3))
                        {
                            skippable = true;
                        }
                    }
                    else if (StorySave.GetPersistentExistsAllSaves(currentInterlude.onCompleteUnlockKey))
                    {
                        skippable = true;
                    }
                }
            }
            else
            {
                Debug.Log("Non interlude skip");
                //find out what chapter we're allowed to bookmark back to
                if (!skipCheckChapterSet)
                {
                    skipCheckSubChapter = GetCurrentChapterInfo(StorySave.currentSubChapter);
                    skipCheckChapterSet = true;
                }

                //check exists with all slots
                if (!string.IsNullOrEmpty(skipCheckSubChapter.onCompleteUnlockKey) && StorySave.GetPersistentExistsAllSaves(skipCheckSubChapter.onCompleteUnlockKey))
                {
                    skippable = true;
                }
            }

            switch (localSave.SkipMode)
            {
                case 0:
                    //nothing here, just default behaviour.
                    break;
                //only hold
                case 2:
                    skippable = false;
                    break;
            }
            if (skipDecisionLock)
            {
                skippable = false;
            }
            //only skip
            if (localSave.SkipMode == 1)
            {
                skippable = true;
            }
            Debug.Log("Skip Possible?: " + skippable + " skipLock: "+ skipDecisionLock);
            return skippable;
        }

        /// <summary>
        /// Opens the log with copies of the logged names and lines. It does nothing while a menu is
        /// open or before any line has been shown.
        /// </summary>
        public void Show_Log()
        {
            if (menuLock)
            {
                return;
            }
            if(log_Names.Count < 1)
            {
                Debug.LogWarning("The player has tried to open the log with no dialogue lines to show");
                return;
            }
            logButton.onClick.RemoveAllListeners();
            logButton.onClick.AddListener(Hide_Log);
            menuLock = true;
            logParent.Init(log_Names.ToArray(), log_Lines.ToArray(), playerSave.GetLocale());
        }

        /// <summary>
        /// Closes the log. The show listener comes back after 0.5 seconds, so the button does
        /// nothing during that window; the selection is cleared and menuLock released.
        /// </summary>
        public void Hide_Log()
        {
            logButton.onClick.RemoveAllListeners();
            LeanTween.delayedCall(logButton.gameObject, 0.5f, () =>
            {
                logButton.onClick.AddListener(Show_Log);
            });
            EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
            menuLock = false;
            logParent.Close();
        }

        /// <summary>
        /// Opens the pause menu with the scene title, closing the log first if it was open, and
        /// turns the button into a close button.
        /// </summary>
        public void Show_Pause()
        {
            if (menuLock)
            {
                Hide_Log();
            }
            string name = "";
            if (storyText != null) {
                name = storyText[1, 3 + playerSave.GetLocale()];
            }
            pauseParent.Init(name);
            pauseButton.onClick.RemoveAllListeners();
            pauseButton.onClick.AddListener(Hide_Pause);
            menuLock = true;
            
        }

        /// <summary>
        /// Opens the menu instead when none is open, so the button acts as a toggle; otherwise
        /// closes it and restores the open listener after 0.5 seconds.
        /// </summary>
        public void Hide_Pause()
        {
            if (!menuLock)
            {
                Show_Pause();
                return;
            }
            pauseButton.onClick.RemoveAllListeners();
            LeanTween.delayedCall(logButton.gameObject, 0.5f, () =>
            {
                pauseButton.onClick.AddListener(Show_Pause);
            });
            menuLock = false;
            pauseParent.Hide_Menu();
        }

        /// <summary>
        /// Shows the interlude screen: skip and auto are turned off, skipLock set, the log button
        /// emptied and faded out, and the pause button repointed to Return_To_Story. An interlude
        /// whose key contains "intro" is marked complete and saved the first time it is reached.
        /// </summary>
        public void Show_Interlude()
        {
            inInterlude = true;
            interludeParent.SetActive(true);
            interludeParent.GetComponent<UI_Story_Interlude>().Init();
            skipLock = true;
            logButton.onClick.RemoveAllListeners();
            pauseButton.onClick.RemoveAllListeners();
            pauseButton.onClick.AddListener(Return_To_Story);

            if (skip)
            {
                skip = false;
                skipLock = true;
                ShowActionTooltip(false, 1);
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StorySkipRelease_Off_Sound");
            }
            if (auto)
            {
                auto = false;
                ShowActionTooltip(false, 2);
                if (autoTween != -1)
                {
                    LeanTween.cancel(autoTween);
                    autoTween = -1;
                }
            }

            if(currentInterlude != null)
            {
                if (currentInterlude.onCompleteUnlockKey.ToLower().Contains("intro"))
                {
                    if (!StorySave.GetPersistentExists(currentInterlude.onCompleteUnlockKey))
                    {
                        StorySave.UnlockPersistent(currentInterlude.onCompleteUnlockKey);
                        StorySave.SaveSlot(StorySave.slot);
                    }
                }
            }
            

            LeanTween.alphaCanvas(logButton.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
        }

        /// <summary>
        /// Saves the slot, clears the carried audio and skip values, fades all audio and starts the
        /// loading screen after one second.
        /// </summary>
        private void Return_To_Story()
        {
            StorySave.SaveSlot(StorySave.slot);
            mainMenuOpen.value = 1;
            musicQueue.value = "";
            skipLockLoad.value = false.ToString();
            AudioControlSystem.FadeoutAll();
            GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));

            LeanTween.delayedCall(1f, () => {
                loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1, false);
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_BeginStory");
            });
        }

        /// <summary>
        /// Chooses an interlude intro. Chapters are tried from last to first, and a chapter
        /// qualifies only when each of its unlock keys has a persistent value of 0 or more; within
        /// it sub-chapters are tried from last to first by the same rule. The first match becomes
        /// the scene and currentInterlude; with no match the fixed default script set at the top is
        /// used.
        /// </summary>
        public void Start_Interlude_Scene()
        {
            sceneFileName.value = "Scripts/Interlude/Intro/Intro-0-1";
            sceneStartFlag.value = "";
            inInterlude = true;
            pauseParent.GetComponent<UI_Story_Pause>().isInterlude = true;
            bool found = false;

            for (int i = interludeIntroLibrary.Chapters.Count - 1; i >= 0 && !found; i--)
            {
                bool match = true;
                foreach (string flag in interludeIntroLibrary.Chapters[i].UnlockKeys)
                {
                    if (StorySave.GetPersistentValue(flag) < 0)
                    {
                        match = false;
                    }
                }
                if (match)
                {
                    for (int j = interludeIntroLibrary.Chapters[i].SubChapters.Length - 1; j >= 0; j--)
                    {
                        match = true;
                        foreach (string flag in interludeIntroLibrary.Chapters[i].SubChapters[j].UnlockKeys)
                        {
                            if (StorySave.GetPersistentValue(flag) < 0)
                            {
                                match = false;
                            }
                        }

                        if (match)
                        {
                            sceneFileName.value = interludeIntroLibrary.Chapters[i].SubChapters[j].ScriptFileName;
                            sceneStartFlag.value = interludeIntroLibrary.Chapters[i].SubChapters[j].ScriptStartFlag;
                            currentInterlude = interludeIntroLibrary.Chapters[i].SubChapters[j];
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (!found)
            {
                Debug.LogWarning("No specific interlude intro scene was found, default should be being used.");
            }


            Debug.Log("Starting Interlude Intro: " + sceneFileName.value);
            StartScene(sceneFileName.value, sceneStartFlag.value);
        }

        /// <summary>
        /// Starts an interlude topic as a fresh scene: the same static state Start clears is
        /// cleared here, the log is emptied and its button faded back in, and storyText is nulled
        /// so the topic's script is loaded.
        /// </summary>
        public void Start_Interlude_Topic(SubChapterInfo infoToLoad)
        {
            sceneFileName.value = infoToLoad.ScriptFileName;
            sceneStartFlag.value = infoToLoad.ScriptStartFlag;
            inInterlude = true;
            currentInterlude = infoToLoad;
            if (skip)
            {
                skip = false;
                ShowActionTooltip(false, 1);
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_StorySkipRelease_Off_Sound");
            }
            skipLock = false;
            scriptPos = 0;
            menuLock = false;
            moveToNext = false;
            endReached = false;
            musicLoaded = false;

            log_Names = new List<string>();
            log_Lines = new List<string>();

            pauseButton.onClick.RemoveAllListeners();
            logButton.onClick.AddListener(Show_Log);
            pauseButton.onClick.AddListener(Show_Pause);

            LeanTween.alphaCanvas(logButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

            StorySave.Init();
            Debug.Log("Starting Interlude: " + sceneFileName.value);
            storyText = null;
            StartScene(sceneFileName.value, sceneStartFlag.value);
        }

        /// <summary>
        /// Grants valueToAdd mementos the first time uniqueKey is seen: shows the popup, adds to
        /// the "Mementos" key (creating it if needed), waits three seconds with skip locked for
        /// that time, then records the key. A repeated key advances at once with nothing added.
        /// </summary>
        public void AddMementos(int valueToAdd, string uniqueKey)
        {
            if (!StorySave.GetFlagExists(uniqueKey))
            {
                interludePopupParent.GetComponent<UI_Story_Interlude_Popup>().Init(UI_Story_Interlude_Popup.displayType.mementoUnlock, valueToAdd);
                if (!StorySave.GetPersistentExists("Mementos"))
                {
                    StorySave.UnlockPersistent("Mementos");
                }
                int oldMemos = StorySave.GetPersistentValue("Mementos");
                StorySave.SetPersistent("Mementos", oldMemos + valueToAdd);
                StartCoroutine(DelayCutscene(3f, true));
                skipLock = true;
                LeanTween.delayedCall(3f, () =>
                {
                    skipLock = false;
                });
                StorySave.UnlockFlag(uniqueKey);
            }
            else
            {
                Debug.Log("Skipping Memento as +" + valueToAdd + " already added with flag " + uniqueKey);
                StartCoroutine(DelayCutscene(0f, true));
            }
            
        }

        /// <summary>
        /// Shows or hides notice noticeIndex, sliding neighbours by animating the right padding of
        /// their layout groups. A request during another notice tween cancels it and retries after
        /// 0.1 seconds. Showing pads by the width of the next active notice after it and eases that
        /// padding to 0. Hiding eases the padding to minus that width, and, if an earlier notice is
        /// active, eases its padding to minus the hidden notice's width plus 5: a 200-wide notice
        /// gives -205.
        /// </summary>
        private void ShowActionTooltip(bool show, int noticeIndex)
        {

            if (actionTween)
            {
                LeanTween.cancel(actionParent);

                LeanTween.delayedCall(actionParent, 0.1f, () =>
                {
                    ShowActionTooltip(show, noticeIndex);
                });
                return;
            }
            else
            {
                actionTween = true;
            }

            LeanTween.cancel(actionParent.transform.GetChild(noticeIndex).gameObject);

            if (show)
            {
                
                actionParent.transform.GetChild(noticeIndex).gameObject.SetActive(true);
                LeanTween.alphaCanvas(actionParent.transform.GetChild(noticeIndex).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo().setOnComplete(() =>
                {
                    actionParent.transform.GetChild(noticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right = 0;
                    actionTween = false;
                });

                int distToClear = 0;
                for (int i = noticeIndex + 1; i < actionParent.transform.childCount; i++)
                {
                    if (actionParent.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        distToClear = (int)actionParent.transform.GetChild(i).GetComponent<RectTransform>().sizeDelta.x;
                        break;
                    }
                }

                actionParent.transform.GetChild(noticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right = distToClear;


                LeanTween.value(actionParent.transform.GetChild(noticeIndex).gameObject, (float val) =>
                {
                    actionParent.transform.GetChild(noticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right = (int)val;
                    LayoutRebuilder.ForceRebuildLayoutImmediate(actionParent.transform.GetChild(noticeIndex).GetComponent<RectTransform>());
                }, -distToClear, 0f, 0.3f).setEaseOutExpo();

            }
            else
            {


                LeanTween.alphaCanvas(actionParent.transform.GetChild(noticeIndex).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo().setOnComplete(() =>
                {
                    actionTween = false;
                    actionParent.transform.GetChild(noticeIndex).gameObject.SetActive(false);
                });

                int distToClear = 0;
                for (int i = noticeIndex + 1; i < actionParent.transform.childCount; i++)
                {
                    if (actionParent.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        distToClear = (int)actionParent.transform.GetChild(i).GetComponent<RectTransform>().sizeDelta.x;
                        break;
                    }
                }

                int oldDist = actionParent.transform.GetChild(noticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right;

                if (distToClear != 0)
                {
                    LeanTween.value(actionParent.transform.GetChild(noticeIndex).gameObject, (float val) =>
                    {
                        actionParent.transform.GetChild(noticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right = (int)val;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(actionParent.transform.GetChild(noticeIndex).GetComponent<RectTransform>());
                    }, oldDist, -distToClear, 0.3f).setEaseOutExpo();
                }



                int distOfNext = 0;
                int newNoticeIndex = -1;
                for (int i = noticeIndex - 1; i >= 0; i--)
                {
                    if (actionParent.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        distOfNext = (int)actionParent.transform.GetChild(noticeIndex).GetComponent<RectTransform>().sizeDelta.x + 5;
                        newNoticeIndex = i;
                        break;
                    }
                }

                if (newNoticeIndex != -1)
                {
                    Debug.Log(distOfNext);
                    LeanTween.alphaCanvas(actionParent.transform.GetChild(newNoticeIndex).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo().setOnComplete(() =>
                    {
                        actionParent.transform.GetChild(newNoticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right = 0;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(actionParent.transform.GetChild(newNoticeIndex).GetComponent<RectTransform>());
                    });

                    LeanTween.value(actionParent.transform.GetChild(newNoticeIndex).gameObject, (float val) =>
                    {
                        actionParent.transform.GetChild(newNoticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right = (int)val;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(actionParent.transform.GetChild(newNoticeIndex).GetComponent<RectTransform>());
                    }, actionParent.transform.GetChild(newNoticeIndex).GetComponent<HorizontalLayoutGroup>().padding.right, -distOfNext, 0.3f).setEaseOutExpo();
                }

            }
        }

        /// <summary>
        /// Fills the notice texts; with SkipMode 2 the first notice says skipping is disabled
        /// rather than unavailable.
        /// </summary>
        private void SetText()
        {
            Text_Resrouces textData = GetComponent<Text_Resrouces>();

            if(localSave.SkipMode == 2)
            {
                textData.Get_String("MenuTextTable", "STORY_SKIP_DISABLE", actionParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
            }
            else
            {
                textData.Get_String("MenuTextTable", "STORY_NOSKIP_TEXT", actionParent.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
            }
            textData.Get_String("MenuTextTable", "STORY_SKIP_TEXT", actionParent.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>());
            textData.Get_String("MenuTextTable", "STORY_AUTO_TEXT", actionParent.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>());

        }

        /// <summary>
        /// Seconds the auto mode waits on a line. AutoMode 0, 1 and 2 give 0.3, 0.2 and 0.45
        /// seconds per unit. Locales 1 and 2 count characters: 20 characters at 0.3 give (6 + 0.5)
        /// x 1.25 = 8.125, at least 3. Other locales count words: 10 words give 3.5, at least 2.
        /// AutoAdjustment is then added.
        /// </summary>
        private float GetAutoTime(TextMeshProUGUI text)
        {
            float wordCount = (float)text.textInfo.wordCount;
            float charCount = (float)text.textInfo.characterCount;
            float wordMultiplier = 0.3f; //seconds per words on screen
            switch (localSave.AutoMode)
            {
                case 0:
                    wordMultiplier = 0.3f;
                    break;
                case 1:
                    wordMultiplier = 0.2f;
                    break;
                case 2:
                    wordMultiplier = 0.45f;
                    break;
            }
            float sceneTime = 0f;

            if (playerSave.GetLocale() == 1 || playerSave.GetLocale() == 2)
            {
                sceneTime = Mathf.Clamp((charCount * wordMultiplier + 0.5f) * 1.25f, 3, float.MaxValue);
                Debug.Log("Scale by characters. OK!");
            } else
            {
                sceneTime = Mathf.Clamp((wordCount * wordMultiplier) + 0.5f, 2, float.MaxValue);
            }

            sceneTime += localSave.AutoAdjustment;
            return sceneTime;
        }

        /// <summary>
        /// Sets clickAdvance once no menu is open, unless the player already advanced.
        /// </summary>
        IEnumerator AutoModeAdvance()
        {
            if (!clickAdvance)
            {
                while (menuLock)
                {
                    yield return null;
                }
                clickAdvance = true;
            }
        }

        /// <summary>
        /// Speaker names use a normal font style for every locale other than 0.
        /// </summary>
        void LocaleHelper()
        {
            if(playerSave.GetLocale() > 0)
            {
                speakerNameObj.GetComponent<TextMeshProUGUI>().fontStyle = FontStyles.Normal;
            }
        }
    }
}
