using System.IO;

/// <summary>
/// A data item whose members run in the protected runtime, except HasValue, which is always true.
/// </summary>
internal sealed class BinaryItem : IDataProbe, ISource
{
    readonly IProjectStorage _storage;
    readonly int _index;
    readonly byte[] _data;
    readonly string _name;

    public BinaryItem(IProjectStorage storage, int index, byte[] data, string name)
    {
        _storage = storage;
        _index = index;
        _data = data;
        _name = name;
    }
    string ISource.Name => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "'t:W\\Yd(M2", new object[] { this });

    int ISource.GetIndex() => (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "+1J\\fYd(M1", new object[] { this });

    string ISource.GetDescription() => (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "OLM[-Yd(M1", new object[] { this });

    AssetDescriptor ISource.GetResult() => (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "hm^&'Yd(M0", new object[] { this });

    bool ISource.HasValue() => true;

    /// <summary>
    /// The runtime writes the out value into args[2]. Copying it back in finally assigns the out
    /// parameter even when the call throws.
    /// </summary>
    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
    {
        object[] args = new object[3];
        args[0] = this;
        args[1] = options;
        // The default value is placed first so the cast in finally has a value if the runtime
        // never writes this slot.
        args[2] = default(SemanticVersion);
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.ejl(stream, "U:%G=Yd(LF", args);
        }
        finally
        {
            version = (SemanticVersion)args[2];
        }
    }

    bool IDataProbe.TryVerify(ExportOptions options, out bool verified)
    {
        object[] args = new object[3];
        args[0] = this;
        args[1] = options;
        // Seeded with false, so the unboxing cast to bool in finally cannot fail on a null slot.
        args[2] = false;
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.ejl(stream, "O0uF*Yd(L2", args);
        }
        finally
        {
            verified = (bool)args[2];
        }
    }

    bool IDataProbe.TryAccept(PlaybackTiming timing) => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "5de&0Yd(Kq", new object[] { this, timing });

    bool IDataProbe.TryGetState(out bool result)
    {
        object[] args = new object[2];
        args[0] = this;
        // The out result travels in args[1] and is read back after the call, whether or not it
        // succeeds.
        args[1] = false;
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.ejl(stream, "0=A6tYd(L$", args);
        }
        finally
        {
            result = (bool)args[1];
        }
    }

    bool IDataProbe.HasIndex(int? index) => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "0t\"I!Yd(Kg", new object[] { this, index });

    bool IDataProbe.IsOpen() => (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "B=G=YYd(M0", new object[] { this });

    byte[] IDataProbe.GetPayload() => (byte[])ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "TXD5;Yd(Kp", new object[] { this });

    public int GetCount() => (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "YICsLYd(M0", new object[] { this });

    public AssetCategory GetInfo() => (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "d^?NmYd(M)", new object[] { this });
}
