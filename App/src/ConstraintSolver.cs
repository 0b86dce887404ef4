/*
 * Runs joint-limit compute passes over bone rotations on the GPU. Update reads the character's
 * mocap twist targets and root rotation target. From these it rebuilds the per-target buffers and
 * shader parameters. SetInputBuffers binds the rotation and weight buffers to both effects.
 * Solve() then dispatches the limit pass followed by the single-joint pass. Each pass is skipped
 * when Update found nothing for it.
 */
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class ConstraintSolver : ComputeNodeBase
{
    GraphicsDevice device;
    Effect limitTechnique;
    Effect limitSingleTechnique;
    /// <summary>
    /// The three buffers hold one entry per bone that has a twist target, kept in the same order.
    /// </summary>
    Buffer<float> twistAngle;
    Buffer<JointLimit3D.JointLimitParams> limitParams;
    Buffer<uint> targetIndices;
    /// <summary>
    /// The number of bones with a twist target as of the last Update. Zero turns
    /// ApplyLimitConstraint off.
    /// </summary>
    int LimitTargetCount;
    /// <summary>
    /// True only when the root bone had a rotation target at the last Update.
    /// </summary>
    bool HasLimitSingleJoint;

    public ConstraintSolver(GraphicsSystem graphics, ContentManager content) : base(graphics)
    {
        device = ShaderLoader.GetGraphicsDevice(content);
        limitTechnique = BufferFactory.LoadEffect(content, ResourceStrings.Get(1110976981));
        limitSingleTechnique = BufferFactory.LoadEffect(content, ResourceStrings.Get(1110976923));
    }

    /// <summary>
    /// This node produces no texture.
    /// </summary>
    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    //Tile Size/ Num Tiles
    int DisPatchCount(int elementCount, int threadX, int groupSize)
    {
        // Rounds up. With 100 elements, threadX 32 and groupSize 1, the division gives 3 with a
        // remainder of 4, so the result is 4.
        int tiles = elementCount / (threadX * groupSize);
        if(elementCount % (threadX * groupSize) != 0)
        {
            tiles += 1;
        }
        return tiles;
    }

    void UpdateLimitConstraint()
    {
        // No twist targets turns the limit pass off; the buffers from the previous update are
        // kept.
        if(GetCharacter().GetMocapData().TwistTargets == null)
        {
            LimitTargetCount = 0;
            return;
        }
        int target = 0;
        var indices = new Dictionary<int, int>();
        var limit = new List<JointLimit3D.JointLimitParams>();
        var twist = new List<float>();
        // TwistTargets is indexed by bone position, so it needs at least Bones.Count entries.
        for (int i = 0; i < GetCharacter().GetCharacter3D().Bones.Count; i++)
        {
            if(GetCharacter().GetMocapData().TwistTargets[i] != null)
            {
                var b = GetCharacter().GetCharacter3D().Bones[i];
                // Keys run 0, 1, 2 and so on in the order bones are found, pairing each target
                // slot with that bone's Index.
                indices[target] = b.Index;
                target++;
                JointLimit3D.JointLimitParams p = new JointLimit3D.JointLimitParams();
                b.Limit.GetJointLimitParams(ref p);
                limit.Add(p);
                twist.Add((float)GetCharacter().GetMocapData().TwistTargets[i]);
            }
        }
        LimitTargetCount = indices.Count;

        // With no targets, the old buffers and shader bindings are left untouched, and
        // ApplyLimitConstraint returns early.
        if (LimitTargetCount == 0)
        {
            return;
        }

        // Buffers are disposed and reallocated on every Update that finds targets, sized exactly
        // to LimitTargetCount.
        cytaRia.DisposableHelper.SafeDispose(new object[] { limitParams, twistAngle, targetIndices });
        limitParams = BufferFactory.CreateBuffer<JointLimit3D.JointLimitParams>(device, LimitTargetCount, true);
        limitParams.SetData(limit.ToArray(), 0, 0, 0, SetDataOptions.Discard);

        twistAngle = BufferFactory.CreateBuffer<float>(device, LimitTargetCount, true);
        twistAngle.SetData(twist.ToArray(), 0, 0, 0, SetDataOptions.Discard);

        targetIndices = BufferFactory.CreateBuffer<uint>(device, LimitTargetCount, true);
        ((Buffer)targetIndices).SetData(indices.Values.ToArray(), 0, 0, 0, SetDataOptions.Discard);

        limitTechnique.Parameters[ResourceStrings.Get(1111067798)].SetValue(32);
        limitTechnique.Parameters[ResourceStrings.Get(1111094615)].SetValue(GetCharacter().GetCharacter3D().Bones.Count);
        limitTechnique.Parameters[ResourceStrings.Get(1111096311)].SetResource(limitParams);
        limitTechnique.Parameters[ResourceStrings.Get(1110967730)].SetResource(twistAngle);

        limitTechnique.Parameters[ResourceStrings.Get(1110976800)].SetResource(targetIndices);
    }

    void UpdateLimitSingle()
    {
        // Without rotation targets, or without one for the root, the single-joint pass is turned
        // off. Otherwise the root index and its target quaternion are handed to the effect.
        if(GetCharacter().GetMocapData().RotationTargets == null)
        {
            HasLimitSingleJoint = false;
            return;
        }

        // HasLimitSingleJoint is cleared when the root target goes away, so the single pass
        // stops running.
        if(GetCharacter().GetMocapData().RotationTargets[GetCharacter().GetCharacter3D().Root.Index] == null)
        {
            HasLimitSingleJoint = false;
            return;
        }
        HasLimitSingleJoint = true;
        limitSingleTechnique.Parameters[ResourceStrings.Get(1111067798)].SetValue(32);
        limitSingleTechnique.Parameters[ResourceStrings.Get(1111094615)].SetValue(GetCharacter().GetCharacter3D().Bones.Count);
        limitSingleTechnique.Parameters[ResourceStrings.Get(1110976817)].SetValue(GetCharacter().GetCharacter3D().Root.Index);
        limitSingleTechnique.Parameters[ResourceStrings.Get(1110967648)].SetValue((Quaternion)GetCharacter().GetMocapData().RotationTargets[GetCharacter().GetCharacter3D().Root.Index]);
    }

    /// <summary>
    /// Both refresh steps must run before Solve, so the passes see this frame's targets.
    /// </summary>
    public override void Update(int frame)
    {
        base.Update(frame);
        UpdateLimitConstraint();
        UpdateLimitSingle();
    }

    /// <summary>
    /// The same rotation and weight buffers are bound to both effects, so both passes read and work
    /// on the same data.
    /// </summary>
    public void SetInputBuffers(Buffer<Quaternion> rotations, Buffer<float> weights)
    {
        limitTechnique.Parameters[ResourceStrings.Get(1111094568)].SetResource(rotations);
        limitSingleTechnique.Parameters[ResourceStrings.Get(1111094568)].SetResource(rotations);
        limitTechnique.Parameters[ResourceStrings.Get(1111094786)].SetResource(weights);
        limitSingleTechnique.Parameters[ResourceStrings.Get(1111094786)].SetResource(weights);
    }

    protected override void DoDispose()
    {
        cytaRia.DisposableHelper.SafeDispose(new object[] { limitTechnique, limitSingleTechnique, limitParams, twistAngle, targetIndices });
    }

    void ApplyLimitConstraint()
    {
        if(LimitTargetCount == 0)
        {
            return;
        }

        // The thread and group dimensions are read back from the effect. With an element count of
        // 1, the x dispatch is 1 whenever threadX * groupSize is at least 1.
        int threadX = limitTechnique.Parameters[ResourceStrings.Get(1110976769)].GetValue<int>();
        int groupSize = limitTechnique.Parameters[ResourceStrings.Get(1110976796)].GetValue<int>();
        int dispatchCount = DisPatchCount(1, threadX, groupSize);

        limitTechnique.CurrentTechnique.Passes[0].Apply();
        // Y carries one group row per limit target.
        device.Dispatch(dispatchCount, LimitTargetCount, 1);
        limitTechnique.CurrentTechnique.Passes[0].UnApply(false);
    }

    void ApplyLimitSingle()
    {
        if(!HasLimitSingleJoint)
        {
            return;
        }
        int threadX = limitSingleTechnique.Parameters[ResourceStrings.Get(1110976769)].GetValue<int>();
        int groupSize = limitSingleTechnique.Parameters[ResourceStrings.Get(1110976796)].GetValue<int>();
        int dispatchCount = DisPatchCount(1, threadX, groupSize);

        limitSingleTechnique.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(dispatchCount, 1, 1);
        limitSingleTechnique.CurrentTechnique.Passes[0].UnApply(false);
    }

    /// <summary>
    /// The limit pass runs before the single-joint pass.
    /// </summary>
    public void Solve()
    {
        ApplyLimitConstraint();
        ApplyLimitSingle();
    }

    /// <summary>
    /// This overload does no work in this node; the passes run through Solve().
    /// </summary>
    public override void Solve(MocapFrame[] animations, double[] weights) 
    {
    }
}
