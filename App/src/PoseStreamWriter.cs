/*
 * Serializes pose, skeleton and address messages into one reused memory buffer and pushes each one
 * to a byte sink as a separate write. Every message starts with the same ASCII signature followed
 * by an int type tag: 0 pose, 1 bone names, 2 bone info, 3 skeleton snapshot, 4 ping.
 * SendSkeleton(string[]…) and Connect only store state. The Pose3D overload of SubmitPose emits
 * names and info when their deadline has passed, then the pose. The snapshot overload likewise
 * emits the ping, then the snapshot.
 */
#nullable disable
using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Text;

using evveTix.CharacterAnimation;

sealed class PoseStreamWriter : IDataSink
{
    public PoseStreamWriter(IByteSink socketClient)
    {
        this.socketClient= socketClient;

        this.stopwatch= Stopwatch.StartNew();
        // Both deadlines start at the current elapsed time, so the first Pose3D carries names and
        // info and the first snapshot carries a ping.
        this.nextPing= this.nextNames= this.Now;
    }

    static readonly byte[] s_ProtocolSignature= Encoding.ASCII.GetBytes(ResourceStrings4.GetString(-194539419));
    static readonly TimeSpan s_PingPeriod= TimeSpan.FromSeconds(1);

    readonly IByteSink socketClient;
    readonly Stopwatch stopwatch;
    readonly MemoryStream memoryStream= new MemoryStream();

    string[] boneNames= Array.Empty<string>();
    int[] jointTypes= Array.Empty<int>();
    SharpDX.Vector3[] jointPositions= Array.Empty<SharpDX.Vector3>();
    int timestampReference;
    TimeSpan nextNames, nextPing;
    IPEndPoint incomingAddress;

    TimeSpan Now => this.stopwatch.Elapsed;

    /// <summary>
    /// Counts bones from the last SendSkeleton call; zero before any.
    /// </summary>
    public int GetBufferCount() => this.boneNames.Length;

    public void SendSkeleton(string[] boneNames, int[] jointTypes, SharpDX.Vector3[] jointPositions, int timestampReference)
    {
        // Arrays are cloned so later caller changes don't alter what is resent; SendBoneInfo
        // indexes all three in step, so jointTypes and jointPositions need at least
        // boneNames.Length entries.
        this.boneNames = (string[]) boneNames.Clone();
        this.jointTypes= (int[]) jointTypes.Clone();
        this.jointPositions = (SharpDX.Vector3[]) jointPositions.Clone();
        this.timestampReference= timestampReference;
        // Resetting the deadline makes the next Pose3D submission send the new names and info
        // right away.
        this.nextNames = this.Now;
    }

    public void Connect(IPEndPoint address)
    {
        // IPEndPoint has no == overload, so this compares references: an equal but distinct
        // endpoint also counts as a change and triggers an immediate ping.
        if (this.incomingAddress != address)
        {
            this.incomingAddress = address;
            this.nextPing = this.Now;
        }
    }

    public void SubmitPose(Pose3D pose)
    {
        TimeSpan now= this.Now;

        // repeat the bone names periodically in case the listener joined later
        if (now >= this.nextNames)
        {
            // Each message is flushed before the next is built, because OpenBufferStream clears
            // the shared buffer.
            this.SendBoneNames();
            this.ForceFlush();
            this.SendBoneInfo();
            this.ForceFlush();
            this.nextNames= now + PoseStreamWriter.s_PingPeriod;
        }

        this.SendBonePose(pose);
        this.ForceFlush();
    }

    public void SubmitPose(PoseSnapshot2 snapshot)
    {
        TimeSpan now= this.Now;

        // repeat the incoming address periodically
        if (now >= this.nextPing)
        {
            this.SendPingMessage();
            this.ForceFlush();
            this.nextPing= now + PoseStreamWriter.s_PingPeriod;
        }

        this.SendSkeleton(snapshot);
        this.ForceFlush();
    }

    private void SendBonePose(Pose3D pose)
    {
        using (BinaryWriter writer= this.OpenBufferStream())
        {
            writer.Write(PoseStreamWriter.s_ProtocolSignature);
            writer.Write(0);
            Write(writer, pose);
        }
    }

    private BinaryWriter OpenBufferStream()
    {
        // Clearing the length reuses the buffer's capacity; leaveOpen true keeps the stream usable
        // after the writer is disposed at the end of each using block.
        this.memoryStream.SetLength(0);
        return new BinaryWriter(this.memoryStream, Encoding.ASCII, true);
    }

    private void SendPingMessage()
    {
        using (BinaryWriter writer= this.OpenBufferStream())
        {
            writer.Write(PoseStreamWriter.s_ProtocolSignature);
            writer.Write(4);
            // With no address yet, an empty string and port 0 are sent; BinaryWriter writes the
            // string length-prefixed.
            writer.Write(this.incomingAddress?.Address?.ToString() ?? string.Empty);
            writer.Write(this.incomingAddress?.Port ?? 0);
        }
    }

