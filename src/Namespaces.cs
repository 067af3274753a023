// Namespaces and static classes that files import but use nothing from.
namespace Globals { public static class Enums { } }
/// <summary>
/// Each of these four static classes is empty, so a using static directive naming one compiles but
/// brings no members into scope.
/// </summary>
public static class Trial_Literals { }
public static class InGame_References { }
public static class Manager_Quests { }
public static class GameplayItemDataInfo { }
namespace Options { static class Marker { } }
namespace UI_Menu_Trial_LogicReferences { static class Marker { } }
namespace Kickers.Audio { static class Marker { } }
namespace BTween { static class Marker { } }
namespace CG { static class Marker { } }
namespace USE_ScriptableObjectDropdown { static class Marker { } }
namespace DALVELOR_Input { static class Marker { } }
