/*
 * Turns a skeleton description and per-frame poses into binary packets and hands each one to an
 * AnimationPacketSender. SetFrame stores copies of the skeleton arrays. Each WritePose emits a
 * frame packet, and first sends a names packet and a topology packet if a second has passed since
 * they were last sent. Every packet starts with the same magic bytes and an int32 type code: 0 is
 * a frame, 1 is names, 2 is topology. All packets are built in one reused MemoryStream, so each
 * must be submitted before the next is written.
 */
using System;
using System.IO;
using System.Text;

namespace evveTix.MotionCapture.Streaming
{
    internal sealed class AnimationPacketStream : AnimationStreamBase
    {
        private static readonly byte[] s_magic = Encoding.ASCII.GetBytes(StringLookup.cpr(-2113575863));
        private static readonly TimeSpan s_metadataInterval = TimeSpan.FromSeconds(1);
        private readonly AnimationPacketSender _queue;
        private string[] _jointNames = Array.Empty<string>();
        private int[] _jointParentIndices = Array.Empty<int>();
        private SharpDX.Vector3[] _initialTranslations = Array.Empty<SharpDX.Vector3>();
        /// <summary>
        /// Holds the channelsPerJoint value given to SetFrame, and is written only into topology
        /// packets.
        /// </summary>
        private int _presentedFrameIndex;
        private readonly MemoryStream _packetData = new MemoryStream();
        /// <summary>
        /// Starting at the current time makes the first WritePose also send the names and topology
        /// packets.
        /// </summary>
        private DateTime _nextMetadataUtc = DateTime.UtcNow;

        public AnimationPacketStream(AnimationPacketSender queue)
        {
            _queue = queue;
        }

        public int GetNameCount()
        {
            return _jointNames.Length;
        }

        public void SetFrame(string[] names, int[] parentIndices, SharpDX.Vector3[] initialTranslations, int channelsPerJoint)
        {
            // The copies keep later changes to the caller's arrays out of the packets.
            _jointNames = (string[])names.Clone();
            _jointParentIndices = (int[])parentIndices.Clone();
            _initialTranslations = (SharpDX.Vector3[])initialTranslations.Clone();
            _presentedFrameIndex = channelsPerJoint;
            // Resetting the deadline sends the new skeleton on the next WritePose instead of up to
            // a second later.
            _nextMetadataUtc = DateTime.UtcNow;
        }

        public void WritePose(evveTix.CharacterAnimation.Pose3D mPose)
        {
            DateTime utcNow = DateTime.UtcNow;
            if (utcNow >= _nextMetadataUtc)
            {
                WriteMetadataPacket();
                SubmitPacket();
                WriteTopologyPacket();
                SubmitPacket();
                // The deadline is measured from this call, so the skeleton packets go out at most
                // about once a second.
                _nextMetadataUtc = utcNow + s_metadataInterval;
            }

            WriteFramePacket(mPose);
            SubmitPacket();
        }

        private void WriteFramePacket(evveTix.CharacterAnimation.Pose3D pose)
        {
            // Setting the length to zero keeps the buffer's capacity for reuse, and leaveOpen
            // keeps the stream usable after the writer is disposed.
            _packetData.SetLength(0);
            using (var writer = new BinaryWriter(_packetData, Encoding.ASCII, leaveOpen: true))
            {
                writer.Write(s_magic);
                writer.Write(0);
                WriteVector3(writer, ref pose.Translation);
                // A null Rotations writes a count of 0 and nothing after it. With three rotations,
                // the bytes after the magic are 4 + 12 + 4 + 48 = 68.
                writer.Write(pose.Rotations?.Length ?? 0);

                if (pose.Rotations != null)
                {
                    Array.ForEach(pose.Rotations, value => WriteQuaternion(writer, ref value));
                }
            }
        }

        private void WriteMetadataPacket()
        {
            _packetData.SetLength(0);
            using (var writer = new BinaryWriter(_packetData, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(s_magic);
                writer.Write(1);
                writer.Write(_jointNames.Length);
                Array.ForEach(_jointNames, name => writer.Write(name));
            }
        }

        private void WriteTopologyPacket()
        {
            _packetData.SetLength(0);
            using (var writer = new BinaryWriter(_packetData, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(s_magic);
                writer.Write(2);
                writer.Write(_presentedFrameIndex);
                writer.Write(_jointNames.Length);
                // parentIndices and initialTranslations must be at least as long as names, or the
                // indexing throws IndexOutOfRangeException.
                for (int index = 0; index < _jointNames.Length; index++)
                {
                    writer.Write(_jointNames[index]);
                    writer.Write(_jointParentIndices[index]);
                    WriteVector3(writer, ref _initialTranslations[index]);
                }
            }
        }

        private static void WriteVector3(BinaryWriter writer, ref SharpDX.Vector3 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
        }

        private static void WriteQuaternion(BinaryWriter writer, ref SharpDX.Quaternion value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
            writer.Write(value.W);
        }

        private void SubmitPacket()
        {
            // GetBuffer returns the whole backing array, which can be longer than the packet, so
            // the length marks where the data ends.
            _queue.__n30dd5a41629b95e2e5ab07fd(_packetData.GetBuffer(), (int)_packetData.Length);
        }
    }
}
