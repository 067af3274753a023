using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// The Player setter is internal, so code outside the assembly can read the player but not replace
/// it.
/// </summary>
public class PlayerEventArgs
{
    public PlayerEventArgs(NetworkPlayer player)
    {
        Player = player;
    }

    public NetworkPlayer Player { get; internal set; }
}

/// <summary>
/// This class wraps around the underlying connection that made the remote player.
/// </summary>
public class NetworkPlayer
{
    /// <summary>
    /// Each player gets its own new Connection. The caller supplies the Id; it is not drawn from
    /// _idSequence here.
    /// </summary>
    public NetworkPlayer(int id)
    {
        Connection = new Connection();
        Id = id;
    }

    /// <summary>
    /// Id of player.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// -1 means the player is in no room.
    /// </summary>
    public int InRoom = -1;

    public int PacketNumber = 0;

    /// <summary>
    /// The underlying connection
    /// </summary>
    public Connection Connection { get; set; }

    /// <summary>
    /// Generates unique player Id
    /// </summary>
    public static int _idSequence = 0;
}

/// <summary>
/// This class is responsible for receiving data from whatever socket has been
/// made to make a peer <-> peer connection.
/// </summary>
public class Connection
{
    /// <summary>
    /// Socket receiving data
    /// </summary>
    public Socket Socket { get; set; }
    /// <summary>
    /// Buffer and Message belong to one connection, so bytes from different sockets never share
    /// storage.
    /// </summary>
    public const int BufferSize = 1024;
    public byte[] Buffer = new byte[BufferSize];
    public System.Collections.Generic.List<byte> Message = new System.Collections.Generic.List<byte>();
}
