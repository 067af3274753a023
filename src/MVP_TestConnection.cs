/*
 * Connects a Unity client to a TCP game server and turns the server's packets into UnityEvents on
 * the main thread. AsyncClient connects, reads the socket through async callbacks, splits the byte
 * stream into length-prefixed frames and raises OnPacketReceived for each one. MVP_TestConection
 * handles that event on the socket callback thread: it updates room state under a lock and queues
 * a methodInfo that Update later turns into an event call, one per frame. Outgoing packets go the
 * other way, into packetsQueue, and Update sends one per frame once Connect has produced a
 * connected socket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ThreadPriority = System.Threading.ThreadPriority;
using UnityEngine.Networking;

public class MVP_TestConection : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance whose Start runs; every later instance destroys its GameObject.
    /// </summary>
    public static MVP_TestConection mainClientInterface;
    
    public InputField Input;
    public string serverAddress = "127.0.0.1";
    /// <summary>
    /// Created in Start only for the instance that becomes mainClientInterface.
    /// </summary>
    AsyncClient _client;


    /// <summary>
    /// Chat text is appended here from the socket callback thread.
    /// </summary>
    public List<string> words;

    public Dictionary<int, string> usernames = new Dictionary<int, string>();

    /// <summary>
    /// Sent as decimal text in GetInfo replies and in NewRoom and FindFirstRoom requests.
    /// </summary>
    public int myID;
    
    /// <summary>
    /// Cleared when a TimeOut or HostLeft packet arrives.
    /// </summary>
    public bool inRoom;
    /// <summary>
    /// Static, so it outlives the instance; StartNewRoom sets it and ExitRoom reads and clears it.
    /// </summary>
    public static bool isHost;
    /// <summary>
    /// Parsed from the RoomReady payload, reset to -1 on TimeOut or HostLeft, and echoed back in
    /// TimeCheck replies.
    /// </summary>
    public int RoomId;
    
    /// <summary>
    /// Replaced in full by each PlayerJoinedRoom list and emptied on HostLeft.
    /// </summary>
    public List<int> playersInRoom;

    public MVP_WebUI webUI;

    /// <summary>
    /// Invoked from Update on the main thread, never from the socket handler.
    /// </summary>
    public UnityEvent OnRoomReady, OnHostLeftReceived, OnPlayerJoined;

    [System.Serializable] 
    public class MyObjectEvent : UnityEvent<object> { }
     /// <summary>
     /// Start replaces this with a new event object, so listeners must subscribe after Start runs;
     /// it is invoked with the game data text.
     /// </summary>
     public MyObjectEvent OnDataRecived;
     
     public UnityEvent OnGameStart;

    #region EventQueue
    [System.Serializable]
    public struct methodInfo
    {
        public int ID;
        public object data;
    }

    /// <summary>
    /// Shared by the socket callback thread, which enqueues, and Update, which dequeues; both lock
    /// on it.
    /// </summary>
    public Queue<methodInfo> methodToCall = new Queue<methodInfo>();

    #endregion

    #region TimeOut

    /// <summary>
    /// Cleared when a TimeCheckClient packet arrives.
    /// </summary>
    public bool timedOut = false;
    public float timeOutTimer = 5;
    public float timeSetValue = 5;
    #endregion
    
    /// <summary>
    /// Outgoing packets; filled by the Send methods and drained one per frame by Update.
    /// </summary>
    public Queue<NetWorkPacket> packetsQueue = new Queue<NetWorkPacket>();
    void Start()
    {
        // Only the first instance connects to the server and survives; a duplicate destroys itself
        // in the else branch.
        if (mainClientInterface == null)
        {
            mainClientInterface = this;
            OnDataRecived = new MyObjectEvent();
            DontDestroyOnLoad(this);
            _client = new AsyncClient();
            // This handler runs on the socket's callback thread, so it only changes fields and
            // queues methodInfo entries instead of invoking UnityEvents directly.
            _client.OnPacketReceived += ((_, e) =>
            {
                // The payload is decoded as UTF-8 text for every packet type, before the switch
                // chooses how to read it.
                string x = Encoding.UTF8.GetString(e.Packet.Data.data);

                Debug.Log("Type: " + e.Packet.Type);
                // The lock covers the whole switch, so Update never dequeues while a case is
                // halfway through changing state.
                lock (methodToCall)
                switch (e.Packet.Type)
                {
                    case PacketType.Chat:
                        words.Add(x);
                        break;
                    // The server asks for identity and gets myID back at once, sent from this
                    // thread without packetsQueue.
                    case PacketType.GetInfo:
                        NetWorkPacket infoPacket = new NetWorkPacket();
                        infoPacket.Type = PacketType.GetInfo;
                        infoPacket.Data = new PacketData(myID.ToString());
                        _client.Send(infoPacket);
                        break;
                    // The payload is the room number as text, for example "12" gives RoomId 12;
                    // the event is queued before the text is parsed.
                    case PacketType.RoomReady:
                        Debug.Log("Room Ready Text: "+ x);
                        methodInfo m = new methodInfo();
                        m.ID = 0;
                        m.data = null;
                        methodToCall.Enqueue(m);
                        Debug.Log("Room Ready Text B: "+ int.Parse(x, CultureInfo.GetCultureInfo("en-US")));
                        RoomId = int.Parse(x, CultureInfo.GetCultureInfo("en-US"));
                        break;
                    // The payload is a comma-separated list of player IDs, for example "3,7" gives
                    // playersInRoom [3, 7].
                    case PacketType.PlayerJoinedRoom:
                        string[] ids = x.Split(',');
                        playersInRoom.Clear();
                        foreach (var id in ids)
                        {
                            playersInRoom.Add(int.Parse(id, CultureInfo.GetCultureInfo("en-US")));
                        }
                        methodInfo b = new methodInfo();
                        b.ID = 2;
                        b.data = playersInRoom;
                        methodToCall.Enqueue(b);
                        break;
                    case PacketType.TimeOut:
                        Debug.Log("Kicked from room");
                        RoomId = -1;
                        inRoom = false;
                        break;
                    // Replies at once from this thread with the current RoomId, for example "-1"
                    // after leaving a room.
                    case PacketType.TimeCheck:
                        NetWorkPacket p = new NetWorkPacket();
                        p.Type = PacketType.TimeCheck;
                        p.Data = new PacketData(RoomId.ToString());
                        _client.Send(p);
                        break;
                    case PacketType.TimeCheckClient:
                        timedOut = false;
                        break;
                    case PacketType.HostLeft:
                        methodInfo l = new methodInfo();
                        l.ID = 1;
                        l.data = null;
                        methodToCall.Enqueue(l);
                        RoomId = -1;
                        inRoom = false;
                        playersInRoom.Clear();
                        break;
                    // The raw text, for example "0$5", goes to OnDataRecived as its object
                    // argument.
                    case PacketType.ReceiveGameData:
                        methodInfo n = new methodInfo();
                        n.ID = 3;
                        n.data = x;
                        methodToCall.Enqueue(n);
                        break;
                    case PacketType.GameStart:
                        methodInfo o = new methodInfo();
                        o.ID = 4;
                        o.data = "";
                        methodToCall.Enqueue(o);
                        break;
                }

            });
        }
        else
        {
            // Keeps a single client across scene reloads.
            Destroy(gameObject);
        }
        
    }

    public void Update()
    {
        // client stays null until ConnectCallback runs, so nothing is sent before the connect
        // attempt completes.
        if (_client.client != null)
        {
            // A lost connection quits the application.
            if (_client.client.Connected == false)
            {
                Debug.Log("Connection Cut Heck");
                Application.Quit();
            }
           else
           {
               // One packet per frame, so three queued sends take three frames to go out.
               if (packetsQueue.Count > 0)
               {
                   NetWorkPacket p = packetsQueue.Dequeue();
                   _client.Send(p);
               }

               // Debug key that logs the socket's state.
               if (UnityEngine.Input.GetKeyDown(KeyCode.P))
               {
                   Debug.Log("Socket Avavlible: " + _client.client.Available);
                   Debug.Log("Socket Address: " + _client.client.AddressFamily);
                   Debug.Log("Socket Type: " + _client.client.SocketType);
                   Debug.Log("Socket Blocked: " + _client.client.Blocking);
               }
           } 
        }

        // Also one event per frame; the lock keeps this dequeue from racing the socket handler.
        lock (methodToCall)
        if (methodToCall.Count > 0)
        {
            methodInfo m = methodToCall.Dequeue();

            if (m.ID == 0)
                OnRoomReady.Invoke();
            else if (m.ID == 1)
                OnHostLeftReceived.Invoke();
            else if (m.ID == 2)
                OnPlayerJoined.Invoke();
            else if (m.ID == 3)
                OnDataRecived.Invoke(m.data);
            else if (m.ID == 4)
                OnGameStart.Invoke();
        }
        
    }
    /// <summary>
    /// Returns before the connection exists; Update starts sending once ConnectCallback has set the
    /// socket.
    /// </summary>
    public void Connect()
    {
        _client.serverAddress = serverAddress;
        _client.StartClient();
    }

    /// <summary>
    /// Every Send method only enqueues; Update sends the packet later on the main thread.
    /// </summary>
    public void SendData()
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = PacketType.Message;
        p.Data = new PacketData(Input.text);
        packetsQueue.Enqueue(p);
    }

    public void SendData(string data)
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = PacketType.Message;
        p.Data = new PacketData(data);
        packetsQueue.Enqueue(p);
    }

    /// <summary>
    /// The server relays this type; other clients get it as ReceiveGameData and raise
    /// OnDataRecived.
    /// </summary>
    public void SendGameData(string data)
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = PacketType.ReceiveGameData;
        p.Data = new PacketData(data);
        packetsQueue.Enqueue(p);
    }
    
    public void SendChatData(InputField input)
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = PacketType.Chat;
        p.Data = new PacketData(input.text);
        packetsQueue.Enqueue(p);
    }

    public void SendData(PacketType type, string data)
    {
        NetWorkPacket p = new NetWorkPacket();
        p.Type = type;
        p.Data = new PacketData(data);
        packetsQueue.Enqueue(p);
    }
    
    /// <summary>
    /// isHost is set before the request is queued, so ExitRoom will send HostLeft for this client.
    /// </summary>
    public void StartNewRoom()
    {
        isHost = true;
        SendData(PacketType.NewRoom, myID.ToString());
    }
    public void FindFirstRoom()
    {
        SendData(PacketType.FindFirstRoom, myID.ToString());
    }

    /// <summary>
    /// "0$5" uses the id$value form that New_SOLTERIO_WebData parses: data ID 0, value 5.
    /// </summary>
    public void SendGameTest()
    {
        SendData(PacketType.ReceiveGameData, "0$5");
    }

    public void SendGameStart()
    {
        SendData(PacketType.GameStart, "");
    }
    
    /// <summary>
    /// A host sends HostLeft and drops its host flag; any other player sends PlayerLeftRoom.
    /// </summary>
    public void ExitRoom()
    {
        if (isHost)
        {
            isHost = false;
            SendData(PacketType.HostLeft, "");
        }
        else
        {
            SendData(PacketType.PlayerLeftRoom, "");
        }
    }

    /// <summary>
    /// Disposing shuts down and closes the socket.
    /// </summary>
    public void OnApplicationQuit()
    {
        if (_client != null)
        {
            _client.Dispose();
        }
    }
}

/// <summary>
/// Owns one TCP socket to the server and reports each complete frame received through
/// OnPacketReceived.
/// </summary>
public class AsyncClient : IDisposable
{

    private const int port = 26000;
    public string serverAddress = "127.0.0.1";

    
    /// <summary>
    /// Assigned in ConnectCallback before EndConnect, so after a failed connect it holds an
    /// unconnected socket.
    /// </summary>
    public Socket client;

    public delegate void PacketReceivedEvent(object sender, PacketEventArgs e);

    public event PacketReceivedEvent OnPacketReceived;

    public void tryToSayHello()
    {
        
    }
    
    /// <summary>
    /// Sets socket options on each call and begins an async send; SendCallback completes it, and
    /// client must already be set.
    /// </summary>
    public void Send(NetWorkPacket p)
    {
        Debug.Log("Sending Data of Type: " + p.Type);

        byte[] dataToSend = p.Serialize();
        client.NoDelay = true;
        client.SendTimeout = 1000;
        client.BeginSend(dataToSend, 0, dataToSend.Length, 0, new AsyncCallback(SendCallback), client);
    }
    
    /// <summary>
    /// Completes the async send; errors are only logged.
    /// </summary>
    private void SendCallback(IAsyncResult ar)
    {
        try
        {
            var handler = (Socket) ar.AsyncState;
            var bytesSent = handler.EndSend(ar);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// serverAddress must be an IP literal; a non-IP string makes IPAddress.Parse throw to the
    /// caller, since that call is outside the try.
    /// </summary>
    public void StartClient()
    {
        IPAddress localHost = IPAddress.Parse(serverAddress);
        IPEndPoint localEndPoint = new IPEndPoint(localHost, port);
        try
        {
            Socket newSocket = new Socket(localHost.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            newSocket.BeginConnect(localEndPoint, ConnectCallback, newSocket);
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Connect errors are logged and no receive loop starts.
    /// </summary>
    private void ConnectCallback(IAsyncResult ar)
    {
        try
        {
            client = (Socket) ar.AsyncState;
           
            client.EndConnect(ar);
            Receive(client);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }
    
    /// <summary>
    /// Each call makes a new ServerConnection holding that socket's read buffer and the bytes
    /// gathered so far.
    /// </summary>
    public void Receive(Socket client)
    {
        try
        {
            var connection = new ServerConnection();
            connection.Socket = client;
            
            client.BeginReceive(connection.Buffer, 0, ServerConnection.BufferSize, 0, ReceiveCallback, connection);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }
    
    /// <summary>
    /// Each read appends to connection.Message, takes out every complete frame, and keeps any
    /// partial frame for the next read.
    /// </summary>
    private void ReceiveCallback(IAsyncResult ar)
    {
        Debug.Log("Message Recived");
        var connection  = (ServerConnection) ar.AsyncState;
        var handler = connection.Socket;
        var bytRead = 0;

        try
        {
            // If EndReceive throws, bytRead stays 0 and the socket is closed below.
            bytRead = handler.EndReceive(ar);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }

        Debug.Log("bytes Read: " + bytRead);
        
        if (bytRead > 0)
        {
            connection.Message.AddRange(connection.Buffer.Take(bytRead));

            // The first 4 bytes hold the declared length, so a shorter buffer waits for more data.
            if (connection.Message.Count < 4)
            {
                handler.BeginReceive(connection.Buffer, 0, ServerConnection.BufferSize, 0, ReceiveCallback, connection);
                return;
            }

            // BitConverter reads the length in the machine's byte order.
            var length = BitConverter.ToInt32(connection.Message.Take(4).ToArray(), 0);
            // Rejects negative lengths and lengths whose +8 would overflow, and drops everything
            // buffered.
            if (length < 0 || length > int.MaxValue - 8)
            {
                Debug.LogError("Invalid packet length: " + length);
                connection.Message.Clear();
                handler.BeginReceive(connection.Buffer, 0, ServerConnection.BufferSize, 0, ReceiveCallback, connection);
                return;
            }
            // A full frame is the declared length plus 8 bytes; for example length 10 means an
            // 18-byte frame.
            var messageLength = length + 8;
            
            Debug.Log("Waiting for length of: " + (messageLength));
            
            if (connection.Message.Count >= messageLength)
            {
                NetWorkPacket p = NetWorkPacket.Deserialize(connection.Message.GetRange(0, messageLength));
                OnPacketReceived?.Invoke(this, new PacketEventArgs() { Packet = p });

                // messageLength becomes the offset of the next frame; for example, an 18-byte
                // frame followed by one whose length is 4 moves it from 18 to 30.
                while (connection.Message.Count - messageLength >= 4)
                {
                    int lastPlace = messageLength;
                    Debug.Log("Message still has extra bytes of length: " + (connection.Message.Count - messageLength));
                    length = BitConverter.ToInt32(connection.Message.GetRange(messageLength, 4).ToArray(), 0);
                    Debug.Log("New Packet of length: " + length);
                    // A partial trailing frame ends the loop and stays buffered.
                    if (length < 0 || length > int.MaxValue - 8 || connection.Message.Count - messageLength < length + 8)
                    {
                        Debug.LogError("Invalid or incomplete packet length: " + length);
                        break;
                    }
                    p = NetWorkPacket.Deserialize(connection.Message.GetRange(lastPlace, length + 8));
                    OnPacketReceived?.Invoke(this, new PacketEventArgs {Packet = p });
                    messageLength += length + 8;
                }

                // Drops only the frames already handled, so a partial tail is kept for the next
                // read.
                connection.Message.RemoveRange(0, messageLength);
            }
            else
            {
                // Not enough bytes yet; the data is kept and the next read appends to it.
                Debug.Log("Message length was off: we wanted " + (length + 8) + " but got: " + connection.Message.Count);
            }
            Debug.Log("um we should continue to listen");
            // Starts the next read, which keeps the receive loop going.
            handler.BeginReceive(connection.Buffer, 0, ServerConnection.BufferSize, 0, ReceiveCallback, connection);
        }
        else
        {
            // Zero bytes means the peer closed the connection or EndReceive failed.
            Debug.LogError("zero Bytes read, closing the recive socket");
            connection.Message.Clear();
            handler.Close();
        }
    }
    
    public void Shutdown()
    {
        client.Shutdown(SocketShutdown.Both);
        client.Close();
        Debug.Log("Socket Closed");
    }

    #region IDisposable Support
    /// <summary>
    /// Makes Dispose act only once.
    /// </summary>
    private bool disposedValue = false; // To detect redundant calls

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                Shutdown();
            }

            disposedValue = true;
        }
    }
    
    public void Dispose()
    {
        Dispose(true);
    }
    #endregion
}

/// <summary>
/// Receive state for one socket: each read fills Buffer with up to 256 bytes, and Message gathers
/// bytes across reads until a frame is complete.
/// </summary>
public class ServerConnection
{
    public Socket Socket;
    public TcpClient TcpClient;
    public System.Net.Security.SslStream Stream;
    public const int BufferSize = 256;
    public byte[] Buffer = new byte[BufferSize];
    public List<byte> Message = new List<byte>();
}

public class ConnectionData
{
    public Socket socket;
    public int userId;
}
