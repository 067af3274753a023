/*
 * Tracks per-hero round cooldowns by integer hero ID, plus a second tier of "off" cooldowns split
 * into a light table and a dark table. Active cooldowns live in cooldownData and lose one round
 * per TickCooldown call. MoveToOffCooldown moves a hero's remaining count into the light or dark
 * table, and MoveFromOffCooldown moves it back. Off cooldowns lose one round per TickOffCooldowns
 * call, one side per call. Other code reaches the component through the static instance, so the
 * tables exist only after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trial_Cooldown_Manager : MonoBehaviour
{
    /// <summary>
    /// Points to the last component that ran Awake.
    /// </summary>
    public static Trial_Cooldown_Manager instance;
    /// <summary>
    /// Maps hero ID to remaining rounds. Being a key at all is what marks a hero as on cooldown,
    /// even with a value of 0.
    /// </summary>
    private Dictionary<int, int> cooldownData;
    /// <summary>
    /// Holds rounds carried over from cooldownData for heroes moved to the dark side; ticked when
    /// TickOffCooldowns gets false.
    /// </summary>
    private Dictionary<int, int> darkOffCooldownData;
    /// <summary>
    /// Holds rounds carried over for heroes moved to the light side; ticked when TickOffCooldowns
    /// gets true.
    /// </summary>
    private Dictionary<int, int> lightOffCooldownData;

    void Awake()
    {
        instance = this;
        cooldownData = new Dictionary<int, int>();
        darkOffCooldownData = new Dictionary<int, int>();
        lightOffCooldownData = new Dictionary<int, int>();
    }

    /*Set cooldowns for the heros*/
    public void SetCooldown(int heroID, int rounds)
    {
        if (cooldownData.ContainsKey(heroID))
        {
            cooldownData[heroID] = rounds;
        }
        else
        {
            cooldownData.Add(heroID, rounds);
        }

        // A negative value removes the entry at once, so SetCooldown(id, -1) clears a cooldown,
        // while SetCooldown(id, 0) keeps the hero on cooldown.
        if (cooldownData[heroID] < 0)
        {
            cooldownData.Remove(heroID);
        }
    }

    /*Gets the current cooldown for the hero*/
    public int GetCooldown(int heroID)
    {
        if (cooldownData.ContainsKey(heroID))
        {
            return cooldownData[heroID];
        }

        // A hero with no entry and a hero at 0 rounds both return 0, so use IsOnCooldown to tell
        // them apart.
        return 0;
    }

    /*Gets if the hero is on cooldown*/
    public bool IsOnCooldown(int heroID)
    {
        if (cooldownData.ContainsKey(heroID))
        {
            return true;
        }

        return false;
    }

    /*Remove the cooldown for the hero*/
    public bool RemoveCooldown(int heroID)
    {
        if (IsOnCooldown(heroID))
        {
            cooldownData.Remove(heroID);
            return true;
        }
        return false;
    }

    public void ToggleCooldown(int hero)
    {
        //Remove the hero
        if (IsOnCooldown(hero))
        {
            cooldownData.Remove(hero);
        }
        //Add the hero
        else
        {
            // Re-adding uses 0 rounds, so the hero stays on cooldown until the next TickCooldown
            // takes it below zero and removes it.
            cooldownData.Add(hero, 0);
        }
    }

    /*Called every player round, Reduce the cooldown for the hero*/
    public bool TickCooldown(int heroID)
    {
        if (cooldownData.ContainsKey(heroID))
        {
            // Example: after SetCooldown(5, 2), ticks give 1 (true), 0 (true), then -1, which
            // removes the entry and returns false. A hero therefore stays on cooldown for rounds +
            // 1 ticks.
            cooldownData[heroID] = cooldownData[heroID] - 1;
            if (cooldownData[heroID] < 0)
            {
                cooldownData.Remove(heroID);
                return false;
            }
            else { return true; }
        }

        return false;
    }

    /*Called every god round, Reduce all the off cooldowns*/
    public void TickOffCooldowns(bool godSide)
    {
        // The keys are copied into a list first, because the loop changes and removes dictionary
        // entries, which a live key enumeration does not allow.
        List<int> itemsToCheck = new List<int>();

        // true selects the light table and false selects the dark table.
        if (godSide)
        {
            itemsToCheck.AddRange(lightOffCooldownData.Keys);
        }
        else if (!godSide)
        {
            itemsToCheck.AddRange(darkOffCooldownData.Keys);
        }

        foreach (int hero in itemsToCheck)
        {
            // Each hero is looked up in light first, then dark. An entry whose count drops below 0
            // is removed, the same rule TickCooldown uses.
            if (lightOffCooldownData.ContainsKey(hero))
            {
                lightOffCooldownData[hero]--;
                if (lightOffCooldownData[hero] < 0)
                {
                    lightOffCooldownData.Remove(hero);
                }
            }
            else if (darkOffCooldownData.ContainsKey(hero))
            {
                darkOffCooldownData[hero]--;
                if (darkOffCooldownData[hero] < 0)
                {
                    darkOffCooldownData.Remove(hero);
                }
            }
        }
    }

    public int GetOffCooldown(int heroID)
    {
        if (lightOffCooldownData.ContainsKey(heroID))
        {
            return lightOffCooldownData[heroID];
        }

        if (darkOffCooldownData.ContainsKey(heroID))
        {
            return darkOffCooldownData[heroID];
        }

        // -1 means the hero is in neither off table.
        return -1;
    }

    /// <summary>
    /// Returns true only for the light table. false covers both the dark table and no entry, so
    /// check GetOffCooldown for -1 first to tell them apart.
    /// </summary>
    public bool GetOffSide(int heroID)
    {
        if (lightOffCooldownData.ContainsKey(heroID))
        {
            return true;
        }

        if (darkOffCooldownData.ContainsKey(heroID))
        {
            return false;
        }

        return false;
    }

    public void MoveToOffCooldown(int heroID, bool lightSide)
    {
        // Does nothing unless the hero is on active cooldown. Otherwise it copies the remaining
        // count across and removes the active entry at the end.
        if (cooldownData.ContainsKey(heroID))
        {
            // Adding to the chosen side also removes the hero from the other side. If the hero is
            // already on the chosen side, only the count is overwritten.
            if (!lightOffCooldownData.ContainsKey(heroID) & lightSide)
            {
                lightOffCooldownData.Add(heroID, cooldownData[heroID]);
                if (darkOffCooldownData.ContainsKey(heroID))
                {
                    darkOffCooldownData.Remove(heroID);
                }
            }
            else if (lightSide)
            {
                lightOffCooldownData[heroID] = cooldownData[heroID];
            }

            if (!darkOffCooldownData.ContainsKey(heroID) && !lightSide)
            {
                darkOffCooldownData.Add(heroID, cooldownData[heroID]);
                if (lightOffCooldownData.ContainsKey(heroID))
                {
                    lightOffCooldownData.Remove(heroID);
                }
            }
            else if (!lightSide)
            {
                darkOffCooldownData[heroID] = cooldownData[heroID];
            }
            cooldownData.Remove(heroID);
        }
    }

    public void MoveFromOffCooldown(int heroID)
    {
        // Light is checked before dark, so if a hero were in both tables, the dark count is the
        // one left in cooldownData. An existing active entry is overwritten by the carried count.
        if (lightOffCooldownData.ContainsKey(heroID))
        {
            if (!cooldownData.ContainsKey(heroID))
            {
                cooldownData.Add(heroID, lightOffCooldownData[heroID]);
            }
            else
            {
                cooldownData[heroID] = lightOffCooldownData[heroID];
            }
            lightOffCooldownData.Remove(heroID);
        }
        if (darkOffCooldownData.ContainsKey(heroID))
        {
            if (!cooldownData.ContainsKey(heroID))
            {
                cooldownData.Add(heroID, darkOffCooldownData[heroID]);
            }
            else
            {
                cooldownData[heroID] = darkOffCooldownData[heroID];
            }
            darkOffCooldownData.Remove(heroID);
        }
    }
}
