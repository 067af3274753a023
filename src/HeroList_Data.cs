/*
 * CopyableHeroList's deepCopy returns a new list that holds the same HeroData assets, or an empty
 * list when value is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class CopyableHeroList : CopyableType<List<HeroData>>
{
    public List<HeroData> value;
    public List<HeroData> deepCopy()
    {
        if (value != null)
            return new List<HeroData>(value);
        else return new List<HeroData>();
    }
}

[CreateAssetMenu(fileName = "heroList", menuName = "System/Hero List")]
public class HeroList_Data : DataUnit<CopyableHeroList ,List<HeroData>>
{
}
