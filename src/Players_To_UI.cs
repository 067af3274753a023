using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using AppleAuth.Native;
using Newtonsoft.Json;
using UnityEngine.Events;

public class Players_To_UI : MonoBehaviour
{
    public IntList_Reference playerList;
    public PlayerList_Reference players;
    public Int_Reference myPlayerId;
    public UI_Trial_Player_Parent icons;
    public New_SOLTERIO_WebData energyPoint;

    public static Players_To_UI me;
    public PlayerList_Reference testPlayers;

    public Queue<PlayerInfo> takeOverBarAction = new Queue<PlayerInfo>();
    public UnityEvent<PlayerInfo> playerFliped;
    public Int_Reference gameType;

    public Int_Reference energyTickTracker;

    private void Start()
    {
        me = this;
    }

    public void startPlayers()
    {
        // The icon parent is fetched here because the players menu may not exist until this point.
        icons = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>();
        icons.Show_Players(players.value.ToArray());
        foreach (PlayerInfo player in players.value)
        {
            if (player.disconected)
            {
                icons.getPlayer(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))).ShowDisconnect();
                
            }
        }
    }

    /// <summary>
    /// Returns null if no id matches, or if the match is disconnected and includeDisconnected is
    /// false.
    /// </summary>
    public PlayerInfo GetPlayer (int id, bool includeDisconnected)
    {
        foreach (PlayerInfo player in players.value)
        {
            if (int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) == id)
            {
                if (includeDisconnected)
                {
                    return player;
                }
                else if (!player.disconected)
                {
                    return player;
                }
            }
        }

        return null;
    }

    public void updateCards (int i)
    {
        Debug.LogError("This updateCards function probably shouldn't be called.");
    }

    /// <summary>
    /// amount is added to the current count and may be negative. icon is looked up before the loop,
    /// so an unknown id with no icon can fail when it is used.
    /// </summary>
    public void ChangePlayerCards (int id, int amount)
    {
        UI_Trial_PlayerIcon icon = icons.getPlayer(id);
        foreach (PlayerInfo player in players.value)
        {
            if (int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) == id)
            {
                player.cardCount += amount;
                icon.Update_Cards(player.cardCount);
                break;
            }
        }
    }

    /// <summary>
    /// Payload is [playerId, cardCount]; the count replaces the old value instead of being added.
    /// </summary>
    public void setCards(New_SOLTERIO_WebData i)
    {
        Debug.Log("Icon fetched: " + ((List<int>)i.data)[0] + " Count: " + ((List<int>)i.data)[1]);
        UI_Trial_PlayerIcon icon = icons.getPlayer(((List<int>)i.data)[0]);
        foreach (PlayerInfo player in players.value)
        {
            if (int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) == ((List<int>)i.data)[0])
            {
                player.cardCount = ((List<int>)i.data)[1];
                icon.Update_Cards(player.cardCount);
                break;
            }
        }
    }

    public void setEnergy(New_SOLTERIO_WebData i)
    {

    }

    /// <summary>
    /// Sends the whole hand size as energy in mode 1. If the id matches no player, player stays
    /// null and the call throws.
    /// </summary>
    public void sendHandToEnergy (int id)
    {
        PlayerInfo player = null;
        foreach (PlayerInfo pInfo in players.value)
        {
            if (int.Parse(pInfo.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) == id)
            {
                player = pInfo;
                break;
            }
        }

        SendEnergyUpdate(int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")), 0, player.cardCount);
    }

    public void ClearIconNotices(bool ok, bool cancel, bool king)
    {
        foreach (PlayerInfo player in players.value)
        {
            int id = int.Parse(player.id, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
            ClearIconNotice(id, ok, cancel, king);
        }
    }

    public void ClearKing(int id)
    {
        ClearIconNotice(id, false, false, true);
    }

    public void ClearIconNotice(int id, bool ok, bool cancel, bool king)
    {
        if (ok) { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Hide_Ok(); }
        if (cancel) { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Hide_Cancel(); }
        if (king) { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Hide_King(); }
    }

    public void ShowIconNotice(int id, bool ok, bool cancel, bool king)
    {
        if (ok) { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Show_Ok(); }
        if (cancel) { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Show_Cancel(); }
        if (king) { UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(id).Show_King(); }
    }

    public void UpdateEnergy(New_SOLTERIO_WebData i)
    {
        // Wire layout is [senderId, targetId, mode, amount].
        List<int> data = (List<int>)i.data;
        UpdateEnergy(data[0], data[1], data[2], data[3]);
    }

    /// <summary>
    /// Changes a player's energy. Broadcast to all, both local and for peers. 
    /// </summary>
    /// <param name="targetID">The player who gets the energy update.</param>
    /// <param name="mode">The energy type used; 0 is treated as 1, 2 resets and adds.</param>
    /// <param name="amount">The amount of energy gained. Use negative to flip a side, when used with mode 2.</param>
    public void SendEnergyUpdate (int targetID, int mode, int amount)
    {
        // Mode 0 becomes 1 before it is sent, so peers never receive mode 0.
        if (mode == 0)
        {
            mode = 1;
        }

        List<int> data = new List<int>();
        data.Add(myPlayerId.value);
        data.Add(targetID);
        data.Add(mode);
        data.Add(amount);
        energyPoint.data = data;
        // The sender applies its own update locally; the receive path skips messages whose sender
        // is this client.
        LocalEnergyUpdate(targetID, mode, amount);
    }

    /// <summary>
    /// Used to update your own energy level locally.
    /// </summary>
    /// <param name="targetID">The player who gets the energy update.</param>
    /// <param name="mode">The energy type used; 0 is treated as 1, 2 resets and adds.</param>
    /// <param name="amount">The amount of energy gained. Use negative to flip a side, when used with mode 2.</param>
    public void LocalEnergyUpdate(int targetID, int mode, int amount)
    {
        if (mode == 0)
        {
            mode = 1;
        }
        // Negating the mode marks it as local, so UpdateEnergy applies it even though the sender
        // is this client.
        UpdateEnergy(myPlayerId.value, targetID, mode * -1, amount);
    }

    /// <summary>
    /// Updates the energy of a player. This is received directly from everyone.
    /// </summary>
    /// <param name="sendingID">The player who sent the update.</param>
    /// <param name="targetID">The player who should get the energy.</param>
    /// <param name="mode">The energy type used; negative marks a local update.</param>
    /// <param name="amount">The amount of energy gained. Use negative to flip a side, when used with mode 2.</param>
    private void UpdateEnergy(int sendingID, int targetID, int mode, int amount)
    {
        // Peers' updates and local (negative-mode) updates are applied. This client's own
        // broadcast coming back positive is dropped, so it is not counted twice.
        if (sendingID != myPlayerId.value || mode < 0)
        {
            //Lower the ticker, thus allowing us to end the turn.
            if (energyTickTracker.value > 0)
            {
                energyTickTracker.value--;;
            }

            if (mode < 0)
            {
                mode *= -1;
            }

            PlayerInfo player = GetPlayer(targetID, false);
            if (player == null)
            {
                Debug.LogError("Invalid playerID updating energy: " + targetID);
                return;
            }
            UI_Trial_PlayerIcon icon = icons.getPlayer(targetID);


            // A loss larger than the stored energy clamps it at 0. In game type 0 with mode 2 it
            // also flips the player's side. Example: energy 3 with amount -5 gives 0, and mode 2
            // flips the side.
            if (player.EnergyLevel + amount < 0 && amount < 0)
            {
                player.EnergyLevel = 0;
                if (gameType.value == 0 && mode == 2)
                {
                    player._Dark_DO_NOT_USE = !player._Dark_DO_NOT_USE;
                    // The icon is swapped before the side is read below, so isGodSide already
                    // holds the new side.
                    icons.Swap_Player(targetID, !icon.isGodSide);
                    if (myPlayerId.value == targetID)
                    {
                        if (icon.isGodSide)
                        {
                            // Logs the side change as from/to, with 1 standing for the side whose
                            // isGodSide is true.
                            PacketMaker.me.makePacket(PacketType.RecordGameEvent, String.Format("PLAYERFLIPED&{0}&{1}", 0, 1));
                        }
                        else
                        {
                            PacketMaker.me.makePacket(PacketType.RecordGameEvent, String.Format("PLAYERFLIPED&{0}&{1}", 1, 0));
                        }
                        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).GetComponent<UI_Trial_Hand>().SetSide(icon.isGodSide);
                        ControlBarRemaster.instance.SetBarColour(icon.isGodSide);
                    }
                    Debug.Log("Flipping Player: " + targetID);
                    playerFliped.Invoke(player);
                }
            }
            else
            {
                player.EnergyLevel += amount; // Add to just the player you picked.
            }

            icon.Update_Energy(player.EnergyLevel);
            Deck_System.me.checkShowTopBar();
        }
    }
}
