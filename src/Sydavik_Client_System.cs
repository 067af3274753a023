/*
 * Keeps a TLS-over-TCP connection to the game server. StartClient connects, authenticates and
 * starts an asynchronous read loop, and Send writes serialized packets synchronously.
 * ReceiveCallback splits the incoming bytes into length-prefixed packets and raises
 * OnPacketReceived for each one on a thread-pool thread. Sign-in packets that pass through Send
 * are kept so a reconnect can replay them, and canSend stays false until the reply to that replay
 * arrives. When a connection or relogin fails, HandleInabilityToConnect blocks further reconnects
 * and queues a notification on the main thread. That notification's callback reloads the boot
 * scene and raises OnCompleteDisconnection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[CreateAssetMenu(menuName = "Network/Network_Client", order = -1)]
public class Sydavik_Client_System : ScriptableObject, IDisposable
{
    const int port = 26000;
    public string serverAddress = "203.0.113.10";
    public delegate void PacketReceivedEvent(object sender, PacketEventArgs e);
    /// <summary>
    /// Raised on thread-pool threads, so a handler that touches Unity objects has to hand that work
    /// back to the main thread.
    /// </summary>
    public event PacketReceivedEvent OnPacketReceived;

    public delegate void DisconnectionEvent();
    /// <summary>
    /// Raised by the notification callbacks in HandleInabilityToConnect right after the boot scene
    /// load is requested.
    /// </summary>
    public event DisconnectionEvent OnCompleteDisconnection;
    public TcpClient tcpClient;
    public SslStream stream;
    ServerConnection state;
    /// <summary>
    /// Holds the last sign-in packet passed to Send. StartClient replays it after reconnecting, and
    /// HandleInabilityToConnect clears it.
    /// </summary>
    public NetWorkPacket loginToken;
    /// <summary>
    /// While this is true, StartClient returns false at once. HandleInabilityToConnect sets it, and
    /// the notification callbacks clear it.
    /// </summary>
    bool giveUpReconnecting;

    public const string BOOT_SCENE = "Boot";

    public const string ALREADY_SIGNED_IN_ERR_MSG = "Player already signed in";
    string currentSceneName;
    /// <summary>
    /// Keeps canSend false from the moment a connection opens until the relogin reply arrives. When
    /// there is no token to replay, it is cleared immediately.
    /// </summary>
    private bool initializing = true;

    UnityEvent onUnableToReconnect;

    private bool disposedValue;


    /// <summary>
    /// Recreates the failure event and starts tracking the active scene, so
    /// HandleInabilityToConnect can tell whether the boot scene is showing.
    /// </summary>
    private void OnEnable()
    {
        giveUpReconnecting = false;
        this.onUnableToReconnect = new UnityEvent();
        this.onUnableToReconnect.AddListener(this.HandleInabilityToConnect);

        this.currentSceneName = SceneManager.GetActiveScene().name;
        SceneManager.activeSceneChanged += this.TrackScene;
    }

    private void TrackScene(Scene oldScene, Scene newScene)
    {
        this.currentSceneName = newScene.name;
    }

    /// <summary>
    /// True only when the stream is writable and no relogin is pending.
    /// </summary>
    public bool canSend => this.stream != null && this.stream.CanWrite && !initializing;

    public void tryToSayHello()
    {
    }
    //SEND MESSAGE TO SERVER
    public void Send(NetWorkPacket p)
    {
        //first make sure to re-stream the bytes
        byte[] bytes = p.Serialize();

        if (!this.stream.CanWrite)
        {
            Debug.LogError("Cannot write to server!");
        }

        // Remembered so that a later StartClient can sign in again with the same packet.
        if(p.Type == PacketType.SignIn || p.Type == PacketType.SignInWithEmail)
        {
            this.loginToken = p;
        }

        // The write is synchronous on the caller's thread, and any exception it throws reaches the
        // caller because nothing here catches it.
        this.stream.Write(bytes, 0, bytes.Length);
    }
    private void SendCallback(IAsyncResult ar)
    {
        try
        {

            SslStream handler = (SslStream)ar.AsyncState;
            handler.EndWrite(ar);
            Debug.LogError("Data sent success");
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }


    //Connect to SERVER
    public bool StartClient()
    {
        // Only an already open, writable connection returns true. Every path through a new attempt
        // ends at the final return false, so readiness has to be read from canSend.
        if (this.tcpClient != null && this.stream != null &&
            this.tcpClient.Connected && this.stream.CanWrite)
        {
            return true;
        }

        if (this.giveUpReconnecting)
        {
            return false;
        }

        // The old stream and socket are closed before being replaced, so the earlier connection is
        // released.
        if (this.stream != null)
        {
            this.stream.Close();
        }
        if (this.tcpClient != null)
        {
            this.tcpClient.Close();
        }

        string hostname = this.serverAddress;
        string targetHost = "game-server.example";

        // Connect to a remote device.
        try
        {
            // Connects to serverAddress on the fixed port, while the TLS handshake checks the
            // server's certificate against targetHost.
            this.tcpClient = new TcpClient(hostname, port);
            // Set before the read loop starts, so canSend stays false until the relogin completes.
            this.initializing = true;
            this.stream = new SslStream(this.tcpClient.GetStream(), false);
            this.stream.AuthenticateAsClient(targetHost);

            this.state = new ServerConnection();
            this.state.Stream = this.stream;
            this.state.TcpClient = this.tcpClient;
            // Starts the read loop. Each ReceiveCallback issues the next BeginRead, asking for at
            // most 256 bytes at a time.
            this.stream.BeginRead(this.state.Buffer, 0, 256, this.ReceiveCallback, this.state);

            

            if (this.loginToken != null)
            {
                // The listener handles only the first packet that arrives after this point, which
                // is expected to be the reply to the replayed sign-in.
                this.OnPacketReceived += this.ReloginListener;
                this.Send(this.loginToken);
            }
            else
            {
                this.initializing = false;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            this.onUnableToReconnect.Invoke();
        }

        return false;
    }

    /// <summary>
    /// Decodes the packet data as UTF-8. An empty string or the already-signed-in message counts as
    /// failure, and any other text counts as success. A packet of any other type throws instead of
    /// returning false.
    /// </summary>
    public static bool IsLoginSuccessful(NetWorkPacket p)
    {
        if (p.Type != PacketType.SignIn && p.Type != PacketType.SignInWithEmail)
        {
            Debug.LogError("Received a non-login packet when we were looking for a login packet");
            throw new Exception("Received a non-login packet when we were looking for a login packet");
        }
        else
        {
            string packetResult = System.Text.Encoding.UTF8.GetString(p.Data.data);

            if (packetResult == "" || packetResult == Sydavik_Client_System.ALREADY_SIGNED_IN_ERR_MSG)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    private void ReloginListener(object sender, PacketEventArgs e)
    {
        // Detached first so that only one packet is treated as the login reply. initializing is
        // cleared before the check, so canSend opens even when IsLoginSuccessful throws.
        this.OnPacketReceived -= this.ReloginListener;

        this.initializing = false;

        if (!IsLoginSuccessful(e.Packet))
        {
            this.onUnableToReconnect.Invoke();
        }
    }

    /// <summary>
    /// Can be reached from socket or thread-pool callbacks, so the notification, scene load and
    /// event are queued onto the main thread through UnityMainThreadDispatcher.
    /// </summary>
    private void HandleInabilityToConnect()
    {
        // Blocks StartClient until a notification callback clears the flag. Dropping the token
        // stops any automatic relogin.
        this.giveUpReconnecting = true;
        this.loginToken = null;

        // Outside the boot scene the notification has one callback. In the boot scene a second
        // callback quits the application.
        if(this.currentSceneName != Sydavik_Client_System.BOOT_SCENE)
        {
            Debug.LogError("Handling inability to connect in non-boot");

            // No internet connection
            // Attempt to load us into boot and show the usual stuff there, then stop sending packets to server 
            try
            {
                UnityMainThreadDispatcher.Instance().Enqueue(NotificationMaster.instance.NewNotificationAsync(new NotificationMaster.notification(46, NotificationMaster.NotificationType.notice, -1f, () =>
                {
                    SceneManager.LoadScene(Sydavik_Client_System.BOOT_SCENE);
                    this.OnCompleteDisconnection.Invoke();
                    this.giveUpReconnecting = false;
                }, null)));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        else
        {
            Debug.LogError("Handling inability to connect in boot");
            try
            {
                UnityMainThreadDispatcher.Instance().Enqueue(NotificationMaster.instance.NewNotificationAsync(new NotificationMaster.notification(45, NotificationMaster.NotificationType.notice, -1f, () =>
                {
                    this.giveUpReconnecting = false;
                    SceneManager.LoadScene(Sydavik_Client_System.BOOT_SCENE);
                    this.OnCompleteDisconnection.Invoke();
                }, () =>
                {
                    Application.Quit();
                })));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    private void ReceiveCallback(IAsyncResult ar)
    {
        // The same ServerConnection is passed through every read. Its Message collects bytes until
        // whole packets can be cut out.
        ServerConnection state = (ServerConnection)ar.AsyncState;
        SslStream stream = state.Stream;
        int n = 0;

        //Did the server revoke the connection.
        try
        {
            n = stream.EndRead(ar);
        }
        catch (IOException e)
        {
            Debug.LogError(e.ToString());
            Debug.LogError("Stream close");
            stream.Close();
            Debug.LogError("Reconnecting");
            this.StartClient();
            return;
        }
        catch (ObjectDisposedException e)
        {
            // The stream was closed (Shutdown): there is nothing more to read from it.
            Debug.LogError(e.ToString());
            return;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            this.onUnableToReconnect.Invoke();
        }


        //Packet recived.
        if (n > 0)
        {
            state.Message.AddRange(state.Buffer.Take(n));
            // Fewer than 4 bytes cannot hold the length prefix, so another read is issued to wait
            // for more.
            if(state.Message.Count < 4)
            {
                stream.BeginRead(state.Buffer, 0, 256, this.ReceiveCallback, state);
                return;
            }
            // The first 4 bytes give the payload length in the machine's byte order.
            int currentLength = System.BitConverter.ToInt32(state.Message.Take(4).ToArray(), 0);

            int tracker = currentLength + 8; //+8 for the 8 bytes that must contain the dataLengthh and Type

            // Example: a length of 10 makes tracker 18. With 30 bytes buffered, bytes 0 to 17 form
            // the first packet, and the 12 bytes left are enough for the loop below to read the
            // next length.
            if (state.Message.Count >= tracker) // We may have recived multiple packets in a row, need to check this
            {

                // create new packet and read into from our current buffer, chop off the length bytes on the front
                NetWorkPacket p = NetWorkPacket.Deserialize(state.Message.GetRange(0, tracker));


                Debug.Log("Message Received: " + p.Type.ToString());

                if (p == null)
                {
                    Debug.Log("Given a packet that could not be read?");
                }

                // let our plugable systems know that the packet has been recived
                { var args = new PacketEventArgs() { Packet = p }; System.Threading.ThreadPool.QueueUserWorkItem(_ => this.OnPacketReceived?.Invoke(this, args)); }

                // When extra bytes follow the first packet, a push notification is queued before
                // those bytes are parsed.
                if(state.Message.Count > tracker)
                {
                    Debug.LogError("Message length was: " + state.Message.Count.ToString() + " we wanted: " + tracker.ToString() + " diffirence was: " + (state.Message.Count - tracker).ToString());
                    UnityMainThreadDispatcher.Instance().Enqueue(NotificationMaster.instance.NewNotificationAsync(new NotificationMaster.notification(64, NotificationMaster.NotificationType.push, 1f, () =>
                    {
                        
                    }, () =>
                    {

                    })));
                }

                // Cuts further complete packets from the buffer. A packet that is still arriving
                // stops the loop and stays buffered for the next read.
                while (state.Message.Count - tracker >= 4)
                {
                    int startingIndex = tracker;
                    currentLength = System.BitConverter.ToInt32(state.Message.GetRange(tracker, 4).ToArray(), 0);
                    if (state.Message.Count - tracker < currentLength + 8) break;
                    p = NetWorkPacket.Deserialize(state.Message.GetRange(startingIndex, currentLength + 8));

                    // let our plugable systems know that the packet has been recived
                    { var args = new PacketEventArgs() { Packet = p }; System.Threading.ThreadPool.QueueUserWorkItem(_ => this.OnPacketReceived?.Invoke(this, args)); }

                    // After this step, tracker marks the end of the last packet handed out.
                    tracker += currentLength + 8;

                }

                // Removes only the consumed bytes, so a partial packet at the end stays at the
                // front of Message.
                state.Message.RemoveRange(0, tracker);
            }
            else
            {
                // An incomplete first packet is kept, and the next read appends the rest of it.
                Debug.Log("Message length was off: we wanted " + (currentLength + 8).ToString() + " but got: " + state.Message.Count.ToString());
            }

            //*********************************
            //Keep Listening for packets fool!!!
            //*********************************
            stream.BeginRead(state.Buffer, 0, 256, this.ReceiveCallback, state);
        }
        else
        {
            // No new BeginRead is issued on this path, so reading stops until StartClient starts
            // another loop.
            Debug.LogError("Packet received but no bytes read.");
            state.Message.Clear();
            // No bytes: the server closed the stream; reading it again returns at once, without end.
        }
    }

    /// <summary>
    /// Closes the TLS stream first and then the underlying socket.
    /// </summary>
    public void Shutdown()
    {
        //close everything
        this.stream.Close();
        this.tcpClient.Close();
        Debug.Log("Socket Closed");
    }

    #region IDisposable Support
    /// <summary>
    /// disposedValue makes sure that repeated Dispose calls shut the connection down only once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposedValue)
        {
            if (disposing)
            {
                this.Shutdown();
            }

            this.disposedValue = true;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }
    #endregion
}
