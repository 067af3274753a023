/*
 * Asset holding a first-in, first-out queue of NetWorkPacket objects, created empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class NetworKPacket_Queue_Data : ScriptableObject
{
    public Queue<NetWorkPacket> Value = new Queue<NetWorkPacket>();
}
