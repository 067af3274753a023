/*
 * Keeps one static instance, me, that opens, looks up and removes trial-screen menus keyed by the
 * Trial_Menus enum. Open_Menu records the menu's int value in menusOpen, switches music for the
 * hand and win menus, and instantiates the prefab at the address from Get_Trial_Menu_Address into
 * menuObjects. Get_Menu and Remove_Menu read the same two collections. Start pulls shared
 * references from System_Scriptable_Data_Library and finds the local player, whom Trial_Side_Check
 * uses to choose music instrumentation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UI_Trial_Manager : MonoBehaviour
{

    /// <summary>
    /// Entry values are what menusOpen stores and what the int overloads of Open_Menu cast from, so
    /// reordering entries changes which menu a given int opens.
    /// </summary>
    [Serializable]
    public enum Trial_Menus
    {
        UI_Trial_Players,
        UI_Timer,
        UI_Identity_Cards,
        UI_Trial_Hand,
        UI_Trial_Tooltip,
        UI_Trial_Trial,
        UI_Trial_Summon,
        UI_Trial_Distribute_Energy,
        UI_Trial_Distribute_Card,
        UI_Trial_AbilityNotice,
        UI_Trial_Win,
        UI_Trial_Mat,
        UI_Trial_Pick,
        UI_Trial_Popup,
        UI_Trial_Sulpicius,
        UI_Trial_Alkaios,
        UI_Trial_Question,
        UI_Trial_Passive_Notice,
        UI_Trial_Victory,
        UI_Trial_Spell_Notice,
        UI_Trial_Turn_Title,
        UI_Trial_Takeover_Bar,
        UI_Trial_Pause,
        UI_Trial_Mulligan
    }

    /// <summary>
    /// Filled by Instantiate_GameObject_Async. An entry can appear later than its menusOpen entry
    /// when the prefab has to be loaded.
    /// </summary>
    public Dictionary<Trial_Menus, GameObject> menuObjects = new Dictionary<Trial_Menus, GameObject>();

    //list of opened menus on local
    public List<int> menusOpen = new List<int>();

    [SerializeField]
    private String_Reference trialMusicTrack;
    [SerializeField]
    private Int_Reference turnOrderInt;
    [SerializeField]
    private Int_Reference DataBaseId;

    [SerializeField]
    private PlayerList_Reference PlayersInGame;
    [SerializeField]
    private PlayerInfo currentPlayer;

    /// <summary>
    /// Set to the first instance whose Start runs; a later instance destroys its own component.
    /// </summary>
    public static UI_Trial_Manager me;

    /// <summary>
    /// Becomes true when entering the trial adjusts the LobbyTrialSection parameter instead of
    /// starting a new track. Only then does Trial_Side_Check change the instrumentation.
    /// </summary>
    private bool music_complex_theme = false;

    void Start()
    {
        trialMusicTrack = System_Scriptable_Data_Library.instance.Get_String("trialMusicTrack");
        turnOrderInt = System_Scriptable_Data_Library.instance.Get_Int("HeroOrder");
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        if (me == null)
        {
            me = this;
        }
        else
        {
            Destroy(this);
            Debug.LogError("Two UI Trial mangers detected, detroying one - may cause issues");
        }

        menuObjects = new Dictionary<Trial_Menus, GameObject>();

        // Player ids are strings, so the numeric DataBaseId is converted before comparing. If no
        // player matches, currentPlayer keeps its serialized value.
        foreach (PlayerInfo p in PlayersInGame.value)
        {
            if (p.id == DataBaseId.value.ToString())
            {
                currentPlayer = p;
            }
        }
    }

    private void TrialMusicControl(string type)
    {
        switch (type)
        {
            case "ToTrial":
                // For this one track the music isn't restarted. LobbyTrialSection is set to 3 or 2
                // depending on the timeline position, and LobbyTrialSectionReset sets it back to 0
                // after 25 s.
                if (trialMusicTrack.value == "m3_Battle Theme (A)") {
                    music_complex_theme = true;
                    if (AudioControlSystem.GetTimelinePosition() < 130000)
                    {
                        AudioControlSystem.ParameterTrigger("LobbyTrialSection", 3);
                    }
                    else
                    {
                        AudioControlSystem.ParameterTrigger("LobbyTrialSection", 2);
                    }

                    StartCoroutine(LobbyTrialSectionReset());
                }
                else
                {
                    AudioControlSystem.PlayMusic($"event:/Music/{trialMusicTrack.value}" , crossfadeSpeed: 2);
                }
                break;
            case "ToVictory":
                // Crossfades to the victory track and sets LobbyTrialSection back to 0.
                AudioControlSystem.PlayMusic($"event:/Music/m5_Victory-Result Screen", crossfadeSpeed: 2);
                AudioControlSystem.ParameterTrigger("LobbyTrialSection", 0);
                StopCoroutine(LobbyTrialSectionReset());
                break;
        }
    }

    private IEnumerator LobbyTrialSectionReset()
    {
        yield return new WaitForSeconds(25);
        AudioControlSystem.ParameterTrigger("LobbyTrialSection", 0);
    }

    public void Trial_Side_Check() {
        if (music_complex_theme) {
            // A turnOrderInt of 0 selects instrumentation 0. Values 1 and 2 give opposite results
            // depending on currentPlayer._Dark_DO_NOT_USE: with that flag set, 1 gives 1 and 2
            // gives 0. Any other value changes nothing.
            switch (turnOrderInt.value)
            {
                case 0:
                    AudioControlSystem.ParameterTrigger("Instrumentation", 0);
                    break;
                case 1:
                    if (currentPlayer._Dark_DO_NOT_USE)
                    {
                        AudioControlSystem.ParameterTrigger("Instrumentation", 1);
                    }
                    else
                    {
                        AudioControlSystem.ParameterTrigger("Instrumentation", 0);
                    }
                    break;
                case 2:
                    if (currentPlayer._Dark_DO_NOT_USE)
                    {
                        AudioControlSystem.ParameterTrigger("Instrumentation", 0);
                    }
                    else
                    {
                        AudioControlSystem.ParameterTrigger("Instrumentation", 1);
                    }
                    break;
                default:
                    break;
            }
        } 
    }

    /// <summary>
    /// Both int overloads cast to Trial_Menus, so the int should be one of the enum's values; any
    /// other value reaches the default branch of Get_Trial_Menu_Address.
    /// </summary>
    public void open_Menu(int menu)
    {
        Open_Menu(menu);
    }
    public void Open_Menu(int menu)
    {
        Open_Menu((Trial_Menus)menu);
    }
    public GameObject Open_Menu(Trial_Menus menu)
    {

        // Opening a menu that is already open adds nothing and returns the existing object.
        if (!menusOpen.Contains((int)menu))
        {

            menusOpen.Add((int)menu);
            switch (menu)
            {
                case Trial_Menus.UI_Trial_Hand:
                    TrialMusicControl("ToTrial");
                    break;
                case Trial_Menus.UI_Trial_Win:
                    TrialMusicControl("ToVictory");
                    break;
            }
            // When the prefab is cached, Instantiate_GameObject_Async finishes before any await,
            // so menuObjects already holds the instance when Get_Menu runs on the next line.
            Instantiate_GameObject_Async(Get_Trial_Menu_Address(menu), menu);
            return Get_Menu(menu);

        }
        else
        {

            return Get_Menu(menu);

        }
    }

    public void Remove_Menu(Trial_Menus menu)
    {
        // Destroys the instance and clears it from both collections; removing a menu that is
        // already closed only logs a warning.
        if (menusOpen.Contains((int)menu))
        {
            Destroy(menuObjects[menu]);
            menusOpen.Remove((int)menu);
            menuObjects.Remove(menu);
        }
        else
        {
            Debug.LogWarning("Tried to close a menu that's already closed, did you mean to call Open_Menu? " + menu);
            return;
        }
    }

    public GameObject Get_Menu(Trial_Menus menu)
    {
        // Returns null with a warning for any menu not in menusOpen.
        if (menusOpen.Contains((int)menu))
        {
            return menuObjects[menu];
        }
        else
        {
            
            Debug.LogWarning("Tried to get reference to a menu that doesn't exist, did you mean to call Open_Menu? " + menu);
            return null;
        }
    }

    public async void Instantiate_GameObject_Async(string address, Trial_Menus menu)
    {
        Debug.Log("Opening " + address);
        GameObject temp;
        // The cached path runs synchronously: it instantiates the cached prefab and points its
        // Canvas at the main camera. The ContainsKey check stops a repeated call from throwing on
        // a duplicate key.
        if (Resource_Master.trialCaching)
        {
            if (Resource_Master.objectCache.ContainsKey(address))
            {
                temp = Instantiate(Resource_Master.objectCache[address]);
                temp.GetComponent<Canvas>().worldCamera = Camera.main;
                if (!menuObjects.ContainsKey(menu)) {
                    menuObjects.Add(menu, temp);
                }
                return;
            }
        }

        Debug.LogWarning("Trial Menu not loaded instantly, might cause issues: " + Get_Trial_Menu_Address(menu));

        // On the uncached path, the instance appears in menuObjects only after the load completes.
        temp = await Resource_Master.Get_GameObject(address);

        temp = Instantiate(temp);
        temp.GetComponent<Canvas>().worldCamera = Camera.main;
        menuObjects.Add(menu, temp);
    }

    public static string Get_Trial_Menu_Address(Trial_Menus menu)
    {
        // Each address is the enum entry's own name. An unknown value logs an error and falls back
        // to the popup address.
        switch (menu)
        {
            case Trial_Menus.UI_Trial_Players:
                return "UI_Trial_Players";
            case Trial_Menus.UI_Timer:
                return "UI_Timer";
            case Trial_Menus.UI_Identity_Cards:
                return "UI_Identity_Cards";
            case Trial_Menus.UI_Trial_Hand:
                return "UI_Trial_Hand";
            case Trial_Menus.UI_Trial_Tooltip:
                return "UI_Trial_Tooltip";
            case Trial_Menus.UI_Trial_Trial:
                return "UI_Trial_Trial";
            case Trial_Menus.UI_Trial_Summon:
                return "UI_Trial_Summon";
            case Trial_Menus.UI_Trial_Distribute_Energy:
                return "UI_Trial_Distribute_Energy";
            case Trial_Menus.UI_Trial_Distribute_Card:
                return "UI_Trial_Distribute_Card";
            case Trial_Menus.UI_Trial_AbilityNotice:
                return "UI_Trial_AbilityNotice";
            case Trial_Menus.UI_Trial_Win:
                return "UI_Trial_Win";
            case Trial_Menus.UI_Trial_Mat:
                return "UI_Trial_Mat";
            case Trial_Menus.UI_Trial_Pick:
                return "UI_Trial_Pick";
            case Trial_Menus.UI_Trial_Popup:
                return "UI_Trial_Popup";
            case Trial_Menus.UI_Trial_Sulpicius:
                return "UI_Trial_Sulpicius";
            case Trial_Menus.UI_Trial_Alkaios:
                return "UI_Trial_Alkaios";
            case Trial_Menus.UI_Trial_Question:
                return "UI_Trial_Question";
            case Trial_Menus.UI_Trial_Passive_Notice:
                return "UI_Trial_Passive_Notice";
            case Trial_Menus.UI_Trial_Victory:
                return "UI_Trial_Victory";
            case Trial_Menus.UI_Trial_Spell_Notice:
                return "UI_Trial_Spell_Notice";
            case Trial_Menus.UI_Trial_Turn_Title:
                return "UI_Trial_Turn_Title";
            case Trial_Menus.UI_Trial_Takeover_Bar:
                return "UI_Trial_Takeover_Bar";
            case Trial_Menus.UI_Trial_Pause:
                return "UI_Trial_Pause";
            case Trial_Menus.UI_Trial_Mulligan:
                return "UI_Trial_Mulligan";
            default:
                Debug.LogError("Tried to open a menu that doesn't exist" + menu);
                return Get_Trial_Menu_Address(Trial_Menus.UI_Trial_Popup);
        }
    }

}
