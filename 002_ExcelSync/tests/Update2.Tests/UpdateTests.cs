using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Update;
using Update.Common;
using Xunit;

namespace Update2.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void GetVersion_PostsToTheService_AndGivesUrlVersionAndDesc()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so that HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string method = null, path = null;
            // The handler serves exactly one request and then ends.
            var server = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                method = ctx.Request.HttpMethod;
                path = ctx.Request.Url.AbsolutePath;
                var body = Encoding.UTF8.GetBytes("{\"code\":0,\"data\":{\"url\":\"http://127.0.0.1/ExcelSync.zip\",\"version\":\"1.0.2\",\"desc\":\"修复导出\"}}");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            // Set after the listener starts, so the first request already has something to reach.
            GlobalData.domainUrl = $"http://127.0.0.1:{port}";

            dynamic data = HttpApi.GetVersion();
            string url = data.data.url;
            string version = data.data.version;
            string desc = data.data.desc;

            // Waiting for the handler makes sure method and path are assigned before the asserts
            // read them.
            server.Wait();
            Assert.Equal("POST", method);
            Assert.Equal("/service/client/getVersion", path);
            Assert.Equal("http://127.0.0.1/ExcelSync.zip", url);
            Assert.Equal("1.0.2", version);
            Assert.Equal("修复导出", desc);
        }
    }
}
