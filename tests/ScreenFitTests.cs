using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Screen fit in the main menu: the camera's CameraAspect works out the canvas scale from the screen size,
// and the settings' canvases (CanvasScaleHelper) take it up when the resolution changes.
public class ScreenFitTests : MenuTest
{
    [Theory]
    [InlineData(1024, 768, 0f, 1f, 1f)]       // 4:3 fills the screen
    [InlineData(2560, 1080, 1f, 0.75f, 1f)]   // 21:9 is pillarboxed to 16:9
    [InlineData(1280, 1024, 0f, 1f, 0.9375f)] // 5:4 is letterboxed to 4:3
    public void TheCanvasScaleFollowsTheScreen(int width, int height, float match, float viewWidth, float viewHeight)
    {
        OpenMenu();
        Settings_Master settings = SettingsScreen.Open(Menu);
        Screen.SetResolution(width, height, true);
        Engine.Step(2);
        Assert.Equal(match, settings.ui_canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
        Assert.Equal(1 - match, settings.background_canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
        Rect view = Camera.main.rect;
        Assert.Equal(viewWidth, view.width, 3);
        Assert.Equal(viewHeight, view.height, 3);
        Assert.Equal((1 - viewWidth) / 2, view.x, 3);
    }
}
