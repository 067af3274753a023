/*
 * On Start, resets each runtime data asset in dataList from its initial value, sets the static me,
 * and selects the hero lists and string-table names for the current game type. start_vital_UI
 * opens the timer, ability notice and turn title menus when the loading sequence reaches that
 * step.
 */
using System.Collections.Generic;
using UnityEngine;

public class Start_System : MonoBehaviour
{
    public List<ScriptableObject> dataList;

    public static Start_System me;

    private IntList_data da;

    public Int_Reference gameType;
    public List<HeroList_Reference> gameModeHeroLists;
    public Hero_Stage heroStage;
    public HeroProcessing heroProcessing;
    public String_Reference modeString; // intention: mode string comes before string of any location. e.g eg. _Alex vs _Takeover_Alex
    public String_Reference heroString; // The reason these are separated is because the desync bug before. 

    void Start()
    {
        me = this;
        foreach(ScriptableObject scriptObj in dataList)
        {
            // Types are compared exactly, so a subclass of Int_Data or IntList_data falls to the
            // error branch and is not reset.
            if (scriptObj.GetType() == typeof(Int_Data))
            {
                Debug.Log(scriptObj.name);
                Int_Data tmp = (Int_Data)scriptObj;
                // The runtime value is taken from deepCopy of the initial value rather than
                // assigned the initial object itself.
                tmp.runtimeValue = tmp.initialValue.deepCopy();
            }
            else if(scriptObj.GetType() == typeof(IntList_data))
            {
                IntList_data tmp = (IntList_data)scriptObj;
                tmp.runtimeValue = tmp.initialValue.deepCopy();
            }
            else
            {
                Debug.LogError(scriptObj.GetType());
            }
        }
        set_Game_Mode_Heros();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Performs the same reset as Start but does not reselect the game-mode hero lists.
    /// </summary>
    public void resetTest()
    {
        foreach (ScriptableObject scriptObj in dataList)
        {
            if (scriptObj.GetType() == typeof(Int_Data))
            {
                Debug.LogError(scriptObj.name);
                Int_Data tmp = (Int_Data)scriptObj;
                tmp.runtimeValue = tmp.initialValue.deepCopy();
            }
            else if (scriptObj.GetType() == typeof(IntList_data))
            {
                IntList_data tmp = (IntList_data)scriptObj;
                tmp.runtimeValue = tmp.initialValue.deepCopy();
            }
            else
            {
                Debug.LogError(scriptObj.GetType());
            }
        }
    }
    public void start_vital_UI()
    {
        Debug.LogError("vitial UI");
        Debug.LogError(UI_Trial_Manager.me.name);
        UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Timer);
        UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice);
        UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title);
    }



    public void set_Game_Mode_Heros()
    {
        // gameType 0 uses list 0 with an empty mode suffix. Any other value uses list 1 and the
        // takeover suffix and string table.
        if (gameType.value == 0)
        {
            Debug.Log("set heros to standard");
            heroStage.heros = gameModeHeroLists[0];
            heroProcessing.heros = gameModeHeroLists[0];
            modeString.value = "";
            heroString.value = "HeroTextStrings"; // fixes bug where desyncs happen after a takeover game. 
        }
        else
        {
            Debug.Log("set heros to takeover");
            heroStage.heros = gameModeHeroLists[1];
            heroProcessing.heros = gameModeHeroLists[1];
            modeString.value = "_Takeover";
            heroString.value = "HeroTakeoverTextStrings";
        }

    }
}
