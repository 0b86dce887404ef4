/*
 * Solves a two-segment limb (root, hinge and end bone) analytically. Given a target position and a
 * twist angle, SolvePose uses the law of cosines to write root and hinge rotations into a pose,
 * measured from the character's T-pose. The constructor reads the segment lengths and three
 * rest-frame axes, and only ComputeLengths refreshes the lengths. ComputeAsymmetryFactor reads a
 * twist angle back from an existing pose in the same root-local frame, and ApplyJointLimits clamps
 * the two rotations that SolvePose writes. Pose rotation arrays are indexed by each bone's
 * GetDepth().
 */
using System;
using SharpDX;
using evveTix.CharacterAnimation;
using App.Views;

public sealed class BoneLimitSolver
{
    private readonly Character3D character;

    private readonly Bone3D bone_upperArm;
    private readonly Bone3D bone_foreArm;
    private readonly Bone3D bone_hand;

    /// <summary>
    /// Holds only the root bone's offset as its translation. Combined with the parent's absolute
    /// matrix it gives the root joint's frame, and the inverse of that frame maps world points into
    /// the solver's local space.
    /// </summary>
    private Matrix localMatrix;

    /// <summary>
    /// Root bone direction in its T-pose orientation, which SolvePose rotates onto the target
    /// direction.
    /// </summary>
    private Vector3 axis;
    /// <summary>
    /// Bend axis of the hinge: its T-pose direction crossed with its side axis, normalized; the
    /// hinge rotation is built about it.
    /// </summary>
    private Vector3 biAxis;
    /// <summary>
    /// Axis about which the root swings the upper segment off the target line, derived from the
    /// root axis and the hinge's side axis in the root's T-pose frame.
    /// </summary>
    private Vector3 normAxis;

    private float humerusLength;
    private float humerusLengthSquared;
    private float radiusLength;
    private float radiusLengthSquared;
    /// <summary>
    /// Targets closer than this to the root joint are treated as lying this far along the rest
    /// axis, which avoids dividing by a near-zero distance.
    /// </summary>
    private float minTargetDistance;
    /// <summary>
    /// Straight-line distance from root to end in the T-pose, not the sum of the segment lengths;
    /// targets at or beyond it get a straight limb.
    /// </summary>
    private float extLength;
    private float extLengthSquared;

    /// <summary>
    /// The limb of a root bone: its first child is the hinge and the hinge's first child the end.
    /// </summary>
    public BoneLimitSolver(Bone3D bone_upperArm)
        : this(bone_upperArm, bone_upperArm.Children[0], bone_upperArm.Children[0].Children[0])
    {
    }

    public BoneLimitSolver(Bone3D bone_upperArm, Bone3D bone_foreArm, Bone3D bone_hand)
    {
        this.character = bone_upperArm.Character;
        this.bone_upperArm = bone_upperArm;
        this.bone_foreArm = bone_foreArm;
        this.bone_hand = bone_hand;

        localMatrix = Matrix.Identity;
        ComputeLengths();

        axis = Vector3.Transform(GetRootBone().Joint.GetDir(), character.TPose.Rotations[GetRootBone().GetDepth()]);
        axis.Normalize();

        var biAxis = Vector3.Transform(GetHingeBone().Joint.GetDir(), character.TPose.Rotations[GetHingeBone().GetDepth()]);
        var cross = Vector3.Cross(biAxis, GetHingeBone().Joint.GetSideAxis());
        this.biAxis = cross;
        this.biAxis.Normalize();

        // The side axis is carried into the root's T-pose frame so that normAxis lies in the same
        // space as axis.
        var normAxis = Vector3.Transform(GetHingeBone().Joint.GetSideAxis(), character.TPose.Rotations[GetRootBone().GetDepth()]);
        normAxis.Normalize();
        var cross1 = Vector3.Cross(axis, normAxis);
        this.normAxis = -cross1;
        this.normAxis.Normalize();
    }

    public Character3D GetCharacter()
    {
        return character;
    }

    public Bone3D GetRootBone()
    {
        return this.bone_upperArm;
    }

    public Bone3D GetHingeBone()
    {
        return this.bone_foreArm;
    }

    public Bone3D GetEndBone()
    {
        return bone_hand;
    }

    public float GetReach()
    {
        return extLength;
    }

    public Vector3 GetSecondaryAxis()
    {
        return biAxis;
    }

