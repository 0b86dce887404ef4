using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SharpDX;

/// <summary>
/// Writes the points of every rendered frame into one Wavefront OBJ text file, a "v x y z" line
/// per valid point (W other than -1), followed by "r g b" in 0..1 when colours are given.
/// </summary>
internal sealed class PoseCsvWriter : ISkeletonRenderer
{
    private readonly string filePath;
    private StreamWriter writer;

    public PoseCsvWriter(string directory, string fileName)
    {
        filePath = Path.Combine(directory, fileName);
    }

    /// <summary>
    /// Starts the file; called once before the first frame.
    /// </summary>
    public void SetBoneVisible(int count, bool withColors)
    {
        writer = new StreamWriter(filePath, false);
    }

    public void Render(Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> colors, Dictionary<int, ImageSampling.ResampleGrid> grids, int frame)
    {
        if (writer == null)
            SetBoneVisible(0, colors != null);
        foreach (KeyValuePair<int, Vector4[]> entry in points)
        {
            Vector4[] values = entry.Value;
            for (int i = 0; i < values.Length; i++)
            {
                Vector4 p = values[i];
                if (p.W == -1f)
                    continue;
                writer.Write(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", p.X, p.Y, p.Z));
                if (colors != null && colors.ContainsKey(entry.Key))
                {
                    Vector4 c = ImageSampling.SampleVector(values, i, colors[entry.Key], grids[entry.Key]);
                    writer.Write(string.Format(CultureInfo.InvariantCulture, " {0} {1} {2}", c.X, c.Y, c.Z));
                }
                writer.WriteLine();
            }
        }
    }

    /// <summary>
    /// Ends the file; called once after the last frame.
    /// </summary>
    public void SetWireframe(bool stopped)
    {
        Dispose();
    }

    public void Dispose()
    {
        if (writer != null)
        {
            writer.Dispose();
            writer = null;
        }
    }
}
