/*
 * Declares plain data carriers and two abstract bases: byte blocks with timing, integer and double
 * geometry, flag sets, vertex and joint layouts built on SharpDX math types, and pose records. The
 * structs have only public fields and no behavior. Copying one copies its values, but array fields
 * such as Chunk.Payload still point to the same array.
 */
using System;

/// <summary>
/// Subclasses hand out bytes one at a time through NextByte; the base class has no member to report
/// how many remain.
/// </summary>
internal abstract class ByteSource
{
    public abstract byte NextByte();
}

internal sealed class CachedBlock
{
    /// <summary>
    /// Offset and Count are stored apart from Data, so a block can stand for part of an array
    /// rather than all of it.
    /// </summary>
    public byte[] Data;
    public int Offset;
    public int Count;
    public DateTime Timestamp;
}

internal struct Size22
{
    public int Width;
    public int Height;
}

public struct FrameFlags2
{
    public bool IsVisible;
    public bool IsTracked;
    public bool IsLocked;
    public bool IsEnabled;
    public bool IsSelected;
}

public struct GridPosition
{
    public int Column;
    public int Row;
}

internal struct Chunk
{
    public TimeSpan Duration;
    public byte[] Payload;
}

internal struct Transform32
{
    public Vector3d2 Translation;
    public Vector3d2 Rotation;
    public Vector3d2 Scale;
    public Vector3d2 Shear;
    public int Mode;
    public int Flags;
    public Vector2Data Tag;
}

public struct VertexData
{
    public SharpDX.Vector3 Position;
    public SharpDX.Vector3 Normal;
    /// <summary>
    /// Tangent and Binormal use SharpDX.Half4, four 16-bit floats, so each takes 8 bytes instead of
    /// the 16 a four-float vector would.
    /// </summary>
    public SharpDX.Half4 Tangent;
    public SharpDX.Half4 Binormal;
    public SharpDX.Vector2 TexCoord;
    public SharpDX.Color Tint;
    public float Size;
}

internal struct JointState2
{
    public SharpDX.Vector3 Position;
    public SharpDX.Vector3 Velocity;
    public int Id;
    public float Weight;
    public SharpDX.Vector2 Uv;
}

internal struct Bounds
{
    public double Left;
    public double Top;
    public double Right;
    public double Bottom;
}

public struct ScreenPoint2
{
    public SharpDX.Vector2 Position;
    public float Depth;
}

internal struct Vector3d2
{
    public double X;
    public double Y;
    public double Z;
}

internal struct Pose
{
    public int Id;
    public Vector3d2 Offset;
    public Vector2Data Anchor;
}

internal abstract class PoseSolver
{
    /// <summary>
    /// Solve takes four Bone arguments in a fixed order and returns nothing, so its results can
    /// only reach the caller through the bones or the solver.
    /// </summary>
    public abstract void Solve(Bone first, Bone second, Bone third, Bone fourth);

    public abstract void ApplyKey(PoseSolver.Options options, IPoseTarget target);

    /// <summary>
    /// Threshold, Weight and Target are nullable, so "not set" differs from zero; Offset and Axis
    /// are not nullable and read as the zero vector when left unassigned.
    /// </summary>
    public struct Options
    {
        public float? Threshold;
        public float? Weight;
        public System.Numerics.Vector3 Offset;
        public System.Numerics.Vector3 Axis;
        public System.Numerics.Vector3? Target;
    }
}

internal struct JointPose
{
    public System.Numerics.Vector3 Position;
    /// <summary>
    /// Velocity and Orientation are nullable, so a pose can carry a position alone.
    /// </summary>
    public System.Numerics.Vector3? Velocity;
    public System.Numerics.Quaternion? Orientation;
}

public struct Marker
{
    public SharpDX.Vector2 Position;
    public float Radius;
    public float Weight;
}
