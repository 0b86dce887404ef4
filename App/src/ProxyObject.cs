using System.IO;

/// <summary>
/// A data source whose members are executed by the script engine
/// </summary>
internal sealed class ProxyObject : IDataProbe, ISource {
    private readonly IProjectStorage storage;
    private readonly byte[] payload;

    public ProxyObject(IProjectStorage storage, byte[] payload) {
        this.storage = storage;
        this.payload = payload;
    }

    string ISource.Name {
        get {
            // Every member forwards to the script engine with this object as the first argument.
            // The member key strings are opaque and must stay exactly as written.
            return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "`O3.`Yd(Jc", new object[] { this });
        }
    }

    int ISource.GetIndex() {
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "HaU;kYd(JM", new object[] { this });
    }

    string ISource.GetDescription() {
        return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ".^c^oYd(JH", new object[] { this });
    }

    AssetDescriptor ISource.GetResult() {
        return (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "\\[AlTYd(JT", new object[] { this });
    }

    bool ISource.HasValue() {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "J[MqqYd(JA", new object[] { this });
    }

    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version) {
        // The last slot receives the out value from the engine. It is read back from the array
        // after the call.
        object[] arguments = new object[] { this, options, null };
        ScriptEngine invoker = ResourceLoader.GetInvoker();
        Stream target = ResourceLoader.GetResourceStream();

        try {
            return (bool)invoker.Invoke(target, "PI7j.Yd(KV", arguments);
        }
        finally {
            // Reading in finally assigns the out parameter even when Invoke throws. A null slot
            // then casts to null.
            version = (SemanticVersion)arguments[2];
        }
    }

    bool IDataProbe.TryVerify(ExportOptions options, out bool verified) {
        // The slot starts as false, so verified stays false unless the engine overwrites it.
        object[] arguments = new object[] { this, options, false };
        ScriptEngine invoker = ResourceLoader.GetInvoker();
        Stream target = ResourceLoader.GetResourceStream();

        try {
            return (bool)invoker.Invoke(target, "#IV\"LYd(KB", arguments);
        }
        finally {
            // Unboxing in finally also runs if the call fails. A slot left null by the engine
            // would throw here and replace the original exception.
            verified = (bool)arguments[2];
        }
    }

    bool IDataProbe.TryAccept(PlaybackTiming timing) {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "#IV\"LYd(KE", new object[] { this, timing });
    }

    bool IDataProbe.TryGetState(out bool state) {
        // The second slot carries the out state. It is read back after the call, as in the other
        // Try methods.
        object[] arguments = new object[] { this, false };
        ScriptEngine invoker = ResourceLoader.GetInvoker();
        Stream target = ResourceLoader.GetResourceStream();

        try {
            return (bool)invoker.Invoke(target, "pU.H=Yd(KM", arguments);
        }
        finally {
            state = (bool)arguments[1];
        }
    }

    bool IDataProbe.HasIndex(int? index) {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "m^9L4Yd(K:", new object[] { this, index });
    }

    bool IDataProbe.IsOpen() {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "3463(Yd(JD", new object[] { this });
    }

    byte[] IDataProbe.GetPayload() {
        return (byte[])ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "-agClYd(K%", new object[] { this });
    }

    public int GetCount() {
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "bdFmgYd(JQ", new object[] { this });
    }

    public AssetCategory GetInfo() {
        return (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "'stEYYd(LD", new object[] { this });
    }
}
