/*
 * Fits a two-bone limb so that its end reaches a target position, by minimizing a cost over four
 * parameters in degrees. Three Euler angles are added to the root bone's rotation, and one angle
 * about the limb's secondary axis is added to the hinge bone's rotation. Optimize builds the
 * objective, runs a simplex optimizer from all zeros, then writes the resulting parameters into
 * the caller's pose. Each error evaluation overwrites a scratch copy of the pose and refreshes the
 * cached absolute matrices of the limb's bones before scoring.
 */
using System;
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using evveTix.Optimization;
using SharpDX;

/// <summary>
/// Solves an individual elbow or knee for an updated pose
/// </summary>
internal sealed class PoseFitObjective : ObjectiveFunction
{
    private readonly BoneLimitSolver _limb;

    // buffers
    private readonly Character3D _character;
    private readonly Vector3 _rotAxisP;
    private readonly Pose3D _tPose;
    private readonly Matrix[] _tMatrices;
    private readonly Pose3D _initialPose;
    private readonly Vector3 _gtTransl;
    private readonly float _gtAngle;

    private readonly JointLimits.JointLimitsType _jointLimitType;

    public PoseFitObjective(BoneLimitSolver limb, Vector3 rotAxisP, float gtAngle, Pose3D tPose, JointLimits.JointLimitsType jointLimitType)
    {
        // Starts with four zero parameters, so applying them before any optimization adds no
        // rotation.
        SetParameters(new double[GetParameterCount()]);
        this._limb = limb;
        // The hinge axis comes from the limb itself; the constructor's rotAxisP argument is kept
        // as the target end position in _gtTransl.
        this._rotAxisP = limb.GetSecondaryAxis();

        this._character = limb.GetRootBone().Character;

        this._gtTransl = rotAxisP;
        this._gtAngle = gtAngle;
        // _tPose stays the untouched base that every evaluation starts from; _initialPose is the
        // scratch pose that each evaluation overwrites.
        this._tPose = tPose.Clone();
        this._initialPose = tPose.Clone();
        // Absolute matrices for all bones are built once here; later evaluations recompute only
        // the limb's bones.
        this._tMatrices = this._character.ToAbsolutePose(this._initialPose);
        this._jointLimitType = jointLimitType;
    }

    public override int GetParameterCount()
    {
        return 4;
    }

    public override bool IsValid()
    {
        return false;
    }

    public override double ComputeError(double[] x)
    {
        // modify
        ApplyRotations(x, _initialPose);

        // evaluate
        return EvaluatePose(_initialPose);
    }

    public void ApplyRotations(double[] x, Pose3D pose)
    {
        // With a factor of 1, the parameters are used as plain degrees.
        float interpolationValueStep = 1f;

        // modify angles optimized in outer loop
        EulerAngles123 intendedAdditionalAngles = new EulerAngles123()
        {
            RXDegrees = interpolationValueStep * (float)x[0],
            RYDegrees = interpolationValueStep * (float)x[1],
            RZDegrees = interpolationValueStep * (float)x[2],
        };

        float radAngle = MathUtil.DegreesToRadians(interpolationValueStep * (float)x[3]);
        Quaternion intendedLocalRotationFix = Quaternion.RotationAxis(_rotAxisP, radAngle);
        intendedLocalRotationFix.Normalize();

        // update pose
        pose.Rotations[_limb.GetRootBone().GetDepth()] = intendedAdditionalAngles.ToQuaternion() * _tPose.Rotations[_limb.GetRootBone().GetDepth()];
        pose.Rotations[_limb.GetHingeBone().GetDepth()] = intendedLocalRotationFix * _tPose.Rotations[_limb.GetHingeBone().GetDepth()];
    }

    public void ApplyParameters(Pose3D pose)
    {
        ApplyRotations(GetParameters(), pose);
    }

    private double EvaluatePose(Pose3D pose)
    {
        // Ascending depth updates parents before children; bones outside this depth range keep
        // their matrices from construction.
        for (int i = _limb.GetRootBone().GetDepth(); i <= _limb.GetEndBone().GetDepth(); i++)
        {
            Character3D.CopyAbsoluteBoneTransform(_initialPose, _tMatrices, _character.Bones[i]);
        }

        Vector3 endPosition = _limb.GetEndPositionFrom(_tMatrices);
        double distance = Length(endPosition - _gtTransl);
        // Squared distance: an end point 0.3 from the target costs 0.09.
        double cost = distance * distance;

        if (_limb.GetRootBone().Joint != null)
        {
            double angleError = Math.Abs(_limb.GetRootBone().Joint.GetTwistAngle(_initialPose.Rotations[_limb.GetRootBone().GetDepth()], _jointLimitType) - _gtAngle);
            // Twist error is weighted by 0.1: an error of 10 adds 10.
            cost += 0.1 * angleError * angleError;

            double limitCost = _limb.GetRootBone().Joint.ComputeAxisCost(_initialPose.Rotations[_limb.GetRootBone().GetDepth()], _jointLimitType);
            cost += limitCost * limitCost;
        }

        if (_limb.GetHingeBone().Joint != null)
        {
            double limitCost = _limb.GetHingeBone().Joint.ComputeAxisCost(_initialPose.Rotations[_limb.GetHingeBone().GetDepth()], _jointLimitType);
            cost += limitCost * limitCost;
        }

        double chest = IntersectionWithBone(_character.Chest);
        double middleSpine = IntersectionWithBone(_character.MiddleSpine);
        double lowerSpine = IntersectionWithBone(_character.LowerSpine);
        double root = IntersectionWithBone(_character.Root);
        // Penetration of the limb into the torso and root bones adds a tenth of the summed
        // intersections.
        cost += 0.1 * (chest + middleSpine + lowerSpine + root);

        return cost;
    }

    private float IntersectionWithBone(Bone3D bone)
    {
        float hingeIntersection = _limb.GetHingeBone().Intersect(bone, _tMatrices);
        float rootIntersection = _limb.GetRootBone().Intersect(bone, _tMatrices);
        return hingeIntersection + rootIntersection;
    }

    private double LengthSquared(Vector3 v)
    {
        double x = v.X;
        double y = v.Y;
        double z = v.Z;
        return x * x + y * y + z * z;
    }

    private double Length(Vector3 v)
    {
        return Math.Sqrt(LengthSquared(v));
    }

    public static void Optimize(BoneLimitSolver limb, Vector3 target, float angle, Pose3D pose, JointLimits.JointLimitsType jointLimitType)
    {
        var problem = new PoseFitObjective(limb, target, angle, pose, jointLimitType);
        var optimizer = new SimplexOptimizer2(problem, 30);
        var q = new DoubleVector(problem.GetParameterCount(), 0d);

        optimizer.SetMinimumStep(1d);
        optimizer.Minimize(q);
        // The caller's pose is changed only here; the objective worked on its own clones.
        problem.ApplyParameters(pose);
    }
}
