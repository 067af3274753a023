// Stand-in for Unity's UnityEngine.U2D, a namespace the game imports without using.
namespace UnityEngine.U2D { internal static class NamespacePlaceholder { } }
