/*
 * Enforces joint limits on bone rotations with GPU compute effects in one of two modes, which it
 * reads from the session's tracking options at each call. The constructor counts the joints
 * limited under each mode, sizes the CPU arrays and structured buffers to those counts, and
 * uploads the limit data for both modes once. SetTechnique stores an index, binds rotationSource's
 * rotation buffer to the active limit effect and picks techniques. Apply then dispatches the
 * active limit effect and the reduction effect, so it relies on the techniques and rotation buffer
 * set by the last SetTechnique.
 */
using System.Linq;
using App.Views;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Graphics;

internal sealed class JointLimitsRenderer : DeformerBase
{
    /// <summary>
    /// Set by SetTechnique, this index is used in the limit technique name, as a reduction
    /// parameter and as the reduction dispatch argument.
    /// </summary>
    protected int techniqueIndex;
    protected readonly bool useAlternateTechniques;
    protected readonly GraphicsDevice graphicsDevice;
    protected readonly Effect oldLimitsEffect;
    protected readonly Effect swingTwistEffect;
    protected readonly Effect reductionEffect;
    protected readonly IBufferProvider rotationSource;
    private Buffer<float> boneBuffer;
    /// <summary>
    /// These counts are fixed in the constructor, so the buffers keep the joint counts the
    /// character had when this renderer was built.
    /// </summary>
    private int oldJointCount;
    private int swingTwistJointCount;
    private JointLimits.BoneRecord[] boneRecords;
    private Buffer<JointLimits.BoneRecord> boneRecordBuffer;
    private Buffer<float> auxiliaryBuffer;
    private SwingTwistJointLimits.EllipseState[] ellipseStates;
    private Buffer<SwingTwistJointLimits.EllipseState> ellipseStateBuffer;
    private int[] oldJointDepths;
    private Buffer<uint> oldJointDepthBuffer;
    private SwingTwistJointLimits.LimitConstants[] limitConstants;
    private Buffer<SwingTwistJointLimits.LimitConstants> limitConstantsBuffer;
    private int[] swingTwistJointDepths;
    private Buffer<uint> swingTwistJointDepthBuffer;

    /// <summary>
    /// Counts the limited joints of the selected character, makes the per-joint buffers and
    /// uploads the limits once; the rotations come from rotationSource when a technique is set.
    /// The effects are named after their fields (the source holds no names for them).
    /// </summary>
    public JointLimitsRenderer(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider rotationSource, int capacity, bool useAlternateTechniques)
        : base(session)
    {
        this.rotationSource = rotationSource;
        this.useAlternateTechniques = useAlternateTechniques;
        graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        oldLimitsEffect = GraphicsExtensions.LoadEffect(content, nameof(oldLimitsEffect));
        swingTwistEffect = GraphicsExtensions.LoadEffect(content, nameof(swingTwistEffect));
        reductionEffect = GraphicsExtensions.LoadEffect(content, nameof(reductionEffect));
        CountLimitedJoints(session);
        boneRecords = new JointLimits.BoneRecord[oldJointCount];
        ellipseStates = new SwingTwistJointLimits.EllipseState[oldJointCount];
        oldJointDepths = new int[oldJointCount];
        limitConstants = new SwingTwistJointLimits.LimitConstants[swingTwistJointCount];
        swingTwistJointDepths = new int[swingTwistJointCount];
        boneRecordBuffer = Buffer.Structured.New<JointLimits.BoneRecord>(graphicsDevice, oldJointCount);
        ellipseStateBuffer = Buffer.Structured.New<SwingTwistJointLimits.EllipseState>(graphicsDevice, oldJointCount);
        oldJointDepthBuffer = Buffer.Structured.New<uint>(graphicsDevice, oldJointCount);
        limitConstantsBuffer = Buffer.Structured.New<SwingTwistJointLimits.LimitConstants>(graphicsDevice, swingTwistJointCount);
        swingTwistJointDepthBuffer = Buffer.Structured.New<uint>(graphicsDevice, swingTwistJointCount);
        // The bone buffer holds capacity floats.
        SetBoneBuffer(Buffer.Structured.New<float>(graphicsDevice, capacity, true));
        // The auxiliary buffer is sized to capacity times the larger joint count; for example,
        // capacity 8 with 5 old and 12 swing-twist joints gives 96 floats.
        auxiliaryBuffer = Buffer.Structured.New<float>(graphicsDevice, capacity * System.Math.Max(oldJointCount, swingTwistJointCount), true);
        UploadLimits();
    }

