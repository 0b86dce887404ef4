/*
 * Camera configuration that adds an optional index, kept within 1 to 100, and carries it through
 * payload round-trips, equality, hashing and copying. The payload holds the base fields, then the
 * index as an int with -1 for none, then the keyed-serializer fields; SetPayload reads them back
 * in that same order, so both methods must change together. Clone returns this same instance when
 * no rotation is set; otherwise it builds an unrotated copy whose offsets and depths come from
 * width, height, focal length and distortion, swapped as the rotation requires.
 */
using System;
using System.IO;
using velveMex;
using cytaRia;

internal sealed class DepthConfig : CameraConfigBase, IIndexedSource, IVideoConfig
{
    private int? mIndex;

    private static readonly KeyedSerializer<DepthConfig> sSerializer = new KeyedSerializer<DepthConfig>();

    public override void CopyFrom(IVideoConfig src)
    {
        base.CopyFrom(src);
        if (src is IIndexedSource indexed)
        {
            SetLevel(indexed.GetIndex());
        }
    }

    #region Index

    public int? GetIndex()
    {
        return mIndex;
    }

    public void SetLevel(int? value)
    {
        // Out-of-range values become null instead of throwing, so 0, 101 or the -1 read from a
        // payload all leave no index.
        if (value != null && (value < 1 || value > 100)) value = null;
        mIndex = value;
    }
    #endregion

    /// <summary>
    /// Three values per pixel, so 640 by 480 gives 921,600.
    /// </summary>
    public override int GetFrameCount()
    {
        return GetWidth() * GetHeight() * 3;
    }

    #region Payload

    public override byte[] GetPayload()
    {
        var writer = MemoryStreamBag.AquireWriter();
        WriteTo(writer);

        // -1 stands for no index; SetLevel turns it back into null on reading.
        writer.Write(GetIndex() ?? -1);

        sSerializer.Serialize(this, writer);

        var buffer = MemoryStreamBag.Release(writer);
        return buffer;
    }

    public override void SetPayload(byte[] buffer)
    {
        if (buffer == null) throw new NullDataException();
        using (var stream = new MemoryStream(buffer))
        using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
        {
            ReadFrom(reader);

            SetLevel(reader.ReadInt32());

            sSerializer.Deserialize(this, reader);
        }
    }
    #endregion

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj)) return false;

        var other = obj as DepthConfig;
        if (other == null) return false;
        return GetIndex() == other.GetIndex() && sSerializer.AreEqual(this, other);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ (GetIndex() ?? -1) ^ sSerializer.ComputeHash(this);
    }

    public override IVideoConfig Clone()
    {
        // Returns this same instance, so a caller that changes the result also changes this
        // config.
        if (GetRotation() == default(VideoRotation)) return this;

        var result = new DepthConfig();
        result.CopyFrom(this);
        result.SetRotation(default(VideoRotation));

        // The rotation is read from this, because the copy's rotation was already reset to the
        // default.
        var size = VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded<int>(GetRotation(), result.GetWidth(), result.GetHeight());
        result.SetOffsetX(size.Item1);
        result.SetOffsetY(size.Item2);

        var depth = VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded<double?>(GetRotation(), result.GetFocalLength(), result.GetDistortion());
        result.SetMinDepth(depth.Item1);
        result.SetMaxDepth(depth.Item2);

        return result;
    }
}
