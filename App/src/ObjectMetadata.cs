/// <summary>
/// Holds a major and minor version, a title and a description. They are publicly readable but
/// settable only from derived classes or the same assembly. Title and description start empty
/// rather than null.
/// </summary>
public sealed class ObjectMetadata
{
	private int majorVersion;
	private int minorVersion;
	private string title = string.Empty;
	private string description = string.Empty;
	public int GetMajorVersion()
	{
		return this.majorVersion;
	}
	protected internal void SetMajorVersion(int value)
	{
		this.majorVersion = value;
	}
	public int GetMinorVersion()
	{
		return this.minorVersion;
	}
	protected internal void SetMinorVersion(int value)
	{
		this.minorVersion = value;
	}
	public string GetTitle()
	{
		return this.title;
	}
	protected internal void SetTitle(string value)
	{
		this.title = value;
	}
	public string GetDescription()
	{
		return this.description;
	}
	protected internal void SetDescription(string value)
	{
		this.description = value;
	}
}
