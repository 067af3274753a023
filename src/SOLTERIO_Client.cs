/*
 * MonoBehaviour holding a socket, a 1024-byte receive buffer and a byte list for assembling
 * incoming messages. Its Start and makeConnection methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;

public class SOLTERIO_Client : MonoBehaviour
{

    public Socket Socket { get; set; }

    public const int BufferSize = 1024;
    public byte[] Buffer = new byte[BufferSize];
    public List<byte> Message = new List<byte>();


    // Start is called before the first frame update
    void Start()
    {
        
    }

    void makeConnection()
    {
        
    }

}
