using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Turns match stats into a payout multiplier, experience into levels and level-up credits, and
/// rating into rank steps and rank labels.
/// </summary>
public class System_Rewards : MonoBehaviour
{
    PlayerSaveObj playerSave;
    public static System_Rewards me;
    // Start is called before the first frame update
    void Start()
    {
        // The last instance to run Start becomes the static reference.
        me = this;
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
    }
    //returns a multiplier based on the number of rounds per trial, the number of trials one won, and the amount of energy that was used throughout the game by the player
    public static float Get_Match_Reward_Scale(int rounds, int trialsPassed, int energyUsed, bool takeoverWon)
    {
        // Every punishment below multiplies this value, so several can stack before the final
        // clamp.
        float toReturn = 1;
        bool isPunishList = false;
        if (rounds <= 2)
        {
            isPunishList = true;
            toReturn *= 0.3f;
        }
        else if (rounds <= 3)
        {
            isPunishList = true;
            toReturn *= 0.5f;
        }
        if (trialsPassed <= 1)
        {
            isPunishList = true;
            toReturn *= 0.3f;
        }
        else if (trialsPassed <= 2)
        {
            isPunishList = true;
            toReturn *= 0.5f;
        }
        if (energyUsed <= 1)
        {
            isPunishList = true;
            toReturn *= 0.3f;
        }
        else if (energyUsed <= 2)
        {
            isPunishList = true;
            toReturn *= 0.5f;
        }
        // Integer division: with 12 rounds, 12 / 6 = 2, so only 0 or 1 trials passed triggers
        // this.
        if (rounds / 6 > trialsPassed) // if trial wins is less than 1/6 of rounds played, then its auto red
        {
            isPunishList = true;
            toReturn *= 0.2f;
        }
        // Bonus scaling is used only when no punishment applied, and it replaces the product above
        // rather than multiplying it.
        if (!isPunishList)
        {
            float roundScale = 1;
            float trialsPassedScale = 1;
            float energyScale = 1;
            if (rounds >= 6) //more than 5 rounds in a trial is acceptable
            {
                if (rounds <= 9)
                {
                    roundScale = Mathf.Clamp(rounds * 0.167f, 1, 1.5f);
                }
                else
                {
                    roundScale = Mathf.Clamp(rounds * 0.15f, 1.5f, 3f);
                }
            }
            if (trialsPassed >= 5) //more than 4 trials, is acceptable
            {
                if (trialsPassed <= 8)
                {
                    trialsPassedScale = Mathf.Clamp(trialsPassed * 0.188f, 1, 1.5f);
                }
                else
                {
                    trialsPassedScale = Mathf.Clamp(trialsPassed * 0.167f, 1.5f, 3f);
                }
            }
            if (energyUsed >= 4) // more than 3 energy used is good
            {
                if (energyUsed <= 9)
                {
                    energyScale = Mathf.Clamp(energyUsed * 0.167f, 1, 1.5f);
                }
                else
                {
                    energyScale = Mathf.Clamp(energyUsed * 0.2f, 1.5f, 3);
                }
            }
            // Example: 9 rounds, 6 trials and 5 energy give 1.5, 1.128 and 1, so (1.5 + 1.128 + 1)
            // / 3 = 1.209.
            toReturn = (roundScale + trialsPassedScale + energyScale) / 3;
        }
        // Keeps the result in 0 to 3 whichever path produced it.
        return Mathf.Clamp(toReturn, 0, 3);
    }
    //NOT USED RIGHT NOW//
    List<int> calculateRewards(float scale, int level, bool takeover)
    {
        List<int> toReturn = new List<int>();
        // Both values scale linearly from their base; credits are capped at 60 and energy at 90.
        int credits = Mathf.RoundToInt(22f * scale); // calculates how many credits were awarded
        credits = Mathf.Clamp(credits, 0 , 60);
        toReturn.Add(credits);
        int energy = Mathf.RoundToInt(32f * scale);
        energy = Mathf.Clamp(energy, 0, 90);
        toReturn.Add(energy);
        if(!takeover)
        {

            // The experience share is only added when not a takeover, so the list has 2 or 3
            // entries.
            toReturn.Add(Mathf.RoundToInt(GetAverageEXP(level) * Mathf.Clamp(scale, 0f, 2f))); //calculates how much XP is awarded
        }

        return toReturn;
    }
    // calculates the level of a player based on how much total exp the player has.
    public static int Get_Level(float expTotal)
    {
        Debug.Log(expTotal + "EXP");
        int levelToReturn = 0;
        float expThreashold = Get_Exp_Level(0);
        // Returns the first level whose cumulative threshold is at least expTotal, so expTotal 45
        // or less gives 0 and 50 gives 1.
        while (expThreashold < expTotal)
        {
            levelToReturn++;
            expThreashold = Get_Exp_Level(levelToReturn);
        }
        return levelToReturn;
    }

