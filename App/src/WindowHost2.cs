/*
 * Implements IDocumentSource, and adds item selection, busy state, a compatibility check and a
 * trial banner, by forwarding each member to the invoker from ResourceLoader.GetInvoker with
 * ResourceLoader.GetResourceStream, a key string and an argument array whose first element is
 * always this host. Members that return a value go through ejl and cast its object result to the
 * declared type; void members go through een. Construction must succeed first: it rejects a null
 * window or Guid delegate and builds the bridge the instance keeps.
 */
using System;

internal sealed class WindowHost2 : IDocumentSource
{
    private readonly System.Windows.Window ownerWindow;
    private readonly Func<Guid> projectGuid;
    private readonly WindowHostBridge bridge;
    private IInputDevice activeItem;
    private Version checkedVersion;
    /// <summary>
    /// A public delegate field rather than an event, so any holder can replace or clear its
    /// handlers outright.
    /// </summary>
    public EventHandler<CharacterEventArgs> ItemSelected;
    private readonly DynamicInvoker documentStore = new DynamicInvoker();
    private readonly MessageViewModel messageViewModel = new MessageViewModel();
    private readonly TrialBannerViewModel trialBanner = new TrialBannerViewModel();

    public WindowHost2(System.Windows.Window parent, Func<Guid> projectGuid)
    {
        // A null window throws before projectGuid is checked; either null aborts construction.
        this.ownerWindow = (parent ?? throw new ArgumentNullException(ResourceStrings4.GetString(-194521494)));
        this.projectGuid = (projectGuid ?? throw new ArgumentNullException(ResourceStrings4.GetString(-194521499)));
        this.bridge = new WindowHostBridge(parent, 57419);
    }

    public bool CheckCompatibility(Version currentVersion, Uri assetRepo)
    {
        // The object result is unboxed to bool, so any other value from the invoker makes this
        // cast throw.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this,
            currentVersion,
            assetRepo
        });
    }

    private void SelectItem()
    {
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "-FC4jYd(M!", new object[]
        {
            this
        });
    }

    /// <summary>
    /// This overload adds the entry after this in the argument array; the parameterless one passes
    /// only this.
    /// </summary>
    private void SelectItem(IInputDevice entry)
    {
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), ".C?OmYd(LL", new object[]
        {
            this,
            entry
        });
    }

    public IInputDevice GetActiveItem()
    {
        return (IInputDevice)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    private IInputDevice FindDefaultItem()
    {
        return (IInputDevice)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public bool IsReady()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public void SetBusy(bool value)
    {
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "I^HPmYd(JN", new object[]
        {
            this,
            value
        });
    }

    public string Name
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
            {
                this
            });
        }
    }

    public bool IsLoaded()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public DynamicInvoker GetDocumentStore()
    {
        return (DynamicInvoker)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public ISource GetResourceOwner()
    {
        return (ISource)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public DocumentLoader GetLoader()
    {
        return (DocumentLoader)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public bool HasEntry(string extension)
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this,
            extension
        });
    }

    public bool TryGetEntry(string path, out string error, out ScanCode level)
    {
        // Slots 2 and 3 stand for the out parameters: they start as null and the default ScanCode,
        // and the invoker may replace them in the array.
        object[] args = new object[]
        {
            this,
            path,
            null,
            default(ScanCode)
        };
        try
        {
            return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Y-bXHYd(J9", args);
        }
        finally
        {
            // Reading back in finally assigns error and level from the array whether the call
            // returns or throws; a slot the invoker leaves alone yields a null error or the
            // default ScanCode.
            error = (string)args[2];
            level = (ScanCode)args[3];
        }
    }

    public void Flush()
    {
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "270g$Yd(Lb", new object[]
        {
            this
        });
    }

    public MessageViewModel GetSaver()
    {
        return (MessageViewModel)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }

    public TrialBannerViewModel GetViewer()
    {
        return (TrialBannerViewModel)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "", new object[]
        {
            this
        });
    }
}
