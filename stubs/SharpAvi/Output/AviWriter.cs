// Stand-in for the SharpAvi library (not served by the registry): writes a RIFF AVI file with one video stream,
// its frames in the 'movi' list and an 'idx1' index.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SharpAvi.Codecs;

namespace SharpAvi.Output
{
    public class AviWriter : IDisposable
    {
        private const uint AVIF_HASINDEX = 0x10;
        private const uint AVIIF_KEYFRAME = 0x10;
        // Bytes from the file start to the first frame chunk: RIFF header, 'hdrl' list
        // (avih and one strl with strh and a BITMAPINFOHEADER strf) and the 'movi' list header.
        private const int HeaderSize = 12 + (12 + (8 + 56) + (12 + (8 + 56) + (8 + 40))) + 12;
        private const int MoviListOffset = HeaderSize - 12;

        private readonly object sync = new object();
        private readonly FileStream file;
        private readonly BinaryWriter writer;
        private readonly List<IndexEntry> index = new List<IndexEntry>();
        private EncodingVideoStream stream;
        private int maxChunkSize;
        private bool closed;

        public AviWriter(string fileName)
        {
            file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            writer = new BinaryWriter(file);
            // The headers are written with their final sizes on Close.
            file.Write(new byte[HeaderSize], 0, HeaderSize);
            FramesPerSecond = 1;
            EmitIndex1 = true;
        }

        public decimal FramesPerSecond { get; set; }

        public bool EmitIndex1 { get; set; }

        public IAviVideoStream AddEncodingVideoStream(IVideoEncoder encoder, bool ownsEncoder = true, int width = 1, int height = 1)
        {
            if (encoder == null) throw new ArgumentNullException(nameof(encoder));
            if (stream != null) throw new InvalidOperationException("This writer holds one video stream.");
            stream = new EncodingVideoStream(this, encoder, ownsEncoder) { Width = width, Height = height };
            return stream;
        }

        public void Close()
        {
            // A frame still being written asynchronously is finished first, so closing keeps it.
            stream?.FinishWriting();
            lock (sync)
            {
                if (closed) return;
                closed = true;
                long moviEnd = file.Position;
                if (EmitIndex1)
                {
                    WriteFourCC("idx1");
                    writer.Write(index.Count * 16);
                    foreach (var entry in index)
                    {
                        WriteFourCC(ChunkId);
                        writer.Write(entry.KeyFrame ? AVIIF_KEYFRAME : 0u);
                        // Offsets count from the 'movi' list type.
                        writer.Write((uint)(entry.Position - (MoviListOffset + 8)));
                        writer.Write(entry.Size);
                    }
                }
                long end = file.Position;
                file.Position = 0;
                WriteHeaders((uint)(end - 8), (uint)(moviEnd - MoviListOffset - 8));
                writer.Flush();
                file.Dispose();
                stream?.ReleaseEncoder();
            }
        }

        public void Dispose()
        {
            Close();
        }

        private string ChunkId => stream != null && stream.Codec == CodecIds.Uncompressed ? "00db" : "00dc";

        private void WriteChunk(byte[] data, int length, bool keyFrame)
        {
            lock (sync)
            {
                if (closed) throw new ObjectDisposedException(nameof(AviWriter));
                index.Add(new IndexEntry { Position = file.Position, Size = (uint)length, KeyFrame = keyFrame });
                WriteFourCC(ChunkId);
                writer.Write(length);
                writer.Write(data, 0, length);
                if ((length & 1) != 0) writer.Write((byte)0);
                maxChunkSize = Math.Max(maxChunkSize, length);
            }
        }

