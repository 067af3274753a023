using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ShopTabMaster : MonoBehaviour {
    public GameObject TabToEnableOnMenuOpen;
    public GameObject TabButtonToEnableOnMenuOpen;

    /// <summary>
    /// Each time the shop opens, it resets to the default tab, both showing it and selecting its
    /// button.
    /// </summary>
    private void OnEnable ()
    {
        // Open on original tab
        TabToEnableOnMenuOpen.SetActive(true);
        TabButtonToEnableOnMenuOpen.GetComponent<MenuTabMaster>().OnClick();
        TabButtonToEnableOnMenuOpen.GetComponent<Button>().onClick.Invoke();
        // Repeats the selection on the next frame so a tab opened during this frame is overridden.
        StartCoroutine(EnableEnforcer());
    }

    IEnumerator EnableEnforcer ()
    {
        // Bandaid for if the other panel can be left open (runs on next frame)
        yield return null;
        TabToEnableOnMenuOpen.SetActive(true);
        TabButtonToEnableOnMenuOpen.GetComponent<MenuTabMaster>().OnClick();
        TabButtonToEnableOnMenuOpen.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Closes the tab that is open when another tab with a different object name asks for it.
    /// </summary>
    public static void CloseCurrentlyOpenPanel(string name)
    {
        if (ShopMaster.current != null && name != ShopMaster.current.name) {
            // Trigger closing of the other panel
            ShopMaster.current.CloseMenu();
        }
    }
}
