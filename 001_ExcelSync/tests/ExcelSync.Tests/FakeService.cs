using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExcelSync.Tests
{
    /// <summary>
    /// The sync service on 127.0.0.1 for the whole run (HttpHelper keeps its first base address):
    /// records each request and answers with Answer.
    /// </summary>
    public static class FakeService
    {
        public class Request
        {
            public string Method, Path, Body;
            public WebHeaderCollection Headers;
        }

        public static readonly List<Request> Requests = new List<Request>();
        public static Func<Request, (int Status, string Json)> Answer = r => (200, "{}");

        static FakeService()
        {
            // Port 0 makes the OS pick a free port. The probe is stopped so that HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // This is set once, in the static constructor. HttpHelper keeps its first base
            // address, so every test talks to this port.
            GlobalData.domainUrl = $"http://127.0.0.1:{port}";
            Task.Run(() =>
            {
                // One loop serves requests one at a time, so Answer is never called concurrently.
                while (true)
                {
                    var ctx = listener.GetContext();
                    var request = new Request
                    {
                        Method = ctx.Request.HttpMethod,
                        Path = ctx.Request.Url.AbsolutePath,
                        Body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                        Headers = (WebHeaderCollection)ctx.Request.Headers,
                    };
                    // The lock is taken because the tests read this list from another thread.
                    lock (Requests) Requests.Add(request);
                    // Answer is read for each request, so a Reset applies from the next request
                    // on.
                    var (status, json) = Answer(request);
                    var body = Encoding.UTF8.GetBytes(json);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    // Close sends the response; the client waits until then.
                    ctx.Response.Close();
                }
            });
        }

        /// <summary>Starts the service once, clears what it recorded and sets its answer.</summary>
        public static void Reset(Func<Request, (int Status, string Json)> answer)
        {
            // Old requests are cleared so that each test sees only its own.
            lock (Requests) Requests.Clear();
            Answer = answer;
        }
    }
}
