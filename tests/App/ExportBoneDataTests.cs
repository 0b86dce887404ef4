using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using App.Views;
using evveTix.Biomech;
using evveTix.Biomech.Editor;
using evveTix.Biomech.Export;
using evveTix.CharacterAnimation;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Bone channels of two bones over frames 4..6 written through the exporter that
    /// BoneDataExporter.Create hands out for a MAT and a TSV file.
    /// </summary>
    public class ExportBoneDataTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        private static BoneChannelList[] Channels(int secondStart = 4, int secondEnd = 6)
        {
            string[] names = { "Left Knee", "Hip" };
            return names.Select((name, b) =>
            {
                var list = new BoneChannelList(new Bone3D(null, name));
                var channel = new BoneChannel(name, new BoneMetric(BoneMetric.BoneMetricType.Coordinate),
                    b == 0 ? 4 : secondStart, b == 0 ? 6 : secondEnd);
                for (int k = 0; k < channel.GetTrackCount(); k++)
                    for (int i = 0; i < 3; i++)
                        channel[k][i] = b * 100 + k * 10 + i;
                list.Add(channel);
                return list;
            }).ToArray();
        }

        // The finger length measures one finger chain of the left hand: its second child and the
        // two joints below it.
        private static Character3D Body()
        {
            var c = AnimCharacterModelTests.Body();
            Bone3D bone = c.LHand.Children[1];
            for (int j = 0; j < 2; j++)
            {
                var next = new Bone3D(c, bone.Name + "1");
                bone.AddChild(next);
                next.DefaultOffset = new Vector3(0.02f, 0, 0);
                bone = next;
            }
            return c;
        }

        private void Export(MotionSettings.SourceKind kind, BoneChannelList[] channels = null)
        {
            var settings = new MotionSettings(kind, path, MotionMetricsExtractor.LinearMotionType.Global,
                MotionMetricsExtractor.RotationType.Local, EulerOrder.Xyz, Body());
            BoneDataExporter.Create(settings).Export(channels ?? Channels(), p => { });
        }

        [Fact]
        public void MatFileHoldsParametersThenOneStructFieldPerBone()
        {
            Export(MotionSettings.SourceKind.Mat);

            byte[] mat = File.ReadAllBytes(path);
            Assert.StartsWith(Constants.Profile.Header, Encoding.ASCII.GetString(mat, 0, 116));
            Assert.Equal(0x0100, BitConverter.ToInt16(mat, 124));
            Assert.Equal("IM", Encoding.ASCII.GetString(mat, 126, 2));
            // Two top-level matrices (type 14); the second one's size was patched after its
            // profiles, so it ends exactly at the end of the file.
            int first = 128;
            Assert.Equal(14, BitConverter.ToInt32(mat, first));
            int second = first + 8 + BitConverter.ToInt32(mat, first + 4);
            Assert.Equal(14, BitConverter.ToInt32(mat, second));
            Assert.Equal(mat.Length, second + 8 + BitConverter.ToInt32(mat, second + 4));
            string text = Encoding.ASCII.GetString(mat);
            Assert.Contains("export_parameters", text);
            Assert.Contains("bone_data_profiles", text);
            Assert.Contains("Left_Knee", text);
        }

        [Fact]
        public void MatFileWritesAByteArrayAsEightBitData()
        {
            // A byte grid is an int8 array (class 8): its six values go out as one miINT8 element
            // (type 1, 6 bytes, padded to 8), which ends exactly where the entry's size says.
            var stream = new MemoryStream();
            using (var writer = new AnimationFileWriter(new BinaryWriter(stream)))
                writer.WriteEntry(new ElementGrid<byte>("b", new byte[] { 1, 2, 3, 4, 5, 6 }, 2, 3));

            byte[] mat = stream.ToArray();
            Assert.Equal(mat.Length, 8 + BitConverter.ToInt32(mat, 4));
            Assert.Equal(1, BitConverter.ToInt32(mat, mat.Length - 16));
            Assert.Equal(6, BitConverter.ToInt32(mat, mat.Length - 12));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, mat.Skip(mat.Length - 8).Take(6));
        }

        [Fact]
        public void MatFileIsWrittenForChannelsWithNoCommonFrame()
        {
            // Frames 4..6 and 7..9: the metrics list is written empty, each bone's own frames follow.
            Export(MotionSettings.SourceKind.Mat, Channels(7, 9));

            string text = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            Assert.Contains("metrics_list", text);
            Assert.Contains("Hip", text);
        }

        [Fact]
        public void SettingsSectionIsReadUpToItsEndOnly()
        {
            var settings = new BiomechExportSettings();
            var reader = XmlReader.Create(new StringReader(
                "<Profile><BiomechExportSettings><SttingsTreeViewItem1 IsExpanded=\"True\" /></BiomechExportSettings><Other a=\"1\" /></Profile>"));

            settings.ReadXml(reader);

            Assert.Equal("Other", reader.Name);
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Profile");
                settings.WriteXml(writer);
                writer.WriteEndElement();
            }
            Assert.Contains("SttingsTreeViewItem1", text.ToString());
            Assert.DoesNotContain("Other", text.ToString());
        }

        [Fact]
        public void TextFileHasOneRowPerFrameWithEveryBonesComponents()
        {
            Export(MotionSettings.SourceKind.Tsv);

            string[] lines = File.ReadAllLines(path);
            Assert.StartsWith(Constants.Profile.Header, lines[0]);
            string columns = lines.Single(l => l.StartsWith("____\t") && l.Contains(".Left_Knee"));
            Assert.Equal(6, columns.Split('\t').Length - 1);
            // Each bone's name stands above its first component column.
            string[] bones = lines[Array.IndexOf(lines, columns) - 2].Split('\t');
            Assert.Equal(1, Array.IndexOf(bones, "Left Knee"));
            Assert.Equal(Array.FindIndex(columns.Split('\t'), c => c.EndsWith(".Hip")), Array.IndexOf(bones, "Hip"));
            string[] rows = lines.Where(l => l.Length > 0 && char.IsDigit(l[0])).ToArray();
            Assert.Equal(new[] { "4", "0.000", "10.000", "20.000", "100.000", "110.000", "120.000", "" }, rows[0].Split('\t'));
            Assert.Equal(3, rows.Length);
        }

        [Fact]
        public void TextFileHoldsOnlyTheFramesEveryChannelCovers()
        {
            // Frames 4..6 and 5..8: rows for 5 and 6, each reading both bones at that frame.
            Export(MotionSettings.SourceKind.Tsv, Channels(5, 8));

            string[] rows = File.ReadAllLines(path).Where(l => l.Length > 0 && char.IsDigit(l[0])).ToArray();
            Assert.Equal(new[] { "5", "6" }, rows.Select(r => r.Split('\t')[0]));
            Assert.Equal(new[] { "6", "2.000", "12.000", "22.000", "101.000", "111.000", "121.000", "" }, rows[1].Split('\t'));
        }
    }
}
