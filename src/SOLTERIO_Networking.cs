/*
 * Defines the packet sent over the socket. Serialize writes a 4-byte payload length, a 4-byte
 * PacketType and then the Deflate-compressed data. Deserialize reads the type from bytes 4 to 7
 * and decompresses everything after that 8-byte header.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;


public class PacketEventArgs
{
    public NetWorkPacket Packet;
    public NetworkPlayer Player;
}

public class NetWorkPacket
{
    public PacketType Type { get; internal set; }
    public PacketData Data { get; internal set; }

    public NetWorkPacket()
    {
        Type = PacketType.Message;
        Data = new PacketData();
    }

    internal static NetWorkPacket Deserialize(List<byte> message)
    {
        NetWorkPacket packet = new NetWorkPacket();

        // BitConverter uses the machine's byte order, so both ends must share it for the type to
        // read back correctly.
        int packetType = BitConverter.ToInt32(message.GetRange(4,4).ToArray(),0);

        packet.Type = (PacketType)packetType;
        packet.Data.data = MVP_DataMethods.uncompressData(message.ToArray());
        return packet;
    }

    internal byte[] Serialize()
    {
        List<byte> message = new List<byte>();
        byte[] bytes = MVP_DataMethods.compressData(Data.data);

        // The length counts only the compressed bytes, not the 8-byte header. For example, 50
        // compressed bytes give a 58-byte message.
        message.AddRange(BitConverter.GetBytes(bytes.Length));
        message.AddRange(BitConverter.GetBytes((int)Type));
        message.AddRange(bytes);
        
        return message.ToArray();
    }
}

public class PacketData
{
    public byte[] data;

    public PacketData(string text)
    {
        this.data = System.Text.Encoding.UTF8.GetBytes(text);
        System.Text.StringBuilder sb = new System.Text.StringBuilder("Byte: ");
        foreach (var b in data)
        {
            sb.Append(b);
        }
    }

    public PacketData() { }
}
