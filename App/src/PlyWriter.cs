using System.IO;
using System.Collections.Generic;

internal sealed class PlyWriter : DataFileWriter
{
    public PlyWriter(string directory, string fileName, cytaRia.FileType fileType, bool isNumbered, int blockCount)
        : base(directory, fileName, fileType, isNumbered, blockCount)
    {
    }

    /// <summary>
    /// Header text is written as raw chars before any binary body; str_buffer_length goes into it
    /// twice and must match the number of points WriteBody emits.
    /// </summary>
    protected override void WriteHeader(BinaryWriter writer, int str_buffer_length, bool world3D)
    {
        var s = ResourceStrings4.GetString(-194555762);
        s += System.Environment.NewLine;
        s += ResourceStrings4.GetString(-194555714);
        s += System.Environment.NewLine;
        // world3D picks one of two four-line property blocks; the body layout does not change with
        // it.
        if (world3D)
        {
            s += ResourceStrings4.GetString(-194555697);
            s += System.Environment.NewLine;
            s += ResourceStrings4.GetString(-194555690);
            s += System.Environment.NewLine;
            s += ResourceStrings4.GetString(-194555655);
            s += System.Environment.NewLine;
            s += ResourceStrings4.GetString(-194555124);
            s += System.Environment.NewLine;
        }
        else
        {
            s += ResourceStrings4.GetString(-194555120);
            s += System.Environment.NewLine;
            s += ResourceStrings4.GetString(-194555101);
            s += System.Environment.NewLine;
            s += ResourceStrings4.GetString(-194555084);
            s += System.Environment.NewLine;
            s += ResourceStrings4.GetString(-194555067);
            s += System.Environment.NewLine;
        }
        s += ResourceStrings4.GetString(-194555049);
        s += str_buffer_length.ToString();
        s += System.Environment.NewLine;
        s += ResourceStrings4.GetString(-194555036);
        s += System.Environment.NewLine;
        s += ResourceStrings4.GetString(-194555021);
        s += System.Environment.NewLine;
        s += ResourceStrings4.GetString(-194554991);
        s += str_buffer_length.ToString();
        s += System.Environment.NewLine;
        s += ResourceStrings4.GetString(-194554961);
        s += System.Environment.NewLine;
        // Writing a char array writes only the characters, with no length prefix as Write(string)
        // would add.
        writer.Write(s.ToCharArray());
    }

    /// <summary>
    /// Points whose W is -1 are skipped, so the header count must exclude them.
    /// </summary>
    protected override void WriteBody(BinaryWriter writer, Dictionary<int, SharpDX.Vector4[]> xyzList, Dictionary<int, SharpDX.Vector4[]> textureCoords, Dictionary<int, ImageSampling.ResampleGrid> smallTexSizes)
    {
        foreach (var p in xyzList)
        {
            var xyz = p.Value;
            var tile_index = p.Key;
            for (int i = 0; i < xyz.GetLength(0); i++)
            {
                var xyz1 = xyz[i];
                if (xyz1.W != -1)
                {
                    writer.Write(xyz1.X);
                    writer.Write(xyz1.Y);
                    writer.Write(xyz1.Z);
                    // Colour is written only when textureCoords is non-null; then every written
                    // point gets one int, so rows stay a fixed size.
                    if (textureCoords != null)
                    {
                        int xy;
                        // Tiles with no texture coordinates get black so the record width stays
                        // the same; smallTexSizes must hold every key that textureCoords holds.
                        if (textureCoords.ContainsKey(tile_index))
                        {
                            xy = ImageSampling.SampleBgra(xyz, i, textureCoords[tile_index], smallTexSizes[tile_index]);
                        }
                        else
                        {
                            SharpDX.Color b1 = SharpDX.Color.Black;
                            xy = b1.ToBgra();
                        }
                        writer.Write(xy);
                    }
                }
            }
        }
    }
}
