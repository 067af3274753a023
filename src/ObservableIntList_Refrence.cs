/*
 * Serializable reference to ObservableList_Data assets holding ObservableCollection<int> values.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class ObservableIntList_Refrence : BaseReference<ObservableList_Data, ObservableCollection<int>, CopyableObservableIntList>
{
}
