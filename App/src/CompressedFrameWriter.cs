using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using SharpDX;

/// <summary>
/// Writes the points of a frame in binary, deflate-compressed after the header: an int count and a
/// colour flag, then per valid point three floats and, with colours, a BGRA int. Points whose W
/// is -1 are skipped.
/// </summary>
internal sealed class CompressedFrameWriter : DataFileWriter
{
    public CompressedFrameWriter(string directory, string fileName, cytaRia.FileType fileType, bool isNumbered, int blockCount)
        : base(directory, fileName, fileType, isNumbered, blockCount)
    {
    }

    protected override void WriteHeader(BinaryWriter writer, int count, bool withColors)
    {
        writer.Write(count);
        writer.Write(withColors);
    }

    protected override void WriteBody(BinaryWriter writer, Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> colors, Dictionary<int, ImageSampling.ResampleGrid> grids)
    {
        writer.Flush();
        using (var deflate = new DeflateStream(writer.BaseStream, CompressionLevel.Optimal, leaveOpen: true))
        using (var body = new BinaryWriter(deflate))
        {
            foreach (KeyValuePair<int, Vector4[]> entry in points)
            {
                Vector4[] values = entry.Value;
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i].W == -1f)
                        continue;
                    body.Write(values[i].X);
                    body.Write(values[i].Y);
                    body.Write(values[i].Z);
                    if (colors != null)
                    {
                        // Cameras without colour data get black, so every record keeps its size.
                        body.Write(colors.ContainsKey(entry.Key)
                            ? ImageSampling.SampleBgra(values, i, colors[entry.Key], grids[entry.Key])
                            : Color.Black.ToBgra());
                    }
                }
            }
        }
    }
}
