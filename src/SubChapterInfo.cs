/*
 * Story sub-chapter data asset, creatable from the GameData menu, holding display keys, script
 * entry data, unlock and store keys, a parent ChapterInfo link and interlude unlock settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Story_SubChapter_Info", menuName = "GameData/Story_SubChapter_Info")]
[System.Serializable]
public class SubChapterInfo : ScriptableObject
{
    [Header("Chapter Display")]
    public string TitleKey;
    public string BackgroundImage;
    public int backgroundImagePos;

    [Header("Logic")]
    public string ScriptFileName;
    public string ScriptStartFlag;
    public string onCompleteUnlockKey;
    public bool HasTrial;

    public string[] UnlockKeys;

    public string[] storeRequirements;

    public ChapterInfo parentChapter;

    [Header("Interlude Extention")]
    public int CostToUnlock;
    public string ImageKey = "CrownMageCircle";
    public string SubtitleKey;
}
