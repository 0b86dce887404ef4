/*
 * Stores a camera's rotation, two integer offsets, two optional depths and a byte-array-pair
 * background, and serializes them for derived configs. Subclasses supply the frame count, the
 * payload and cloning, and call WriteTo and ReadFrom. Those two methods share one field order: two
 * Int32 offsets, two doubles, then the background pair. A depth with no value is written as -1,
 * and any non-positive depth reads back as null. Equals and GetHashCode use only these stored
 * fields.
 */
using System;
using System.IO;
using velveMex;

/// <summary>
/// All accessors are plain field reads and writes with no checks, so any value set directly is kept
/// as is until WriteTo encodes it.
/// </summary>
internal abstract class CameraConfigBase : IVideoConfig
{
    private VideoRotation rotation;
    private int offsetX;
    private int offsetY;
    private BytePairKey background;
    private double? minDepth;
    private double? maxDepth;

    public abstract int GetFrameCount();

    public abstract byte[] GetPayload();

    public abstract void SetPayload(byte[] payload);

    public abstract IVideoConfig Clone();

    /// <summary>
    /// Copies through the interface getters. GetWidth feeds SetOffsetX, GetHeight feeds SetOffsetY,
    /// GetFocalLength feeds SetMinDepth and GetDistortion feeds SetMaxDepth, matching how this
    /// class pairs its own getters and setters. Background is assigned directly, and the payload is
    /// not touched.
    /// </summary>
    public virtual void CopyFrom(IVideoConfig other)
    {
        SetRotation(other.GetRotation());
        SetOffsetX(other.GetWidth());
        SetOffsetY(other.GetHeight());
        SetMinDepth(other.GetFocalLength());
        SetMaxDepth(other.GetDistortion());
        Background = other.Background;
    }

    public VideoRotation GetRotation()
    {
        return rotation;
    }

    public void SetRotation(VideoRotation value)
    {
        rotation = value;
    }

    public int GetWidth()
    {
        return offsetX;
    }

    public void SetOffsetX(int value)
    {
        offsetX = value;
    }

    public int GetHeight()
    {
        return offsetY;
    }

    public void SetOffsetY(int value)
    {
        offsetY = value;
    }

    public BytePairKey Background
    {
        get
        {
            return background;
        }
        set
        {
            background = value;
        }
    }

    public double? GetFocalLength()
    {
        return minDepth;
    }

    public void SetMinDepth(double? value)
    {
        minDepth = value;
    }

    public double? GetDistortion()
    {
        return maxDepth;
    }

    public void SetMaxDepth(double? value)
    {
        maxDepth = value;
    }

    /// <summary>
    /// Offsets are written as magnitudes and rotation is carried in their signs, e.g. offsets 5 and
    /// 3 at UpsideDown are stored as -5, -3. ReadFrom reverses this, so it only holds while offsets
    /// are non-negative; a zero offset loses its sign, so 0 and 3 at Clockwise read back as None.
    /// </summary>
    protected void WriteTo(BinaryWriter writer)
    {
        // A rotation outside the four named cases throws before any bytes are written.
        switch (GetRotation())
        {
            case VideoRotation.None:
                writer.Write(GetWidth());
                writer.Write(GetHeight());
                break;
            case VideoRotation.Clockwise:
                writer.Write(-GetWidth());
                writer.Write(GetHeight());
                break;
            case VideoRotation.UpsideDown:
                writer.Write(-GetWidth());
                writer.Write(-GetHeight());
                break;
            case VideoRotation.CounterClockwise:
                writer.Write(GetWidth());
                writer.Write(-GetHeight());
                break;
            default:
                throw new NotSupportedException();
        }
        // ReadFrom turns any value <= 0 back into null, so a stored depth of 0 or a negative depth
        // does not survive a round trip.
        writer.Write(GetFocalLength().GetValueOrDefault(-1d));
        writer.Write(GetDistortion().GetValueOrDefault(-1d));
        BinaryExtensions.WriteByteArrayPair(writer, Background);
    }

    protected void ReadFrom(BinaryReader reader)
    {
        SetOffsetX(reader.ReadInt32());
        SetOffsetY(reader.ReadInt32());
        // Both negative means UpsideDown, only X negative Clockwise, only Y negative CounterClockwise,
        // matching the sign pattern WriteTo emits.
        if (GetWidth() < 0 && GetHeight() < 0)
        {
            SetRotation(VideoRotation.UpsideDown);
            // Negating restores the magnitudes after the sign pattern has been used to pick the
            // rotation.
            SetOffsetX(-GetWidth());
            SetOffsetY(-GetHeight());
        }
        else if (GetWidth() < 0)
        {
            SetRotation(VideoRotation.Clockwise);
            SetOffsetX(-GetWidth());
        }
        else if (GetHeight() < 0)
        {
            SetRotation(VideoRotation.CounterClockwise);
            SetOffsetY(-GetHeight());
        }
        else
        {
            SetRotation(VideoRotation.None);
        }

        SetMinDepth(reader.ReadDouble());
        // ReadDouble never yields null here, so this test only catches 0 and negative values, such
        // as the -1 that WriteTo writes for no value.
        if (GetFocalLength() <= 0d)
        {
            SetMinDepth(null);
        }
        SetMaxDepth(reader.ReadDouble());
        if (GetDistortion() <= 0d)
        {
            SetMaxDepth(null);
        }
        // Read last, to match WriteTo, which writes the pair after both depths.
        Background = BinaryExtensions.ReadByteArrayPair(reader);
    }

    public override bool Equals(object obj)
    {
        CameraConfigBase other = obj as CameraConfigBase;
        if (other == null)
        {
            return false;
        }
        // Only the base fields are compared. Two different subclasses with equal fields compare
        // equal, and their payloads are ignored. Comparing two null depths counts as equal, while
        // null against any number does not.
        return GetRotation() == other.GetRotation()
            && GetWidth() == other.GetWidth()
            && GetHeight() == other.GetHeight()
            && GetFocalLength() == other.GetFocalLength()
            && GetDistortion() == other.GetDistortion()
            && Background.Equals(other.Background);
    }

    public override int GetHashCode()
    {
        // XOR of the rotation and offsets makes offsets 5,3 and 3,5 hash alike. A null depth
        // hashes like -1, which still matches Equals because equal configs give equal hashes.
        return (int)GetRotation() ^ GetWidth() ^ GetHeight()
            ^ GetFocalLength().GetValueOrDefault(-1d).GetHashCode()
            ^ GetDistortion().GetValueOrDefault(-1d).GetHashCode()
            ^ Background.GetHashCode();
    }
}
