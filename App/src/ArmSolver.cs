/*
 * Poses a three-bone arm chain (clavicle, upper arm, forearm) from target directions. The
 * constructor walks up from the forearm through Parent to find the other two bones. It builds
 * per-bone helpers whose weights all derive from one value. SolveClavicle measures a twist angle
 * from the current pose, and later solves split that angle between the upper arm and the forearm.
 * Every Apply and Read entry point turns direction parameters and a clavicle rotation into
 * rotations through SetRotations. twistAngle keeps its last value (0 at first) until SolveClavicle
 * runs again.
 */
using System;
using evveTix;
using evveTix.CharacterAnimation;
using SharpDX;
using cytaRia;

public sealed class ArmSolver
{
    private Character3D character;
    private Bone3D clavicle;
    private Bone3D upperArm;
    private Bone3D forearm;

    private BoneAxisFrame clavicleFrame;
    private BoneTransform upperArmTransform;
    private BoneTransform forearmTransform;

    readonly Vector3 upperArmNormal;
    readonly float weight;

    // State
    Vector3 neckDirection;
    float twistAngle;

    public readonly int ShoulderIndex = 5;
    public readonly int ElbowIndex = 4;

    /// <summary>
    /// The forearm must have a parent and a grandparent, which become the upper arm and the
    /// clavicle. The helper weights scale from the given value: for weight 1, the clavicle frame
    /// gets 0.5, the upper arm 1 and the forearm 2.
    /// </summary>
    public ArmSolver(Bone3D forearm, float weight)
    {
        this.forearm = forearm;
        this.upperArm = forearm.Parent;
        this.clavicle = upperArm.Parent;
        this.weight = weight;
        this.character = forearm.Character;

        clavicleFrame = new BoneAxisFrame(clavicle, Vector3.UnitY, Vector3.UnitZ, 0.5f * weight);
        upperArmTransform = new BoneTransform(upperArm, weight);
        forearmTransform = new BoneTransform(forearm, 2f * weight);

        // Perpendicular to both the upper arm's bind direction and the Z axis. SolveClavicle uses
        // it as the reference for measuring twist.
        upperArmNormal = Vector3.Cross(upperArmTransform.GetBindVectorC(), Vector3.UnitZ);
        upperArmNormal.Normalize();
        // The negated neck offset. ApplyArmTarget rotates it by the chest rotation and measures
        // its angle to the upper-arm direction.
        neckDirection = -character.Neck.Offset;
    }

    /// <summary>
    /// Below a 20 degree bend (about 0.349 radians) the upper and lower directions are nearly
    /// parallel and their cross product is short. In that case the twist is reset to 0 instead of
    /// being measured.
    /// </summary>
    public static readonly float MinimumBendAngle = MathUtil.DegreesToRadians(20f);

    public void SolveClavicle(Pose3D pose)
    {
        // Each helper takes the pose before any direction is read from it.
        clavicleFrame.ApplyPose(pose);
        upperArmTransform.ApplyPose(pose);
        forearmTransform.ApplyPose(pose);
        Vector3 upperDirection = upperArmTransform.GetDirectionAt(0f, 0f);
        Vector3 lowerDirection = forearmTransform.GetDirectionAt(0f, 0f);

        if (Math.Abs(VectorAngles.AngleBetween(lowerDirection, upperDirection)) < MinimumBendAngle)
        {
            this.twistAngle = 0f;
            return;
        }

        // Works in the clavicle's local space. The bind direction is rotated onto the upper-arm
        // direction, and the reference normal is carried along with it. The twist is the signed
        // angle, around the upper arm, from that rotated normal to the bend axis.
        Quaternion clavicleInverse = Quaternion.Invert(clavicle.GetAbsoluteRotation(pose));
        Vector3 bendAxis = Vector3.Cross(upperDirection, lowerDirection);
        bendAxis.Normalize();
        Vector3 localUpper = Vector3.Transform(upperDirection, clavicleInverse);
        Quaternion alignment = VectorAngles.RotationFromVectors(upperArmTransform.GetBindVectorC(), localUpper);
        Vector3 alignedNormal = Vector3.Transform(upperArmNormal, alignment);
        Vector3 localBendAxis = Vector3.Transform(bendAxis, clavicleInverse);

        this.twistAngle = VectorAngles.SignedAngleAroundAxis(alignedNormal, localBendAxis, localUpper);
    }

    /// <summary>
    /// Reads five values starting at pos, in the order upper X, upper Y, lower X, lower Y, clavicle
    /// angle, and advances pos by five. For example, pos 10 reads entries 10 to 14 and leaves pos
    /// at 15.
    /// </summary>
    public void ReadArmTarget(double[] buffer, ref int pos, Pose3D pose)
    {
        float upperX = (float)buffer[pos++];
        float upperY = (float)buffer[pos++];
        float lowerX = (float)buffer[pos++];
        float lowerY = (float)buffer[pos++];
        float clavicleAngle = (float)buffer[pos++];
        ApplyArmTargetWithClavicle(pose, upperX, upperY, lowerX, lowerY, clavicleAngle);
    }

    /// <summary>
    /// Reads four values and advances pos by four. It keeps the clavicle rotation already stored in
    /// the pose instead of computing a new one.
    /// </summary>
    public void ReadHandTarget(double[] buffer, ref int pos, Pose3D pose)
    {
        float upperX = (float)buffer[pos++];
        float upperY = (float)buffer[pos++];
        float lowerX = (float)buffer[pos++];
        float lowerY = (float)buffer[pos++];
        Vector3 upperDirection = upperArmTransform.GetDirectionAt(upperX, upperY);
        Vector3 lowerDirection = forearmTransform.GetDirectionAt(lowerX, lowerY);
        Quaternion clavicleRotation = pose.Rotations[clavicle.GetDepth()];
        SetRotations(pose, upperDirection, lowerDirection, clavicleRotation);
    }

