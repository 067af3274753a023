/*
 * Handles packets without a server connection. recivePacket decodes the payload as UTF-8 text and
 * queues game-data packets on the shared methodQueue with code 4 for later processing. Heartbeats
 * are only logged, and any other type is logged as an error. Start stores the instance in static
 * me.
 */
using System;
using System.Text;
using UnityEngine;
using AppleAuth.Native;
using Newtonsoft.Json;

public class Offline_Server : MonoBehaviour
{
    public MethodInfoQue_Data methodQueue;
    public static Offline_Server me;
    // Start is called before the first frame update
    void Start()
    {
        me = this;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void recivePacket(NetWorkPacket p)
    {
        Debug.Log("recived ofline of: "+p.Type);
        string str = Encoding.UTF8.GetString(p.Data.data);

        switch (p.Type)
        {
            case PacketType.ReceiveGameData:
                methodQueue.dataList.Enqueue(new MethodInfo_data(4, str));
                break;
            case PacketType.Heartbeat:
                Debug.Log("heart beat packet");
                break;
            default:
                Debug.LogError("not yet implemented: "+str);
                break;
        }
    }
}
