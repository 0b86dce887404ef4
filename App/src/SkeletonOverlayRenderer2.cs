/*
 * Renders an overlay of skeleton poses across a range of animation frames. Each non-root bone in
 * each sampled frame is drawn as an instanced, diamond-shaped mesh. ApplyDefaults must run first:
 * it creates the instanced drawer and sizes the per-bone transform array. Prepare, not Render,
 * issues the drawing. It draws the secondary clip in blue and then the primary clip in red, both
 * at 0.2 alpha. DrawBones rebuilds the instance buffer from Frames each time it is called.
 */
using evveTix.CharacterAnimation;
using evveTix.SceneGraph;
using SharpDX;
using System;
using System.Collections.Generic;

public sealed class SkeletonOverlayRenderer2 : RenderableBase
{
    /// <summary>
    /// Pose data indexed by frame. Clip ranges are clamped to its last index.
    /// </summary>
    public IReadOnlyList<PoseStore> Frames;
    public TimelineClip primaryClip;
    public TimelineClip secondaryClip;
    public bool showPrimary = true;
    public bool showSecondary = false;
    /// <summary>
    /// Spacing between sampled frames, for example 2 draws every other frame. It must be positive.
    /// </summary>
    public int frameStep = 1;

    private readonly Character3D m_model;

    private BoneLineMesh m_boneLineDrawer;
    private Matrix[] m_bonePositions;
    private InstancedShapePrimitive.InstanceData[] m_instanceDatas;

    public SkeletonOverlayRenderer2(Character3D model)
    {
        m_model = model;
    }

    public override void ApplyDefaults(Scene2 context)
    {
        base.ApplyDefaults(context);

        m_boneLineDrawer = new BoneLineMesh();
        m_boneLineDrawer.ApplyDefaults(context);
        m_boneLineDrawer.Tint = Color.Blue;
        m_boneLineDrawer.Visible = false;
        m_boneLineDrawer.SetOpacity(0.2f);
        m_boneLineDrawer.UseLighting = false;
        // Holds one tip transform per bone. Index 0, the root, is never filled or used.
        m_bonePositions = new Matrix[m_model.Bones.Count];
    }

    protected override void ReleaseResources()
    {
        if(m_boneLineDrawer != null)
            m_boneLineDrawer.Dispose();
        base.ReleaseResources();
    }

    public override void Render(Scene2 context)
    {
    }

    public override void Prepare(Scene2 context)
    {
        if (Frames != null && Frames.Count > 0)
        {
            if (secondaryClip != null && showSecondary)
            {
                // Despite its name, this is the inclusive last frame index, capped at Frames.Count
                // - 1. The begin index is then capped to it.
                var frameCount = Math.Min(secondaryClip.EndFrame, Frames.Count - 1);
                var beginFrame = Math.Min(secondaryClip.BeginFrame, frameCount);
                var color = Color.Blue;
                var boneColor = new Color(color.ToVector3(), 0.2f);
                DrawBones(context, beginFrame, frameCount, boneColor);
            }

            // Unlike the secondary clip, the primary clip is also skipped when its FramesCount is
            // zero.
            if (primaryClip != null && showPrimary && primaryClip.FramesCount > 0)
            {
                var pickedFrameCount = Math.Min(primaryClip.EndFrame, Frames.Count - 1);
                var pickedBeginFrame = Math.Min(primaryClip.BeginFrame, pickedFrameCount);
                var color = Color.Red;
                var boneColor = new Color(color.ToVector3(), 0.2f);
                DrawBones(context, pickedBeginFrame, pickedFrameCount, boneColor);
            }
        }
    }

    public void DrawBones(Scene2 context, int beginFrame, int frameCount, Color boneColor)
    {
        // Pre-calculate tip transformation for every bone
        int i = 1;
        // Starts at 1 to skip the root bone, which has no parent to draw from.
        while (i < m_model.Bones.Count)
        {
            var bone = m_model.Bones[i];

            var referenceVector = DiamondPrimitive.GetCenterOffset();
            // Scales the diamond along Y by the ratio of the bone's offset length to the diamond's
            // reference offset. The matrix then rotates that reference direction onto the bone
            // offset.
            var boneLength = bone.Offset.Length() / referenceVector.Length();
            var boneScalingSlim = Matrix.Scaling(1, boneLength, 1);
            m_bonePositions[i] = boneScalingSlim * VectorAngles.RotationMatrixBetween(referenceVector, bone.Offset);
            i++;
        }

        // Allocates slots for the sampled frames times the non-root bones. For example, begin 0,
        // last 9, step 2 and 5 bones gives (10/2 + 1) * 4 = 24 slots.
        int instanceCount = ((frameCount - beginFrame + 1) / frameStep + 1) * (m_model.Bones.Count - 1);

        // The array is reused across calls and reallocated only when the required count changes.
        if (m_instanceDatas == null || m_instanceDatas.Length != instanceCount)
            m_instanceDatas = new InstancedShapePrimitive.InstanceData[instanceCount];

        int index = 0;
        for (int frame = beginFrame; frame <= frameCount; frame += frameStep)
        {
            var absPose = m_model.ToAbsolutePose(Frames[frame].KeyPose1);

            for (int boneIndex = 1; boneIndex < m_model.Bones.Count; boneIndex++)
            {
                var bone = m_model.Bones[boneIndex];

                // The bone's tip transform is applied first, then the absolute pose entry indexed
                // by the depth of the bone's parent.
                m_instanceDatas[index].Transform = m_bonePositions[boneIndex] * absPose[bone.Parent.GetDepth()];
                m_instanceDatas[index].Color = boneColor.ToVector4();
                index++;
            }
        }

        // Uses this renderer's world matrix so the overlay follows the model's placement.
        m_boneLineDrawer.SetWorldMatrix(GetWorldMatrix());
        m_boneLineDrawer.Draw(context, m_instanceDatas);
    }

    private sealed class BoneLineMesh : InstanceBufferRenderer
    {
        protected override VertexPositionNormalColorTexture[] CreateVertices()
        {
            return DiamondPrimitive.CreateDiamondVertices();
        }
    }
}
