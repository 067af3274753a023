/*
 * Shows a feedback form, collects a type, a feeling and a message, and posts them with the current
 * error log to a web endpoint. Start takes the player save and calls Show_Menu, which animates the
 * panel in, fills the localized labels and wires the type and feeling buttons. Each choice or text
 * change updates one of three flags and calls CanAdvanceCheck, which enables submit only when all
 * three are set. Submit_Feedback rechecks, shows a loading overlay and runs the upload coroutine;
 * success closes the panel.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_Feedback : MonoBehaviour
{
    [SerializeField] private GameObject animationParent;

    [Header("BACKGROUND")]
    [SerializeField] private Image background;

    [Header("TEXT")]
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI typeTitle;
    [SerializeField] private TextMeshProUGUI feelTitle;
    [SerializeField] private TextMeshProUGUI fieldTitle;
    [SerializeField] private TextMeshProUGUI requiredTitle;
    [SerializeField] private TextMeshProUGUI feedbackTitle;
    [SerializeField] private TextMeshProUGUI directTitle;
    [SerializeField] private TextMeshProUGUI submitText;

    [Header("TYPE")]
    [SerializeField] private GameObject radial_general;
    [SerializeField] private GameObject radial_account;
    [SerializeField] private GameObject radial_bugs;

    [Header("FEELING")]
    [SerializeField] private Image negative_button;
    [SerializeField] private Image neutral_button;
    [SerializeField] private Image positive_button;

    [Header("FIELDS")]
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private CanvasGroup submitButton;

    /// <summary>
    /// feedbackSelected and feelingSelected are set once a choice is made and never cleared;
    /// textEntered follows whether the input is empty.
    /// </summary>
    bool feedbackSelected;
    bool feelingSelected;
    bool textEntered;

    FeedbackType feedbackType;
    Feeling feeling;

    public enum FeedbackType
    {
        General,
        Account,
        Bug
    }

    public enum Feeling
    {
        Negative,
        Neutral,
        Positive
    }

    PlayerSaveObj playerSave;

    LoadingCanvasComponent loadingCanvas;

    /// <summary>
    /// Serialized, so the inspector value overrides this default.
    /// </summary>
    [SerializeField] private string FEEDBACK_URL = "http://203.0.113.10/feedback_form.php";

    void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        // Clears any focused object left over from the previous menu.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
      

        Show_Menu();
    }

    public void Show_Menu()
    {
        if (GetComponent<Canvas>().worldCamera == null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        // The background color depends on the saved skin setting.
        if (playerSave.lightSkin)
        {
            Color col;
            ColorUtility.TryParseHtmlString("#330000", out col);
            background.GetComponent<Image>().color = col;
        }
        else
        {
            Color col;
            ColorUtility.TryParseHtmlString("#301D36", out col);
            background.GetComponent<Image>().color = col;
        }

        // Starts at 1.1 scale and invisible, then shrinks to 1 over 0.3 seconds while fading in
        // over 0.2 seconds.
        animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.0f);
        animationParent.GetComponent<CanvasGroup>().alpha = 0.0f;
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1.0f, 0.2f).setEaseOutExpo();

        Set_Text();

        // Each radial group has its label as child 0 and its button as child 1; the button's own
        // child 0 is the check mark that CheckFeedback toggles.
        radial_general.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { CheckFeedback(FeedbackType.General); });
        radial_account.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { CheckFeedback(FeedbackType.Account); });
        radial_bugs.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { CheckFeedback(FeedbackType.Bug); });

        negative_button.GetComponent<Button>().onClick.AddListener(delegate { CheckFeeling(Feeling.Negative); });
        neutral_button.GetComponent<Button>().onClick.AddListener(delegate { CheckFeeling(Feeling.Neutral); });
        positive_button.GetComponent<Button>().onClick.AddListener(delegate { CheckFeeling(Feeling.Positive); });
    }

    public void Close_Menu()
    {
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.0f), 0.3f).setEaseOutExpo().setOnComplete(delegate { Destroy(gameObject); });
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0.0f, 0.2f).setEaseOutExpo();
        // Input is blocked at once so the panel cannot be used while it fades; the object is
        // destroyed when the 0.3 second scale tween completes, after the 0.2 second fade.
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        animationParent.GetComponent<CanvasGroup>().interactable = false;
    }

    private void Set_Text()
    {
        Text_Resrouces text = GetComponent<Text_Resrouces>();

        text.Get_String("MenuStringTable", "FEEDBACK_TITLE", title);

        text.Get_String("MenuStringTable", "FEEDBACK_TYPE_TITLE", typeTitle);
        text.Get_String("MenuStringTable", "FEEDBACK_FEELING_TITLE", feelTitle);
        text.Get_String("MenuStringTable", "FEEDBACK_REQUIRED", requiredTitle);
        text.Get_String("MenuStringTable", "FEEDBACK_MESSAGE_TITLE", fieldTitle);
        text.Get_String("MenuStringTable", "FEEDBACK_INFO", feedbackTitle);
        text.Get_String("MenuStringTable", "FEEDBACK_CONTACT", directTitle);

        text.Get_String("MenuStringTable", "FEEDBACK_BUTTON", submitText);

        text.Get_String("MenuStringTable", "FEEDBACK_TYPE_GENERAL", radial_general.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        text.Get_String("MenuStringTable", "FEEDBACK_TYPE_ACCOUNT", radial_account.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        text.Get_String("MenuStringTable", "FEEDBACK_TYPE_BUG", radial_bugs.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
    }

    public void CheckFeedback(FeedbackType feedback)
    {
        if (feedback == FeedbackType.General)
        {
            // Exactly one check mark ends up active: for Account, the general and bug marks are
            // hidden and the account mark is shown.
            radial_general.transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
        } else
        {
            radial_general.transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
        }

        if (feedback == FeedbackType.Account)
        {
            radial_account.transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            radial_account.transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
        }

        if (feedback == FeedbackType.Bug)
        {
            radial_bugs.transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            radial_bugs.transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
        }

        feedbackSelected = true;
        feedbackType = feedback;

        CanAdvanceCheck();
    }

    public void CheckFeeling(Feeling feeling)
    {
        // Toggling Image.enabled draws only the chosen feeling's image and hides the other two.
        if (feeling == Feeling.Negative)
        {
            negative_button.enabled = true;
        }
        else
        {
            negative_button.enabled = false;
        }

        if (feeling == Feeling.Neutral)
        {
            neutral_button.enabled = true;
        }
        else
        {
            neutral_button.enabled = false;
        }

        if (feeling == Feeling.Positive)
        {
            positive_button.enabled = true;
        }
        else
        {
            positive_button.enabled = false;
        }

        feelingSelected = true;
        this.feeling = feeling;

        CanAdvanceCheck();
    }

    /// <summary>
    /// Any non-empty text counts, including whitespace only; clearing the field turns submit off
    /// again.
    /// </summary>
    public void TextEnterCheck()
    {
        if (inputField.text != "")
        {
            textEntered = true;
        } else
        {
            textEntered = false;
        }

        CanAdvanceCheck();
    }

    private bool CanAdvanceCheck()
    {
        if (textEntered && feedbackSelected && feelingSelected)
        {
            // Any running tween on the submit button is stopped before its CanvasGroup state is
            // set, in both branches.
            LeanTween.cancel(submitButton.gameObject);   
            submitButton.interactable = true;    
            submitButton.blocksRaycasts = true;

            return true;
        } else
        {
            LeanTween.cancel(submitButton.gameObject);
            submitButton.interactable = false;
            submitButton.blocksRaycasts = false;

            return false;
        }
    }

    public void Submit_Feedback()
    {
        // Checked again here, so a call made while a flag is missing does nothing.
        if (CanAdvanceCheck())
        {
            // Instantiating the component clones its whole object and returns the copy's
            // LoadingCanvasComponent.
            loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
            loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);

            StartCoroutine(Submit_Feedback_URL());
        }
    }

    public IEnumerator Submit_Feedback_URL()
    {
        // A blank line separates the message from the log; with no ErrorLogger the report is the
        // message followed by two newlines.
        string fullReport = inputField.text + "\n\n" + ((ErrorLogger.instance != null)? ErrorLogger.instance.log : "");

        WWWForm form = new WWWForm();
        form.AddField("email", playerSave.playerEmail.value);
        form.AddField("user", playerSave.playerName.value);
        form.AddField("feedback", fullReport);
        // Enum names are sent as text, for example "Bug" and "Positive".
        form.AddField("feeling", feeling.ToString());
        form.AddField("type", feedbackType.ToString());

        // The using block disposes the request once the response has been handled.
        using (UnityWebRequest w = UnityWebRequest.Post(FEEDBACK_URL, form))
        {
            yield return w.SendWebRequest();
   
            // The overlay is finished whatever the result.
            if (loadingCanvas != null)
            {
                loadingCanvas.Finish_Loading();
            }

            if (w.result != UnityWebRequest.Result.Success)
            {
                // On failure the form stays open with its input intact, so the player can submit
                // again.
                NotificationMaster.instance.NewNotification(new NotificationMaster.notification(49, NotificationMaster.NotificationType.notice, -1.0f, delegate { }));
            }
            else
            {
                Close_Menu();
                NotificationMaster.instance.NewNotification(new NotificationMaster.notification(48, NotificationMaster.NotificationType.notice, -1.0f, delegate { }));
            }
        }
    }
}
