    /// <summary>
    /// Extension methods that narrow a double-precision vector and quaternion to SharpDX's float
    /// types component by component, so precision can be lost.
    /// </summary>
    public static class MathConversionExtensions
    {
        public static SharpDX.Vector3 ToSharpDxVector3(this zalleLixMath.Vector3d value)
        {
            return new SharpDX.Vector3((float)value.X, (float)value.Y, (float)value.Z);
        }

        public static SharpDX.Quaternion ToSharpDxQuaternion(this zalleLixMath.Quaternion value)
        {
            return new SharpDX.Quaternion((float)value.X, (float)value.Y, (float)value.Z, (float)value.W);
        }
    }
