/*
 * Asset describing one title: its ID, unlock and game types, description key, unlock target and
 * parameter, optional achievement and stat names, and its runtime progress.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Title_Data", menuName = "GameData/Title Data")]
public class Title_Data : ScriptableObject
{
    public int titleID;
    public TITLE_UNLOCK_TYPE titleUnlockType;
    public TITLE_GAME_TYPE gameType;
    public string DescriptionKey;
    public int totalToUnlock;
    public string unlockParam;
    public bool unlocked;
    
    [Header("Achievement data: (see code for more details, leave blank in most cases)")]
    public string achievementTitle;
    public string statTitle;

    [Header("Runtime Values")]
    public int currentProgress;
}
