/*
 * ScriptableObject asset that holds bot data for each hero: a logic function name, base want and
 * threat values, and a BotHeroWeightObj of modifiers.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "BotWeightDefineObj", menuName = "GameData/BotWeightDefineObj")]
public class BotHeroAI : ScriptableObject
{
    [SerializeField]
    public List<Hero> weightList;

    [System.Serializable]
    public struct Hero
    {
        public string logicFunction;
        [SerializeField]
        public MainMenuHeroScoll.Heroes heroID;
        public float baseWant;
        public float baseThreat;
        public BotHeroWeightObj logicModifiers;
    }
}
