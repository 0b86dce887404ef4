/*
 * Represents the six three-axis rotation orders and converts between an Angles triple and a
 * SharpDX quaternion. Each order keeps a permutation of the RX, RY, RZ components and a table of
 * rotation-matrix element codes. ToQuaternion composes three axis rotations. FromQuaternion builds
 * a matrix and reads the angles back with Atan2 and Asin, switching to a locked form near a
 * singularity. ChooseEquivalent then picks the triple and 2π shifts closest to a previous result,
 * so repeated conversions change smoothly.
 */
using evveTix.EulerAngles;
using SharpDX;
using System;
using System.Collections.Generic;

public sealed class EulerOrder
{
    /// <summary>
    /// The six instances are built once in the static constructor; the private constructor allows
    /// no others.
    /// </summary>
    public static readonly EulerOrder Xyz;
    public static readonly EulerOrder Xzy;
    public static readonly EulerOrder Yxz;
    public static readonly EulerOrder Yzx;
    public static readonly EulerOrder Zxy;
    public static readonly EulerOrder Zyx;

    private static IReadOnlyList<EulerOrder> _all;
    private static readonly string[] _axisNames = { "X", "Y", "Z" };
    private static Vector3[] _rotationAxis = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
    /// <summary>
    /// Zero-based component index for each position in the order; for Yzx it is {1, 2, 0}, so
    /// position 0 reads RY.
    /// </summary>
    private readonly int[] _order;
    private readonly AxisLayout _opts;
    /// <summary>
    /// Squared cosine of 89.5 degrees, about 7.6e-5; an Atan2 pair whose squared length falls below
    /// it is treated as undefined by Decompose.
    /// </summary>
    private static readonly double HARDCODED_SINGULARITY_MARGIN = Math.Pow(Math.Cos(89.5 / 180.0 * Math.PI), 2);

    /// <summary>
    /// Takes one-based axes (1 = X, 2 = Y, 3 = Z) and stores them zero-based; an axis outside 1..3
    /// or equal to the one before it throws.
    /// </summary>
    private EulerOrder(int a0, int a1, int a2, AxisLayout opts)
    {
        if (a0 < 1 || a0 > 3) throw new ArgumentOutOfRangeException(nameof(a0));
        if (a1 < 1 || a1 > 3 || a1 == a0) throw new ArgumentOutOfRangeException(nameof(a1));
        if (a2 < 1 || a2 > 3 || a2 == a1) throw new ArgumentOutOfRangeException(nameof(a2));
        _opts = opts;
        _order = new[] { a0 - 1, a1 - 1, a2 - 1 };
    }

    static EulerOrder()
    {
        const int X = 1;
        const int Y = 2;
        const int Z = 3;

        // opts is a struct, so each constructor call gets a copy and refilling it for the next
        // order leaves earlier instances unchanged. Each code is row*10+column of the rotation
        // matrix, with a minus sign meaning the element is negated, as decoded by Rpart.
        AxisLayout opts;
        opts.FirstIndex = 23;
        opts.FirstSign = 33;
        opts.SecondIndex = -13;
        opts.SecondSign = 12;
        opts.ThirdIndex = 11;
        opts.ThirdSign = -21;
        opts.LockIndex = 22;
        opts.Parity = -1;
        Xyz = new EulerOrder(X, Y, Z, opts);

        opts.FirstIndex = -32;
        opts.FirstSign = 22;
        opts.SecondIndex = 12;
        opts.SecondSign = -13;
        opts.ThirdIndex = 11;
        opts.ThirdSign = 31;
        opts.LockIndex = 33;
        opts.Parity = 1;
        Xzy = new EulerOrder(X, Z, Y, opts);

        opts.FirstIndex = -13;
        opts.FirstSign = 33;
        opts.SecondIndex = 23;
        opts.SecondSign = -21;
        opts.ThirdIndex = 22;
        opts.ThirdSign = 12;
        opts.LockIndex = 11;
        opts.Parity = 1;
        Yxz = new EulerOrder(Y, X, Z, opts);

        opts.FirstIndex = 31;
        opts.FirstSign = 11;
        opts.SecondIndex = -21;
        opts.SecondSign = 23;
        opts.ThirdIndex = 22;
        opts.ThirdSign = -32;
        opts.LockIndex = 33;
        opts.Parity = -1;
        Yzx = new EulerOrder(Y, Z, X, opts);

        opts.FirstIndex = 12;
        opts.FirstSign = 22;
        opts.SecondIndex = -32;
        opts.SecondSign = 31;
        opts.ThirdIndex = 33;
        opts.ThirdSign = -13;
        opts.LockIndex = 11;
        opts.Parity = -1;
        Zxy = new EulerOrder(Z, X, Y, opts);

        opts.FirstIndex = -21;
        opts.FirstSign = 11;
        opts.SecondIndex = 31;
        opts.SecondSign = -32;
        opts.ThirdIndex = 33;
        opts.ThirdSign = 23;
        opts.LockIndex = 22;
        opts.Parity = 1;
        Zyx = new EulerOrder(Z, Y, X, opts);

        _all = new[] { Xyz, Xzy, Yxz, Yzx, Zxy, Zyx };
    }

