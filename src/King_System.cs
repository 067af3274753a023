/*
 * Chooses a king player for one side by weighted random draw and shares the choice through a
 * synced web-data point. Start gives every player who is connected at that moment a turn count of
 * 1 in playerKingTurns. getKing keeps the connected players of the wanted side, chosen by the dark
 * flag, and getKingFromLists draws one with weight 1/count, then raises the winner's count so they
 * are less likely next time. The sync methods call heroWait first and run the draw only when
 * amIhost is 1, writing syncKingId.data. updateKing copies that value into kingId and resumes hero
 * processing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class King_System : MonoBehaviour
{
    public PlayerList_Reference players;
    public IntList_Reference darkHeros;
    public IntList_Reference lightHeros;
    public Int_Reference amIhost;
    public Int_Reference kingId;
    public New_SOLTERIO_WebData syncKingId;

    /// <summary>
    /// Set in Start to the instance that started last, so other scripts can reach it without a
    /// reference.
    /// </summary>
    public static King_System me;

    /* Logic for choosing a King
    * Priority based system
    * Each Player has a Mult for king priority that increments from 1
    * Each time they are chosen as the king
    * Priority is determined by the reciprical of the Mult value.
    */
    public Dictionary<int, int> playerKingTurns = new Dictionary<int, int>();

    void Start()
    {
        me = this;

        foreach (PlayerInfo info in players.value)
        {
            if (!info.disconected)
            {
                // Ids are parsed with a fixed en-US culture. getKing later reads
                // playerKingTurns[id] with the indexer, so every player it selects must have been
                // given an entry here; Add also throws if two players share an id.
                playerKingTurns.Add(int.Parse(info.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")), 1);
            }
        }
    }


    public void syncKing(Int_Data heroId)
    {
        HeroProcessing.me.heroWait();
        // Clients other than the host do no draw and wait for syncKingId to change.
        if (amIhost.value == 1)
        {
            syncKingId.data = getKing(heroId.runtimeValue);
        }
    }

    public void syncKing(int heroId)
    {
        HeroProcessing.me.heroWait();
        if (amIhost.value == 1)
        {
            syncKingId.data = getKing(heroId);
        }
    }

    /// <summary>
    /// Same as syncKing, except the host waits one second after heroWait before drawing.
    /// </summary>
    public IEnumerator delayedSyncKing(Int_Data heroId)
    {
        HeroProcessing.me.heroWait();
        yield return new WaitForSeconds(1);
        if (amIhost.value == 1)
        {
            syncKingId.data = getKing(heroId.runtimeValue);
        }
    }

    /// <summary>
    /// side false draws from dark-flagged players and true from the others, matching getKing(bool).
    /// </summary>
    public IEnumerator delayedSyncKing(bool side)
    {
        HeroProcessing.me.heroWait();
        yield return new WaitForSeconds(1);
        if (amIhost.value == 1)
        {
            syncKingId.data = getKing(side);
        }
    }

    public void updateKing()
    {
        Debug.Log("Updateing King");
        // The cast assumes the synced data holds a boxed int, as written by the sync methods.
        kingId.value = (int)syncKingId.data;
        HeroProcessing.me.continue_Hero();
    }

    public int getKing(int hero)
    {
        // A hero in darkHeros draws from dark-flagged players; any other hero id draws from the
        // non-dark players.
        if (darkHeros.value.Contains(hero))
        {
            List<int> playerIds = new List<int>();
            List<int> playerWeights = new List<int>();
            foreach (PlayerInfo info in players.value)
            {
                int id = int.Parse(info.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                if (info._Dark_DO_NOT_USE && !info.disconected)
                {
                    playerIds.Add(id);
                    playerWeights.Add(playerKingTurns[id]);
                }
            }

            return getKingFromLists(playerWeights, playerIds);
        }
        else
        {
            List<int> playerIds = new List<int>();
            List<int> playerWeights = new List<int>();
            foreach (PlayerInfo info in players.value)
            {
                int id = int.Parse(info.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                if (!info._Dark_DO_NOT_USE && !info.disconected)
                {
                    playerIds.Add(id);
                    playerWeights.Add(playerKingTurns[id]);
                }
            }

            return getKingFromLists(playerWeights, playerIds);
        }
    }
    public int getKing(bool side)
    {
        if (!side)
        {
            List<int> playerIds = new List<int>();
            List<int> playerWeights = new List<int>();
            foreach (PlayerInfo info in players.value)
            {
                int id = int.Parse(info.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                if (info._Dark_DO_NOT_USE && !info.disconected)
                {
                    playerIds.Add(id);
                    playerWeights.Add(playerKingTurns[id]);
                }
            }

            return getKingFromLists(playerWeights, playerIds);
        }
        else
        {
            List<int> playerIds = new List<int>();
            List<int> playerWeights = new List<int>();
            foreach (PlayerInfo info in players.value)
            {
                int id = int.Parse(info.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                if (!info._Dark_DO_NOT_USE && !info.disconected)
                {
                    playerIds.Add(id);
                    playerWeights.Add(playerKingTurns[id]);
                }
            }

            return getKingFromLists(playerWeights, playerIds);
        }
    }


    /// <summary>
    /// Each weight w counts as 1/w. With weights [1, 2] the total is 1.5; a roll below 1 leaves the
    /// first id after subtracting 1 (a 2/3 chance), and otherwise the second id wins after its 0.5
    /// is subtracted. With empty lists the loop never runs and -1 is returned.
    /// </summary>
    public int getKingFromLists(List<int> playerWeights, List<int> values)
    {
        int king = -1;

        float totalWeights = 0;
        foreach (int weight in playerWeights)
        {
            float fWeight = (float)weight;
            totalWeights += 1 / fWeight;
        }
        float randomNumber = UnityEngine.Random.Range(0, totalWeights);
        foreach (int value in values)
        {
            randomNumber -= 1f / playerWeights[values.IndexOf(value)];
            if (randomNumber < 0)
            {
                king = value;
                // Raising the count from 1 to 2 halves this player's share in later draws.
                playerKingTurns[king] = playerKingTurns[king] + 1;
                break;
            }
        }

        return king;
    }
}
