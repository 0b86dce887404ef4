// Stand-in for the K4AdotNet depth-sensor library (not served by the registry): vector and matrix structs.
namespace K4AdotNet
{
    public struct Float2
    {
        public float X;
        public float Y;

        public Float2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Float3
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>A row-major 3x3 matrix.</summary>
    public struct Float3x3
    {
        public float M11, M12, M13, M21, M22, M23, M31, M32, M33;

        public Float3x3(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
        }
    }
}
