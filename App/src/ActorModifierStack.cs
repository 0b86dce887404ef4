using System.Threading.Tasks;
using velveMex;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class DepthScaleModifier : DeformerBase
{
    private readonly float depthScale;

    public DepthScaleModifier(SessionSnapshot sourceState) : base(sourceState)
    {
        depthScale = ComputeDepthScale(sourceState);
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    public static float ComputeDepthScale(SessionSnapshot sourceState)
    {
        float result = 1f;
        if (sourceState.GetIsDepthVideo())
        {
            var device = DepthSensorsSpecifity.GetSpecModel(sourceState.GetCameras()[0].ModelName);

            result = device == SpecDepthSensorModel.Kinect2 || device == SpecDepthSensorModel.AzureKinect ? 1.0f : 5.0f;
        }

        return result;
    }

    public override void Evaluate(PoseStore[] roughPoses, double[] scores)
    {
        for (int i = 0; i < roughPoses.Length; i++)
        {
            if (roughPoses[i].KeyPose1 != null)
            {
                scores[i] += FootPenalty(roughPoses[i].KeyPose1);
            }
        }
    }

    private double FootPenalty(Pose3D rootPose)
    {
        Bone3D RFoot = GetSession().GetSelectedCharacter().RFoot;
        return (IterRFoot(RFoot, rootPose) + IterRFoot(GetSession().GetSelectedCharacter().LFoot, rootPose)) * Weight * depthScale;
    }

    private double IterRFoot(Bone3D myBone2, Pose3D rootPose)
    {
        var pivot = myBone2.Children[0].Offset;
        var toepiv = Vector3.Transform(myBone2.Children[0].Offset, rootPose.Rotations[myBone2.GetDepth()]);
        var dist = (toepiv - pivot).Length();
        return dist;
    }
}

public sealed class ActorModifierStack : DeformerBase
{
    private readonly BonePoseSampler sampler;
    private readonly LegPostureError limbModifier;
    private readonly ArmLegPoseModifier armLegModifier;
    private readonly DepthScaleModifier depthScaleModifier;
    private readonly PoseCostEvaluator costEvaluator;
    private readonly HandModifier handModifier;
    private readonly PoseCostTerm deviationScorer;
    private readonly ClavicleController clavicleController;
    public bool IsPaused;
    private bool active;
    public float[] Weights;

    public ActorModifierStack(SessionSnapshot sourceState) : base(sourceState)
    {
        sampler = new BonePoseSampler(GetSession());
        limbModifier = new LegPostureError(GetSession());
        armLegModifier = new ArmLegPoseModifier(GetSession());
        depthScaleModifier = new DepthScaleModifier(GetSession());
        costEvaluator = new PoseCostEvaluator(GetSession());
        handModifier = new HandModifier(GetSession());
        deviationScorer = new PoseCostTerm(GetSession());
        clavicleController = new ClavicleController(GetSession());
        SetActive(true);
    }

    public bool IsActive()
    {
        return active;
    }

    public void SetActive(bool setting)
    {
        active = setting;
    }

    public bool IsVisible()
    {
        return armLegModifier.IsShoulderCorrectionEnabled();
    }

    public void SetVisible(bool setting)
    {
        armLegModifier.SetShoulderCorrection(setting);
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    protected override void DisposeResources()
    {
        sampler.Dispose();
        limbModifier.Dispose();
        armLegModifier.Dispose();
        depthScaleModifier.Dispose();
        costEvaluator.Dispose();
        handModifier.Dispose();
        deviationScorer.Dispose();
        clavicleController.Dispose();
        base.DisposeResources();
    }

    public override void Evaluate(PoseStore[] bodyFrames, double[] scores)
    {
        if (IsPaused)
        {
            return;
        }
        sampler.Evaluate(bodyFrames, scores);
        if (IsActive())
        {
            limbModifier.Evaluate(bodyFrames, scores);
        }
        if (GetSession().GetIsDepthVideo())
        {
            armLegModifier.Evaluate(bodyFrames, scores);
        }
        handModifier.Evaluate(bodyFrames, scores);
        if (GetSession().GetTrackingOptions().LimitJoints)
        {
            deviationScorer.Evaluate(bodyFrames, scores);
        }
        if (GetSession().GetTrackingOptions().SmoothTrajectory)
        {
            clavicleController.Evaluate(bodyFrames, scores);
        }
        if (GetSession().GetTrackingOptions().UseDepth)
        {
            depthScaleModifier.Evaluate(bodyFrames, scores);
            if (GetSession().GetTrackingOptions().UseColor)
            {
                costEvaluator.Evaluate(bodyFrames, scores);
            }
        }
    }

    public override void PrepareBatch(int frame)
    {
        base.PrepareBatch(frame);
        sampler.PrepareBatch(frame);
        if (IsActive())
        {
            limbModifier.PrepareBatch(frame);
        }
        armLegModifier.PrepareBatch(frame);
        handModifier.PrepareBatch(frame);
        if (GetSession().GetTrackingOptions().LimitJoints)
        {
            deviationScorer.PrepareBatch(frame);
        }
        if (GetSession().GetTrackingOptions().SmoothTrajectory)
        {
            clavicleController.PrepareBatch(frame);
        }
        if (GetSession().GetTrackingOptions().UseDepth)
        {
            depthScaleModifier.PrepareBatch(frame);
            if (GetSession().GetTrackingOptions().UseColor)
            {
                costEvaluator.PrepareBatch(frame);
            }
        }
    }
}

public sealed class ParallelPoseApplier
{
    private PoseOptimizerBase optimizer;

    public ParallelPoseApplier(PoseOptimizerBase optimizer)
    {
        this.optimizer = optimizer;
    }

    public void ApplyToAll(double[][] jointAngles, PoseStore[] poses)
    {
        Parallel.For(0, poses.Length, i => optimizer.FillSample(jointAngles[i], poses[i]));
    }
}