    public static IReadOnlyList<EulerOrder> All => _all;

    public override string ToString()
    {
        return string.Format("{0}{1}{2}", GetAxisLabel(0), GetAxisLabel(1), GetAxisLabel(2));
    }

    public string ToIndexString()
    {
        return string.Format("{0}{1}{2}", _order[0] + 1, _order[1] + 1, _order[2] + 1);
    }

    public string FormatAngles(ref Angles r)
    {
        return string.Format("{0}:{1}  {2}:{3}  {4}:{5}",
            GetAxisLabel(0),
            GetAngleDegrees(ref r, 0),
            GetAxisLabel(1),
            GetAngleDegrees(ref r, 1),
            GetAxisLabel(2),
            GetAngleDegrees(ref r, 2));
    }

    public string GetAxisLabel(int a)
    {
        return _axisNames[_order[a]];
    }

    /// <summary>
    /// axis is a position in the order (0..2), not a component index; _order maps it to RX, RY or
    /// RZ.
    /// </summary>
    public float GetAngle(ref Angles a, int axis)
    {
        return GetComponent(ref a, _order[axis]);
    }

    public void SetAngle(ref Angles a, int axis, float n)
    {
        SetComponent(ref a, _order[axis], n);
    }

    public float GetAngleDegrees(ref Angles a, int axis)
    {
        return MathUtil.RadiansToDegrees(GetAngle(ref a, axis));
    }

    /// <param name="axis">0, 1 or 2</param>
    private static float GetComponent(ref Angles a, int axis)
    {
        switch (axis)
        {
            case 0: return a.RX;
            case 1: return a.RY;
            case 2: return a.RZ;
        }
        throw new ArgumentOutOfRangeException(nameof(axis));
    }

    /// <param name="axis">0, 1 or 2</param>
    private static void SetComponent(ref Angles a, int axis, float n)
    {
        switch (axis)
        {
            case 0: a.RX = n; break;
            case 1: a.RY = n; break;
            case 2: a.RZ = n; break;
            default: throw new ArgumentOutOfRangeException(nameof(axis));
        }
    }

    /// <summary>
    /// Multiplies the axis-angle quaternions as R(third) * R(second) * R(first) in SharpDX Multiply
    /// argument order, then normalizes to remove rounding drift.
    /// </summary>
    public void ToQuaternion(ref Angles a, out Quaternion qOut)
    {
        Quaternion.RotationAxis(ref _rotationAxis[_order[2]], GetAngle(ref a, 2), out qOut);
        Quaternion subRot;
        Quaternion.RotationAxis(ref _rotationAxis[_order[1]], GetAngle(ref a, 1), out subRot);
        Quaternion.Multiply(ref qOut, ref subRot, out qOut);
        Quaternion.RotationAxis(ref _rotationAxis[_order[0]], GetAngle(ref a, 0), out subRot);
        Quaternion.Multiply(ref qOut, ref subRot, out qOut);

        qOut.Normalize();
    }

