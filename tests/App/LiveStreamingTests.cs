using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests.App
{
    public class LiveStreamingTests
    {
        // PoseStreamWriter, which frames the animation packets, waits on classes not yet built;
        // this follows the packets it hands to the UDP sender.
        [Fact]
        public void Sender_DeliversEachPacketToThisMachine()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                using (var sender = new BroadcastSender(port))
                {
                    byte[] buffer = { 1, 2, 3, 4, 5, 6 };
                    sender.Write(buffer, 4);
                    sender.Write(new byte[] { 9 }, 1);
                }

                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, receiver.Receive(ref from));
                Assert.Equal(new byte[] { 9 }, receiver.Receive(ref from));
                Assert.True(IPAddress.IsLoopback(from.Address));
            }
        }
    }
}
