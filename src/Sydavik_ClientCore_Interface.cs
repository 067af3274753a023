/*
 * Creates the network client and handles each packet it receives. GetInfo and TimeCheck are
 * answered at once with the player ID or the room ID. RoomReady, PlayerJoinedRoom, HostLeft,
 * ReceiveGameData and GameStart are queued as methodInfo entries with codes 0 to 4, to be run
 * elsewhere. startClientWrapper needs Start to have created the client first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sydavik_ClientCore_Interface : MonoBehaviour
{
    AsyncClient _client;
    public NetworKPacket_Queue_Data sendQueue;
    public RoomData_Reference roomInfo;
    public Int_Reference PlayerId;

    /// <summary>
    /// One queued server command: ID selects the handler (0 room ready, 1 host left, 2 player
    /// joined, 3 game data, 4 game start), and data holds the decoded payload.
    /// </summary>
    [System.Serializable]
    public struct methodInfo
    {
        public int ID;

        public object data;
    }
    //Queue where server commands are stored to be processed by the "main thread" 
    public Queue<methodInfo> methodToCall = new Queue<methodInfo>();

    public void Start()
    {
        _client = new AsyncClient();
        _client.OnPacketReceived += delegate (object sender, PacketEventArgs e)
        {
            // Every payload is decoded as UTF-8, including those that are answered rather than
            // queued.
            string message = System.Text.Encoding.UTF8.GetString(e.Packet.Data.data);
            Debug.Log("Type: " + e.Packet.Type);
            NetWorkPacket reply;
            switch (e.Packet.Type)
            {
                case PacketType.GetInfo:
                    reply = new NetWorkPacket
                    {
                        Type = PacketType.GetInfo,
                        Data = new PacketData(PlayerId.value.ToString())
                    };
                    _client.Send(reply);
                    break;
                case PacketType.RoomReady:

                    var setupRoom = new methodInfo();
                    setupRoom.ID = 0;
                    setupRoom.data = message;
                    methodToCall.Enqueue(setupRoom);
          
                    break;
                case PacketType.PlayerJoinedRoom:

                    var JoinedRoom = new methodInfo();
                    JoinedRoom.ID = 2;
                    JoinedRoom.data = message;
                    methodToCall.Enqueue(JoinedRoom);
                    break;
                case PacketType.TimeCheck:
                    reply = new NetWorkPacket
                    {
                        Type = PacketType.TimeCheck,
                        Data = new PacketData(roomInfo.roomId.ToString())
                    };

                    _client.Send(reply);
                    break;
                case PacketType.HostLeft:

                    var Left = new methodInfo();
                    Left.ID = 1;
                    Left.data = message;
                    methodToCall.Enqueue(Left);
                    break;
                case PacketType.ReceiveGameData:

                    var HuntData = new methodInfo();
                    HuntData.ID = 3;
                    HuntData.data = message;
                    methodToCall.Enqueue(HuntData);
                    break;
                case PacketType.GameStart:
                    var GameData = new methodInfo();
                    GameData.ID = 4;
                    // GameStart carries no data, so an empty string is queued.
                    GameData.data = "";

                    methodToCall.Enqueue(GameData);

                    break;
            }
        };

    }

    /// <summary>
    /// Reads the two queue counts but does nothing with them.
    /// </summary>
    public void Update()
    {
        int value = sendQueue.Value.Count;

        value = methodToCall.Count;
    }

    /// <summary>
    /// Start must run first, because _client is null until then.
    /// </summary>
    public void startClientWrapper()
    {
        _client.StartClient();
    }
}
