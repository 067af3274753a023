/*
 * Holds the current player's game, energy and trial counts, plus per-hero and per-spell counts
 * split by standard and takeover mode, and pushes achievement progress to Steam. Start registers
 * the instance in the static me and sends a GetPlayerStats packet, and updateStats parses a
 * '$'-delimited string into the fields through me. UpdateAchievementStats walks the achievements
 * list, refreshing each title's menu progress and then its Steam stat or achievement, and stores
 * Steam stats once at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Steamworks;

public class PlayerStats : MonoBehaviour
{
    /// <summary>
    /// Set in Start; updateStats writes through this reference rather than through this, so it must
    /// be assigned before any stats string is parsed.
    /// </summary>
    public static PlayerStats me;
    public int takeOverGames, takeOverGamesWon, standardGames, standardGamesWon;
    public int takeOverEnergy, standardEnergy;
    public int standardTrials, standardTrialsWon, takeOverTrials, takeOverTrialsWon;

    /// <summary>
    /// Becomes true only after updateStats parses every section without throwing; nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool statsUpdated;

    
    // Complicated stats the current user has, recovered from the database
    public Dictionary<int, int> heroSummonedStandard = new Dictionary<int, int>();
    public Dictionary<int, int> heroSummonedTakeover = new Dictionary<int, int>();
    public Dictionary<int, int> spellsUsedStandard = new Dictionary<int, int>();
    public Dictionary<int, int> spellsUsedTakeover = new Dictionary<int, int>();
    public Dictionary<int, int> heroFlippedStandard = new Dictionary<int, int>();
    public Dictionary<int, int> heroFlippedTakeover = new Dictionary<int, int>();
    public Dictionary<int, int> heroUsedStandard = new Dictionary<int, int>();
    public Dictionary<int, int> heroUsedTakeover = new Dictionary<int, int>();

    public List<Title_Data> achievements;

    
    private void Start(){
        me = this;
        // Requests this player's stats with an empty payload, after me is assigned.
        PacketMaker.me.makePacket(PacketType.GetPlayerStats, "");
    }
    
    
    public void updateStats(string stats){
        Debug.Log("Stats: "+stats);
        // Sections are: 0 game counts, 1 heroes summoned, 2 spells used, 3 heroes used, 4 heroes
        // flipped, 5 energy, 6 trials. Fewer than seven sections throws IndexOutOfRangeException
        // partway, leaving earlier fields already overwritten.
        string[] statData = stats.Split('$');

        // Field 0 is skipped; fields 1 to 4 are takeover won, takeover played, standard won,
        // standard played, parsed with the en-US culture so results don't depend on the machine's
        // locale.
        string[] statLine = statData[0].Split('|');
        me.takeOverGamesWon = int.Parse(statLine[1], new System.Globalization.CultureInfo("en-US"));
        me.takeOverGames = int.Parse(statLine[2], new System.Globalization.CultureInfo("en-US"));
        me.standardGamesWon = int.Parse(statLine[3], new System.Globalization.CultureInfo("en-US"));
        me.standardGames = int.Parse(statLine[4], new System.Globalization.CultureInfo("en-US"));

        // Each entry is 'id,count,mode' separated by '|'; mode "0" goes to the standard map and
        // any other value to takeover, e.g. "7,3,0" sets spellsUsedStandard[7] = 3. Maps are
        // cleared first so each string replaces old data, and a repeated id within one mode makes
        // Add throw.
        me.spellsUsedStandard.Clear();
        me.spellsUsedTakeover.Clear();
        foreach(string spell in statData[2].Split('|')){
            // Skips empty pieces, such as the one a trailing '|' or an empty section leaves.
            if(!string.IsNullOrEmpty(spell)){
                string[] data = spell.Split(',');
                if(data[2] == "0"){
                    me.spellsUsedStandard.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }else{
                    me.spellsUsedTakeover.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }
            }
        }

        me.heroSummonedStandard.Clear();
        me.heroSummonedTakeover.Clear();
        foreach(string hero in statData[1].Split('|')){
            if(!string.IsNullOrEmpty(hero)){
                string[] data = hero.Split(',');
                if(data[2] == "0"){
                    me.heroSummonedStandard.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }else{
                    me.heroSummonedTakeover.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }
            }
        }

        me.heroUsedStandard.Clear();
        me.heroUsedTakeover.Clear();
        foreach(string hero in statData[3].Split('|')){
            if(!string.IsNullOrEmpty(hero)){
                string[] data = hero.Split(',');
                if(data[2] == "0"){
                    me.heroUsedStandard.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }else{
                    me.heroUsedTakeover.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }
            }
        }

        me.heroFlippedStandard.Clear();
        me.heroFlippedTakeover.Clear();
        foreach(string hero in statData[4].Split('|')){
            if(!string.IsNullOrEmpty(hero)){
                string[] data = hero.Split(',');
                if(data[2] == "0"){
                    me.heroFlippedStandard.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }else{
                    me.heroFlippedTakeover.Add(int.Parse(data[0], new System.Globalization.CultureInfo("en-US")), int.Parse(data[1], new System.Globalization.CultureInfo("en-US")));
                }
            }
        }

        string[] energy = statData[5].Split('|');
        // Energy lists standard first and then takeover, so index 1 is takeover.
        me.takeOverEnergy = int.Parse(energy[1], new System.Globalization.CultureInfo("en-US"));
        me.standardEnergy = int.Parse(energy[0], new System.Globalization.CultureInfo("en-US"));

        string[] trials = statData[6].Split('|');
        // Each trial pair is 'won,total', standard first: "2,5|1,4" gives standardTrialsWon 2,
        // standardTrials 5, takeOverTrialsWon 1, takeOverTrials 4.
        me.standardTrialsWon = int.Parse(trials[0].Split(',')[0], new System.Globalization.CultureInfo("en-US"));
        me.standardTrials    = int.Parse(trials[0].Split(',')[1], new System.Globalization.CultureInfo("en-US"));
        me.takeOverTrialsWon = int.Parse(trials[1].Split(',')[0], new System.Globalization.CultureInfo("en-US"));
        me.takeOverTrials    = int.Parse(trials[1].Split(',')[1], new System.Globalization.CultureInfo("en-US"));

        me.statsUpdated = true;
    }

    public void UpdateAchievementStats()
    {
        // Each title's menu progress is refreshed before its Steam value is set.
        foreach (Title_Data achievement in achievements)
        {
            UI_Profile_Title_Menu.UpdateTitleProgress(achievement);
            UpdateAchievementProgress(achievement);
            
        }
        
        // Called once after the loop so all SetStat and SetAchievement changes are stored
        // together.
        SteamUserStats.StoreStats();
    }
    public void UpdateAchievementProgress(Title_Data t)
    {
        // An achievement already unlocked on Steam is left alone, so its stat is not rewritten
        // either.
        SteamUserStats.GetAchievement(t.achievementTitle, out bool unlocked);
            if (unlocked)
                return;
        // Unlocking needs progress at or above totalToUnlock and a non-empty achievement name;
        // e.g. 10 of 10 unlocks, while 3 of 10 falls through to SetStat with 3 when statTitle is
        // set.
        if(t.currentProgress >= t.totalToUnlock && t.achievementTitle != "")
        {
            SteamUserStats.SetAchievement(t.achievementTitle);
        }
        else if(t.statTitle != "")
        {
            SteamUserStats.SetStat(t.statTitle, t.currentProgress);
        }
        else
        {
            Debug.LogError("Stats/Achievements null for an achievement that is supposed to be tracked");
           
        }
    }


    public class Stat{
        private Dictionary<bool, Dictionary<int, int>> statistic;
    }
}
