using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyableIntMatrix : CopyableType<List<List<int>>>
{
    public List<List<int>> value;
    /// <summary>
    /// Copies the outer list and each row list, so editing a row of the copy does not
    /// change value.
    /// </summary>
    public List<List<int>> deepCopy()
    {
        if (value != null)
            return value.ConvertAll(row => row != null ? new List<int>(row) : null);
        else return new List<List<int>>();
    }
}

[CreateAssetMenu(menuName = "System/Matrix<Integer> Storage")]
public class IntMatrix_data : DataUnit<CopyableIntMatrix, List<List<int>>>
{
}
