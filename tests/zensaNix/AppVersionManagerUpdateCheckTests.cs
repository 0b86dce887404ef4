using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using cytaRia;
using Xunit;

namespace Tests.zensaNix
{
    /// <summary>
    /// The update check that AutoUpdateHandler runs, against an update server on loopback.
    /// </summary>
    public class AppVersionManagerUpdateCheckTests
    {
        /// <summary>
        /// Answers one request with the given status and text; Url holds the address asked for.
        /// </summary>
        private sealed class LoopbackServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Task serving;

            public string Prefix { get; }
            public string Url { get; private set; }

            public LoopbackServer(HttpStatusCode status, string answer)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                Prefix = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Prefix);
                listener.Start();
                serving = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    Url = context.Request.Url.AbsolutePath;
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = (int)status;
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
            }

            public void Dispose()
            {
                serving.Wait(TimeSpan.FromSeconds(10));
                listener.Close();
            }
        }

        private static AppVersionManager CreateManager(string prefix)
        {
            return new AppVersionManager("App",
                (AppVersionManager.UriTemplate)(prefix + "version/{0}/{1}"),
                (AppVersionManager.UriTemplate)(prefix + "installer/{0}/{1}"));
        }

        private static readonly Version ExecutingVersion = CreateManager("http://127.0.0.1/").ExecutingVersion;

        [Fact]
        public void Check_ServerReportsNewerVersion_MakesItAvailable()
        {
            var newer = new Version(ExecutingVersion.Major + 1, 0, 0, 0);
            using (var server = new LoopbackServer(HttpStatusCode.OK, newer + "\r\n"))
            {
                var manager = CreateManager(server.Prefix);

                Assert.True(manager.CheckForNewerVersionOnServer(CancellationToken.None));

                Assert.Equal("/version/App/" + ExecutingVersion, server.Url);
                Assert.True(manager.IsNewerVersionAvailable);
                Assert.Equal(newer, manager.AvailableVersion);
            }
        }

        [Fact]
        public void Check_ServerFails_ReturnsFalseAndOffersNoUpdate()
        {
            using (var server = new LoopbackServer(HttpStatusCode.InternalServerError, "failure"))
            {
                var manager = CreateManager(server.Prefix);

                Assert.False(manager.CheckForNewerVersionOnServer(CancellationToken.None));
                Assert.False(manager.IsNewerVersionAvailable);
                Assert.Null(manager.AvailableVersion);
            }
        }
    }
}
