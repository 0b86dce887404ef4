using System.Collections.Generic;
using SharpDX;

/// <summary>
/// Renderer of a character's Gaussian body model (the levels built by GaussianModelFactory), posed
/// by the character's bone matrices. Plain stand-in: it keeps the model, the levels chosen for
/// display and the pose it is given, and draws nothing.
/// </summary>
public sealed class GaussianModel : RenderableBase
{
    private ExpansionLevels levels;

    private readonly HashSet<int> visibleLevels = new HashSet<int>();

    private Matrix[] boneMatrices;

    private Vector3[] initialBonePositions;

    private float pointSize = 1f;

    public bool HideGaussianObjectsBasedOnNormals;

    public ExpansionLevels GetExpansionLevels()
    {
        return levels;
    }

    public void SetModel(ExpansionLevels model)
    {
        levels = model;
    }

    public HashSet<int> GetVisibleLevels()
    {
        return visibleLevels;
    }

    public void SetPointSize(float value)
    {
        pointSize = value;
    }

    /// <summary>
    /// The array is kept, not copied: the character visualizer refills it in place every frame.
    /// </summary>
    public void SetBoneMatrices(Matrix[] matrices)
    {
        boneMatrices = matrices;
    }

    public void SetInitialBonePositions(Vector3[] positions)
    {
        initialBonePositions = positions;
    }

    public override void Render(Scene2 scene)
    {
    }

    public override void Prepare(Scene2 scene)
    {
    }
}
