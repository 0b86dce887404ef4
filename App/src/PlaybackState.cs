using System;
using System.Collections.Generic;
using SharpDX;

/// <summary>
/// One clip handed to an exporter: the skeleton, one pose per frame, the optional per-frame root
/// points (one per pose), the time between frames and the optional cameras.
/// </summary>
internal sealed class PlaybackState
{
    private readonly Skeleton session;
    private readonly IReadOnlyList<evveTix.CharacterAnimation.Pose3D> poses;
    private readonly IList<Vector3> points;
    private readonly TimeSpan frameInterval;
    private readonly IList<evveTix.Optics.Camera> cameras;

    public PlaybackState(Skeleton session, IReadOnlyList<evveTix.CharacterAnimation.Pose3D> poses, IList<Vector3> points, TimeSpan frameInterval, IList<evveTix.Optics.Camera> cameras)
    {
        this.session = session;
        this.poses = poses;
        this.points = points;
        this.frameInterval = frameInterval;
        this.cameras = cameras;
    }

    public Skeleton GetSession()
    {
        return session;
    }

    public IReadOnlyList<evveTix.CharacterAnimation.Pose3D> GetPoses()
    {
        return poses;
    }

    public IList<Vector3> GetPoints()
    {
        return points;
    }

    public TimeSpan GetFrameInterval()
    {
        return frameInterval;
    }

    public IList<evveTix.Optics.Camera> GetCameras()
    {
        return cameras;
    }
}
