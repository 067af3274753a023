/*
 * Runs a hero's ability as five stages in a fixed order: onActivate, onTargeting, onCast, onFinish
 * and onDeactivate. Each stage is a list of method calls, and each call is dispatched by
 * reflection to one of the MonoBehaviours in systems. Progress is held in heroStep (the stage) and
 * processingStep (the next index in that stage's list), so a run can pause and resume. A called
 * method pauses the run by setting wait (heroWait, sendNotice, showPassiveNotice), and
 * continue_Hero resumes it from the saved position. When the last stage completes or the hero is
 * stopped, backToSystem clears the busy flag and raises heroDoneEvent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static NotificationMaster;

public class HeroProcessing : MonoBehaviour
{
    public PlayerList_Reference players;
    public HeroList_Reference heros;
    /// <summary>
    /// process_Hero_Method_List uses each method_Call's id as an index into this list, and the
    /// entry at that index is the object the method is invoked on.
    /// </summary>
    public List<MonoBehaviour> systems;
    /// <summary>
    /// startHero sets this from heros.value[id]. After clearHero sets it to null, the next
    /// core_Hero call logs an error and ends the run through backToSystem.
    /// </summary>
    HeroData currentHero;
    public Int_Reference currentHeroID;

    /// <summary>
    /// heroStep runs from 0 to 4, one value per stage. processingStep is the index in the current
    /// stage's list where the next call starts.
    /// </summary>
    public int heroStep;
    public int processingStep;
    /// <summary>
    /// While wait is true, every stage check in core_Hero fails, so the call returns and keeps
    /// heroStep and processingStep unchanged.
    /// </summary>
    public bool wait;

    /// <summary>
    /// process_Hero_Method_List sets done only when it reaches the end of a list. core_Hero reads
    /// it, resets it and advances the stage.
    /// </summary>
    public bool done;
    public bool gameOver;
    public bool stopHero;

    /// <summary>
    /// Only backToSystem and the gameOver branch of startHero clear this flag, so a hero that stays
    /// paused keeps later starts retrying.
    /// </summary>
    bool isProcessingHero;

    public static HeroProcessing me;

    public EventInstance heroDoneEvent;

    public IntList_Reference lightActiveHeros;
    public New_SOLTERIO_WebData continueWebPoint;

    /// <summary>
    /// These four references are written by sendNotice and showPassiveNotice with the most recent
    /// light or dark hero and its encoded variation.
    /// </summary>
    public Int_Reference lastDarkHero;
    public Int_Reference LastLightHero;

    public Int_Reference lastDarkHeroVariation;
    public Int_Reference LastLightHeroVariation;

    // Start is called before the first frame update
    public void Start()
    {
        // me is a static field, so other objects that read it before Start runs get null.
        me = this;
    }

    public void startHero(int id)
    {
        if (!gameOver)
        {
            // A start request that arrives while another hero is busy pushes a notification and
            // retries every 0.1 seconds. Each retry checks gameOver again.
            if (isProcessingHero)
            {
                Debug.LogError("Trying to start a Hero while another Hero is already running, delaying.");
                NotificationMaster.instance.NewNotificationAsync(new notification(66, NotificationMaster.NotificationType.push, 1f, () => { return; }, () => { return; }));
                LeanTween.delayedCall(gameObject, 0.1f, () =>
                {
                    startHero(id);
                });
                return;
            }
            // The flag is set before core_Hero runs, so a startHero call made by a stage method is
            // deferred instead of replacing the running hero.
            isProcessingHero = true;

            stopHero = false;
            done = false;
            wait = false;

            // Both counters are reset so the new hero begins at the first entry of onActivate.
            heroStep = 0;
            processingStep = 0;
            // The id must be a valid index into heros.value.
            currentHeroID.value = id;

            currentHero = heros.value[id];

            core_Hero();

        }
        else
        {
            isProcessingHero = false;
            Debug.LogWarning("Trying to start a Hero after the game has already ended.");
        }
    }
    public void continue_Hero()
    {

        if (!gameOver)
        {
            Debug.Log("Continue Hero: " + ((MainMenuHeroScoll.Heroes)currentHeroID.value).ToString() + " hero step: " + heroStep.ToString() + " sub step: " + processingStep.ToString());
            // wait is cleared so the stage checks pass again. heroStep and processingStep are
            // kept, so the paused list resumes at the method after the one that set wait.
            wait = false;
            core_Hero();
        }

    }
    // start hero
    // run through stages
    public void core_Hero()
    {

        if (!gameOver)
        {


            if (currentHero == null)
            {
                Debug.LogError("hero was a null?");
                backToSystem();
                return;
            }
            // This guard reads currentHeroID, not currentHero, so a -1 written there after
            // startHero also ends the run.
            if (currentHeroID.value == -1)
            {
                Debug.LogError("core hero called with ID of -1!");
                backToSystem();
                return;
            }

            if (stopHero)
            {
                Debug.LogError("The current hero has stopped.");
                backToSystem();
                return;
            }

            // on activate
            if (currentHero.onActivate.Count > 0 && !wait && heroStep == 0)
            {
                process_Hero_Method_List(currentHero.onActivate);

                if (done)
                {
                    processingStep = 0;
                    done = false;

                    heroStep = 1;
                }
                else if (stopHero)
                {
                    backToSystem();
                    return;
                }
            }
            else if (currentHero.onActivate.Count == 0 && !wait && heroStep == 0)
            {
                processingStep = 0;
                done = false;

                heroStep = 1;
            }


            // on targeting
            if (currentHero.onTargeting.Count > 0 && !wait && heroStep == 1)
            {
                process_Hero_Method_List(currentHero.onTargeting);

                if (done)
                {
                    processingStep = 0;
                    done = false;

                    heroStep = 2;
                }
                else if (stopHero)
                {
                    backToSystem();
                    return;
                }
            }
            else if (currentHero.onTargeting.Count == 0 && !wait && heroStep == 1)
            {
                processingStep = 0;
                done = false;

                heroStep = 2;
            }


            // on cast
            if (currentHero.onCast.Count > 0 && !wait && heroStep == 2)
            {
                process_Hero_Method_List(currentHero.onCast);

                if (done)
                {
                    processingStep = 0;
                    done = false;

                    heroStep = 3;
                }
                else if (stopHero)
                {
                    backToSystem();
                    return;
                }
            }
            else if (currentHero.onCast.Count == 0 && !wait && heroStep == 2)
            {
                processingStep = 0;
                done = false;

                heroStep = 3;
            }


            // on finish
            if (currentHero.onFinish.Count > 0 && !wait && heroStep == 3)
            {
                process_Hero_Method_List(currentHero.onFinish);

                if (done)
                {
                    processingStep = 0;
                    done = false;

                    heroStep = 4;
                }
                else if (stopHero)
                {
                    backToSystem();
                    return;
                }
            }
            else if (currentHero.onFinish.Count == 0 && !wait && heroStep == 3)
            {
                processingStep = 0;
                done = false;

                heroStep = 4;
            }


            // The final stage calls backToSystem instead of advancing, so heroStep stays at 4.
            if (currentHero.onDeactivate.Count > 0 && !wait && heroStep == 4)
            {
                process_Hero_Method_List(currentHero.onDeactivate);

                if (done)
                {
                    processingStep = 0;
                    done = false;

                    backToSystem();
                    return;

                }
                else if (stopHero)
                {
                    backToSystem();
                    return;
                }
            }
            else if (currentHero.onDeactivate.Count == 0 && !wait && heroStep == 4)
            {
                processingStep = 0;
                done = false;

                backToSystem();
            }




        }
    }

    public void process_Hero_Method_List(List<method_Call> methods)
    {
        // Starting the loop at processingStep is what lets a resumed list skip the methods that
        // already ran.
        for (int i = processingStep; i < methods.Count; i++)
        {
            Debug.Log("Processing Step: " + processingStep.ToString() + "/" + (methods.Count - 1).ToString());

            var thisType = systems[methods[i].id].GetType();
            var paras = methods[i].parameters.ToArray();


            // The overload is chosen by the runtime types of the stored parameters. For example,
            // an int picks showPassiveNotice(int), and an Int_Data picks the Int_Data version.
            var types = paras
                .Select(p => p.GetType())
                .ToArray();

            var method = thisType.GetMethod(methods[i].methodName, types);

            object system = systems[methods[i].id];
            // The step is advanced before the invoke, so a method that sets wait is not run again
            // on resume.
            processingStep = i + 1;



            var returnVal = method.Invoke(system, paras);
            // Return values are not used beyond this log.
            if (returnVal != null)
            {
                Debug.LogWarning("Invoked hero processing method step not null: " + returnVal.ToString());
            }

            // break if hero has been stopped
            if (stopHero)
            {
                return;
            }
            // break out if need to wait for user input continue
            if (wait)
            {
                Debug.LogError("Wait set yes next method will be: " + processingStep.ToString());
                return;
            }
        }
        Debug.Log("Methods finished processing: H Step: " + heroStep.ToString() + " P Step: " + processingStep.ToString());
        done = true;


    }




    /// <summary>
    /// This is the only place the run reports completion. It fires for normal completion, a stop, a
    /// null hero and an id of -1 alike.
    /// </summary>
    public void backToSystem()
    {
        Debug.LogError("Hero Processing Back to system called");
        isProcessingHero = false;
        heroDoneEvent.value.Invoke();
    }

    // wait call, waits until continue has been called to carry on queue
    public void heroWait()
    {
        wait = true;
    }

    public void sendContinue()
    {
        Debug.LogWarning("Send Continue Received");

        // sendContinue does not call continue_Hero itself. It only writes 1 to
        // continueWebPoint.data.
        continueWebPoint.data = 1;
    }

    // send delayed continue (to give time for the UI)
    public IEnumerator sendDelayedContinue()
    {
        // The fixed 2.5-second delay gives the UI time before the continue is sent.
        yield return new WaitForSeconds(2.5f);
        sendContinue();
    }

    public IEnumerator sendDelayedContinue(float time)
    {
        yield return new WaitForSeconds(time);
        sendContinue();
    }

    public void testDrawCards(string count)
    {
        Debug.Log("test draw: " + count);
    }

    // wait for game clicking method
    public void testWaitForClick()
    {
        Debug.Log("Testing wait function");
        wait = true;
    }


    public void sendNotice(Int_Data heroID)
    {
        // Each step looks up the menu again through UI_Trial_Manager.me. If the mat or the hero
        // card is missing, the method returns before it sets wait.
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>() == null)
        {
            Debug.LogError("Ability popup can't find mat UI");
            return;
        }

        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Hero((MainMenuHeroScoll.Heroes)heroID.runtimeValue) == null)
        {
            Debug.LogError("Ability popup can't find hero card on Mat");
            return;
        }

        // The listener resumes the paused hero when the ability notice raises eventDone.
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice).GetComponent<UI_Trial_Ability>().eventDone.AddListener(() =>
        {
            Debug.Log("ability continue");
            continue_Hero();
        });


        UI_Mat_Card card = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Hero((MainMenuHeroScoll.Heroes)heroID.runtimeValue);
        // The variation is encoded by side. A light hero gets 2v+1 and a dark hero gets 2v+2, so a
        // variationID of 3 becomes 7 for light or 8 for dark; light values are odd and dark values
        // are even.
        int variation = card.variationID;

        // check if mat hero is light or dark variation;
        if (lightActiveHeros.value.Contains(heroID.runtimeValue))
        {
            variation = (variation * 2) + 1;
            LastLightHero.value = heroID.runtimeValue;
            LastLightHeroVariation.value = variation;

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice).GetComponent<UI_Trial_Ability>().Display_Ability(UI_Trial_Ability.AbilityType.hero_god, (MainMenuHeroScoll.Heroes)heroID.runtimeValue, variation.ToString(), card.summonPlayer.name, card.summonPlayer.id);
        }
        else
        {
            variation = (variation * 2) + 2;
            lastDarkHero.value = heroID.runtimeValue;
            lastDarkHeroVariation.value = variation;

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice).GetComponent<UI_Trial_Ability>().Display_Ability(UI_Trial_Ability.AbilityType.hero_devil, (MainMenuHeroScoll.Heroes)heroID.runtimeValue, variation.ToString(), card.summonPlayer.name, card.summonPlayer.id);
        }





        // Setting wait makes process_Hero_Method_List return right after this method, and the
        // popup's event later resumes the run.
        wait = true;
    }

    public void showPassiveNotice(Int_Data heroID)
    {
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>() == null)
        {
            Debug.LogError("Ability popup can't find mat UI");
            return;
        }

        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Hero((MainMenuHeroScoll.Heroes)heroID.runtimeValue) == null)
        {
            Debug.LogError("Ability popup can't find hero card on Mat");
            return;
        }

        // Old listeners are cleared before the new one is added so a single popupDone triggers
        // only one continue_Hero. The listener also removes itself after it fires.
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Passive_Notice).GetComponent<UI_Trial_Passive_Notice>().popupDone.RemoveAllListeners();

        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Passive_Notice).GetComponent<UI_Trial_Passive_Notice>().popupDone.AddListener(() =>
        {
            Debug.Log("passive ability continue");
            continue_Hero();
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Passive_Notice).GetComponent<UI_Trial_Passive_Notice>().popupDone.RemoveAllListeners();

        });

        // The same light (2v+1) and dark (2v+2) encoding as sendNotice is applied below.
        int variation = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().Get_Hero((MainMenuHeroScoll.Heroes)heroID.runtimeValue).variationID;

        // check if mat hero is light or dark variation;
        if (lightActiveHeros.value.Contains(heroID.runtimeValue))
        {
            variation = (variation * 2) + 1;
            LastLightHero.value = heroID.runtimeValue;
            LastLightHeroVariation.value = variation;

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Passive_Notice).GetComponent<UI_Trial_Passive_Notice>().Show_Popup(true, (MainMenuHeroScoll.Heroes)heroID.runtimeValue, variation);
        }
        else
        {
            variation = (variation * 2) + 2;
            lastDarkHero.value = heroID.runtimeValue;
            lastDarkHeroVariation.value = variation;

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Passive_Notice).GetComponent<UI_Trial_Passive_Notice>().Show_Popup(false, (MainMenuHeroScoll.Heroes)heroID.runtimeValue, variation);
        }

        // wait is set here as in sendNotice, so the stage pauses until popupDone fires.
        wait = true;
    }

    public void showPassiveNotice(int heroID)
    {
        // The int is wrapped in an Int_Data so both overloads share one body, since a reflected
        // call may supply either type.
        Int_Data id = ScriptableObject.CreateInstance<Int_Data>();
        id.runtimeValue = heroID;
        showPassiveNotice(id);

    }

    public void clearHero()
    {
        // clearHero only nulls the hero. It does not end the run itself; the next core_Hero call
        // does that through its null check.
        currentHero = null;
    }
}