    private void SendBoneNames()
    {
        using (BinaryWriter writer= this.OpenBufferStream())
        {
            writer.Write(PoseStreamWriter.s_ProtocolSignature);
            writer.Write(1);
            writer.Write(this.boneNames.Length);

            // Each name is written length-prefixed, so the listener can read them back one by one.
            Array.ForEach(this.boneNames, writer.Write);
        }
    }

    private void SendBoneInfo()
    {
        using (BinaryWriter writer= this.OpenBufferStream())
        {
            writer.Write(PoseStreamWriter.s_ProtocolSignature);
            writer.Write(2);
            writer.Write(this.timestampReference);
            writer.Write(this.boneNames.Length);

            for (int i= 0; i < this.boneNames.Length; i++)
            {
                writer.Write(this.boneNames[i]);
                writer.Write(this.jointTypes[i]);
                Write(writer, this.jointPositions[i]);
            }
        }
    }

    private void SendSkeleton(PoseSnapshot2 snapshot)
    {
        using (BinaryWriter writer= this.OpenBufferStream())
        {
            writer.Write(PoseStreamWriter.s_ProtocolSignature);
            writer.Write(3);

            Write(writer, snapshot.GetRootTranslation());
            Write(writer, snapshot.GetRotations());

            Write(writer, snapshot.GetBoneTranslations());
            Write(writer, snapshot.GetSamples());
        }
    }

    private static void Write(
        BinaryWriter writer,
        PoseSnapshot2.PoseSample[] samples)
    {
        // A null array is written as count 0, the same as an empty one, so the reader cannot tell
        // them apart.
        writer.Write(samples!=null? samples.Length: 0);
        if (samples!=null)
        {
            foreach (PoseSnapshot2.PoseSample sample in samples)
            {
                // The timestamp goes out as its Ticks value (Int64).
                writer.Write(sample.GetTimestamp().Ticks);
                writer.Write(sample.GetValues().Length);
                foreach (SharpDX.Vector2 value in sample.GetValues())
                {
                    short x= Quantize(value.X);
                    short y= Quantize(value.Y);
                    writer.Write(x);
                    writer.Write(y);
                }
            }
        }
    }

    /// <summary>
    /// Stores tenths in a short: the value is multiplied by 10 and rounded, e.g. 12.34 becomes 123.
    /// NaN, -∞ and anything below -3276 become short.MinValue, while +∞ and anything above 3276
    /// become short.MaxValue, keeping x*10 inside the short range.
    /// </summary>
    private static short Quantize(float x)
        => float.IsNaN(x) || float.IsNegativeInfinity(x) || x < -3276f? short.MinValue: float.IsPositiveInfinity(x) || x > +3276f? short.MaxValue: (short) (System.Math.Round(x * 10f));

    private static void Write(BinaryWriter writer, SharpDX.Vector3[] vectors)
    {
        writer.Write(vectors != null ? vectors.Length : 0);
        if (vectors != null)
        {
            foreach (SharpDX.Vector3 vector in vectors)
                Write(writer, vector);
        }
    }

    private static void Write(BinaryWriter writer, SharpDX.Quaternion[] quaternions)
    {
        writer.Write(quaternions != null ? quaternions.Length : 0);
        if (quaternions != null)
        {
            foreach (SharpDX.Quaternion quaternion in quaternions)
                Write(writer, quaternion);
        }
    }

    private static void Write(BinaryWriter writer, SharpDX.Vector3 vector)
    {
        writer.Write(vector.X);
        writer.Write(vector.Y);
        writer.Write(vector.Z);
    }

    private static void Write(BinaryWriter writer, SharpDX.Quaternion quaternion)
    {
        writer.Write(quaternion.X);
        writer.Write(quaternion.Y);
        writer.Write(quaternion.Z);
        writer.Write(quaternion.W);
    }

    private static void Write(BinaryWriter writer, Pose3D pose)
    {
        Write(writer, pose.Translation);
        // Rotations are count-prefixed after the translation; a null array is sent as count 0.
        writer.Write(pose.Rotations?.Length ?? 0);
        if (pose.Rotations != null)
        {
            foreach (SharpDX.Quaternion quaternion in pose.Rotations)
                Write(writer, quaternion);
        }
    }

    private void ForceFlush()
    {
        try
        {
            // GetBuffer returns the whole backing array, so only Length bytes are passed; any
            // failure from the sink is rethrown as PoseWriteException.
            this.socketClient.Write(this.memoryStream.GetBuffer(), (int) this.memoryStream.Length);
        }
        catch (Exception e)
        {
            throw new PoseWriteException(e);
        }
    }
}
