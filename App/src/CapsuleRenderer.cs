/*
 * Draws a capsule as two sphere models at its end points joined by a cylinder model, all placed
 * from the public Capsule value. ApplyDefaults must run before Prepare or Render, because it
 * creates the three model nodes. Both passes recompute the world matrices from Capsule on every
 * call, so changes to it show without further calls. The visibility flag gates only the spheres,
 * and the cylinder is prepared and rendered either way.
 */
using evveTix.CharacterAnimation.Collision;
using SharpDX;

/// <summary>
/// A Drawable Capusulse (two spheres and a cylinder) used as geometry in a scene
/// </summary>
internal sealed class CapsuleRenderer : RenderableBase
{
    private ModelNode sphere0;
    private ModelNode sphere1;
    private ModelNode cylinder;
    public Capsule Capsule;
    private bool visible;

    public CapsuleRenderer()
    {
        // Half opacity by default. Prepare copies this value and Tint onto each part.
        SetOpacity(0.5f);

        SetVisible(true);
    }

    public bool IsVisible()
    {
        return visible;
    }

    public void SetVisible(bool isVisible)
    {
        visible = isVisible;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);

        sphere0 = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, scene);
        sphere1 = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, scene);
        cylinder = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey2, scene);
    }

    protected override void ReleaseResources()
    {
        // The null checks cover disposal before ApplyDefaults has created the parts.
        if (sphere0 != null)
        {
            sphere0.Dispose();
        }
        if (sphere1 != null)
        {
            sphere1.Dispose();
        }
        if (cylinder != null)
        {
            cylinder.Dispose();
        }
        base.ReleaseResources();
    }

    private void UpdateLogic()
    {
        // SharpDX multiplies row vectors, so each product applies from left to right: scale, then
        // move to the end point, then apply the renderer's world transform. A radius of 0.25
        // scales each sphere by 0.5.
        var offset = Matrix.Scaling(Capsule.Radius * 2);

        sphere0.SetWorldMatrix(offset * Matrix.Translation(Capsule.P0) * GetWorldMatrix());
        sphere1.SetWorldMatrix(offset * Matrix.Translation(Capsule.P1) * GetWorldMatrix());
        // The mesh is raised half a unit along Y so that a mesh centred on the origin starts at
        // its base. It is then stretched to the radius and height, turned from +Y onto the capsule
        // direction, and moved to P0.
        cylinder.SetWorldMatrix(Matrix.Translation(new Vector3(0, 0.5f, 0)) *
            Matrix.Scaling(new Vector3(Capsule.Radius, Capsule.Height, Capsule.Radius)) *
            VectorAngles.RotationMatrixBetween(Vector3.UnitY, Capsule.Direction) *
            Matrix.Translation(Capsule.P0) * GetWorldMatrix());
    }

    public override void Render(Scene2 scene)
    {
        // Registering as pickable yields the colour that is passed down to every part.
        Vector4 boundingBoxColor = scene.RegisterPickable(this);
        Render(scene, boundingBoxColor);
    }

    public override void Render(Scene2 scene, Vector4 boundingBoxColor)
    {
        UpdateLogic();
        if (IsVisible())
        {
            sphere0.Render(scene, boundingBoxColor);
            sphere1.Render(scene, boundingBoxColor);
        }
        cylinder.Render(scene, boundingBoxColor);
    }

    public override void Prepare(Scene2 scene)
    {
        UpdateLogic();
        if (IsVisible())
        {
            sphere0.Tint = Tint;
            sphere0.SetOpacity(GetOpacity());
            sphere0.Prepare(scene);

            sphere1.Tint = Tint;
            sphere1.SetOpacity(GetOpacity());
            sphere1.Prepare(scene);
        }
        cylinder.Tint = Tint;
        cylinder.SetOpacity(GetOpacity());
        cylinder.Prepare(scene);
    }
}
