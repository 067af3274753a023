/*
 * Polls the server for player and game counts on a timer and stores the reply in shared integer
 * data. Update sends a request packet when its countdown drops below zero; ParseStats, given the
 * reply text, fills the five references that Start looked up by key, so Start has to run first.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GameStats : MonoBehaviour
{
    /// <summary>
    /// Seconds between requests; at 10, one packet goes out about every ten seconds.
    /// </summary>
    public float STAT_UPDATE_FREQUENCY = 10;
    public float timeSinceLastUpdate;
    Int_Reference numLoggedInPlayers;
    Int_Reference standardGames;
    Int_Reference takeoverGames;
    Int_Reference openStandardGames;
    Int_Reference openTakeoverGames;

    private void Start()
    {
        numLoggedInPlayers = System_Scriptable_Data_Library.instance.Get_Int("numLoggedInPlayers");                   // Just forward declration
        standardGames = System_Scriptable_Data_Library.instance.Get_Int("standardGames");                             // Just forward declration
        takeoverGames = System_Scriptable_Data_Library.instance.Get_Int("takeoverGames");                             // Just forward declration
        openStandardGames = System_Scriptable_Data_Library.instance.Get_Int("openStandardGames");                     // Just forward declration
        openTakeoverGames = System_Scriptable_Data_Library.instance.Get_Int("openTakeoverGames");                     // Just forward declration
    }

    private void Update()
    {
        timeSinceLastUpdate -= Time.deltaTime;
        if (timeSinceLastUpdate < 0.0f)                                             // Checks if the time is up, not if there's no time left, makes more clear
        {
            timeSinceLastUpdate = STAT_UPDATE_FREQUENCY;
            PacketMaker.me.makePacket(PacketType.GetNumberOfOnlinePlayers, "");     // Starts the packet machine
        }
    }

    public void ParseStats(System.Object o)
    {
        // Needs at least five '|'-separated fields, e.g. "12|3|1|0|2"; fewer fields throw on
        // indexing and extra ones are ignored.
        string[] splits = o.ToString().Split('|');
        // Values go straight into each reference's data whatever UseConstant says, and an invalid
        // field leaves 0 there.
        int.TryParse(splits[0], out numLoggedInPlayers.data.runtimeValue);
        int.TryParse(splits[1], out standardGames.data.runtimeValue);
        int.TryParse(splits[2], out takeoverGames.data.runtimeValue);
        int.TryParse(splits[3], out openStandardGames.data.runtimeValue);
        int.TryParse(splits[4], out openTakeoverGames.data.runtimeValue);
    }


}
