/// <summary>
/// Implements both interfaces by forwarding every member except the constructor to the invoker's
/// ejl. Each call passes a freshly fetched resource stream, a fixed key string and an argument
/// array whose first element is this instance. Results come back as object and are cast to the
/// member's return type. Out parameters use an extra array slot that the call may fill.
/// </summary>
internal sealed class DynamicInvocationProxy : IDataProbe, ISource
{
	private readonly int entryIndex;

	private readonly byte[] entryData;

	private readonly IProjectStorage projectStorage;

	/// <summary>
	/// Each access repeats the invoker and stream lookup; nothing is cached.
	/// </summary>
	string ISource.Name => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "S@,f7Yd(K3", new object[1] { this });

	int ISource.GetIndex()
	{
		return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "?a[>OYd(K,", new object[1] { this });
	}

	string ISource.GetDescription()
	{
		return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "<OK9EYd(K9", new object[1] { this });
	}

	AssetDescriptor ISource.GetResult()
	{
		return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "&@AmTYd(L-", new object[1] { this });
	}

	bool ISource.HasValue()
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "kHq\\,Yd(Ku", new object[1] { this });
	}

	bool IDataProbe.TryFindEntry(ExportOptions a, out SemanticVersion c)
	{
		object[] array = new object[3] { this, a, null };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		System.IO.Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.ejl(stream, "VcDvNlUMOOnOlF", array);
		}
		finally
		{
			// Read in finally, so the out value is taken from the slot on normal return as well as
			// when the call throws.
			c = (SemanticVersion)array[2];
		}
	}

	bool IDataProbe.TryVerify(ExportOptions a, out bool c)
	{
		// The slot starts as false, so the bool cast still works if the call leaves it unchanged.
		object[] array = new object[3] { this, a, false };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		System.IO.Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.ejl(stream, "VcDvNlUMOOnOlF", array);
		}
		finally
		{
			c = (bool)array[2];
		}
	}

	bool IDataProbe.TryAccept(PlaybackTiming a)
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "KXA1sYd(Lr", new object[2] { this, a });
	}

	bool IDataProbe.TryGetState(out bool a)
	{
		object[] array = new object[2] { this, false };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		System.IO.Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.ejl(stream, "srknMlUMOOnOlF", array);
		}
		finally
		{
			a = (bool)array[1];
		}
	}

	bool IDataProbe.HasIndex(int? a)
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "la4+0Yd(Le", new object[2] { this, a });
	}

	bool IDataProbe.IsOpen()
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "O0l@)Yd(L)", new object[1] { this });
	}

	byte[] IDataProbe.GetPayload()
	{
		return (byte[])ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "S$]W5Yd(LP", new object[1] { this });
	}

	public int GetCount()
	{
		return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "G-n]eYd(LK", new object[1] { this });
	}

	public AssetCategory GetInfo()
	{
		return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "d'U6jYd(Jl", new object[1] { this });
	}

	/// <summary>
	/// The constructor only stores its arguments and nothing here reads them; the invoked code
	/// receives this instance with each call.
	/// </summary>
	public DynamicInvocationProxy(IProjectStorage a, int c, byte[] e)
	{
		projectStorage = a;
		entryIndex = c;
		entryData = e;
	}
}
