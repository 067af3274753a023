/*
 * Serializable reference to IntList_data assets holding List<int> values.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class IntList_Reference : BaseReference<IntList_data, List<int>, CopyableIntList>
{
}
