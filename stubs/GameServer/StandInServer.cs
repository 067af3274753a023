// Stand-in for the game's server: not a rebuilt server. It accepts the client's TLS connections on
// 127.0.0.1, reads and writes packets in the client's framing (Wire), and answers each packet kind
// it knows from its own in-memory state. Add a packet kind with one line in the Handlers table,
// or in a Register<Job>() method of a partial file of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace GameServer
{
    public sealed class ServerOptions
    {
        public int Port = 26000;
        /// <summary>The loopback address to listen on (any of 127.0.0.0/8, so separate runs can share the port).</summary>
        public string Address = "127.0.0.1";
        public string HostName = "game-server.example";
        /// <summary>Where the certificate file is kept between runs.</summary>
        public string CertificateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".gameserver-standin");
        /// <summary>Add the certificate to the current user's root store at Start when it is not there.</summary>
        public bool TrustCertificate = true;
        /// <summary>Receives the server's log lines (null: silent).</summary>
        public Action<string> Log;
        /// <summary>Least time between two packets to one client. The client's receive code
        /// (Sydavik_Client_System.ReceiveCallback) cannot take a packet that arrives in the same read
        /// as the end of the one before it, so replies sent back to back are spaced out.</summary>
        public int SendGapMilliseconds = 50;
    }

    public sealed class ReceivedPacket
    {
        public PacketKind Type;
        public string Text;
        public int ConnectionId;
        public override string ToString() { return Type + ": " + Text; }
    }

    /// <summary>One client connection, with who signed in on it and the room it is in.</summary>
    public sealed class Connection
    {
        public int Id;
        public Account Account;
        /// <summary>The room this connection is in (StandInServer.Rooms); 0 for none.</summary>
        public int RoomId;
        internal TcpClient Tcp;
        internal SslStream Stream;
        internal Action<string> Log;
        internal int GapMilliseconds;
        readonly object writeLock = new object();
        long lastSend;

        public void Send(PacketKind type, string text)
        {
            byte[] bytes = Wire.Write((int)type, text);
            this.Log?.Invoke("to client " + this.Id + ": " + type + " \"" + text + "\"");
            lock (this.writeLock)
            {
                int wait = this.GapMilliseconds - (int)Math.Min(int.MaxValue, Environment.TickCount64 - this.lastSend);
                if (wait > 0) Thread.Sleep(wait);
                this.Stream.Write(bytes, 0, bytes.Length);
                this.Stream.Flush();
                this.lastSend = Environment.TickCount64;
            }
        }
    }

    public sealed partial class StandInServer : IDisposable
    {
        public const string MaintenanceWord = "MAINTENANCE"; // Login_Menu_Interface.MAINTENANCE_MSG
        public const string QueueFullWord = "QUEUE_FULL";    // Login_Menu_Interface.QUEUE_FULL_MSG

        // CheckVersion reply fields.
        public string Version = "1.0.0";
        public int DailyMoneraCap = 500;
        public int DailyRewardCap = 3;
        public int MonthlyPointsCap = 1000;
        /// <summary>The month's skin, its unlock key <hero name>_<index> as the rewards menu and the hero panel read it.</summary>
        public string MonthlySkin = "BASE_MUKAKI_1";
        public bool TrialEnabled = true;
        public bool StoryEnabled = true;
        public int ExchangeMinimum = 100;
        public int ExchangeReturn = 10;
        public bool Maintenance;
        public bool QueueFull;

        public readonly List<string> ShopWhitelist = new List<string>();
        public readonly List<string> SkinWhitelist = new List<string>();
        public readonly List<Account> Accounts = new List<Account>();

        /// <summary>What to do with each packet kind received; kinds not listed are logged and not answered.</summary>
        public readonly Dictionary<PacketKind, Action<Connection, string>> Handlers;
        /// <summary>Held while a packet is handled; hold it to change state while clients are connected.</summary>
        public readonly object Sync = new object();
        public readonly ServerOptions Options;

        readonly List<ReceivedPacket> received = new List<ReceivedPacket>();
        readonly List<Connection> connections = new List<Connection>();
        TcpListener listener;
        X509Certificate2 certificate;
        int nextConnectionId;

        public StandInServer(ServerOptions options = null)
        {
            this.Options = options ?? new ServerOptions();
            this.Handlers = new Dictionary<PacketKind, Action<Connection, string>>
            {
                [PacketKind.CheckVersion] = (c, text) => c.Send(PacketKind.CheckVersion, this.CheckVersionReply()),
                [PacketKind.GetWhitelists] = (c, text) => c.Send(PacketKind.GetWhitelists, string.Join("|", this.ShopWhitelist) + "\n" + string.Join("|", this.SkinWhitelist)),
                [PacketKind.SignIn] = (c, text) => c.Send(PacketKind.SignIn, this.SignIn(c, text)),
                [PacketKind.GetCloudSave] = (c, text) => c.Send(PacketKind.GetCloudSave, c.Account == null ? "" : CloudSaveReply(c.Account)),
                [PacketKind.Heartbeat] = (c, text) => { },  // the client's echo of a heartbeat the server sent
                [PacketKind.TimeCheck] = (c, text) => { },  // the client's answer to a time check: its room id
                [PacketKind.ReceiveGameData] = (c, text) => { foreach (Connection member in this.RoomOf(c)) member.Send(PacketKind.ReceiveGameData, text); },
            };
            // Each file that adds packet kinds for a job does it in a method named Register<Job>().
            foreach (var m in typeof(StandInServer).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (m.Name.StartsWith("Register") && m.GetParameters().Length == 0) m.Invoke(this, null);
        }

        public bool IsRunning { get { return this.listener != null; } }

        public List<ReceivedPacket> Received { get { lock (this.Sync) return this.received.ToList(); } }

        public List<Connection> Connections { get { lock (this.Sync) return this.connections.ToList(); } }

        public void ClearReceived() { lock (this.Sync) this.received.Clear(); }

        public Account AddAccount(string username, string email, string password, string loginToken)
        {
            lock (this.Sync)
            {
                var account = new Account { Id = this.Accounts.Count == 0 ? 1 : this.Accounts.Max(a => a.Id) + 1, Username = username, Email = email, Password = password, LoginToken = loginToken };
                this.Accounts.Add(account);
                return account;
            }
        }

        /// <summary>Sends a packet to every connected client (e.g. Heartbeat or TimeCheck, which the client answers).</summary>
        public void SendToAll(PacketKind type, string text)
        {
            foreach (Connection c in this.Connections) c.Send(type, text);
        }

        // version|dailyMoneraCap|dailyRewardCap|monthlyPointsCap|skin|trialEnabled|storyEnabled|exchangeMinimum|exchangeReturn;
        // the first field is the maintenance or queue-full word instead of the version when set.
        public string CheckVersionReply()
        {
            string first = this.Maintenance ? MaintenanceWord : this.QueueFull ? QueueFullWord : this.Version;
            return string.Join("|", first, this.DailyMoneraCap, this.DailyRewardCap, this.MonthlyPointsCap, this.MonthlySkin,
                this.TrialEnabled ? 1 : 0, this.StoryEnabled ? 1 : 0, this.ExchangeMinimum, this.ExchangeReturn);
        }

        // id|name|icon|rank|exp|side|title (the user record of the GetUser reply) then |email|loginToken; "" when unknown.
        string SignIn(Connection c, string text)
        {
            string[] fields = text.Split('&').Select(Uri.UnescapeDataString).ToArray();
            Account account = fields.Length == 1
                ? this.Accounts.FirstOrDefault(a => a.LoginToken != "" && a.LoginToken == fields[0])
                : this.Accounts.FirstOrDefault(a => a.Username == fields[0] && a.Password == fields[1]);
            c.Account = account;
            if (account == null) return "";
            return string.Join("|", account.Id, account.Username, account.Icon, account.Rank, account.Exp, account.LightSkin ? 1 : 0, account.Title, account.Email, account.LoginToken);
        }

        // coins|rewardPoints on the first line, the unlocks '|'-separated on the second.
        public static string CloudSaveReply(Account account)
        {
            return account.CloudSave ?? account.Coins + "|" + account.RewardPoints + "\n" + string.Join("|", account.Unlocks);
        }

        /// <summary>The members of the sender's room (Rooms.cs), the sender included; only the sender when it is in none.</summary>
        List<Connection> RoomOf(Connection c)
        {
            if (c.RoomId == 0) return new List<Connection> { c };
            return this.connections.Where(m => m.RoomId == c.RoomId).ToList();
        }

        public void Start()
        {
            if (this.listener != null) return;
            this.certificate = Certificate.LoadOrCreate(this.Options.CertificateFolder, this.Options.HostName);
            if (this.Options.TrustCertificate) Certificate.Trust(this.certificate);
            var l = new TcpListener(IPAddress.Parse(this.Options.Address), this.Options.Port);
            l.Start();
            this.listener = l;
            new Thread(() => this.AcceptLoop(l)) { IsBackground = true, Name = "GameServer accept" }.Start();
            this.Log("listening on " + this.Options.Address + ":" + this.Options.Port);
        }

        public void Stop()
        {
            TcpListener l = this.listener;
            if (l == null) return;
            this.listener = null;
            l.Stop();
            foreach (Connection c in this.Connections) c.Tcp.Close();
            lock (this.Sync) this.connections.Clear();
            this.Log("stopped");
        }

        public void Dispose()
        {
            this.Stop();
            this.certificate?.Dispose();
            this.certificate = null;
        }

        void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = l.AcceptTcpClient(); }
                catch (Exception) { return; } // listener stopped
                new Thread(() => this.Serve(tcp)) { IsBackground = true, Name = "GameServer connection" }.Start();
            }
        }

        void Serve(TcpClient tcp)
        {
            var c = new Connection { Tcp = tcp, Stream = new SslStream(tcp.GetStream(), false), Log = this.Log, GapMilliseconds = this.Options.SendGapMilliseconds };
            try
            {
                c.Stream.AuthenticateAsServer(this.certificate);
                lock (this.Sync)
                {
                    c.Id = ++this.nextConnectionId;
                    this.connections.Add(c);
                }
                this.Log("client " + c.Id + " connected");
                while (Wire.Read(c.Stream, out int type, out string text))
                {
                    lock (this.Sync)
                    {
                        this.received.Add(new ReceivedPacket { Type = (PacketKind)type, Text = text, ConnectionId = c.Id });
                        this.Log("from client " + c.Id + ": " + (PacketKind)type + " \"" + text + "\"");
                        if (this.Handlers.TryGetValue((PacketKind)type, out Action<Connection, string> handler))
                        {
                            try { handler(c, text); }
                            catch (Exception e) { this.Log("handler for " + (PacketKind)type + " failed: " + e.Message); }
                        }
                        else
                        {
                            this.Log("no handler for " + (PacketKind)type);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (this.listener != null) this.Log("client " + c.Id + " dropped: " + e.Message);
            }
            finally
            {
                lock (this.Sync) this.connections.Remove(c);
                tcp.Close();
            }
        }

        void Log(string line)
        {
            this.Options.Log?.Invoke("[server] " + line);
        }
    }
}
