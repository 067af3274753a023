/*
 * Card matrix data asset that also keeps a runtime matrix, which OnAfterDeserialize sets from the
 * initialization matrix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CopyableCardDataMatrix : CopyableType<List<List<CardData>>>
{
    public List<List<CardData>> value;
    /// <summary>
    /// Only the outer list is new; the copy's rows are the same List&lt;CardData&gt; objects as
    /// value's rows.
    /// </summary>
    public List<List<CardData>> deepCopy()
    {
        if (value != null)
            return new List<List<CardData>>(value);
        else return new List<List<CardData>>();
    }
}

[CreateAssetMenu(fileName = "booList", menuName = "System/Card Matrix")]
public class cardMatrix_Data : DataUnit<CopyableCardDataMatrix, List<List<CardData>>>
{
    public List<List<CardData>> runtimeData;
    #region Initialization
    public List<List<CardData>> cardMatrixInitialization = new List<List<CardData>>();
    #endregion
    public void OnAfterDeserialize()
    {
        // runtimeData is set to the same list object as cardMatrixInitialization, so changing one
        // changes the other.
        runtimeData = cardMatrixInitialization;
    }
}
