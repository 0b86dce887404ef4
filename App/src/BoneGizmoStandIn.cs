using SharpDX;

/// <summary>
/// Plain stand-in (a renderer: it draws nothing) for the pivot gizmo of the bone drag tool, written
/// from its caller BoneDragTool; the first commit's BoneGizmo files are other
/// versions (RenderContext, GizmoBase). It keeps its world matrix, whether its axes show, the view
/// direction and the visual whose tint marks a drag.
/// </summary>
internal sealed class BoneGizmo : RenderableBase
{
    public bool CommandsToVisualizeAxes;

    public Vector3 Directions;

    public RenderableBase Visual { get; private set; }

    public static BoneGizmo Construct(CharacterViewport scene)
    {
        var gizmo = new BoneGizmo();
        gizmo.Visual = gizmo;
        return gizmo;
    }

    /// <summary>
    /// Ends a drag: the tint set when the drag began goes back to the default.
    /// </summary>
    public void ResetState()
    {
        Visual.Tint = Color.White;
    }

    public override void Render(Scene2 scene)
    {
    }

    public override void Prepare(Scene2 scene)
    {
    }
}
