using System;

/// <summary>
/// The compact and custom data item of DecoderKind, written from its callers. Like its siblings
/// (RemoteProxy, BinaryItem) its members ran in the protected runtime, and no file holds their
/// keys: each member throws, as a hidden body does here, so no check passes through it.
/// </summary>
internal sealed class ResourceEntry2 : IDataProbe, ISource
{
    private readonly IProjectStorage storage;
    private readonly int index;
    private readonly byte[] data;
    private readonly string name;

    public ResourceEntry2(IProjectStorage storage, int index, byte[] data, string name)
    {
        this.storage = storage;
        this.index = index;
        this.data = data;
        this.name = name;
    }

    private static NotSupportedException Hidden()
    {
        return new NotSupportedException("The hidden method bodies of ResourceEntry2 are not part of this source.");
    }

    string ISource.Name => throw Hidden();

    int ISource.GetIndex() => throw Hidden();

    bool ISource.HasValue() => throw Hidden();

    AssetDescriptor ISource.GetResult() => throw Hidden();

    AssetCategory ISource.GetInfo() => throw Hidden();

    string ISource.GetDescription() => throw Hidden();

    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version) => throw Hidden();

    bool IDataProbe.TryVerify(ExportOptions options, out bool result) => throw Hidden();

    bool IDataProbe.TryAccept(PlaybackTiming timing) => throw Hidden();

    bool IDataProbe.TryGetState(out bool state) => throw Hidden();

    bool IDataProbe.HasIndex(int? value) => throw Hidden();

    bool IDataProbe.IsOpen() => throw Hidden();

    int IDataProbe.GetCount() => throw Hidden();

    byte[] IDataProbe.GetPayload() => throw Hidden();
}
