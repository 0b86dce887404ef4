/// <summary>
/// Cloneable video settings: rotation, size, optional focal length and distortion, background and
/// frame count.
/// </summary>
public interface IVideoConfig
{
    velveMex.VideoRotation GetRotation();
    int GetWidth();
    int GetHeight();
    double? GetFocalLength();
    double? GetDistortion();
    BytePairKey Background { get; }
    int GetFrameCount();
    IVideoConfig Clone();
}
