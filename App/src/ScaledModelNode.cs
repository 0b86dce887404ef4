/*
 * Extends a transform gizmo with an extra rotation-drag renderer that follows the gizmo's world
 * matrix at a fixed scale and a quarter turn. The renderer shares the gizmo's prepare, render,
 * reset, selection and disposal steps, and instances are built through Create.
 */
using SharpDX;

internal sealed class ScaledModelNode : TransformGizmo
{
	private readonly RotationDragger _renderer;

	private float _scale;

	/// <summary>
	/// The constructor is protected, so Create is the entry point, and ApplyDefaults runs after
	/// construction with the renderer already in place.
	/// </summary>
	protected ScaledModelNode(Scene2 scene) : base(scene)
	{
		_renderer = new RotationDragger(scene);
		SetThickness(1.3f);
		SetScale(0.7f);
	}

	public RotationDragger GetRenderer()
	{
		return _renderer;
	}

	public float GetScale()
	{
		return _scale;
	}

	public void SetScale(float value)
	{
		_scale = value;
	}

	public static ScaledModelNode Create(Scene2 scene)
	{
		ScaledModelNode node = new ScaledModelNode(scene);
		node.ApplyDefaults(scene);
		return node;
	}

	public override void ApplyDefaults(Scene2 scene)
	{
		base.ApplyDefaults(scene);
		GetRenderer().ApplyDefaults(scene);
		ResetHandles();
	}

	protected override void ReleaseResources()
	{
		_renderer.Dispose();
		base.ReleaseResources();
	}

	public override void ResetHandles()
	{
		base.ResetHandles();
		GetRenderer().Tint = YHandle.Tint;
	}

	protected override void UpdateTransform()
	{
		base.UpdateTransform();
		// Row-vector order applies the scale first, 0.7 by default, then a quarter turn about Z of
		// 1.5707964 radians, then the gizmo's world matrix.
		GetRenderer().SetWorldMatrix(Matrix.Scaling(GetScale()) * Matrix.RotationZ(1.5707964f) * GetWorldMatrix());
	}

	public override void Prepare(Scene2 scene)
	{
		// When hidden, neither the base gizmo nor the renderer is prepared; Render follows the
		// same rule.
		if (GetVisible())
		{
			base.Prepare(scene);
			GetRenderer().Prepare(scene);
		}
	}

	public override void Render(Scene2 scene)
	{
		if (GetVisible())
		{
			base.Render(scene);
			GetRenderer().Render(scene);
		}
	}

	public override bool TrySelectHandle(RenderableBase handle)
	{
		// Picking the renderer first resets the handle tints, then marks the renderer orange and
		// reports success; any other handle goes to the base selection.
		if (handle == GetRenderer())
		{
			ResetHandles();
			GetRenderer().Tint = ColorPalettes.OrangeAccent;
			return true;
		}
		return base.TrySelectHandle(handle);
	}
}