    //returns the percentage of exp and the max level of a player.
    public static float Get_Level_Percentage(float expTotal)
    {
        int startingLevel = Get_Level(expTotal);

        // Example: 50 exp is level 1, so (50 - 45) / (103 - 45) = 5 / 58.
        int currentExp = Mathf.RoundToInt(expTotal - Get_Exp_Level(startingLevel - 1)); //exp since the last level you hit
        int levelRange = Mathf.RoundToInt(Get_Exp_Level(startingLevel ) - Get_Exp_Level(startingLevel - 1)); //exp to next level

        return ((float)currentExp / (float)levelRange);
    }

    //calculates the total EXP needed to reach a level.
    public static float Get_Exp_Level(int level)
    {
        // Each level adds (level + 1)^2 + 54 to the previous total: level 0 is 45, level 1 is 103,
        // and level 2 is 166.
        if (level < 0)
        {
            return 0f;
        }
        else if (level == 0)
        {
            return 45f;
        }
        else
        {
            // Recursion depth equals the level.
            return Mathf.Pow((float)(level + 1), 2f) + Get_Exp_Level(level - 1) + 54f;
        }
    }

    public static float GetAverageEXP(int currentLevel)
    {
        return 35f + currentLevel * 1.2f;
    }
    //returns a level string based on a user's level
    public string Get_Level_String(float level)
    {
        string toReturn = "";
        CheckPlayerSave();
        if (playerSave.GetLocale() == 0) //this is based on the locale
        {
            toReturn = toReturn + "Level";
        }
        else
        {
            toReturn = toReturn + "Level";
        }
        // Shown levels are one higher than stored ones.
        level++; // because 0 is level one
        toReturn = toReturn + " " + level;
        return toReturn;
    }
    //calculates how many free credits one would receive for leveling up.
    public static int Get_Level_Reward(int level)
    {
        float toReturn;
        if (level < 25)
        {
            toReturn = 100f + (Mathf.Pow((float)level, 2f)) * 1.1f;
        }
        else if (level < 41)
        {
            // Example: level 30 gives 400 + 900 / 4 = 625, which is already a multiple of 25.
            toReturn = 400f + (Mathf.Pow((float)level, 2f)) / 4f;
        }
        else if (level < 49)
        {
            toReturn = 400f + (Mathf.Pow((float)level, 2f)) / 4.2f;
        }
        else if (level < 56)
        {
            toReturn = 400f + (Mathf.Pow((float)level, 2f)) / 5f;
        }
        else if (level == 99)
        {
            toReturn = 400f + (Mathf.Pow((float)level, 2f)) / 1.38f;
        }
        else
        {
            toReturn = 400f + (Mathf.Pow((float)level, 2f)) / 6f;
        }
        // Rounds to the nearest multiple of 25, with a remainder of 13 or more rounding up.
        // Example: level 10 gives 210, which becomes 200.
        if (toReturn % 25f >= 13f)
        {
            toReturn = toReturn + (25f - (toReturn % 25f));
        }
        else
        {
            toReturn = toReturn - (toReturn % 25f);
        }
        return Mathf.RoundToInt(toReturn);
    }
    //returns the rank of a player based on their elo. ranks are cominbations of a letter and plus/minus, a, b, c, d, + signs denote the letter being one below the next current letter
    public static float GetRank(int elo)
    {
        // Starts one step below rank 1. Ranks step by 0.125 below 2, by 0.5 below 10, then by 1.
        float rank = 0.875f;
        float minusrank;
        float currentElo = 0;
        // Advances while the next step's rating is still below elo, so an elo of 0 or less returns
        // 0.875. Example: elo 1 returns 1, because rank 1.125 needs 85.
        while (currentElo < elo)
        {
            if (rank < 2f)
            {
                minusrank = 0.125f;
            }
            else if (rank < 10f)
            {
                minusrank = 0.5f;
            }
            else
            {
                minusrank = 1f;
            }
            currentElo = GetEloRank(rank + minusrank);
            if (currentElo < elo)
            {
                rank = rank + minusrank;
            }
        }
        return rank;
    }

