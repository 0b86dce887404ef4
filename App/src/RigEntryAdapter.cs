/// <summary>
/// Implements the input-device and source interfaces by forwarding every member to the private
/// Dispatch helper. Dispatch takes the invoker that ResourceLoader returns and passes it
/// ResourceLoader's resource stream, a string key and the arguments. Each call passes the adapter
/// itself first, and the three key queries add their timing. The returned object is cast to the
/// member's type, so a result of another type throws at the cast, and a null result throws for the
/// bool and int members.
/// </summary>
internal sealed class RigEntryAdapter : IInputDevice, ISource
{
    private readonly IProjectStorage mStorage;

    public RigEntryAdapter(IProjectStorage storage)
    {
        mStorage = storage;
    }

    private static object Dispatch(string key, params object[] args)
    {
        return ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), key, args);
    }

    bool IInputDevice.IsConnected()
    {
        return (bool)Dispatch("QaF31Yd(K,", this);
    }

    bool IInputDevice.IsAvailable()
    {
        return (bool)Dispatch("]!SoTYd(K)", this);
    }

    string IInputDevice.GetDeviceName()
    {
        return (string)Dispatch("UpmeAYd(L>", this);
    }

    bool IInputDevice.IsKeyDown(PlaybackTiming timing)
    {
        return (bool)Dispatch("\"LkhKYd(L<", this, timing);
    }

    bool IInputDevice.IsKeyUp(PlaybackTiming timing)
    {
        return (bool)Dispatch("@CN\\SYd(LC", this, timing);
    }

    bool IInputDevice.WasKeyPressed(PlaybackTiming timing)
    {
        return (bool)Dispatch("NjlI+Yd(LA", this, timing);
    }

    string ISource.Name
    {
        get
        {
            return (string)Dispatch("5e\"22Yd(L>", this);
        }
    }

    int ISource.GetIndex()
    {
        return (int)Dispatch("34H?*Yd(L@", this);
    }

    string ISource.GetDescription()
    {
        return (string)Dispatch("I(-PnYd(L=", this);
    }

    bool ISource.HasValue()
    {
        return (bool)Dispatch("*jiAbYd(K/", this);
    }

    AssetDescriptor ISource.GetResult()
    {
        return (AssetDescriptor)Dispatch("+h+nhYd(LG", this);
    }

    public AssetCategory GetInfo()
    {
        return (AssetCategory)Dispatch("jgV\\-Yd(LF", this);
    }
}
