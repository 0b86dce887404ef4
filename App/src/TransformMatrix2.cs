/// <summary>
/// A 4x4 homogeneous transform. A 3x4 TransformMatrix times it gives a TransformMatrix again.
/// </summary>
public sealed class TransformMatrix2 : Matrix3
{
    public TransformMatrix2()
        : base(4, 4)
    {
    }
}
