// Stand-in for Unity's UnityWebRequest and its handlers: real HTTP through HttpClient on a worker task.
// The game sees the result only through the operation's isDone, polled by its coroutine on the main thread. FORGE_HOST_MAP
// ("host=127.0.0.1:port", comma separated) sends a request for that host to a local receiver over plain http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = true })
            { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
        readonly object gate = new();
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        HttpResponseHeaders responseHeaders;
        bool done;
        long code;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; } // seconds; 0 = none
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public long responseCode { get { lock (gate) return code; } }

        public string GetResponseHeader(string name)
        {
            // Only the response's own headers are searched, not content headers such as
            // Content-Type or Content-Length, so those names give null in this stub, unlike Unity,
            // which returns any header the response carried.
            lock (gate) return responseHeaders != null && responseHeaders.TryGetValues(name, out var v) ? string.Join(", ", v) : null;
        }

        /// <summary>
        /// A second call starts another request without any check in this stub, while Unity refuses
        /// to send a request that was already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var message = BuildMessage();
            var token = cancel.Token;
            Task.Run(() => Run(message, token));
            return operation;
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), MapHost(new Uri(url)));
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(
                    headers.TryGetValue("Content-Type", out string type) ? type : "application/octet-stream");
            }
            foreach (var h in headers)
                if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            return message;
        }

        // FORGE_HOST_MAP=telemetry.example=127.0.0.1:5077[,other.host=127.0.0.1:6000]: the mapped host is reached over http.
        static Uri MapHost(Uri uri)
        {
            string map = Environment.GetEnvironmentVariable("FORGE_HOST_MAP");
            if (string.IsNullOrEmpty(map)) return uri;
            foreach (string pair in map.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0 || !pair[..eq].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                var target = new Uri("http://" + pair[(eq + 1)..].Trim());
                return new UriBuilder(uri) { Scheme = "http", Host = target.Host, Port = target.Port }.Uri;
            }
            return uri;
        }

        // A network error, a timeout or an abort ends with response code 0.
        async Task Run(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using var response = await client.SendAsync(message, token).ConfigureAwait(false);
                Finish((long)response.StatusCode, response.Headers);
            }
            catch (Exception) { Finish(0, null); }
            finally { message.Dispose(); }
        }

        void Finish(long status, HttpResponseHeaders h)
        {
            lock (gate)
            {
                if (done) return;
                code = status; responseHeaders = h;
                done = true;
            }
            // Only a flag is set here (possibly on the worker thread); the coroutine that yielded the operation sees it on its next poll.
            operation.isDone = true;
        }

        public void Abort()
        {
            if (operation == null) return;
            cancel.Cancel();
            Finish(0, null);
        }

        public void Dispose() => Abort();
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler { }

    /// <summary>
    /// Nothing downloaded is kept: Run never reads the response body, so this handler has no data
    /// or text, unlike Unity's DownloadHandlerBuffer, which keeps the body.
    /// </summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
