/*
 * Presents a project storage entry as an ISource and ITitledSource by forwarding every member to
 * the storage, passing itself where the storage needs the caller.
 */
using System.Runtime.CompilerServices;

internal sealed class ScriptProxy : ITitledSource, ISource
{
	public ScriptProxy(IProjectStorage storage, int prefixLength)
	{
		this.storage = storage;
		this.prefixLength = prefixLength;
	}

	string ISource.Name
	{
		get
		{
			// Drops the first prefixLength characters of the name; Substring throws if
			// prefixLength exceeds the name's length.
			return this.storage.Name.Substring(this.prefixLength);
		}
	}

	int ISource.GetIndex()
	{
		return this.storage.__na93db03f14da9c46bf7f9b28();
	}

	string ISource.__n12b0f5556ae4330bbee72eaf()
	{
		return this.storage.__n12b0f5556ae4330bbee72eaf();
	}

	AssetDescriptor ISource.GetResult()
	{
		return this.storage.__nd8c8e76923d01406ac69b16a();
	}

	bool ISource.HasValue()
	{
		return this.storage.__n1d34e0057d34ee00bd70f302();
	}

	bool ITitledSource.TryGetTitle(out string title)
	{
		return this.storage.__n1793504e9982174641a33f24(this, out title);
	}

	[SpecialName]
	public AssetCategory GetInfo()
	{
		return this.storage.__n8bf083aa339d52feb3336b33(this);
	}

	private readonly int prefixLength;

	private readonly IProjectStorage storage;
}
