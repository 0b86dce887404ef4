/*
 * Serves as an ISource and ITitledSource without computing anything itself. Every member calls the
 * loader's ScriptEngine ejl with the loader's resource stream, a fixed string key and an argument
 * array holding this proxy. It then casts the returned object to the member's type. A returned
 * object of another type therefore fails at the cast with InvalidCastException, or with
 * NullReferenceException when a null is unboxed to bool, int or an enum.
 */
using System.IO;

internal sealed class ResourceProxy : ITitledSource, ISource
{
    //========================================================================
    // Fields
    private readonly IProjectStorage storage;

    private readonly int index;

    private readonly bool flag;

    //========================================================================
    // Constructors
    public ResourceProxy(IProjectStorage storage, int index, bool flag)
    {
        this.storage = storage;
        this.index = index;
        this.flag = flag;
    }

    //========================================================================
    // Methods
    private string GetText()
    {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "i3]r%Yd(J`", new object[] { this });
    }

    bool ITitledSource.TryGetTitle(out string title)
    {
        object[] array = new object[]
        {
            this,
            null
        };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        bool result;
        try
        {
            // The array's second slot acts as the out parameter and is filled by the call.
            result = (bool)engine.ejl(stream, ".^ZXnYd(JS", array);
        }
        finally
        {
            // The title is copied in finally, so it is assigned even when the call throws.
            title = (string)array[1];
        }
        return result;
    }

    //========================================================================
    // Properties
    string ISource.Name
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "J@)boYd(JI", new object[] { this });
        }
    }

    int ISource.GetIndex()
    {
        return (int)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "+18PdYd(LB", new object[] { this });
    }

    string ISource.GetDescription()
    {
        return (string)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "::.I=Yd(JO", new object[] { this });
    }

    bool ISource.HasValue()
    {
        return (bool)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "7^]\\6Yd(LH", new object[] { this });
    }

    AssetDescriptor ISource.GetResult()
    {
        return (AssetDescriptor)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "caC3jYd(Ks", new object[] { this });
    }

    /// <summary>
    /// Unlike the other members, GetInfo is public, so it can be called without casting to ISource.
    /// </summary>
    public AssetCategory GetInfo()
    {
        return (AssetCategory)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "agJRdYd(L%", new object[] { this });
    }
}
