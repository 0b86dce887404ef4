/// <summary>
/// Model node that renders a child model at its own world transform
/// </summary>
internal sealed class ChildComponentHost : ModelNode
{
	private ModelNode child;

	/// <summary>
	/// Lighting is off for the host itself; only the child draws visible geometry.
	/// </summary>
	public ChildComponentHost() : base(LookupKeys.ShaderKeys.LookupKey4)
	{
		UseLighting = false;
	}

	public override void ApplyDefaults(Scene2 scene)
	{
		base.ApplyDefaults(scene);
		// The child exists only after ApplyDefaults, so Render before it will fail.
		child = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey5, scene);
	}

	protected override void ReleaseResources()
	{
		if (child != null)
		{
			// The child is disposed before the base releases its own resources.
			child.Dispose();
		}
		base.ReleaseResources();
	}

	public override void Render(Scene2 scene)
	{
		// The world matrix is copied each frame so the child follows the host.
		child.SetWorldMatrix(GetWorldMatrix());
		// Picking registers the host, so clicks on the child select the host.
		child.Render(scene, scene.RegisterPickable(this));
	}
}
