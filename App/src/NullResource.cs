/// <summary>
/// Acts as an ISource with no asset behind it: it gives a sentinel index of int.MinValue and an
/// unavailable result, yet HasValue still reports true.
/// </summary>
internal sealed class NullResource : ISource
{
    public string Name
    {
        get
        {
            return ResourceStrings4.GetString(-194563034);
        }
    }

    public int GetIndex()
    {
        return int.MinValue;
    }

    public string GetDescription()
    {
        return null;
    }

    public bool HasValue()
    {
        return true;
    }

    public AssetDescriptor GetResult()
    {
        return AssetDescriptor.Unavailable;
    }

    public AssetCategory GetInfo()
    {
        return AssetCategory.None;
    }
}
