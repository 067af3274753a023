/*
 * Asset that gathers chapter assets into one ordered list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "Chapter_Library_Info", menuName = "GameData/Chapter_Library_Info", order = 0)]
public class ChapterLibraryObj : ScriptableObject
{
    public List<ChapterInfo> Chapters;

}
