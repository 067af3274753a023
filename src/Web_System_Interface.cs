/*
 * Passes each received game-data payload to every listed New_SOLTERIO_WebData, which applies only
 * entries matching its own dataID.
 */
using UnityEngine;

public class Web_System_Interface : MonoBehaviour
{
    public New_SOLTERIO_WebData[] SOLTERIO_Data_List;
    
    public void processData(object o)
    {
        foreach (var data in SOLTERIO_Data_List)
        {
            data.reciveData(o);
        }
    }
}
