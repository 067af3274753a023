using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyableIntMatrix : CopyableType<List<List<int>>>
{
    public List<List<int>> value;
    /// <summary>
    /// Copies only the outer list. The row lists are shared, so editing a row of the copy also
    /// changes value.
    /// </summary>
    public List<List<int>> deepCopy()
    {
        if (value != null)
            return new List<List<int>>(value);
        else return new List<List<int>>();
    }
}

[CreateAssetMenu(menuName = "System/Matrix<Integer> Storage")]
public class IntMatrix_data : DataUnit<CopyableIntMatrix, List<List<int>>>
{
}
