/// <summary>
/// Device and source members forward to the protected runtime by string key, passing this and any
/// argument. The fields are read only there.
/// </summary>
internal sealed class SceneItem : IInputDevice, ISource
{
    readonly IProjectStorage _storage;

    readonly int _deviceIndex;

    readonly string _name;

    public SceneItem(IProjectStorage controller, int deviceIndex, string humanReadableName)
    {
        _storage = controller;
        _deviceIndex = deviceIndex;
        _name = humanReadableName;
    }

    /// <summary>
    /// Each key string identifies one runtime entry point, so keys must not be changed or shared
    /// between members.
    /// </summary>
    string ISource.Name => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "`jN7aYd(K;", new object[] { this });

    int ISource.GetIndex() => (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Cp^X[Yd(LH", new object[] { this });

    string ISource.GetDescription() => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "!4B8EYd(K&", new object[] { this });

    AssetDescriptor ISource.GetResult() => (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "_6gY[Yd(Kq", new object[] { this });

    bool ISource.HasValue() => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "WO0+CYd(L+", new object[] { this });

    bool IInputDevice.WasKeyPressed(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Bsb=XYd(Lo", new object[] { this, timing });

    bool IInputDevice.IsKeyUp(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "H*k#hYd(M\"", new object[] { this, timing });

    bool IInputDevice.IsKeyDown(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "A$i\\RYd(M$", new object[] { this, timing });

    bool IInputDevice.IsConnected() => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "0!r'rYd(Ko", new object[] { this });

    bool IInputDevice.IsAvailable() => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "7C9M4Yd(M(", new object[] { this });

    string IInputDevice.GetDeviceName() => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "H*k#hYd(LE", new object[] { this });

    public AssetCategory GetInfo() => (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "@C3JPYd(Li", new object[] { this });
}
