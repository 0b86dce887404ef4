using System.IO;

/// <summary>
/// Exposes a stored payload through the source and data-probe interfaces; every member forwards to
/// the invoker with this instance as its first argument.
/// </summary>
internal sealed class PayloadProxy : IDataProbe, ISource
{
	private readonly IProjectStorage storage;
	private readonly byte[] payload;

	public PayloadProxy(IProjectStorage storage, byte[] payload)
	{
		this.storage = storage;
		this.payload = payload;
	}

	string ISource.Name
	{
		get
		{
			object[] args = { this };
			return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "'=G9XYd(M0", args);
		}
	}

	int ISource.GetIndex()
	{
		object[] args = { this };
		return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "oX2-:Yd(Lt", args);
	}

	string ISource.GetDescription()
	{
		object[] args = { this };
		return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "k-_Y,Yd(Ll", args);
	}

	AssetDescriptor ISource.GetResult()
	{
		object[] args = { this };
		return (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "CULU[Yd(Lc", args);
	}

	bool ISource.HasValue()
	{
		object[] args = { this };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "Ej`?bYd(Le", args);
	}

	/// <summary>
	/// The invoker fills the out value into the last slot of the argument array; it is copied back
	/// in finally so the out parameter is assigned even when Invoke throws.
	/// </summary>
	bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
	{
		object[] args = { this, options, null };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.Invoke(stream, "5IIr/Yd(LQ", args);
		}
		finally
		{
			// The slot starts as null, so if the invoker never sets it the version is null; a
			// value of another type makes the cast throw from the finally block.
			version = (SemanticVersion)args[2];
		}
	}

	bool IDataProbe.TryVerify(ExportOptions options, out bool result)
	{
		// The out slot is seeded with false so the unboxing cast in finally succeeds when the
		// invoker leaves it unchanged.
		object[] args = { this, options, false };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.Invoke(stream, "TXD5;Yd(LX", args);
		}
		finally
		{
			result = (bool)args[2];
		}
	}

	bool IDataProbe.TryAccept(PlaybackTiming timing)
	{
		object[] args = { this, timing };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "2mp*'Yd(Jm", args);
	}

	bool IDataProbe.TryGetState(out bool flag)
	{
		// Same pattern with the out slot at index one, seeded with false for the same reason.
		object[] args = { this, false };
		ScriptEngine engine = ResourceLoader.GetInvoker();
		Stream stream = ResourceLoader.GetResourceStream();
		try
		{
			return (bool)engine.Invoke(stream, ">ICoKYd(Jj", args);
		}
		finally
		{
			flag = (bool)args[1];
		}
	}

	/// <summary>
	/// A null index is passed through to the invoker as null.
	/// </summary>
	bool IDataProbe.HasIndex(int? index)
	{
		object[] args = { this, index };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "ppIQ>Yd(Jt", args);
	}

	bool IDataProbe.IsOpen()
	{
		object[] args = { this };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "OL;O+Yd(LN", args);
	}

	byte[] IDataProbe.GetPayload()
	{
		object[] args = { this };
		return (byte[])ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "rO')CYd(JW", args);
	}

	public int GetCount()
	{
		object[] args = { this };
		return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "n?o^6Yd(L_", args);
	}

	public AssetCategory GetInfo()
	{
		object[] args = { this };
		return (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "VmWtBYd(J_", args);
	}
}
