/// <summary>
/// Named source with load state, path and key lookups, Flush, and accessors for store, loader and
/// saver.
/// </summary>
internal interface IDocumentSource
{
    string Name { get; }
    bool IsLoaded();
    DynamicInvoker GetDocumentStore();
    ISource GetResourceOwner();
    DocumentLoader GetLoader();
    bool HasEntry(string path);
    bool TryGetEntry(string key, out string cpName, out ScanCode state);
    void Flush();
    MessageViewModel GetSaver();
}
