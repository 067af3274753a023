using UnityEngine;

/// <summary>
/// Sits on a menu panel's background. ClosePanel plays the close animation and destroys the panel;
/// OpenPanel hands the main menu the next panel to open through MainMenuPanel.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class MenuPanelAnimator : MonoBehaviour
{
    public void ClosePanel()
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        group.interactable = false;
        group.blocksRaycasts = false;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1.05f, 1.05f, 1f), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(group, 0f, 0.3f).setEaseOutExpo();
        // The panel is destroyed after the 0.4 s close tween.
        GameObject panel = transform.root.gameObject;
        LeanTween.delayedCall(gameObject, 0.5f, () => { Destroy(panel); });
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
