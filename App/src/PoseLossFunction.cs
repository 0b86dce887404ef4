/*
 * Scores candidate poses against the selected character's tracked frame. For each pose, it sums
 * the weighted squared distances between the pose's absolute bone positions and the frame's joint
 * positions. It adds a joint error term to that sum and adds the result to the pose's slot in the
 * results array.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class PoseLossFunction : DeformerBase
{
    // the weight of each bone
    private readonly float[] _Weights;

    public PoseLossFunction(SessionSnapshot session) : base(session)
    {
        // Weights come from the first character once, at construction, but EuclideanMetric indexes
        // them by the selected character's bones, so that character must have no more bones than
        // this array.
        _Weights = ComputeBoneWeights(GetSession().GetCharacters()[0]);
    }

    public static float[] ComputeBoneWeights(Character3D model)
    {
        // Bones not listed keep weight 0 and add no distance cost; feet and toes count twice as
        // much as the other listed bones.
        float[] w = new float[model.Bones.Count];
        w[model.Root.GetIndex()] = 1;
        w[model.LowerSpine.GetIndex()] = 1;
        w[model.MiddleSpine.GetIndex()] = 1;
        w[model.Chest.GetIndex()] = 1;
        w[model.Neck.GetIndex()] = 1;
        w[model.LShoulder.GetIndex()] = 1;
        w[model.RShoulder.GetIndex()] = 1;
        w[model.LForearm.GetIndex()] = 1;
        w[model.RForearm.GetIndex()] = 1;
        w[model.LHand.GetIndex()] = 1;
        w[model.RHand.GetIndex()] = 1;
        w[model.LThigh.GetIndex()] = 1;
        w[model.RThigh.GetIndex()] = 1;
        w[model.LShin.GetIndex()] = 1;
        w[model.RShin.GetIndex()] = 1;
        w[model.LFoot.GetIndex()] = 2;
        w[model.RFoot.GetIndex()] = 2;
        w[model.LToe.GetIndex()] = 2;
        w[model.RToe.GetIndex()] = 2;

        return w;
    }

    public override Texture2DBase GetTargetPose()
    {
        return null;
    }

    public override void SetTargetPose(int uniqueId)
    {
        base.SetTargetPose(uniqueId);
    }
    public override void AccumulatePoseErrors(PoseStore[] poses, double[] results)
    {
        for (int i = 0; i < poses.Length; i++)
        {
            // Uses += so callers must initialise results and can combine other terms in the same
            // slots; only KeyPose1 of each store is scored.
            results[i] += EuclideanMetric(poses[i].KeyPose1);
        }
    }

    double EuclideanMetric(Pose3D pose)
    {
        // Raw Euclidean
        Matrix[] p = GetSession().GetSelectedCharacter().ToAbsolutePose(pose);
        double cost = 0;
        for (int i = 0; i < GetSession().GetSelectedCharacter().Bones.Count; i++)
        {
            // Example: a foot with weight 2 that is off by 0.1 on each axis adds 2 × 0.03 = 0.06.
            cost += _Weights[i] * Vector3.DistanceSquared(p[i].TranslationVector, GetSession().GetSelectedCharacterFrame().JointPositions[i]);
        }
        double jointError = PoseCostTerm.ComputeJointError(GetSession().GetSelectedCharacter(), pose, GetSession().GetSelectedCharacterFrame().JointWeights, GetSession().GetSelectedCharacterFrame().JointTargets, GetSession().GetTrackingOptions().JointLimitsType);

        return cost + jointError;
    }
}
