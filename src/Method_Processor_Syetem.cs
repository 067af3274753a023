/*
 * Each frame with a non-empty queue, one MethodInfo_data entry is dequeued and its payload is
 * passed to the Method_Event whose id matches the entry's ID. An entry with no matching id is
 * dequeued anyway, so it is lost without any event running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Method_Processor_Syetem : MonoBehaviour
{
    [System.Serializable]
    public class ObjectEvent : UnityEvent<object> { }

    [System.Serializable]
    public struct Method_Event
    {
        public string name;
        public int id;
        public ObjectEvent someEvent;
    }



    public MethodInfoQue_Data methodQue;
    public List<Method_Event> methodEvents;
    MethodInfo_data data;
    public bool DebugSwitch;
    void Update()
    {
        if(DebugSwitch && methodQue.dataList.Count > 0)
        {
            Debug.Log("Methods to Process: " + methodQue.dataList.Count);
        }
        
        if (methodQue.dataList.Count > 0)
        {
            data = methodQue.dataList.Dequeue();
            foreach (Method_Event methodEvent in methodEvents)
            {
                if (data.ID == methodEvent.id)
                {
                    Debug.Log( data.ID.ToString() + "Methods to Process: " + methodQue.dataList.Count);
                    methodEvent.someEvent.Invoke(data.data);
                    // Stopping here means that when several events share an id, only the first one
                    // in list order runs.
                    break;
                }
            }


        }




    }
}
