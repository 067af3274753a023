// Stand-in for the game's web endpoints: a plain HTTP listener that keeps the forms posted to
// feedback_form.php, serves the files put in Files (news images), and takes the e-mail pages
// request_pw_reset.php and email_confirm.php (a field "email"), answered from the stand-in server's
// accounts: 200 when an account has that e-mail (the mail counts as sent), 404 when none has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace GameServer
{
    public sealed class WebStandIn : IDisposable
    {
        public readonly string Root;
        public string Url => this.Root + "/";
        /// <summary>Each form posted to feedback_form.php, its fields decoded.</summary>
        public readonly List<Dictionary<string, string>> Feedback = new List<Dictionary<string, string>>();
        /// <summary>Bytes served at each path (e.g. "/news/a.png").</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>The e-mails sent, as "page email" (e.g. "request_pw_reset.php ann@example.com").</summary>
        public readonly List<string> Sent = new List<string>();
        readonly HttpListener listener = new HttpListener();
        readonly StandInServer server;

        public WebStandIn(string address, int port = 26080, StandInServer server = null)
        {
            this.server = server;
            this.Root = "http://" + address + ":" + port;
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true, Name = "Web stand-in" }.Start();
        }

        static Dictionary<string, string> Form(HttpListenerRequest request) =>
            new StreamReader(request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));

        void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext c;
                try { c = this.listener.GetContext(); } catch (Exception) { return; }
                string path = c.Request.Url.AbsolutePath;
                byte[] body = new byte[0];
                if (path == "/request_pw_reset.php" || path == "/email_confirm.php")
                {
                    Form(c.Request).TryGetValue("email", out string email);
                    lock (this.server.Sync)
                    {
                        bool known = this.server.WithEmail(email ?? "") != null;
                        if (known) lock (this.Sent) this.Sent.Add(path.TrimStart('/') + " " + email);
                        c.Response.StatusCode = known ? 200 : 404;
                    }
                }
                else lock (this.Feedback)
                {
                    if (path == "/feedback_form.php" && c.Request.HttpMethod == "POST")
                    {
                        this.Feedback.Add(Form(c.Request));
                        body = System.Text.Encoding.UTF8.GetBytes("OK");
                    }
                    else if (!this.Files.TryGetValue(path, out body)) { c.Response.StatusCode = 404; body = new byte[0]; }
                }
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
        }

        public void Dispose() { this.listener.Close(); }
    }
}
