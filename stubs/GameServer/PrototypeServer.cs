// Stand-in for the prototype's server (the one MVP_TestConection's AsyncClient talks to): plain TCP,
// no TLS, the same framing (Wire). It asks each client for its id (GetInfo), keeps rooms (NewRoom,
// FindFirstRoom, PlayerLeftRoom, HostLeft) and passes Chat ("id:text"), GameStart and
// ReceiveGameData on to the sender's room; clients in no room chat with each other.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public sealed class PrototypeServer : IDisposable
    {
        public sealed class Client
        {
            public int UserId;
            public int RoomId;  // 0: in no room
            public bool Host;
            internal TcpClient Tcp;
            long lastSend;

            public void Send(PacketKind type, string text)
            {
                byte[] bytes = Wire.Write((int)type, text);
                lock (this)
                {
                    // AsyncClient drops the start of a packet that shares a read with the end of another.
                    int wait = 50 - (int)Math.Min(50, Environment.TickCount64 - this.lastSend);
                    if (wait > 0) Thread.Sleep(wait);
                    this.Tcp.GetStream().Write(bytes, 0, bytes.Length);
                    this.lastSend = Environment.TickCount64;
                }
            }
        }

        public readonly object Sync = new object();
        public readonly List<ReceivedPacket> Received = new List<ReceivedPacket>();
        public readonly List<Client> Clients = new List<Client>();
        readonly TcpListener listener;
        int nextRoom = 1;

        public PrototypeServer(string address, int port = 26000)
        {
            this.listener = new TcpListener(IPAddress.Parse(address), port);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                try { while (true) { TcpClient tcp = this.listener.AcceptTcpClient(); new Thread(() => this.Serve(tcp)) { IsBackground = true }.Start(); } }
                catch (Exception) { } // stopped
            }) { IsBackground = true, Name = "PrototypeServer accept" }.Start();
        }

        /// <summary>Stops listening. Connections stay open: AsyncClient reads a closed one again and again.</summary>
        public void Dispose() { this.listener.Stop(); }

        void Serve(TcpClient tcp)
        {
            var c = new Client { Tcp = tcp };
            lock (this.Sync) this.Clients.Add(c);
            try
            {
                c.Send(PacketKind.GetInfo, "");
                while (Wire.Read(tcp.GetStream(), out int type, out string text))
                    lock (this.Sync)
                    {
                        this.Received.Add(new ReceivedPacket { Type = (PacketKind)type, Text = text });
                        this.Handle(c, (PacketKind)type, text);
                    }
            }
            catch (Exception) { }
            finally { lock (this.Sync) this.Clients.Remove(c); tcp.Close(); }
        }

        List<Client> Room(int roomId) { return this.Clients.Where(m => m.RoomId == roomId).ToList(); }

        void Joined(int roomId)
        {
            string ids = string.Join(",", this.Room(roomId).Select(m => m.UserId));
            foreach (Client m in this.Room(roomId)) m.Send(PacketKind.PlayerJoinedRoom, ids);
        }

        void Handle(Client c, PacketKind type, string text)
        {
            switch (type)
            {
                case PacketKind.GetInfo: int.TryParse(text, out c.UserId); break;
                case PacketKind.NewRoom:
                case PacketKind.FindFirstRoom:
                    int.TryParse(text, out c.UserId);
                    Client host = this.Clients.FirstOrDefault(m => m.Host && m != c);
                    if (type == PacketKind.FindFirstRoom && host == null) break; // no room to join
                    c.Host = type == PacketKind.NewRoom;
                    c.RoomId = c.Host ? this.nextRoom++ : host.RoomId;
                    c.Send(PacketKind.RoomReady, c.RoomId.ToString());
                    this.Joined(c.RoomId);
                    break;
                case PacketKind.PlayerLeftRoom:
                    int left = c.RoomId;
                    c.RoomId = 0;
                    if (left != 0) this.Joined(left);
                    break;
                case PacketKind.HostLeft:
                    foreach (Client m in this.Room(c.RoomId)) { if (m != c) m.Send(PacketKind.HostLeft, ""); m.RoomId = 0; }
                    c.Host = false;
                    break;
                case PacketKind.Chat: foreach (Client m in this.Room(c.RoomId)) m.Send(PacketKind.Chat, c.UserId + ":" + text); break;
                case PacketKind.GameStart:
                case PacketKind.ReceiveGameData: foreach (Client m in this.Room(c.RoomId)) m.Send(type, text); break;
            }
        }
    }
}
