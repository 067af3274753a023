/*
 * Drives the deck menu: it starts the menu music once, shows the control bar title, and switches
 * the background's MenuPanelAnimator between panels. A loading overlay created when opening deck
 * customisation is kept in loadingCanvas, and the next FinishOpenHeroDeck call finishes it.
 */
using UnityEngine;

public class UI_Deck_Options : MonoBehaviour
{
    public GameObject background;
    public PlayerSaveObj playerSave;

    private LoadingCanvasComponent loadingCanvas;

    /// <summary>
    /// Static, so the flag outlives this object and the music is not restarted each time the menu
    /// reopens; CloseAnim clears it so the next open plays it again.
    /// </summary>
    private static bool musicPlaying;

    bool canFinishLoading;

    void Start()
    {
        if (!musicPlaying)
        {
            AudioControlSystem.PlayMusic("event:/Music/m22 HeroUnlock Quiet", 2.0f);
            musicPlaying = true;
        }

        // A canvas without a camera is given the main camera.
        if (GetComponent<Canvas>().worldCamera == null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        if (ControlBarRemaster.instance != null)
        {
            ControlBarRemaster.instance.ShowBar();
            ControlBarRemaster.instance.DisplayTitle("DECK_MENU");
        }
    }

    public void OpenHeroDeck()
    {

        FinishOpenHeroDeck();
    }

    private void FinishOpenHeroDeck()
    {
        // Finishes the overlay left by OpenDeckCustomise if one is still held.
        if (loadingCanvas != null)
        {
            loadingCanvas.Finish_Loading();
        }

        // Closing the current panel before opening moves the animator to the requested one.
        background.GetComponent<MenuPanelAnimator>().ClosePanel();
        background.GetComponent<MenuPanelAnimator>().OpenPanel(2);
    }

    public void OpenDeckCustomise()
    {
        loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")).GetComponent<LoadingCanvasComponent>();
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.fullBackgrund);

        background.GetComponent<MenuPanelAnimator>().ClosePanel();
        background.GetComponent<MenuPanelAnimator>().OpenPanel(10);
    }

    public void CloseAnim()
    {
        musicPlaying = false;
        background.GetComponent<MenuPanelAnimator>().ReturnToMain();
    }
}
