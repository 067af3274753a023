/*
 * Value yields ConstantValue when UseConstant is set, otherwise the data asset's RuntimeValue.
 */
using System;
using UnityEngine;

[System.Serializable]
public class StoreItem_Reference
{
	public bool UseConstant;
	public StoreItem ConstantValue;
	public StoreItem_Data data;
	public StoreItem Value
	{
		get { return UseConstant ? ConstantValue : data.RuntimeValue; }
	}
}
