/*
 * Writes point blocks as plain text through a BinaryWriter. The header is the count followed by a
 * newline. The body has one line per point, holding X, Y and Z and, when colors are supplied,
 * three color bytes, joined by a separator string from the resource table. Points with W equal to
 * -1 are skipped. Invariant culture keeps the decimal separator fixed regardless of machine
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SharpDX;

internal sealed class VectorTextWriter : DataFileWriter
{
    public VectorTextWriter(string directory, string fileName, cytaRia.FileType fileType, bool isNumbered, int blockCount)
        : base(directory, fileName, fileType, isNumbered, blockCount)
    {
    }

    //========================================================================
    // Methods

    protected override void WriteHeader(BinaryWriter writer, int count, bool withColors)
    {
        string s = count.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
        // Writing a char array emits only the encoded characters, whereas
        // BinaryWriter.Write(string) would prefix a length.
        writer.Write(s.ToCharArray());
    }

    protected override void WriteBody(BinaryWriter writer, Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> colors, Dictionary<int, ImageSampling.ResampleGrid> grids)
    {
        foreach (KeyValuePair<int, Vector4[]> keyValuePair in points)
        {
            Vector4[] value = keyValuePair.Value;
            int key = keyValuePair.Key;
            // For a one-dimensional array, GetLength(0) equals Length. Blocks come out in the
            // dictionary's enumeration order.
            for (int i = 0; i < value.GetLength(0); i++)
            {
                // W = -1 marks a point to leave out, so that point writes no line at all.
                if (value[i].W != -1f)
                {
                    string s = value[i].X.ToString(CultureInfo.InvariantCulture);
                    s = s + ResourceStrings4.GetString(-194553258) + value[i].Y.ToString(CultureInfo.InvariantCulture);
                    s = s + ResourceStrings4.GetString(-194553258) + value[i].Z.ToString(CultureInfo.InvariantCulture);
                    // With colors null, lines carry only X, Y and Z. With colors present but
                    // lacking this block, the zero vector is used, so the line still gets three
                    // color columns. In that case grids must also hold the key, or the lookup
                    // throws KeyNotFoundException.
                    if (colors != null)
                    {
                        s += ResourceStrings4.GetString(-194553258);
                        Vector4 vector4;
                        if (!colors.ContainsKey(key))
                        {
                            vector4 = default(Vector4);
                        }
                        else
                        {
                            vector4 = ImageSampling.SampleVector(value, i, colors[key], grids[key]);
                        }
                        Vector4 vector5 = vector4;
                        s = s + ImageSampling.RedByte(vector5) + ResourceStrings4.GetString(-194553258);
                        s = s + ImageSampling.GreenByte(vector5) + ResourceStrings4.GetString(-194553258);
                        s += ImageSampling.BlueByte(vector5);
                    }
                    s += Environment.NewLine;
                    writer.Write(s.ToCharArray());
                }
            }
        }
    }
}
