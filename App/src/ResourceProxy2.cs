/// <summary>
/// Implements ISource and IDataProbe by passing every member call to a script engine instead of
/// running the logic here. Each member packs this instance, then its own arguments, into an object
/// array. It hands that array, the stream from ResourceLoader.GetResourceStream and a
/// member-specific string key to Execute on the engine from ResourceLoader.GetInvoker. It then
/// casts the returned object to the member's result type. Members with out parameters reserve a
/// slot in the array, preset to a default, and copy that slot back after the call.
/// </summary>
internal sealed class ResourceProxy2 : IDataProbe, ISource
{
    private readonly IProjectStorage storage;
    private readonly byte[] data;

    /// <summary>
    /// Stores both references as given, with no null checks; the array reference is kept, not
    /// copied.
    /// </summary>
    public ResourceProxy2(IProjectStorage storage, byte[] data)
    {
        this.storage = storage;
        this.data = data;
    }

    string ISource.Name
    {
        get
        {
            object[] arguments = new object[1];
            arguments[0] = this;
            return (string)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "[C!BOYd(J]", arguments);
        }
    }

    int ISource.GetIndex()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (int)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "QF+*0Yd(JO", arguments);
    }

    string ISource.GetDescription()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (string)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "D7$a\\Yd(Je", arguments);
    }

    AssetDescriptor ISource.GetResult()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (AssetDescriptor)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "fX/)rYd(J6", arguments);
    }

    bool ISource.HasValue()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        // Unboxing to bool means a null result throws NullReferenceException, and a result of
        // another type throws InvalidCastException; the other value-type casts here behave the
        // same way.
        return (bool)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "IC-GlYd(J=", arguments);
    }

    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
    {
        object[] arguments = new object[3];
        arguments[0] = this;
        arguments[1] = options;
        // Slot 2 starts at the default value and is the only channel through which version gets a
        // value.
        arguments[2] = default(SemanticVersion);
        ScriptEngine engine = ResourceLoader.GetInvoker();
        System.IO.Stream stream = ResourceLoader.GetResourceStream();
        // The finally block copies slot 2 into version even when Execute throws, so the out
        // parameter is assigned on every exit path.
        try { return (bool)engine.Execute(stream, "", arguments); }
        finally { version = (SemanticVersion)arguments[2]; }
    }

    bool IDataProbe.TryVerify(ExportOptions options, out bool verified)
    {
        object[] arguments = new object[3];
        arguments[0] = this;
        arguments[1] = options;
        arguments[2] = false;
        ScriptEngine engine = ResourceLoader.GetInvoker();
        System.IO.Stream stream = ResourceLoader.GetResourceStream();
        // Same out-parameter pattern as TryFindEntry, with verified read back from slot 2.
        try { return (bool)engine.Execute(stream, "", arguments); }
        finally { verified = (bool)arguments[2]; }
    }

    bool IDataProbe.TryAccept(PlaybackTiming timing)
    {
        object[] arguments = new object[2];
        arguments[0] = this;
        arguments[1] = timing;
        return (bool)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "%(*IPYd(J@", arguments);
    }

    bool IDataProbe.TryGetState(out bool flag)
    {
        object[] arguments = new object[2];
        arguments[0] = this;
        // The out value travels in slot 1 here, since there is no options argument.
        arguments[1] = false;
        ScriptEngine engine = ResourceLoader.GetInvoker();
        System.IO.Stream stream = ResourceLoader.GetResourceStream();
        try { return (bool)engine.Execute(stream, "%CERQYd(J?", arguments); }
        finally { flag = (bool)arguments[1]; }
    }

    bool IDataProbe.HasIndex(int? index)
    {
        object[] arguments = new object[2];
        arguments[0] = this;
        // An int? without a value boxes to a null reference, so the engine receives null rather
        // than a boxed empty nullable.
        arguments[1] = index;
        return (bool)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "B!f\"UYd(J>", arguments);
    }

    bool IDataProbe.IsOpen()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (bool)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "WjK4DYd(J;", arguments);
    }

    byte[] IDataProbe.GetPayload()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (byte[])ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "::.I=Yd(JE", arguments);
    }

    public int GetCount()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (int)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "F0rBbYd(JT", arguments);
    }

    public AssetCategory GetInfo()
    {
        object[] arguments = new object[1];
        arguments[0] = this;
        return (AssetCategory)ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "@^NSQYd(JD", arguments);
    }
}
