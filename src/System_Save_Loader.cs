/*
 * On start, when the local save's loadStatus is false, this waits a frame, calls FirstRun on the
 * local save, waits another frame, then requests one entry from each of eight localization tables
 * through the sibling Text_Resrouces component, writing every result into dummyText.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class System_Save_Loader : MonoBehaviour
{
    public LocalSave localSave;
    public TMPro.TextMeshProUGUI dummyText;
    void Start()
    {
        localSave = System_Scriptable_Data_Library.instance.UI_LocalSave;
        if (!localSave.loadStatus)
        {
            // Start cannot yield, so the delayed steps run in a coroutine; each yield return null
            // resumes on the next frame.
            StartCoroutine(firstLoad());
        }
    }

    IEnumerator firstLoad() // this is a hack method to cause a slight delay and run through most of the text resources.
    {
        yield return null; //load one frame
        localSave.FirstRun();
        yield return null; // load one frame
        // Text_Resrouces must be on the same GameObject, or GetComponent returns null and this
        // call throws.
        GetComponent<Text_Resrouces>().Get_String("TrialText", "TRIAL_TEXT", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("TitleText", "0", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "ACCOUNT_MANAGEMENT_TITLE", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "HOST_ROOM", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "ERROR_OWNED", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "TITLE_ZERMES", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_NEW_TITLE", dummyText, false);
        GetComponent<Text_Resrouces>().Get_String("HeroTakeoverTextStrings", "DESC_GOD_ZERMES", dummyText, false);
    }
}