    /// <summary>
    /// Bones of another character are rejected first. A bone belongs if it is one of the three
    /// chain bones or lies anywhere below the end bone.
    /// </summary>
    public bool BelongsToChain(Bone3D bone)
    {
        if (bone.Character != character)
            return false;

        if (bone == bone_upperArm || bone == bone_foreArm || bone == bone_hand)
            return true;

        return (bone.IsDescendantOf(bone_hand));
    }

    public void ComputeLengths()
    {
        // Only the translation is replaced, so the identity rotation set in the constructor is
        // kept.
        localMatrix.TranslationVector = GetRootBone().Offset;
        // The hinge's offset from the root gives the upper segment length, and the end's offset
        // from the hinge gives the lower one.
        humerusLength = GetHingeBone().Offset.Length();
        // Example: an upper segment of 3 gives a minimum target distance of 0.3.
        minTargetDistance = 0.1f * humerusLength;
        humerusLengthSquared = GetHingeBone().Offset.LengthSquared();
        radiusLength = GetEndBone().Offset.Length();
        radiusLengthSquared = GetEndBone().Offset.LengthSquared();

        var matrices = character.ToAbsolutePose(character.TPose);

        var v1 = matrices[GetRootBone().GetDepth()].TranslationVector;
        var v2 = matrices[GetEndBone().GetDepth()].TranslationVector - v1;
        extLength = v2.Length();
        extLengthSquared = v2.LengthSquared();
    }

    public Vector3 GetCurrentEndPosition()
    {
        var pose = character.CurrentPose;
        return GetEndPositionFrom(character.ToAbsolutePose(pose));
    }

    /// <summary>
    /// Only the root and hinge are clamped; the end bone's rotation is left unchanged.
    /// </summary>
    public void ApplyJointLimits(Pose3D pose, JointLimits.JointLimitsType jointLimits)
    {
        ApplyJointLimits(pose, GetRootBone(), jointLimits);
        ApplyJointLimits(pose, GetHingeBone(), jointLimits);
    }

    private void ApplyJointLimits(Pose3D pose, Bone3D bone, JointLimits.JointLimitsType jointLimits)
    {
        pose.Rotations[bone.GetDepth()] = bone.Joint.ConstrainRotation(pose.Rotations[bone.GetDepth()], jointLimits);
    }

    public Vector3 GetEndPositionFrom(Matrix[] absPose)
    {
        return absPose[GetEndBone().GetDepth()].TranslationVector;
    }

    public float ComputeAsymmetryFactor(JointLimits.JointLimitsType autoCorrectJointLimts)
    {
        var pose = character.CurrentPose;
        return ComputeAsymmetryFactor(pose, autoCorrectJointLimts);
    }

    public float ComputeAsymmetryFactor(Pose3D pose, JointLimits.JointLimitsType autoCorrectJointLimts)
    {
        var matrices = character.ToAbsolutePose(pose);
        return ComputeAsymmetryFactor(pose, matrices, autoCorrectJointLimts);
    }

    public float ComputeAsymmetryFactor(Pose3D pose, Matrix[] matrices, JointLimits.JointLimitsType jointLimits)
    {
        // Uses the same root frame as SolvePose: the root offset on top of the parent's absolute
        // matrix.
        var matrix = localMatrix*matrices[GetRootBone().Parent.GetDepth()];

        var local =
            Vector3.TransformCoordinate(GetEndPositionFrom(matrices), Matrix.Invert(matrix));

        var vector3 = local;
        vector3.Normalize();

        // q0 turns the rest axis onto the current root-to-end direction, carrying normAxis into
        // the limb's current swing frame.
        var q0 = VectorAngles.RotationBetweenVectors(axis, local);

        var length = local.Length();

        var transform = Vector3.Transform(GetRootBone().Joint.GetDir(), pose.Rotations[GetRootBone().GetDepth()]);
        var cross = Vector3.Cross(vector3, transform);

        var num = 0.0f;
        // The cross product vanishes when the upper segment points straight at the end, and the
        // angle then stays 0.
        if (cross.LengthSquared() > double.Epsilon)
        {
            cross.Normalize();
            // Gives the signed angle, about the root-to-end direction, from the carried normAxis
            // to the normal of the plane holding the upper segment and that direction.
            num = VectorAngles.SignedAngleAroundAxis(Vector3.Transform(normAxis, q0), cross, vector3);
        }
        // Near full extension the plane is ill-defined, so the root joint's own twist is returned
        // instead. Example: with segments 3 and 4 and a reach of 6.98, 6.98+0.03 ≥ 7 selects the
        // joint twist.
        if (length + 0.01f * humerusLength >= radiusLength + humerusLength)
            return GetRootBone().Joint.GetTwistAngle(pose.Rotations[GetRootBone().GetDepth()], jointLimits);

        return num;
    }

