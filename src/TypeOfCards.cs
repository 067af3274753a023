/// <summary>Card types as CardData.CardType holds them: 5 energy, 6 trial (spell) cards.</summary>
public enum TypeOfCards
{
    Energy = 5,
    Trial = 6
}
