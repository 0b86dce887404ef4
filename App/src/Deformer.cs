using SharpDX;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Graphics;

public sealed partial class Deformer : DeformerBase
{
    private readonly Character3D character;
    private readonly int deformGroupCount;
    private readonly GraphicsDevice device;
    private readonly Vector3[] anchorPoints;
    private readonly Buffer<Vector3> anchorBuffer;
    private readonly Buffer<float> weightBuffer;
    private readonly int errorGroupCount;
    public readonly PoseBufferUploader poseUploader;
    private readonly Effect deformEffect;
    private readonly Buffer<float> deformedBuffer;
    private readonly Effect errorEffect;
    public readonly Buffer<float> resultBuffer;
    private readonly Buffer<float> stagingBuffer;
    private readonly float[] errorValues;
    private readonly JointLimitsRenderer jointLimitsRenderer;

    /// <summary>
    /// Works on its own copy of the selected character: one anchor point and weight per bone, one
    /// error per pose of a batch of up to 128 (the render batch's size), and the joint limits on
    /// the uploaded rotations between the deform and error passes. The effects are named after
    /// their fields (the source holds no names for them).
    /// </summary>
    public Deformer(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content)
        : base(session)
    {
        character = session.GetSelectedCharacter().Clone();
        device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        anchorPoints = new Vector3[character.Bones.Count];
        anchorBuffer = Buffer.Structured.New<Vector3>(device, anchorPoints.Length);
        weightBuffer = Buffer.Structured.New<float>(device, anchorPoints.Length);
        poseUploader = new PoseBufferUploader();
        deformEffect = GraphicsExtensions.LoadEffect(content, nameof(deformEffect));
        errorEffect = GraphicsExtensions.LoadEffect(content, nameof(errorEffect));
        errorValues = new float[128];
        deformedBuffer = Buffer.Structured.New<float>(device, anchorPoints.Length * errorValues.Length, true);
        resultBuffer = Buffer.Structured.New<float>(device, errorValues.Length, true);
        stagingBuffer = Buffer.Structured.New<float>(device, errorValues.Length);
        deformGroupCount = 1;
        errorGroupCount = 1;
        jointLimitsRenderer = new JointLimitsRenderer(session, content, poseUploader, errorValues.Length, false);
    }

    public override Texture2DBase GetOutputTexture() => null;

    /// <summary>
    /// Every owned GPU resource is freed here before the base class disposes.
    /// </summary>
    protected override void DisposeResources()
    {
        anchorBuffer.Dispose();
        weightBuffer.Dispose();
        poseUploader.Dispose();
        deformEffect.Dispose();
        deformedBuffer.Dispose();
        errorEffect.Dispose();
        resultBuffer.Dispose();
        stagingBuffer.Dispose();
        jointLimitsRenderer.Dispose();
        base.DisposeResources();
    }

    public override void PrepareBatch(int frameCount)
    {
        base.PrepareBatch(frameCount);

        // Without a current pose source nothing is uploaded and the joint limits are not advanced for this
        // frame.
        if (GetSession().GetSelectedCharacterFrame() == null)
            return;

        character.CopyProportionsFrom(GetSession().GetSelectedCharacter());


        // Bone data is uploaded before the anchor points and the joint limits call that reads the rotation
        // buffer.
        poseUploader.UploadBoneData();
        if (GetSession().GetSelectedCharacterFrame().JointPositions != null)
        {
            // Передамем в структурированный буфер координаты опорных точек
            for (int i = 0; i < anchorPoints.Length; i++)
                anchorPoints[i] = GetSession().GetSelectedCharacterFrame().JointPositions[i];
            // Discard lets the driver hand out fresh memory, so the previous contents are not
            // kept.
            anchorBuffer.SetData(anchorPoints, 0, 0, 0, SetDataOptions.Discard);
        }


        var target = jointLimitsRenderer;
        target.PrepareBatch(frameCount);
        target.SetTechnique(frameCount);
    }

    public override void Evaluate(PoseStore[] poses, double[] errors)
    {
        // A lone pose without a key pose gets a clone of the current one, so the upload always has
        // a reference pose.
        if (poses.Length == 1 && poses[0].KeyPose1 == null)
            poses[0].KeyPose1 = GetSession().GetSelectedPose().Clone();

        poseUploader.UploadPoses(poses);

        // Deformation has to run before the error pass, which reads the deformed vertices.
        deformEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(deformGroupCount, 1, 1);
        deformEffect.CurrentTechnique.Passes[0].UnApply();

        errorEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(errorGroupCount, 1, 1);
        errorEffect.CurrentTechnique.Passes[0].UnApply();

        // Reading back through the staging buffer waits for the GPU to finish both dispatches.
        resultBuffer.GetData(stagingBuffer, errorValues);

        // Errors are added to the caller's values, not overwritten; errors must not be longer than
        // errorValues.
        for (int i = 0; i < errors.Length; i++)
            errors[i] += errorValues[i];
    }

    public void RunComputePasses()
    {
        poseUploader.ApplyEffect();
        deformEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(deformGroupCount, 1, 1);
        deformEffect.CurrentTechnique.Passes[0].UnApply();
        // The joint limits run between the deform and error passes, so the error pass sees its output.
        jointLimitsRenderer.Apply();
        errorEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(errorGroupCount, 1, 1);
        errorEffect.CurrentTechnique.Passes[0].UnApply();
        resultBuffer.GetData(stagingBuffer, errorValues);
    }
}
