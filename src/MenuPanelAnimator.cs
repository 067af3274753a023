using UnityEngine;

/// <summary>
/// On a menu panel's background: closes the panel and asks the main menu to open another, by
/// setting MainMenuPanel and raising "mainMenuOpen" (MainMenu_Interface.OpenMenu).
/// </summary>
public class MenuPanelAnimator : MonoBehaviour
{
    public void ClosePanel()
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.interactable = false;
            group.blocksRaycasts = false;
            LeanTween.alphaCanvas(group, 0f, 0.3f).setEaseOutExpo();
        }
        GameObject panel = transform.root.gameObject;
        LeanTween.delayedCall(panel, 0.5f, () => Destroy(panel));
    }

    public void OpenPanel(int panel)
    {
        System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel").value = panel;
        EventManager.TriggerEvent("mainMenuOpen");
    }

    public void ReturnToMain()
    {
        ClosePanel();
        OpenPanel(0);
    }
}
