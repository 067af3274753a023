using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Dialogue log list; child 0 of layoutParent is kept as a fixed entry and generated entries start
/// at index 1.
/// </summary>
public class UI_Story_Log : MonoBehaviour
{

    //Refrences
    [SerializeField]
    private GameObject layoutParent;
    [SerializeField]
    private TextMeshProUGUI menuTitle;
    [SerializeField]
    private GameObject entryRef;
    [SerializeField]
    private ScrollRectEnsureVisible ensureVisible;

    //Required Elements
    [SerializeField]
    private GameObject arrowAnim;

    //Selected Index for mouse deactivate
    public int SelectionIndex;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    //Init 
    public void Init(string[] names, string[] dialogue, int localeCode)
    {
        //Locale switch
        LocaleHelper(localeCode);

        //Debug first
        if (names.Length != dialogue.Length)
        {
            // Only logged; a dialogue array shorter than names throws during the entry loop below.
            Debug.LogError("Someothing has gone wrong with the log string lengths");
        }

        //Clean up any items made by accident
        for (int i = layoutParent.transform.childCount - 1; i >= 1; i--)
        {
            // Destroy is deferred to frame end, so old children are detached first and are no
            // longer counted by the GetChild(names.Length) lookup below.
            GameObject oldEntry = layoutParent.transform.GetChild(i).gameObject;
            oldEntry.transform.SetParent(null, false);
            Destroy(oldEntry);
        }

        //Make behaviour buttons
        for (int i = 0; i < names.Length; i++)
        {
            //Init obj
            GameObject btnObj = GameObject.Instantiate(entryRef);
            // The template may be stored inactive, so each copy is switched on.
            btnObj.SetActive(true);
            btnObj.transform.SetParent(layoutParent.transform, false);

            //Init Behaviour
            btnObj.GetComponent<UI_Story_Log_Button>().Init(names[i], dialogue[i], ensureVisible);
        }

        //Make Active and Start animations
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        // Interactable and raycasts switch at once; only the alpha fades over 0.5 s.
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;

        //the 'delegate ' default selection is exit
        SelectionIndex = names.Length;
        //Click final button to trigger default values
        layoutParent.transform.GetChild(names.Length).GetComponent<UI_Story_Log_Button>().Make_Selected();

        //Titles
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_LOG_TITLE", menuTitle);

        //Start Arrow Anim
        LeanTween.cancel(arrowAnim);
        // The arrow is reset before the ping-pong, otherwise a second Init would start the loop
        // from wherever the last tween stopped.
        arrowAnim.GetComponent<RectTransform>().anchoredPosition = new Vector2(-160f, -150f);
        LeanTween.moveY(arrowAnim.GetComponent<RectTransform>(), -160f, 1).setEaseOutQuad().setLoopPingPong();
    }

    public void Close()
    {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }



    // Update is called once per frame
    void Update()
    {
        //Move selection index  up or down
        if (Input_Master.instance.GetUpButton() && SelectionIndex-1 > 0)
        {
            // Index 0 is never reached by up input because the test needs SelectionIndex-1 > 0.
            SelectionIndex--;
            layoutParent.transform.GetChild(SelectionIndex).GetComponent<UI_Story_Log_Button>().Make_Selected();
        }
        if (Input_Master.instance.GetDownButton() && SelectionIndex+1 < layoutParent.transform.childCount)
        {
            SelectionIndex++;
            layoutParent.transform.GetChild(SelectionIndex).GetComponent<UI_Story_Log_Button>().Make_Selected();
        }

    }


    void LocaleHelper(int localeCode)
    {
        //Jp switch
        if (localeCode > 0)
        {
            // A localeCode above 0 edits the template, so the style applies to every entry made
            // afterwards and is never switched back.
            entryRef.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().fontStyle = FontStyles.Normal;
        }
    }

}
