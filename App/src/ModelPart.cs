using System.Collections.Generic;
using SharpDX;

/// <summary>
/// The rendering of one imported (target) character: a BoneRenderer per joint of its skeleton,
/// placed by the skeleton's current pose under this part's world matrix. The imported surfaces
/// have no renderer here; DrawSurfaces is kept for the list's settings.
/// </summary>
public sealed class ModelPart : RenderableBase, IResultSink
{
    private readonly Skeleton model;

    private readonly List<BoneRenderer> boneVisualizers = new List<BoneRenderer>();

    private Matrix[] boneMatrices;

    public bool DrawSkeleton = true;

    public bool DrawSurfaces = true;

    public float SkeletonThickness = 1f;

    public bool Enabled = true;

    public ModelPart(Skeleton model)
    {
        this.model = model;
    }

    public Skeleton Character3D
    {
        get { return model; }
    }

    public IReadOnlyList<BoneRenderer> BoneVisualizers
    {
        get { return boneVisualizers; }
    }

    /// <summary>
    /// Builds one renderer per joint; the colours are the diamond's and root marker's own defaults.
    /// </summary>
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        foreach (SkeletonJoint bone in model.Bones)
        {
            var visualizer = new BoneRenderer(bone, Color.BlueViolet, Color.YellowGreen, ColorPalettes.TriplePalettes[0].GetTertiary());
            visualizer.ApplyDefaults(scene);
            boneVisualizers.Add(visualizer);
        }
        boneMatrices = new Matrix[model.Bones.Count];
    }

    protected override void ReleaseResources()
    {
        boneVisualizers.ForEach(a => a.Dispose());
        boneVisualizers.Clear();
        base.ReleaseResources();
    }

    /// <summary>
    /// The joints are placed from the skeleton's current pose; the i-th renderer belongs to the
    /// i-th bone, as built in ApplyDefaults.
    /// </summary>
    private void UpdateBones()
    {
        model.FillBoneMatrices(boneMatrices);
        for (int i = 0; i < boneVisualizers.Count; i++)
        {
            boneVisualizers[i].SetWorldMatrix(boneMatrices[model.Bones[i].GetDepth()] * GetWorldMatrix());
            boneVisualizers[i].SetScale(SkeletonThickness);
        }
    }

    public override void Render(Scene2 scene)
    {
        if (Enabled && DrawSkeleton)
        {
            UpdateBones();
            boneVisualizers.ForEach(a => a.Render(scene));
        }
    }

    public override void Prepare(Scene2 scene)
    {
        if (Enabled && DrawSkeleton)
        {
            UpdateBones();
            boneVisualizers.ForEach(a => a.Prepare(scene));
        }
    }

    public void Consume(Scene2 scene)
    {
        if (Enabled && DrawSkeleton)
        {
            boneVisualizers.ForEach(a => a.Consume(scene));
        }
    }
}
