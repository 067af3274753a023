/*
 * Handlers for queued server replies, each taking an object that holds the reply text, which
 * update room and player state shared through scriptable references and raise EventManager events
 * for the UI. setRoomDetails fills in the room fields, expansions and hero availability.
 * setIntList rebuilds the player list and host flag, then requests user details; updatePlayersInfo
 * fills those details in when they arrive. HostChange and TriggerOnPlayerLeaveEvent keep isHost in
 * step as players come and go. Numbers are parsed with en-US culture.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

public class Sydavik_methodProcessing_Interface : MonoBehaviour
{
    /// <summary>
    /// Player ids from the last setIntList, in order; getPlayerInfo joins them to build its
    /// request.
    /// </summary>
    public IntList_data outputList;
    public Int_Reference isHost;
    public PacketMaker pk;
    /// <summary>
    /// Rebuilt by setIntList, filled in by updatePlayerInfo and updatePlayersInfo, and shrunk when
    /// a player leaves.
    /// </summary>
    public PlayerList_Reference players;
    public RoomData_Reference roomData;
    public String_Reference roomCode;
    public Int_Reference roomType;
    public Int_Reference gameType;
    public Int_Reference roomMaxPlayers;
    public Int_Reference playerID;
    public IntList_Reference enabledExpansions;
    /// <summary>
    /// Cleared at the end of updatePlayersInfo.
    /// </summary>
    public bool loadingUsernames = false;
    public UnityEvent OnCloseLobby;

    /// <summary>
    /// Reset to its initial value on each setRoomDetails, then reduced by the enabled expansions.
    /// </summary>
    public IntList_Reference unavalibleHeros;

    public Int_Reference hostId;
    /// <summary>
    /// Replaces four inspector references with library lookups by name, so those fields' serialized
    /// values are not used after Start.
    /// </summary>
    private void Start()
    {

        this.isHost = System_Scriptable_Data_Library.instance.Get_Int("Player_Host");
        this.roomCode = System_Scriptable_Data_Library.instance.Get_String("RoomCode");
        this.roomType = System_Scriptable_Data_Library.instance.Get_Int("RoomType");
        this.gameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");
    }
    /// <summary>
    /// Unlike the other handlers, this casts the argument to MethodInfo_data, not to string.
    /// </summary>
    public void printData(object o)
    {
        if(o != null){
            Debug.Log((string)((MethodInfo_data)o).data);
        }else{
            Debug.Log("Data was empty?");
        }
    }
    /// <summary>
    /// Needs seven '&amp;' fields; the seventh may be empty. Expansions are cleared to 0 and heroes
    /// restored first, so anything absent from this update ends up disabled. Each '|' entry loses
    /// its first two characters and the rest is an index set to 2. For example, "xx1|xx2" enables
    /// indexes 1 and 2 and removes hero ids 6 to 17. An index outside the list throws.
    /// </summary>
    public void setRoomDetails(object o)
    {
        //Room Id, room code, room type, room game type, max players, host id, enabled expansions
        string[] data = ((string)o).Split('&');
        MonoBehaviour.print(o.ToString());
        this.setRoomID(data[0]);
        this.roomCode.value = data[1];
        this.roomType.value = int.Parse(data[2], new CultureInfo("en-US"));
        // Enum.Parse accepts the enum name or its number as text.
        this.gameType.value = (int)(GAME_TYPE)System.Enum.Parse(typeof(GAME_TYPE), data[3]);
        this.roomMaxPlayers.value = int.Parse(data[4],new CultureInfo("en-US"));
        // The field holds the host's id; it becomes 1 only when that id equals this player's id.
        this.isHost.value = int.Parse(data[5],new CultureInfo("en-US")) == playerID.value ? 1 : 0;

        for (int i = 0; i < enabledExpansions.value.Count; i++)
        {
            enabledExpansions.value[i] = 0;
        }
        unavalibleHeros.value.Clear();
        unavalibleHeros.value.AddRange(unavalibleHeros.data.initialValue.value);

        if (data[6] != "")
        {
            string[] expansionData = data[6].Split('|');
            foreach (var expansion in expansionData)
            {
                int expansionIndex = int.Parse(expansion.Substring(2),new CultureInfo("en-US"));
                enabledExpansions.value[expansionIndex] = 2;
				if (expansionIndex == 1)
				{
					unavalibleHeros.value.Remove(6);
					unavalibleHeros.value.Remove(7);
					unavalibleHeros.value.Remove(8);
					unavalibleHeros.value.Remove(9);
					unavalibleHeros.value.Remove(10);
					unavalibleHeros.value.Remove(11);
				}
				else if (expansionIndex == 2)
				{
					unavalibleHeros.value.Remove(12);
					unavalibleHeros.value.Remove(13);
					unavalibleHeros.value.Remove(14);
					unavalibleHeros.value.Remove(15);
					unavalibleHeros.value.Remove(16);
					unavalibleHeros.value.Remove(17);
				}
			}
        }

        EventManager.TriggerEvent("RoomDetailsUpdated");
    }

    /// <summary>
    /// Parses the room id with en-US culture; non-numeric text throws.
    /// </summary>
    public void setRoomID(object o)
    {
        roomData.roomId.runtimeValue = int.Parse((string)o,new CultureInfo("en-US"));
    }

    /// <summary>
    /// Reads '/'-separated ids, and the first id becomes host. For example, "5/9" gives outputList
    /// [5,9], two players named "tempName" and hostId 5, after which details are requested for
    /// both. An empty string throws on parse.
    /// </summary>
    public void setIntList(object o){
        this.outputList.runtimeValue.Clear();
        players.value.Clear();

        Debug.LogError("Set int list: " + o.ToString());
        foreach(string s in ((string)o).Split('/')){
            this.outputList.runtimeValue.Add(int.Parse(s, new CultureInfo("en-US")));
            players.value.Add(new PlayerInfo(s, "tempName"));
        }
        
        this.hostId.value = int.Parse(players.value[0].id, new CultureInfo("en-US"));


        if (this.hostId.value == playerID.value){
            Debug.Log(playerID.value.ToString() + " am host now: " + hostId.value.ToString());
            this.isHost.value = 1;
        }
        else{
            Debug.Log(playerID.value.ToString() + " am not host now: " + hostId.value.ToString());
            this.isHost.value = 0;
        }

        getPlayerInfo();
    }

    public void getPlayerInfo()
    {
        // Ids are comma-joined, so [5,9] is sent as "5,9".
        pk.makePacket(PacketType.GetUsers, string.Join(",", this.outputList.runtimeValue));
    }

    /// <summary>
    /// Reads one '|' record: id, name, icon, rank, exp, flag, title, plus an optional bot flag. Ids
    /// are compared as numbers. PlayerInfoAdded fires before the bot flag is set, and unmatched ids
    /// are only logged.
    /// </summary>
    public void updatePlayerInfo(object o){
        bool found = false;
        string[] data = ((string)o).Split('|');
        foreach(PlayerInfo player in players.value){
            if(int.Parse(player.id, new CultureInfo("en-US")) == int.Parse(data[0],new CultureInfo("en-US"))){
                found = true;
                player.name = data[1];

                player.Icon = data[2];
                int.TryParse(data[3], out player.Rank);
                int.TryParse(data[4], out player.EXP);
                // Field 5 equal to "0" sets the flag to true.
                player._Dark_DO_NOT_USE = data[5] == "0";
                player.title = data[6];

                if(player.id == this.playerID.value.ToString()){
                    player.player = true;
                }
                EventManager.TriggerEvent("PlayerInfoAdded",player);
                if(data.Length > 7 && data[7] == "1"){
                    player.bot = true;
                }
                break;
            }
        }
        if(!found){
            Debug.LogError("Failed to make a match for: " + data[0]);
        }
    }

    /// <summary>
    /// Reads '&amp;'-separated records in the same layout as updatePlayerInfo, but compares ids as
    /// strings and silently skips unmatched ones. Afterwards, any player whose id is below -1 is
    /// replaced with Bot_System's info for that id.
    /// </summary>
    public void updatePlayersInfo(object o)
    {
        string[] dataArray = ((string)o).Split('&');
        Debug.Log((string)o);
        foreach(string dataLine in dataArray){
            
            string[] data = dataLine.Split('|');

            for(int i = 0; i < players.value.Count;i++){
                if(players.value[i].id == data[0]){

                    players.value[i].name = data[1];
                    players.value[i].Icon = data[2];
                    int.TryParse(data[3], out players.value[i].Rank);
                    int.TryParse(data[4], out players.value[i].EXP);
                    players.value[i]._Dark_DO_NOT_USE = data[5] == "0";
                    players.value[i].title = data[6];

                    if(players.value[i].id == this.playerID.value.ToString()){
                        players.value[i].player = true;
                    }
                    break;
                }
            }
        }
        for(int y = 0; y < players.value.Count;y++){
            if(int.Parse(players.value[y].id, new CultureInfo("en-US")) < -1){
                players.value[y] = Bot_System.me.getBotInfo(players.value[y].id);
            }
        }

        EventManager.TriggerEvent("ManyPlayerInfoAdded");
        loadingUsernames = false;
    }

    public void TriggerOnPlayerLeaveEvent(object o)
    {
        // If the id is this player's own, the lobby closes without the host warning; otherwise
        // only that player is removed.
        var id = (string)o;
        if (id == playerID.value.ToString())
        {
            CloseLobby(false);
        }
        else
        {
            var index = players.value.FindIndex(player => player.id == id);
            if (index >= 0)
            {
                var playerInfo = players.value[index];
                players.value.RemoveAt(index);

                // If the host left, the first remaining player becomes host; an empty list throws
                // here. isHost is set from the new roomData value.
                if(roomData.hostId.runtimeValue == int.Parse(id, new CultureInfo("en-US"))){
                    Debug.Log("host left, swap host");
                    roomData.hostId.runtimeValue = int.Parse(players.value[0].id,new CultureInfo("en-US"));
                    if (roomData.hostId.runtimeValue == playerID.value)
                    {
                        this.isHost.value = 1;    
                    }else{
                        this.isHost.value = 0;
                    }
                }
                EventManager.TriggerEvent("PlayerLeftRoom", playerInfo);
            }
            else
            {
                Debug.LogError("Tried to remove player that doesn't exist");
            }
        }
    }

    /// <summary>
    /// A non-host asked to warn sees only a notice and the lobby stays open. In every other case
    /// "LobbyClose" fires and OnCloseLobby is invoked.
    /// </summary>
    public void CloseLobby(bool displayHostWarning)
    {
        // If we aren't the host and we can warn + display a warning: Display warning
        if (isHost.value != 1 && displayHostWarning)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(39, NotificationMaster.NotificationType.notice, -1, () => { }));
        }
        else
        {
            EventManager.TriggerEvent("LobbyClose");
            OnCloseLobby.Invoke();
        }
    }

    /// <summary>
    /// An empty message is ignored. Otherwise isHost is set from whether the id is this player's,
    /// and player info is requested again.
    /// </summary>
    public void HostChange(object data)
    {
        //Host id
        string messageBack = (string)data;
        if(messageBack == ""){
            return;
        }
        if(int.Parse(messageBack,new CultureInfo("en-US")) == this.playerID.value)
        {
            Debug.Log("I am host now");
            isHost.value = 1;
        }else{
            Debug.Log("I am not host now");
            isHost.value = 0;
        }

        getPlayerInfo();
    }

    /// <summary>
    /// Sets the flag directly, with no check on the value.
    /// </summary>
    public void setHost(int i){
        isHost.value = i;
    }

    /// <summary>
    /// Async void: "LobbyOpen" fires only after the prefab has loaded and been instantiated, and
    /// findFirstRoom and findRoomByID wait for that event.
    /// </summary>
    public async void OpenLobby()
    {
        Instantiate(await Resource_Master.Get_GameObject("UI_Lobby"));

        EventManager.TriggerEvent("LobbyOpen");
    }

    /// <summary>
    /// Passes the reason on to the "FindRoomFailed" listener registered by findRoomByID.
    /// </summary>
    public void TriggerFindRoomFailed(object o)
    {
        EventManager.TriggerEvent("FindRoomFailed", o);
    }

    /// <summary>
    /// Replaces the "Manual_Read" list with the '|' fields before "UI_Manual_Open" fires, so
    /// listeners see the new text.
    /// </summary>
    public void Recive_Manual(object o)
    {
      string data = (string)o;
      StringList_Reference buffer_data = System_Scriptable_Data_Library.instance.Get_String_List("Manual_Read");
      buffer_data.value.Clear();
      buffer_data.value.AddRange(data.Split('|'));

      EventManager.TriggerEvent("UI_Manual_Open");
    }



    /// <summary>
    /// When the profile menu is not open (me is null), only PlayerStats is updated; otherwise the
    /// menu is updated and opened. Achievement stats are updated in both cases.
    /// </summary>
    public void setPlayerStats(object o)
    {
        string data = (string)o;
        if (UI_Profile_Title_Menu.me == null)
        {
            PlayerStats.me.updateStats(data);
        }
        else
        {
            UI_Profile_Title_Menu.me.updateStats(data);
            UI_Profile_Title_Menu.me.Open_Menu(UI_Profile_Title_Menu.OpenType.section);

            EventManager.TriggerEvent("UI_Manual_Open");     
        }
        PlayerStats.me.UpdateAchievementStats();
    }

    /// <summary>
    /// Only field 4 is read, as the player's EXP; it must be an integer.
    /// </summary>
    public void setPlayerInfoLogin(object o)
    {
        string[] data = ((string)o).Split('|');

        System_Scriptable_Data_Library.instance.UI_PlayerSave.playerEXP.value = int.Parse(data[4],new CultureInfo("en-US"));
    }
}
