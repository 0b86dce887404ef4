using System;
using System.Numerics;

/// <summary>
/// Splined filter animations.
/// </summary>
public abstract partial class SplineBase
{
    /// <summary>
    /// Splined interpolation for Quat4 rotations
    /// </summary>
    /// <param name="rotationKeys">Input rotations to be filtered, NO QUAT CONJUGATION HAPPENDING</param>
    /// <returns>Control rotations for the spline</returns>
    public Quaternion[] ComputeSquadControls(Quaternion[] rotationKeys)
    {
        // Normalizes and hemisphere-flips the caller's array in place, so the caller's keys are
        // changed, not just the returned controls.
        QuaternionNormalize(rotationKeys);    //normalize to get shortest distance between rotations

        //reverting half rotations, so that rotation difference is below 90 degrees
        QuaternionHemisphere(rotationKeys);

        //Compute rotation differences between neighbouring keys
        Vector3[] rotationVelocities = new Vector3[rotationKeys.Length];

        for (int i = 0; i < rotationKeys.Length - 1; i++)
        {
            //get the vector between two quaternions 
            rotationVelocities[i] = LogDifference(rotationKeys[i], rotationKeys[i + 1]);
        }

        // The last key has no successor, so it reuses the previous velocity. This needs at least
        // two keys.
        rotationVelocities[rotationKeys.Length - 1] = rotationVelocities[rotationKeys.Length - 2];

        Quaternion[] firstApprox = new Quaternion[rotationKeys.Length];

        // Only inner keys get a computed control. The first two and the last are copied from the
        // nearest computed one below.
        for (int i = 2; i < rotationKeys.Length - 1; i++)
            firstApprox[i] = ComputeSquadPoint(i, rotationKeys[i], rotationVelocities);

        firstApprox[0] = firstApprox[2];
        firstApprox[1] = firstApprox[2];
        firstApprox[rotationKeys.Length - 1] = firstApprox[rotationKeys.Length - 2];

        return firstApprox;
    }

    /// <summary>
    /// Enlarge rotation animation on both sides, interpolate and return section of courese
    /// </summary>
    /// <param name="rotationKeys">Original rotation key frames</param>
    /// <param name="nFrames">Number of frames to enlarge on left and right</param>
    /// <returns>Smoothed rotation animation</returns>
    public static Quaternion[] MirrorPad(Quaternion[] rotationKeys, int nFrames)
    { return MirrorPad(rotationKeys, nFrames, 0, rotationKeys.Length - 1); }


    public static Quaternion[] MirrorPad(Quaternion[] rotationKeys, int nFrames, int i0, int i1)
    {
        int nOrig = i1 - i0 + 1;
        // Room for nFrames padded frames on each side around the nOrig copied keys.
        Quaternion[] rotationKeysEnlarged = new Quaternion[nOrig + (nFrames * 2)];

        //Enlarge animation at the beginning
        Quaternion lstRot = rotationKeys[i0];
        for (int i = 0; i < nFrames; i++)
        {
            // Applies the inverse of each forward step to the previous padded frame. The padding
            // therefore retraces the first steps backwards from key i0.
            lstRot = Quaternion.Inverse(rotationKeys[i0 + i + 1] * Quaternion.Inverse(rotationKeys[i0 + i])) * lstRot;
            // Written right to left, so the frame next to i0 is filled first.
            rotationKeysEnlarged[nFrames - 1 - i] = lstRot;
        }

        //Copy original animation
        for (int i = 0; i < nOrig; i++)
            rotationKeysEnlarged[nFrames + i] = rotationKeys[i0 + i];

        //Enlarge animation at the end
        lstRot = rotationKeys[i1];
        Quaternion Q_delta;
        for (int i = 0; i < nFrames; i++)
        {
            // k walks back from i1, so the end padding replays the last steps in reverse order.
            // nFrames must not exceed nOrig - 1, or k - 1 drops below i0.
            int k = i0 + nOrig - 1 - i;
            Q_delta = rotationKeys[k] * Quaternion.Inverse(rotationKeys[k - 1]);
            lstRot = Q_delta * lstRot;
            rotationKeysEnlarged[nFrames + nOrig + i] = lstRot;
        }

        return rotationKeysEnlarged;
    }

