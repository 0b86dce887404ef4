/// <summary>
/// Shows three translucent shapes placed from principal-axis fits of a joint, and the overlay is
/// hidden after construction. ApplyDefaults creates the shapes with default tints, so it must run
/// before SetJointPositions, ResetTransforms or Prepare. SetJointPositions places each shape from
/// its fit and switches all tints to magenta shades when the joint is marked adjusted. Prepare
/// forwards only shapes whose world matrix is not the identity, so ResetTransforms keeps them all
/// from being prepared.
/// </summary>
public sealed class JointDebugOverlay : RenderableBase {
    private ModelNode xShape;
    private ModelNode yShape;
    private ModelNode zShape;
    private bool isVisible;
    public JointDebugOverlay() => SetVisible(false);
    public override void ApplyDefaults(Scene2 a) {
        base.ApplyDefaults(a);
        xShape = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, a);
        xShape.Tint = SharpDX.Color.Yellow;
        xShape.SetOpacity(0.25f);
        yShape = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, a);
        yShape.Tint = SharpDX.Color.Aquamarine;
        yShape.SetOpacity(0.25f);
        zShape = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, a);
        zShape.Tint = SharpDX.Color.Aquamarine;
        zShape.SetOpacity(0.25f);
    }
    /// <summary>
    /// The isAdjested flag picks magenta shades. Otherwise the tints are restored to the yellow and
    /// aquamarine defaults set in ApplyDefaults.
    /// </summary>
    public void SetJointPositions(PrincipalAxes.AxisFit x, PrincipalAxes.AxisFit y, PrincipalAxes.AxisFit z, bool isAdjested) {
        xShape.SetWorldMatrix(BuildJointMatrix(x));
        yShape.SetWorldMatrix(BuildJointMatrix(y));
        zShape.SetWorldMatrix(BuildJointMatrix(z));
        if (isAdjested) {
            xShape.Tint = SharpDX.Color.DarkMagenta;
            yShape.Tint = SharpDX.Color.Magenta;
            zShape.Tint = SharpDX.Color.Magenta;
        } else {
            xShape.Tint = SharpDX.Color.Yellow;
            yShape.Tint = SharpDX.Color.Aquamarine;
            zShape.Tint = SharpDX.Color.Aquamarine;
        }
    }
    /// <summary>
    /// Scales the shape to three times each fitted length, turns the X axis onto Axis1, spins about
    /// Axis1 by the signed angle from Y to Axis2, and moves the result to the centroid. With
    /// SharpDX row vectors the leftmost factor applies first. For example, lengths (1, 0.5, 0.2)
    /// give scales (3, 1.5, 0.6).
    /// </summary>
    public SharpDX.Matrix BuildJointMatrix(PrincipalAxes.AxisFit a) {
        var scaling = SharpDX.Matrix.Scaling((float)a.Length1 * 3, (float)a.Length2 * 3, (float)a.Length3 * 3);
        var rot1 = VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitX, ToVector3(a.Axis1));
        var angle = VectorAngles.SignedAngleAroundAxis(SharpDX.Vector3.UnitY, ToVector3(a.Axis2), ToVector3(a.Axis1));
        var rot2 = SharpDX.Matrix.RotationAxis(ToVector3(a.Axis1), angle);
        return scaling * rot1 * rot2 * SharpDX.Matrix.Translation(ToVector3(a.Centroid));
    }
    public void ResetTransforms() {
        xShape.SetWorldMatrix(SharpDX.Matrix.Identity);
        yShape.SetWorldMatrix(SharpDX.Matrix.Identity);
        zShape.SetWorldMatrix(SharpDX.Matrix.Identity);
    }
    /// <summary>
    /// Narrows double components to float.
    /// </summary>
    private SharpDX.Vector3 ToVector3(zalleLixMath.Vector3d a) => new SharpDX.Vector3((float)a.X, (float)a.Y, (float)a.Z);
    /// <summary>
    /// Drops the W component.
    /// </summary>
    private SharpDX.Vector3 ToVector3(SharpDX.Vector4 a) => new SharpDX.Vector3(a.X, a.Y, a.Z);
    public override void Render(Scene2 a) {
    }
    /// <summary>
    /// Hidden overlays prepare nothing. An identity matrix is treated as "not placed", so a fit
    /// that produces exactly the identity is not shown either.
    /// </summary>
    public override void Prepare(Scene2 a) {
        if (!IsVisible())
            return;
        if (xShape.GetWorldMatrix() != SharpDX.Matrix.Identity)
            xShape.Prepare(a);
        if (yShape.GetWorldMatrix() != SharpDX.Matrix.Identity)
            yShape.Prepare(a);
        if (zShape.GetWorldMatrix() != SharpDX.Matrix.Identity)
            zShape.Prepare(a);
    }
    public bool IsVisible() => isVisible;
    public void SetVisible(bool a) => isVisible = a;
}
