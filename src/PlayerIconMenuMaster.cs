/*
 * Builds a menu of profile icons for every unlocked hero picture. On enable it binds the
 * theme-swap button to the player save and fills the tip and button labels from a string table. It
 * then spawns one icon per unlocked picture, loads a normal and a brighter sprite for each through
 * Addressables, and hands both to the icon. On disable the listener is removed and the spawned
 * icons are destroyed, so each enable rebuilds the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.AddressableAssets;
using TMPro;
public class PlayerIconMenuMaster : MonoBehaviour
{
    public GameObject content;
     GameObject ProfileIconMenuRow;
    public GameObject iconRef;

    public GameObject tipBar;
    public Button swapThemeButton;
    //Player Save
    [SerializeField]
    private PlayerSaveObj playerSave;

    private Csv IconText;

    List<GameObject> icons;
    /// <summary>
    /// The save fetched from the data library replaces any serialized value before the listener is
    /// bound, and OnDisable removes the listener from that same object.
    /// </summary>
    private void OnEnable()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        
        icons = new List<GameObject>();

        swapThemeButton.onClick.AddListener(playerSave.SwapSkin);
        StartCoroutine(Initalise());
        DisplayTextInitialization();
    }

    IEnumerator Initalise()
    {
        // Initalise runs as a coroutine, so icon creation happens at once while the sprite loading
        // is spread over later frames.
        icons.Clear();

        //We get a list of the current unlocked icon strings from PIC_ game data
        if(!playerSave.hasInitalised)
        {
            playerSave.Init();
        }

        List<string> keys = new List<string>();

        foreach (MainMenuHeroScoll.Heroes h in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
        {

            ExpansionPackObject heroObj = Resource_Master.Get_Hero_Data(h);

            for (int i = 0; i < heroObj.profilePics.Count; i++)
            {
                // Heroes with an enum value below 6 list every picture, while later heroes skip
                // index 0.
                if ((int)h < 6 || i > 0)
                {
                    string key = (heroObj.profilePics[i]);
                    string name = (heroObj.nameReferences[i]);
                    string lockCheckString = ("PIC_" + key);

                    if (playerSave.CheckUnlock(lockCheckString))
                    {

                        

                        GameObject newIcon = Instantiate(iconRef);
                        newIcon.transform.SetParent(content.transform, false);

                        newIcon.SetActive(true);

                        icons.Add(newIcon);
                        keys.Add(key);

                        // The key must have at least three underscore-separated parts with an
                        // integer in the middle, or Parse or the index throws. For example,
                        // "A_3_B" gives the brighter key "A_4_B".
                        string[] spliter = key.Split('_');
                        int diNum = int.Parse(spliter[1], new System.Globalization.CultureInfo("en-US"));
                        diNum++;
                        string brigherKey = spliter[0] + "_" + diNum.ToString() + "_" + spliter[2];
                        // Keys are stored in pairs, normal then bright, so icons[i] owns keys[2i]
                        // and keys[2i+1].
                        keys.Add(brigherKey);
                        

                        newIcon.transform.GetChild(3).GetComponent<UIIconMenuIconElement>().Initalise(key, playerSave.lightSkin,name);
                    }
                }
            }
        }

        Dictionary<string, AsyncOperationHandle<Sprite>> operationDictionary = new Dictionary<string, AsyncOperationHandle<Sprite>>();
        // Union mode returns a location for any key that resolves to a Sprite.
        AsyncOperationHandle<IList<IResourceLocation>> locations = Addressables.LoadResourceLocationsAsync(keys, Addressables.MergeMode.Union, typeof(Sprite));
        yield return locations;

        var loadOperations = new List<AsyncOperationHandle>(locations.Result.Count);

        foreach (IResourceLocation location in locations.Result)
        {
            AsyncOperationHandle<Sprite> loadOperation = Addressables.LoadAssetAsync<Sprite>(location);
            // Each finished load is stored under the location's primary key, which is the string
            // the pairing loop looks up.
            loadOperation.Completed += obj => operationDictionary.Add(location.PrimaryKey, obj);
            loadOperations.Add(loadOperation);
        }

        // Waits until every sprite load has completed before the results are read.
        yield return Addressables.ResourceManager.CreateGenericGroupOperation(loadOperations, releaseDependenciesOnFailure: true);

        Dictionary<string, Sprite> assets = new Dictionary<string, Sprite>();
        foreach (KeyValuePair<string, AsyncOperationHandle<Sprite>> op in operationDictionary)
        {

            // If two entries share a key, only the first sprite is kept.
            if (!assets.ContainsKey(op.Key))
            {
                assets.Add(op.Key, op.Value.Result);
            }
        }
        

        // count advances two steps per icon. A key with no loaded sprite makes the dictionary
        // lookup throw.
        int count = 0;
        for (int i = 0; i < icons.Count; i++)
        {
            Sprite normal = assets[keys[count]];
            count++;
            Sprite bright = assets[keys[count]];
            icons[i].transform.GetChild(3).GetComponent<UIIconMenuIconElement>().FinishImages(normal,bright);
            count++;
        }

    }


    private void DisplayTextInitialization()
    {
        TextMeshProUGUI tip = tipBar.GetComponent<TextMeshProUGUI>();

        TextMeshProUGUI swapText = swapThemeButton.GetComponentInChildren<TextMeshProUGUI>();

        // Both labels are filled from "MenuStringTable" through the sibling Text_Resrouces
        // component.
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "PROFILE_AVATAR_TIP_BAR", tip, false);

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "PROFILE_AVATAR_SWAP_THEME", swapText, false);
    }

    private void OnDisable()
    {
        swapThemeButton.onClick.RemoveListener(playerSave.SwapSkin);
        // If OnEnable never ran, the list is still null, and this check skips the destroy loop.
        if (icons!=null)
        {
            foreach (GameObject obj in icons)
            {
                Destroy(obj);
            }
        }
    }
}
