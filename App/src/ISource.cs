internal interface ISource
{
    string Name { get; }
    int GetIndex();
    bool HasValue();
    AssetDescriptor GetResult();
    AssetCategory GetInfo();
    string GetDescription();
}
