/// <summary>
/// Base for resource descriptors that carry a name, a scale factor starting at 1 that only
/// subclasses can change, and an Euler order starting at Zyx. Subclasses must implement Initialize.
/// GetHostedView returns null and IsDynamic returns false unless a subclass overrides them.
/// </summary>
internal abstract class ResourceDescriptorBase
{
	private string resourceName;

	private float scaleFactor = 1f;

	private EulerOrder resourceKind = EulerOrder.Zyx;

	public float GetScaleFactor()
	{
		return scaleFactor;
	}

	protected void SetScaleFactor(float value)
	{
		scaleFactor = value;
	}

	public EulerOrder GetResourceKind()
	{
		return resourceKind;
	}

	public void SetResourceKind(EulerOrder value)
	{
		resourceKind = value;
	}

	public string GetResourceName()
	{
		return resourceName;
	}

	public void SetResourceName(string value)
	{
		resourceName = value;
	}

	public virtual IHostedView GetHostedView()
	{
		return null;
	}

	public abstract void Initialize(string name, PlaybackState state);

	public virtual bool IsDynamic()
	{
		return false;
	}
}
