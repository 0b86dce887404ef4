/*
 * Mutable project record whose FrameRate is a nullable double and whose fields all start at their
 * defaults.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

public sealed class ProjectSettings
{
    public double? FrameRate;
    public bool IsLooping;
    public bool IsImported;
    public string FilePath;
    public ActorAppearance[] Appearances;
    public ProjectSubKind SubKind;
    public bool IsCompressed;
}
