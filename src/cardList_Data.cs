/*
 * Card list data asset. deepCopy returns a new list that holds the same CardData entries, or an
 * empty list when value is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyableCardDataList : CopyableType<List<CardData>>
{
    public List<CardData> value;
    public List<CardData> deepCopy()
    {
        if (value != null)
            return new List<CardData>(value);
        else return new List<CardData>();
    }
}
[CreateAssetMenu(fileName = "cardList", menuName = "System/Card List")]
public class cardList_Data : DataUnit<CopyableCardDataList, List<CardData>>
{

}
