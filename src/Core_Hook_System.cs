using UnityEngine;
using UnityEngine.UI;


//This script manages the gameplay room. function correspond to stuff that should happen when the game state is change to what the function name says
public class Core_Hook_System : MonoBehaviour
{
    public Int_Reference CurrentGameState;

    public Game_State[] gameStatesList;
    
    public static Core_Hook_System me;

    public void Start()
    {
        // IntState only fires OnStateStart, because nothing is running yet that would need
        // OnStateEnd.
        IntState(0);
        me = this;
    }
    
    /// <summary>
    /// Sets the state without ending the previous one. Only the first entry with a matching id
    /// starts; an id with no entry changes the value and fires no events.
    /// </summary>
    public void IntState(int newState)
    {
        CurrentGameState.value = newState;
        
        foreach (Game_State facet in gameStatesList)
        {
            if(CurrentGameState.value == facet.id)
            {
                facet.OnStateStart.Invoke();
                return;
            }
        }
    }


    public void changeState(int newState)
    {

        // The current state ends before the value changes, so OnStateEnd handlers still see the
        // old state.
        foreach (Game_State facet in gameStatesList)
        {
            if(CurrentGameState.value == facet.id)
            {
                facet.OnStateEnd.Invoke();
                break;
            }
        }
        
        CurrentGameState.value = newState;
        
        
        foreach (Game_State facet in gameStatesList)
        {
            if(CurrentGameState.value == facet.id)
            {
                facet.OnStateStart.Invoke();
                return;
            }
        }
    }
    
    public void test()
    {
    }
}
