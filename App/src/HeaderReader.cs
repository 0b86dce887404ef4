using System;

/// <summary>
/// Header of an animation file: format version, file id and creation time.
/// </summary>
internal sealed class HeaderReader
{
    private int version;
    private Guid guid;
    private DateTime timestamp;

    public int GetVersion()
    {
        return version;
    }

    public Guid GetGuid()
    {
        return guid;
    }

    public DateTime GetTimestamp()
    {
        return timestamp;
    }
}
