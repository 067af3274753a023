/*
 * Serializable reference to stringList_Data assets holding List<string> values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StringList_Reference : BaseReference<stringList_Data, List<string>, CopyableStringList>
{

}
