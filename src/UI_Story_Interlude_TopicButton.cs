/*
 * Shows one interlude topic button whose look follows a saved unlock state and the saved
 * "Mementos" count, both read through story.StorySave. Init stores the threshold, key and click
 * callback, works out the state, subscribes to "MementosChange" and "TopicToggle", and wires the
 * Button. RefreshMementos shows at most one of children 2–4 and sets yellowHighlight. Highlight
 * and UnHighlight then recolour children 0–4 from that flag. A click runs the callback and
 * broadcasts "TopicToggle" so the other buttons drop their toggle. It then marks this button
 * toggled and shows child 5, and while toggled UnHighlight leaves its colours alone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;

public class UI_Story_Interlude_TopicButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// Target the saved unlock state is compared with; a state at or above it counts as complete.
    /// </summary>
    private int unlockValue;
    /// <summary>
    /// Persistent key holding this topic's unlock state.
    /// </summary>
    private string unlockKey;
    /// <summary>
    /// May be null; DoOnClick invokes it with a null check.
    /// </summary>
    private UnityAction onClickAction;

    //Reference persistent data
    private int currentMementos = 0;

    //Input
    private bool selected;

    //Toggled
    private bool toggled;

    //Display a yellow highlight when enough mementos are available - used to display complete as well
    private bool yellowHighlight;
    public void Init(int unlockValue, string unlockKey, UnityAction onClickAction)
    {
        //Get Data
        this.unlockValue = unlockValue;
        // Must be stored before RefreshMementos runs, since that method reads it as the persistent
        // key.
        this.unlockKey = unlockKey;
        this.onClickAction = onClickAction;

        //Do Mementos
        RefreshMementos();

        //Lisent to events
        EventManager.StartListening("MementosChange", RefreshMementos);

        EventManager.StartListening("TopicToggle", CheckToggle);

        //Default false init
        UnHighlight();

        //Button
        this.GetComponent<Button>().onClick.AddListener(OnClick);
    }



    /// <summary>
    /// Re-run on every "MementosChange" broadcast, so the arrows and highlight track the current
    /// save values.
    /// </summary>
    private void RefreshMementos()
    {
        int unlockState = 0;
        if (story.StorySave.GetPersistentExists("Mementos"))
        {
            // If "Mementos" is absent, currentMementos keeps its earlier value, which starts at 0.
            currentMementos = story.StorySave.GetPersistentValue("Mementos");
        }

        //Disable Arrows
        transform.GetChild(2).gameObject.SetActive(false);
        // All three indicators are hidden first so that at most one stays visible: child 4 when
        // blocked, child 3 when complete, child 2 when incomplete.
        transform.GetChild(3).gameObject.SetActive(false);
        transform.GetChild(4).gameObject.SetActive(false);

        /*
         * -3 - Blocked
         * -2 - Complete
         * Other - Story Intersection Unlock-Values
         * 
         */

        //If unlock Val of null, skip
        if (story.StorySave.GetPersistentExists(unlockKey))
        {
            // unlockState is only read inside this branch, so its default of 0 never reaches the
            // comparisons.
            unlockState = story.StorySave.GetPersistentValue(unlockKey);

            //If -3 blocked
            if (unlockState == -3)
            {
                //Set all to false
                yellowHighlight = false;
                transform.GetChild(4).gameObject.SetActive(true);
            }
            //Complete Topic Highlight / Arrow
            else if (unlockState == -2 || unlockState >= unlockValue)
            {
                yellowHighlight = true;
                // Example: unlockValue 5 with a saved state of 5 or more, or exactly -2, takes
                // this branch.
                transform.GetChild(3).gameObject.SetActive(true);
            }
            //Incomplete
            else
            {
                yellowHighlight = false;

                //Calculate minimum to display highlight
                int mementosRequired = unlockValue - unlockState;

                if (currentMementos >= mementosRequired)
                {
                    yellowHighlight = true;
                }

                transform.GetChild(2).gameObject.SetActive(true);
            }
        }
        else
        {
            // With the key missing, no indicator is shown and yellowHighlight keeps whatever value
            // it had before.
            Debug.LogWarning("Interlude topic displayed but persistent key is not present in the save slot. " + unlockKey);
        }

        //Toggle highlight to override backgrounds 
        if (selected)
        {
            // Colours are reapplied here because yellowHighlight may have just changed.
            Highlight();
        }
        else
        {
            // UnHighlight returns early while toggled, so a toggled button keeps its highlighted
            // colours through a refresh.
            UnHighlight();
        }


    }


    //Input
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Pointer hover and navigation selection set the same flag, which CheckToggle reads to
        // decide whether to keep the toggle.
        selected = true;
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        selected = false;
        UnHighlight();
    }

    //Canvan selectable system
    public void OnSelect(BaseEventData eventData)
    {
        selected = true;
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        selected = false;
        UnHighlight();
    }



    //Highlight
    private void Highlight()
    {
        //Set Highlight colour
        var gold = "#E9C668";
        // Highlight does not check toggled, so it can run at any time.
        Color goldColor;
        ColorUtility.TryParseHtmlString(gold, out goldColor);

        transform.GetChild(0).GetComponent<Image>().color = goldColor;
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;

        transform.GetChild(3).GetComponent<Image>().color = Color.black;
        transform.GetChild(4).GetComponent<Image>().color = Color.black;
        // Child 4 stays at half alpha and child 3 at full alpha regardless of yellowHighlight.
        transform.GetChild(4).GetComponent<CanvasGroup>().alpha = 0.5f;
        transform.GetChild(3).GetComponent<CanvasGroup>().alpha = 1f;

        // Only child 2's alpha depends on the flag: full when enough mementos are held or the
        // topic is complete, half otherwise.
        if (yellowHighlight)
        {
            transform.GetChild(2).GetComponent<Image>().color = Color.black;
            transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 1f;
        }
        else
        {
            transform.GetChild(2).GetComponent<Image>().color = Color.black;
            transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
        }

    }

    private void UnHighlight()
    {
        // This guard keeps the clicked topic highlighted after the pointer leaves or selection
        // moves.
        if (toggled)
        {
            return;
        }

        //Set Highlight colour
        var gold = "#E9C668";
        Color goldColor;
        ColorUtility.TryParseHtmlString(gold, out goldColor);

        transform.GetChild(0).GetComponent<Image>().color = Color.black;
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.white;

        // With the flag on, children 2 and 3 take goldColor at full alpha; otherwise all three
        // indicators are white at half alpha.
        if (yellowHighlight)
        {
            transform.GetChild(2).GetComponent<Image>().color = goldColor;
            transform.GetChild(3).GetComponent<Image>().color = goldColor;
            transform.GetChild(4).GetComponent<Image>().color = Color.white;
            transform.GetChild(4).GetComponent<CanvasGroup>().alpha = 0.5f;
            transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 1f;
            transform.GetChild(3).GetComponent<CanvasGroup>().alpha = 1f;
        }
        else
        {
            transform.GetChild(2).GetComponent<Image>().color = Color.white;
            transform.GetChild(3).GetComponent<Image>().color = Color.white;
            transform.GetChild(4).GetComponent<Image>().color = Color.white;
            transform.GetChild(4).GetComponent<CanvasGroup>().alpha = 0.5f;
            transform.GetChild(2).GetComponent<CanvasGroup>().alpha = 0.5f;
            transform.GetChild(3).GetComponent<CanvasGroup>().alpha = 0.5f;
        }
    }

    //Toggle Hi/lighting
    private void CheckToggle()
    {
        // Every subscribed button runs this on each broadcast; only a button that is not currently
        // selected drops its toggle, hides child 5 and restores its resting colours.
        if (!selected)
        {
            toggled = false;
            transform.GetChild(5).gameObject.SetActive(false);
            UnHighlight();
        }
    }

    //Behaviour
    private void OnClick()
    {
        // DoOnClick is public and can also be called directly, which skips this sound.
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_ProfileIcon_Select_Play", 0, -1);
        DoOnClick();
    }

    public void DoOnClick()
    {
        //Run the delegate
        onClickAction?.Invoke();

        //Broadcast
        EventManager.TriggerEvent("TopicToggle");
        // Set after the broadcast, so even if this button's own CheckToggle cleared it, it ends up
        // toggled.
        toggled = true;
        //Enable Toggle Highlight 
        transform.GetChild(5).gameObject.SetActive(true);
        // Highlighted without going through UnHighlight's toggled guard.
        Highlight();

    }


    //Stop listening to events
    private void OnDestroy()
    {
        // Both handlers are removed so the EventManager does not call into a destroyed object.
        EventManager.StopListening("MementosChange", RefreshMementos);
        EventManager.StopListening("TopicToggle", CheckToggle);
    }
}
