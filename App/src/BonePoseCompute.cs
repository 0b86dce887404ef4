/// <summary>
/// Runs two compute passes over a character's pose buffers: one driven by per-bone joint records
/// and weights, and one driven by the root bone's rotation. Prepare reads the session's selected
/// character and frame. It packs the bones that carry a joint weight into parallel arrays uploaded
/// to GPU buffers, and it decides whether the root pass has a rotation to apply. BindPoseBuffers
/// attaches a caller-supplied quaternion buffer and float buffer to both effects, and the float
/// buffer becomes the output. Update reads adjustCount and hasRootRotation as Prepare left them and
/// dispatches the two passes in order.
/// </summary>
public sealed class BonePoseCompute : ActionTarget {
    private readonly SharpDX.Toolkit.Graphics.Effect adjustEffect;
    private readonly SharpDX.Toolkit.Graphics.Effect rootEffect;
    private readonly SharpDX.Toolkit.Graphics.Buffer<float> weightsBuffer;
    private readonly SharpDX.Toolkit.Graphics.Buffer<App.Views.JointLimits.BoneRecord> adjustBuffer;
    private readonly SharpDX.Toolkit.Graphics.Buffer<uint> boneIdsBuffer;
    private int adjustCount;
    private bool hasRootRotation;
    private SharpDX.Toolkit.Graphics.Buffer<float> outputBuffer;
    private int[] boneIds;
    private App.Views.JointLimits.BoneRecord[] adjustRecords;
    private float[] weights;
    public override SharpDX.Toolkit.Graphics.Texture2DBase GetResult() => null;
    [System.Runtime.CompilerServices.SpecialName]
    public override SharpDX.Toolkit.Graphics.Buffer<float> GetOutputBuffer() => outputBuffer;
    /// <summary>
    /// Integer ceiling of a / (c * e): the quotient is bumped by one when there is a remainder, so
    /// CeilDiv(100, 8, 4) gives 100 / 32 = 3 with remainder 4, which becomes 4. A zero c or e
    /// throws DivideByZeroException.
    /// </summary>
    private int CeilDiv(int a, int c, int e) {
        int ret = a / (c * e);
        if (a % (c * e) != 0) {
            ret++;
        }
        return ret;
    }
    /// <summary>
    /// Builds compact arrays holding only the bones that have a joint weight in the selected frame.
    /// adjustCount ends as the number of packed entries, and DispatchAdjust uses it as the dispatch
    /// size.
    /// </summary>
    private void UploadAdjustments() {
        adjustEffect.Parameters[ResourceStrings4.GetString(-194533789)].SetValue(32);
        adjustEffect.Parameters[ResourceStrings4.GetString(-194632398)].SetValue(GetSession().GetSelectedCharacter().Bones.Count);
        // Reset first so that an early return leaves zero entries, and DispatchAdjust then skips
        // the pass.
        adjustCount = 0;
        if (GetSession().GetSelectedCharacterFrame().JointWeights == null)
            return;
        // Entry k of boneIds, adjustRecords and weights all describe the same bone. With weights
        // [null, 0.5, null, 1.0], bones 1 and 3 land in slots 0 and 1, and adjustCount ends at 2.
        for (int i = 0; i < GetSession().GetSelectedCharacter().Bones.Count; i++) {
            if (GetSession().GetSelectedCharacterFrame().JointWeights[i].HasValue) {
                var bone = GetSession().GetSelectedCharacter().Bones[i];
                boneIds[adjustCount] = bone.GetDepth();
                bone.Joint.CopyTo(ref adjustRecords[adjustCount]);
                weights[adjustCount] = GetSession().GetSelectedCharacterFrame().JointWeights[i].Value;
                adjustCount++;
            }
        }
        // Nothing is uploaded or bound when no bone has a weight, so the GPU buffers keep their
        // previous contents.
        if (adjustCount == 0)
            return;
        // The whole arrays are uploaded, so slots at or beyond adjustCount still hold values from
        // earlier calls.
        adjustBuffer.SetData(adjustRecords, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
        weightsBuffer.SetData(weights, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
        boneIdsBuffer.SetData(boneIds, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
        adjustEffect.Parameters[ResourceStrings4.GetString(-194632872)].SetResource(adjustBuffer);
        adjustEffect.Parameters[ResourceStrings4.GetString(-194628104)].SetResource(weightsBuffer);
        adjustEffect.Parameters[ResourceStrings4.GetString(-194611249)].SetResource(boneIdsBuffer);
    }
    /// <summary>
    /// Decides whether DispatchRoot runs. The root's rotation is looked up at the index given by
    /// Root.GetDepth(), and it is passed to the effect with that index and the bone count.
    /// </summary>
    private void SetupRootRotation() {
        if (GetSession().GetSelectedCharacterFrame().JointRotations == null) {
            hasRootRotation = false;
            return;
        }
        if (!GetSession().GetSelectedCharacterFrame().JointRotations[GetSession().GetSelectedCharacter().Root.GetDepth()].HasValue) {
            hasRootRotation = false;
            return;
        }
        hasRootRotation = true;
        rootEffect.Parameters[ResourceStrings4.GetString(-194533789)].SetValue(32);
        rootEffect.Parameters[ResourceStrings4.GetString(-194632398)].SetValue(GetSession().GetSelectedCharacter().Bones.Count);
        rootEffect.Parameters[ResourceStrings4.GetString(-194611248)].SetValue(GetSession().GetSelectedCharacter().Root.GetDepth());
        rootEffect.Parameters[ResourceStrings4.GetString(-194628586)].SetValue(GetSession().GetSelectedCharacterFrame().JointRotations[GetSession().GetSelectedCharacter().Root.GetDepth()].Value);
    }
    public override void Attach(SessionSnapshot a) => SetSession(a);
    public override void SetSource(IFloatBufferProvider a) {
    }
    /// <summary>
    /// SetSession must come first because both helpers read the selected character and frame
    /// through GetSession().
    /// </summary>
    public override void Prepare(SessionSnapshot a, int c) {
        SetSession(a);
        UploadAdjustments();
        SetupRootRotation();
    }
    /// <summary>
    /// The same two buffers are bound under the same names to both effects, so both passes work on
    /// one shared pose buffer and one shared float buffer. GetOutputBuffer returns null until this
    /// has been called.
    /// </summary>
    public void BindPoseBuffers(SharpDX.Toolkit.Graphics.Buffer<SharpDX.Quaternion> a, SharpDX.Toolkit.Graphics.Buffer<float> c) {
        adjustEffect.Parameters[ResourceStrings4.GetString(-194632381)].SetResource(a);
        rootEffect.Parameters[ResourceStrings4.GetString(-194632381)].SetResource(a);
        adjustEffect.Parameters[ResourceStrings4.GetString(-194632011)].SetResource(c);
        rootEffect.Parameters[ResourceStrings4.GetString(-194632011)].SetResource(c);
        outputBuffer = c;
    }
    /// <summary>
    /// Disposes only the effects and the buffers created for this object. The buffers passed to
    /// BindPoseBuffers, including outputBuffer, are left to their owner.
    /// </summary>
    protected override void DisposeManaged() {
        cytaRia.DisposableHelper.SafeDispose(adjustEffect, rootEffect, boneIdsBuffer, adjustBuffer, weightsBuffer);
        base.DisposeManaged();
    }
    private void DispatchAdjust() {
        if (adjustCount == 0)
            return;
        var vecLen = adjustEffect.Parameters[ResourceStrings4.GetString(-194611232)].GetValue<int>();
        var cupLen = adjustEffect.Parameters[ResourceStrings4.GetString(-194611701)].GetValue<int>();
        // With a = 1 the result is 1 whenever vecLen * cupLen is at least 1: 1 / 64 = 0 with
        // remainder 1, which becomes 1.
        var blkCount = CeilDiv(1, vecLen, cupLen);
        adjustEffect.CurrentTechnique.Passes[0].Apply();
        // The second dispatch dimension is the number of packed adjustment entries.
        ComputeDispatch.Dispatch(blkCount, adjustCount, 1);
        adjustEffect.CurrentTechnique.Passes[0].UnApply();
    }
    private void DispatchRoot() {
        if (!hasRootRotation)
            return;
        var vecLen = rootEffect.Parameters[ResourceStrings4.GetString(-194611232)].GetValue<int>();
        var cupLen = rootEffect.Parameters[ResourceStrings4.GetString(-194611701)].GetValue<int>();
        var blkCount = CeilDiv(1, vecLen, cupLen);
        rootEffect.CurrentTechnique.Passes[0].Apply();
        // Only a single group is dispatched along the second dimension, unlike the per-entry count
        // in DispatchAdjust.
        ComputeDispatch.Dispatch(blkCount, 1, 1);
        rootEffect.CurrentTechnique.Passes[0].UnApply();
    }
    /// <summary>
    /// The adjust pass is dispatched before the root pass. Either is skipped when the last Prepare
    /// found no work for it.
    /// </summary>
    public override void Update() {
        DispatchAdjust();
        DispatchRoot();
    }
}
