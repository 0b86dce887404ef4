/*
 * Writes every point of each dictionary entry as a text line, with X, Y and Z separated by a
 * resource string, skipping points whose W is -1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SharpDX;

internal sealed class VectorSerializer : DataFileWriter
{
    public VectorSerializer(string directory, string fileName, cytaRia.FileType fileType, bool isNumbered, int blockCount)
        : base(directory, fileName, fileType, isNumbered, blockCount)
    {
    }

    protected override void WriteBody(BinaryWriter writer, Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> otherPoints, Dictionary<int, ImageSampling.ResampleGrid> grids)
    {
        foreach (KeyValuePair<int, Vector4[]> entry in points)
        {
            Vector4[] vectors = entry.Value;
            for (int i = 0; i < vectors.GetLength(0); i++)
            {
                Vector4 point = vectors[i];
                // W equal to -1 marks a point to leave out; any other W lets the point through,
                // but W itself is never written.
                if (point.W != -1f)
                {
                    // Invariant culture keeps the decimal separator fixed whatever the machine's
                    // locale.
                    string line = point.X.ToString(CultureInfo.InvariantCulture);
                    line += ResourceStrings4.GetString(-194553258);
                    line += point.Y.ToString(CultureInfo.InvariantCulture);
                    line += ResourceStrings4.GetString(-194553258);
                    line += point.Z.ToString(CultureInfo.InvariantCulture);
                    line += Environment.NewLine;
                    // Writing a char array instead of a string keeps BinaryWriter from adding a
                    // length prefix, so the output stays plain text lines.
                    writer.Write(line.ToCharArray());
                }
            }
        }
    }
}
