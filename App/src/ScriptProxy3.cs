/// <summary>
/// Implements IDataProbe and ISource by forwarding each member to ResourceLoader.GetInvoker().ejl.
/// Each call passes the resource stream, a fixed string key and an argument array whose first
/// element is this instance, then casts the returned object to the member's type. A member with an
/// out parameter puts a starting value in that parameter's array slot and reads the slot back after
/// the call. The constructor only stores the given project storage.
/// </summary>
internal sealed class ScriptProxy3 : IDataProbe, ISource
{
	private readonly IProjectStorage projectStorage;

	public string Name {
		get { return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Mm^\"&Yd(KU", new object[1] { this }); }
	}

	public ScriptProxy3(IProjectStorage storage)
	{
		projectStorage = storage;
	}

	int ISource.GetIndex()
	{
		return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "ppIQ>Yd(KL", new object[1] { this });
	}

	string ISource.GetDescription()
	{
		return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Ts_><Yd(KH", new object[1] { this });
	}

	AssetDescriptor ISource.GetResult()
	{
		return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "ZaI6NYd(K9", new object[1] { this });
	}

	bool ISource.HasValue()
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "ZaI6NYd(K,", new object[1] { this });
	}

	bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
	{
		// The third slot starts as null and is read back into version in the finally block, so
		// version is assigned even when the call throws.
		object[] obj = new object[3] { this, options, null };
		try
		{
			return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "5I@l.Yd(L.", obj);
		}
		finally
		{
			version = (SemanticVersion)obj[2];
		}
	}

	bool IDataProbe.TryVerify(ExportOptions options, out bool verified)
	{
		// The slot starts as false rather than null, so unboxing it in finally does not throw when
		// the call leaves it unchanged.
		object[] obj = new object[3] { this, options, false };
		try
		{
			return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "['[9NYd(L\"", obj);
		}
		finally
		{
			verified = (bool)obj[2];
		}
	}

	bool IDataProbe.TryAccept(PlaybackTiming timing)
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "f!MlpYd(L*", new object[2] { this, timing });
	}

	bool IDataProbe.TryGetState(out bool result)
	{
		// Same pattern as TryVerify, with result held in the second slot.
		object[] obj = new object[2] { this, false };
		try
		{
			return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), ";ma!BYd(Kn", obj);
		}
		finally
		{
			result = (bool)obj[1];
		}
	}

	bool IDataProbe.HasIndex(int? index)
	{
		// The nullable index is boxed into the argument array, so a null index arrives as null.
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "lEn\"/Yd(M.", new object[2] { this, index });
	}

	bool IDataProbe.IsOpen()
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "7C9M4Yd(LD", new object[1] { this });
	}

	byte[] IDataProbe.GetPayload()
	{
		return (byte[])ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "^pLPZYd(Ls", new object[1] { this });
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetCount()
	{
		return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "9XV=<Yd(KM", new object[1] { this });
	}

	[System.Runtime.CompilerServices.SpecialName]
	public AssetCategory GetInfo()
	{
		return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "0=80sYd(Lu", new object[1] { this });
	}
}
