// Stand-ins for outside namespaces that game files import but use nothing from (Ink, I2 Localization, RestClient).
namespace Ink.Runtime { internal static class NamespaceMarker_Ink_Runtime { } }
namespace Ink.Parsed { internal static class NamespaceMarker_Ink_Parsed { } }
namespace I2.Loc { internal static class NamespaceMarker_I2_Loc { } }
namespace Proyecto26 { internal static class NamespaceMarker_Proyecto26 { } }
