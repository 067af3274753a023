/*
 * Forwards queued packets one per frame and routes each one by mode. In singleplayer, only the
 * types listed in singlePlayerServerPackets go to the client and the rest go to Offline_Server. In
 * offline mode everything goes to Offline_Server. Otherwise the client sends the packet when
 * canSend allows. A packet that cannot be sent is put back at the head of the queue and a client
 * restart is requested, so order is kept and it is retried next frame. dontSend pauses processing
 * without dropping packets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SendPacket_System : MonoBehaviour
{
    public NetworKPacket_Queue_Data packetQueue;
    public Sydavik_Client_System client;
    public UnityEvent PacketSent;
    public bool DebugSwitch;
    public NotificationMaster noteMaster;

    public float timeBeforeReconnect = 0.5f;

    public List<PacketType> singlePlayerServerPackets = new List<PacketType>();


    public bool dontSend;

    private enum SystemState
    {
        online,
        singleplayer,
        offline,
    }
    private SystemState systemState;

    public Int_Reference clientSetupDone;
    public bool hasRestartedClient;
    // Start is called before the first frame update
    void Start()
    {
        this.hasRestartedClient = false;
        // Subscribed here so that the client's complete disconnection throws away the packets
        // queued for the lost session.
        this.client.OnCompleteDisconnection += this.WipeQueue;
    }

    // Update is called once per frame
    void Update()
    {
        if (this.dontSend)
            return;

        if (this.packetQueue.Value.Count > 0)
        {

            NetWorkPacket newPacket = this.packetQueue.Value.Dequeue();

            if (this.systemState == SystemState.singleplayer)
            {
                if(singlePlayerServerPackets.Contains(newPacket.Type))
                {
                    this.client.Send(newPacket);
                    this.PacketSent.Invoke();
                }
                else
                {
                    Offline_Server.me.recivePacket(newPacket);
                }
            }
            else if (this.systemState == SystemState.offline)
            {
                Offline_Server.me.recivePacket(newPacket);
            }
            else if (this.client.canSend)
            {
                this.client.Send(newPacket);
                this.PacketSent.Invoke();
            }
            else
            {
                if(!this.hasRestartedClient)
                {
                    this.hasRestartedClient = true;
                    Debug.LogError("Client cannot send, restarting");
                }

                // The packet is re-enqueued, then the queue is rotated Count-1 times to bring it
                // to the front. With queue [B,C] and A dequeued, enqueueing gives [B,C,A], and two
                // rotations give [A,B,C].
                Queue<NetWorkPacket> queue = this.packetQueue.Value;
                queue.Enqueue(newPacket);
                for (int i = 1; i < queue.Count; i++)
                    queue.Enqueue(queue.Dequeue());

                this.client.StartClient();
            }
            
        }

    }

    private void WipeQueue()
    {
        this.packetQueue.Value = new Queue<NetWorkPacket>();
    }
}
