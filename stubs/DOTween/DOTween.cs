// Stand-in for DOTween (namespace DG.Tweening): the game's files only import the namespace and, with
// `using static`, DOTweenModuleUnityVersion; they call nothing from it.
namespace DG.Tweening
{
    public static class DOTweenModuleUnityVersion { }
}
