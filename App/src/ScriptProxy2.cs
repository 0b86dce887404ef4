/// <summary>
/// Every member forwards to ResourceLoader's invoker with a fixed string key, passing this and any
/// key argument, and casts the returned object.
/// </summary>
internal sealed class ScriptProxy2 : IInputDevice, ISource
{
    /// <summary>
    /// Set only by the constructor and never reassigned.
    /// </summary>
    private readonly IProjectStorage storage;

    /// <summary>
    /// The argument is stored as given, with no null check, so a null storage is accepted here.
    /// </summary>
    public ScriptProxy2(IProjectStorage storage)
    {
        this.storage = storage;
    }

    /// <summary>
    /// The invoker and resource stream are fetched again on every call, so no lookup result is
    /// cached between members.
    /// </summary>
    bool IInputDevice.IsConnected()
    {
        // The cast throws if the invoker returns null or another type.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "MmTq%Yd(K^", new object[] { this });
    }

    bool IInputDevice.IsAvailable()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "PdIm.Yd(KD", new object[] { this });
    }

    string IInputDevice.GetDeviceName()
    {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "4LDQ+Yd(KG", new object[] { this });
    }

    /// <summary>
    /// The proxy comes first and the key second in the argument array, the same order used by
    /// IsKeyUp and WasKeyPressed.
    /// </summary>
    bool IInputDevice.IsKeyDown(PlaybackTiming key)
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "V6m\\?Yd(K4", new object[] { this, key });
    }

    bool IInputDevice.IsKeyUp(PlaybackTiming key)
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Bsb=XYd(K3", new object[] { this, key });
    }

    bool IInputDevice.WasKeyPressed(PlaybackTiming key)
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "\"gk_IYd(K5", new object[] { this, key });
    }

    string ISource.Name
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "4LDQ+Yd(KF", new object[] { this });
        }
    }

    /// <summary>
    /// The returned object must be a boxed int; unboxing a boxed long or other numeric type throws
    /// InvalidCastException.
    /// </summary>
    int ISource.GetIndex()
    {
        return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "/$uaoYd(K$", new object[] { this });
    }

    string ISource.GetDescription()
    {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "m'O41Yd(KK", new object[] { this });
    }

    bool ISource.HasValue()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "r3WoAYd(KH", new object[] { this });
    }

    /// <summary>
    /// A null result casts to a null AssetDescriptor if that type is a reference type; a result of
    /// another type makes the cast throw.
    /// </summary>
    AssetDescriptor ISource.GetResult()
    {
        return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "C:(FYYd(K\"", new object[] { this });
    }

    /// <summary>
    /// Unlike the members above, this one is public rather than an explicit interface member, so it
    /// can be called on the class directly.
    /// </summary>
    public AssetCategory GetInfo()
    {
        return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "pp@K=Yd(K&", new object[] { this });
    }
}
