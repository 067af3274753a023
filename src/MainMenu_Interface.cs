/*
 * Drives the main menu. On Start it requests player info, opens the panel chosen by the shared
 * menuToOpen value and subscribes to menu, close and point-exchange events. Other code reopens
 * screens by setting menuToOpen and triggering "mainMenuOpen"; each case instantiates a prefab
 * loaded asynchronously by name. It also shows the scene loading canvas, runs the first-launch
 * welcome and game pass checks, and parses server replies for deck lists and reward claims into
 * shared data objects.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class MainMenu_Interface : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField input;

    [SerializeField]
    private Sydavik_ClientSetup_Interface client;

    [SerializeField]
    private Int_Reference menuToOpen;

    [SerializeField]
    private GameObject mainMenu;

    [SerializeField]
    private IntList_Reference deckLists;

    private GameObject menuOpen; 

    public Int_Reference newSignUp;

    /// <summary>
    /// Assigned in Start and cleared in OnDestroy, so it is null before Start runs and after the
    /// menu is destroyed.
    /// </summary>
    public static MainMenu_Interface instance;


    public static string EXPIRED_MSG = "EXPIRED";
    public static string EXCHANGE_POINTS_MSG = "EXCHANGE_POINTS";

    /// <summary>
    /// Room IDs are uppercased before the lookup, so "ab12" is sent as "AB12".
    /// </summary>
    public void FindRoomByID()
    {
        client.findRoomByID(input.text.ToUpper());
    }

    /// <summary>
    /// Shows a loading canvas that finishes into scene index i. If the network code is still
    /// loading usernames, the canvas waits for the "ManyPlayerInfoAdded" event; otherwise loading
    /// starts after a 1 second delay.
    /// </summary>
    public void loadScene(int i)
    {
        LoadingCanvasComponent loadingcanvas;
        loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")
                .GetComponent<LoadingCanvasComponent>());

        var netcode =FindObjectOfType<Sydavik_methodProcessing_Interface>();

       if(netcode!=null &&netcode.loadingUsernames)
        {
        loadingcanvas.Start_Loading(LoadingCanvasComponent.state.fullBackgrund);
        EventManager.StartListening("ManyPlayerInfoAdded", delegate ()
        {
                // The canvas may already be destroyed when the event fires, so it is checked
                // first.
                if (loadingcanvas != null)
                    loadingcanvas.Finish_Loading_Scene(i);
        });
        }
        else
        {
            LeanTween.delayedCall(1, delegate ()
            {
                loadingcanvas.Start_Loading(LoadingCanvasComponent.state.fullBackgrund, i, true);
            });
            // Scene index 2 also plays a transition sound, timed to the same 1 second delay as the
            // loading start.
            if (i==2)
            {
                Debug.Log("Transition sound playing.");
                LeanTween.delayedCall(1,delegate () 
                {
                    AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_TrialLoad", 0, -1,
                        FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                });
            }

        
        }
    }

    /// <summary>
    /// The first OpenMenu call uses whatever value menuToOpen holds when this menu starts.
    /// </summary>
    void Start()
    {
        instance = this;

        PacketMaker.me.makePacket(PacketType.getMyPlayerInfo, "");
        OpenMenu();
        EventManager.StartListening("mainMenuOpen",OpenMenu);
        EventManager.StartListening("CloseOpen",CloseOpen);
        EventManager.TriggerEvent("updateFonts");
        EventManager.StartListening("EXCHANGE_POINTS_SUCCESS", OnClaimedSuccess);
    }

    public void OpenTrials()
    {
        // Case 3 in OpenMenu opens the trials home panel.
        menuToOpen.value = 3;
        OpenMenu();
    }

    /// <summary>
    /// Awaits each prefab load, so the panel appears later and exceptions are not passed back to
    /// the caller. Values that match no case open nothing; for example, -2, which is set after the
    /// welcome, leaves the screen unchanged.
    /// </summary>
    async void OpenMenu()
    {
        switch (menuToOpen.value)
        {
            // -1 marks first entry: the welcome panel is shown with CheckPass as its callback, and
            // the value becomes -2 so later opens do not repeat the welcome.
            case -1:
                //start
                Instantiate(await Resource_Master.Get_GameObject("UI_Info_Panel"))
                    .GetComponent<UI_Info_Panel>()
                    .Init(UI_Info_Panel.menu.welcome, CheckPass);

                menuToOpen.value = -2;
                mainMenu.SetActive(true);
                break;
            case 0:
                Debug.Log("on main menu");
                mainMenu.SetActive(true);
                break;
            case 1:
                EventManager.TriggerEvent("FinishLoading");
                Instantiate(await Resource_Master.Get_GameObject("UI_Story_Chapter"))
                .SetActive(true);
                break;
            case 2:
                Instantiate(await Resource_Master.Get_GameObject("UI_DeckMenu"))
                .SetActive(true);
                break;
            case 3:
                Instantiate(await Resource_Master.Get_GameObject("UI_Trial_Home"))
                    .SetActive(true);
                break;
            // Only the lobby hides the main menu; the other panels open over it.
            case 4:
                Instantiate(await Resource_Master.Get_GameObject("UI_Lobby"))
                .SetActive(true);
                mainMenu.SetActive(false);
                break;
            case 5:
                Instantiate(await Resource_Master.Get_GameObject("UI_Store"))
                .SetActive(true);
                break;
            case 6:
                Instantiate(await Resource_Master.Get_GameObject("UI_PlayerProfile"))
                .SetActive(true);
                break;
            case 7:
                Instantiate(await Resource_Master.Get_GameObject("UI_Settings"))
                .SetActive(true);
                break;
            case 8:
                Instantiate(await Resource_Master.Get_GameObject("UI_Friends"))
                .SetActive(true);
                break;
            case 9:
                Instantiate(await Resource_Master.Get_GameObject("UI_Deck_Options"))
                .SetActive(true);
                break;
            case 10:
                Instantiate(await Resource_Master.Get_GameObject("UI_Deck_Custom"))
                .SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Runs after the welcome panel. A disabled game pass shows an info panel. A notSet pass shows
    /// an overlay loading bar that calls CheckPass again when the canvas load event fires, and the
    /// bar closes on "purchaseLoadClose". Otherwise, a new sign-up (newSignUp equal to 1) plays the
    /// purchase animation with six starter stamps.
    /// </summary>
    async void CheckPass()
    {
        PlayerSaveObj player = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        if (player.gpState == PlayerSaveObj.GamePass.disabled)
        {
            //Show Info
            Instantiate(await Resource_Master.Get_GameObject("UI_Info_Panel"))
                .GetComponent<UI_Info_Panel>()
                .Init(UI_Info_Panel.menu.GamePass, null);


        }
        else if (player.gpState == PlayerSaveObj.GamePass.notSet)
        {
            //Animation
            LoadingCanvasComponent loadingCanvas;

            loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")
                .GetComponent<LoadingCanvasComponent>());
            loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);
            loadingCanvas.loadEvent.AddListener(() =>
            {
                // Checks again after loading, when the pass state may have been set.
                CheckPass(); //return
            });

            EventManager.StartListening("purchaseLoadClose", delegate ()
            {
                if (loadingCanvas != null)
                    loadingCanvas.Finish_Loading();
            });
        }

        else if (newSignUp.value == 1)
        {
            string[] stamps = {
                "BASE_MAKARI-HARI_0",
                "BASE_MUKAKI_0",
                "BASE_HERCLAUS_0",
                "BASE_CERKLES_0",
                "BASE_KROKOS_0",
                "BASE_ZERMES_0"
            };
            
            var gacha = Instantiate(await Resource_Master.Get_GameObject("UI_PurchaseAnimation"))
                .GetComponent<UIPurchaseAnimationController>();
            gacha.Initalise(stamps);

            
        }
    }

    /// <summary>
    /// An object named "MainMenu" is hidden so it can be shown again; any other open object is
    /// destroyed.
    /// </summary>
    public void CloseOpen()
    {
        if (menuOpen!=null)
        {
            if (menuOpen.name!="MainMenu")
            {
                Destroy(menuOpen);
            }
            else
            {
                menuOpen.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clears the static instance and removes the three listeners registered in Start; the
    /// "updateFonts" trigger needs no cleanup.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
        EventManager.StopListening("mainMenuOpen",OpenMenu);
        EventManager.StopListening("CloseOpen",CloseOpen);
        EventManager.StopListening("EXCHANGE_POINTS_SUCCESS", OnClaimedSuccess);
    }

    /// <summary>
    /// Forwards the reply to the account canvas only when one exists; otherwise the reply is
    /// dropped.
    /// </summary>
    public void UpdatePasswordCallback(object o)
    {
        if (UI_Account_Canvas.instance != null)
        {
            UI_Account_Canvas.instance.UpdatePasswordCallback(o);
        }
    }
    public void UpdateEmailCallback(object o)
    {
        if (UI_Account_Canvas.instance != null)
        {
            UI_Account_Canvas.instance.UpdateEmailCallback(o);
        }
    }
    
    /// <summary>
    /// The input is newline-separated lines of the form "id|card,card,...". Each line adds its id,
    /// then its cards, then -1 as a separator, and empty lines are skipped. For example,
    /// "4|10,11\n7|3" becomes [4,10,11,-1,7,3,-1]. A line without "|" or with a non-numeric piece
    /// throws.
    /// </summary>
    public void LoadAllDecks(object o)
    {
        string data = (string)o;
        List<int>newData = new List<int>();

        string[] lines = data.Split('\n');

        foreach (string line in lines)
        {
            if (line == "")
                continue;

            string[]pieces = line.Split('|');

            newData.Add(int.Parse(pieces[0]));

            string[] pieces2 = pieces[1].Split(',');

            foreach (string piece in pieces2)
            {
                newData.Add(int.Parse(piece));
            }
            newData.Add(-1);
        }

        deckLists.value = newData;
    }

    /// <summary>
    /// Passes the reply to the save's coin purchase handler, then checks unlocks again with the
    /// updated state.
    /// </summary>
    public void OnUnlockedReward(object o)
    {
        var player = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        player.coinBuyDone(o);
        player.check_Unlocks();
    }

    /// <summary>
    /// The reply is empty, EXPIRED_MSG, or "EXCHANGE_POINTS|points|coins". Empty or expired replies
    /// show notice 58 with no action. For an exchange, the notified amount is the new coins minus
    /// the current coins, worked out before the balance is overwritten: "EXCHANGE_POINTS|40|1500"
    /// with 1200 coins shows 300, then sets points to 40 and coins to 1500. Any other reply is
    /// ignored.
    /// </summary>
    public void OnClaimedReward(object o)
    {
        Debug.Log("Get Reward");

        var data = o.ToString();

        var keys = data.Split('|');
        if (data == ""|| data == EXPIRED_MSG)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(58,
                NotificationMaster.NotificationType.notice, -1, delegate ()
                {
                }, null));
        }
        else if (keys[0] == EXCHANGE_POINTS_MSG)
        {
            var player = System_Scriptable_Data_Library.instance.UI_PlayerSave;
            NotificationMaster.instance.NewNotification
                (new NotificationMaster.notification(int.Parse(keys[2],
                new CultureInfo("en-US"))
                   - player.coins.value
                , NotificationMaster.NotificationType.resourceCoin,
                    int.Parse(keys[2],
                    new CultureInfo("en-US")), null, null
                ));
            player.rewardPoints.value = int.Parse(keys[1],
                new CultureInfo("en-US"));
            player.coins.value = int.Parse(keys[2],
                new CultureInfo("en-US"));
            // Reaches OnClaimedSuccess through the listener registered in Start.
            EventManager.TriggerEvent("EXCHANGE_POINTS_SUCCESS");
        }
    }

    public void OnClaimedSuccess()
    {
        Debug.Log("Reward Success");
    }
}
