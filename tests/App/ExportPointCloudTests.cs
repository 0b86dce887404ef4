using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Point-cloud export: the writers that the export job (ExportJob.CreateWriter) picks per
    /// format, fed as the frame renderer feeds them (begin with the point total, a Render per
    /// frame, end).
    /// </summary>
    public class ExportPointCloudTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "anim-export-" + Guid.NewGuid().ToString("N"));

        public ExportPointCloudTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Two cameras; the second point of camera 0 is invalid (W = -1).
        private static Dictionary<int, Vector4[]> Points() => new Dictionary<int, Vector4[]>
        {
            { 0, new[] { new Vector4(1, 2, 3, 1), new Vector4(9, 9, 9, -1) } },
            { 1, new[] { new Vector4(-1.5f, 0.25f, 4, 1) } },
        };

        // The writer the export job makes for a text (not binary) export of frames 0 to lastFrame.
        private ISkeletonRenderer Writer(global::App.Views.ExportJob.ExportFormat format, string fileName, int lastFrame = 0)
        {
            return new global::App.Views.ExportJob(format, 0, false, false, 0, false, dir, fileName).CreateWriter(0, lastFrame);
        }

        private static void Export(ISkeletonRenderer writer, params Dictionary<int, Vector4[]>[] frames)
        {
            writer.SetBoneVisible(ImageSampling.CountAllVectors(frames[0]), false);
            for (int i = 0; i < frames.Length; i++)
                writer.Render(frames[i], null, null, i);
            writer.SetWireframe(false);
            writer.Dispose();
        }

        private static float[] Floats(byte[] bytes, int offset, int count)
        {
            var result = new float[count];
            for (int i = 0; i < count; i++)
                result[i] = BitConverter.ToSingle(bytes, offset + 4 * i);
            return result;
        }

        [Fact]
        public void PlyWritesValidPointsAsFloatsAfterTheHeader()
        {
            Export(Writer(global::App.Views.ExportJob.ExportFormat.PointCloud, "cloud.ply"), Points());

            byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "cloud.ply"));
            // The body is the two valid points only; the header text comes before it.
            Assert.Equal(new float[] { 1, 2, 3, -1.5f, 0.25f, 4 }, Floats(bytes, bytes.Length - 24, 6));
        }

        [Fact]
        public void PolygonWriterWritesTheSameBinaryBody()
        {
            Export(Writer(global::App.Views.ExportJob.ExportFormat.Polygon, "mesh.ply"), Points());

            byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "mesh.ply"));
            Assert.Equal(new float[] { 1, 2, 3, -1.5f, 0.25f, 4 }, Floats(bytes, bytes.Length - 24, 6));
        }

        [Fact]
        public void PointsTextStartsWithTheCountOfAllPoints()
        {
            Export(Writer(global::App.Views.ExportJob.ExportFormat.Points, "points.txt"), Points());

            string[] lines = File.ReadAllLines(Path.Combine(dir, "points.txt"));
            // The count line holds the valid points; each valid point gets one line after it.
            Assert.Equal("2", lines[0]);
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("1", lines[1]);
            Assert.StartsWith("-1.5", lines[2]);
        }

        [Fact]
        public void XyzTextHasALinePerValidPoint()
        {
            Export(Writer(global::App.Views.ExportJob.ExportFormat.Xyz, "points.xyz"), Points());

            string[] lines = File.ReadAllLines(Path.Combine(dir, "points.xyz"));
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("1", lines[0]);
            Assert.EndsWith("3", lines[0]);
            Assert.EndsWith("4", lines[1]);
        }

        [Fact]
        public void CompressedFrameHoldsCountAndDeflatedPoints()
        {
            Export(Writer(global::App.Views.ExportJob.ExportFormat.Part, "frame.part"), Points());

            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "frame.part"))))
            {
                Assert.Equal(2, reader.ReadInt32());
                Assert.False(reader.ReadBoolean());
                using (var body = new BinaryReader(new DeflateStream(reader.BaseStream, CompressionMode.Decompress)))
                {
                    var values = Enumerable.Range(0, 6).Select(_ => body.ReadSingle()).ToArray();
                    Assert.Equal(new float[] { 1, 2, 3, -1.5f, 0.25f, 4 }, values);
                    Assert.Equal(-1, body.BaseStream.ReadByte());
                }
            }
        }

        [Fact]
        public void ObjHasAVertexLinePerValidPoint()
        {
            Export(Writer(global::App.Views.ExportJob.ExportFormat.Obj, "cloud.obj"), Points());

            string[] lines = File.ReadAllLines(Path.Combine(dir, "cloud.obj"));
            Assert.Equal(new[] { "v 1 2 3", "v -1.5 0.25 4" }, lines);
        }

        [Fact]
        public void PointCacheKeepsEveryPointInEveryFrame()
        {
            var second = Points();
            second[1][0] = new Vector4(7, 8, 9, 1);
            Export(Writer(global::App.Views.ExportJob.ExportFormat.Material, "cloud.pc2", 1), Points(), second);

            byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "cloud.pc2"));
            Assert.Equal("POINTCACHE2\0", System.Text.Encoding.ASCII.GetString(bytes, 0, 12));
            Assert.Equal(1, BitConverter.ToInt32(bytes, 12));
            Assert.Equal(3, BitConverter.ToInt32(bytes, 16));
            Assert.Equal(2, BitConverter.ToInt32(bytes, 28));
            Assert.Equal(32 + 2 * 3 * 12, bytes.Length);
            // The invalid point stays in place, at the origin.
            Assert.Equal(new float[] { 1, 2, 3, 0, 0, 0, -1.5f, 0.25f, 4 }, Floats(bytes, 32, 9));
            Assert.Equal(new float[] { 7, 8, 9 }, Floats(bytes, 32 + 36 + 24, 3));
        }
    }
}
