/*
 * Shows where a grounded character is supported. In Prepare it places a flattened disc under each
 * of the two support points, dropped to height zero, and a flattened bar spanning between them,
 * and it skips all of this while the character is off the ground. ApplyDefaults creates the two
 * models and must run before Prepare, which uses them without a null check. ReleaseResources
 * disposes them, and Render stays empty because the work happens when the models are prepared.
 */
using SharpDX;
using evveTix.CharacterAnimation;

public sealed class FootSupportVisualizer : RenderableBase
{
    private Character3D character;
    private ModelNode footModel;
    private ModelNode bridgeModel;

    public FootSupportVisualizer(Character3D character)
    {
        this.character = character;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        // Both models are built from the scene here, so they exist only after the first
        // ApplyDefaults call.
        footModel = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, scene);
        bridgeModel = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey3, scene);
    }

    protected override void ReleaseResources()
    {
        if (footModel != null)
        {
            footModel.Dispose();
        }
        if (bridgeModel != null)
        {
            bridgeModel.Dispose();
        }
        base.ReleaseResources();
    }

    public override void Render(Scene2 scene)
    {
    }

    public override void Prepare(Scene2 scene)
    {
        if (character.IsStandingOnGround())
        {
            var p0 = character.SupportP0;
            var p1 = character.SupportP1;
            var maxHeight = character.MaxAnkleHeight;
            // A support point above MaxAnkleHeight counts as lifted and takes the other point's
            // position; if both are too high, p1 first copies p0 and the second test then leaves
            // both at the original p0.
            if (p1.Y > maxHeight)
            {
                p1 = p0;
            }
            if (p0.Y > maxHeight)
            {
                p0 = p1;
            }
            var ground0 = new Vector3(p0.X, 0, p0.Z);
            var ground1 = new Vector3(p1.X, 0, p1.Z);
            float radius = character.SupportAreaRadius;
            // Spreads the model to twice the support radius in X and Z while squashing Y to 0.01,
            // giving a thin footprint.
            var footScale = Matrix.Scaling(radius * 2, 0.01f, radius * 2);
            footModel.SetOpacity(0.5f);
            footModel.SetWorldMatrix(footScale * Matrix.Translation(ground0));
            footModel.Prepare(scene);
            // One foot model serves both footprints: its world matrix is changed between the two
            // Prepare calls.
            footModel.SetWorldMatrix(footScale * Matrix.Translation(ground1));
            footModel.Prepare(scene);
            var rotation = VectorAngles.RotationMatrixBetween(new Vector3(1, 0, 0), ground0 - ground1);
            // The bridge is stretched along X to the distance between the footprints, turned so X
            // points from ground1 to ground0, and moved to their midpoint.
            bridgeModel.SetWorldMatrix(Matrix.Scaling((ground0 - ground1).Length(), 0.01f, radius * 2) * rotation * Matrix.Translation((ground0 + ground1) / 2));
            bridgeModel.SetOpacity(footModel.GetOpacity());
            bridgeModel.Prepare(scene);
        }
    }
}
