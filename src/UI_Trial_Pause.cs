/*
 * Runs a pause overlay that takes over the screen. Start reads the shared "MainMenuPanel" int and
 * the player save from the data library, then Init fills the localized texts, wires the two
 * buttons and their hover tooltips, selects the close button and plays the show animation.
 * Hide_Menu runs the reverse animation, turns off input and destroys the object once the fade
 * ends. Exit_Trial sends a leave-room packet, sets the menu index and starts a loading transition
 * after a delay. Child 0 is the backdrop image and child 1 is the panel that scales.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.EventSystems;


public class UI_Trial_Pause : MonoBehaviour
{
    
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI scene;
    [SerializeField] Button exitScene;
    [SerializeField] Button closeMenu;
    [SerializeField] TextMeshProUGUI tooltipA;
    [SerializeField] TextMeshProUGUI tooltipB;
    [SerializeField] Int_Reference mainMenuOpen;
    [SerializeField] PlayerSaveObj playerSave;

    private void Start()
    {
        // Start overwrites both serialized fields with library values before Init runs, and
        // Show_Menu reads playerSave.
        mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        Init();
    }

    #region Pause Screen Init
    public void Init()
    {
        GetComponent<Text_Resrouces>().Get_String("TrialText", "PAUSE_TITLE", this.title, false);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "PAUSE_SUBTITLE", this.scene, false);
        // Button labels are read from each button's grandchild, so the label must stay at
        // child(0).child(0).
        GetComponent<Text_Resrouces>().Get_String("TrialText", "PAUSE_BUTTONA", exitScene.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "PAUSE_BUTTONB", closeMenu.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "PAUSE_TOOLTIPA", this.tooltipA, false);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "PAUSE_TOOLTIPB", this.tooltipB, false);

        // Clearing the listeners first means a second Init call does not stack duplicate handlers.
        closeMenu.onClick.RemoveAllListeners();
        closeMenu.onClick.AddListener(Hide_Menu);
        exitScene.onClick.RemoveAllListeners();
        exitScene.onClick.AddListener(Exit_Trial);

        // Add tooltibs
        exitScene.GetComponent<DecisionButtonController>().Pause_Init(() => tooltip(true, true), () => tooltip(true, false));
        closeMenu.GetComponent<DecisionButtonController>().Pause_Init(() => tooltip(false, true), () => tooltip(false, false));

        // Set Button Selection
        closeMenu.Select();

        Show_Menu();
    }

    private void Show_Menu()
    {
        // Cancelling tweens on the root and on the panel stops a running hide before it can finish
        // and destroy this object.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);

        // Animte -- Show --
        gameObject.transform.GetChild(1).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        // The panel starts at 1.1 scale and shrinks to 1 over 0.2s, while the group fades to alpha
        // 1 over 0.3s.
        LeanTween.scale(gameObject.transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();

        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
        gameObject.GetComponent<CanvasGroup>().interactable = true;


        Color blockerColor;
        // The backdrop tint depends on lightSkin, and alpha is then forced to 0.9 whichever string
        // was parsed.
        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#1A0406", out blockerColor);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#120814", out blockerColor);
        }
        blockerColor.a = 0.9f;
        transform.GetChild(0).GetComponent<Image>().color = blockerColor;
    }

    public void Hide_Menu()
    {
        LeanTween.cancel(gameObject);
        LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);

        // Animte -- Hide --
        LeanTween.scale(gameObject.transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.2f).setEaseOutExpo();


        // Input is turned off at once, so clicks during the 0.3s fade do not reach the buttons.
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
        gameObject.GetComponent<CanvasGroup>().interactable = false;

        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        // The object is destroyed only when the fade completes, so reopening the menu needs a new
        // instance.
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, 0.3f).setEaseOutExpo().setOnComplete(() =>
        {         
            Destroy(gameObject);
        });
    }

    public void Exit_Trial()
    {
        PacketMaker.me.makePacket(PacketType.PlayerLeftRoom, ""); // send packet to leave room

        // 3 is written to the shared "MainMenuPanel" int for readers in the menu scene.
        mainMenuOpen.value = 3;
        AudioControlSystem.ParameterSwitchBoard("ToMenu");

        // LEAVE TRIAL
        GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")); //Loads Loading Canvas
        // The loading canvas appears immediately, but loading starts only after a 1-second delay.
        LeanTween.delayedCall(1f, () =>
        {
            LoadingCanvasComponent loadingComponent = loadingcanvas.GetComponent<LoadingCanvasComponent>();
            loadingComponent.Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1, false); //transitions back to set menu
        });
    }

    public void tooltip(bool optionA, bool show)
    {
        // The flag becomes the target alpha: 1 to show, 0 to hide.
        int show_int;
        if (show)
        {
            show_int = 1;
        }
        else
        {
            show_int = 0;
        }

        if (optionA)
        {
            // Cancelling first stops an older fade from finishing over the new one when the
            // pointer enters and leaves quickly.
            LeanTween.cancel(tooltipA.gameObject);
            LeanTween.alphaCanvas(tooltipA.GetComponent<CanvasGroup>(), show_int, 0.5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(tooltipB.gameObject);
            LeanTween.alphaCanvas(tooltipB.GetComponent<CanvasGroup>(), show_int, 0.5f).setEaseOutExpo();
        }
    }
    #endregion
}
