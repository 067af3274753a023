// Stand-in for the game's web endpoints: a plain HTTP listener that keeps the forms posted to
// feedback_form.php and serves the files put in Files (news images), answering from its own state.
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
        /// <summary>Each form posted to feedback_form.php, its fields decoded.</summary>
        public readonly List<Dictionary<string, string>> Feedback = new List<Dictionary<string, string>>();
        /// <summary>Bytes served at each path (e.g. "/news/a.png").</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        readonly HttpListener listener = new HttpListener();

        public WebStandIn(string address, int port = 26080)
        {
            this.Root = "http://" + address + ":" + port;
            this.listener.Prefixes.Add(this.Root + "/");
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true, Name = "Web stand-in" }.Start();
        }

        void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext c;
                try { c = this.listener.GetContext(); } catch (Exception) { return; }
                string path = c.Request.Url.AbsolutePath;
                byte[] body = new byte[0];
                lock (this.Feedback)
                {
                    if (path == "/feedback_form.php" && c.Request.HttpMethod == "POST")
                    {
                        string form = new StreamReader(c.Request.InputStream).ReadToEnd();
                        this.Feedback.Add(form.Split('&').Select(p => p.Split('=')).ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => Uri.UnescapeDataString(p[1].Replace('+', ' '))));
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
