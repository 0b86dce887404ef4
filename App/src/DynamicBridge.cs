/// <summary>
/// Exposes a project storage and an index through IInputDevice and ISource. The constructor only
/// stores those two values. Every member, GetInfo included, passes the same call shape to
/// ResourceLoader.GetInvoker().ejl: the resource stream, a fixed string key, and an argument array
/// whose first element is this instance. The three key queries add the PlaybackTiming as a second
/// element. Each result comes back as object and is cast to the member's return type.
/// </summary>
internal sealed class DynamicBridge : IInputDevice, ISource
{
    /// <summary>
    /// The index.
    /// </summary>
    private readonly int index_field;

    /// <summary>
    /// The project storage.
    /// </summary>
    private readonly IProjectStorage storage_field;

    /// <summary>
    /// Initializes a new instance of the <see cref="DynamicBridge"/> class.
    /// </summary>
    /// <param name="budStorage">
    /// The project storage.
    /// </param>
    /// <param name="budIndex">
    /// The index.
    /// </param>
    public DynamicBridge(IProjectStorage budStorage, int budIndex)
    {
        // Both fields are readonly and are set only here. No member of this class reads them
        // directly; they reach the forwarded calls only through the instance placed in each
        // argument array.
        this.storage_field = budStorage;
        this.index_field = budIndex;
    }

    string ISource.Name
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "'t:W\\Yd(LF", new object[] { this });
        }
    }

    int ISource.GetIndex()
    {
        // The cast unboxes the returned object, so a null result or a value that is not an int
        // throws at run time. The same applies to the bool members below.
        return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "l*n+1Yd(LH", new object[] { this });
    }

    string ISource.GetDescription()
    {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "`OE:bYd(LD", new object[] { this });
    }

    AssetDescriptor ISource.GetResult()
    {
        return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "MRU%'Yd(L,", new object[] { this });
    }

    bool ISource.HasValue()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "9t.R?Yd(L,", new object[] { this });
    }

    bool IInputDevice.WasKeyPressed(PlaybackTiming budTiming)
    {
        // The timing sits after this instance in the argument array, the same layout that IsKeyUp
        // and IsKeyDown use.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "fsJ2sYd(K<", new object[] { this, budTiming });
    }

    bool IInputDevice.IsKeyUp(PlaybackTiming budTiming)
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "^U1GYYd(K#", new object[] { this, budTiming });
    }

    bool IInputDevice.IsKeyDown(PlaybackTiming budTiming)
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "o!Gj7Yd(K!", new object[] { this, budTiming });
    }

    bool IInputDevice.IsConnected()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), ")RQr^Yd(K4", new object[] { this });
    }

    bool IInputDevice.IsAvailable()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "1:4L!Yd(K2", new object[] { this });
    }

    string IInputDevice.GetDeviceName()
    {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "41DZ-Yd(LJ", new object[] { this });
    }

    /// <summary>
    /// This member is public rather than an explicit interface implementation, so it can be called
    /// directly on a DynamicBridge reference.
    /// </summary>
    public AssetCategory GetInfo()
    {
        return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), ".($FlYd(K&", new object[] { this });
    }
}
