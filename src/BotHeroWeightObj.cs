/*
 * ScriptableObject asset of weight entries for one hero. Each entry weights another hero found in
 * a location (to summon, your side or opponent side) and on a side.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "BotHeroWeightObj", menuName = "GameData/BotHeroWeightObj")]
public class BotHeroWeightObj : ScriptableObject
{
    [SerializeField]
    private string heroName;
    public weightBlock[] wantWeights;
    public weightBlock[] threatWeights;

    public enum Locations { toSummon, yourSide, opponentSide }
    public enum Sides { noSide, lightSide, darkSide }

    [System.Serializable]
    public struct weightBlock
    {
        public Locations inList;
        public MainMenuHeroScoll.Heroes hero;
        public float weight;
        public Sides inSide;
    }
}
