/*
 * Serializable BaseReference specialization for a float backed by a Float_Data asset.
 */
using System;
using UnityEngine;
[Serializable]
public class Float_Refrence : BaseReference<Float_Data, float, CopyableFloat>
{

}