    /// <summary>
    /// x, y and z hold the first, second and third angles of the order, not the X, Y, Z components;
    /// SetAngle maps them. The middle angle comes from Asin and lies in [-π/2, π/2]; the outer ones
    /// come from Atan2 and lie in [-π, π].
    /// </summary>
    public void FromQuaternion(ref Quaternion q, out Angles a)
    {
        a = new Angles();

        double[,] rot = GetRotationMatrix(q);

        float x = Decompose(rot, _opts.FirstIndex, _opts.FirstSign);
        float y = Decompose(rot, _opts.SecondIndex);
        float z = Decompose(rot, _opts.SecondSign, _opts.ThirdIndex);
        // A NaN outer angle means the middle angle is near ±90 degrees, where only a combination
        // of the outer angles can be recovered. The first angle is then fixed at 0, and the third
        // is read from the LockIndex pair so it carries that combination.
        a.GimbalLock = float.IsNaN(x) || float.IsNaN(z);
        if (a.GimbalLock)
        {
            x = 0;
            z = Decompose(rot, _opts.ThirdSign, _opts.LockIndex);
        }

        SetAngle(ref a, 0, x);
        SetAngle(ref a, 1, y);
        SetAngle(ref a, 2, z);
    }

    /// <summary>
    /// The quaternion is normalized before use. The matrix is the transpose of the common
    /// column-vector form; for example, element [0,1] is 2(xy + zw). The AxisLayout codes index
    /// this layout.
    /// </summary>
    private double[,] GetRotationMatrix(Quaternion q)
    {
        zalleLixMath.Quaternion qn = new zalleLixMath.Quaternion(q.W, q.X, q.Y, q.Z).Normalize();

        double xx = qn.X * qn.X,
              yy = qn.Y * qn.Y,
              zz = qn.Z * qn.Z,
              xy = qn.X * qn.Y,
              zw = qn.Z * qn.W,
              zx = qn.Z * qn.X,
              yw = qn.Y * qn.W,
              yz = qn.Y * qn.Z,
              xw = qn.X * qn.W;

        return new[,] {
          { 1.0 - 2.0 * (yy + zz), 2.0 * (xy + zw), 2.0 * (zx - yw) },
          { 2.0 * (xy - zw), 1.0 - 2.0 * (zz + xx), 2.0 * (yz + xw) },
          { 2.0 * (zx + yw), 2.0 * (yz - xw), 1.0 - 2.0 * (yy + xx) },
        };
    }

    /// <summary>
    /// Replaces (first, second, third) with (first + π, π − second, third + π), the other triple
    /// giving the same rotation. It does no wrapping; ChooseEquivalent wraps afterwards.
    /// </summary>
    public void FlipAngles(ref Angles a)
    {
        SetAngle(ref a, 0, (float)Math.PI + GetAngle(ref a, 0));
        SetAngle(ref a, 1, (float)Math.PI - GetAngle(ref a, 1));
        SetAngle(ref a, 2, (float)Math.PI + GetAngle(ref a, 2));
    }

