/*
 * When the deck finishes loading, the host (host value 1) copies the deck order into the shared
 * deck data; the other players only log. Start and Update are empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Multiplayer_Game_Interface : MonoBehaviour
{
    public Int_Data host;
    public Deck_System deckSystem;
    public PacketMaker packetMakerSystem;
    public New_SOLTERIO_WebData sharedDeck;

    
    private void Start()
    {

    }

    private void Update()
    { 
    }

    public void deckLoaded()
    {
        if (host.runtimeValue == 1)
        {
            Debug.Log("I am the host");
            sharedDeck.data = (deckSystem.deckOrder);
        }
        else
        {
            Debug.Log("I am not the host");
        }
    }
}
