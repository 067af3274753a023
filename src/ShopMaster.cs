/*
 * Builds one shop tab. On enable it fades the canvas group in and makes sure the store text CSV
 * for the current locale is loaded into a shared static cache. It then sorts the configured
 * StoreItems, plus profile-picture items generated when isIcons is set, into new and purchased
 * lists and creates a single or double panel for each under a fixed content child. The closing
 * flag is set during every fade and blocks OpenInfoPanel until the open fade finishes. CloseMenu
 * fades out, destroys the panels and deactivates the object, while a refreshStore event fades out,
 * destroys the panels and reruns OnEnable to rebuild everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class ShopMaster : MonoBehaviour {

    /// <summary>
    /// Locale whose text is held in storeText. Both fields are static, so every shop tab shares
    /// them, and when the save reports a different locale the cached text is dropped and parsed
    /// again.
    /// </summary>
    public static int storeLocale = -1;
    [Header("Dev Options")]
    public bool ignoreWhitelist;

    enum storeTextColumns {
        id,
        title,
        description,
        supplement,
    }


    [Header ("Objects & Variables")]
    public static ShopMaster current;
    public string tabName;
    public StoreItem[] items;
    public bool isIcons;

    public GameObject infoPanel;

    [SerializeField] PlayerSaveObj playerSave;

    public static Csv storeText;

    GameObject panelSingle;
    GameObject panelDouble;
    GameObject content;

    /// <summary>
    /// True while a fade is running (open, close or refresh). OpenInfoPanel does nothing while it
    /// is set.
    /// </summary>
    bool closing;

    private void OnEnable() {
        AudioControlSystem.MusicSwitchBoard("MenuTransition", "Velocity", new List<string>() { "1" });

        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        // Load the text document
        int currentLocale = playerSave.GetLocale();
        // Because storeText is static, a tab enabled after another in the same locale reuses the
        // parsed CSV. Only a locale change nulls it to force the parse below.
        if (currentLocale != storeLocale) {
            storeLocale = currentLocale;
            storeText = null; // Cause a reload
        }

        // The asset is looked up as "StoreText_" followed by the locale number, so locale 2 loads
        // StoreText_2. It and its column count are read on every enable, even when the cached text
        // is kept.
        var csvFile = Resources.Load<TextAsset>("StoreText_" + currentLocale);
        int columns = Csv.TryReadNofCol(csvFile, ','); // the number of parsed columns
        
        // load text
        current = this; // set the reference to the right object
        if (storeText == null) {
            Csv.TryReadFromFile(csvFile, columns, out storeText);
        }

        // load UI objects
        if (panelSingle == null) {
            // Prefabs and the content parent are fetched once per instance. Content is the first
            // child three levels down, so the hierarchy must keep that shape.
            panelSingle = Resource_Master.Get_Core_Object("ShopPanelSingle");
            panelDouble = Resource_Master.Get_Core_Object("ShopPanelDouble");
            content = transform.GetChild(0).GetChild(0).GetChild(0).gameObject;
        }
     

        if (newItems == null) {
            newItems = new List<StoreItem>();
            purchasedItems = new List<StoreItem>();
        } else {
            newItems.Clear();
            purchasedItems.Clear();
        }
        
        // Open animation
        LeanTween.cancel(gameObject);
        // Alpha is reset to 0 first so the fade always starts from invisible. Closing stays true
        // until EnableComplete runs at the end of the 0.5 s tween.
        gameObject.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutQuad().setOnComplete(EnableComplete);
        closing = true;

        InitaliseMenu();
        // The listener is added on each enable and removed in OnDisable and OnDestroy.
        EventManager.StartListening("refreshStore", RefreshMenu);
    }

    private void OnDisable()
    {
        EventManager.StopListening("refreshStore", RefreshMenu);
    }

    private void OnDestroy()
    {
        EventManager.StopListening("refreshStore", RefreshMenu);
    }

    void EnableComplete ()
    {
        closing = false;
    }

    public void CloseMenu () {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo().setOnComplete(ClosingComplete);
        closing = true;
    }

    void ClosingComplete ()
    {
        // Panels are destroyed before deactivating, so the next OnEnable builds a fresh set
        // instead of adding to the old one.
        foreach (var obj in panels)
            Destroy(obj);
        gameObject.SetActive(false);
    }

    List<StoreItem> newItems;
    List<StoreItem> purchasedItems;
    List<GameObject> panels;

    /// <summary>
    /// Classifies the items, then lays them out with new ones above purchased ones. An unlocked
    /// item always goes to purchased. A locked item appears as new only when its keyOnUnlock is in
    /// the save's shopWhitelist; otherwise it is not shown.
    /// </summary>
    private void InitaliseMenu ()
    {
        // Add the items to the correct list
        newItems = new List<StoreItem>();
        purchasedItems = new List<StoreItem>();
        panels = new List<GameObject>();

        // Initalise UI with items

        for (int i=0; i<items.Length; i++) {

            // Check if whitelisted
            bool isWhitelisted = false;
            if (playerSave.shopWhitelist.Contains(items[i].keyOnUnlock))
                isWhitelisted = true;

            if (playerSave.CheckUnlock(items[i].keyOnUnlock)) {
                purchasedItems.Add(items[i]);
            } else if (isWhitelisted) {
                newItems.Add(items[i]);
            }
        }

        if (isIcons) {
            // Work out which icons have been purchased or purchaseable
            int offset = 200;
            // For every hero, each profile picture becomes a runtime StoreItem. It counts as owned
            // if PIC_<id> is unlocked and is offered as new if the hero-name key with the
            // picture's index, such as <name>_0, is unlocked; otherwise it is left out. Offset is
            // increased before use, so ids start at 201 and keep counting across heroes.
            foreach (MainMenuHeroScoll.Heroes hero in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes))) {
                ExpansionPackObject pack = Resource_Master.Get_Hero_Data(hero);
                for (int i=0; i<pack.profilePics.Count; i++) {
                    offset++;
                    // Check unlock conditions
                    string id = pack.profilePics[i];
                    string name = pack.nameReferences[i];
                    string code = "PIC_" + id;
                    if (playerSave.CheckUnlock(code)) {
                        // Purchased
                        StoreItem store = ScriptableObject.CreateInstance<StoreItem>();
                        store.ProfileInit(offset, 50, pack.profilePics[i], code, null);
                        purchasedItems.Add(store);
                    } else {
                        string condition = Resource_Master.Get_Hero_Name(hero);
                        if (playerSave.CheckUnlock(condition + "_" + i)) {
                            StoreItem store = ScriptableObject.CreateInstance<StoreItem>();
                            store.ProfileInit(offset, 50, pack.profilePics[i], code, null);
                            newItems.Add(store);
                        }
                    }
                }
            }
        }

        // Now load the items 
        for (int i =0; i < newItems.Count; i++) {
            if (newItems[i].display == StoreItem.displayType.full) {
                AddItemFull(newItems[i]);
            } else {
                // Check for another half item to align with
                int foundMatch = -1;
                // Any non-full item is paired with the next half item after it, which is then
                // removed. That index is always above i, so the current item and the loop position
                // are unaffected. For example, [H1, F, H2, H3] gives a double (H1, H2), the list
                // becomes [H1, F, H3], then F gets a single panel and H3 a double with an empty
                // second slot.
                for (int j=i+1; j < newItems.Count; j++) {
                    if (newItems[j].display == StoreItem.displayType.half) {
                        foundMatch = j;
                        break;
                    }
                }

                if (foundMatch != -1) {
                    // Found a match, use as pair added at once
                    AddItemHalf(newItems[i], newItems[foundMatch]);
                    newItems.RemoveAt(foundMatch);
                } else {
                    AddItemHalf(newItems[i], null);
                }
            }
        }

        // Purchased items use the same pairing, so they always come after every new-item panel.
        for (int i = 0; i < purchasedItems.Count; i++) {
            if (purchasedItems[i].display == StoreItem.displayType.full) {
                AddItemFull(purchasedItems[i]);
            } else {
                // Check for another half item to align with
                int foundMatch = -1;
                for (int j = i + 1; j < purchasedItems.Count; j++) {
                    if (purchasedItems[j].display == StoreItem.displayType.half) {
                        foundMatch = j;
                        break;
                    }
                }

                if (foundMatch != -1) {
                    // Found a match, use as pair added at once
                    AddItemHalf(purchasedItems[i], purchasedItems[foundMatch]);
                    purchasedItems.RemoveAt(foundMatch);
                } else {
                    AddItemHalf(purchasedItems[i], null);
                }
            }
        }
    }

    void AddItemFull (StoreItem item)
    {
        GameObject panel = Instantiate(panelSingle);
        // Passing false keeps the prefab's local position, rotation and scale under the content
        // parent instead of preserving its world placement.
        panel.transform.SetParent(content.transform, false);
        panel.GetComponent<StorePanel>().Initalise(item, null, this);
        // Tracked so that closing and refreshing can destroy every panel created here.
        panels.Add(panel);
    }

    void AddItemHalf(StoreItem item1, StoreItem item2) {
        GameObject panel = Instantiate(panelDouble);
        panel.transform.SetParent(content.transform, false);
        panel.GetComponent<StorePanel>().Initalise(item1, item2, this);
        panels.Add(panel);
    }

    public void OpenInfoPanel (StoreItem item)
    {
        // Ignored during any fade, so clicks while opening, closing or refreshing do not open the
        // info panel.
        if (!closing) {
            infoPanel.SetActive(true);
            infoPanel.GetComponent<StoreInfoPanel>().Init(item, this);
        }
    }

    /// <summary>
    /// Driven by the refreshStore event. It fades out over 0.2 s, then RefreshMenuP2 rebuilds the
    /// tab.
    /// </summary>
    public void RefreshMenu ()
    {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo().setOnComplete(RefreshMenuP2);
        closing = true;
    }

    private void RefreshMenuP2 ()
    {
        foreach (var obj in panels)
            Destroy(obj);

        // OnEnable is called directly because the object stays active, so Unity would not call it
        // again. This repeats the full open sequence, including the fade-in, the text check and
        // adding the listener.
        OnEnable();
    }
}
