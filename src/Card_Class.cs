/// <summary>Card type and suit codes, with the values CardData holds (see Hand_To_UI.cardNumberToUIID).</summary>
public class Card_Class
{
    public enum Card_Type
    {
        Spell = 5
    }

    public enum Card_Suit
    {
        earth = 1,
        wind = 2,
        fire = 3,
        chaos = 4
    }
}
