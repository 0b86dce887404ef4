/*
 * Wraps a WPF window as a document source whose behavior is almost entirely delegated to an
 * invoker from ResourceLoader. Each member packs the instance followed by its arguments into an
 * object array, passes it with a string key to Invoke when a result is needed or Execute when not,
 * and casts the result to the declared type. Out values come back through slots of that same
 * array. The nested classes hold state for callbacks: one raises ItemsChanged with the host as
 * sender, the other sends the current selection to the message view model.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

internal sealed class WindowHost : IDocumentSource
{
	private readonly Window window;

	private readonly WindowHostBridge bridge;

	private IDataProbe currentProbe;

	private Version version;

	/// <summary>
	/// ItemsChanged is a public delegate field rather than an event, so any holder can assign or
	/// invoke it directly.
	/// </summary>
	public EventHandler<PayloadEventArgs> ItemsChanged;

	private readonly DynamicInvoker invoker = new DynamicInvoker();

	private readonly MessageViewModel messages = new MessageViewModel();

	public WindowHost(Window window)
	{
		// A null window throws before the bridge is created.
		this.window = window ?? throw new ArgumentNullException(ResourceStrings4.GetString(-194516686));
		bridge = new WindowHostBridge(window, 5287);
	}

	public bool IsUpdateRequired(Version requiredVersion, Uri address)
	{
		object[] array = new object[3] { this, requiredVersion, address };
		// The result is unboxed to bool, so the invoker must return a boxed bool; a null or other
		// type throws at the cast.
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "XgGOGYd(Lf", array);
	}

	private void Update()
	{
		object[] array = new object[1] { this };
		// Execute is used where no result is read back.
		ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "fX/)rYd(LQ", array);
	}

	private void Update(IDataProbe probe)
	{
		object[] array = new object[2] { this, probe };
		ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "n[,a6Yd(JX", array);
	}

	public IDataProbe GetSelection()
	{
		object[] array = new object[1] { this };
		return (IDataProbe)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "/@;jpYd(J^", array);
	}

	private IDataProbe FindSelection()
	{
		object[] array = new object[1] { this };
		return (IDataProbe)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ">I:iJYd(JF", array);
	}

	public bool IsConnected()
	{
		object[] array = new object[1] { this };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "FL8KcYd(JU", array);
	}

	public void SetActive(bool active)
	{
		object[] array = new object[2] { this, active };
		ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "l*[t/Yd(LK", array);
	}

	public string Name
	{
		get
		{
			object[] array = new object[1] { this };
			return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "4LMW,Yd(L6", array);
		}
	}

	[SpecialName]
	public bool IsLoaded()
	{
		object[] array = new object[1] { this };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ")76i]Yd(J7", array);
	}

	[SpecialName]
	public DynamicInvoker GetDocumentStore()
	{
		object[] array = new object[1] { this };
		// The returned object is cast, so a wrong type throws InvalidCastException here.
		return (DynamicInvoker)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "^pUV[Yd(L\"", array);
	}

	[SpecialName]
	public ISource GetResourceOwner()
	{
		object[] array = new object[1] { this };
		return (ISource)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "1psd$Yd(L*", array);
	}

	public DocumentLoader GetLoader()
	{
		object[] array = new object[1] { this };
		return (DocumentLoader)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "/@DpqYd(Ke", array);
	}

	public bool HasEntry(string key)
	{
		object[] array = new object[2] { this, key };
		return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "Cpg^\\Yd(Ko", array);
	}

	public bool TryGetEntry(string key, out string value, out ScanCode scanCode)
	{
		// Slots 2 and 3 are placeholders that receive the out values.
		object[] array = new object[4] { this, key, null, default(ScanCode) };
		try
		{
			return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "IC6MmYd(M-", array);
		}
		finally
		{
			// Reading the out values in finally assigns them even when the invocation throws.
			value = (string)array[2];
			// Unboxing slot 3 needs a boxed ScanCode there; a null would throw.
			scanCode = (ScanCode)array[3];
		}
	}

	public void Flush()
	{
		object[] array = new object[1] { this };
		ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "bd=gfYd(Jg", array);
	}

	[SpecialName]
	public MessageViewModel GetSaver()
	{
		object[] array = new object[1] { this };
		return (MessageViewModel)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "`3m%_Yd(M3", array);
	}

	private sealed class EventRaiser
	{
		public PayloadEventArgs args;

		public ActionClosure owner;

		internal void RaiseItemsChanged()
		{
			// The handler is called with the stored host as sender and the stored arguments.
			owner.handler(owner.host, args);
		}
	}

	private sealed class ActionClosure
	{
		public EventHandler<PayloadEventArgs> handler;

		public WindowHost host;

		public IDataProbe selection;

		internal void ApplySelection()
		{
			// Sends the captured selection through the host's message view model.
			host.messages.SendMessage(selection);
		}
	}
}