    public static T[] MirrorPad<T>(
        T[] rotationKeys, int nFrames, int i0, int i1, Func<T, T,T> diff)
    {
        int nOrig = i1 - i0 + 1;
        T[] rotationKeysEnlarged = new T[nOrig + (nFrames * 2)];

        //Enlarge animation at the beginning
        T lstRot = rotationKeys[i0];
        for (int i = 0; i < nFrames; i++)
        {
            // diff serves both as difference and as combine, so the caller's function fixes the
            // meaning. With diff(a, b) = a - b and keys 0, 1, 3 and nFrames 2, the front becomes
            // -1, then -3. The whole result is -3, -1, 0, 1, 3, 5, 6.
            var d = diff(rotationKeys[i0 + i + 1], rotationKeys[i0 + i]);
            lstRot = diff(lstRot, d);
            rotationKeysEnlarged[nFrames - 1 -i] = lstRot;
        }

        //Copy original animation
        for (int i = 0; i < nOrig; i++)
            rotationKeysEnlarged[nFrames + i] = rotationKeys[i + i0];

        //Enlarge animation at the end
        lstRot = rotationKeys[i1];
        for (int i = 0; i < nFrames; i++)
        {
            int k = i1 - i;
            // Reversed argument order compared with the front: d = key[k-1] - key[k]. Taking it
            // off the last frame extends the trend past i1. In the example, 3 - (1 - 3) = 5.
            var d = diff(rotationKeys[k-1], rotationKeys[k]);
            lstRot = diff(lstRot, d);
            rotationKeysEnlarged[nFrames + nOrig + i] = lstRot;
        }

        return rotationKeysEnlarged;
    }

    /// <summary>
    /// Extract original size from enlarged rotation animation
    /// </summary>
    /// <param name="rotationKeysEnlarged">Input to be extracted from</param>
    /// <param name="nFrames">Number of frames which are enlarged at beginning and end</param>
    /// <returns>Filtered courseof same size as original animation</returns>
    public static Quaternion[] Trim(Quaternion[] rotationKeysEnlarged, int nFrames)
    {
        // nFrames must equal the value used for padding, so the result has the unpadded length
        // again.
        Quaternion[] rotationKeys = new Quaternion[rotationKeysEnlarged.Length - (nFrames * 2)];

        for (int i = 0; i < rotationKeys.Length; i++)
        { rotationKeys[i] = rotationKeysEnlarged[nFrames + i]; continue; }

        return rotationKeys;
    }

    /// <summary>
    /// Extract original size from enlarged animation
    /// </summary>
    /// <param name="rotationKeysEnlarged">Input to be extracted from</param>
    /// <param name="nFrames">Number of frames which are enlarged at beginning and end</param>
    /// <returns>Filtered courseof same size as original animation</returns>
    public static T[] Trim<T>(T[] rotationKeysEnlarged, int nFrames)
    {
        T[] rotationKeys = new T[rotationKeysEnlarged.Length - (nFrames * 2)];

        for (int i = 0; i < rotationKeys.Length; i++)
        { rotationKeys[i] = rotationKeysEnlarged[nFrames + i]; continue; }

        return rotationKeys;
    }

    /// <summary>
    /// Extract original size from enlarged rotation animation
    /// </summary>
    /// <param name="rotationKeysEnlarged">Input to be extracted from</param>
    /// <param name="nFrames">Number of frames which are enlarged at beginning and end</param>
    /// <param name="target">Array receiving the original section</param>
    /// <param name="targetStart">First index written in the target</param>
    public static void CopyInto<T>(T[] rotationKeysEnlarged, int nFrames, T[] target, int targetStart)
    {
        // target must hold len elements from targetStart onwards.
        int len = rotationKeysEnlarged.Length - (nFrames * 2);

        for (int i = 0; i < len; i++)
        { target[targetStart + i] = rotationKeysEnlarged[nFrames + i]; continue; }
    }

    /// <summary>
    /// Normalize animation curve
    /// </summary>
    /// <param name="rotationKeys">Animation to be worked on</param>
    private void QuaternionNormalize(Quaternion[] rotationKeys)
    {
        //Normalized all quaternions
        for (int i = 0; i < rotationKeys.Length; i++)
            rotationKeys[i] = Quaternion.Normalize(rotationKeys[i]);
    }

    /// <summary>
    /// Half hemisphere, so that rotation difference is below 90 degrees
    /// </summary>
    /// <param name="rotationKeys">Input to be worked on</param>
    private void QuaternionHemisphere(Quaternion[] rotationKeys)
    {
        for (int i = 1; i < rotationKeys.Length; i++)
        {
            float distOrig = AngularDistance(rotationKeys[i - 1], rotationKeys[i]);
            float distInv = AngularDistance(rotationKeys[i - 1], -rotationKeys[i]);

            // q and -q are the same rotation. Flipping picks the sign closer to the previous key,
            // so the log differences stay short. Each key is compared with its already-flipped
            // predecessor, so the choice carries along the whole chain.
            if (distInv < distOrig)
            {
                rotationKeys[i].W = -rotationKeys[i].W;
                rotationKeys[i].X = -rotationKeys[i].X;
                rotationKeys[i].Y = -rotationKeys[i].Y;
                rotationKeys[i].Z = -rotationKeys[i].Z;
            }
        }
    }

    /// <summary>
    /// Get rotation between two quaterions
    /// </summary>
    /// <param name="q1">Lhs</param>
    /// <param name="q2">Rhs</param>
    /// <returns>Resulting rotation</returns>
    protected static Vector3 LogDifference(Quaternion q1, Quaternion q2)
    {
        // Relative rotation from q1 to q2, expressed in q1's frame.
        return Logarithm(Quaternion.Inverse(q1) * q2);
    }

