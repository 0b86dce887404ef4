/*
 * Converts between quaternions and rotation vectors and measures angles between rotations.
 * ToRotationVector returns the axis scaled by half the rotation angle, so AngleTo and
 * AngleFromRotationX give half-angles, and ToScaledRotationVector doubles the vector to the full
 * angle. ToRotationQuaternion and ToHalfRotationQuaternion are the matching inverses. The Shortest
 * variants measure from both signs of the source quaternion and keep the smaller result, since q
 * and -q describe the same rotation.
 */
using System;
using SharpDX;
using evveTix.ModelData;

/// <summary>
/// クォータニオン拡張メソッド
/// </summary>
public static class QuaternionMath
{
    /// <summary>
    /// 指定したオイラー角 (x 軸ラジアンのみ) をクォータニオンに変換し、ゼロ姿勢からどのぐらいかけ離れているかを取得する。
    /// </summary>
    public static float AngleFromRotationX(float angle)
    {
        Quaternion tq = Quaternion.RotationAxis(Vector3.UnitX, angle);
        tq.Normalize();

        // Example: an angle of π/2 returns about 0.785 (π/4), since the result is half the
        // rotation angle.
        return QuaternionMath.AngleTo(Quaternion.Identity, tq);
    }

    /// <summary>
    /// このクォータニオンから指定したクォータニオンにどのぐらい回転させる必要があるかを取得する。
    /// </summary>
    public static float AngleTo(this Quaternion from, Quaternion to)
    {
        return (Quaternion.Invert(from) * to).ToRotationVector().Length();
    }

    /// <summary>
    /// このクォータニオンから指定したクォータニオンにどのぐらい回転させる必要があるかを二乗で取得する。
    /// </summary>
    public static float SquaredAngleTo(Quaternion from, Quaternion to)
    {
        return (Quaternion.Invert(from) * to).ToRotationVector().LengthSquared();
    }

    /// <summary>
    /// このクォータニオン または その反転クォータニオンのどちらかから、指定したクォータニオンにどのぐらい回転させる必要があるかを取得する。
    /// </summary>
    public static float ShortestAngleTo(this Quaternion from, Quaternion to)
    {
        float value = QuaternionMath.AngleTo(-from, to);
        float b = QuaternionMath.AngleTo(from, to);
        return Math.Min(b, value);
    }

    /// <summary>
    /// このクォータニオン または その反転クォータニオンのどちらかから、指定したクォータニオンにどのぐらい回転させる必要があるかを二乗で取得する。
    /// </summary>
    public static float ShortestSquaredAngleTo(this Quaternion from, Quaternion to)
    {
        float value = QuaternionMath.SquaredAngleTo(-from, to);
        float b = QuaternionMath.SquaredAngleTo(from, to);
        return Math.Min(b, value);
    }

    /// <summary>
    /// 正規化されたクォータニオンを、回転軸に回転量を掛けたベクトルに変換する。
    /// </summary>
    public static Vector3 ToRotationVector(this Quaternion rotation)
    {
        // 回転角
        float rotAngle = (float)Math.Acos(MathUtil.Clamp(rotation.W, -1f, 1f));

        // Clamping W keeps Acos defined when rounding pushes W just past ±1, and returning zero
        // below 1e-6 avoids dividing by a sine near zero. Example: 90 degrees about X has W ≈
        // 0.7071, which gives rotAngle π/4 and the vector (π/4, 0, 0).
        if (rotAngle < 1e-6)
        {
            return new Vector3(0, 0, 0);
        }

        // 軸に回転の量を掛ける
        return new Vector3(rotation.X, rotation.Y, rotation.Z) * rotAngle / (float)Math.Sin(rotAngle);
    }

    /// <summary>
    /// 回転ベクトルからクォータニオンを生成する。
    /// </summary>
    public static Quaternion ToRotationQuaternion(this Vector3 vector)
    {
        var num = MathUtil2.SquareRoot(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);

        // Near zero, the result is (v, 1) normalized, which avoids dividing by the length.
        // Otherwise it is (sin(n)/n · v, cos(n)) for length n, using MathUtil2.Sine and Cosine,
        // which undoes ToRotationVector.
        if (num < 1e-6)
        {
            return Quaternion.Normalize(new Quaternion(vector.X, vector.Y, vector.Z, 1.0f));
        }
        else
        {
            var num1 = MathUtil2.Cosine(num);
            var num2 = MathUtil2.Sine(num) / num;

            return new Quaternion(num2 * vector.X, num2 * vector.Y, num2 * vector.Z, num1);
        }
    }

    /// <summary>
    /// 回転ベクトルを半分にしてからクォータニオンに変換する。
    /// </summary>
    public static Quaternion ToHalfRotationQuaternion(this Vector3 vector)
    {
        // Halving first makes this the inverse of ToScaledRotationVector, which doubled the
        // vector.
        var num = vector / 2.0f;
        return QuaternionMath.ToRotationQuaternion(num);
    }

    /// <summary>
    /// クォータニオンを回転ベクトルに変換し、それを 2 倍にしたベクトルを返す。
    /// </summary>
    public static Vector3 ToScaledRotationVector(this Quaternion rotation)
    {
        return (2.0f * rotation.ToRotationVector());
    }

    /// <summary>
    /// クォータニオンの表現の正規化を行う。
    /// </summary>
    public static Quaternion ToShortestQuaternion(this Quaternion rotation)
    {
        // W が負の場合は符号を反転して最短回転の表現にする。
        if (rotation.W < 0.0)
        {
            // Flipping the sign keeps the same rotation with W ≥ 0; W of exactly 0 is left as it
            // is.
            return -rotation;
        }
        else
        {
            return rotation;
        }
    }

    /// <summary>
    /// クォータニオンの逆クォータニオンを取得する。
    /// </summary>
    public static Quaternion InvertedCopy(this Quaternion rotation)
    {
        // Quaternion is a struct, so r is a copy, and Invert changes only r, not the caller's
        // value.
        var r = rotation;

        // クォータニオンの逆数を求めることは、逆方向の回転に等しい。
        r.Invert();

        return r;
    }
}
