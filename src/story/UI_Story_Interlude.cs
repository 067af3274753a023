/*
 * Runs the interlude selection screen: it fades the menu in, builds a scrollable list of unlocked
 * interlude topics from a chapter library, and shows a detail panel for whichever topic is
 * selected. Each topic's state lives in a persistent "<onCompleteUnlockKey>_Progress" value: zero
 * or more is mementos paid in so far, -2 is unlocked and -3 is completed. The player spends
 * mementos 25 at a time toward a topic's CostToUnlock, can refund them, and, once unlocked, can
 * start the scene through the master. Selection, info panel and buttons share the current topic
 * plus the shown, swappingInfo, infoSwap and topicFade fields, which keep the overlapping fade
 * tweens from clashing.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using System.Globalization;

//This is a script that  is part of the story module. It handles the interlude screen, for selecting and Starting interlude scenes.
namespace story{
public class UI_Story_Interlude : MonoBehaviour
{
    /// <summary>
    /// Source of the chapters and subchapters listed in the topic list; their order in the library
    /// sets the order of the list, reversed.
    /// </summary>
    public ChapterLibraryObj interludeLibrary;
    public storyMaster master;

    [Header("Topic List")]
        public Transform topicListParent;
        public GameObject topicButtonRef;
        public GameObject topicSectionRef;
        public CanvasGroup topicScrollbar;
        public GameObject toggleCompletedButton;

    [Header("Mementos Counter")]
        public TextMeshProUGUI mementosCount;
        public TextMeshProUGUI mementosText;

    [Header("ActionButton")]
        public GameObject actionButton;
        
    [Header("SceneInfoParent")]
        public GameObject infoGroupParent;
        public TextMeshProUGUI infoTitle;
        public TextMeshProUGUI infoSubtitle;
        public GameObject infoRefundButton;
        public CanvasGroup infoBarParent;
        public GameObject infoProgressParent;
        public CanvasGroup infoCompleteGroup;
        public TextMeshProUGUI infoCompleteText;
        public GameObject infoUnlock;
        public GameObject infoTick;
        public GameObject infoOrirginalCost;
    
    /// <summary>
    /// When false, topics whose progress is -3 are left out of the rebuilt list.
    /// </summary>
    bool showCompleted = true;
        

    /// <summary>
    /// True while the generated list is on screen, which makes the next refresh fade it out and
    /// destroy it before building again.
    /// </summary>
    bool topicListShown;
    /// <summary>
    /// Id of the pending delayed rebuild, or -1 if there is none, so that a second refresh during
    /// the fade-out can cancel the first one's callback.
    /// </summary>
    int topicFade = -1;
    void Start() {

    }

    //Called to show the interlude menu. Fires the start event and opens the menu after a delay.
    public void Init ()
    {
        // The open is delayed by three seconds and bound to this object, so the LeanTween.cancel
        // at the start of Open also drops this pending call if Open is reached some other way
        // first.
        EventManager.TriggerEvent("interludeStart");

        LeanTween.delayedCall(gameObject, 3, Open);
    }

    //Actually opens the menu.
    public void Open ()
    {
        // Cancels any tween on this object, including the delayed open from Init, before fading
        // the whole menu in over one second.
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1,1).setEaseOutExpo();
        GetComponent<CanvasGroup>().interactable = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        Text_Resrouces resources = GetComponent<Text_Resrouces>();
        
        //Localize
        resources.Get_String("StoryText", "INTERLUDE_MEMENTOS", mementosText, false);
        // These child paths follow the layout of the panel hierarchy, so reordering children in
        // the scene would send the localised text to the wrong label or throw.
        resources.Get_String("StoryText", "INTERLUDE_MEMENTOS", infoBarParent.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>(), false);
        resources.Get_String("StoryText", "INTERLUDE_MEMENTOS", infoOrirginalCost.transform.GetChild(2).GetComponent<TextMeshProUGUI>(), false);
        resources.Get_String("StoryText", "INTERLUDE_HIDE", toggleCompletedButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        resources.Get_String("StoryText", "INTERLUDE_REFUND", infoRefundButton.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        resources.Get_String("StoryText", "INTERLUDE_COST", infoOrirginalCost.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);

        // Listeners are cleared first so that opening the menu more than once doesn't stack
        // duplicate toggle handlers.
        toggleCompletedButton.GetComponent<Button>().onClick.RemoveAllListeners();
        toggleCompletedButton.GetComponent<Button>().onClick.AddListener(ToggleCompletedVisibility);

        // The Mementos value is created if it is missing so that later reads of it, and the count
        // display, have a persistent entry to work with.
        if (!StorySave.GetPersistentExists("Mementos")) {
            StorySave.UnlockPersistent("Mementos");
        }
        // Sets the counter straight to the stored value without animating, since the menu has just
        // appeared.
        UpdateMementosCount(false);

        RefreshTopicList();
    }

    /// <summary>
    /// Rebuilds the topic list in two phases: if a list is already showing, it fades out for 0.2
    /// seconds, its generated children are destroyed, and the method calls itself again to build
    /// the new list and fade it in over 0.5 seconds.
    /// </summary>
    void RefreshTopicList () {

        // Clearing the selection lets ShowInfo accept the same topic again after the rebuild,
        // because it skips a topic equal to current.
        current = null;
        HideInfo();

        // Second phase of a rebuild; the first phase only schedules the teardown and returns.
        if (topicListShown) {
            

            if (topicFade != -1) {
                LeanTween.cancel(topicFade);
            }
            LeanTween.cancel(topicListParent.gameObject);
            //Hide existing
            topicListParent.GetComponent<CanvasGroup>().interactable = false;
            topicListParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
            LeanTween.alphaCanvas(topicListParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
            topicFade = LeanTween.delayedCall(0.2f, () => {
                
                // Counts down and stops at index 2, so the first two children of the list parent
                // are kept and only the generated headers and buttons are destroyed.
                for (int i = topicListParent.childCount - 1; i >= 2; i--) {
                    Destroy (topicListParent.GetChild(i).gameObject);
                }
                topicListShown = false;
                RefreshTopicList();
            }).id;
            return;
        }

        // Build phase: one header per chapter, followed by a button for each visible subchapter,
        // newest chapter first because both loops run backward.
        Text_Resrouces resources = GetComponent<Text_Resrouces>();
            //Shows topic list
        LeanTween.cancel(topicListParent.gameObject);
        topicListParent.GetComponent<CanvasGroup>().interactable = true;
        topicListParent.GetComponent<CanvasGroup>().blocksRaycasts = true;
        LeanTween.alphaCanvas(topicListParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        topicListShown = true;
        UI_Story_Interlude_TopicButton firstButton = null;
        //Generate topic list
        for (int chapter = interludeLibrary.Chapters.Count-1; chapter >= 0; chapter--) {
            // The header is created before its subchapters are known and is destroyed afterward if
            // none of them produced a button.
            GameObject chapterHeader = Instantiate(topicSectionRef);
            chapterHeader.transform.SetParent(topicListParent.transform, false);
            resources.Get_String("StoryText", interludeLibrary.Chapters[chapter].TitleKey, chapterHeader.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);

            // Counts the buttons made under this header; a header whose count stays 0 is removed.
            int activeChapters = 0;
            //Foeach subchapter
            for (int stage = interludeLibrary.Chapters[chapter].SubChapters.Length-1; stage >= 0; stage--) {

                //Check if unlock keys passed
                bool allUnlocked = true;
                // A subchapter is listed only if every one of its UnlockKeys has a persistent
                // value of 0 or more; any single negative value hides it.
                foreach (var key in interludeLibrary.Chapters[chapter].SubChapters[stage].UnlockKeys) {
                    if (StorySave.GetPersistentValue(key) < 0) {
                        allUnlocked = false;
                    }
                }

                

                if (allUnlocked) {
                    int val = 0;
                    bool completed = false;
                    // A missing progress entry is created with value 0, so every listed topic has
                    // a progress value that ShowInfo and the buttons can read.
                    if (StorySave.GetPersistentExists(interludeLibrary.Chapters[chapter].SubChapters[stage].onCompleteUnlockKey + "_Progress")) {
                        val = StorySave.GetPersistentValue(interludeLibrary.Chapters[chapter].SubChapters[stage].onCompleteUnlockKey + "_Progress");
                    } else {
                        StorySave.UnlockPersistent(interludeLibrary.Chapters[chapter].SubChapters[stage].onCompleteUnlockKey + "_Progress", val);
                    }

                    

                    // -3 marks a completed topic; -2 (unlocked) and zero or more (mementos paid
                    // in) both count as not completed here.
                    if (val == -3) {
                        completed = true;
                    }

                    if (showCompleted == false && completed == true) {
                        continue;
                    }

                    activeChapters++;
                    // The button is handed the cost and the progress key name, and a callback that
                    // opens this topic's info panel.
                    GameObject button = Instantiate(topicButtonRef);
                    button.transform.SetParent(topicListParent, false);

                    resources.Get_String("StoryText", interludeLibrary.Chapters[chapter].SubChapters[stage].TitleKey, button.transform.GetChild(1).GetComponent<TextMeshProUGUI>(), false);

                    // Copied into a local declared inside the loop so each click delegate captures
                    // its own subchapter; capturing the shared loop counters instead would make
                    // every button see the values left when the loops end.
                    SubChapterInfo inf = interludeLibrary.Chapters[chapter].SubChapters[stage];
                    button.GetComponent<UI_Story_Interlude_TopicButton>().Init(interludeLibrary.Chapters[chapter].SubChapters[stage].CostToUnlock, interludeLibrary.Chapters[chapter].SubChapters[stage].onCompleteUnlockKey + "_Progress", delegate {
                        ShowInfo(inf);
                    });
                    
                    button.SetActive(true);

                    // The first button created is the top entry, since chapters and subchapters
                    // run from last to first.
                    if (firstButton == null) {
                        firstButton = button.GetComponent<UI_Story_Interlude_TopicButton>();
                    }

                }
            }

            // Example: with showCompleted off and both subchapters of a chapter at -3, the loop
            // creates no buttons and the header is destroyed, so no empty section is left.
            if (activeChapters == 0) {
                chapterHeader.SetActive(false);
                Destroy (chapterHeader);
            } else {
                chapterHeader.SetActive(true);
            }
        }

        // Triggers the top button's own click handling; if no topic is unlocked, nothing is
        // selected and the info panel stays hidden.
        if (firstButton != null) {
            firstButton.DoOnClick();
        }

    }

    

    //Closes the interlude menu
    public void Close_Menu()
    {
        // Interaction is switched off at once, while the object is deactivated only when the
        // 0.5-second fade finishes.
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0,0.5f).setEaseOutExpo().setOnComplete(() => {
            gameObject.SetActive(false);
        });
        GetComponent<CanvasGroup>().interactable = false;
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    /// <summary>
    /// Flips the filter and rebuilds the list; the label then names what the next click will do,
    /// "hide" while completed topics are visible and "show" while they are hidden.
    /// </summary>
    public void ToggleCompletedVisibility () {
        showCompleted = !showCompleted;
        RefreshTopicList();
        if (showCompleted == true) {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_HIDE", toggleCompletedButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        } else {
            GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_SHOW", toggleCompletedButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        }

    }

    /// <summary>
    /// Topic shown in the info panel; AddMementos, RefundMementos, UpdateInfo and StartInterlude
    /// all act on it, so they rely on a topic having been selected first.
    /// </summary>
    SubChapterInfo current;

    //Shows the info about the selected scene
    void ShowInfo (SubChapterInfo info) {

        // Selecting the topic already on display does nothing, which avoids replaying the fades.
        if (info == current) {
            return;
        }
        
        // A swap already waiting on its delayed call is cancelled so that only the latest
        // selection gets shown.
        if (swappingInfo == true && infoSwap != -1) {
            LeanTween.cancel(infoSwap);
        }

        // Swap phase: fades the panel and action button out for 0.2 seconds, then clears shown and
        // calls itself again, landing in the show phase with the same topic.
        if (shown == true) {
            swappingInfo = true;

            LeanTween.cancel(infoGroupParent);
            LeanTween.alphaCanvas(infoGroupParent.GetComponent<CanvasGroup>(),0,0.2f).setEaseOutExpo();
            infoGroupParent.GetComponent<CanvasGroup>().interactable = false;
            infoGroupParent.GetComponent<CanvasGroup>().blocksRaycasts = false;

            LeanTween.cancel(actionButton.transform.parent.gameObject);
            actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = false;
            LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(),0,0.2f).setEaseOutExpo();

            // current is not updated until the second call, so a click on the old topic during the
            // fade isn't mistaken for a repeat.
            infoSwap = LeanTween.delayedCall(0.2f, () => {
                shown = false;
                swappingInfo = false;
                ShowInfo(info);
            }).id;
            return;
        }

        // Show phase: records the topic and fades the panel in over 0.5 seconds.
        current = info;

        shown = true;
        LeanTween.cancel(infoGroupParent);
        LeanTween.alphaCanvas(infoGroupParent.GetComponent<CanvasGroup>(),1,0.5f).setEaseOutExpo();
        infoGroupParent.GetComponent<CanvasGroup>().interactable = true;
        infoGroupParent.GetComponent<CanvasGroup>().blocksRaycasts = true;

        //Resets these to start

        int val = 0;
        int total = info.CostToUnlock;

        // A topic never opened before gets a progress entry set to 0, the same starting value the
        // list builds.
        if (StorySave.GetPersistentExists(info.onCompleteUnlockKey + "_Progress")) {
            val = StorySave.GetPersistentValue(info.onCompleteUnlockKey + "_Progress");
        } else {
            StorySave.UnlockPersistent(info.onCompleteUnlockKey + "_Progress");
            StorySave.SetPersistent(info.onCompleteUnlockKey + "_Progress", 0);
        }

        

        // Reset for every topic; only the -3 and -2 branches below set it, and UpdateInfo reads it
        // to decide whether the bar still applies.
        infoUnlocked = false;

        // Completed: the panel's complete group shows its second child with the cleared text, and
        // the action button replays the scene.
        if (val == -3) {
            infoUnlocked = true;
            infoCompleteGroup.transform.GetChild(1).gameObject.SetActive(true);
            infoCompleteGroup.transform.GetChild(0).gameObject.SetActive(false);
            GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_CLEARED", infoCompleteGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>(), false);

            LeanTween.cancel(actionButton.transform.parent.gameObject);
            actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = true;
            LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_REPLAY", actionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
            actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
            actionButton.GetComponent<Button>().onClick.AddListener(StartInterlude);

            
        } else if (val == -2) {
            // Unlocked but not played: the complete group shows its first child instead, and the
            // action button starts the scene.
            infoUnlocked = true;
            infoCompleteGroup.transform.GetChild(0).gameObject.SetActive(true);
            infoCompleteGroup.transform.GetChild(1).gameObject.SetActive(false);
            GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_UNLOCKED", infoCompleteGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>(), false);

            LeanTween.cancel(actionButton.transform.parent.gameObject);
            actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = true;
            LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_PLAY", actionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
            actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
            actionButton.GetComponent<Button>().onClick.AddListener(StartInterlude);
        }

        // Unlocked and completed topics hide the progress bar and show the complete group, with
        // the full cost written in the original cost label.
        if (infoUnlocked == true) {

            infoCompleteGroup.gameObject.SetActive(true);
            infoBarParent.gameObject.SetActive(false);

                infoCompleteGroup.alpha = 0;
                infoCompleteGroup.interactable = true;
                infoCompleteGroup.blocksRaycasts = true;
                LeanTween.cancel(infoCompleteGroup.gameObject);
                LeanTween.alphaCanvas(infoCompleteGroup, 1, 0.5f).setEaseOutExpo();

                // Shows the full cost, since the progress value no longer holds a memento count
                // once the topic is unlocked.
                infoOrirginalCost.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = total.ToString();
        }
        else {
            infoBarParent.gameObject.SetActive(true);
            infoCompleteGroup.gameObject.SetActive(false);
                // Locked topics show the bar instead; the bar is reset to empty below, and then
                // UpdateBarProgress animates it to the stored progress.
                infoBarParent.alpha = 0;
                infoBarParent.interactable = true;
                infoBarParent.blocksRaycasts = true;
                LeanTween.cancel(infoBarParent.gameObject);
                LeanTween.alphaCanvas(infoBarParent, 1, 0.5f).setEaseOutExpo();

                //Spawn bar and set to initial state
                infoBarParent.transform.GetChild(0).GetComponent<RectTransform>().SetRight(1185);
                // Resetting the label to "0/0" makes UpdateBarProgress parse 0 as its start, so
                // the count climbs from zero for each topic shown.
                infoBarParent.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "0/0";

                // Example: val 50 and total 100 move the bar to half width and count the label up
                // to "50/100".
                UpdateBarProgress(val, total);

                // The add button only appears when at least 25 mementos are held, the amount one
                // press spends; otherwise it stays as it was faded out when the previous topic was
                // hidden.
                if (StorySave.GetPersistentValue("Mementos") >= 25) {
                    
                    LeanTween.cancel(actionButton.transform.parent.gameObject);
                    actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = true;
                    LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_ADD", actionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
                    actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
                    actionButton.GetComponent<Button>().onClick.AddListener(AddMementos);
                } 
                    
                
                
        }

        
        
        GetComponent<Text_Resrouces>().Get_String("StoryText", info.TitleKey, infoTitle, false);
        GetComponent<Text_Resrouces>().Get_String("StoryText", info.SubtitleKey, infoSubtitle, false);

    }

    /// <summary>
    /// Fades the info panel and action button out and removes the action button's handler; it does
    /// nothing if the panel was not shown.
    /// </summary>
    void HideInfo () {
        if (shown == false) {
            return;
        }

        // Stops a pending swap so that its delayed ShowInfo call can't bring the panel back after
        // it has been hidden.
        if (infoSwap != -1) {
            LeanTween.cancel(infoSwap);
        }
        shown = true;
        LeanTween.cancel(infoGroupParent);
        // The fade tween's id is stored in infoSwap, so the next ShowInfo or HideInfo cancels this
        // fade if it starts before the fade ends.
        infoSwap = LeanTween.alphaCanvas(infoGroupParent.GetComponent<CanvasGroup>(),0,0.2f).setEaseOutExpo().id;
        infoGroupParent.GetComponent<CanvasGroup>().interactable = false;
        infoGroupParent.GetComponent<CanvasGroup>().blocksRaycasts = false;

        LeanTween.cancel(actionButton.transform.parent.gameObject);
        actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = false;
        LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(),0,0.4f).setEaseOutExpo();
        // With no listener, the faded button can't fire the previous topic's action.
        actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Re-reads the current topic's progress after an add or refund and moves the panel between its
    /// states; when the progress key is missing, val stays 0.
    /// </summary>
    void UpdateInfo () {
        //Updates the bar after buttings have been pressed
        int val = 0;
        int total = current.CostToUnlock;

        if (StorySave.GetPersistentExists(current.onCompleteUnlockKey + "_Progress")) {
            val = StorySave.GetPersistentValue(current.onCompleteUnlockKey + "_Progress");
        } 

        // Only locked topics are updated; an unlocked or completed topic keeps its panel as it is.
        if (infoUnlocked == false) {
            UpdateBarProgress(val, total);
            // Fewer than 25 mementos left means another add can't be paid for, so the action
            // button fades out and loses its handler.
            if (StorySave.GetPersistentValue("Mementos") < 25) {
                
                LeanTween.cancel(actionButton.transform.parent.gameObject);
                actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = false;
                LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 0, 0.4f).setEaseOutExpo();
                actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
            } 
            // Example: cost 100, progress 75, 40 mementos; one add leaves 15 mementos and 100
            // progress, so the check above hides the button and this branch unlocks the topic and
            // sets Play up again.
            if (val >= total) {
                //Unlocked!

                //Move Bar Off

                LeanTween.cancel(infoBarParent.gameObject);
                LeanTween.alphaCanvas(infoBarParent, 0, 0.5f);
                LeanTween.cancel(infoCompleteGroup.gameObject);
                LeanTween.alphaCanvas(infoCompleteGroup, 1, 0.5f);

                infoBarParent.interactable = false;
                infoBarParent.blocksRaycasts = false;

                infoCompleteGroup.interactable = false;
                infoCompleteGroup.blocksRaycasts = false;

                infoOrirginalCost.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = total.ToString();

                // Progress is replaced by -2, so the mementos paid in are no longer a refundable
                // count once the topic unlocks.
                if (StorySave.GetPersistentExists(current.onCompleteUnlockKey + "_Progress")) {
                    StorySave.SetPersistent(current.onCompleteUnlockKey + "_Progress", -2); //-2 = Unlocked
                } 
                // Saves the slot straight away so the unlock is written to the save even if the
                // menu is left without any further action.
                StorySave.SaveSlot(StorySave.slot);

                infoUnlocked = true;

                infoCompleteGroup.gameObject.SetActive(true);
                    infoCompleteGroup.transform.GetChild(0).gameObject.SetActive(true);
                    infoCompleteGroup.transform.GetChild(1).gameObject.SetActive(false);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_UNLOCKED", infoCompleteGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>(), false);

                LeanTween.cancel(actionButton.transform.parent.gameObject);
                actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = false;
                LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 0, 0.4f).setEaseOutExpo();

                GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_PLAY", actionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
                actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
                actionButton.GetComponent<Button>().onClick.AddListener(StartInterlude);

                 // The unlock event fires after the save and the panel change, once the state is
                 // in place.
                 EventManager.TriggerEvent("interludeUnlock");

                //Bring the play button back once the unlock has shown
                LeanTween.delayedCall(actionButton.transform.parent.gameObject, 3, () => {
                    // After three seconds the Play button fades back in; this delayed call is
                    // bound to the button parent, so a later LeanTween.cancel on that object also
                    // drops it.
                    LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                    actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = true;
                });

            } else {
                //Not Unlocked Yet...

                if (StorySave.GetPersistentValue(current.onCompleteUnlockKey + "_Progress") >= 0) {
                    // Still locked: the add button is brought back whenever at least 25 mementos
                    // remain, for example after a refund.
                    if (StorySave.GetPersistentValue("Mementos") >= 25) {
                        LeanTween.cancel(actionButton.transform.parent.gameObject);
                        actionButton.transform.parent.GetComponent<CanvasGroup>().interactable = true;
                        LeanTween.alphaCanvas(actionButton.transform.parent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                        GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_ADD", actionButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
                        actionButton.GetComponent<Button>().onClick.RemoveAllListeners();
                        actionButton.GetComponent<Button>().onClick.AddListener(AddMementos);
                    }
                }
            }
        }
    
    }

    //Updates the number at the top
    private void UpdateMementosCount (bool animate) {
        // The start of the animation is parsed from the displayed label with en-US rules, so the
        // label has to hold a plain integer.
        int cur = int.Parse(mementosCount.text, new CultureInfo("en-US"));
        int target = 0;
        if (StorySave.GetPersistentExists("Mementos")) {
            target = StorySave.GetPersistentValue("Mementos");
        } 

        // Animated updates count from the shown value to the stored one over 0.5 seconds, rounding
        // each frame's value to a whole number.
        if (animate) {
            LeanTween.value(mementosCount.gameObject, cur, target, 0.5f).setOnUpdate(
                delegate (float val) {
                    mementosCount.text = Mathf.RoundToInt(val).ToString();
                }
            ).setEaseOutExpo();
        } else {
            mementosCount.text = target.ToString(); 
        }

        // Raised on every update, animated or not, including the first one when the menu opens.
        EventManager.TriggerEvent("MementosChange");
    }

    /// <summary>
    /// Animates the progress bar and its "n/total" label toward newVal and shows the refund button
    /// only while there is something to refund.
    /// </summary>
    void UpdateBarProgress (int newVal, int totalVal) {
        int fullSize = 1185;
        // Multiplying by 100 and then dividing by 100 leaves the plain ratio; with a totalVal of 0
        // the float division gives infinity or NaN instead of throwing.
        float res = ((float)newVal / (float)totalVal) * 100;
        res /= 100;

        float target = fullSize * res;

        LeanTween.cancel(infoBarParent.transform.GetChild(0).gameObject);
        // The bar is sized through its right offset: full width 1185 minus the filled width, so 0
        // progress leaves 1185 (empty) and 75 of 100 gives 1185 minus 888.75, which is 296.25.
        LeanTween.value(infoBarParent.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), fullSize-target, 1f).setOnUpdate(
            delegate (float val) {
                infoBarParent.transform.GetChild(0).GetComponent<RectTransform>().SetRight(val);
            }
        ).setEaseOutExpo();

        LeanTween.cancel(infoBarParent.transform.GetChild(0).GetChild(1).gameObject);
        LeanTween.alphaCanvas(infoBarParent.transform.GetChild(0).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        int current;
        // The count animates from whatever number is before the slash; TryParse leaves 0 when the
        // text can't be parsed.
        int.TryParse((infoBarParent.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text.Split('/')[0]), out current);

        LeanTween.value(infoBarParent.transform.GetChild(0).GetChild(1).GetChild(0).gameObject, current, newVal, 1).setOnUpdate(
            delegate (float val) {
                infoBarParent.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt(val).ToString() + "/" + totalVal.ToString();
            }
        ).setEaseOutExpo();

        //Color
        if (res > 0.5f) {
            // Above half full, the label turns black and pivots on its right edge; at half or
            // below it is white and pivots on its left.
            infoBarParent.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            infoBarParent.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
            infoBarParent.transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(1,0.5f);
        } else {
            infoBarParent.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
            infoBarParent.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.white;
            infoBarParent.transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().pivot = new Vector2(0,0.5f);
        }

        // Any positive progress shows the refund button wired to RefundMementos; zero progress
        // hides it and removes its handler.
        if (newVal > 0) {
            

            //Show refund button
            infoRefundButton.SetActive(true);
            LeanTween.cancel(infoRefundButton);
            LeanTween.alphaCanvas(infoRefundButton.GetComponent<CanvasGroup>(), 1,0.5f).setEaseOutExpo();
            infoRefundButton.GetComponent<CanvasGroup>().interactable = true;
            infoRefundButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
            infoRefundButton.transform.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
            infoRefundButton.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(RefundMementos);

        } else {

            //Hide refund button
            LeanTween.cancel(infoRefundButton);
            LeanTween.alphaCanvas(infoRefundButton.GetComponent<CanvasGroup>(), 0,0.5f).setEaseOutExpo();
            infoRefundButton.GetComponent<CanvasGroup>().interactable = false;
            infoRefundButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
            infoRefundButton.transform.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        }

    }

    /// <summary>
    /// True while the info panel is on screen; ShowInfo uses it to choose between a swap and a
    /// direct show.
    /// </summary>
    bool shown;
    /// <summary>
    /// True when the current topic's progress is -2 or -3, which keeps UpdateInfo from drawing the
    /// bar for it.
    /// </summary>
    bool infoUnlocked;

    /// <summary>
    /// Id of the pending swap call or of the hide fade, or -1 if none has been started.
    /// </summary>
    int infoSwap = -1;
    /// <summary>
    /// True between the swap fade-out and the second ShowInfo call.
    /// </summary>
    bool swappingInfo;

    #region Button Functions

    /// <summary>
    /// Spends 25 mementos on the current topic, then animates the counter and lets UpdateInfo
    /// decide whether the topic has unlocked.
    /// </summary>
    void AddMementos () {
        //Add mementos amount to target progress, 25 mementos should be taken away
        int mem = StorySave.GetPersistentValue("Mementos");
        if (mem < 25) {
            return;
        }

        // The balance is written back only if the Mementos entry exists; Open creates it, so it is
        // present while the menu is in use.
        mem -= 25;
        if (StorySave.GetPersistentExists("Mementos")) {
            StorySave.SetPersistent("Mementos", mem);
        }

        // Progress rises by exactly 25 per press, so a cost that is not a multiple of 25 is passed
        // on the last press rather than met exactly.
        if (StorySave.GetPersistentExists(current.onCompleteUnlockKey + "_Progress")) {
            int val = StorySave.GetPersistentValue(current.onCompleteUnlockKey + "_Progress");
            val += 25;
            StorySave.SetPersistent(current.onCompleteUnlockKey + "_Progress", val);
        } 

        UpdateMementosCount (true);
        UpdateInfo();

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Focus_Mementos");
    }

    /// <summary>
    /// Returns every memento paid into the current topic to the balance and sets its progress back
    /// to 0; the sound plays whether or not a refund happened.
    /// </summary>
    void RefundMementos () {
        //Takes all mementos contributed to the target progress and gives them back. Shouldn't fire if there's no progress
        int mem = StorySave.GetPersistentValue("Mementos");
        if (StorySave.GetPersistentExists(current.onCompleteUnlockKey + "_Progress")) {
            int val = StorySave.GetPersistentValue(current.onCompleteUnlockKey + "_Progress");

            // Only positive progress is refunded, so an unlocked (-2) or completed (-3) topic is
            // never turned back into mementos.
            if (val > 0) {
                mem += val;
                if (StorySave.GetPersistentExists("Mementos")) {
                    StorySave.SetPersistent("Mementos", mem);
                } 
                // Example: 15 mementos held and 75 in progress become 90 held and 0 in progress,
                // after which UpdateInfo hides the refund button through UpdateBarProgress.
                StorySave.SetPersistent(current.onCompleteUnlockKey + "_Progress", 0);
                UpdateMementosCount (true);
                UpdateInfo();
            } else {
                Debug.Log("Tried to refund an interlude info that doesn't have any mementos contributed to it.");
            }
        }

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Refund_Mementos");
    }

    /// <summary>
    /// Closes the menu before handing the selected topic to the master, so the menu is already
    /// fading out while the interlude begins.
    /// </summary>
    void StartInterlude () {
        Close_Menu();
        // Passes current, which ShowInfo set when the topic was selected.
        master.Start_Interlude_Topic(current);

        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Decision_Select_Play");
    }

    #endregion
}

}
