/*
 * Scores one rotation angle of a bone so a simplex optimizer can pick the angle with the lowest
 * cost. Each evaluation builds a rotation from the angle through the subclass's BuildRotation and
 * composes it with a saved copy of the starting pose. It then rewrites the absolute matrices of
 * the bone and its first child and sums a ground, an offset and a joint-limit penalty. Optimize
 * searches from angle zero and then writes the resulting angle into the pose. The pose passed to
 * the constructor is modified on every evaluation.
 */
using System;
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.Optimization;

internal abstract class JointLimitCostFunction : ObjectiveFunction
{
    protected Character3D character;
    protected Bone3D bone;
    protected Pose3D pose;
    /// <summary>
    /// Copy of the pose taken at construction; each trial rotation is applied on top of it, so
    /// trials do not accumulate.
    /// </summary>
    protected Pose3D referencePose;

    /// <summary>
    /// Absolute matrices indexed by bone depth. Each evaluation rewrites only the bone's entry and
    /// its first child's entry; the rest keep their values from the reference pose.
    /// </summary>
    protected SharpDX.Matrix[] absolutePoses;
    protected SharpDX.Vector3 restOffset;
    private JointLimits.JointLimitsType limitsType;

    protected float limitScale;

    protected abstract SharpDX.Quaternion BuildRotation(float angle);
    protected abstract float GetBoneWeight(Bone3D target);

    public JointLimitCostFunction(Bone3D bone, Pose3D pose, JointLimits.JointLimitsType limitsType)
    {
        this.bone = bone;
        this.pose = pose;
        this.limitsType = limitsType;
        character = bone.Character;
        // One parameter, the angle, starting at zero.
        SetParameters(new double[GetParameterCount()]);
        referencePose = pose.Clone();
        SharpDX.Quaternion p0 = character.TPose.Rotations[bone.GetDepth()];
        // The bone must have at least one child, since Children[0] is read here and in every
        // evaluation. This is the child's offset turned by the bone's T-pose rotation, the rest
        // position the offset penalty measures against.
        restOffset = SharpDX.Vector3.Transform(bone.Children[0].Offset, p0);
        absolutePoses = character.ToAbsolutePose(referencePose);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetParameterCount()
    {
        return 1;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsValid()
    {
        return false;
    }

    protected virtual double GetPenaltyWeight()
    {
        return 10.0;
    }

    public override double ComputeError(double[] parameters)
    {
        double result;
        float x = (float)parameters[0];
        result = Evaluate(x);

        return result;
    }

    private double Evaluate(float x)
    {
        double result;

        ApplyRotation(x);
        // The parent is updated before the child, because the child's matrix is multiplied by the
        // parent's entry, which must already hold the new rotation.
        UpdateAbsoluteTransform(bone, pose.Rotations[bone.GetDepth()], absolutePoses);
        UpdateAbsoluteTransform(bone.Children[0], pose.Rotations[bone.Children[0].GetDepth()], absolutePoses);
        result = ComputeGroundPenalty();
        result += ComputeOffsetPenalty(x, pose.Rotations[bone.GetDepth()]);
        result += ComputeLimitPenalty(pose.Rotations[bone.GetDepth()]);

        return result;
    }

    private void ApplyRotation(float angle)
    {
        SharpDX.Quaternion rotation = BuildRotation(angle);
        rotation.Normalize();
        // The normalized trial rotation is multiplied onto the reference rotation, which keeps the
        // reference pose unchanged.
        pose.Rotations[bone.GetDepth()] = rotation * referencePose.Rotations[bone.GetDepth()];
    }

    private static void UpdateAbsoluteTransform(Bone3D target, SharpDX.Quaternion rotation, SharpDX.Matrix[] matrices)
    {
        matrices[target.GetDepth()] = SharpDX.Matrix.RotationQuaternion(rotation);
        matrices[target.GetDepth()].TranslationVector = target.Offset;
        // The local rotation and offset are multiplied by the parent's absolute matrix, read from
        // the same array at the parent's depth.
        matrices[target.GetDepth()] = matrices[target.GetDepth()] * matrices[target.Parent.GetDepth()];
    }

    private double ComputeGroundPenalty()
    {
        double result;
        // The threshold is the lower of two values: the height of the first collision object's P0
        // point in world space, and that object's radius.
        float groundLevel = Math.Min(SharpDX.Vector3.TransformCoordinate(bone.CollisionObjects[0].P0, absolutePoses[bone.GetDepth()]).Y, bone.CollisionObjects[0].Radius);
        SharpDX.Vector3 childPosition = absolutePoses[bone.Children[0].GetDepth()].TranslationVector;
        result = 0.0;
        if (childPosition.Y < groundLevel)
        {
            // Example: a threshold of 0.1 and the child at Y -0.2 give (0.1 + 0.2) * 10 = 3.
            result += (groundLevel - childPosition.Y) * 10.0;
        }

        return result;
    }

    private double ComputeOffsetPenalty(float angle, SharpDX.Quaternion rotation)
    {
        SharpDX.Vector3 delta;

        SharpDX.Vector3 rotatedOffset = SharpDX.Vector3.Transform(bone.Children[0].Offset, rotation);
        double result = 0.2;
        float minValue = 0.0f;
        SharpDX.Vector3 shift = rotatedOffset - restOffset;
        delta = shift;

        float shiftLengthSquared = delta.LengthSquared();
        float scale = limitScale;
        SharpDX.Vector3 childOffset = bone.Children[0].Offset;
        delta = childOffset;
        // The cost is 0.2 times the amount by which the squared shift exceeds limitScale times the
        // squared child offset, and zero below that. Example: squared shift 0.5, limitScale 0.25
        // and squared offset 1 give 0.2 * 0.25 = 0.05.
        result = result * Math.Max(minValue, shiftLengthSquared - scale * delta.LengthSquared());

        return result;
    }

    private double ComputeLimitPenalty(SharpDX.Quaternion rotation)
    {
        double result;

        // Only swing-twist limits add a cost; every other limit type adds zero.
        if (limitsType == JointLimits.JointLimitsType.SWING_TWIST)
        {
            result = bone.Joint.ComputeAxisCost(rotation, limitsType);
        }
        else
        {
            result = 0.0;
        }

        return result;
    }

    public static void Optimize(JointLimitCostFunction function)
    {
        SimplexOptimizer2 optimizer = new SimplexOptimizer2(function, 10);
        DoubleVector start = new DoubleVector(function.GetParameterCount(), 0.0);
        optimizer.SetMinimumStep(0.1);
        optimizer.Minimize(start);
        // Applies the angle held in the parameters once more after minimizing, so the pose ends at
        // that angle rather than at whatever the last trial set.
        function.ApplyRotation((float)function.GetParameters()[0]);
    }
}
