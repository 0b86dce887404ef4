using System;
using System.IO;
using System.Text;
using evveTix.Video;
using SharpAvi;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Exporting frames to an AVI file: AviFrameWriter writes the frames as AviExportJob
    /// hands them over, through SharpAvi's stand-in, and the file is read back as RIFF AVI.
    /// </summary>
    public class AviExportTests
    {
        private static string Tag(byte[] b, int at) => Encoding.ASCII.GetString(b, at, 4);

        private static int Int(byte[] b, int at) => BitConverter.ToInt32(b, at);

        [Fact]
        public void AviFrameWriter_WritesUncompressedFrames_AsRiffAviWithIndex()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            try
            {
                const int width = 3, height = 2, frames = 3;
                var settings = new AviEncodingSettings { VideoCodec = CodecIds.Uncompressed };
                using (var writer = new AviFrameWriter(path, width, height, 25, frames, settings))
                {
                    Assert.Throws<ArgumentOutOfRangeException>(() => writer.WriteFrame(new byte[width * height * 4 - 1]));
                    for (int f = 0; f < frames; f++)
                    {
                        // BGRA, top-down; the first pixel of the top row carries the frame number.
                        var pixels = new byte[width * height * 4];
                        pixels[0] = (byte)(10 + f);
                        pixels[(width * (height - 1)) * 4 + 2] = 200;
                        // As AviExportJob does: each later frame waits for the write before it,
                        // and the writer is closed without waiting for the last one.
                        if (f != 0)
                            writer.WaitForPendingWrite();
                        writer.WriteFrame(pixels);
                    }
                }

                byte[] b = File.ReadAllBytes(path);
                Assert.Equal("RIFF", Tag(b, 0));
                Assert.Equal(b.Length - 8, Int(b, 4));
                Assert.Equal("AVI ", Tag(b, 8));
                Assert.Equal("LIST", Tag(b, 12));
                Assert.Equal("hdrl", Tag(b, 20));
                Assert.Equal("avih", Tag(b, 24));
                int avih = 32;
                Assert.Equal(40000, Int(b, avih));          // microseconds per frame at 25 fps
                Assert.Equal(frames, Int(b, avih + 16));    // total frames
                Assert.Equal(width, Int(b, avih + 32));
                Assert.Equal(height, Int(b, avih + 36));

                int strh = avih + 56 + 12;
                Assert.Equal("strh", Tag(b, strh));
                Assert.Equal("vids", Tag(b, strh + 8));
                Assert.Equal(25, Int(b, strh + 8 + 24) / Int(b, strh + 8 + 20)); // rate / scale
                int strf = strh + 8 + 56;
                Assert.Equal("strf", Tag(b, strf));
                Assert.Equal(24, BitConverter.ToInt16(b, strf + 8 + 14)); // bits per pixel
                Assert.Equal(0, Int(b, strf + 8 + 16));                  // BI_RGB

                int movi = strf + 8 + 40;
                Assert.Equal("LIST", Tag(b, movi));
                Assert.Equal("movi", Tag(b, movi + 8));
                int stride = 12; // 3 pixels * 3 bytes, already a multiple of four
                int chunk = movi + 12;
                for (int f = 0; f < frames; f++, chunk += 8 + stride * height)
                {
                    Assert.Equal("00db", Tag(b, chunk));
                    Assert.Equal(stride * height, Int(b, chunk + 4));
                    // Rows are stored bottom-up: the top row comes last, the bottom row first.
                    Assert.Equal(10 + f, b[chunk + 8 + stride]);
                    Assert.Equal(200, b[chunk + 8 + 2]);
                }
                Assert.Equal(chunk - movi - 8, Int(b, movi + 4));

                Assert.Equal("idx1", Tag(b, chunk));
                Assert.Equal(frames * 16, Int(b, chunk + 4));
                Assert.Equal("00db", Tag(b, chunk + 8));
                Assert.Equal(0x10, Int(b, chunk + 8 + 4));   // key frame
                Assert.Equal(4, Int(b, chunk + 8 + 8));      // offset from the 'movi' tag
                Assert.Equal(chunk + 8 + frames * 16, b.Length);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
