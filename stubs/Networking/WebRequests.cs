// Stand-in for Unity's web requests: UnityEngine.Networking (UnityWebRequest, UnityWebRequestAsyncOperation,
// UnityWebRequestTexture, DownloadHandler, DownloadHandlerBuffer, DownloadHandlerTexture) and UnityEngine's WWW and
// WWWForm. Real HTTP through .NET's HttpClient on a background task; the answer is taken in on the frame loop
// (Engine.Ticking) after it arrives, so a request is done on a later frame, as in Unity. A downloaded texture is a
// blank Texture2D of the image's size (ImageConversion.LoadImage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>One HTTP exchange on a background task; Poll takes the answer in once it has arrived.</summary>
    internal sealed class HttpJob
    {
        static readonly HttpClient client = new HttpClient();
        static readonly List<HttpJob> running = new List<HttpJob>();
        static HttpJob()
        {
            Engine.Ticking += () => { foreach (var job in running.ToArray()) Engine.Safe(job.Poll); };
            Engine.Resetting += () => running.Clear();
        }

        readonly Task<(long code, string reason, byte[] body, Dictionary<string, string> headers)> task;
        readonly Action<HttpJob> onDone;
        public bool Done;
        public long Code;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string Error;        // connection failure, or null
        public string Reason;       // the status line's reason phrase, e.g. "Not Found"
        public bool HttpFailed => Done && Error == null && Code >= 400;

        public HttpJob(string method, string url, byte[] body, IDictionary<string, string> headers, Action<HttpJob> onDone)
        {
            this.onDone = onDone;
            var sent = new Dictionary<string, string>(headers);
            task = Task.Run(async () =>
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                string contentType = null;
                foreach (var h in sent)
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var all = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                    return ((long)response.StatusCode, response.ReasonPhrase, bytes, all);
                }
            });
            running.Add(this);
        }

        void Poll()
        {
            if (!task.IsCompleted) return;
            running.Remove(this);
            if (task.IsCompletedSuccessfully)
            {
                (Code, Reason, Body, Headers) = task.Result;
            }
            else
            {
                var e = task.Exception?.GetBaseException();
                // HttpClient's default timeout of 100 seconds ends a request with this error,
                // while a Unity request whose timeout is left at 0 waits without limit; this stub
                // has no timeout property to set.
                Error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host (" + e?.Message + ")";
            }
            Done = true;
            onDone?.Invoke(this);
        }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public bool isDone { get; internal set; }
        internal virtual void Receive(byte[] body) { data = body; isDone = true; }
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        internal override void Receive(byte[] body)
        {
            base.Receive(body);
            texture = new Texture2D(2, 2);
            texture.LoadImage(body);
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] body;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            request.body = formData?.data;
            if (formData != null) foreach (var h in formData.headers) request.headers[h.Key] = h.Value;
            return request;
        }
        Dictionary<string, string> responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; each request can only be sent once.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            new HttpJob(method, url, body, headers, job =>
            {
                responseCode = job.Code;
                responseHeaders = job.Headers;
                if (job.Error != null) { result = Result.ConnectionError; error = job.Error; }
                else
                {
                    downloadHandler?.Receive(job.Body);
                    result = job.HttpFailed ? Result.ProtocolError : Result.Success;
                    error = job.HttpFailed ? "HTTP/1.1 " + job.Code + " " + job.Reason : null;
                }
                isDone = true;
                operation.Finish();
            });
            return operation;
        }
        public void Dispose() => downloadHandler?.Dispose();
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        /// <summary>
        /// nonReadable is ignored here, so the texture is always left readable; in Unity, true
        /// makes its pixel data unreadable from scripts.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    /// <summary>Form fields, sent URL-encoded (application/x-www-form-urlencoded).</summary>
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }

    /// <summary>The old web request: GET, or POST with a form; yields until done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        HttpJob job;
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            job = new HttpJob(postData == null ? "GET" : "POST", url, postData, headers ?? new Dictionary<string, string>(), null);
        }

        public string url { get; }
        public bool isDone => job.Done;
        public override bool keepWaiting => !isDone;
        public string error => !job.Done ? null : job.Error ?? (job.HttpFailed ? job.Code + " " + job.Reason : null);
        public string text => job.Done ? Encoding.UTF8.GetString(job.Body) : "";
        public void Dispose() { }
    }
}
