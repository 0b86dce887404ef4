/// <summary>
/// Implements ITitledSource and ISource by sending each member to the invoker that ResourceLoader
/// returns. Each call passes the resource stream, a string key for that member and an argument
/// array whose first element is this instance. The returned object is cast to the member's return
/// type.
/// </summary>
internal sealed class LabelledItem : ITitledSource, ISource
{
	private readonly IProjectStorage storage;

	public LabelledItem(IProjectStorage projectStorage)
	{
		storage = projectStorage;
	}

	string ISource.Name
	{
		get
		{
			object[] obj = new object[1] { this };
			return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "7CBS5Yd(JO", obj);
		}
	}

	int ISource.GetIndex()
	{
		object[] obj = new object[1] { this };
		return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "[^EQQYd(JE", obj);
	}

	string ISource.GetDescription()
	{
		object[] obj = new object[1] { this };
		return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "1:=R\"Yd(J;", obj);
	}

	bool ISource.HasValue()
	{
		object[] obj = new object[1] { this };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "Ej`?bYd(KX", obj);
	}

	AssetDescriptor ISource.GetResult()
	{
		object[] obj = new object[1] { this };
		return (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "k-_Y,Yd(KC", obj);
	}

	public AssetCategory GetInfo()
	{
		object[] obj = new object[1] { this };
		return (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "XgPUHYd(KF", obj);
	}

	bool ITitledSource.TryGetTitle(out string response)
	{
		// The second slot receives the title written back by the invoked call.
		object[] obj = new object[2] { this, null };
		try
		{
			return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "]!\\uUYd(KN", obj);
		}
		finally
		{
			// Reading the slot in finally assigns the out parameter on every path, with null if
			// the call never filled it.
			response = (string)obj[1];
		}
	}
}
