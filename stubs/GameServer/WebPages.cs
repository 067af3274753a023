// Stand-in for the game's web pages request_pw_reset.php and email_confirm.php: a plain HTTP
// listener that takes their form posts (a field "email") and answers from the stand-in server's
// accounts: 200 when an account has that e-mail (the mail counts as sent), 404 when none has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace GameServer
{
    public sealed class WebPages : IDisposable
    {
        /// <summary>The e-mails sent, as "page email" (e.g. "request_pw_reset.php ann@example.com").</summary>
        public readonly List<string> Sent = new List<string>();
        public readonly string Url;
        readonly HttpListener listener = new HttpListener();
        readonly StandInServer server;

        public WebPages(StandInServer server, string address, int port = 26080)
        {
            this.server = server;
            this.Url = "http://" + address + ":" + port + "/";
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true, Name = "GameServer web pages" }.Start();
        }

        void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try { context = this.listener.GetContext(); }
                catch (Exception) { return; } // stopped
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string email = body.Split('&').Select(p => p.Split('=')).Where(p => p[0] == "email").Select(p => Uri.UnescapeDataString(p[1])).FirstOrDefault() ?? "";
                bool known;
                lock (this.server.Sync)
                {
                    known = this.server.WithEmail(email) != null;
                    if (known) lock (this.Sent) this.Sent.Add(context.Request.Url.AbsolutePath.TrimStart('/') + " " + email);
                }
                context.Response.StatusCode = known ? 200 : 404;
                context.Response.Close();
            }
        }

        public void Dispose() => this.listener.Close();
    }
}
