public static class MatchFinder
{
    /// <summary>Notification text ids of the matchmaking notices that show a platform's button picture.</summary>
    public enum MatchMaking_Text_PopUps { Too_Many_Heads, Too_Many_Bodies }
}
