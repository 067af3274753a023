/*
 * sendWrapper wraps the given text in a Chat packet and sends it through the client.
 */
using UnityEngine;

public class WebCommunicationTestB_Interface : MonoBehaviour
{
    public Sydavik_Client_System client;

    public void sendWrapper(string inout)
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = PacketType.Chat;
        p.Data = new PacketData(inout);
        
        client.Send(p);
    }
}