    /// <summary>
    /// Uses the same step sizes as GetRank, so the two must change together.
    /// </summary>
    public float GetNextRank(int elo)
    {
        float currentRank = GetRank(elo);
        float minusrank = 0; 
        if (currentRank < 2f)
        {
            minusrank = 0.125f;
        }
        else if (currentRank < 10f)
        {
            minusrank = 0.5f;
        }
        else
        {
            minusrank = 1f;
        }
        return currentRank + minusrank;
    }

    //returns the Elo of a particular rank.
    public static int GetEloRank(float rank)
    {
        // Rating is log10(rank) * 1660, so rank 1 is 0 and rank 2 is 500.
        return Mathf.RoundToInt(Mathf.Log(rank, 10f) * 3320f / 2f);
    }
    //returns the elo percentage a user has in their current.
    public float Get_Rank_Percentage(int EloTotal)
    {
        float rank = GetRank(EloTotal);
        int rankFloor = GetEloRank(rank);
        float minusrank;
        if (rank < 2f)
        {
            minusrank = 0.125f;
        }
        else if (rank < 10f)
        {
            minusrank = 0.5f;
        }
        else
        {
            minusrank = 1f;
        }
        int rankRoof = GetEloRank(rank + minusrank);
        rankRoof = rankRoof - rankFloor;
        // The share of the current step already covered: (elo - floor) / (next - floor).
        rankFloor = EloTotal - rankFloor;
        float toReturn = ((float)rankFloor / (float)rankRoof);
        Debug.Log("Rank percentage: " + toReturn + " floor " + rankFloor + " " + rankRoof);
        return toReturn;
    }
    //returns a rank string
    public string Get_Rank_String(float rank, bool yellow = false)
    {
        string toReturn = "";
        CheckPlayerSave();
        bool showMinus = false;
        bool showPlus = false;
        bool showPlusPlus = false;
        if (playerSave.GetLocale() == 0)
        {
            toReturn = toReturn + "Rank";
        }
        else
        {
            toReturn = toReturn + "Rank";
        }
        // Exact float comparison matches here because every step of 0.125, 0.5 and 1 from 0.875 is
        // exactly representable.
        if (rank == 1f)
        {
            toReturn = toReturn + " E";
        }
        else if(rank == 1.125f)
        {
            toReturn = toReturn + " E";
            showMinus = true;
        }
        else if (rank == 1.25f)
        {
            toReturn = toReturn + " E";
            showPlus = true;
        }
        else if (rank == 1.375f)
        {
            toReturn = toReturn + " E";
            showPlusPlus = true;
        }
        else if (rank == 1.5f)
        {
            toReturn = toReturn + " D";
        }
        else if (rank == 1.625f)
        {
            toReturn = toReturn + " D";
            showMinus = true;
        }
        else if (rank == 1.75f)
        {
            toReturn = toReturn + " D";
            showPlus = true;
        }
        else if (rank == 1.875f)
        {
            toReturn = toReturn + " D";
            showPlusPlus = true;
        }
        else if (rank == 2f)
        {
            toReturn = toReturn + " C";
        }
        else if (rank == 2.5f)
        {
            toReturn = toReturn + " C";
            showMinus = true;
        }
        else if (rank == 3f)
        {
            toReturn = toReturn + " C";
            showPlus = true;
        }
        else if (rank == 3.5f)
        {
            toReturn = toReturn + " C";
            showPlusPlus = true;
        }
        else if (rank == 4f)
        {
            toReturn = toReturn + " B";
        }
        else if (rank == 4.5f)
        {
            toReturn = toReturn + " B";
            showMinus = true;
        }
        else if (rank == 5f)
        {
            toReturn = toReturn + " B";
            showPlus = true;
        }
        else if (rank == 5.5f)
        {
            toReturn = toReturn + " B";
            showPlusPlus = true;
        }
        else if (rank == 6f)
        {
            toReturn = toReturn + " A";
        }
        else if (rank == 6.5f)
        {
            toReturn = toReturn + " A";
            showMinus = true;
        }
        else if (rank == 7f)
        {
            toReturn = toReturn + " A";
            showPlus = true;
        }
        else if (rank == 7.5f)
        {
            toReturn = toReturn + " A";
            showPlusPlus = true;
        }
        else if (rank == 8f)
        {
            toReturn = toReturn + " S";
        }
        else if (rank == 8.5f)
        {
            toReturn = toReturn + " S";
            showMinus = true;
        }
        else if (rank == 9f)
        {
            toReturn = toReturn + " S";
            showPlus = true;
        }
        else if (rank == 9.5f)
        {
            toReturn = toReturn + " S";
            showPlusPlus = true;
        }
        else if (rank == 10f)
        {
            toReturn = toReturn + " SS";
        }
        else if (rank == 11f)
        {
            toReturn = toReturn + " SS";
            showMinus = true;
        }
        else if (rank == 12f)
        {
            toReturn = toReturn + " SS";
            showPlus = true;
        }
        else if (rank == 13f)
        {
            toReturn = toReturn + " SS";
            showPlusPlus = true;
        }
        else if (rank == 14f)
        {
            toReturn = toReturn + " SSS";
        }
        // Sprite numbers are indices into the TextMeshPro sprite asset. Yellow uses 26 to 28 and
        // the other style uses 23 to 25.
        if (showMinus)
        {
            if (yellow)
            {
                toReturn = toReturn + " <sprite=26>"; // little plus sign
            }
            else
            {
                toReturn = toReturn + " <sprite=23>"; // little plus sign
            }
        }
        if (showPlus)
        {
            if (yellow)
            {
                toReturn = toReturn + " <sprite=27>"; //big plus sign
            }
            else
            {
                toReturn = toReturn + " <sprite=24>"; //big plus sign
            }
        }
        if (showPlusPlus)
        {
            if (yellow)
            {
                toReturn = toReturn + " <sprite=28>"; //diamond sign
            }
            else
            {
                toReturn = toReturn + " <sprite=25>"; //diamond sign
            }
        }
        // Past 14 only this suffix is added, with the number of whole steps above 14.
        if (rank > 14f)
        {
            if (yellow)
            {
                toReturn = toReturn + " SSS <sprite=28> " + (rank - 14f);
            }
            else
            {
                toReturn = toReturn + " SSS <sprite=25> " + (rank - 14f);
            }
        }
        return toReturn;
    }
    //checks player save to make sure the data is updated
    private void CheckPlayerSave()
    {
        // Fetched lazily in case a label is requested before Start has run.
        if (playerSave == null)
        {
            playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        }
    }
}
