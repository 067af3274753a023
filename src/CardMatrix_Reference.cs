/*
 * Switches between an inline card matrix and a cardMatrix_Data asset's runtimeData; UseConstant
 * picks which one value reads and writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class CardMatrix_Reference
{
    public bool UseConstant = true;
    public List<List<CardData>> constantValue;
    public cardMatrix_Data data;
    public List<List<CardData>> value
    {
        get { return UseConstant ? constantValue : data.runtimeData; }
        set { if (UseConstant) constantValue = value; else data.runtimeData = value; }
    }
}
