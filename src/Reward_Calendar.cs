/*
 * Defines a Unity asset holding an ordered list of calendar rewards, each pairing a reward kind
 * with a string value.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Reward_Calendar", menuName = "GameData/Reward_Calendar")]
public class Reward_Calendar : ScriptableObject
{
    public List<cal_reward> entries;

    [System.Serializable] public struct cal_reward
    {
        public rewardType reward;
        public string value;
    }

    [System.Serializable] public enum rewardType
    {
        monera,
        rewardPoints,
        skin,
    }
}
