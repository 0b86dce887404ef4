using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using cymeRo.Communication;
using cymeRo.Communication.AdvertisingAndDiscovery;
using cymeRo.Communication.Realtime;
using cytaRia;
using Xunit;

namespace Tests.App
{
    // Mono's WCF has no UdpBinding, so the hello cannot travel over UDP here: the test hands the
    // hello to the monitor's hello service as WCF would, after the message form of the info.
    public class LiveSourceDiscoveryTests
    {
        private sealed class ManualClock : IChronometer
        {
            public TimeSpan Value { get; set; }
        }

        private static LiveSourceInfo ThroughMessage(LiveSourceInfo info)
        {
            var serializer = new DataContractSerializer(typeof(LiveSourceInfo));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, info);
                stream.Position = 0;
                return (LiveSourceInfo)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void Monitor_ListsASourceOnItsFirstHelloAndDropsItOnceSilent()
        {
            var clock = new ManualClock();
            int changes = 0;
            using (var monitor = new LiveSourceMonitor<LiveSourceInfo>(new NetworkAdapterInfo[1], "soap.udp://127.0.0.1:3702/", clock))
            {
                monitor.SubscribeChanged((sender, e) => Interlocked.Increment(ref changes));
                var hosts = (Array)typeof(LiveSourceMonitor<LiveSourceInfo>).GetField("hosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
                var helloService = (IHelloService<LiveSourceInfo>)hosts.GetValue(0);
                var parentId = Guid.NewGuid();
                var info = new LiveSourceInfo(Guid.NewGuid(), "recorder", new IPEndPoint(IPAddress.Parse("127.0.0.1"), 31415), 2, 640, 480, true, 0, parentId, 1, new Version(1, 7));

                helloService.Hello(ThroughMessage(info));
                clock.Value = TimeSpan.FromSeconds(1);
                helloService.Hello(ThroughMessage(info));

                LiveSourceInfo listed = Assert.Single(monitor.GetEntryItems());
                Assert.Equal(info, listed);
                Assert.Equal("recorder", listed.HostName);
                Assert.Equal(2, listed.CameraCount);
                Assert.Equal(parentId, listed.ParentAdvertisingId);
                Assert.True(LiveSourceFactory.IsCurrentVersion(listed.APIVersion));
                Assert.Equal(1, changes);

                // Last seen at 1 s; with 5 s on the clock it is older than the discovery timeout.
                clock.Value = TimeSpan.FromSeconds(5);
                for (int i = 0; i < 50 && monitor.GetEntryItems().Length > 0; i++)
                    Thread.Sleep(100);
                Assert.Empty(monitor.GetEntryItems());
                Assert.Equal(2, changes);
            }
        }
    }
}
