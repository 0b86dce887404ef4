/*
 * Fits a limb chain to target points by searching over six Euler angle offsets and scoring the
 * pose that results. ApplyAngles turns the offsets into rotation deltas multiplied onto the
 * starting pose. Evaluate refreshes the absolute transforms of the limb's bones and sums weighted
 * distance and joint-limit terms, and ComputeError joins these two steps for the solvers. The
 * static entry points solve the upper limb first and write the result into the caller's pose, then
 * rebuild the starting and working poses from it and solve the lower limb. Bone depth serves as
 * the index into pose rotations, absolute transforms and the character's bone list.
 */
using System;
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using evveTix.Optimization;
using SharpDX;

internal sealed partial class LimbPoseOptimizer : ObjectiveFunction
    {
        private BoneLimitSolver limb;

        private Character3D character;

        private Bone3D tipBone;

        /// <summary>
        /// Scratch pose rewritten on every error evaluation; the caller's pose changes only through
        /// ApplyFromSolver.
        /// </summary>
        private Pose3D workPose;

        /// <summary>
        /// Filled once in the constructor; Evaluate then refreshes only the entries from the root
        /// bone through the tip bone.
        /// </summary>
        private Matrix[] absoluteTransforms;

        /// <summary>
        /// Baseline that the angle offsets are applied to; it is replaced between the upper and the
        /// lower limb stages.
        /// </summary>
        private Pose3D initialPose;

        private Vector3 hingeTarget;

        private Vector3 endTarget;

        private Vector3 tipTarget;

        /// <summary>
        /// Degrees per parameter unit; RunSolver sets it, and the simplex path keeps the
        /// constructor's value of 1.
        /// </summary>
        private float angleScale;

        private LimbKind limbKind;

        private PoseMode poseMode;

        private JointLimits.JointLimitsType limitsType;

        private LimbPoseOptimizer(BoneLimitSolver limb, Vector3 hingeTarget, Vector3 endTarget, Vector3 tipTarget, Pose3D pose, JointLimits.JointLimitsType limitsType)
        {
            // All offsets start at zero, so solving starts from the given pose.
            SetParameters(new double[GetParameterCount()]);
            this.limb = limb;
            character = limb.GetRootBone().Character;
            initialPose = pose.Clone();
            this.hingeTarget = hingeTarget;
            this.endTarget = endTarget;
            this.tipTarget = tipTarget;
            workPose = pose.Clone();
            absoluteTransforms = character.ToAbsolutePose(workPose);
            // Takes the end bone's second child when it has several children, otherwise its first,
            // so the end bone needs at least one child.
            tipBone = limb.GetEndBone().Children[(limb.GetEndBone().Children.Count > 1) ? 1 : 0];
            angleScale = 1f;
            poseMode = PoseMode.Position;
            this.limitsType = limitsType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override int GetParameterCount()
        {
            return 6;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsValid()
        {
            return false;
        }

        public override double ComputeError(double[] parameters)
        {
            ApplyAngles(parameters, workPose);
            return Evaluate(workPose);
        }

        /// <summary>
        /// Parameters 0 to 2 rotate the hinge bone; parameters 3 to 5 rotate the root bone for the
        /// upper limb or the end bone for the lower limb. Each delta is built from degrees times
        /// angleScale and multiplied in front of the initial rotation, so all-zero angles reproduce
        /// the initial pose.
        /// </summary>
        public void ApplyAngles(double[] angles, Pose3D pose)
        {
            float scale = angleScale;
            EulerAngles123 hingeRotation = default(EulerAngles123);
            hingeRotation.RXDegrees += scale * (float)angles[0];
            hingeRotation.RYDegrees += scale * (float)angles[1];
            hingeRotation.RZDegrees += scale * (float)angles[2];
            pose.Rotations[limb.GetHingeBone().GetDepth()] = hingeRotation.ToQuaternion() * initialPose.Rotations[limb.GetHingeBone().GetDepth()];
            EulerAngles123 limbRotation = default(EulerAngles123);
            limbRotation.RXDegrees += scale * (float)angles[3];
            limbRotation.RYDegrees += scale * (float)angles[4];
            limbRotation.RZDegrees += scale * (float)angles[5];
            if (limbKind == LimbKind.UpperLimb)
            {
                pose.Rotations[limb.GetRootBone().GetDepth()] = limbRotation.ToQuaternion() * initialPose.Rotations[limb.GetRootBone().GetDepth()];
            }
            else if (limbKind == LimbKind.LowerLimb)
            {
                // In direction mode only the Y offset survives, so the end bone turns about a
                // single axis.
                if (poseMode == PoseMode.Direction)
                {
                    limbRotation.RXDegrees = 0f;
                    limbRotation.RZDegrees = 0f;
                }

                pose.Rotations[limb.GetEndBone().GetDepth()] = limbRotation.ToQuaternion() * initialPose.Rotations[limb.GetEndBone().GetDepth()];
            }
            else
            {
                throw new ApplicationException(ResourceStrings4.GetString(-194538196) + limbKind.ToString() + ResourceStrings4.GetString(-194538181));
            }
        }

        public void ApplyFromSolver(Pose3D pose)
        {
            ApplyAngles(GetParameters(), pose);
        }

        private double Evaluate(Pose3D pose)
        {
            // Refreshes the absolute transform for every depth from the root bone through the tip
            // bone, the range that ComputeBoneError reads.
            int boneIndex = limb.GetRootBone().GetDepth();
            while (boneIndex <= tipBone.GetDepth())
            {
                Character3D.CopyAbsoluteBoneTransform(workPose, absoluteTransforms, character.Bones[boneIndex]);
                boneIndex++;
            }

            double total = 0.0;
            if (limbKind == LimbKind.UpperLimb)
            {
                // The upper limb weights the hinge position twice as heavily as the end position.
                total += 2.0 * ComputeBoneError(limb.GetRootBone(), limb.GetHingeBone(), hingeTarget, PoseMode.Position);
                total += ComputeBoneError(limb.GetHingeBone(), limb.GetEndBone(), endTarget, PoseMode.Position);
            }
            else
            {
                total += ComputeBoneError(limb.GetHingeBone(), limb.GetEndBone(), endTarget, poseMode);
                // The lower limb weights the tip term at half the end term.
                total += 0.5 * (double)ComputeBoneError(limb.GetEndBone(), tipBone, tipTarget, poseMode);
            }

            return total;
        }

        private double ComputeBoneError(Bone3D parent, Bone3D child, Vector3 target, PoseMode mode)
        {
            double distance;
            if (mode == PoseMode.Position)
            {
                // Squared distance: a child at (1,2,2) with the target at the origin scores 9.
                distance = (absoluteTransforms[child.GetDepth()].TranslationVector - target).LengthSquared();
            }
            else
            {
                Vector3 parentPosition = absoluteTransforms[parent.GetDepth()].TranslationVector;
                Vector3 childPosition = absoluteTransforms[child.GetDepth()].TranslationVector;
                // Distance from the target to the line through the parent along the bone, not
                // squared. With the parent at (0,0,0), the child at (1,0,0) and the target at
                // (0,2,0), this gives |cross((1,0,0),(0,-2,0))| / 1 = 2.
                distance = (double)(Vector3.Cross(childPosition - parentPosition, parentPosition - target).Length() / (childPosition - parentPosition).Length());
            }

            double error = distance;
            if (parent.Joint != null)
            {
                // Joint cost is scaled by 10 and then squared, so a cost of 0.3 adds 9 to the
                // error.
                double violation = 10f * parent.Joint.ComputeAxisCost(workPose.Rotations[parent.GetDepth()], limitsType);
                error += violation * violation;
            }

            return error;
        }

        public static void Optimize(BoneLimitSolver limb, Vector3 hingeTarget, Vector3 endTarget, Vector3 tipTarget, Pose3D pose, JointLimits.JointLimitsType limitsType)
        {
            // Each stage goes to the private two-argument Optimize, which uses the simplex solver.
            OptimizeBothLimbs(limb, hingeTarget, endTarget, tipTarget, pose, (LimbPoseOptimizer optimizer, Pose3D target) => Optimize(optimizer, target), limitsType);
        }

        public static void OptimizeLimbs(BoneLimitSolver limb, Vector3 hingeTarget, Vector3 endTarget, Vector3 tipTarget, bool includeLowerLimb, Pose3D pose, JointLimits.JointLimitsType limitsType, bool quick)
        {
            LimbPoseOptimizer optimizer = new LimbPoseOptimizer(limb, hingeTarget, endTarget, tipTarget, pose, limitsType);
            optimizer.limbKind = LimbKind.UpperLimb;
            // Differential evolution for 600 iterations, or 200 when quick.
            RunSolver(optimizer, pose, (!quick) ? 600 : 200, 1f);
            if (includeLowerLimb)
            {
                optimizer.limbKind = LimbKind.LowerLimb;
                // The lower limb stage starts from the pose that the upper stage just wrote.
                optimizer.initialPose = pose.Clone();
                optimizer.workPose = pose.Clone();
                RunSolver(optimizer, pose, (!quick) ? 800 : 200, 1f);
            }
        }

        public static void OptimizeLimbsRollFree(BoneLimitSolver limb, Vector3 hingeTarget, Vector3 endTarget, Vector3 tipTarget, bool includeLowerLimb, Pose3D pose, JointLimits.JointLimitsType limitsType, bool quick)
        {
            LimbPoseOptimizer optimizer = new LimbPoseOptimizer(limb, hingeTarget, endTarget, tipTarget, pose, limitsType);
            optimizer.limbKind = LimbKind.UpperLimb;
            RunSolver(optimizer, pose, (!quick) ? 600 : 200, 1f);
            if (includeLowerLimb)
            {
                optimizer.limbKind = LimbKind.LowerLimb;
                optimizer.initialPose = pose.Clone();
                optimizer.workPose = pose.Clone();
                // The one difference from OptimizeLimbs: the lower stage scores bone directions
                // and lets the end bone turn about Y only.
                optimizer.poseMode = PoseMode.Direction;
                RunSolver(optimizer, pose, (!quick) ? 800 : 200, 1f);
            }
        }

        private static void OptimizeBothLimbs(BoneLimitSolver limb, Vector3 hingeTarget, Vector3 endTarget, Vector3 tipTarget, Pose3D pose, Action<LimbPoseOptimizer, Pose3D> solve, JointLimits.JointLimitsType limitsType)
        {
            LimbPoseOptimizer optimizer = new LimbPoseOptimizer(limb, hingeTarget, endTarget, tipTarget, pose, limitsType);
            optimizer.limbKind = LimbKind.UpperLimb;
            solve(optimizer, pose);
            optimizer.limbKind = LimbKind.LowerLimb;
            optimizer.initialPose = pose.Clone();
            optimizer.workPose = pose.Clone();
            solve(optimizer, pose);
        }

        private static void RunSolver(LimbPoseOptimizer optimizer, Pose3D pose, int iterations, float scale)
        {
            // A fresh solver for each stage; after the loop, ApplyFromSolver writes the
            // optimizer's current parameters into the pose.
            DifferentialEvolutionSolver solver = new DifferentialEvolutionSolver(optimizer, new OptimizerStep());
            optimizer.angleScale = scale;
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                solver.OptimizeAndReport();
            }

            optimizer.ApplyFromSolver(pose);
        }

        private static void Optimize(LimbPoseOptimizer optimizer, Pose3D pose)
        {
            SimplexOptimizer2 solver = new SimplexOptimizer2(optimizer, 1000);
            // Every stage starts at zero offsets, with a minimum step of 1.
            DoubleVector start = new DoubleVector(optimizer.GetParameterCount(), 0.0);
            solver.SetMinimumStep(1.0);
            solver.Minimize(start);
            optimizer.ApplyFromSolver(pose);
        }

        private enum LimbKind
        {
            UpperLimb,
            LowerLimb
        }

        /// <summary>
        /// What a bone error measures: the child's position against the target, or only the
        /// bone's direction toward it.
        /// </summary>
        private enum PoseMode
        {
            Position,
            Direction
        }
    }
