/// <summary>
/// Exposes a node through ITitledSource and ISource by forwarding each member to the invoker from
/// ResourceLoader. Each call passes the resource stream, a fixed key string and an argument array
/// that starts with this proxy. The returned object is then cast to the member's type.
/// </summary>
internal sealed class NodeProxy : ITitledSource, ISource
{
    private readonly IProjectStorage storage;

    public NodeProxy(IProjectStorage storage)
    {
        this.storage = storage;
    }

    bool ITitledSource.TryGetTitle(out string title)
    {
        // The second slot is empty on input and is read back as the title after the call.
        object[] array = new object[]
        {
            this,
            null,
        };

        bool result;

        try
        {
            result = (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "['d?OYd(JU", array);
        }
        finally
        {
            // Running in finally assigns the out parameter even when the invoked call throws. A
            // non-string value in the slot would throw InvalidCastException.
            title = (string)array[1];
        }

        return result;
    }

    string ISource.Name
    {
        get
        {
            object[] array = new object[] { this };
            return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "::7O>Yd(J;", array);
        }
    }

    int ISource.GetIndex()
    {
        object[] array = new object[] { this };
        // Unboxing to int throws if the invoker returns null or a value of another type; the bool
        // and enum members behave the same way.
        return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "WjT:EYd(KW", array);
    }

    string ISource.GetDescription()
    {
        object[] array = new object[] { this };
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "lF\"(0Yd(JE", array);
    }

    bool ISource.HasValue()
    {
        object[] array = new object[] { this };
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "?a[>OYd(KC", array);
    }

    AssetDescriptor ISource.GetResult()
    {
        object[] array = new object[] { this };
        return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "h6j]#Yd(KF", array);
    }

    public AssetCategory GetInfo()
    {
        object[] array = new object[] { this };
        return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "bI+dfYd(KN", array);
    }
}