    public Vector3[] ComputeTangents(Vector3[] acceleration)
    {
        Vector3[] firstApprox = new Vector3[acceleration.Length];

        // Tangents are computed for indices 2 to Length - 3. The two keys at each end copy the
        // nearest computed tangent.
        for (int i = 2; i < acceleration.Length - 2; i++)
            firstApprox[i] = ComputeTangent(i, acceleration);

        firstApprox[0] = firstApprox[2];
        firstApprox[1] = firstApprox[2];
        firstApprox[acceleration.Length - 1] = firstApprox[acceleration.Length - 3];
        firstApprox[acceleration.Length - 2] = firstApprox[acceleration.Length - 3];

        return firstApprox;
    }

    public Vector2[] ComputeTangents(Vector2[] acceleration)
    {
        Vector2[] firstApprox = new Vector2[acceleration.Length];

        // Same scheme as the Vector3 overload.
        for (int i = 2; i < acceleration.Length - 2; i++)
            firstApprox[i] = ComputeTangent(i, acceleration);

        firstApprox[0] = firstApprox[2];
        firstApprox[1] = firstApprox[2];
        firstApprox[acceleration.Length - 1] = firstApprox[acceleration.Length - 3];
        firstApprox[acceleration.Length - 2] = firstApprox[acceleration.Length - 3];

        return firstApprox;
    }

    public Vector4[] ComputeTangents(Vector4[] acceleration)
    {
        Vector4[] firstApprox = new Vector4[acceleration.Length];

        // Same scheme as the Vector3 overload.
        for (int i = 2; i < acceleration.Length - 2; i++)
            firstApprox[i] = ComputeTangent(i, acceleration);

        firstApprox[0] = firstApprox[2];
        firstApprox[1] = firstApprox[2];
        firstApprox[acceleration.Length - 1] = firstApprox[acceleration.Length - 3];
        firstApprox[acceleration.Length - 2] = firstApprox[acceleration.Length - 3];

        return firstApprox;
    }

    /// <summary>
    /// i indexes r. Implementations may read neighbouring velocities of key i.
    /// </summary>
    abstract protected Quaternion ComputeSquadPoint(int i, Quaternion q, Vector3[] r);

    abstract protected Vector4 ComputeTangent(int i, Vector4[] r);

    abstract protected Vector3 ComputeTangent(int i, Vector3[] r);

    abstract protected Vector2 ComputeTangent(int i, Vector2[] r);

    /// <summary>
    /// Enlarge animation on both sides, interpolate and return section of courese
    /// </summary>
    /// <param name="rotationKeys">Original key frames</param>
    /// <param name="nFrames">Number of frames to enlarge on left and right</param>
    /// <returns>Enlarged animation</returns>
    public static Vector3[] MirrorPad(Vector3[] rotationKeys, int nFrames)
    { return MirrorPad(rotationKeys, nFrames, 0, rotationKeys.Length - 1, (a, b) => a - b); }

    /// <summary>
    /// Rotation between two quaternions with angle-axis
    /// </summary>
    /// <param name="q1">Quaternion 1</param>
    /// <param name="q2">Quaternion 2</param>
    /// <returns>Rotation angle-axis</returns>
    protected static float AngularDistance(Quaternion q1, Quaternion q2)
    {
        Quaternion diff = Quaternion.Inverse(q1) * q2;
        // Length of the log, which is half the rotation angle in radians. A 90 degree turn gives
        // about 0.785.
        return Logarithm(diff).Length();
    }

    /// <summary>
    /// Get rotation of a quaternion with angle-axis
    /// </summary>
    /// <param name="q">Quaternion</param>
    /// <returns>Rotation angle-axis</returns>
    public static Vector3 Logarithm(Quaternion q)
    {
        // Rounding can push W slightly outside [-1, 1] even after normalizing, and Acos would then
        // return NaN. a is half the rotation angle, so the result is the axis times half the
        // angle.
        float a = (float)Math.Acos(Clamp(q.W, -1, 1));
        // Near identity sin(a) is about zero. Returning zero avoids dividing by it.
        if (a < 1e-6)
            return new Vector3(0, 0, 0);

        return (new Vector3(q.X, q.Y, q.Z) * a) / (float)Math.Sin(a);
    }

    protected static float Clamp(float v, float min, float max)
    {
        if (v < min)
            return min;

        if (v > max)
            return max;

        return v;
    }

    public static Quaternion Exponential(Vector3 v)
    {
        // A zero-length vector has no axis to divide by, so it maps to the identity.
        if (v.Length() < 1e-6)
            return Quaternion.Identity;

        // Inverse of Logarithm: W = cos|v| and the vector part is sin|v| along v. The result is a
        // unit quaternion.
        Vector3 help = (float)Math.Sin(v.Length()) * v / v.Length();

        Quaternion q = new Quaternion();
        q.W = (float)Math.Cos(v.Length());
        q.X = help.X;
        q.Y = help.Y;
        q.Z = help.Z;

        return q;
    }
}
