/*
 * Serializable BaseReference specialization for a List<bool> backed by boolList_Data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class BoolList_Reference : BaseReference<boolList_Data, List<bool>, CopyableBoolList>
{

}