    /// <summary>
    /// The clavicle angle comes from the character. The angle between the chest-rotated neck
    /// direction and the upper-arm direction goes to GetPreferedClavicleAngleInRadians, and the
    /// result becomes a rotation about Z.
    /// </summary>
    public void ApplyArmTarget(Pose3D pose, float upperX, float upperY, float lowerX, float lowerY)
    {
        Vector3 upperDirection = upperArmTransform.GetDirectionAt(upperX, upperY);
        Vector3 lowerDirection = forearmTransform.GetDirectionAt(lowerX, lowerY);
        Quaternion chestRotation = character.Chest.GetAbsoluteRotation(pose);
        float neckAngle = VectorAngles.AngleBetween(Vector3.Transform(neckDirection, chestRotation), upperDirection);
        float clavicleAngle = character.GetPreferedClavicleAngleInRadians(clavicle, neckAngle);
        Quaternion clavicleRotation = Quaternion.RotationAxis(Vector3.UnitZ, clavicleAngle);
        clavicleRotation.Normalize();
        SetRotations(pose, upperDirection, lowerDirection, clavicleRotation);
    }

    /// <summary>
    /// Same as ApplyArmTargetWithAngles, but it passes 0 as the second clavicle angle.
    /// </summary>
    public void ApplyArmTargetWithClavicle(Pose3D pose, float upperX, float upperY, float lowerX, float lowerY, float clavicleAngle)
    {
        Vector3 upperDirection = upperArmTransform.GetDirectionAt(upperX, upperY);
        Vector3 lowerDirection = forearmTransform.GetDirectionAt(lowerX, lowerY);
        Quaternion clavicleRotation = clavicleFrame.ComputeRotation(clavicleAngle, 0f);
        SetRotations(pose, upperDirection, lowerDirection, clavicleRotation);
    }

    public void ApplyArmTargetWithAngles(Pose3D pose, float upperX, float upperY, float lowerX, float lowerY, float clavicleAngleX, float clavicleAngleY)
    {
        Vector3 upperDirection = upperArmTransform.GetDirectionAt(upperX, upperY);
        Vector3 lowerDirection = forearmTransform.GetDirectionAt(lowerX, lowerY);
        Quaternion clavicleRotation = clavicleFrame.ComputeRotation(clavicleAngleX, clavicleAngleY);
        SetRotations(pose, upperDirection, lowerDirection, clavicleRotation);
    }

    /// <summary>
    /// The order matters. The clavicle rotation is stored first because SolveUpperArm reads the
    /// clavicle's absolute rotation from the pose. The absolute upper-arm rotation returned by
    /// SolveUpperArm is what the forearm is solved against.
    /// </summary>
    private void SetRotations(Pose3D pose, Vector3 upperDirection, Vector3 lowerDirection, Quaternion clavicleRotation)
    {
        pose.Rotations[clavicle.GetDepth()] = clavicleRotation;
        Quaternion upperAbsolute = SolveUpperArm(pose, upperDirection);
        SolveForearm(pose, upperAbsolute, lowerDirection);
    }

    private Quaternion SolveUpperArm(Pose3D pose, Vector3 upperDirection)
    {
        Quaternion clavicleAbsolute = clavicle.GetAbsoluteRotation(pose);
        Quaternion clavicleInverse = Quaternion.Invert(clavicleAbsolute);
        Vector3 localDirection = Vector3.Transform(upperDirection, clavicleInverse);
        Quaternion alignment = VectorAngles.RotationFromVectors(upperArmTransform.GetBindVectorC(), localDirection);
        // Each of the two arm bones gets half the measured twist, so together they carry all of
        // it. For example, a twist of 0.6 rad gives 0.3 rad to each.
        Quaternion twist = Quaternion.RotationAxis(localDirection, 0.5f * twistAngle);
        twist.Normalize();
        Quaternion upperRotation = twist * alignment * upperArmTransform.GetBindRotation();
        pose.Rotations[upperArm.GetDepth()] = upperRotation;
        // Returned as an absolute rotation, so SolveForearm can express the forearm relative to it
        // without reading it back from the pose.
        return clavicleAbsolute * upperRotation;
    }

    private void SolveForearm(Pose3D pose, Quaternion upperAbsolute, Vector3 lowerDirection)
    {
        Quaternion upperInverse = Quaternion.Invert(upperAbsolute);
        Vector3 localDirection = Vector3.Transform(lowerDirection, upperInverse);
        Quaternion alignment = VectorAngles.RotationFromVectors(forearmTransform.GetBindVectorC(), localDirection);
        Quaternion twist = Quaternion.RotationAxis(localDirection, 0.5f * twistAngle);
        twist.Normalize();
        Quaternion lowerRotation = twist * alignment * forearmTransform.GetBindRotation();
        pose.Rotations[forearm.GetDepth()] = lowerRotation;
    }

    public BoneTransform GetUpperBone() => upperArmTransform;

    public BoneTransform GetLowerBone() => forearmTransform;

    public Vector3 GetArmAxis() => upperArmNormal;

    public Vector3 GetShoulderAxis() => neckDirection;

    public BoneAxisFrame GetTwistFrame() => clavicleFrame;
}
