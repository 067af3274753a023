using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class UI_Cursor : MonoBehaviour
{
    public static UI_Cursor instance;
    public Texture2D cursorTexture;
    public Canvas canvas;
    public TextMeshProUGUI version;
    public DevBuildNum devBuildInfo;
    public CursorMode cursorMode = CursorMode.Auto;

    public float xOffset = -15.0f;
    public float yOffset = -10.0f;

    // Ok this needs explaining, the cursor makes cursor fx objects,
    // each object gets added to the parent, this line let's me set the parents so I dont have
    // to keep referencing whilst dealing with newly made objects. 
    // 23/09/2020
    public GameObject FX_Parent;

    // This stores the click animation object so I can instantiate it;
    // 23/09/2020
    [SerializeField]
    private GameObject clickAnimnParent;

    // Stores whether cursor should be locked or not;
    // 23/09/2020
    private bool cursorLock = true;

    // Check if mouse down for cursor hold;
    // 28/09/2020
    private bool mouseDown;

    // Checks if the hold circle is on screen;
    private bool holdShown;

    // The timer on the visual indicator for the cursor hold;
    public float timeToHold = 0.5f;

    public bool canHold = false;

    // Stores fx objects remaining frames before they die;
    // 24/09/2020
    // Made here too: a duplicate cursor from a reloaded boot scene, destroyed in its Start, still runs
    // one Update that reads it.
    private Dictionary<GameObject, int> FX_Manager = new Dictionary<GameObject, int>();

    // Removes old fx objects if for some reason
    // they are not removed;
    // 28/10/2020
    private int time;

    /// <summary>
    /// Reads the data library without a null check, so it must exist before this Start runs.
    /// </summary>
    void Start()
    {
        devBuildInfo = System_Scriptable_Data_Library.instance.buildNum;

        // Make this an instance which stays existing between scenes, not a new cursor each time which will be unable to load assets;
        // 23/09/2020
        if (instance == null)
        {
            instance = this;

            DontDestroyOnLoad(transform.gameObject);

            // Centre hotspot, e.g. a 32 by 32 texture gives (16, 16); Update replaces it with (5,
            // 5) once the app is focused.
            Vector2 hotSpot = new Vector2(cursorTexture.width / 2, cursorTexture.height / 2);

            Cursor.SetCursor(cursorTexture, hotSpot, cursorMode);

            // Core asset loading starts only from the first cursor instance.
            StartCoroutine(Resource_Master.Load_Core_Assets());

            FX_Manager = new Dictionary<GameObject, int>();
        }
        else
        {
            // Destroy duplicates;
            // 23/09/2020
            Destroy(gameObject);
        }

        // Hide the version text;
        version.gameObject.SetActive(false);
    }

    // GetMouse up and down.
    // 23/09/2020
    void Update()
    {
        // Cursor is reapplied each time focus returns; cursorLock also blocks hold and click
        // effects while unfocused.
        if (Application.isFocused && cursorLock == true)
        {
            cursorLock = false;

            Vector2 hotSpot = new Vector2(5f, 5.0f);

            Cursor.SetCursor(cursorTexture, hotSpot, cursorMode);
        }

        if (Application.isFocused == false && !cursorLock)
        {
            cursorLock = true;
        }

        if (!cursorLock && canHold)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // The ring starts at 0.2 fill, matching the start value of the fill tween below.
                transform.GetChild(0).GetComponent<Image>().fillAmount = 0.2f;
                transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;

                // Both tweens wait 0.3 seconds, so a short tap releases before the ring fades in.
                // With timeToHold 0.5 the fill runs for 0.2 seconds; timeToHold must stay above
                // 0.3.
                LeanTween.delayedCall(transform.GetChild(0).gameObject, 0.3f, 
                () =>
                {
                    LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 1, timeToHold - 0.3f).setEaseOutExpo();
                });

                LeanTween.delayedCall(transform.GetChild(0).gameObject, 0.3f,
                () =>
                {
                    LeanTween.value(transform.GetChild(0).gameObject, Set_Cursor_Hold_Position, 0.2f, 1, timeToHold - 0.3f).setEaseOutQuad().
                        setOnComplete(()=>
                        {
                            LeanTween.alphaCanvas(transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
                        });
                });
                mouseDown = true;
                holdShown = true;
            }

            if (Input.GetMouseButtonUp(0))
            {
                transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 0;
                transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;

                // Tweens are tied to child 0, so this cancels pending delayed calls as well as
                // running fills.
                LeanTween.cancel(transform.GetChild(0).gameObject);
                mouseDown = false;
                holdShown = false;
            }
        }

        // Hides the ring when holding is turned off mid-press, even while unfocused.
        if ((!canHold && holdShown) || (canHold && Input.GetMouseButtonUp(0)))
        {
            transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 0;
            transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;

            LeanTween.cancel(transform.GetChild(0).gameObject);
            mouseDown = false;
            holdShown = false;
        }

        if (!cursorLock && Input.GetMouseButtonDown(0))
        {
            GameObject anim = Instantiate(clickAnimnParent);

            anim.transform.SetParent(FX_Parent.transform, false);

            anim.SetActive(true);

            // Stores the whole second of creation, used by CheckFX as an age.
            FX_Manager.Add(anim, (int)Time.time);

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out localPoint);

            // Shifts the effect 12 units right and 12 down from the pointer.
            localPoint.x += 12f;

            localPoint.y -= 12f;

            anim.GetComponent<RectTransform>().anchoredPosition = localPoint;

            LeanTween.alphaCanvas(anim.GetComponent<CanvasGroup>(), 0.0f, 0.5f).setEaseOutExpo()
                .setOnComplete(() =>
                {
                    FX_Manager.Remove(anim);
                    Destroy(anim);

                });

            LeanTween.scale(anim.GetComponent<RectTransform>(), new Vector3(1.5f, 1.5f, 0), 0.5f).setEaseOutExpo();
        }

        // Sweeps at most once per whole second, and only when effects exist.
        if (time < (int)Time.time && FX_Manager.Count > 0)
        {
            CheckFX();

            time = (int)Time.time;
        }
    }

    /// <summary>
    /// Effects more than one whole second past their creation second are faded again and destroyed,
    /// covering cases where the first fade's callback never ran.
    /// </summary>
    public void CheckFX()
    {
        for (int i = 0; i < FX_Parent.transform.childCount; i++)
        {
            if (FX_Manager.ContainsKey(FX_Parent.transform.GetChild(i).gameObject))
            {
                if ((int)Time.time > FX_Manager[FX_Parent.transform.GetChild(i).gameObject] + 1)
                {
                    GameObject toRemove = FX_Parent.transform.GetChild(i).gameObject;

                    // Cancels the original fade so only one completion removes the entry.
                    LeanTween.cancel(toRemove);

                    LeanTween.alphaCanvas(toRemove.GetComponent<CanvasGroup>(), 0.0f, 0.5f).setEaseOutExpo()
                        .setOnComplete(() =>
                        {
                            FX_Manager.Remove(toRemove.gameObject);
                            Destroy(toRemove);
                        });
                }
            }
        }
    }

    // Keeps the hold indicator under the mouse while it is held;
    // 15/09/2020
    void LateUpdate()
    {
        if(mouseDown && canHold)
        {
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out localPoint);

            localPoint.x += xOffset;

            // yOffset is subtracted, so the default -10 moves the ring up by 10.
            localPoint.y -= yOffset;

            transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = localPoint;
        }
    }

    private void Set_Cursor_Hold_Position(float value)
    {
        // Fill amount runs 0.2 to 1 during a hold.
        transform.GetChild(0).GetComponent<Image>().fillAmount = value;
    }
}
