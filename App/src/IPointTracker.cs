/// <summary>
/// Disposable tracker that maps 2D points, raw or smoothed, unprojects them to 3D and measures
/// depth, all as nullable results.
/// </summary>
public interface IPointTracker : System.IDisposable
{
    IDepthSensorInfo GetTrackingSession();
    SharpDX.Vector2? TrackPoint(SharpDX.Vector2 point);
    SharpDX.Vector2? TrackPointSmoothed(SharpDX.Vector2 point);
    SharpDX.Vector3? TryUnproject(SharpDX.Vector2 point);
    float? MeasureDepth(SharpDX.Vector2 point);
}
