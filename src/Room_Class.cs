/// <summary>Room game modes as the room's game type holds them.</summary>
public class Room_Class
{
    public enum Game_Mode
    {
        Hero = 1
    }
}
