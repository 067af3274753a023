using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Player_Action_System : MonoBehaviour
{
    public IntList_Reference clickedCards;
    public Int_Reference playedCard;
    public Int_Reference gameState;
    public IntList_Reference readyPlayers;
    public IntList_Reference playersInRoom;
    public UnityEvent allReady;
    public List<UnityEvent> onActionList = new List<UnityEvent>();


    //State actions:
    //0 did not start yet.
    //1 Setup & Trial started
    //2 Drawn Cards
    //3 High Killd
    //4 Mulligan
    //5 Extra Mulligan
    //6 Dark Hero Turns
    //7 Windchimes
    //8 Leftovers of DarkHero Turns
    //9 Pre Draw For Hero
    //10 The Hero or the End.

    // Update is called once per frame
    private void Update()
    {
        // Handles at most one clicked card per frame, through the handler at index gameState.
        // onActionList needs an entry for every state value, or the lookup throws.
        if (clickedCards.value.Count > 0)
        {
            playedCard.value = clickedCards.value[0];
            onActionList[gameState.value].Invoke();
            clickedCards.value.Remove(clickedCards.value[0]);
        }
    }

    /// <summary>
    /// Duplicate ids are ignored, so allReady fires once ready players reach the room count. It
    /// fires again on each later message while that still holds.
    /// </summary>
    public void addPlayerViaSOLTERIO(New_SOLTERIO_WebData data)
    {
        int id = (int)data.data;
        if (!readyPlayers.value.Contains(id))
        {
            readyPlayers.value.Add((int)data.data);
        }

        if (readyPlayers.value.Count >= playersInRoom.value.Count)
        {
            allReady.Invoke();
        }
    }

    public void TrialPlay()
    {
    }
}
