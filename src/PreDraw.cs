/*
 * Runs the pre-draw stage, state 9, by counting events: eventCount is how many events are
 * registered and eventDone is how many have finished. Update calls preDrawEnd on every frame while
 * State is 9 and the stage is either inactive or has all its events finished. setAmicus registers
 * a PreDrawEvent that queues hero 18 for the post-hero stage. AmicusAbility opens a player-pick
 * menu, and only on the king's client.
 */
using Coffee.UIExtensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UI_Trial_Distribute_Cards_Button;

public class PreDraw : MonoBehaviour
{
    public int eventCount = 0;
    public int eventDone = 0;
    public UnityEvent PreDrawEvent;
    public UnityEvent PreDrawDone;
    public bool preDrawActive;
    public Int_Reference myID;
    public Int_Reference kingId;
    public PlayerList_Reference players;
    public Int_Reference State;
    public New_SOLTERIO_WebData eventDonePoint;
    public static PreDraw me;
    public bool AmicusActivated = false;
    public void Start()
    {
        me = this;
    }
    private void Update()
    {
        if (State.value == 9)
        {
            if (!preDrawActive)
            {
                preDrawEnd();
            }
            else if (eventDone >= eventCount)
            {
                // eventDone goes back to 0 while eventCount is kept, so a later stage waits for
                // the same number of events again.
                eventDone = 0;
                preDrawEnd();
            }
        }

    }
    public void preDrawStageStart()
    {
        // preDrawActive is set only when events exist; with none, Update ends the stage on its
        // first check.
        if(eventCount > 0)
        {
            preDrawActive = true;
        }
        Debug.Log("starting Pre Draw");

        PreDrawEvent.Invoke();
    }

    public void preDrawEnd()
    {
        Debug.Log("starting Pre Done");
        PreDrawDone.Invoke();
    }

    /// <summary>
    /// The first call adds one pending event; each call replaces every PreDrawEvent listener, so only the
    /// last registered action runs.
    /// </summary>
    public void setAmicus()
    {

        Debug.LogError("Amicus Passive set to on");
        if (!AmicusActivated)
        {
            eventCount++;
        }
        AmicusActivated = true;
        //Sets an action to happen when this hero is activated.
        //This adds Amicus's ability to the hero queue.
        PreDrawEvent.RemoveAllListeners();
        PreDrawEvent.AddListener(delegate {
            Post_Hero.me.AddPostHero(18);
            eventDone++;
        });
    }
    public void AmicusAbility(int side)
    {

        Debug.Log("starting Amicus for: " + side);
        // Only the king's client opens the pick menu; every other client only logs.
        if (myID.value == kingId.value)
        {
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
            List<PlayerInfo> playersOnSide = new List<PlayerInfo>();
            // side 1 lists the connected dark-flagged players; any other value lists the connected
            // non-dark players.
            if (side == 1)
            {
                foreach (PlayerInfo info in players.value)
                {
                    if (info._Dark_DO_NOT_USE && !info.disconected)
                    {
                        playersOnSide.Add(info);
                    }
                }
            }
            else
            {
                foreach (PlayerInfo info in players.value)
                {
                    if (!info._Dark_DO_NOT_USE && !info.disconected)
                    {
                        playersOnSide.Add(info);
                    }
                }
            }

            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent<UI_Trial_Pick>().Show_Menu(playersOnSide, "Pick a player to draw an extra card", 1, highlightType.energy, selectionFunction.select, () => {
                UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick);
                // Closing the menu publishes 1 on eventDonePoint; the callback for a picked id
                // only logs it.
                eventDonePoint.data = 1;
            },
            (id) => {
                Debug.Log("picked: "+id);
            });
        }
        else
        {
            Debug.Log("I am not the king");
        }
    }
}
