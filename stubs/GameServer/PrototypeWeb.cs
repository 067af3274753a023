// Stand-in for the prototype's web pages (login.php, signUp.php, NewUser.php, LoginUser.php,
// GetUserByID.php, getUsername.php, getUserIcon.php, setUserIcon.php, UpdateIcon.php): HTTPS on a
// loopback address, with its own certificate for that address made trusted as the game server's
// is, answering each page's form from its own accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class PrototypeWeb : IDisposable
    {
        public readonly List<Account> Accounts = new List<Account>();
        readonly TcpListener listener;
        readonly X509Certificate2 certificate;

        /// <summary>prefix: "https://127.0.0.N:port/".</summary>
        public PrototypeWeb(string prefix)
        {
            var uri = new Uri(prefix);
            this.listener = new TcpListener(IPAddress.Parse(uri.Host), uri.Port);
            this.certificate = Certificate.LoadOrCreate(new ServerOptions().CertificateFolder, uri.Host);
            Certificate.Trust(this.certificate);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true, Name = "Prototype web" }.Start();
        }

        public void Dispose() { this.listener.Stop(); }

        public Account Add(string username, string password)
        {
            var a = new Account { Id = this.Accounts.Count + 1, Username = username, Password = password, Icon = "0" };
            this.Accounts.Add(a);
            return a;
        }

        void Serve()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = this.listener.AcceptTcpClient(); }
                catch (Exception) { return; } // closed
                ThreadPool.QueueUserWorkItem(_ => this.Answer(tcp));
            }
        }

        /// <summary>One request a connection: its request line, headers and form body (Content-Length), then the page's text.</summary>
        void Answer(TcpClient tcp)
        {
            using (tcp)
            using (var tls = new SslStream(tcp.GetStream()))
            {
                try
                {
                    tls.AuthenticateAsServer(this.certificate);
                    var reader = new StreamReader(tls, Encoding.ASCII);
                    string path = reader.ReadLine().Split(' ')[1];
                    int length = 0;
                    for (string header; !string.IsNullOrEmpty(header = reader.ReadLine());)
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
                    var body = new char[length];
                    reader.ReadBlock(body, 0, length);
                    var f = new string(body).Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                        .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
                    string reply;
                    lock (this.Accounts) reply = this.Page(path.TrimStart('/'), f);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    tls.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
                    tls.Write(bytes);
                }
                catch (Exception) { } // the client went away
            }
        }

        string Page(string page, Dictionary<string, string> f)
        {
            string F(string key) { return f.TryGetValue(key, out string v) ? v : null; }
            Account byName = this.Accounts.FirstOrDefault(a => a.Username == (F("user") ?? F("username")));
            Account byLogin = byName != null && byName.Password == (F("pwd") ?? F("password")) ? byName : null;
            Account byId = this.Accounts.FirstOrDefault(a => a.Id.ToString() == F("id"));
            switch (page)
            {
                case "login.php": return byLogin != null ? byLogin.Id.ToString() : "Login Failed";
                case "LoginUser.php": return byLogin != null ? byLogin.Id + "," + byLogin.Username + "," + byLogin.Icon : "0";
                case "signUp.php":
                case "NewUser.php":
                    if (byName != null) return "User Already Exists";
                    if (F("password") == null && F("pwd") == null) return "Username Available";
                    return this.Add(F("user") ?? F("username"), F("pwd") ?? F("password")).Id.ToString();
                case "GetUserByID.php": return byId == null ? "" : byId.Username + "," + byId.Icon + "," + byId.Unlocks.Count;
                case "getUsername.php": return byId?.Username ?? "";
                case "getUserIcon.php": return byId?.Icon ?? "0";
                case "setUserIcon.php": if (byId != null) byId.Icon = F("icon"); return byId != null ? "Icon Updated" : "No User";
                case "UpdateIcon.php": if (byLogin != null) byLogin.Icon = F("NewICON"); return byLogin != null ? "Icon Updated" : "Login Failed";
            }
            return "";
        }
    }
}
