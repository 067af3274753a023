using System;
using UnityEngine;
using Xunit;
using static NotificationMaster;

// The notice canvas of the booted client (NotificationMaster): texts from Resources/NotificationText, buttons, push notices.
public class NoticeTests : ServerTest
{
    NotificationMaster Notices => Scene.Notices;
    GameObject Push => (GameObject)typeof(NotificationMaster).GetField("Push", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Notices);

    public NoticeTests()
    {
        StartServer();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        Assert.True(RunUntil(() => !Push.activeSelf, 6));  // a boot push (a packet error) closes first
    }

    void PressYes() => Notices.transform.Find("Notice(Clone)").GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.Invoke();

    [Fact]
    public void ANoticeShowsItsTextAndYesRunsItsPassThenTheNextShows()
    {
        int passed = 0;
        Notices.NewNotification(new notification(43, NotificationType.notice, -1, () => passed++, () => passed--));
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.Equal("RESET SETTINGS: Put every setting back to its default?", BootScene.ShownNotice());
        Engine.RunFor(1);
        PressYes();
        Assert.Equal(1, passed);
        Assert.True(RunUntil(() => BootScene.ShownNotice() == null));
        Notices.StartCoroutine(Notices.NewNotificationAsync(new notification(46, NotificationType.notice, -1, null)));
        Assert.True(RunUntil(() => BootScene.ShownNotice() == "CONNECTION LOST: The connection to the server was lost.", 5));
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
        Assert.StartsWith("REQUEST SENT:", BootScene.ShownNotice());
    }

    [Fact]
    public void ANoticeWithAnUnknownIdShowsNothingAndLeavesTheCanvasFree()
    {
        Assert.Throws<IndexOutOfRangeException>(() => Notices.NewNotification(new notification(999, NotificationType.notice, -1, null)));
        Assert.Null(BootScene.ShownNotice());
        Notices.NewNotification(new notification(42, NotificationType.notice, -1, null));
        Assert.Equal("ROOM NOT FOUND: No room has this code.", BootScene.ShownNotice());
    }
}
