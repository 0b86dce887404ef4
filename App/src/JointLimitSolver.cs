/*
 * Applies joint limits to a character pose on the GPU through two compute effects: one covering
 * every limited bone and one for the root orientation. Update reads the solver state's limit
 * settings, packs the limited bones into structured buffers and sets both effects' parameters.
 * SetPoseBuffers binds the shared rotation and value buffers to both effects, and the
 * parameterless Execute then dispatches the joint pass before the root pass. Update and
 * SetPoseBuffers must therefore run before Execute.
 */
using System.Collections.Generic;
using System.Linq;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.JointLimit3D;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed partial class JointLimitSolver : ComputeEffectBase
{
    public JointLimitSolver(GraphicsContext context, ContentManager content) : base(context)
    {
        device = DeviceFactory.GetDevice(content);
        computeEffect = ResourceFactory.LoadEffect(content, StringTable.Get(-1943383959));
        rootEffect = ResourceFactory.LoadEffect(content, StringTable.Get(-1943383901));
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    private int GetGroupCount(int total, int dispatchSize, int groupSize)
    {
        // Ceiling division of total by dispatchSize * groupSize; e.g. total 100 with sizes 1 and
        // 32 gives 3, plus 1 for the remainder of 4, so 4 groups. A product of zero throws
        // DivideByZeroException.
        int count = total / (dispatchSize * groupSize);
        if (total % (dispatchSize * groupSize) != 0)
        {
            count++;
        }
        return count;
    }

    private void UpdateJointLimits()
    {
        // Without a scale list, the previous buffers, parameters and jointCount stay as they were.
        if (GetSolverState().GetLimitSettings().JointLimitScales == null)
        {
            return;
        }
        int boneIndex;
        Dictionary<int, int> boneMap = new Dictionary<int, int>();
        int limitIndex;
        List<JointLimitParams> limitParams = new List<JointLimitParams>();
        List<float> scales = new List<float>();
        boneIndex = 0;
        limitIndex = 0;
        // JointLimitScales is indexed by bone position and must hold at least Bones.Count entries.
        // Only bones with a scale are packed, in bone order. boneMap maps each packed slot to the
        // bone's Index, and limitParams and scales gain entries in the same order, so slot k of
        // every buffer describes one joint. E.g. five bones with scales only at positions 1 and 3
        // give slots 0 and 1 and a jointCount of 2.
        for (; boneIndex < GetSolverState().GetCharacter().Bones.Count; boneIndex++)
        {
            if (GetSolverState().GetLimitSettings().JointLimitScales[boneIndex].HasValue)
            {
                Bone3D bone = GetSolverState().GetCharacter().Bones[boneIndex];
                boneMap[limitIndex] = bone.Index;
                limitIndex++;
                JointLimitParams jointParams = default(JointLimitParams);
                bone.Limit.GetJointLimitParams(ref jointParams);
                limitParams.Add(jointParams);
                scales.Add(GetSolverState().GetLimitSettings().JointLimitScales[boneIndex].Value);
            }
        }
        jointCount = boneMap.Count;
        // Returning here keeps the old buffers alive and bound, but DispatchJointLimits skips all
        // work while jointCount is 0.
        if (jointCount == 0)
        {
            return;
        }
        // The buffers are recreated on each update at exactly jointCount elements, so the old ones
        // are disposed first.
        DisposableHelper.SafeDispose(limits, weights, boneIndices);
        limits = ResourceFactory.CreateStructuredBuffer<JointLimitParams>(device, jointCount, true);
        limits.SetData(limitParams.ToArray(), 0, 0, 0, SetDataOptions.Discard);
        weights = ResourceFactory.CreateStructuredBuffer<float>(device, jointCount, true);
        weights.SetData(scales.ToArray(), 0, 0, 0, SetDataOptions.Discard);
        boneIndices = ResourceFactory.CreateStructuredBuffer<uint>(device, jointCount, true);
        ((Buffer)boneIndices).SetData(boneMap.Values.ToArray(), 0, 0, 0, SetDataOptions.Discard);
        computeEffect.Parameters[StringTable.Get(-1943300194)].SetValue(32);
        computeEffect.Parameters[StringTable.Get(-1943396693)].SetValue(GetSolverState().GetCharacter().Bones.Count);
        computeEffect.Parameters[StringTable.Get(-1943399239)].SetResource(limits);
        computeEffect.Parameters[StringTable.Get(-1943404238)].SetResource(weights);
        computeEffect.Parameters[StringTable.Get(-1943383810)].SetResource(boneIndices);
    }

    private void UpdateRootLimit()
    {
        if (GetSolverState().GetLimitSettings().RootOrientations == null)
        {
            return;
        }
        // The root entry is looked up by the root bone's Index, not by its position in Bones.
        if (!GetSolverState().GetLimitSettings().RootOrientations[GetSolverState().GetCharacter().Root.Index].HasValue)
        {
            return;
        }
        // rootUpdated is set only here and never cleared. Once a root orientation has been seen,
        // the root pass keeps running with its last parameters even if the setting is later
        // removed.
        rootUpdated = true;
        rootEffect.Parameters[StringTable.Get(-1943300194)].SetValue(32);
        rootEffect.Parameters[StringTable.Get(-1943396693)].SetValue(GetSolverState().GetCharacter().Bones.Count);
        rootEffect.Parameters[StringTable.Get(-1943383283)].SetValue(GetSolverState().GetCharacter().Root.Index);
        rootEffect.Parameters[StringTable.Get(-1943404188)].SetValue(GetSolverState().GetLimitSettings().RootOrientations[GetSolverState().GetCharacter().Root.Index].Value);
    }

    public override void Update(int frame)
    {
        base.Update(frame);
        UpdateJointLimits();
        UpdateRootLimit();
    }

    public void SetPoseBuffers(Buffer<Quaternion> rotations, Buffer<float> values)
    {
        // Both effects bind the same pose buffers under the same parameter names, so both passes
        // operate on one pose.
        computeEffect.Parameters[StringTable.Get(-1943396678)].SetResource(rotations);
        rootEffect.Parameters[StringTable.Get(-1943396678)].SetResource(rotations);
        computeEffect.Parameters[StringTable.Get(-1943399896)].SetResource(values);
        rootEffect.Parameters[StringTable.Get(-1943399896)].SetResource(values);
    }

    protected override void ReleaseResources()
    {
        // The device came from DeviceFactory and is not disposed here.
        DisposableHelper.SafeDispose(computeEffect, rootEffect, limits, weights, boneIndices);
    }

    private void DispatchJointLimits()
    {
        if (jointCount == 0)
        {
            return;
        }
        int dispatchSize = computeEffect.Parameters[StringTable.Get(-1943383267)].GetValue<int>();
        int groupSize = computeEffect.Parameters[StringTable.Get(-1943383262)].GetValue<int>();
        // With a total of 1, GetGroupCount returns 1 for any positive sizes. The X dimension is
        // therefore a single group, and the Y dimension gives one row per packed joint.
        int groupCount = GetGroupCount(1, dispatchSize, groupSize);
        // Apply binds the pass's shader and resources for the dispatch, and UnApply releases them
        // afterward.
        computeEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(groupCount, jointCount, 1);
        computeEffect.CurrentTechnique.Passes[0].UnApply();
    }

    private void DispatchRootLimit()
    {
        if (!rootUpdated)
        {
            return;
        }
        int dispatchSize = rootEffect.Parameters[StringTable.Get(-1943383267)].GetValue<int>();
        int groupSize = rootEffect.Parameters[StringTable.Get(-1943383262)].GetValue<int>();
        int groupCount = GetGroupCount(1, dispatchSize, groupSize);
        rootEffect.CurrentTechnique.Passes[0].Apply();
        // The root pass needs only one group row because it handles a single bone.
        device.Dispatch(groupCount, 1, 1);
        rootEffect.CurrentTechnique.Passes[0].UnApply();
    }

    public void Execute()
    {
        DispatchJointLimits();
        DispatchRootLimit();
    }

    /// <summary>
    /// This overload does no work; the dispatches run through the parameterless Execute after
    /// Update.
    /// </summary>
    public override void Execute(AnimationChannel[] channels, double[] values)
    {
    }
}

/// <summary>
/// Both stencils are centered on index and read neighbouring samples on either side of it.
/// </summary>
public sealed class FourPointSubdivision : SplineInterpolatorBase
{
    protected override Quaternion Interpolate(int index, Quaternion rotation, Vector3[] points)
    {
        // The coefficients -1, -5, 5, 1 sum to zero, so the rotation-vector samples form a
        // weighted difference that is turned into a rotation and composed with the given one.
        // index needs two points before it and one after it.
        return rotation * SplineInterpolatorBase.FromRotationVector(0.0625f * (-points[index - 2] - 5f * points[index - 1] + 5f * points[index] + points[index + 1]));
    }

    protected override Vector3 Interpolate(int index, Vector3[] points)
    {
        // The weights 1, 4, 6, 4, 1 over 16 sum to 1, making this an affine average of the five
        // points around index, which needs two valid points on each side.
        return 0.0625f * points[index - 2] + 0.25f * points[index - 1] + 0.375f * points[index] + 0.25f * points[index + 1] + 0.0625f * points[index + 2];
    }
}

public sealed partial class TensionCubicCurve : SplineInterpolatorBase
{
    public TensionCubicCurve(float tension)
    {
        this.tension = tension;
    }

    protected override Quaternion Interpolate(int index, Quaternion rotation, Vector3[] points)
    {
        // The coefficients 1, -3, 3, -1 sum to zero, giving a third difference of the
        // rotation-vector samples scaled by tension / 24. index needs two points before it and one
        // after it.
        return rotation * SplineInterpolatorBase.FromRotationVector(tension / 24f * (points[index - 2] - 3f * points[index - 1] + 3f * points[index] - points[index + 1]));
    }

    protected override Vector3 Interpolate(int index, Vector3[] points)
    {
        // The weights -1, 4, 18, 4, -1 sum to 24. A tension of 1 yields that affine combination, and
        // any other tension scales a zero-sum correction, so the result stays affine.
        return points[index] + (-1f * points[index - 2] + 4f * points[index - 1] - 6f * points[index] + 4f * points[index + 1] - 1f * points[index + 2]) * (tension / 24f);
    }
}
