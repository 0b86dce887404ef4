/// <summary>
/// Payload track with frame settings, time offset, label, nullable samples and keyframe packages.
/// </summary>
public interface ITimelineTrack : IPayloadSource
{
    FrameKind GetSettings();
    double GetOffset();
    string GetLabel();
    System.Collections.Generic.IReadOnlyList<double?> GetSamples();
    System.Collections.Generic.IReadOnlyList<ISkeletonPackage> GetKeyframes();
}
