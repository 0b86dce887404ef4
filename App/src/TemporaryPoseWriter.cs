using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SharpDX;

/// <summary>
/// Writes all frames into one point cache file (PC2 layout): the signature "POINTCACHE2\0",
/// version 1, point count, start frame, sample rate and frame count, then per frame every point as
/// three floats. The point count is the total given before the first frame; points whose W is -1
/// are written at the origin so each frame keeps the same size.
/// </summary>
internal sealed class TemporaryPoseWriter : ISkeletonRenderer
{
    private static readonly byte[] Signature = Encoding.ASCII.GetBytes("POINTCACHE2\0");

    private readonly string filePath;
    private readonly int frameCount;
    private BinaryWriter writer;
    private int pointCount;

    public TemporaryPoseWriter(string directory, string fileName, int frameCount)
    {
        filePath = Path.Combine(directory, fileName);
        this.frameCount = frameCount;
    }

    /// <summary>
    /// Starts the file with its header; count is the number of points of every frame.
    /// </summary>
    public void SetBoneVisible(int count, bool withColors)
    {
        pointCount = count;
        writer = new BinaryWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 1048576));
        writer.Write(Signature);
        writer.Write(1);
        writer.Write(pointCount);
        writer.Write(0f);
        writer.Write(1f);
        writer.Write(frameCount);
    }

    public void Render(Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> colors, Dictionary<int, ImageSampling.ResampleGrid> grids, int frame)
    {
        if (writer == null)
            SetBoneVisible(ImageSampling.CountAllVectors(points), colors != null);
        int written = 0;
        foreach (KeyValuePair<int, Vector4[]> entry in points)
        {
            foreach (Vector4 p in entry.Value)
            {
                if (written == pointCount)
                    break;
                bool valid = p.W != -1f;
                writer.Write(valid ? p.X : 0f);
                writer.Write(valid ? p.Y : 0f);
                writer.Write(valid ? p.Z : 0f);
                written++;
            }
        }
        for (; written < pointCount; written++)
        {
            writer.Write(0f);
            writer.Write(0f);
            writer.Write(0f);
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
