/*
 * Runs named countdowns whose lengths come from a definition list. A timer finishes only after
 * every listed player has reported its end. Start_Timer starts two coroutines per key: TimeCounter
 * lowers timeLeft once per second, and Countdown fires one second after the nominal time and
 * reports the end for the local player and, on the host, for each bot, through the web data point.
 * recivedTimerEnd collects those reports and, once their count matches the waiting-player count,
 * removes the timer and invokes its action. The on-screen timer follows only the key last started
 * or increased with display on.
 */
using System.Net.Sockets;
using System.Collections;
using System;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Globalization;

public class Trial_Timer_System : MonoBehaviour
{
    //timer name, timer time
    public Dictionary<string, countdownData> timers = new Dictionary<string, countdownData>();
    /// <summary>
    /// Holds the key currently shown on the timer UI. Stop_Timer clears the display only for this
    /// key.
    /// </summary>
    private string currentKey;
    [SerializeField] private Timer_Definition definitionList;

    public static Trial_Timer_System me;
    public New_SOLTERIO_WebData timerWebPoint;
    public Int_Reference myId;

    public void Start()
    {
        me = this;

    }

    private void Update()
    {
        
    }

    public void Start_Timer(string key, UnityAction action, bool stopPrevious, bool displayNewTime, List<int> players)
    {
        //First check that no other timers are waiting.
        if (timers == null)
        {
            timers = new Dictionary<string, countdownData>();
        }

        // false leaves the display alone, since the new timer may replace it.
        if (stopPrevious)
        {
            Stop_All_Timers(false);
        }

        //Stop timer with same key name.
        if (timers.ContainsKey(key))
        {
            // Stopping any existing timer with the same key first keeps timers.Add below from
            // throwing on a duplicate key.
            Stop_Timer(key);
        }

        //Declare a timer.
        int time = GetTimeFromData(key);
        if (time == -1)
        {
            Debug.LogError("Time for key not defined in definitionList. Key:" + key);
            return;
        }

        //Setup new timer.
        countdownData newTimer = new countdownData();
        // Countdown waits one second longer than time, so the end report goes out after
        // TimeCounter reaches 0. Example: time 30 gives timeLeft 29 down to 0 and an end report at
        // 31 s.
        newTimer.countdown = StartCoroutine(Countdown(time + 1, key, action));
        newTimer.timeCounter = StartCoroutine(TimeCounter(time, key));
        newTimer.timeLeft = time;
        newTimer.action = action;
        newTimer.waitForPlayers = new List<int>();
        // The player IDs are copied, so later changes to the caller's list do not alter this
        // timer. playersDone starts empty.
        newTimer.waitForPlayers.AddRange(players);
        newTimer.playersDone = new List<int>();
        newTimer.done = false;
        timers.Add(key, newTimer);

        if (displayNewTime)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Timer).GetComponent<UI_Trial_Timer>().Start_Timer(time);
            currentKey = key;
        }
    }

    public void Stop_Timer(string key)
    {
        if (timers.ContainsKey(key))
        {
            // Both coroutines are stopped before removal, so neither one later writes to or
            // reports for a removed key.
            StopCoroutine(timers[key].countdown);
            StopCoroutine(timers[key].timeCounter);
            timers.Remove(key);
        }
        // This sits outside the ContainsKey check, so the display stops even when the timer has
        // already finished.
        if (currentKey == key)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Timer).GetComponent<UI_Trial_Timer>().Stop_Timer();
        }
    }

    public void Stop_All_Timers(bool clearDisplay)
    {
        if (clearDisplay)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Timer).GetComponent<UI_Trial_Timer>().Stop_Timer();
        }

        foreach (var item in timers)
        {
            StopCoroutine(item.Value.countdown);
            StopCoroutine(item.Value.timeCounter);
        }
        timers.Clear();
    }

    //Increases the remaining time for the timer that is still running. It wont go past the cap.
    //Returns false if the timer has already ended or does not exist. And wont increase the time.
    public bool Increase_Timer(string key, string increaseKey, bool displayNewTime, int TimeCap)
    {
        if (timers.ContainsKey(key))
        {
            int increase = GetTimeFromData(increaseKey);
            if (increase == -1)
            {
                Debug.Log("Tried to increase time but the increaseKey doesn't exist. Key:" + increaseKey);
                return false;
            }

            StopCoroutine(timers[key].countdown);
            StopCoroutine(timers[key].timeCounter);

            // Example: timeLeft 10, increase 15 and TimeCap 20 give 25, which is capped to 20, and
            // both coroutines restart from 20.
            int newTime = timers[key].timeLeft + increase;
            if (newTime > TimeCap)
            {
                newTime = TimeCap;
            }

            //Setup new timer.
            countdownData newTimer = new countdownData();
            newTimer.countdown = StartCoroutine(Countdown(newTime + 1, key, timers[key].action));
            newTimer.timeCounter = StartCoroutine(TimeCounter(newTime, key));
            newTimer.timeLeft = newTime;
            // Reports received before the increase are discarded, so every waiting player must
            // report again.
            newTimer.playersDone = new List<int>();
            newTimer.waitForPlayers = new List<int>();
            newTimer.waitForPlayers.AddRange(timers[key].waitForPlayers);
            newTimer.action = timers[key].action;
            newTimer.done = false;
            // countdownData is a struct, so the dictionary entry is replaced as a whole.
            timers[key] = newTimer;

            if (displayNewTime)
            {
                UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Timer).GetComponent<UI_Trial_Timer>().Start_Timer(newTime);
                currentKey = key;
            }
            return true;
        }
        else
        {
            Debug.Log("This timer is not currently active. Key:" + key);
            return false;
        }
    }


    public void sendTimerEnd(string key, int id)
    {
        // The message format is key|id; for example, key "K" and id 3 become "K|3".
        // recivedTimerEnd splits on the same separator.
        string output = "";
        output += key;
        output += "|";
        output += id.ToString();

        timerWebPoint.data = output;
    }

    public void recivedTimerEnd()
    {
        string dataRecived = ((string)timerWebPoint.data);
        string[] dataSplit = dataRecived.Split('|');

        Debug.Log("got: " + dataSplit[1] + " key: " + dataSplit[0]);
        // IDs are parsed with the en-US culture, so digits are read the same way whatever the
        // device locale.
        int intRecived = int.Parse(dataSplit[1], new CultureInfo("en-US"));
        int myIdInt = myId.value;



        if(timers.ContainsKey(dataSplit[0]))
        {
            timers[dataSplit[0]].playersDone.Add(int.Parse(dataSplit[1], new CultureInfo("en-US")));
            Debug.Log("Done count: " + timers[dataSplit[0]].playersDone.Count);
            Debug.Log("PlayerCount count: " + timers[dataSplit[0]].waitForPlayers.Count);
           

            // The timer is removed before its action runs, so the action can start a new timer
            // under the same key.
            if (timers[dataSplit[0]].playersDone.Count == timers[dataSplit[0]].waitForPlayers.Count)
            {
                UnityAction doneAction = timers[dataSplit[0]].action;
                timers.Remove(dataSplit[0]);
                doneAction.Invoke();
            }
        }

        else
        {
            Debug.Log("Key no there");
        }


    }

    private IEnumerator Countdown(int time, string key, UnityAction action)
    {
        yield return new WaitForSecondsRealtime(time);

        sendTimerEnd(key, myId.value);

        // Only the host reports for bot players, parsing each bot's string id as an integer.
        if(Deck_System.me.isHost.value == 1)
        {
            foreach (var user in Deck_System.me.players.value)
            {
                if(user.bot == true)
                {
                    sendTimerEnd(key, int.Parse(user.id, new CultureInfo("en-US")));
                }
            } 
        }
    }

    private IEnumerator TimeCounter(int time, string key)
    {
        while (time > 0)
        {
            yield return new WaitForSecondsRealtime(1.0f);
            // The struct is copied out, changed and stored back, because a field of a struct held
            // in a dictionary cannot be assigned in place.
            countdownData temp = timers[key];
            temp.timeLeft = --time;
            timers[key] = temp;
        }
    }

    public int GetTimeFromData(string key)
    {
        // Scans the whole list, so when several definitions share a key, the last one wins.
        // Returns -1 when none match.
        int time = -1;
        foreach (var item in definitionList.definitions)
        {
            if (item.key == key)
            {
                time = item.time;
            }
        }
        return time;
    }

    public int GetRunningTime(string key)
    {
        if(timers.ContainsKey(key))
        {
            return timers[key].timeLeft;
        }
        else
        {
            Debug.LogWarning("Trying to get the running time for a timer that is no currently active.");
            // Returns 999 for a key with no active timer.
            return 999;
        }
    }

    /// <summary>
    /// Per-timer state. As a value type, any copy taken from the dictionary must be written back;
    /// the two lists are references, so copies share them.
    /// </summary>
    public struct countdownData
    {
        public Coroutine countdown;
        public Coroutine timeCounter;
        public int timeLeft;
        public UnityAction action;
        public List<int> waitForPlayers;
        public List<int> playersDone;
        public bool done;
    }
}
