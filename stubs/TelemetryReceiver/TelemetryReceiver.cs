// Stand-in for the telemetry server: accepts POST /v1/round on 127.0.0.1, records each JSON body and answers 204
// (or a chosen status, with an optional Retry-After, to exercise the game's retry path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class TelemetryReceiver : IDisposable
{
    readonly HttpListener listener = new();
    readonly List<string> bodies = new();
    readonly string log;
    int refused;

    public int Port { get; }
    /// <summary>The status answered to POST /v1/round (204 accepts); may be changed while running.</summary>
    public int Status { get; set; }
    /// <summary>Retry-After value in seconds sent with a non-2xx status, or null for none.</summary>
    public int? RetryAfter { get; set; }
    /// <summary>Bodies answered with a 2xx status, in arrival order.</summary>
    public IReadOnlyList<string> Bodies { get { lock (bodies) return bodies.ToArray(); } }
    /// <summary>Number of POSTs answered with a non-2xx status.</summary>
    public int Refused => Volatile.Read(ref refused);

    TelemetryReceiver(int port, int status, int? retryAfter, string logPath)
    {
        Port = port == 0 ? FreePort() : port;
        Status = status; RetryAfter = retryAfter; log = logPath;
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        Task.Run(Serve);
    }

    /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port).</summary>
    public static TelemetryReceiver Start(int port, int status, int? retryAfter, string logPath = null) =>
        new TelemetryReceiver(port, status, retryAfter, logPath);

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; } // stopped
            try { Handle(context); } catch (Exception e) { Console.Error.WriteLine("receiver: " + e.Message); }
        }
    }

    void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/v1/round")
        {
            response.StatusCode = 404;
            response.Close();
            return;
        }
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        body = body.ReplaceLineEndings(" ");
        int status = Status;
        Console.WriteLine($"{status} {body}");
        if (status >= 200 && status < 300)
        {
            lock (bodies)
            {
                bodies.Add(body);
                if (log != null) File.AppendAllText(log, body + "\n");
            }
        }
        else
        {
            Interlocked.Increment(ref refused);
            if (RetryAfter is int seconds) response.AddHeader("Retry-After", seconds.ToString());
        }
        response.StatusCode = status;
        response.Close();
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose() { if (listener.IsListening) listener.Stop(); listener.Close(); }

    // Usage: TelemetryReceiver [--port 5077] [--log FILE] [--status 204] [--retry-after SECONDS]
    static int Main(string[] args)
    {
        int port = 5077, status = 204;
        int? retryAfter = null;
        string logPath = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--status": status = int.Parse(args[i + 1]); break;
                case "--retry-after": retryAfter = int.Parse(args[i + 1]); break;
                case "--log": logPath = args[i + 1]; break;
                default: Console.Error.WriteLine("usage: TelemetryReceiver [--port N] [--log FILE] [--status N] [--retry-after S]"); return 2;
            }
        }
        using var receiver = Start(port, status, retryAfter, logPath);
        Console.WriteLine($"telemetry receiver on http://127.0.0.1:{receiver.Port}/v1/round, answering {status}");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
        return 0;
    }
}
