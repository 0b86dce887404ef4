/*
 * Window-bound document source. Each member apart from the constructor passes a key string, the
 * resource stream from ResourceLoader and an argument array beginning with this to the invoker
 * from ResourceLoader.GetInvoker, then casts what comes back. ejl is used for members that return
 * a value, een for those that return nothing. The constructor only checks its arguments, stores
 * them and builds a WindowHostBridge over the window.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using evveTix.ModelData;
using K4AdotNet.Sensor;
using zalleLixSkeletonModels;

internal sealed class WindowSession : IDocumentSource
{
	private readonly Window window;

	private readonly Func<Guid> sessionIdProvider;

	private readonly WindowHostBridge hostBridge;

	private Version version;

	private readonly DynamicInvoker invoker = new DynamicInvoker();

	public WindowSession(Window a, Func<Guid> c)
	{
		// Both the window and the session id provider are required; each null throws
		// ArgumentNullException with a parameter name from ResourceStrings4.
		if (a == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194521798));
		}
		if (c == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194521803));
		}
		window = a;
		sessionIdProvider = c;
		hostBridge = new WindowHostBridge(a, 295213);
	}

	public bool CheckCompatibility(Version a, Uri c)
	{
		// The result is unboxed to bool, so a null result throws NullReferenceException and any
		// other type throws InvalidCastException.
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "::7O>Yd(K5", new object[] { this, a, c });
	}

	public ITitledSource GetPayload()
	{
		return (ITitledSource)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "l*[t/Yd(K&", new object[] { this });
	}

	private ITitledSource CreatePayload()
	{
		return (ITitledSource)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "V6m\\?Yd(LG", new object[] { this });
	}

	public bool IsReady()
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "270g$Yd(LH", new object[] { this });
	}

	public void SetActive(bool a)
	{
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "@'mAOYd(L$", new object[] { this, a });
	}

	public string Name => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "dBp?kYd(Ko", new object[] { this });

	[SpecialName]
	public bool IsLoaded()
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "M6s_#Yd(Kq", new object[] { this });
	}

	[SpecialName]
	public DynamicInvoker GetDocumentStore()
	{
		return (DynamicInvoker)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "%CERQYd(M(", new object[] { this });
	}

	[SpecialName]
	public ISource GetResourceOwner()
	{
		return (ISource)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "-FC4jYd(Lo", new object[] { this });
	}

	public DocumentLoader GetLoader()
	{
		return (DocumentLoader)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "3OH6(Yd(M\"", new object[] { this });
	}

	public bool HasEntry(string a)
	{
		return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "cEt$hYd(M$", new object[] { this, a });
	}

	public bool TryGetEntry(string a, out string c, out ScanCode e)
	{
		// Slots 2 and 3 hold the out parameters c and e, seeded with null and a default ScanCode.
		object[] array = new object[4] { this, a, null, default(ScanCode) };
		try
		{
			return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", array);
		}
		finally
		{
			// Copied out in finally so both out values are assigned even when the call throws; a
			// slot the call left untouched yields null or the default ScanCode.
			c = (string)array[2];
			e = (ScanCode)array[3];
		}
	}

	public void Flush()
	{
		// een returns nothing, so Flush has no result to cast.
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "#dh%LYd(LZ", new object[] { this });
	}

	[SpecialName]
	public MessageViewModel GetSaver()
	{
		return (MessageViewModel)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "#ILqKYd(Jk", new object[] { this });
	}
}
