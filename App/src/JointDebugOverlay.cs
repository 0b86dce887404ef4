/// <summary>
/// Draws three translucent shapes for the fitted axes of a joint; hidden by default.
/// </summary>
public sealed class JointDebugOverlay : RenderableBase {
    private ModelNode adui;
    private ModelNode aduj;
    private ModelNode aduk;
    private bool adul;
    public JointDebugOverlay() => SetVisible(false);
    public override void ApplyDefaults(Scene2 a) {
        base.ApplyDefaults(a);
        adui = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, a);
        adui.Tint = SharpDX.Color.Yellow;
        adui.SetOpacity(0.25f);
        aduj = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, a);
        aduj.Tint = SharpDX.Color.Aquamarine;
        aduj.SetOpacity(0.25f);
        aduk = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, a);
        aduk.Tint = SharpDX.Color.Aquamarine;
        aduk.SetOpacity(0.25f);
    }
    /// <summary>
    /// Magenta tints mark an adjusted joint; otherwise yellow marks the first fit and aquamarine
    /// the other two.
    /// </summary>
    public void SetJointPositions(PrincipalAxes.AxisFit x, PrincipalAxes.AxisFit y, PrincipalAxes.AxisFit z, bool isAdjested) {
        adui.SetWorldMatrix(BuildJointMatrix(x));
        aduj.SetWorldMatrix(BuildJointMatrix(y));
        aduk.SetWorldMatrix(BuildJointMatrix(z));
        if (isAdjested) {
            adui.Tint = SharpDX.Color.DarkMagenta;
            aduj.Tint = SharpDX.Color.Magenta;
            aduk.Tint = SharpDX.Color.Magenta;
        } else {
            adui.Tint = SharpDX.Color.Yellow;
            aduj.Tint = SharpDX.Color.Aquamarine;
            aduk.Tint = SharpDX.Color.Aquamarine;
        }
    }
    /// <summary>
    /// Scales by three times each fitted length, turns the X axis onto Axis1, then rolls about
    /// Axis1 until Y meets Axis2, and finally moves to the centroid.
    /// </summary>
    public SharpDX.Matrix BuildJointMatrix(PrincipalAxes.AxisFit a) {
        var scaling = SharpDX.Matrix.Scaling((float)a.Length1 * 3, (float)a.Length2 * 3, (float)a.Length3 * 3);
        var rot1 = VectorAngles.RotationMatrixBetween(SharpDX.Vector3.UnitX, ToVector3(a.Axis1));
        var angle = VectorAngles.SignedAngleAroundAxis(SharpDX.Vector3.UnitY, ToVector3(a.Axis2), ToVector3(a.Axis1));
        var rot2 = SharpDX.Matrix.RotationAxis(ToVector3(a.Axis1), angle);
        var ret = scaling * rot1 * rot2 * SharpDX.Matrix.Translation(ToVector3(a.Centroid));
        return ret;
    }
    /// <summary>
    /// An identity matrix means "not set": Prepare skips any shape still at identity.
    /// </summary>
    public void ResetTransforms() {
        adui.SetWorldMatrix(SharpDX.Matrix.Identity);
        aduj.SetWorldMatrix(SharpDX.Matrix.Identity);
        aduk.SetWorldMatrix(SharpDX.Matrix.Identity);
    }
    private SharpDX.Vector3 ToVector3(zalleLixMath.Vector3d a) => new SharpDX.Vector3((float)a.X, (float)a.Y, (float)a.Z);
    private SharpDX.Vector3 ToVector3(SharpDX.Vector4 a) => new SharpDX.Vector3((float)a.X, (float)a.Y, (float)a.Z);
    public override void Render(Scene2 a) {
    }
    public override void Prepare(Scene2 a) {
        if (!IsVisible())
            return;
        if (adui.GetWorldMatrix() != SharpDX.Matrix.Identity)
            adui.Prepare(a);
        if (aduj.GetWorldMatrix() != SharpDX.Matrix.Identity)
            aduj.Prepare(a);
        if (aduk.GetWorldMatrix() != SharpDX.Matrix.Identity)
            aduk.Prepare(a);
    }
    public bool IsVisible() => adul;
    public void SetVisible(bool a) => adul = a;
}
