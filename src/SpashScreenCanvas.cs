using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The splash that ends the boot: it fades in with the signed-in player's name and a start button.
/// Signed in, start goes on to the main menu; otherwise it opens the account canvas, and the menu
/// follows once a sign-in has loaded the save ("ExitSplash").
/// </summary>
public class SpashScreenCanvas : MonoBehaviour
{
    [SerializeField] CanvasGroup group;
    [SerializeField] Button startButton;
    [SerializeField] TextMeshProUGUI playerText;
    [SerializeField] int mainMenuScene = 1;

    public void Open_Menu()
    {
        PlayerSaveObj playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        EventManager.StartListening("ExitSplash", Exit_Splash);
        playerText.text = playerSave.isLoggedIn ? playerSave.playerName.value : "";
        startButton.onClick.AddListener(Start_Pressed);
        group.alpha = 0;
        LeanTween.alphaCanvas(group, 1f, 0.5f).setEaseOutExpo();
    }

    async void Start_Pressed()
    {
        if (System_Scriptable_Data_Library.instance.UI_PlayerSave.isLoggedIn)
            Exit_Splash();
        else
            Instantiate(await Resource_Master.Get_GameObject("AccountCanvas"));
    }

    void Exit_Splash()
    {
        EventManager.StopListening("ExitSplash", Exit_Splash);
        startButton.onClick.RemoveListener(Start_Pressed);
        Login_Menu_Interface.lastInstantiatedInterface.loadScene(mainMenuScene);
    }

    /// <summary>
    /// Keeps the first letter of the name and the domain: "player@example.com" gives
    /// "p*****@example.com".
    /// </summary>
    public static string ObfuscateEmail(string email)
    {
        int at = email.IndexOf('@');
        if (at < 1)
            return new string('*', email.Length);
        return email[0] + new string('*', at - 1) + email.Substring(at);
    }
}
