using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;

// Writes rendered frame data to a single file or to numbered files.
public abstract class DataFileWriter : ISkeletonRenderer, IDisposable
{
    protected string directory;
    protected string filePath;
    protected bool isNumbered;
    protected int blockCount;
    protected string fileNameFormat;

    protected abstract void WriteBody(BinaryWriter writer, Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> extraPoints, Dictionary<int, ImageSampling.ResampleGrid> grids);

    public DataFileWriter(string directory, string fileName, cytaRia.FileType fileType, bool isNumbered, int blockCount)
    {
        this.directory = directory;
        this.filePath = Path.Combine(directory, fileName);
        this.isNumbered = isNumbered;
        this.blockCount = blockCount;
        if (this.isNumbered)
        {
            // The file name pattern includes the digit count of blockCount, so frame numbers can
            // be padded to the width of the largest block number.
            this.fileNameFormat = Path.GetFileNameWithoutExtension(this.filePath) + ResourceStrings4.GetString(-194548367) + blockCount.ToString().Length.ToString() + ResourceStrings4.GetString(-194571940) + fileType.Extension;
        }
    }

    public virtual void SetBoneVisible(int index, bool visible)
    {
    }

    public virtual void SetWireframe(bool wireframe = false)
    {
    }

    public void Render(Dictionary<int, Vector4[]> points, Dictionary<int, Vector4[]> extraPoints, Dictionary<int, ImageSampling.ResampleGrid> grids, int frame)
    {
        int count = ImageSampling.CountValidVectors(points);
        string path;
        if (this.isNumbered)
        {
            // The directory is checked on every numbered frame, so it may be removed between
            // frames and is recreated.
            if (!Directory.Exists(this.directory))
            {
                Directory.CreateDirectory(this.directory);
            }
            path = Path.Combine(this.directory, string.Format(this.fileNameFormat, frame));
        }
        else
        {
            path = this.filePath;
        }
        // FileMode.Create truncates any existing file, so in single-file mode each frame
        // overwrites the one before.
        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 1048576))
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            // The header comes before the body and is told whether extra points follow, so a
            // reader can learn the layout before the data.
            WriteHeader(writer, count, extraPoints != null);
            WriteBody(writer, points, extraPoints, grids);
        }
    }

    protected virtual void WriteHeader(BinaryWriter writer, int count, bool hasExtraPoints)
    {
    }

    public void Dispose()
    {
    }
}
