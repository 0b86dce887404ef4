public abstract class RotationTransform
{
    public struct Point3
    {
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>
    /// doReverse selects the inverse mapping of the axis replacement.
    /// </summary>
    protected abstract System.Numerics.Quaternion DoReplaceAxis(System.Numerics.Quaternion quat, bool doReverse);
    public abstract void ApplyFilter(IPoseTarget target, float? angleDeg);

    /// <summary>
    /// CaptureState and RestoreState convert between a quaternion and a three-float form.
    /// </summary>
    public abstract Point3 CaptureState(System.Numerics.Quaternion quat);
    public abstract System.Numerics.Quaternion RestoreState(Point3 state);

    /// <summary>
    /// Replaces the axes of the rotation; reports whether the result differs from the input.
    /// </summary>
    public System.Numerics.Quaternion TryApplyRotation(System.Numerics.Quaternion quat, bool doReverse, out bool isReplaced) 
    {
        var result = DoReplaceAxis(quat, doReverse);
        // Exact quaternion equality, so any component change at all counts as replaced.
        isReplaced = result != quat;

        return result;
    }
}
