/*
 * Drives the notice canvas kept from boot over the open main menu. Each test queues notices or
 * pushes through NewNotification, then reads the text shown through BootScene.ShownNotice or the
 * push panel's label, and presses buttons by their place in the notice's hierarchy. The
 * constructor opens the menu and waits for any boot push to hide, so each test starts with a free
 * canvas.
 */
using System;
using UnityEngine;
using Xunit;
using static MenuParts;
using static NotificationMaster;

// The notice canvas the boot keeps (NotificationMaster), over the main menu: texts from Resources/NotificationText, buttons, push notices.
public class NoticeTests : MenuTest
{
    NotificationMaster Notices => Scene.Notices;
    GameObject Push => Get<GameObject>(Notices, "Push");

    public NoticeTests()
    {
        OpenMenu();
        // The wait lasts at most 6 seconds; if the push is still active then, the constructor's
        // assertion fails before the test body runs.
        Assert.True(RunUntil(() => !Push.activeSelf, 6));  // a push from the boot closes first
    }

    /// <summary>
    /// Finds the yes button as child 0 of child 3 of the first object named Notice(Clone) and calls
    /// its baseAction directly, so a change in the notice prefab's child order breaks every press.
    /// </summary>
    void PressYes() => Notices.transform.Find("Notice(Clone)").GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.Invoke();

    [Fact]
    public void ANoticeShowsItsTextAndYesRunsItsPassThenTheNextShows()
    {
        Get<TMPro.TMP_InputField>(Menu.Menu, "input").text = "zz99";
        Menu.Buttons["Find Room"].onClick.Invoke();
        Assert.True(RunUntil(() => BootScene.ShownNotice() == "ROOM NOT FOUND: No room has this code."));
        int passed = 0;
        Notices.NewNotification(new notification(43, NotificationType.notice, -1, () => passed++, () => passed--));
        Engine.RunFor(1);
        // Pointed at, the yes button lights up gold with a black label.
        GameObject yes = Notices.transform.Find("Notice(Clone)").GetChild(3).GetChild(0).gameObject;
        UnityEngine.EventSystems.ExecuteEvents.Execute(yes, new UnityEngine.EventSystems.PointerEventData(null), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        ColorUtility.TryParseHtmlString("#E2BF68", out Color gold);
        Assert.Equal((gold, Color.black), (yes.GetComponent<UnityEngine.UI.Image>().color, yes.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().color));
        // This yes belongs to the room-not-found notice, whose action is not the counter. The
        // press closes it and lets notice 43, queued behind it, show, which is why passed is still
        // 0 afterwards.
        PressYes();
        Assert.True(RunUntil(() => BootScene.ShownNotice() == "KEEP SETTINGS: Keep the new settings? Without an answer they go back in 15 seconds.", 5));
        Assert.Equal(0, passed);
        Engine.RunFor(1);
        PressYes();
        Assert.Equal(1, passed);
        Assert.True(RunUntil(() => BootScene.ShownNotice() == null));
    }

    [Fact]
    public void APushNoticeShowsItsTextAndClosesByItself()
    {
        bool passed = false;
        GameObject push = Push;
        Notices.NewNotification(new notification(53, NotificationType.push, 1f, () => passed = true));
        Assert.True(push.activeSelf);
        Assert.Equal("INVITE SENT", push.transform.GetChild(0).GetChild(1).GetComponent<TMPro.TMP_Text>().text);
        Assert.True(RunUntil(() => !push.activeSelf && passed, 6));
        Notices.NewNotification(new notification(54, NotificationType.notice, -1, null));
        Assert.StartsWith("FRIEND REQUEST:", BootScene.ShownNotice());
    }

    [Fact]
    public void ANoticeWithAnUnknownIdShowsNothingAndLeavesTheCanvasFree()
    {
        // An unknown id makes NewNotification throw. The checks after it show that nothing was
        // left on screen and that the next notice still displays at once.
        Assert.Throws<IndexOutOfRangeException>(() => Notices.NewNotification(new notification(999, NotificationType.notice, -1, null)));
        Assert.Null(BootScene.ShownNotice());
        Notices.NewNotification(new notification(42, NotificationType.notice, -1, null));
        Assert.Equal("ROOM NOT FOUND: No room has this code.", BootScene.ShownNotice());
    }
}
