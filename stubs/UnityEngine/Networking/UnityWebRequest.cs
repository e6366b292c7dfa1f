// Stand-in for Unity's UnityWebRequest and its handlers: real HTTP through HttpClient on a worker task.
// The game sees the result only through isDone, polled by its coroutine on the main thread. FORGE_HOST_MAP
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
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = true })
            { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
        readonly object gate = new();
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        HttpResponseHeaders responseHeaders;
        HttpContentHeaders contentHeaders;
        bool aborted, done;
        long code;
        string errorText;
        Result outcome = Result.InProgress;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; } // seconds; 0 = none
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public bool isDone { get { lock (gate) return done; } }
        public long responseCode { get { lock (gate) return code; } }
        public string error { get { lock (gate) return errorText; } }
        public Result result { get { lock (gate) return outcome; } }

        public string GetResponseHeader(string name)
        {
            lock (gate)
            {
                if (responseHeaders != null && responseHeaders.TryGetValues(name, out var v)) return string.Join(", ", v);
                if (contentHeaders != null && contentHeaders.TryGetValues(name, out v)) return string.Join(", ", v);
                return null;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage message;
            try { message = BuildMessage(); }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is FormatException)
            {
                Finish(0, Result.ConnectionError, "Malformed URL", null, null, null);
                return operation;
            }
            var token = cancel.Token;
            Task.Run(() => Run(message, token));
            return operation;
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method ?? "GET"), MapHost(new Uri(url)));
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(
                    headers.TryGetValue("Content-Type", out string type) ? type : uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in headers)
                if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            return message;
        }

        // FORGE_HOST_MAP=telemetry.example=127.0.0.1:5077[,other.host=127.0.0.1:6000]: the mapped host is reached over http.
        internal static Uri MapHost(Uri uri)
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

        async Task Run(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using var response = await client.SendAsync(message, token).ConfigureAwait(false);
                byte[] bytes = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                long status = (long)response.StatusCode;
                Finish(status, status >= 400 ? Result.ProtocolError : Result.Success,
                    status >= 400 ? $"HTTP/1.1 {status} {response.ReasonPhrase}" : null, response.Headers, response.Content.Headers, bytes);
            }
            catch (OperationCanceledException)
            {
                Finish(0, Result.ConnectionError, aborted ? "Request aborted" : "Request timeout", null, null, null);
            }
            catch (HttpRequestException e)
            {
                Finish(0, Result.ConnectionError, e.InnerException is System.Net.Sockets.SocketException s &&
                    s.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host",
                    null, null, null);
            }
            catch (Exception e)
            {
                Finish(0, Result.ConnectionError, e.Message, null, null, null);
            }
            finally { message.Dispose(); }
        }

        void Finish(long status, Result r, string err, HttpResponseHeaders h, HttpContentHeaders ch, byte[] body)
        {
            lock (gate)
            {
                if (done) return;
                code = status; outcome = r; errorText = err; responseHeaders = h; contentHeaders = ch;
                downloadHandler?.Receive(body ?? Array.Empty<byte>());
                done = true;
            }
            operation.MarkDone();
        }

        public void Abort()
        {
            if (operation == null || isDone) return;
            aborted = true;
            try { cancel.Cancel(); } catch (ObjectDisposedException) { }
            Finish(0, Result.ConnectionError, "Request aborted", null, null, null);
        }

        public void Dispose()
        {
            Abort();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        // Only a flag is set here (possibly on the worker thread); the coroutine that yielded this sees it on its next poll.
        internal void MarkDone() => isDone = true;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        public bool isDone => bytes != null;
        internal void Receive(byte[] body) => bytes = body;
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
