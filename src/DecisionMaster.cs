/*
 * Builds and runs one multiple-choice prompt. text[0] is the question, and each later entry
 * becomes an option button cloned from a template, so the selectable and skippable arrays are read
 * at the same indices. Each option's id is its array index, and the listener for "Selection_" plus
 * that id calls Decision. Decision removes all those listeners, sets the story's skip lock from
 * the chosen option and fades the panel out. The panel parts fade in in stages, and the first
 * option is selected after one second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DecisionMaster : MonoBehaviour
{
    public GameObject backgroundIcon;
    public GameObject decisionTitle;
    public GameObject decisionText;

    public GameObject decisionObjectRef;
    public GameObject decisionGroup;
    public GameObject extendedDecisionArrows;

    private string option1;
    private string option2;

    private string[] optionText;
    private bool[] skippable;

    private void Start()
    {
    }
    
    public void Init(string option1, string option2, string question)
    {
    }

    public void Init(string[] text, bool[] selectable, bool[] skippable)
    {
        optionText = text;
        this.skippable = skippable;

        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1f,1f,1f);

        gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;

        backgroundIcon.GetComponent<CanvasGroup>().alpha = 0f;
        decisionTitle.GetComponent<CanvasGroup>().alpha = 0f;
        decisionText.GetComponent<CanvasGroup>().alpha = 0f;

        extendedDecisionArrows.GetComponent<CanvasGroup>().alpha = 0f;

        decisionText.GetComponent<TextMeshProUGUI>().text = text[0];

        LeanTween.scale(backgroundIcon, Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(backgroundIcon.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

        LeanTween.scale(decisionTitle, Vector3.one, 0.5f).setEaseOutExpo().setDelay(0.3f);
        LeanTween.alphaCanvas(decisionTitle.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo().setDelay(0.3f);

        LeanTween.scale(decisionText, Vector3.one, 0.5f).setEaseOutExpo().setDelay(0.3f);
        LeanTween.alphaCanvas(decisionText.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo().setDelay(0.3f);

        // More than three entries means three or more options, which get tighter spacing and the
        // extra arrows.
        if (text.Length > 3)
        {
            decisionGroup.GetComponent<VerticalLayoutGroup>().spacing = -20f;
            LeanTween.alphaCanvas(extendedDecisionArrows.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        }
        else
        {
            decisionGroup.GetComponent<VerticalLayoutGroup>().spacing = -10f;
        }

        if (decisionGroup.transform.childCount > 1)
        {
            // Removes options left from an earlier call but keeps the first child. Destroy takes
            // effect at the end of the frame, so for now the new clones are appended after the old
            // ones.
            for (int i = decisionGroup.transform.childCount - 1; i > 0; i--)
            {
                int newI = i;
                Destroy(decisionGroup.transform.GetChild(newI).gameObject);
            }
        }

        var buttons = new List<Button>();

        for (int i = 1; i < text.Length; i++)
        {
            var newObj = Instantiate(decisionObjectRef);

            newObj.transform.SetParent(decisionGroup.transform, false);

            newObj.SetActive(true);

            // A per-iteration copy, so each listener closure keeps its own index.
            int newI = i;
            newObj.GetComponent<DecisionButtonController>().Init(text[newI], newI, selectable[newI]);

            newObj.GetComponent<CanvasGroup>().interactable = true;

            LeanTween.scale(newObj.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo().setDelay(0.3f);
            // Raycasts are switched on only when this fade to 0.5 finishes.
            LeanTween.alphaCanvas(newObj.GetComponent<CanvasGroup>(), 0.5f, 0.5f).setEaseOutExpo().setDelay(0.3f).setOnComplete(delegate{
                newObj.GetComponent<CanvasGroup>().blocksRaycasts = true;
            });

            EventManager.StartListening("Selection_" + newI, delegate ()
            {
                Decision(newI);
            });

            buttons.Add(newObj.GetComponent<Button>());
        }


        // Option i sits at buttons[i - 1], so up is buttons[i - 2] and down is buttons[i]. With
        // three options, the second links up to the first and down to the third, and the ends do
        // not wrap.
        for (int i = 1; i < text.Length; i++)
        {
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            if (i != 1)
            {
                nav.selectOnUp = buttons[i - 2];
            }
            if (i != text.Length - 1)
            {
                nav.selectOnDown = buttons[i];
            }

            buttons[i - 1].navigation = nav;
        }

        // By the time this fires the old options are gone, so child 1 is the first new option.
        LeanTween.delayedCall(gameObject, 1f, delegate
        {
            decisionGroup.transform.GetChild(1).GetComponent<Button>().Select();
            decisionGroup.transform.GetChild(1).GetComponent<DecisionButtonController>().Show_Anim();
        });
    }

    public void Decision(int pos)
    {
        // Clears the listeners for every index from 0 up to the last option, covering all ids
        // registered in Init.
        for(int i = 0; i < optionText.Length; i++)
        {
            int curI = i;
            EventManager.StopListeningString("Selection_" + curI);
        }

        Debug.Log("Decision " + pos + " selected");

        // The skip lock is set to the inverse of the chosen option's skippable flag.
        if (skippable[pos])
        {
            story.storyMaster.skipDecisionLock = false;
        }
        else
        {
            story.storyMaster.skipDecisionLock = true;
        }

        SelectionMade();
    }

    private void OnDestroy()
    {
        if (optionText != null)
        {
            // This is the same unsubscription as in Decision, so a panel destroyed before a choice
            // leaves no listeners calling into it.
            for (int i = 0; i < optionText.Length; i++)
            {
                int curI = i;
                EventManager.StopListeningString("Selection_" + curI);
            }
        }
        
    }

    public void SelectionMade()
    {
        // Hide if not already hidden;
        if (this.gameObject != null)
        {
            LeanTween.cancel(this.gameObject);
            // The half-second delay leaves time for the buttons' own 0.5 s animations before the
            // panel fades, while input is cut off at once below.
            LeanTween.scale(this.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo().setDelay(0.5f);
            LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo().setDelay(0.5f);

            gameObject.GetComponent<CanvasGroup>().interactable = false;
            gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
    }
}
