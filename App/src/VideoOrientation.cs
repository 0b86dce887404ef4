/*
 * Video source configuration that adds a Bayer pattern and a black level to the base camera
 * settings, and carries both through copying, binary payloads, equality and hashing. A payload
 * holds the base fields, then two ints, then the section written by the shared keyed serializer,
 * and SetPayload reads them back in that same order. Clone returns an unrotated copy when a
 * rotation is set.
 */
using velveMex;
using cytaRia;
using System;
using System.IO;

internal sealed class VideoOrientation : CameraConfigBase, IColorFilterSource, IVideoConfig
{
    private BayerPattern bayerPattern;

    private static readonly KeyedSerializer<VideoOrientation> PayloadSerializer;

    static VideoOrientation()
    {
        PayloadSerializer = new KeyedSerializer<VideoOrientation>();
    }

    /// <summary>
    /// This default stays in place until a payload or CopyFrom supplies a value.
    /// </summary>
    private int blackLevel = 100;

    public VideoOrientation()
    {
    }
    public override void CopyFrom(IVideoConfig config)
    {
        base.CopyFrom(config);
        // Source types are checked in order and the first match wins: a color filter source copies
        // both values, a bone source sets only the pattern, and an indexed source sets only an
        // index that has a value.
        if(config is IColorFilterSource colorFilterSource)
        {
            SetSourceKind(colorFilterSource.GetBayerPattern());
            SetSourceIndex(colorFilterSource.GetBlackLevel());
            return;
        }
        if(config is IBoneSource boneSource)
        {
            SetSourceKind(boneSource.GetBones());
            return;
        }
        if(config is IIndexedSource indexedSource)
        {
            if (indexedSource.GetIndex().HasValue)
            {
                SetSourceIndex(indexedSource.GetIndex().Value);
            }
        }
    }

    public BayerPattern GetBayerPattern()
    {
        return this.bayerPattern;
    }

    public void SetSourceKind(BayerPattern value)
    {
        this.bayerPattern = value;
    }

    public int GetBlackLevel()
    {
        return this.blackLevel;
    }

    public void SetSourceIndex(int value)
    {
        this.blackLevel = value;
    }

    public override int GetFrameCount()
    {
        return GetWidth() * GetHeight();
    }

    public override byte[] GetPayload()
    {
        var bw = MemoryStreamBag.AquireWriter();
        WriteTo(bw);
        // The order here must match SetPayload: the pattern as an int, then the black level, then
        // the serializer section.
        bw.Write((int)GetBayerPattern());
        bw.Write(GetBlackLevel());
        PayloadSerializer.Serialize(this, bw);
        return MemoryStreamBag.Release(bw);
    }

    public override void SetPayload(byte[] bytes)
    {
        // A null payload throws NullDataException before any reading starts.
        if (bytes == null)
        {
            throw new NullDataException();
        }
        BinaryReader br;
        using (var ms = new MemoryStream(bytes))
        {
            // leaveOpen is true, so the reader leaves the MemoryStream for its own using block to
            // dispose.
            using (br = new BinaryReader(ms, MemoryStreamBag.DefaultEncoding, true))
            {
                ReadFrom(br);
                SetSourceKind((BayerPattern)br.ReadInt32());
                SetSourceIndex(br.ReadInt32());
                PayloadSerializer.Deserialize(this, br);
            }
        }
    }

    public override bool Equals(object obj)
    {
        // Base fields must match first; after that, an object that is not a VideoOrientation makes
        // the as-cast yield null and so compares unequal.
        if (!base.Equals(obj))
        {
            return false;
        }
        var other = obj as VideoOrientation;
        if (other == null)
        {
            return false;
        }
        return GetBayerPattern() == other.GetBayerPattern()
            && GetBlackLevel() == other.GetBlackLevel()
            && PayloadSerializer.AreEqual(this, other);
    }
    public override int GetHashCode()
    {
        // Combines the same parts that Equals compares, so equal objects get equal hashes.
        return base.GetHashCode() ^ (int)GetBayerPattern() ^ GetBlackLevel() ^ PayloadSerializer.ComputeHash(this);
    }
    public override IVideoConfig Clone()
    {
        // An unrotated config is returned as it is, so the caller and the original share one
        // instance.
        if(GetRotation() == VideoRotation.None)
        {
            return this;
        }

        var newClone = new VideoOrientation();
        newClone.CopyFrom(this);
        newClone.SetRotation(VideoRotation.None);

        // Width and height, and then focal length and distortion, are swapped if the rotation
        // requires it before being stored on the copy, whose rotation is already None.
        var size = VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded<int>(GetRotation(), newClone.GetWidth(), newClone.GetHeight());
        newClone.SetOffsetX(size.Item1);
        newClone.SetOffsetY(size.Item2);

        var depth = VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded<double?>(GetRotation(), newClone.GetFocalLength(), newClone.GetDistortion());
        newClone.SetMinDepth(depth.Item1);
        newClone.SetMaxDepth(depth.Item2);

        return newClone;
    }
}
