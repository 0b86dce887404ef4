using System;
using System.Net;
using System.ServiceModel;
using cymeRo.Communication.Realtime.MainOperations;
using Xunit;

namespace Tests.App
{
    public class LiveSourceServiceTests
    {
        private sealed class RecordingSource : ILiveSource
        {
            public readonly IPEndPoint StreamEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 31500);
            public string PreparedFile, PreparedId;
            public int Disconnects, BroadcastStops;

            public LiveSourceStatus Status => LiveSourceStatus.Broadcasting;
            public float GetLatency() => 29.5f;
            public IPEndPoint GetEndPoint(string hostName, Guid advertisingId) => StreamEndPoint;
            public void Connect() { }
            public void Disconnect() => Disconnects++;
            public bool TryPrepareBroadcast(bool lowResolution, TimeSpan? suggestedTimeShift, out TimeSpan resultTimeShift, out string errorMessage)
            {
                resultTimeShift = TimeSpan.Zero;
                errorMessage = null;
                return true;
            }
            public void SetTransforms(TransformTriple[] transforms, float actorHeight) { }
            public void StopBroadcast() => BroadcastStops++;
            public void PrepareRecording(string videoFileName, string recordingId) { PreparedFile = videoFileName; PreparedId = recordingId; }
            public void StartRecording() { }
            public void StopRecording() { }
            public void SetLabel(string label) { }
        }

        // The program's own binding (NetworkDefaults.CreateBinding) asks for Deflate compression,
        // which Mono's WCF does not implement; the service is reached here over plain net.tcp.
        [Fact]
        public void Service_OnLoopback_ConnectsOneStudioAndServesItsCalls()
        {
            var source = new RecordingSource();
            int port = NetworkPortFinder.FindFreePort(IPAddress.Loopback, 30000, 40000, -1);
            string address = "net.tcp://127.0.0.1:" + port + "/LiveSource";
            var binding = new NetTcpBinding(SecurityMode.None);
            var serviceHost = new ServiceHost(new LiveSourceHost(source), new Uri[0]);
            serviceHost.AddServiceEndpoint(typeof(ILiveSourceService), binding, address);
            serviceHost.Open();
            var factory = new ChannelFactory<ILiveSourceService>(binding, new EndpointAddress(address));
            try
            {
                ILiveSourceService service = factory.CreateChannel();

                Assert.True(service.Connect("studio", Guid.NewGuid(), out Guid connectionId, out IPEndPoint streamEndPoint));
                Assert.NotEqual(Guid.Empty, connectionId);
                Assert.Equal(source.StreamEndPoint, streamEndPoint);
                Assert.False(service.Connect("other studio", Guid.NewGuid(), out _, out _));

                Assert.True(service.Ping(connectionId, out PingData ping));
                Assert.Equal(LiveSourceStatus.Broadcasting, ping.LiveSourceStatus);
                Assert.Equal(29.5f, ping.FramesPerSecond);
                Assert.False(service.Ping(Guid.NewGuid(), out _));

                Assert.True(service.PrepareForRecording(connectionId, "take1", "rec-1"));
                Assert.Equal("take1", source.PreparedFile);
                Assert.Equal("rec-1", source.PreparedId);

                Assert.True(service.Disconnect(connectionId));
                Assert.Equal(1, source.Disconnects);
                Assert.False(service.Ping(connectionId, out _));
                Assert.True(service.Connect("other studio", Guid.NewGuid(), out _, out _));
            }
            finally
            {
                factory.Abort();
                serviceHost.Abort();
            }
        }

        [Fact]
        public void StopBroadcasting_OfTheConnectedStudio_StopsTheSourcesBroadcast()
        {
            var source = new RecordingSource();
            ILiveSourceService host = new LiveSourceHost(source);
            host.Connect("studio", Guid.NewGuid(), out Guid connectionId, out _);
            try
            {
                Assert.True(host.StopBroadcasting(connectionId));
                Assert.Equal(1, source.BroadcastStops);
            }
            finally
            {
                ((IDisposable)host).Dispose();
            }
        }

        [Fact]
        public void PortFinder_PortHeldOnAllAddresses_IsNotOfferedForOneAddress()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Any, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;

                Assert.False(NetworkPortFinder.IsPortAvailable(new IPEndPoint(IPAddress.Loopback, port)));
                Assert.Equal(-1, NetworkPortFinder.FindFreePort(IPAddress.Loopback, port, port, port));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
