using System;

/// <summary>
/// Raised when the AI body-tracking runtime is checked: the version the program needs, the
/// version found (null when none is installed), where to get it, and whether this machine can run
/// it. A handler may set HideAIBasedFeatures, which the session keeps.
/// </summary>
public sealed class VersionCheckEventArgs : EventArgs
{
    private readonly Version currentVersion;
    private readonly Version latestVersion;
    private readonly string downloadUrl;
    private readonly bool mandatory;

    public VersionCheckEventArgs(Version currentVersion, Version latestVersion, string downloadUrl, bool mandatory)
    {
        this.currentVersion = currentVersion;
        this.latestVersion = latestVersion;
        this.downloadUrl = downloadUrl;
        this.mandatory = mandatory;
    }

    public bool HideAIBasedFeatures { get; set; }

    public Version GetCurrentVersion()
    {
        return currentVersion;
    }

    public Version GetLatestVersion()
    {
        return latestVersion;
    }

    public string GetDownloadUrl()
    {
        return downloadUrl;
    }

    public bool IsMandatory()
    {
        return mandatory;
    }
}
