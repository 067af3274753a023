/*
 * Serializable reference to HeroList_Data assets holding List<HeroData> values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HeroList_Reference : BaseReference<HeroList_Data, List<HeroData>, CopyableHeroList>
{
}
