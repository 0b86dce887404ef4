using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    public class LiveStreamingTests
    {
        // The animation stream: PoseStreamWriter frames the skeleton and the poses, BroadcastSender
        // sends each message as one packet to this machine.
        [Fact]
        public void Writer_SendsTheSkeletonBeforeThePoseAndThenThePoseAlone()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                using (var sender = new BroadcastSender(port))
                {
                    var writer = new PoseStreamWriter(sender);
                    writer.SendSkeleton(new[] { "hip", "knee" }, new[] { 3, 5 }, new[] { new Vector3(0, 1, 0), new Vector3(0, 0.5f, 0) }, 7);
                    writer.SubmitPose(new Pose3D(new Vector3(1, 2, 3), new[] { Quaternion.Identity, new Quaternion(0, 0, 1, 0) }));
                    writer.SubmitPose(new Pose3D(new Vector3(4, 5, 6), new[] { Quaternion.Identity, Quaternion.Identity }));
                }

                int signatureLength = Encoding.ASCII.GetBytes(ResourceStrings4.GetString(-194539419)).Length;
                var from = new IPEndPoint(IPAddress.Any, 0);
                BinaryReader Next(int type)
                {
                    var reader = new BinaryReader(new MemoryStream(receiver.Receive(ref from)));
                    reader.ReadBytes(signatureLength);
                    Assert.Equal(type, reader.ReadInt32());
                    return reader;
                }

                var names = Next(1);
                Assert.Equal(2, names.ReadInt32());
                Assert.Equal("hip", names.ReadString());
                Assert.Equal("knee", names.ReadString());

                var info = Next(2);
                Assert.Equal(7, info.ReadInt32());
                Assert.Equal(2, info.ReadInt32());
                info.ReadString();
                info.ReadInt32();
                info.ReadBytes(12);
                Assert.Equal("knee", info.ReadString());
                Assert.Equal(5, info.ReadInt32());
                Assert.Equal(new[] { 0f, 0.5f, 0f }, new[] { info.ReadSingle(), info.ReadSingle(), info.ReadSingle() });

                var pose = Next(0);
                Assert.Equal(new[] { 1f, 2f, 3f }, new[] { pose.ReadSingle(), pose.ReadSingle(), pose.ReadSingle() });
                Assert.Equal(2, pose.ReadInt32());
                pose.ReadBytes(16);
                Assert.Equal(new[] { 0f, 0f, 1f, 0f }, new[] { pose.ReadSingle(), pose.ReadSingle(), pose.ReadSingle(), pose.ReadSingle() });

                // Within the repeat period the bone layout is not sent again.
                Assert.Equal(4f, Next(0).ReadSingle());
                Assert.True(IPAddress.IsLoopback(from.Address));
            }
        }
    }
}
