/*
 * Serializable card record with a name and integer type, suit, spell type and id.
 */
using System;
using UnityEngine;
using FMODUnity;
[Serializable]
public class CardData
{
    public string CardName;

    public int CardType;
    public int CardSuit;
    public int SpellType;
    public int CardID;
}
