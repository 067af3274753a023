using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

// Screen fit: the camera's CameraAspect works out the canvas scale from the screen size, and each canvas's
// CanvasScaleHelper takes it up when the resolution changes.
public class ScreenFitTests : EngineTest
{
    readonly Camera cam;
    readonly CanvasScaler canvas, inverted;
    int changes;

    public ScreenFitTests()
    {
        var library = SceneWiring.Build<System_Scriptable_Data_Library>("Data Library");
        library.Get_Float_Data("CanvasScale").value = 0.5f;
        cam = SceneWiring.Build<Camera>("Main Camera", c =>
        {
            c.gameObject.AddComponent<UniversalAdditionalCameraData>();
            c.gameObject.AddComponent<CameraAspect>().canvas_scale = library.Get_Float_Data("CanvasScale");
            c.GetComponent<CameraAspect>().nonStandardRes = true;
        });
        canvas = SceneWiring.Build<CanvasScaler>("Canvas", c => c.gameObject.AddComponent<CanvasScaleHelper>());
        inverted = SceneWiring.Build<CanvasScaler>("Inverted", c => c.gameObject.AddComponent<CanvasScaleHelper>().invert = true);
        EventManager.StartListening("ResolutionChanged", () => changes++);
        Engine.Step();
    }

    [Theory]
    [InlineData(1920, 1080, 0f, 1f, 1f)]      // 16:9 fills the screen
    [InlineData(1024, 768, 0f, 1f, 1f)]       // 4:3 fills the screen
    [InlineData(2560, 1080, 1f, 0.75f, 1f)]   // 21:9 is pillarboxed to 16:9
    [InlineData(1280, 1024, 0f, 1f, 0.9375f)] // 5:4 is letterboxed to 4:3
    public void TheCanvasScaleFollowsTheScreen(int width, int height, float match, float viewWidth, float viewHeight)
    {
        Screen.SetResolution(width, height, true);
        Engine.Step(2);
        Assert.Equal(width == 1920 ? 0 : 1, changes);
        Assert.Equal(match, canvas.matchWidthOrHeight);
        Assert.Equal(1 - match, inverted.matchWidthOrHeight);
        Assert.Equal(viewWidth, cam.rect.width, 3);
        Assert.Equal(viewHeight, cam.rect.height, 3);
        Assert.Equal((1 - viewWidth) / 2, cam.rect.x, 3);
    }

    [Fact]
    public void AStandardCameraLetterboxesAt4To3()
    {
        cam.GetComponent<CameraAspect>().nonStandardRes = false;
        Screen.SetResolution(1024, 768, true);
        Engine.Step(2);
        Assert.Equal((1f, 0.75f, 0.125f), (cam.rect.width, cam.rect.height, cam.rect.y));
    }
}
