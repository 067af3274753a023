// Stand-in for the prototype's web pages (login.php, signUp.php, NewUser.php, LoginUser.php,
// GetUserByID.php, getUsername.php, getUserIcon.php, setUserIcon.php, UpdateIcon.php): an
// HttpListener on a loopback address that answers each page's form from its own accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace GameServer
{
    public sealed class PrototypeWeb : IDisposable
    {
        public readonly List<Account> Accounts = new List<Account>();
        readonly HttpListener listener = new HttpListener();

        /// <summary>prefix: "http://127.0.0.N:port/".</summary>
        public PrototypeWeb(string prefix) { this.listener.Prefixes.Add(prefix); }

        public void Start()
        {
            this.listener.Start();
            this.listener.BeginGetContext(this.Answer, null);
        }

        public void Dispose() { this.listener.Close(); }

        public Account Add(string username, string password)
        {
            var a = new Account { Id = this.Accounts.Count + 1, Username = username, Password = password, Icon = "0" };
            this.Accounts.Add(a);
            return a;
        }

        void Answer(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = this.listener.EndGetContext(ar); this.listener.BeginGetContext(this.Answer, null); }
            catch (Exception) { return; } // closed
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            var f = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
            string reply;
            lock (this.Accounts) reply = this.Page(ctx.Request.Url.AbsolutePath.TrimStart('/'), f);
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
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
