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

    public override Texture2DBase GetPreview()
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

    public override void ApplyCorrection(PoseStore[] roughPoses, double[] scores)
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
        Bone3D RFoot = CurrentState().GetSelectedCharacter().RFoot;
        double pel1 = (IterRFoot(RFoot, rootPose) + IterRFoot(CurrentState().GetSelectedCharacter().LFoot, rootPose)) * stepFlagUnit * depthScale;
        return pel1;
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
    private readonly LimbModifier limbModifier;
    private readonly ArmLegPoseModifier armLegModifier;
    private readonly DepthScaleModifier depthScaleModifier;
    private readonly PoseCostEvaluator costEvaluator;
    private readonly HandModifier handModifier;
    private readonly PoseDeviationScorer deviationScorer;
    private readonly ClavicleController clavicleController;
    public bool IsPaused;
    private bool active;
    public float[] Weights;

    public ActorModifierStack(SessionSnapshot sourceState) : base(sourceState)
    {
        sampler = new BonePoseSampler(CurrentState());
        limbModifier = new LimbModifier(CurrentState());
        armLegModifier = new ArmLegPoseModifier(CurrentState());
        depthScaleModifier = new DepthScaleModifier(CurrentState());
        costEvaluator = new PoseCostEvaluator(CurrentState());
        handModifier = new HandModifier(CurrentState());
        deviationScorer = new PoseDeviationScorer(CurrentState());
        clavicleController = new ClavicleController(CurrentState());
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

    public override Texture2DBase GetPreview()
    {
        return null;
    }

    protected override void DisposeModifiers()
    {
        sampler.Dispose();
        limbModifier.Dispose();
        armLegModifier.Dispose();
        depthScaleModifier.Dispose();
        costEvaluator.Dispose();
        handModifier.Dispose();
        deviationScorer.Dispose();
        clavicleController.Dispose();
        base.DisposeModifiers();
    }

    public override void ApplyModifiers(PoseStore[] bodyFrames, double[] scores)
    {
        if (IsPaused)
        {
            return;
        }
        sampler.Accumulate(bodyFrames, scores);
        if (IsActive())
        {
            limbModifier.Apply(bodyFrames, scores);
        }
        if (CurrentState().GetIsDepthVideo())
        {
            armLegModifier.Accumulate(bodyFrames, scores);
        }
        handModifier.Apply(bodyFrames, scores);
        if (CurrentState().GetTrackingOptions().UseDeviationScoring)
        {
            deviationScorer.AccumulateScores(bodyFrames, scores);
        }
        if (CurrentState().GetTrackingOptions().UseClavicleCorrection)
        {
            clavicleController.AccumulateCosts(bodyFrames, scores);
        }
        if (CurrentState().GetTrackingOptions().UseFingerTipAndWristRotations)
        {
            depthScaleModifier.ApplyCorrection(bodyFrames, scores);
            if (CurrentState().GetTrackingOptions().UseFingerElbowFix)
            {
                costEvaluator.ComputeWeights(bodyFrames, scores);
            }
        }
    }

    public override void OnFrameChanged(int frame)
    {
        base.OnFrameChanged(frame);
        sampler.OnFrameChanged(frame);
        if (IsActive())
        {
            limbModifier.OnFrameChanged(frame);
        }
        armLegModifier.OnFrameChanged(frame);
        handModifier.OnFrameChanged(frame);
        if (CurrentState().GetTrackingOptions().UseDeviationScoring)
        {
            deviationScorer.OnFrameChanged(frame);
        }
        if (CurrentState().GetTrackingOptions().UseClavicleCorrection)
        {
            clavicleController.OnFrameChanged(frame);
        }
        if (CurrentState().GetTrackingOptions().UseFingerTipAndWristRotations)
        {
            depthScaleModifier.OnFrameChanged(frame);
            if (CurrentState().GetTrackingOptions().UseFingerElbowFix)
            {
                costEvaluator.OnFrameChanged(frame);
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
