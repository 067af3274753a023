/// <summary>Ids of the match states in Core_Hook_System's list.</summary>
public enum CORE_STATES
{
    PRE_GAMEPLAY_VFX = 1
}
