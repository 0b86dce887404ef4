/// <summary>
/// Implements ISource and IInputDevice by handing every member call to
/// ResourceLoader.GetInvoker().ejl, together with ResourceLoader.GetResourceStream(), a fixed key
/// string per member and an argument array, then casting whatever comes back. No interface member
/// does any work of its own.
/// </summary>
sealed class DynamicMemberProxy : IInputDevice, ISource {
    readonly IProjectStorage storage;

    public DynamicMemberProxy(IProjectStorage storage) {
        this.storage = storage;
    }

    string ISource.Name {
        // A result of another type makes the cast throw InvalidCastException. A null result throws
        // NullReferenceException in the bool and int members, which unbox it.
        get => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "<400DYd(Ju", new object[] { this });
    }

    int ISource.GetIndex() {
        return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "412N+Yd(Jd", new object[] { this });
    }

    string ISource.GetDescription() {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "HF:2jYd(JX", new object[] { this });
    }

    AssetDescriptor ISource.GetResult() {
        return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "K!i%rYd(JH", new object[] { this });
    }

    bool ISource.HasValue() {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "e$ZWnYd(JM", new object[] { this });
    }

    bool IInputDevice.WasKeyPressed(PlaybackTiming timing) {
        // The three key-state members also pass timing, as the array element after this.
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "c*b!hYd(J:", new object[] { this, timing });
    }

    bool IInputDevice.IsKeyUp(PlaybackTiming timing) {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "Ej`?bYd(JE", new object[] { this, timing });
    }

    bool IInputDevice.IsKeyDown(PlaybackTiming timing) {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "5..i.Yd(KW", new object[] { this, timing });
    }

    bool IInputDevice.IsConnected() {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "9XV=<Yd(JJ", new object[] { this });
    }

    bool IInputDevice.IsAvailable() {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "0t\"I!Yd(JU", new object[] { this });
    }

    string IInputDevice.GetDeviceName() {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), ",IOthYd(J`", new object[] { this });
    }

    public AssetCategory GetInfo() {
        // This is the only public member; the others are explicit interface implementations,
        // reachable only through an ISource or IInputDevice reference.
        return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "f<r&rYd(KB", new object[] { this });
    }
}
