/*
 * Runs the end-of-match flow for a trial. start_Victroy hides the player panel and control bar,
 * opens the victory menu for the winning side's hero and resets the winner and hero values.
 * end_Room clears room state and sends a leave packet. The rematch methods track which player ids
 * want a rematch and mark them in the victory menu. ReadRewardsFromServer parses the server's
 * reward text into the shared earned values. The static me field points to the instance that last
 * ran Start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Victory_System : MonoBehaviour
{
    public PlayerList_Reference players;
    public Int_Reference lastDarkHero;
    public Int_Reference LastLightHero;
    public Int_Reference lastDarkHeroVariation;
    public Int_Reference LastLightHeroVariation;
    public Int_Reference sideThatWon;
    public Int_Reference amHost;
    public New_SOLTERIO_WebData openWebPoint;
    public RoomData_Reference roomData;
    public PacketMaker packetMaker;
    public IntList_Reference playersWantingRematch;

    public bool hasReceivedRewardsFromServer;
    public Int_Reference BonusCoinsEarned;
    public Int_Reference CoinsEarned;
    public Int_Reference ELOEarned;
    public Int_Reference EXPEarned;
    public Int_Reference PointsEarned;
    public StringList_Reference UnlocksEarned;
    public static Victory_System me;//will always hold the embedded victory script.

    void Start()
    {
        me = this;
    }

    public void start_Victroy()
    {

        // Opens the players menu if it is missing so it can be hidden just below. The second check
        // guards against it still being absent.
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players) == null)
        {
            UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players);
        }


        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players) != null)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().Hide_Players();
        }
        if (ControlBarRemaster.instance != null)
        {
            ControlBarRemaster.instance.HideBar();
        }
        UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory);

        int[] playerIds = new int[players.value.Count];
        bool[] teams = new bool[players.value.Count];

        for (int i = 0; i < players.value.Count; i++)
        {
            // Ids are parsed with en-US culture. A non-numeric id throws here and stops the method
            // before the leave listener is added and the menu is shown.
            playerIds[i] = int.Parse(players.value[i].id, CultureInfo.CreateSpecificCulture("en-US"));
            teams[i] = players.value[i]._Dark_DO_NOT_USE;
        }
 
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory).GetComponent<UI_Trial_Victory>().leaveEvent.AddListener(end_Room);
        // A value of 1 shows the light side's hero as winner; any other value, such as 0 or 2,
        // shows the dark side's.
        if (sideThatWon.value == 1)
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory).GetComponent<UI_Trial_Victory>().Show_Menu(true, (MainMenuHeroScoll.Heroes)LastLightHero.value, LastLightHeroVariation.value, players.value);
        }
        else
        {
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory).GetComponent<UI_Trial_Victory>().Show_Menu(false, (MainMenuHeroScoll.Heroes)lastDarkHero.value, lastDarkHeroVariation.value, players.value);
        }

        // Resets the winner and heroes for the next match; the hero variations are left as they
        // are.
        sideThatWon.value = 0;
        lastDarkHero.value = 0;
        LastLightHero.value = 0;
    }

    public void end_Room()
    {
        amHost.value = 0;
        // Drops every data listener on the web point and empties the player list before sending
        // the leave packet with the room id as text.
        openWebPoint.OnDataRecived.RemoveAllListeners();
        players.value.Clear();
        Debug.Log("Making leave room packet");
        Debug.Log(roomData.roomId.runtimeValue);
        packetMaker.makePacket(PacketType.PlayerLeftRoom, roomData.roomId.runtimeValue.ToString());
    }

    public void send_rematch() {
        packetMaker.makePacket(PacketType.playerWantsRematch, "");
    }

    public void add_Player_to_rematch(object o) {
        string id = (string)o;
        // A duplicate id is ignored, so only a newly added player gets a tick. A missing profile
        // or a closed menu is caught and logged.
        if (!playersWantingRematch.value.Contains(int.Parse(id, CultureInfo.CreateSpecificCulture("en-US"))))
        {
            playersWantingRematch.value.Add(int.Parse(id, CultureInfo.CreateSpecificCulture("en-US")));
            try { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory).GetComponent<UI_Trial_Victory>().fetch_Victory_Player_Profile(int.Parse(id, CultureInfo.CreateSpecificCulture("en-US"))).ShowTick(); }
            catch { Debug.LogError("Player added to rematch doesn't exist | Or the menu has already been closed."); }
        }
    }

    public void playerLeftEarly(int id) {
        // The cross is shown whether or not the id was in the rematch list.
        if (playersWantingRematch.value.Contains(id))
            playersWantingRematch.value.Remove(id);
        try { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory).GetComponent<UI_Trial_Victory>().fetch_Victory_Player_Profile(id).ShowCross(); }
        catch { Debug.LogError("Player left early doesn't exist | Or the menu has already been closed."); }
    }

    public void StartListenForRewardsFromServer()
    {
        // Only ReadRewardsFromServer sets this flag back to true, so it shows whether rewards have
        // arrived since this call.
        hasReceivedRewardsFromServer = false;
    }

    public void ReadRewardsFromServer(object o)
    {
        // The flag is set before parsing, so it stays true even when the payload fails to parse.
        hasReceivedRewardsFromServer = true;
        UI_Trial_Victory victory = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Victory>();

        try
        {
            Debug.LogError(o.ToString());
            // The first line holds five '|'-separated ints in the order EXP, ELO, points, coins
            // and bonus coins; the second line holds the '|'-separated unlocks. For example,
            // "120|15|30|50|10\nA|B" gives 120 EXP and unlocks A and B. On the first failure,
            // fields already assigned keep their new values and the exception is logged.
            string[] Outer = o.ToString().Split('\n');
            string[] Main = Outer[0].Split('|');

            EXPEarned.value = int.Parse(Main[0], CultureInfo.CreateSpecificCulture("en-US"));
            ELOEarned.value = int.Parse(Main[1], CultureInfo.CreateSpecificCulture("en-US"));
            PointsEarned.value = int.Parse(Main[2], CultureInfo.CreateSpecificCulture("en-US"));
            CoinsEarned.value = int.Parse(Main[3], CultureInfo.CreateSpecificCulture("en-US"));
            BonusCoinsEarned.value = int.Parse(Main[4], CultureInfo.CreateSpecificCulture("en-US"));
            UnlocksEarned.value = new List<string>(Outer[1].Split('|'));
            
        }
        catch (Exception E)
        {
            Debug.LogError(E);
        }
    }
}