    /// <summary>
    /// prev is only read. The flipped triple is used only when its summed wrapped distance to prev
    /// is strictly smaller.
    /// </summary>
    public void ChooseEquivalent(ref Angles a, ref Angles prev)
    {
        Angles anglesFlip = a;
        FlipAngles(ref anglesFlip);
        if (GetDistance(ref a, ref prev) > GetDistance(ref anglesFlip, ref prev))
        {
            FlipAngles(ref a);
        }

        // Shifts each component by multiples of 2π to within π of prev, so output does not jump at
        // ±π.
        a.RX = ModInRange(a.RX, prev.RX);
        a.RY = ModInRange(a.RY, prev.RY);
        a.RZ = ModInRange(a.RZ, prev.RZ);

        if (a.GimbalLock)
        {
            // In gimbal lock only first + s·third is fixed, where s is the sign of sin(middle)
            // times Parity. The first angle moves to an average built from prev and a, and
            // ZeroHeading keeps that combination.
            int heading_sign = HeadingSign(ref a);
            heading_sign *= _opts.Parity;
            float previousComposition = (GetAngle(ref prev, 0) - heading_sign * GetAngle(ref prev, 2) + GetAngle(ref a, 0) + heading_sign * GetAngle(ref a, 2)) / 2;
            ZeroHeading(ref a, previousComposition, heading_sign);
        }
    }

    private int HeadingSign(ref Angles a)
    {
        return Math.Sign(Math.Sin(GetAngle(ref a, 1)));
    }

    /// <summary>
    /// Component order does not matter for a sum, so no mapping through _order is needed.
    /// </summary>
    private static float GetDistance(ref Angles a, ref Angles b)
    {
        return 
            GetDistance(a.RX, b.RX) +
            GetDistance(a.RY, b.RY) +
            GetDistance(a.RZ, b.RZ);
    }

    private static float GetDistance(float a, float b)
    {
        return Math.Abs(ModInRange(a, b) - b);
    }

    /// <summary>
    /// Steps by 2π until a is within π of range. Example: a = 3.5 and range = -3.0 gives 6.5 &gt;
    /// π, so a becomes about -2.783, which is 0.217 from range.
    /// </summary>
    private static float ModInRange(float a, float range)
    {
        while (a - range > (float)Math.PI)
        {
            a -= (float)Math.PI * 2;
        }
        while (range - a > (float)Math.PI)
        {
            a += (float)Math.PI * 2;
        }

        return a;
    }

    /// <summary>
    /// Moves the third angle by −faceCamera times the change of the first, so first +
    /// faceCamera·third is preserved when faceCamera is ±1; with 0 only the first angle changes.
    /// </summary>
    private void ZeroHeading(ref Angles a, float composition, int faceCamera)
    {
        var headingDiff = composition - GetAngle(ref a, 0);
        SetAngle(ref a, 0, composition);
        SetAngle(ref a, 2, GetAngle(ref a, 2) - faceCamera * headingDiff);
    }

    /// <summary>
    /// Returns NaN when both elements are near zero, since their Atan2 then defines no angle.
    /// </summary>
    private static float Decompose(double[,] r, int c, int n)
    {
        double x = Rpart(r, c),
               y = Rpart(r, n);

        if (y * y + x * x < HARDCODED_SINGULARITY_MARGIN)
        {
            return float.NaN;
        }
        return (float)Math.Atan2(x, y);
    }

    /// <summary>
    /// Clamping keeps rounding just past ±1 from making Math.Asin return NaN.
    /// </summary>
    private static float Decompose(double[,] r, int c)
    {
        double y = Rpart(r, c);

        y = Math.Max(-1, Math.Min(1, y));

        return (float)Math.Asin(y);
    }

    /// <summary>
    /// One-based digits: 23 reads r[1,2], and -13 returns -r[0,2].
    /// </summary>
    private static double Rpart(double[,] r, int index)
    {
        if (index < 0)
        {
            return -Rpart(r, -index);
        }

        int i = index / 10 - 1;
        int j = index % 10 - 1;
        return r[i,j];
    }

    /// <summary>
    /// The First pair gives the first angle and SecondIndex the middle angle. SecondSign with
    /// ThirdIndex gives the third angle, and ThirdSign with LockIndex gives the third angle under
    /// gimbal lock.
    /// </summary>
    private struct AxisLayout
    {
        public int FirstIndex;
        public int FirstSign;
        public int SecondIndex;
        public int SecondSign;
        public int ThirdIndex;
        public int ThirdSign;
        public int LockIndex;
        public int Parity;
    }
}
