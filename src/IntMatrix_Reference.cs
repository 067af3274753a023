/*
 * Serializable reference to IntMatrix_data assets holding List<List<int>> values.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class IntMatrix_Reference : BaseReference<IntMatrix_data, List<List<int>>, CopyableIntMatrix>
{
}
