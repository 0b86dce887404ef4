using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;

internal sealed class MeshFileWriter : DataFileWriter
{
    public MeshFileWriter(string directory, string fileName, cytaRia.FileType fileType, bool isNumbered, int blockCount)
        : base(directory, fileName, fileType, isNumbered, blockCount)
    {
    }

    protected override void WriteHeader(BinaryWriter fileWriter, int hairCount, bool writeGlassesData)
    {
        string header = ResourceStrings4.GetString(-194554959);
        header = header + ResourceStrings4.GetString(-194554932) + (BitConverter.IsLittleEndian
                ? ResourceStrings4.GetString(-194554910)
                : ResourceStrings4.GetString(-194554918)) + ResourceStrings4.GetString(-194555379);
        header += ResourceStrings4.GetString(-194560952);
        header += ResourceStrings4.GetString(-194555368);
        header = header + ResourceStrings4.GetString(-194555337) + hairCount.ToString() + ResourceStrings4.GetString(-194560952);
        header += ResourceStrings4.GetString(-194555299);
        header += ResourceStrings4.GetString(-194555291);
        header += ResourceStrings4.GetString(-194555251);
        if (writeGlassesData)
        {
            header += ResourceStrings4.GetString(-194555243);
            header += ResourceStrings4.GetString(-194555201);
            header += ResourceStrings4.GetString(-194555173);
        }
        header += ResourceStrings4.GetString(-194555162);
        fileWriter.Write(header.ToCharArray());
    }

    protected override void WriteBody(BinaryWriter fileWriter, Dictionary<int, Vector4[]> points,
            Dictionary<int, Vector4[]> colors, Dictionary<int, ImageSampling.ResampleGrid> grids)
    {
        foreach (KeyValuePair<int, Vector4[]> entry in points)
        {
            Vector4[] values = entry.Value;
            int key = entry.Key;
            for (int i = 0; i < values.GetLength(0); i++)
            {
                Vector4 point = values[i];
                if (point.W == -1F)
                {
                    continue;
                }
                fileWriter.Write(point.X);
                fileWriter.Write(point.Y);
                fileWriter.Write(point.Z);
                if (colors != null)
                {
                    Vector4 color = colors.ContainsKey(key)
                            ? ImageSampling.SampleVector(values, i, colors[key], grids[key])
                            : default(Vector4);
                    fileWriter.Write(ImageSampling.RedByte(color));
                    fileWriter.Write(ImageSampling.GreenByte(color));
                    fileWriter.Write(ImageSampling.BlueByte(color));
                }
            }
        }
    }
}
