using SharpDX;

/// <summary>
/// Marks where the scene light stands with a small unlit sphere; it is drawn only while enabled.
/// </summary>
public sealed class LightIndicator : RenderableBase
{
    private ModelNode sphere;

    private bool enabled;

    public bool IsEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        sphere = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, scene);
        sphere.UseLighting = false;
    }

    protected override void ReleaseResources()
    {
        if (sphere != null)
        {
            sphere.Dispose();
        }
        base.ReleaseResources();
    }

    public override void Render(Scene2 scene)
    {
        if (enabled)
        {
            sphere.Render(scene);
        }
    }

    public override void Prepare(Scene2 scene)
    {
        if (enabled)
        {
            // The sphere mesh is one unit across; the marker is a tenth of that, at the light.
            sphere.SetWorldMatrix(Matrix.Scaling(0.1f) * Matrix.Translation(scene.Light.Position) * GetWorldMatrix());
            sphere.Tint = Tint;
            sphere.SetOpacity(GetOpacity());
            sphere.Prepare(scene);
        }
    }
}
