using UnityEngine;

/// <summary>
/// Sends a heartbeat packet each time the timer passes timePerBeat.
/// </summary>
public class Client_Heartbeat : MonoBehaviour
{
    public PacketMaker packetMaker;
    public int failedHeartBeats;
    public float timePerBeat;
    public float time;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        if (time > timePerBeat)
        {
            // Resetting to zero drops the overshoot, so each beat lands slightly later than
            // timePerBeat.
            time = 0;
            sendHeartBeat();
        }
    }

    void sendHeartBeat()
    {
        packetMaker.makePacket(PacketType.Heartbeat, "");
    }
}
