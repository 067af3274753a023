/// <summary>Card suits as CardData.CardSuit holds them; 1 to 4 are the red, yellow, blue and green elements.</summary>
public enum CardSuits
{
    Taurus = 1,
    Parthenos = 2,
    Aquarii = 3,
    Pluto = 4
}