    public Buffer<float> GetBoneBuffer()
    {
        return boneBuffer;
    }

    private void SetBoneBuffer(Buffer<float> buffer)
    {
        boneBuffer = buffer;
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    private bool UsesOldImplementation()
    {
        // The mode is read from the session on every call, so a mode change between SetTechnique
        // and Apply alters which effect gets dispatched.
        return GetSession().GetTrackingOptions().JointLimitsMode == App.Views.JointLimits.JointLimitsType.OLD_IMPLEMENTATION;
    }

    public int GetActiveJointCount()
    {
        if (UsesOldImplementation())
        {
            return oldJointCount;
        }
        return swingTwistJointCount;
    }

    private void UpdateTechniques()
    {
        // The technique name is a prefix string followed by the index digits, and
        // useAlternateTechniques chooses which prefix is used.
        string techniqueName = (useAlternateTechniques ? ResourceStrings4.GetString(-194632936) : ResourceStrings4.GetString(-194524456)) + techniqueIndex.ToString();
        if (UsesOldImplementation())
        {
            oldLimitsEffect.CurrentTechnique = oldLimitsEffect.Techniques[techniqueName];
        }
        else
        {
            swingTwistEffect.CurrentTechnique = swingTwistEffect.Techniques[techniqueName];
        }

        reductionEffect.Parameters[ResourceStrings4.GetString(-194632928)].SetValue(techniqueIndex);
        reductionEffect.Parameters[ResourceStrings4.GetString(-194632907)].SetValue(GetActiveJointCount());
        // Picks the smallest reduction group that holds the active joints: 10 joints give 16, 20
        // give 32, and 40 give 64. Any count above 64 still gives 64.
        int groupSize = GetActiveJointCount() <= 16 ? 16 : GetActiveJointCount() <= 32 ? 32 : 64;
        // The reduction technique name is the non-alternate prefix followed by the group size.
        reductionEffect.CurrentTechnique = reductionEffect.Techniques[ResourceStrings4.GetString(-194524456) + groupSize.ToString()];
    }

    private void CountLimitedJoints(SessionSnapshot session)
    {
        // A bone limited under both modes is counted in both. Bones whose Joint is not
        // SwingTwistJointLimits are not counted.
        oldJointCount = session.GetSelectedCharacter().Bones.Count(bone =>
        {
            var limits = bone.Joint as SwingTwistJointLimits;
            return limits != null && limits.IsLimited(JointLimits.JointLimitsType.OLD_IMPLEMENTATION);
        });
        swingTwistJointCount = session.GetSelectedCharacter().Bones.Count(bone =>
        {
            var limits = bone.Joint as SwingTwistJointLimits;
            return limits != null && limits.IsLimited(JointLimits.JointLimitsType.SWING_TWIST);
        });
    }

    private void UploadLimits()
    {
        int oldIndex = 0;
        int swingTwistIndex = 0;
        // The loop starts at index 1, so bone 0 is not uploaded. Entries are packed in bone order,
        // so slot k of each array belongs to the k-th uploaded bone of that mode.
        for (int i = 1; i < GetSession().GetSelectedCharacter().Bones.Count; i++)
        {
            Bone3D bone = GetSession().GetSelectedCharacter().Bones[i];
            var limits = bone.Joint as SwingTwistJointLimits;
            if (limits == null)
            {
                continue;
            }

            if (limits.IsLimited(JointLimits.JointLimitsType.OLD_IMPLEMENTATION))
            {
                oldJointDepths[oldIndex] = bone.GetDepth();
                limits.GetCurrentDump(ref boneRecords[oldIndex]);
                // oldIndex advances only after the depth, the record and the ellipse state are
                // filled, which keeps the three arrays aligned.
                limits.FillEllipseState(ref ellipseStates[oldIndex++]);
            }
            if (limits.IsLimited(JointLimits.JointLimitsType.SWING_TWIST))
            {
                swingTwistJointDepths[swingTwistIndex] = bone.GetDepth();
                limits.FillConstantLimits(ref limitConstants[swingTwistIndex++]);
            }
        }

        // Both modes are uploaded and bound whatever mode is current, so a later mode switch needs
        // no re-upload.
        ellipseStateBuffer.SetData(ellipseStates, 0, 0, 0, SetDataOptions.NoOverwrite);
        oldJointDepthBuffer.SetData(oldJointDepths, 0, 0, 0, SetDataOptions.NoOverwrite);
        boneRecordBuffer.SetData(boneRecords, 0, 0, 0, SetDataOptions.NoOverwrite);
        oldLimitsEffect.Parameters[ResourceStrings4.GetString(-194632872)].SetResource(boneRecordBuffer);
        oldLimitsEffect.Parameters[ResourceStrings4.GetString(-194632854)].SetResource(ellipseStateBuffer);
        oldLimitsEffect.Parameters[ResourceStrings4.GetString(-194632848)].SetResource(oldJointDepthBuffer);

        limitConstantsBuffer.SetData(limitConstants, 0, 0, 0, SetDataOptions.NoOverwrite);
        swingTwistJointDepthBuffer.SetData(swingTwistJointDepths, 0, 0, 0, SetDataOptions.NoOverwrite);
        // The swing-twist effect receives its constants and depths under the same parameter names
        // that the old effect uses for its ellipse states and depths.
        swingTwistEffect.Parameters[ResourceStrings4.GetString(-194632854)].SetResource(limitConstantsBuffer);
        swingTwistEffect.Parameters[ResourceStrings4.GetString(-194632848)].SetResource(swingTwistJointDepthBuffer);
    }

    protected override void DisposeResources()
    {
        // Releases every buffer and effect this class created before the base class disposes its
        // own resources.
        boneRecordBuffer.Dispose();
        ellipseStateBuffer.Dispose();
        oldJointDepthBuffer.Dispose();
        limitConstantsBuffer.Dispose();
        swingTwistJointDepthBuffer.Dispose();
        oldLimitsEffect.Dispose();
        swingTwistEffect.Dispose();
        reductionEffect.Dispose();
        GetBoneBuffer().Dispose();
        auxiliaryBuffer.Dispose();
        base.DisposeResources();
    }

    /// <summary>
    /// Adds nothing: SpinePipeline runs this stage through SetTechnique and Apply.
    /// </summary>
    public override void Evaluate(PoseStore[] poses, double[] values)
    {
    }

    public void Apply()
    {
        if (UsesOldImplementation())
        {
            // The active joint count is passed to the dispatch, so each mode runs over its own
            // number of joints.
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(oldLimitsEffect, GetActiveJointCount());
        }
        else
        {
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(swingTwistEffect, GetActiveJointCount());
        }
        // The reduction runs after the limit pass and receives techniqueIndex as its dispatch
        // argument.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(reductionEffect, techniqueIndex);
    }

    public void SetTechnique(int index)
    {
        techniqueIndex = index;
        if (UsesOldImplementation())
        {
            // The rotation buffer is rebound on every call, so a new buffer from rotationSource is
            // picked up. Only the active mode's effect receives it.
            oldLimitsEffect.Parameters[ResourceStrings4.GetString(-194633690)].SetResource(rotationSource.GetRotationBuffer());
        }
        else
        {
            swingTwistEffect.Parameters[ResourceStrings4.GetString(-194633690)].SetResource(rotationSource.GetRotationBuffer());
        }
        // Technique selection comes after the binding and uses the index stored above.
        UpdateTechniques();
    }
}
