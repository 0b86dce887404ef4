/*
 * Exposes an input device that is also an asset source, answering every member by invoking a
 * script engine from ResourceLoader with the resource stream, a per-member key and this instance.
 * The constructor only records the storage, a character index and a host flag.
 */
using System.IO;

internal sealed class ResourceReader : IInputDevice, ISource
{
	private readonly IProjectStorage _storage;
	
	private readonly int _characterIndex;
	private readonly bool _host;

	public ResourceReader(IProjectStorage storage, int characterIndex, bool host)
	{
		_storage = storage;
		_characterIndex = characterIndex;
		_host = host;
	}

	/// <summary>
	/// Each call fetches the engine and stream again; for bool and int members the caller's cast
	/// throws on a null or mismatched result.
	/// </summary>
	private static object Call(string key, params object[] args)
	{
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		return engine.Invoke(stream, key, args);
	}

	private string GetDisplayText()
	{
		return (string)Call("A@/eSYd(J;", this);
	}

	bool IInputDevice.IsConnected()
	{
		return (bool)Call("k-VS+Yd(J>", this);
	}

	bool IInputDevice.IsAvailable()
	{
		return (bool)Call("la4+0Yd(JE", this);
	}

	string IInputDevice.GetDeviceName()
	{
		return (string)Call("VR3e@Yd(JA", this);
	}

	/// <summary>
	/// Key queries pass the timing after this, so the script receives both the reader and the
	/// playback timing; IsKeyUp and WasKeyPressed do the same.
	/// </summary>
	bool IInputDevice.IsKeyDown(PlaybackTiming timing)
	{
		return (bool)Call("NO6.'Yd(JC", this, timing);
	}

	bool IInputDevice.IsKeyUp(PlaybackTiming timing)
	{
		return (bool)Call("gpFN!Yd(KS", this, timing);
	}

	bool IInputDevice.WasKeyPressed(PlaybackTiming timing)
	{
		return (bool)Call(")mm&_Yd(KQ", this, timing);
	}

	string ISource.Name
	{
		get { return (string)Call("KXA1sYd(J@", this); }
	}

	int ISource.GetIndex()
	{
		return (int)Call("?aR8NYd(KV", this);
	}

	string ISource.GetDescription()
	{
		return (string)Call("jg;J*Yd(J?", this);
	}

	bool ISource.HasValue()
	{
		return (bool)Call("g9e;tYd(JD", this);
	}

	AssetDescriptor ISource.GetResult()
	{
		return (AssetDescriptor)Call("7^TV5Yd(K\\", this);
	}

	public AssetCategory GetInfo()
	{
		return (AssetCategory)Call("]!SoTYd(K_", this);
	}
}
