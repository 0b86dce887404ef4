/*
 * Implements ITitledSource and ISource by forwarding every member to an engine from
 * ResourceLoader.GetInvoker. Each call passes the resource stream, a fixed key string and an
 * argument array holding this, then casts the returned object to the member's type. The storage
 * field is only stored.
 */
using System.IO;

internal sealed class ScriptBridge3 : ITitledSource, ISource {
    private readonly IProjectStorage storage;

    public ScriptBridge3(IProjectStorage storage) {
        this.storage = storage;
    }

    string ISource.Name {
        get {
            return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "]X>2WYd(Jn", new object[] { this });
        }
    }

    int ISource.GetIndex() {
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "bI+dfYd(Ja", new object[] { this });
    }

    string ISource.GetDescription() {
        return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "9!u+:Yd(JY", new object[] { this });
    }

    AssetDescriptor ISource.GetResult() {
        return (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "$amFPYd(Je", new object[] { this });
    }

    bool ISource.HasValue() {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "d^?NmYd(JI", new object[] { this });
    }

    /// <summary>
    /// Args has a second slot for the out value, which the finally block reads back into title even
    /// when Invoke throws.
    /// </summary>
    bool ITitledSource.TryGetTitle(out string title) {
        object[] args = new object[] { this, null };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try {
            return (bool)engine.Invoke(stream, "e[;ipYd(JF", args);
        } finally {
            title = (string)args[1];
        }
    }

    public AssetCategory GetInfo() {
        return (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "m'X:2Yd(JJ", new object[] { this });
    }
}
