/// <summary>
/// Opening and closing a row's submenu: an open row's controls take input until cancel, another
/// row opening ("changeMenu") or the menu closing its prompts ("closeButton") shuts it again.
/// </summary>
public partial class NewSettingsButton
{
    void ActivateSubmenu()
    {
        // The "changeMenu" sent just before closed any other open row and cleared the flag.
        submenuIsActive = true;
        EventManager.StartListening("changeMenu", InactiveSubmenu);
        EventManager.StartListening("closeButton", InactiveSubmenu);
        ActivateButton();
        StartCoroutine(WaitForSelect());
    }

    void InactiveSubmenu()
    {
        EventManager.StopListening("changeMenu", InactiveSubmenu);
        EventManager.StopListening("closeButton", InactiveSubmenu);
        active = false;
        submenuIsActive = false;
        DeactivateButton();
    }

    void OnDestroy()
    {
        EventManager.StopListening("changeMenu", InactiveSubmenu);
        EventManager.StopListening("closeButton", InactiveSubmenu);
    }
}
