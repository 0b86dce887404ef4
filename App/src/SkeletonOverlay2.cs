using System;
using System.Collections.Generic;
using SharpDX;

/// <summary>
/// The trajectory of a character: for each frame of ActiveClip, a diamond from where the root
/// stood one frame before to where it stands now, green, or blue inside HighlightClip. Shown only
/// while Show is set; drawing happens in Prepare, so Render draws nothing.
/// </summary>
public sealed class SkeletonOverlay2 : InstanceBufferRenderer
{
    public bool Show;

    public IReadOnlyList<PoseStore> PoseList;

    public evveTix.CharacterAnimation.Character3D Character;

    public evveTix.CharacterAnimation.TimelineClip ActiveClip;

    public evveTix.CharacterAnimation.TimelineClip HighlightClip;

    public SkeletonOverlay2()
    {
        this.UseLighting = true;
    }

    protected override evveTix.SceneGraph.VertexPositionNormalColorTexture[] CreateVertices()
    {
        return DiamondPrimitive.CreateDiamondVertices();
    }

    public override void Render(Scene2 scene)
    {
    }

    public override void Prepare(Scene2 scene)
    {
        if (!this.Show || this.PoseList == null || this.Character == null || this.ActiveClip == null)
        {
            return;
        }
        // The end is clamped to the last stored pose; the first frame has no predecessor.
        int beginFrame = this.ActiveClip.BeginFrame;
        int endFrame = Math.Min(this.ActiveClip.EndFrame, this.PoseList.Count - 1);
        var instances = new List<InstanceData>();
        Vector3? previous = null;
        for (int frame = beginFrame; frame <= endFrame; frame++)
        {
            if (this.PoseList[frame].KeyPose1 == null)
            {
                previous = null;
                continue;
            }
            Vector3 position = this.Character.ToAbsolutePose(this.PoseList[frame].KeyPose1)[0].TranslationVector;
            if (previous.HasValue)
            {
                Vector3 step = position - previous.Value;
                var instance = new InstanceData();
                instance.Transform = Matrix.Scaling(0.4f, step.Length() / DiamondPrimitive.GetCenterOffset().Length(), 0.4f) *
                    VectorAngles.RotationMatrixBetween(DiamondPrimitive.GetCenterOffset(), step) * Matrix.Translation(previous.Value);
                bool highlighted = this.HighlightClip != null && frame > this.HighlightClip.BeginFrame && frame <= this.HighlightClip.EndFrame;
                instance.Color = highlighted ? Color.Blue.ToVector4() : new Vector4(0, 1, 0, 1);
                instances.Add(instance);
            }
            previous = position;
        }
        if (instances.Count > 0)
        {
            this.Draw(scene, instances.ToArray());
        }
    }
}
