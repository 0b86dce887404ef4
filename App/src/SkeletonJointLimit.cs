/*
 * Turns a run of values from a numeric vector into a bone rotation that stays within the joint's
 * limits. The constructor clamps each requested range to the smaller magnitude of the joint's
 * upper and lower limit for that axis and converts it to radians. It then marks the axes whose
 * range is positive and takes the axis directions from the joint's axis rotation. ReadRotation
 * reads one value per marked axis, in Z, Y, X order, advancing the shared offset, and
 * CountLimitedAxes says how many values that is.
 */
using System;
using App.Views;
using SharpDX;
using evveTix.CharacterAnimation;

public sealed class SkeletonJointLimit
{
    private readonly Bone3D bone;
    private readonly float rangeX;
    private readonly float rangeY;
    private readonly float rangeZ;
    private readonly bool hasRangeX;
    private readonly bool hasRangeY;
    private readonly bool hasRangeZ;
    private readonly Vector3 vectorX;
    private readonly Vector3 vectorY;
    private readonly Vector3 vectorZ;

    public SkeletonJointLimit(Character3D character, Bone3D bone, float rangeX, float rangeY, float rangeZ,
        JointLimits.JointLimitsType jointLimits)
    {
        this.bone = bone;
        // X uses limit pair 3, Y pair 1 and Z pair 2. Example: upper 30, lower -45 and requested
        // 40 give min(30, 45, 40) = 30 degrees, which becomes about 0.5236 radians.
        this.rangeX = Math.Min(Math.Min(Math.Abs(bone.Joint.GetUpperLimit3(jointLimits)),
            Math.Abs(bone.Joint.GetLowerLimit3(jointLimits))), rangeX);
        this.rangeY = Math.Min(Math.Min(Math.Abs(bone.Joint.GetUpperLimit1(jointLimits)),
            Math.Abs(bone.Joint.GetLowerLimit1(jointLimits))), rangeY);
        this.rangeZ = Math.Min(Math.Min(Math.Abs(bone.Joint.GetUpperLimit2(jointLimits)),
            Math.Abs(bone.Joint.GetLowerLimit2(jointLimits))), rangeZ);
        this.rangeX = MathUtil.DegreesToRadians(this.rangeX);
        this.rangeY = MathUtil.DegreesToRadians(this.rangeY);
        this.rangeZ = MathUtil.DegreesToRadians(this.rangeZ);
        // A zero or negative range disables the axis, so ReadRotation reads no value for it.
        hasRangeX = this.rangeX > 0.0f;
        hasRangeY = this.rangeY > 0.0f;
        hasRangeZ = this.rangeZ > 0.0f;
        ComputeAxes(bone.Joint.GetAxisRotation(), ref vectorX, ref vectorY, ref vectorZ);
    }

    public static void ComputeAxes(Quaternion boneInitialOrientation, ref Vector3 vectorX,
        ref Vector3 vectorY, ref Vector3 vectorZ)
    {
        vectorX = Vector3.Transform(Vector3.UnitX, boneInitialOrientation);
        vectorY = Vector3.Transform(Vector3.UnitY, boneInitialOrientation);
        vectorZ = Vector3.Transform(Vector3.UnitZ, boneInitialOrientation);
    }

    public int GetBoneIndex()
    {
        return bone.GetDepth();
    }

    public int CountLimitedAxes()
    {
        // Uses the same positive-range test as the hasRange flags, so the count equals the number
        // of values ReadRotation consumes.
        int count = 0;
        if (rangeX > 0.0f) count++;
        if (rangeY > 0.0f) count++;
        if (rangeZ > 0.0f) count++;
        return count;
    }

    public Quaternion ReadRotation(double[] vector, ref int offset)
    {
        Quaternion rotationZ;
        if (hasRangeZ)
        {
            // Each value is scaled by the axis range and is not clamped. Example: 0.5 with a range
            // of 0.5236 gives 0.2618 radians (15 degrees), and a value of 2 would exceed the
            // limit.
            rotationZ = Quaternion.RotationAxis(vectorZ,
                (float) (vector[offset++] * rangeZ));
            rotationZ.Normalize();
        }
        else
        {
            rotationZ = Quaternion.Identity;
        }

        if (hasRangeY)
        {
            Quaternion rotationY = Quaternion.RotationAxis(vectorY,
                (float) (vector[offset++] * rangeY));
            rotationY.Normalize();
            // The products build Z * Y * X, and the vector is read in the same order, so callers
            // must lay out the values Z first.
            rotationZ *= rotationY;
        }

        if (hasRangeX)
        {
            Quaternion rotationX = Quaternion.RotationAxis(vectorX,
                (float) (vector[offset++] * rangeX));
            rotationX.Normalize();
            rotationZ *= rotationX;
        }

        // Renormalizing the product keeps it a unit quaternion.
        rotationZ.Normalize();

        return rotationZ;
    }
}
