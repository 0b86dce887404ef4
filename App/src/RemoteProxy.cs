/*
 * Implements IDataProbe and ISource by forwarding every member to the ScriptEngine returned by
 * ResourceLoader.GetInvoker. Each call passes the resource stream, a string key and an argument
 * array, then casts the returned object to the member's return type. The instance itself goes
 * first in the argument array, except in CheckOptions, which passes only the options.
 */
#pragma warning disable CS1591
#pragma warning disable CS0592

using System.IO;

internal sealed class RemoteProxy : IDataProbe, ISource
{
    private readonly IProjectStorage storage;

    private readonly int id;

    private readonly byte[] content;

    private readonly string type;

    /// <summary>
    /// Stores the arguments without checks, so any reference among them may be null.
    /// </summary>
    public RemoteProxy(IProjectStorage storage, int id, byte[] content, string type)
    {
        this.storage = storage;
        this.id = id;
        this.content = content;
        this.type = type;
    }

    string ISource.Name
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "osD0:Yd(J7", new object[] { this });
        }
    }

    int ISource.GetIndex()
    {
        // Unboxing to int means the invoked code must return a boxed int; a null or another type
        // throws.
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "XL5LGYd(L6", new object[] { this });
    }

    string ISource.GetDescription()
    {
        return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "EOE6aYd(LE", new object[] { this });
    }

    AssetDescriptor ISource.GetResult()
    {
        return (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "KXJ7tYd(L+", new object[] { this });
    }

    bool ISource.HasValue()
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "ppIQ>Yd(Kf", new object[] { this });
    }

    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
    {
        // Slot 2 starts null and is read back after Invoke, so the invoked code returns the
        // version through the array; the finally block assigns the out parameter before control
        // leaves the method.
        var arguments = new object[] { this, options, null };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.Invoke(stream, "", arguments);
        }
        finally
        {
            version = (SemanticVersion)arguments[2];
        }
    }

    bool IDataProbe.TryVerify(ExportOptions options, out bool result)
    {
        // Slot 2 starts as a boxed false, so result is false unless the invoked code replaces it.
        var arguments = new object[] { this, options, false };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.Invoke(stream, "", arguments);
        }
        finally
        {
            result = (bool)arguments[2];
        }
    }

    bool IDataProbe.TryAccept(PlaybackTiming timing)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "%^iaSYd(Ll", new object[] { this, timing });
    }

    /// <summary>
    /// Takes no instance, so only the options reach the invoked code.
    /// </summary>
    private static bool CheckOptions(ExportOptions options)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "(q$f]Yd(Lt", new object[] { options });
    }

    bool IDataProbe.TryGetState(out bool flag)
    {
        // The flag travels in slot 1 here, since no options argument precedes it.
        var arguments = new object[] { this, false };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.Invoke(stream, "+LSYeYd(L_", arguments);
        }
        finally
        {
            flag = (bool)arguments[1];
        }
    }

    bool IDataProbe.HasIndex(int? value)
    {
        // A null int? is boxed as null, so the invoked code sees a null second argument when value
        // has no value.
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "fX8/sYd(Lb", new object[] { this, value });
    }

    bool IDataProbe.IsOpen()
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "FLAQdYd(Kp", new object[] { this });
    }

    byte[] IDataProbe.GetPayload()
    {
        return (byte[])ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ";73jAYd(Ld", new object[] { this });
    }

    public int GetCount()
    {
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "Z*h$LYd(L\"", new object[] { this });
    }

    public AssetCategory GetInfo()
    {
        return (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "(q$f]Yd(LN", new object[] { this });
    }
}
