/*
 * Video config that adds a bitmap format to the base camera settings. The payload holds the base
 * fields, then the format as an int, then the keyed serializer's fields, and SetPayload reads them
 * back in that same order. Equality and hashing combine the base result, the format and the
 * serializer's view.
 */
using System;
using System.IO;
using cytaRia;
using cytaRia.Imaging;
using velveMex;

internal sealed class ImageDescriptor
    : CameraConfigBase, IFormattedSource, IVideoConfig
{
    private BitmapFormat format;
    private static readonly KeyedSerializer<ImageDescriptor> serializer;
    static ImageDescriptor()
    {
        serializer = new KeyedSerializer<ImageDescriptor>();
    }
    public override void CopyFrom(IVideoConfig other)
    {
        base.CopyFrom(other);
        var formatted = other as IFormattedSource;
        if (formatted != null)
        {
            SetFormat(formatted.GetFormat());
        }
    }
    public BitmapFormat GetFormat()
    {
        return format;
    }
    public void SetFormat(BitmapFormat value)
    {
        format = value;
    }
    /// <summary>
    /// Width times height times bytes per pixel; for example, 640 by 480 at 3 bytes per pixel gives
    /// 921600.
    /// </summary>
    public override int GetFrameCount()
    {
        return GetWidth() * GetHeight() * GetFormat().BytesPerPixel();
    }
    public override byte[] GetPayload()
    {
        var writer = MemoryStreamBag.AquireWriter();
        WriteTo(writer);
        writer.Write((int) GetFormat());
        serializer.Serialize(this, writer);
        return MemoryStreamBag.Release(writer);
    }
    public override void SetPayload(byte[] data)
    {
        if (data == null)
        {
            throw new NullDataException();
        }
        using (var stream = new MemoryStream(data))
        {
            // The reader leaves the stream open; the outer using statement disposes the stream.
            using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
            {
                ReadFrom(reader);
                SetFormat((BitmapFormat) reader.ReadInt32());
                serializer.Deserialize(this, reader);
            }
        }
    }
    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
        {
            return false;
        }
        var other = obj as ImageDescriptor;
        if (other != null)
        {
            return GetFormat() == other.GetFormat() && serializer.AreEqual(this, other);
        }
        return false;
    }
    public override int GetHashCode()
    {
        return base.GetHashCode() ^ ((int) GetFormat()) ^ serializer.ComputeHash(this);
    }
    /// <summary>
    /// With no rotation, this same instance is returned, not a copy. Otherwise the copy has its
    /// rotation cleared. The width/height and focal-length/distortion pairs are passed through the
    /// original rotation's swap, and the results are stored on the copy.
    /// </summary>
    public override IVideoConfig Clone()
    {
        if (GetRotation() == VideoRotation.None)
        {
            return this;
        }
        var copy = new ImageDescriptor();
        copy.CopyFrom(this);
        copy.SetRotation(VideoRotation.None);
        var (width, height) = GetRotation().SwapHorizontalAndVerticalIfNeeded(copy.GetWidth(), copy.GetHeight());
        copy.SetOffsetX(width);
        copy.SetOffsetY(height);
        var (focalLength, distortion) = GetRotation().SwapHorizontalAndVerticalIfNeeded(copy.GetFocalLength(), copy.GetDistortion());
        copy.SetMinDepth(focalLength);
        copy.SetMaxDepth(distortion);
        return copy;
    }
}
