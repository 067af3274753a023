/*
 * Wraps an info string in a PacketData under a given PacketType. makePacket enqueues the packet on
 * the assigned queue, givePacket only returns it, and Start publishes this instance through the
 * static me.
 */
using UnityEngine;

public class PacketMaker : MonoBehaviour
{
    public NetworKPacket_Queue_Data data;
    public static PacketMaker me;
    public void Start()
    {
        me = this;
    }
    public void makePacket(PacketType type, string info = "")
    {
        
        NetWorkPacket p = new NetWorkPacket();
        p.Type = type;
        p.Data = new PacketData(info); 
        data.Value.Enqueue(p);
    }

    public NetWorkPacket givePacket(PacketType type, string info)
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = type;
        p.Data = new PacketData(info);
        return p;
        
    }
}
