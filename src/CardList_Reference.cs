/*
 * Serializable BaseReference specialization for a List<CardData> backed by cardList_Data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class CardList_Reference : BaseReference<cardList_Data, List<CardData>, CopyableCardDataList>
{

}
