/*
 * Exposes an asset source whose every member, including the title lookup and GetInfo, is answered
 * by a script engine from ResourceLoader. The engine is invoked with the resource stream, a
 * per-member key and this instance, and the result is cast to the member's type.
 */
using System.IO;

internal sealed class ResourceEntry : ITitledSource, ISource
{
	private readonly IProjectStorage _storage;

	public ResourceEntry(IProjectStorage storage)
	{
		_storage = storage;
	}

	/// <summary>
	/// Engine and stream are fetched anew on each call; an unboxing cast at the caller throws if
	/// the engine returns null or another type.
	/// </summary>
	private static object Call(string key, params object[] args)
	{
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		return engine.Invoke(stream, key, args);
	}

	string ISource.Name
	{
		get { return (string)Call("Q*n'0Yd(L\\", this); }
	}

	int ISource.GetIndex()
	{
		return (int)Call("E4*-`Yd(Lh", this);
	}

	string ISource.GetDescription()
	{
		return (string)Call(":URX?Yd(La", this);
	}

	AssetDescriptor ISource.GetResult()
	{
		return (AssetDescriptor)Call("9=;4;Yd(LS", this);
	}

	bool ISource.HasValue()
	{
		return (bool)Call("b-e[eYd(LZ", this);
	}

	bool ITitledSource.TryGetTitle(out string title)
	{
		object[] args = new object[] { this, null };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.Invoke(stream, "\"1>SHYd(Jg", args);
		}
		finally
		{
			// Reading args[1] in finally assigns title even when Invoke throws; it holds whatever
			// the engine put in that slot, otherwise null.
			title = (string)args[1];
		}
	}

	public AssetCategory GetInfo()
	{
		return (AssetCategory)Call("CULU[Yd(Jk", this);
	}
}
