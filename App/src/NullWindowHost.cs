/*
 * Stands in as an IDocumentSource that reports nothing: an empty name, not loaded, no entries and
 * a default loader. The store and saver are created once per host and returned on every call,
 * while GetResourceOwner builds a new NullResource each time.
 */
using System;

internal sealed class NullWindowHost : IDocumentSource
{
    public NullWindowHost()
    {
    }

    public string Name
    {
        get
        {
            return string.Empty;
        }
    }

    public bool IsLoaded()
    {
        return false;
    }

    public DynamicInvoker GetDocumentStore()
    {
        return this.documentStore;
    }

    public ISource GetResourceOwner()
    {
        return new NullResource();
    }

    public DocumentLoader GetLoader()
    {
        return default(DocumentLoader);
    }

    public bool HasEntry(string extension)
    {
        return false;
    }

    public bool TryGetEntry(string path, out string error, out ScanCode level)
    {
        error = string.Empty;
        level = ScanCode.afab;
        return false;
    }

    public void Flush()
    {
        // Flush only beeps; nothing is written.
        Console.Beep();
    }

    public MessageViewModel GetSaver()
    {
        return this.messageViewModel;
    }

    private readonly DynamicInvoker documentStore = new DynamicInvoker();

    private readonly MessageViewModel messageViewModel = new MessageViewModel();
}
