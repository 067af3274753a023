/*
 * Times the current press: mouse or touch down resets counter, each Repaint event while held adds
 * Time.deltaTime, and release stops the counting.
 */
using UnityEngine;

public class TapEvents : MonoBehaviour
{
    public bool tapBegin;
    public Float_Refrence counter;
    // Start is called before the first frame update
    void Start()
    {
        
    }



    void OnGUI()
    {
        if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.TouchDown)
        {
            tapBegin = true;
            counter.value = 0.0f;
        }
        if (tapBegin == true && Event.current.type == EventType.Repaint)
        {
            counter.value += Time.deltaTime;
        }
        if (Event.current.type == EventType.MouseUp || Event.current.type == EventType.TouchUp)
        {
            tapBegin = false;
        }
    }
}
