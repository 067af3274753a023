/*
 * Wraps a UnityEvent so that deepCopy returns a new event whose single listener invokes the
 * wrapped one; Event_Data and EventInstance plug this into the generic data types.
 */
using UnityEngine;
using UnityEngine.Events;

public class CopyableEvent : CopyableType<UnityEvent>
{
    public UnityEvent value;
    public UnityEvent deepCopy()
    {
        UnityEvent toSend = new UnityEvent();
        // The copy reads value when it is invoked, so listeners added to the wrapped event later
        // still run through it; a null value gives an empty event.
        if(value != null)
        toSend.AddListener(() => { value.Invoke(); });
        return toSend;
    }
}

[CreateAssetMenu(fileName = "Event Data", menuName = "System/Event Data")]
public class Event_Data : DataUnit<CopyableEvent, UnityEvent>
{
    
}

[System.Serializable]

public class EventInstance : BaseReference<Event_Data, UnityEvent, CopyableEvent>
{

}