        private void WriteHeaders(uint riffSize, uint moviSize)
        {
            int width = stream?.Width ?? 0;
            int height = stream?.Height ?? 0;
            int frames = index.Count;
            GetRate(out uint rate, out uint scale);

            WriteFourCC("RIFF");
            writer.Write(riffSize);
            WriteFourCC("AVI ");

            WriteFourCC("LIST");
            writer.Write((uint)(4 + (8 + 56) + (12 + (8 + 56) + (8 + 40))));
            WriteFourCC("hdrl");

            WriteFourCC("avih");
            writer.Write(56);
            writer.Write((uint)Math.Round(1000000m / FramesPerSecond));
            writer.Write((uint)Math.Min(uint.MaxValue, (decimal)maxChunkSize * FramesPerSecond));
            writer.Write(0u);
            writer.Write(EmitIndex1 ? AVIF_HASINDEX : 0u);
            writer.Write((uint)frames);
            writer.Write(0u);
            writer.Write(stream != null ? 1u : 0u);
            writer.Write((uint)maxChunkSize);
            writer.Write(width);
            writer.Write(height);
            writer.Write(new byte[16]);

            WriteFourCC("LIST");
            writer.Write((uint)(4 + (8 + 56) + (8 + 40)));
            WriteFourCC("strl");

            WriteFourCC("strh");
            writer.Write(56);
            WriteFourCC("vids");
            writer.Write(stream != null ? (uint)stream.Codec : 0u);
            writer.Write(0u);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write(0u);
            writer.Write(scale);
            writer.Write(rate);
            writer.Write(0u);
            writer.Write((uint)frames);
            writer.Write((uint)maxChunkSize);
            writer.Write(uint.MaxValue);
            writer.Write(0u);
            writer.Write((short)0);
            writer.Write((short)0);
            writer.Write((short)width);
            writer.Write((short)height);

            WriteFourCC("strf");
            writer.Write(40);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((ushort)1);
            writer.Write((ushort)(stream != null ? (int)stream.BitsPerPixel : 0));
            writer.Write(stream != null ? (uint)stream.Codec : 0u);
            writer.Write((uint)(stream != null && stream.Codec == CodecIds.Uncompressed ? ((width * 3 + 3) & ~3) * height : maxChunkSize));
            writer.Write(0);
            writer.Write(0);
            writer.Write(0u);
            writer.Write(0u);

            WriteFourCC("LIST");
            writer.Write(moviSize);
            WriteFourCC("movi");
        }

        /// <summary>The frame rate as rate / scale, in thousandths reduced by their common divisor.</summary>
        private void GetRate(out uint rate, out uint scale)
        {
            rate = (uint)Math.Round(FramesPerSecond * 1000m);
            scale = 1000;
            uint a = rate, b = scale;
            while (b != 0) { uint t = a % b; a = b; b = t; }
            if (a > 1) { rate /= a; scale /= a; }
        }

        private void WriteFourCC(string code)
        {
            writer.Write(Encoding.ASCII.GetBytes(code));
        }

        private struct IndexEntry
        {
            public long Position;
            public uint Size;
            public bool KeyFrame;
        }

        private sealed class EncodingVideoStream : IAviVideoStream
        {
            private readonly AviWriter owner;
            private readonly IVideoEncoder encoder;
            private readonly bool ownsEncoder;
            private readonly object encodeSync = new object();
            private byte[] buffer;
            private Task pendingWrite;

            public EncodingVideoStream(AviWriter owner, IVideoEncoder encoder, bool ownsEncoder)
            {
                this.owner = owner;
                this.encoder = encoder;
                this.ownsEncoder = ownsEncoder;
                Codec = encoder.Codec;
                BitsPerPixel = encoder.BitsPerPixel;
            }

            public int Width { get; set; }

            public int Height { get; set; }

            public BitsPerPixel BitsPerPixel { get; }

            public FourCC Codec { get; }

            public int FramesWritten { get; private set; }

            public void WriteFrame(bool isKeyFrame, byte[] frameData, int startIndex, int count)
            {
                lock (encodeSync)
                {
                    if (buffer == null) buffer = new byte[encoder.MaxEncodedSize];
                    int size = encoder.EncodeFrame(frameData, startIndex, buffer, 0, out bool keyFrame);
                    owner.WriteChunk(buffer, size, keyFrame);
                    FramesWritten++;
                }
            }

            public Task WriteFrameAsync(bool isKeyFrame, byte[] frameData, int startIndex, int count)
            {
                Task write = Task.Run(() => WriteFrame(isKeyFrame, frameData, startIndex, count));
                pendingWrite = write;
                return write;
            }

            public void FinishWriting()
            {
                Task write = pendingWrite;
                if (write == null) return;
                try
                {
                    write.Wait();
                }
                catch (AggregateException)
                {
                    // The failed frame is left out; the file is still closed.
                }
            }

            public void ReleaseEncoder()
            {
                if (ownsEncoder && encoder is IDisposable disposable)
                    disposable.Dispose();
            }
        }
    }
}