    /// <summary>
    /// Standard axis-angle quaternion with vector part axis*sin(angle/2) and scalar cos(angle/2).
    /// Normalizing covers axes that are not unit length, and the axis passed by ref is not changed.
    /// </summary>
    private void RotationFromAxisAngle(ref Vector3 axis, float angle, out Quaternion q)
    {
        float sin = (float)Math.Sin(angle/2);
        q.X = axis.X*sin;
        q.Y = axis.Y*sin;
        q.Z = axis.Z*sin;
        q.W = (float)Math.Cos(angle/2);
        q.Normalize();
    }

    public void SolvePose(Vector3 target, float twistAngle, Pose3D pose, Matrix[] absPoses)
    {
        var targetVectorNorm = target;
        float jt;
        Vector3 normalized;
        float num1;

        // The inverse root frame maps the world target into root-local space.
        var matrix = Matrix.Invert(localMatrix*absPoses[GetRootBone().Parent.GetDepth()]);
        var vector3_1 = Vector3.TransformCoordinate(targetVectorNorm, matrix);

        jt = vector3_1.Length();

        if (jt < minTargetDistance)
        {
            normalized = axis;
            jt = minTargetDistance;
        }
        else
        {
            normalized = vector3_1/jt;
        }

        num1 = jt*jt;
        // quaternion1 swings the rest axis onto the target direction, and twist spins the limb
        // about that direction by twistAngle radians.
        var quaternion1 = VectorAngles.RotationFromVectors(axis, normalized);

        Quaternion quaternion2, quaternion3, twist;

        RotationFromAxisAngle(ref normalized, twistAngle, out twist);

        // For targets at or beyond the rest reach, the hinge is reset to its T-pose rotation and
        // the root only aims and twists.
        if (jt >= extLength)
        {
            pose.Rotations[GetHingeBone().GetDepth()] = character.TPose.Rotations[GetHingeBone().GetDepth()];
            pose.Rotations[GetRootBone().GetDepth()] = twist*quaternion1*character.TPose.Rotations[GetRootBone().GetDepth()];
            return;
        }

        // Law of cosines for the hinge's inner angle; clamping keeps Acos defined when the
        // distance falls outside what the segments can form. Example: with segments 3 and 4 and
        // distance 5, (16+9-25)/24 = 0 gives an inner angle of 90°, so the hinge bends by π−π/2.
        var num2 = (radiusLengthSquared + humerusLengthSquared - num1)/(2*radiusLength*humerusLength);
        if (num2 > 1.0)
            num2 = 1f;
        if (num2 < -1.0)
            num2 = -1f;

        var num3 = 3.1415927f - (float)Math.Acos(num2);

        RotationFromAxisAngle(ref biAxis, num3, out quaternion3);

        // Angle at the root between the target line and the upper segment. In the same example
        // (25+9-16)/(2*5*3) = 0.6, about 53.13°, applied about normAxis.
        var num4 = (num1 + humerusLengthSquared - radiusLengthSquared)/(2*jt*humerusLength);
        if (num4 > 1.0)
            num4 = 1f;
        if (num4 < -1.0)
            num4 = -1f;

        var num5 = (float)Math.Acos(num4);

        RotationFromAxisAngle(ref normAxis, num5, out quaternion2);

        // The root's T-pose rotation gets the swing, the aim and the twist stacked on it, and both
        // results are renormalized.
        pose.Rotations[GetHingeBone().GetDepth()] = quaternion3*character.TPose.Rotations[GetHingeBone().GetDepth()];
        pose.Rotations[GetRootBone().GetDepth()] = twist*quaternion1*quaternion2*character.TPose.Rotations[GetRootBone().GetDepth()];

        pose.Rotations[GetHingeBone().GetDepth()].Normalize();
        pose.Rotations[GetRootBone().GetDepth()].Normalize();
    }
}
