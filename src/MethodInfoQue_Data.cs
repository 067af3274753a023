using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class MethodInfoQue_Data : ScriptableObject
{
    //functions need an object because they need the key and the argument.
    public Queue<MethodInfo_data> dataList = new Queue<MethodInfo_data>();
}

/// <summary>
/// A queued call: ID picks the handler and data carries its argument. ID stays -1 when the empty
/// constructor is used.
/// </summary>
[System.Serializable]
public class MethodInfo_data
{
    public object data;
    public int ID = -1;
    public MethodInfo_data(int ID,object data)
    {
        this.ID = ID;
        this.data = data;
    }
    public MethodInfo_data()
    {
    }
}
