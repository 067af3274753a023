/*
 * Story chapter asset holding image, title and completion keys, a list of unlock keys and its
 * sub-chapters. ImageKey defaults to "CrownMageCircle".
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "Story_Chapter_Info", menuName = "GameData/Story_Chapter_Info", order = 0)]
public class ChapterInfo : ScriptableObject
{
    public string ImageKey = "CrownMageCircle";
    public string TitleKey;
    public string CompletionKey;

    public string[] UnlockKeys;
    public SubChapterInfo[] SubChapters;

}
