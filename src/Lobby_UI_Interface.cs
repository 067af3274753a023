using System.Collections.Generic;
using UnityEngine;
using System;

public class Lobby_UI_Interface : MonoBehaviour
{
    public IntList_data playerList;
    public PlayerList_Reference players;
    private int myCount;
    public Menu_Profile_Box[] profileList; //this is the game boxes that have the pictures and information.


    public List<String> playersInfo;
    public Sydavik_DataBase_System DataBase;



    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Boxes are redrawn only when the player count changes, not every frame.
        if(myCount != players.value.Count)
        {
            for(int c = players.value.Count; c < profileList.Length; c++)
            {
                profileList[c].gameObject.SetActive(false);
            }
            // profileList needs at least as many boxes as there are players.
            for(int c = 0; c < players.value.Count; c++)
            {
                profileList[c].gameObject.SetActive(true);
                profileList[c].updateNameText(players.value[c].name);
                profileList[c].updateProfileImage(players.value[c].Icon);
            }
            myCount = players.value.Count;
        }
    }

    public void updateLobby()
    {
        // Hides the boxes beyond the current player count before filling the used ones.
        for(int c = players.value.Count; c < profileList.Length; c++)
        {
            profileList[c].gameObject.SetActive(false);
        }
        for(int c = 0; c < players.value.Count; c++)
        {
            profileList[c].gameObject.SetActive(true);
            profileList[c].updateNameText(players.value[c].name);
            profileList[c].updateProfileImage(players.value[c].Icon);
        }
        myCount = players.value.Count;
    }
}
