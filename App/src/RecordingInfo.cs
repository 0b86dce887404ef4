using System;

/// <summary>
/// Result of a finished recording: the project it was saved to, the frames saved and the length.
/// </summary>
public sealed class RecordingInfo
{
    private string projectPath;
    private int frameCount;

    public TimeSpan Duration { get; set; }

    public string GetProjectFilePath()
    {
        return projectPath;
    }

    public void SetProjectFilePath(string value)
    {
        projectPath = value;
    }

    public int GetFramesSaved()
    {
        return frameCount;
    }

    public void SetFramesSaved(int value)
    {
        frameCount = value;
    }
}
