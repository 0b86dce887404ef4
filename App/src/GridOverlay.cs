/*
 * Draws a flat reference grid by reusing two model nodes many times per frame. ApplyDefaults
 * creates the nodes, which must happen before Prepare. Each Prepare places a node's world matrix
 * once for each line and then prepares it. Render does nothing, and ReleaseResources disposes
 * whichever nodes exist.
 */
using SharpDX;

public sealed class GridOverlay : RenderableBase
{
    private ModelNode GridXY, GridTop;
    /// <summary>
    /// Raises the grid by 0.025 along Y.
    /// </summary>
    public bool Elevated;
    public bool Enabled = true;

    public override void ApplyDefaults(Scene2 context)
    {
        base.ApplyDefaults(context);
        GridXY = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey3, context);
        GridXY.UseLighting = false;

        GridTop = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey2, context);
        GridTop.UseLighting = false;
    }

    protected override void ReleaseResources()
    {
        if (GridXY != null)
            GridXY.Dispose();

        if (GridTop != null)
            GridTop.Dispose();

        base.ReleaseResources();
    }

    public override void Render(Scene2 context)
    {
    }

    public override void Prepare(Scene2 context)
    {
        // When disabled, nothing is prepared, so the grid does not show.
        if (Enabled)
        {
            // The tint and opacity are copied every frame, so changes take effect on the next
            // Prepare.
            GridXY.Tint = Tint;
            GridXY.SetOpacity(GetOpacity());
            GridTop.Tint = Tint;
            GridTop.SetOpacity(GetOpacity());

            Matrix commonTransform = GetWorldMatrix();
            if (Elevated)
                commonTransform.TranslationVector += new Vector3(0, 0.025f, 0);

            // Crossing horizontal and vertical lines for the grid.
            const float gridScaleX = 20.0f, gridScaleY = 20.0f;
            float rescalingRotation;
            // Each line is the model scaled to 20 units along X with a 0.005 cross-section, then
            // rotated 45° about X.
            Matrix gridItemTransform = Matrix.Scaling(gridScaleX, 0.005f, 0.005f) * Matrix.RotationX(MathUtil.DegreesToRadians(45));
            Matrix crossingGridItemTransform = Matrix.Identity;
            // The loop runs from -10 to 10 in steps of 1, giving 21 lines spaced along Z. The step
            // is exactly representable, so the end value is reached.
            for (rescalingRotation = -gridScaleY / 2; rescalingRotation <= gridScaleY / 2; rescalingRotation += 1)
            {
                crossingGridItemTransform.TranslationVector = new Vector3(0, 0, rescalingRotation);
                GridXY.SetWorldMatrix(gridItemTransform * crossingGridItemTransform * commonTransform);
                GridXY.Prepare(context);
            }

            // Uses the same pattern stretched along Z, with 21 lines spaced along X.
            gridItemTransform = Matrix.Scaling(0.005f, 0.005f, gridScaleY) * Matrix.RotationZ(MathUtil.DegreesToRadians(45));
            for (rescalingRotation = -gridScaleX / 2; rescalingRotation <= gridScaleX / 2; rescalingRotation += 1)
            {
                crossingGridItemTransform.TranslationVector = new Vector3(rescalingRotation, 0, 0);
                GridXY.SetWorldMatrix(gridItemTransform * crossingGridItemTransform * commonTransform);
                GridXY.Prepare(context);
            }

            const float YLayerSize = 20;
            // Two thicker lines with a 0.01 cross-section and 20 units long. The final scaling
            // stretches the first along X and the second along Z.
            GridTop.SetWorldMatrix(Matrix.RotationZ(MathUtil.DegreesToRadians(-90)) * Matrix.Scaling(YLayerSize, 0.01f, 0.01f) * commonTransform);
            GridTop.Prepare(context);
            GridTop.SetWorldMatrix(Matrix.RotationX(MathUtil.DegreesToRadians(90)) * Matrix.Scaling(0.01f, 0.01f, YLayerSize) * commonTransform);
            GridTop.Prepare(context);
        }
    }
}
