/// <summary>
/// Transform gizmo sized 1.2 with thickness 0.7, and Create also applies the scene's defaults.
/// </summary>
internal sealed class BoneGizmo2 : TransformGizmo
{
	protected BoneGizmo2(Scene2 scene) : base(scene)
	{
		SetSize(1.2f);
		SetThickness(0.7f);
	}
	public static BoneGizmo2 Create(Scene2 scene)
	{
		BoneGizmo2 gizmo = new BoneGizmo2(scene);
		gizmo.ApplyDefaults(scene);
		return gizmo;
	}
}
