/*
 * Observable int list data asset. deepCopy builds a new ObservableCollection with the same ints,
 * so handlers subscribed to the original's change events don't fire for the copy.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class CopyableObservableIntList : CopyableType<ObservableCollection<int>>
{
    public ObservableCollection<int> value;
    public ObservableCollection<int> deepCopy()
    {
        if (value != null)
            return new ObservableCollection<int>(value);
        else return new ObservableCollection<int>();
    }
}

[CreateAssetMenu(menuName = "System/ObservableList<Integer> Storage")]
public class ObservableList_Data : DataUnit<CopyableObservableIntList, ObservableCollection<int>>
{
}
