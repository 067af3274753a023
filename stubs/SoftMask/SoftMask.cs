// Stand-in for the soft-mask UI plug-ins: Coffee.UISoftMask.SoftMask (a component switched on and off; nothing is
// masked or drawn), and the namespaces Coffee.UIExtensions and SoftMasking, which the game imports without using.
namespace Coffee.UISoftMask
{
    public class SoftMask : UnityEngine.MonoBehaviour { }
}

namespace Coffee.UIExtensions { internal static class NamespacePlaceholder { } }

namespace SoftMasking { internal static class NamespacePlaceholder { } }
