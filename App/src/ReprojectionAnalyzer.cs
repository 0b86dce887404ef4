/*
 * Reconstructs 3D marker positions for a multi-camera calibration project by intersecting the
 * viewing rays through each marker's sync-corrected 2D detection for every pair of selected
 * cameras, then scores those positions by reprojecting them into each camera. TriangulateFrames or
 * TriangulateFramesByMethod writes MarkerPosition3D and its valid flag per frame.
 * FlagInlierMarkers, UpdateOcclusionFlags and ComputeBadMarkerPercent set IsInlier, Occlusion and
 * Misdetect on the same CalibrationFrame objects, and ComputeErrorStatistics, CountInliers and the
 * axis-fitting code read those flags back. All results live in the MotionProject's frames and
 * cameras; the instance holds only the project, the selected camera ids and the camera pair list.
 * Scaling helpers measure the reconstructed marker cloud along a fitted axis or from a plane, then
 * rescale the camera system to a target size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using evveTix.MotionCapture.Calibration;
using SharpDX;

public sealed class ReprojectionAnalyzer
{
    /// <summary>
    /// Camera ids used for triangulation and inlier tests. markerPairs stores positions in this
    /// array, not camera ids, so each pair is translated through camsIds before use.
    /// </summary>
    private int[] camsIds;
    private MotionProject project;
    /// <summary>
    /// Every unordered pair of indices into camsIds, built once in the constructor: n cameras give
    /// n*(n-1)/2 pairs, so 4 cameras give 6. It is public and mutable, and triangulation and
    /// occlusion detection iterate whatever it holds at call time.
    /// </summary>
    public List<KeyValuePair<int, int>> markerPairs = new List<KeyValuePair<int, int>>();

    /// <summary>
    /// With no camera ids, every camera of the project is used, with ids 0 to Count-1. With fewer
    /// than two ids the pair list stays empty, and TriangulateMarker then flags positions as
    /// invalid.
    /// </summary>
    public ReprojectionAnalyzer(MotionProject project, int[] cameraIds = null)
    {
        if (cameraIds == null)
        {
            cameraIds = new int[project.GetCameras().Count];
            for (int i = 0; i < cameraIds.Length; i++)
                cameraIds[i] = i;
        }
        this.camsIds = cameraIds;
        this.project = project;
        // Example: cameraIds {2, 5, 7} gives index pairs (0,1), (0,2) and (1,2), which are cameras
        // (2,5), (2,7) and (5,7).
        for (int cam1 = 0; cam1 < cameraIds.Length - 1; cam1++)
        {
            for (int cam2 = cam1 + 1; cam2 < cameraIds.Length; cam2++)
                markerPairs.Add(new KeyValuePair<int, int>(cam1, cam2));
        }
    }

    /// <summary>
    /// Static helper that only forwards to the project's CaptureCalibrationResults; it touches no
    /// state of this class.
    /// </summary>
    public static void RefreshState(MotionProject project)
    {
        project.CaptureCalibrationResults();
    }

    /// <summary>
    /// Triangulates every marker of every region frame, with one parallel task per frame. Each task
    /// writes only its own frame's arrays. Neighbouring frames' 2D positions are only read, for
    /// sync-delay blending.
    /// </summary>
    public void TriangulateFrames()
    {
        ParallelOptions parOpts = new ParallelOptions();
        parOpts.MaxDegreeOfParallelism = Environment.ProcessorCount;
        // Parallel.For treats its upper bound as exclusive, so EndFrame + 1 is needed to include
        // the last region frame.
        Parallel.For(project.RegionOfInterest.BeginFrame, project.RegionOfInterest.EndFrame + 1, parOpts, delegate (int frame)
        {
            for (int m = 0; m < project.GetMarkersPerFrame(); m += 1)
                TriangulateMarker(frame, m);
        });
    }

    /// <summary>
    /// Same parallel frame loop as TriangulateFrames, but each marker becomes the plain average
    /// over all camera pairs, with occlusion flags ignored.
    /// </summary>
    public void TriangulateFramesByMethod()
    {
        ParallelOptions parOpts = new ParallelOptions();
        parOpts.MaxDegreeOfParallelism = Environment.ProcessorCount;
        Parallel.For(project.RegionOfInterest.BeginFrame, project.RegionOfInterest.EndFrame + 1, parOpts, new Action<int>(AverageFrameMarkers));
    }

    /// <summary>
    /// Averages the pairwise ray intersections for one marker. Pairs where either camera has the
    /// marker occluded are left out whenever at least one clean pair exists; otherwise every pair's
    /// intersection is averaged as a fallback. Example with three cameras and the marker occluded
    /// only in camera 2: pairs (0,2) and (1,2) are dropped, so the result is pair (0,1)'s point
    /// alone.
    /// </summary>
    private void TriangulateMarker(int frame, int marker)
    {
        CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
        if (calibFrame.MarkerPositions2D != null)
        {
            Vector3 avrUnprojectedPosition = Vector3.Zero;
            Vector3 avrAllOcclusionFreeUnprojectedPosition = Vector3.Zero;
            int nrOfOcclusionFreeUnprojectedPosition = 0;
            for (int i = 0; i < markerPairs.Count; i++)
            {
                int cam1 = camsIds[markerPairs[i].Key];
                int cam2 = camsIds[markerPairs[i].Value];
                Vector3 unprojectedPosition = IntersectMarkerRays(frame, project, cam1, cam2, marker);
                // The unfiltered sum is built in the same loop, so the fallback needs no second
                // pass.
                avrUnprojectedPosition += unprojectedPosition;
                // Occlusion is per camera, so one occluded camera disqualifies every pair it
                // belongs to.
                if (calibFrame.IsOccluded(cam1, marker))
                    continue;
                if (calibFrame.IsOccluded(cam2, marker))
                    continue;
                avrAllOcclusionFreeUnprojectedPosition += unprojectedPosition;
                nrOfOcclusionFreeUnprojectedPosition++;
            }

            calibFrame.MarkerPosition3D[marker] =
                nrOfOcclusionFreeUnprojectedPosition > 0 ?
                (avrAllOcclusionFreeUnprojectedPosition / nrOfOcclusionFreeUnprojectedPosition) :
                (avrUnprojectedPosition / markerPairs.Count);

            // With no camera pairs both sums are divided by zero, so the stored position is
            // flagged invalid and not an inlier.
            if (markerPairs.Count > 0)
            {
                calibFrame.MarkerPosition3DValid[marker] = true;
            }
            else
            {
                calibFrame.MarkerPosition3DValid[marker] = false;
                calibFrame.IsInlier[marker] = false;
            }
        }
        // The first and last region frames are never inliers, even with a valid position. This
        // check runs whether or not the frame has 2D data.
        if (frame == project.RegionOfInterest.BeginFrame || frame == project.RegionOfInterest.EndFrame)
        {
            calibFrame.IsInlier[marker] = false;
        }
    }

    /// <summary>
    /// Unweighted mean of every pair's ray intersection. Unlike TriangulateMarker, it ignores
    /// occlusion and sets the valid flag whenever the frame has 2D data. IsInlier is not touched
    /// here.
    /// </summary>
    public void AverageMarkerPositions(int frame, int marker)
    {
        CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
        if (calibFrame.MarkerPositions2D != null)
        {
            Vector3 avrUnprojectedPosition = Vector3.Zero;
            for (int i = 0; i < markerPairs.Count; i++)
            {
                int cam1 = camsIds[markerPairs[i].Key];
                int cam2 = camsIds[markerPairs[i].Value];
                Vector3 unprojectedPosition = IntersectMarkerRays(frame, project, cam1, cam2, marker);
                avrUnprojectedPosition += unprojectedPosition;
            }
            calibFrame.MarkerPosition3D[marker] = (avrUnprojectedPosition / markerPairs.Count);
            calibFrame.MarkerPosition3DValid[marker] = true;
        }
    }

    /// <summary>
    /// Returns the marker's 2D detection shifted by the camera's sub-frame SyncDelay, looking at
    /// most one neighbouring frame away. A positive delay blends toward the next frame: SyncDelay
    /// 0.25 gives 0.75*current + 0.25*next. A negative delay blends toward the previous frame:
    /// -0.25 gives Lerp(prev, current, 0.75), which is 0.25*prev + 0.75*current. Delays within
    /// ±0.001 return the raw detection.
    /// </summary>
    public static Vector2 GetSyncedPosition2D(int frame, MotionProject project, int camera, int marker)
    {
        CalibrationFrame[] calibFrames = project.GetCalibrationFrames();
        // This frame's MarkerPositions2D must be non-null; only the neighbouring frames are
        // null-checked below.
        Vector2 pos2D = calibFrames[frame].MarkerPositions2D[camera, marker];

        evveTix.Optics.Camera cam = project.GetCameras()[camera];
        if (Math.Abs(cam.SyncDelay) > 0.001f)
        {
            if (cam.SyncDelay > 0)
            {
                // A missing next frame (the last frame, or one without 2D data) leaves the
                // neighbour at Vector2.Zero, so the blend pulls toward the origin by SyncDelay.
                Vector2 pos2DNext = Vector2.Zero;
                if (frame < (calibFrames.Length - 1))
                {
                    if (calibFrames[frame + 1].MarkerPositions2D != null)
                        pos2DNext = calibFrames[frame + 1].MarkerPositions2D[camera, marker];
                }
                pos2D = Vector2.Lerp(pos2D, pos2DNext, cam.SyncDelay);
            }
            else if (cam.SyncDelay < 0)
            {
                // The same fallback applies here: at frame 0, or without previous 2D data, the
                // zero vector is blended in.
                Vector2 pos2DPrev = Vector2.Zero;
                if (frame > 0 && calibFrames[frame - 1].MarkerPositions2D != null)
                {
                    pos2DPrev = calibFrames[frame - 1].MarkerPositions2D[camera, marker];
                }
                pos2D = Vector2.Lerp(pos2DPrev, pos2D, 1.0f + cam.SyncDelay);
            }
        }
        return pos2D;
    }

    /// <summary>
    /// Handles delays of any size: the integer part picks a pair of frames and the fractional part
    /// interpolates between them. Example: SyncDelay -1.25 gives frameShift -2 and delay 0.75, so
    /// frame 10 blends frames 8 and 9 with weight 0.75 on frame 9. A near-zero delay returns the
    /// raw detection.
    /// </summary>
    public static Vector2 InterpolateSyncedPosition2D(int frame, MotionProject project, int camera, int marker)
    {
        CalibrationFrame[] calibFrames = project.GetCalibrationFrames();
        evveTix.Optics.Camera cam = project.GetCameras()[camera];
        if (Math.Abs(cam.SyncDelay) <= 0.001f)
        {
            return calibFrames[frame].MarkerPositions2D[camera, marker];
        }
        int frameShift = (int)Math.Floor((double)cam.SyncDelay);
        float delay = cam.SyncDelay - frameShift;
        // Near the end of the array, the pair is pinned to the last two frames and the surplus
        // moves into delay, so the lerp extrapolates. Example: with 10 frames, frame 9 and
        // SyncDelay 0.5, delay becomes 0.5 + 1 = 1.5 and frameShift becomes -1, so frames 8 and 9
        // are blended with amount 1.5.
        if (frame + frameShift + 1 >= calibFrames.Length)
        {
            delay += frame + frameShift + 2 - calibFrames.Length;
            frameShift = calibFrames.Length - 2 - frame;
        }
        else if (frame + frameShift < 0)
        {
            // Near the start, the pair is pinned to frames 0 and 1 and delay can go negative.
            // Example: frame 1 with SyncDelay -1.25 would reach frame -1, so delay becomes 0.75 -
            // 1 = -0.25 and frameShift becomes -1, blending frames 0 and 1 with amount -0.25. Both
            // clamps rely on the array holding at least two frames.
            delay += frame + frameShift;
            frameShift = -frame;
        }

        // Unlike GetSyncedPosition2D, a missing frame here returns Vector2.Zero outright instead
        // of a partial blend.
        if (calibFrames[frame + frameShift].MarkerPositions2D == null ||
            calibFrames[frame + frameShift + 1].MarkerPositions2D == null)
        {
            return Vector2.Zero;
        }

        Vector2 pos2DCumulative = calibFrames[frame + frameShift].MarkerPositions2D[camera, marker];
        Vector2 pos2DNext = calibFrames[frame + frameShift + 1].MarkerPositions2D[camera, marker];

        return Vector2.Lerp(pos2DCumulative, pos2DNext, delay);
    }

    //Pseudo-triangulation of a marker from one camera pair.
    public static Vector3 IntersectMarkerRays(int frame, MotionProject project, int camera1, int camera2, int marker)
    {
        // Each detection is unprojected at view depth 0.5, and a ray runs from the camera position
        // through that point. The returned point is the midpoint of the shortest segment between
        // the two rays, so a result exists even when the rays do not meet.
        Vector3 pos3D1 = UnprojectAtMidDepth(GetSyncedPosition2D(frame, project, camera1, marker), project.GetCameras()[camera1]);
        // The second Ray argument is a point, not a unit direction. GetClosestPoint subtracts
        // Position from Direction to get the line's direction vector.
        Ray ray1 = new Ray(project.GetCameras()[camera1].Position, pos3D1);
        Vector3 pos3D2 = UnprojectAtMidDepth(GetSyncedPosition2D(frame, project, camera2, marker), project.GetCameras()[camera2]);
        Ray ray2 = new Ray(project.GetCameras()[camera2].Position, pos3D2);
        Vector3 closestPoint;
        GetClosestPoint(ray1, ray2, out closestPoint);
        return closestPoint;
    }

    /// <summary>
    /// Builds a view-space point at depth 0.5 and unprojects it with the camera. Callers pair the
    /// result with the camera position to form a ray.
    /// </summary>
    public static Vector3 UnprojectAtMidDepth(Vector2 point2D, evveTix.Optics.Camera cam)
    {
        Vector3 posOnView = new Vector3(point2D, 0.5f);
        Vector3 posOnWorld = cam.Unproject(posOnView);
        return posOnWorld;
    }

    /// <summary>
    /// Returns the length of the shortest segment between the two lines (the gap) and outputs its
    /// midpoint. DetectFrameOcclusions uses the gap to rank camera pairs; IntersectMarkerRays uses
    /// only the midpoint.
    /// </summary>
    private static float GetClosestPoint(Ray ray1, Ray ray2, out Vector3 closestPointMid)
    {
        Vector3 closestPoint1, closestPoint2;
        GetClosestPoint(ray1, ray2, out closestPoint1, out closestPoint2);
        closestPointMid = (closestPoint1 + closestPoint2) / 2f;
        return (closestPoint1 - closestPoint2).Length();
    }

    /// <summary>
    /// Closest points of two infinite lines P1 + t1*u and P2 + t2*v, with w = P1 - P2 and D = uu*vv
    /// - uv*uv. D is zero when u and v are parallel. t1 and t2 are not clamped, so the points may
    /// lie behind the cameras.
    /// </summary>
    private static void GetClosestPoint(Ray ray1, Ray ray2, out Vector3 closestPoint1, out Vector3 closestPoint2)
    {
        Vector3 u = ray1.Direction - ray1.Position;
        Vector3 v = ray2.Direction - ray2.Position;
        Vector3 w = ray1.Position - ray2.Position;

        float uu = Vector3.Dot(u, u);
        float uv = Vector3.Dot(u, v);
        float vv = Vector3.Dot(v, v);
        float uw = Vector3.Dot(u, w);
        float vw = Vector3.Dot(v, w);

        float denominator = uu * vv - uv * uv;
        float t1, t2;
        if (denominator < 2.2E-44f)
        {
            t1 = 0;
            t2 = (uv > vv) ? uw / uv : vw / vv;
        }
        else
        {
            t1 = (uv * vw - vv * uw) / denominator;
            t2 = (uu * vw - uv * uw) / denominator;
        }
        closestPoint1 = ray1.Position + (t1 * u);
        closestPoint2 = ray2.Position + (t2 * v);
    }

    /// <summary>
    /// Pixel distance between the stored 3D position, projected into the camera, and the
    /// sync-corrected 2D detection. It returns 0 for an invalid position or an occluded camera, so
    /// a result of 0 can also mean the entry was skipped.
    /// </summary>
    public static double ReprojectionErrorOf(int frame, MotionProject project, int camera, int marker)
    {
        CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
        if (!calibFrame.MarkerPosition3DValid[marker] || calibFrame.IsOccluded(camera, marker))
            return 0;

        Vector3 marker3D = calibFrame.MarkerPosition3D[marker];

        evveTix.Optics.Camera cam = project.GetCameras()[camera];
        Vector2 marker2D = GetSyncedPosition2D(frame, project, camera, marker);

        double reprojDist = GetReprojectedDistance(marker3D, cam, marker2D);
        return reprojDist;
    }

    private static double GetReprojectedDistance(Vector3 marker3D, evveTix.Optics.Camera cam, Vector2 marker2D)
    {
        // A negative projected depth adds |Z|*1000 to the pixel distance; SquaredReprojectionError
        // applies the same penalty, squared.
        Vector3 marker3DProjected = cam.Project(marker3D);
        Vector2 diff2D = new Vector2(marker3DProjected.X, marker3DProjected.Y) - marker2D;
        double reprojDist = diff2D.Length();
        if (marker3DProjected.Z < 0)
            reprojDist += Math.Abs(marker3DProjected.Z) * 1000f;
        return reprojDist;
    }

    /// <summary>
    /// probThr is a fraction of each camera's ResolutionWidth: 0.002 on a 1920-pixel camera allows
    /// 3.84 pixels. A marker stays an inlier only if every selected camera accepts its projection,
    /// and the first failing camera ends the check. Frames are processed in order, single-threaded.
    /// </summary>
    public void FlagInlierMarkers(float probThr)
    {
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
            {
                if (calibFrame.MarkerPosition3DValid[marker] && calibFrame.MarkerPositions2D != null)
                {
                    calibFrame.IsInlier[marker] = true;
                    for (int camIdIdx = 0; camIdIdx < camsIds.Length; camIdIdx++)
                    {
                        float camWidth = project.GetCameras()[camsIds[camIdIdx]].ResolutionWidth;
                        if (!IsMarker2DReprojectionOK(
                            probThr * camWidth,
                            frame,
                            project,
                            camsIds[camIdIdx],
                            marker))
                        {
                            calibFrame.IsInlier[marker] = false;
                            break;
                        }
                    }
                }
                else
                {
                    // A frame with no valid 3D position or no 2D data clears the flag.
                    calibFrame.IsInlier[marker] = false;
                }
            }
        }
    }

    /// <summary>
    /// Counts (frame, marker) entries in the region that are valid inliers. With requireAllVisible,
    /// entries misdetected in any selected camera are left out.
    /// </summary>
    public int CountInliers(bool requireAllVisible)
    {
        int inliernCount = 0;
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
            {
                if (calibFrame.MarkerPosition3DValid[marker] && calibFrame.IsInlier[marker])
                {
                    if (!requireAllVisible || AllMarkersVisible(calibFrame, camsIds, marker))
                    {
                        inliernCount++;
                    }
                }
            }
        }
        return inliernCount;
    }

    /// <summary>
    /// Overload for the stored position: an invalid position is rejected before anything is
    /// projected.
    /// </summary>
    private static bool IsMarker2DReprojectionOK(
        float reprojCutOffDist,
        int frame,
        MotionProject project,
        int camera,
        int marker)
    {
        CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
        if (!calibFrame.MarkerPosition3DValid[marker])
            return false;
        Vector3 point3D = calibFrame.MarkerPosition3D[marker];
        return IsMarker2DReprojectionOK(
            reprojCutOffDist,
            frame,
            project,
            camera,
            marker,
            point3D);
    }

    /// <summary>
    /// Accepts a 3D point for one camera only if its projected depth lies within 0 to 1 and its
    /// projected 2D point is within reprojCutOffDist pixels of the sync-corrected detection.
    /// Because the point is a parameter, DetectFrameOcclusions can test candidate intersections
    /// that are not yet stored.
    /// </summary>
    private static bool IsMarker2DReprojectionOK(
        float reprojCutOffDist,
        int frame,
        MotionProject project,
        int camera,
        int marker,
        Vector3 marker3D)
    {
        Vector3 marker3DProjected = project.GetCameras()[camera].Project(marker3D);
        if (marker3DProjected.Z < 0)
            return false;
        if (marker3DProjected.Z > 1.0f)
            return false;
        Vector2 diff2D = new Vector2(marker3DProjected.X, marker3DProjected.Y) - GetSyncedPosition2D(frame, project, camera, marker);
        // The comparison is strict greater-than, so a distance exactly at the cutoff still passes.
        if (diff2D.Length() > reprojCutOffDist)
            return false;
        return true;
    }

    /// <summary>
    /// Clears the Misdetect and Occlusion arrays for region frames, stopping at the last existing
    /// frame, and reseeds IsInlier from validity and 2D availability. It then zeroes the per-camera
    /// calibrated error stats. ComputeBadMarkerPercent, MarkMisdetected and DetectFrameOcclusions
    /// reallocate Misdetect and Occlusion when they find them null.
    /// </summary>
    public static void ResetFrameFlags(MotionProject project)
    {
        CalibrationFrame[] calibFrames = project.GetCalibrationFrames();
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame && frame < calibFrames.Length; frame++)
        {
            CalibrationFrame calibFrame = calibFrames[frame];
            calibFrame.Misdetect = null;
            calibFrame.Occlusion = null;
            for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
            {
                calibFrame.IsInlier[marker] = (calibFrame.MarkerPosition3DValid[marker] && calibFrame.MarkerPositions2D != null);
            }
        }

        for (int camera = 0; camera < project.GetCameras().Count; camera++)
        {
            project.GetCameras()[camera].Stats.AverageReprojectionError = 0;
            project.GetCameras()[camera].Stats.MedianReprojectionError = 0;
            project.GetCameras()[camera].Stats.RMSReprojectionError = 0;
            project.GetCameras()[camera].Stats.MaxReprojectionError = 0;
            project.GetCameras()[camera].Stats.BadMarkerPercentCalibrated = 0;
        }
    }

    /// <summary>
    /// Flags 2D detections as misdetected per camera and marker, then stores each camera's
    /// percentage of flagged entries in BadMarkerPercentInitial. NaN detections are flagged
    /// directly. Otherwise each camera tracks a run of frames whose step from the previous frame is
    /// at most maxJump; noJumpCount is the run length and starts at 1. When a larger jump ends a
    /// run, the run is flagged if it lasted at most misdetectionPeriodMax frames. It is also
    /// flagged if it stayed within maxJumpWithoutContinuation of its first position while at most
    /// half the cameras were in that same state.
    /// </summary>
    public static void ComputeBadMarkerPercent(MotionProject project, double maxJump, double maxJumpWithoutContinuation, int misdetectionPeriodMax)
    {
        int camerasCount = project.GetCameras().Count;
        int markersCount = project.GetMarkersPerFrame();
        for (int marker = 0; marker < markersCount; marker++)
        {
            // Per-marker state, one slot per camera: the run length, whether the run has stayed
            // near its first position, and that first position.
            int[] noJumpCount = new int[camerasCount];
            bool[] continuation = new bool[camerasCount];
            Vector2[] noJumpFirstPos = new Vector2[camerasCount];
            for (int camera = 0; camera < camerasCount; camera++)
            {
                noJumpCount[camera] = 1;
            }

            for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame && frame < project.GetCalibrationFrames().Length; frame++)
            {
                CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];

                // Allocated before the 2D-data check, so every frame reached here has an array for
                // later flagging.
                if (calibFrame.Misdetect == null)
                    calibFrame.Misdetect = new bool[camerasCount, markersCount];

                if (calibFrame.MarkerPositions2D == null)
                    continue;

                for (int camera = 0; camera < camerasCount; camera++)
                {
                    calibFrame.Misdetect[camera, marker] = NaNChecks.IsNaN(calibFrame.MarkerPositions2D[camera, marker]);
                }

                // Jump tests need the previous frame. They are skipped at the region start and
                // after a frame with no 2D data, and the run counters are left unchanged across
                // such frames.
                if (frame == project.RegionOfInterest.BeginFrame || project.GetCalibrationFrames()[frame - 1].MarkerPositions2D == null)
                    continue;

                CalibrationFrame prevCalibFrame = project.GetCalibrationFrames()[frame - 1];

                for (int camera = 0; camera < camerasCount; camera++)
                {
                    Vector2 point2D1 = calibFrame.MarkerPositions2D[camera, marker];
                    if ((point2D1 - prevCalibFrame.MarkerPositions2D[camera, marker]).Length() <= maxJump)
                    {
                        // The first small step of a new run records where the run started and
                        // treats it as stationary until it drifts too far.
                        if (noJumpCount[camera] == 1)
                        {
                            noJumpFirstPos[camera] = point2D1;
                            continuation[camera] = true;
                        }
                        noJumpCount[camera]++;
                        if (continuation[camera])
                        {
                            if ((point2D1 - noJumpFirstPos[camera]).Length() > maxJumpWithoutContinuation)
                            {
                                continuation[camera] = false;
                            }
                        }
                    }
                    else
                    {
                        bool markTheFrameAsMisdetected = false;
                        // Example with misdetectionPeriodMax 3: a jump into frame 10, small steps
                        // into frames 11 and 12 (noJumpCount reaches 3), then a jump into frame
                        // 13. That flags frames 10, 11 and 12, because MarkMisdetected covers 13 -
                        // 3 up to, but not including, 13.
                        if (noJumpCount[camera] <= misdetectionPeriodMax)
                        {
                            markTheFrameAsMisdetected = true;
                        }
                        else if (continuation[camera])
                        {
                            // Counts the cameras whose current run is still stationary for this
                            // marker, this camera included. Integer division means that with 5
                            // cameras at most 2 may be in that state.
                            int contCount = continuation.Count(b => b);
                            if (contCount <= camerasCount / 2)
                            {
                                markTheFrameAsMisdetected = true;
                            }
                        }

                        if (markTheFrameAsMisdetected)
                        {
                            MarkMisdetected(project, frame - noJumpCount[camera], frame, camera, marker);
                        }
                        // The frame after the jump starts a new run.
                        noJumpCount[camera] = 1;
                    }
                }
            }
        }

        for (int camera = 0; camera < camerasCount; camera++)
        {
            // Each camera's percentage is taken over all region frames times markers, and a frame
            // with no 2D data counts every marker as bad. Example: 100 frames, 4 markers and 20
            // flagged entries give 5%.
            int totalCheckedFrames = project.RegionOfInterest.EndFrame - project.RegionOfInterest.BeginFrame + 1;
            // Skip and Take select the region frames; Take stops early if the array is shorter.
            IEnumerable<CalibrationFrame> cpr = project.GetCalibrationFrames().Skip(project.RegionOfInterest.BeginFrame).Take(totalCheckedFrames);
            int misdetectCount = 0;
            int totalChecksCount = 0;
            foreach (CalibrationFrame cf in cpr)
            {
                totalChecksCount += project.GetMarkersPerFrame();
                if (cf.MarkerPositions2D == null)
                    misdetectCount += project.GetMarkersPerFrame();
                else
                    for (int m = 0; m < project.GetMarkersPerFrame(); m++)
                    {
                        if (cf.IsMisdetected(camera, m))
                            misdetectCount++;
                    }
            }
            project.GetCameras()[camera].Stats.BadMarkerPercentInitial = 100f * misdetectCount / totalChecksCount;
        }
    }

    /// <summary>
    /// Flags frames from frameBegin up to, but not including, frameEnd, allocating a Misdetect
    /// array where a frame has none.
    /// </summary>
    private static void MarkMisdetected(MotionProject project, int frameBegin, int frameEnd, int camera, int marker)
    {
        for (int frame = frameBegin; frame < frameEnd; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            if (calibFrame.Misdetect == null)
                calibFrame.Misdetect = new bool[project.GetCameras().Count, project.GetMarkersPerFrame()];
            project.GetCalibrationFrames()[frame].Misdetect[camera, marker] = true;
        }
    }

    /// <summary>
    /// Counts (frame, marker) entries in the half-open range frameBegin to frameEnd-1 that are not
    /// misdetected in any of the given cameras. Unlike CountInliers, it ignores the validity and
    /// inlier flags.
    /// </summary>
    public static int CountValidMarkersInRange(MotionProject project, int frameBegin, int frameEnd, int[] cameraIds)
    {
        int inliernCount = 0;
        for (int frame = frameBegin; frame < frameEnd; frame++)
        {
            for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
            {
                if (AllMarkersVisible(project.GetCalibrationFrames()[frame], cameraIds, marker))
                    inliernCount++;
            }
        }
        return inliernCount;
    }

    public static bool AllMarkersVisibleAt(MotionProject project, int frame, int[] cameraIds, int marker)
    {
        return AllMarkersVisible(project.GetCalibrationFrames()[frame], cameraIds, marker);
    }

    /// <summary>
    /// True when no listed camera reports the marker misdetected; an empty cameraIds array gives
    /// true.
    /// </summary>
    public static bool AllMarkersVisible(CalibrationFrame calibFrame, int[] cameraIds, int marker)
    {
        bool ret = true;
        foreach (int c in cameraIds)
        {
            if (calibFrame.IsMisdetected(c, marker))
            {
                ret = false;
                break;
            }
        }
        return ret;
    }

    public static int CountTrue(bool[,] arr)
    {
        int trueCount = 0;
        for (int i0 = 0; i0 < arr.GetLength(0); i0++)
        {
            for (int i1 = 0; i1 < arr.GetLength(1); i1++)
            {
                if (arr[i0, i1])
                    trueCount++;
            }
        }
        return trueCount;
    }

    /// <summary>
    /// Complement of CountTrue over all cells of the array.
    /// </summary>
    public static int CountFalse(bool[,] arr)
    {
        int numberOfElements = arr.GetLength(0) * arr.GetLength(1);
        int falseCount = numberOfElements - CountTrue(arr);
        return falseCount;
    }

    /// <summary>
    /// Reprojection error summary for one marker, or for all markers combined. minError and
    /// maxError start at the extreme values so the first sample sets both, and medianError stays
    /// NaN until a median is found. The 31-bin histogram is logarithmic in relative error.
    /// </summary>
    public sealed class ErrorStatistics
    {
        public int validCount;
        public double meanError;
        public double meanSquaredError;
        public double minError = double.MaxValue;
        public double maxError = double.MinValue;
        public double medianError = double.NaN;
        public readonly int[] errorHistogram = new int[31];

        /// <summary>
        /// Lower edge of bin histoIdx: min + (max - min) * 1.41421^(histoIdx - 30). Bin 30 gives
        /// maxError, and bin 28 gives about min + (max - min)/2, since 1.41421 squared is about 2.
        /// </summary>
        public double GetErrorQuantile(int histoIdx)
        {
            double value = minError + (maxError - minError) * Math.Pow(1.41421, histoIdx - 30);
            return value;
        }

        /// <summary>
        /// Inverse of GetErrorQuantile: d0 is the error's relative position between min and max,
        /// and the bin is log base 1.41421 of d0, plus 30, truncated and clamped to 0 to 30.
        /// Example: d0 = 0.6 gives about -1.47, so bin 28; d0 = 0.3 gives bin 26. Values at or
        /// below min go to bin 0, values at or above max go to bin 30, and a range too small to
        /// split puts everything in bin 0.
        /// </summary>
        public int BinForError(double value)
        {
            if ((maxError - minError) <= Math.Pow(1.41421, -30.0))
                return 0;
            if (value <= minError)
                return 0;
            if (value >= maxError)
                return 30;
            double d0 = (value - minError) / (maxError - minError);
            int idx = (int)Math.Max(0.0, Math.Log(d0, 1.41421) + 30.0);
            return Math.Min(30, Math.Max(0, idx));
        }
    }

    /// <summary>
    /// Per-marker stats are combined by taking the median across markers. The total validCount is
    /// only a sum. A marker with no valid samples is left out of the medians; if no marker has
    /// any, the first marker's empty stats are returned.
    /// </summary>
    public ErrorStatistics ComputeErrorStatistics(int camera, out int samplesCount, Func<int, MotionProject, int, int, Vector2> getPosition2D)
    {
        // samplesCount is every (frame, marker) slot in the region, not the number of samples
        // actually used; validCount holds that number.
        samplesCount = (project.RegionOfInterest.EndFrame - project.RegionOfInterest.BeginFrame + 1) * project.GetMarkersPerFrame();
        ErrorStatistics[] singleMarkers = new ErrorStatistics[project.GetMarkersPerFrame()];
        ErrorStatistics allMarkersCalibrated = new ErrorStatistics();
        for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
        {
            // For each marker, a first pass sums the errors of detections that are inliers, valid,
            // not misdetected and not occluded in this camera, skipping NaN results. A second pass
            // bins the same detections once min and max are known.
            ErrorStatistics singleMarker = new ErrorStatistics();
            singleMarkers[marker] = singleMarker;
            for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
            {
                CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
                if (calibFrame.MarkerPositions2D != null)
                {
                    if (calibFrame.IsInlier[marker] &&
                        calibFrame.MarkerPosition3DValid[marker] &&
                        !calibFrame.IsMisdetected(camera, marker) &&
                        !calibFrame.IsOccluded(camera, marker))
                    {
                        // getPosition2D lets the caller measure against GetSyncedPosition2D or
                        // InterpolateSyncedPosition2D, which share this signature.
                        double errSquared = SquaredReprojectionError(frame, camera, marker, getPosition2D);
                        if (!double.IsNaN(errSquared))
                        {
                            double err = Math.Sqrt(errSquared);
                            singleMarker.minError = Math.Min(singleMarker.minError, err);
                            singleMarker.maxError = Math.Max(singleMarker.maxError, err);
                            singleMarker.meanError += err;
                            singleMarker.meanSquaredError += errSquared;
                            singleMarker.validCount++;
                        }
                    }
                }
            }
            if (singleMarker.validCount == 0)
                continue;
            singleMarker.meanError /= singleMarker.validCount;
            singleMarker.meanSquaredError /= singleMarker.validCount;
            for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
            {
                CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
                if (calibFrame.MarkerPositions2D != null &&
                    calibFrame.IsInlier[marker] &&
                    calibFrame.MarkerPosition3DValid[marker] &&
                    !calibFrame.IsMisdetected(camera, marker) &&
                    !calibFrame.IsOccluded(camera, marker))
                {
                    double err = Math.Sqrt(SquaredReprojectionError(frame, camera, marker, getPosition2D));
                    singleMarker.errorHistogram[singleMarker.BinForError(err)]++;
                }
            }
            // The median estimate is the lower edge of the first bin whose running count reaches
            // validCount/2 in integer division. Example: validCount 7 needs a running count of 3.
            int sum = 0;
            for (int histoIdx = 0; histoIdx < singleMarker.errorHistogram.Length; histoIdx++)
            {
                sum += singleMarker.errorHistogram[histoIdx];
                if (sum >= singleMarker.validCount / 2)
                {
                    singleMarker.medianError = singleMarker.GetErrorQuantile(histoIdx);
                    break;
                }
            }
            // Only validCount is summed here; the other totals are filled below with medians
            // across markers.
            allMarkersCalibrated.validCount += singleMarker.validCount;
        }
        ErrorStatistics[] markersWithData = singleMarkers.Where(s => s.validCount > 0).ToArray();
        singleMarkers = markersWithData.Length > 0 ? markersWithData : singleMarkers.Take(1).ToArray();
        // With one marker left, its own stats are returned, not the aggregate.
        if (singleMarkers.Length == 1)
            return singleMarkers[0];

        allMarkersCalibrated.minError = zalleLixMath.SignalFilters.MedianAverage(singleMarkers.Select(s => s.minError).ToArray());
        allMarkersCalibrated.maxError = zalleLixMath.SignalFilters.MedianAverage(singleMarkers.Select(s => s.maxError).ToArray());
        allMarkersCalibrated.medianError = zalleLixMath.SignalFilters.MedianAverage(singleMarkers.Select(s => s.medianError).ToArray());
        allMarkersCalibrated.meanError = zalleLixMath.SignalFilters.MedianAverage(singleMarkers.Select(s => s.meanError).ToArray());
        allMarkersCalibrated.meanSquaredError = zalleLixMath.SignalFilters.MedianAverage(singleMarkers.Select(s => s.meanSquaredError).ToArray());
        return allMarkersCalibrated;
    }

    /// <summary>
    /// Squared pixel distance between the projection of the stored 3D position and the 2D point
    /// from getPosition2D. An invalid position yields 0, and a negative projected depth yields
    /// (|Z|*1000)^2 regardless of the 2D point.
    /// </summary>
    public double SquaredReprojectionError(
        int frame,
        int camera,
        int marker,
        Func<int, MotionProject, int, int, Vector2> getPosition2D)
    {
        CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
        if (!calibFrame.MarkerPosition3DValid[marker])
            return 0;

        Vector3 unv = project.GetCameras()[camera].Project(calibFrame.MarkerPosition3D[marker]);
        if (unv.Z < 0)
        {
            float distToPenalize = Math.Abs(unv.Z) * 1000;
            return distToPenalize * distToPenalize;
        }
        Vector2 projMarker2D = new Vector2(unv.X, unv.Y);
        Vector2 marker2D = getPosition2D(frame, project, camera, marker);
        Vector2 diff2D = projMarker2D - marker2D;
        double err = diff2D.LengthSquared();

        return err;
    }

    /// <summary>
    /// For one marker in one frame, chooses the camera pair whose ray intersection is rejected by
    /// the fewest cameras, then marks the rejecting cameras as occluded. misdetCutOffDist is a
    /// fraction of camera 0's ResolutionWidth, applied to every camera. When marker3DCertain
    /// carries the point chosen for the previous frame, pair gaps are measured from that point
    /// instead of between the rays. Returns the chosen point, or null if no pair qualifies.
    /// </summary>
    private Vector3? DetectFrameOcclusions(int frame, float misdetCutOffDist, Vector3? marker3DCertain, int marker)
    {
        float misdetCutOffDistAbs = misdetCutOffDist * project.GetCameras()[0].ResolutionWidth;

        int numCameras = project.GetCameras().Count;
        int numPossibleIntersections = markerPairs.Count;

        bool[,] misdetected = new bool[numPossibleIntersections, numCameras];
        double[] rayCosines = new double[numPossibleIntersections];
        double[] misdetectedCount = new double[numPossibleIntersections];
        double[] intersectionGaps = new double[numPossibleIntersections];
        Vector3[] intersectionMarkers = new Vector3[numPossibleIntersections];

        for (int i = 0; i < markerPairs.Count; i++)
        {
            int cam1 = camsIds[markerPairs[i].Key];
            int cam2 = camsIds[markerPairs[i].Value];

            Vector3 unprojected1 = UnprojectAtMidDepth(GetSyncedPosition2D(frame, project, cam1, marker), project.GetCameras()[cam1]);
            Ray ray1 = new Ray(project.GetCameras()[cam1].Position, unprojected1);

            Vector3 unprojected2 = UnprojectAtMidDepth(GetSyncedPosition2D(frame, project, cam2, marker), project.GetCameras()[cam2]);
            Ray ray2 = new Ray(project.GetCameras()[cam2].Position, unprojected2);

            Vector3 intersectionMarker;
            intersectionGaps[i] = GetClosestPoint(ray1, ray2, out intersectionMarker);
            intersectionMarkers[i] = intersectionMarker;

            if (marker3DCertain.HasValue)
                intersectionGaps[i] = (marker3DCertain.Value - intersectionMarker).Length();

            // Normalizing the two unprojected world points and taking their dot product gives the
            // cosine of the angle between them as seen from the world origin. Pairs with an
            // absolute cosine of 0.995 or more are never chosen.
            unprojected1.Normalize();
            unprojected2.Normalize();
            rayCosines[i] = Vector3.Dot(unprojected1, unprojected2);
            // Every camera of the project is tested here, including cameras outside camsIds.
            for (int cam = 0; cam < numCameras; cam++)
            {
                if (!IsMarker2DReprojectionOK(
                        misdetCutOffDistAbs,
                        frame,
                        project,
                        cam,
                        marker,
                        intersectionMarker))
                {
                    misdetectedCount[i]++;
                    misdetected[i, cam] = true;
                }
                else
                {
                    misdetected[i, cam] = false;
                }
            }
        }

        int bestIntersection = -1;
        // Ranking: the fewest rejecting cameras wins, and ties go to the smaller gap. Example:
        // pair A, rejected by 1 camera with gap 5, beats pair B, rejected by 2 cameras with gap 1.
        for (int m = 0; m < numPossibleIntersections; m++)
        {
            if (Math.Abs(rayCosines[m]) < 0.995)
            {
                if (bestIntersection == -1 ||
                    misdetectedCount[bestIntersection] > misdetectedCount[m] ||
                    (misdetectedCount[bestIntersection] == misdetectedCount[m] &&
                     intersectionGaps[bestIntersection] > intersectionGaps[m]))
                {
                    bestIntersection = m;
                }
            }
        }

        CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
        if (calibFrame.Occlusion == null)
            calibFrame.Occlusion = new bool[numCameras, project.GetMarkersPerFrame()];

        // Only selected cameras are written; the others keep their earlier value, which is false
        // in a freshly allocated array. If no pair qualified, every selected camera is marked
        // occluded.
        for (int cam = 0; cam < numCameras; cam++)
        {
            if (camsIds.Contains(cam))
            {
                if (bestIntersection >= 0)
                {
                    calibFrame.Occlusion[cam, marker] = misdetected[bestIntersection, cam];
                }
                else
                {
                    calibFrame.Occlusion[cam, marker] = true;
                }
            }
        }

        if (bestIntersection < 0)
        {
            return null;
        }
        return intersectionMarkers[bestIntersection];
    }

    /// <summary>
    /// Runs DetectFrameOcclusions frame by frame, in order, for each marker, feeding each frame's
    /// chosen point into the next, so frame order matters. A frame without 2D data drops that
    /// frame's whole Occlusion array and breaks the chain, so the next frame ranks pairs by their
    /// own ray gaps.
    /// </summary>
    public void UpdateOcclusionFlags(float occlusionPointDist)
    {
        for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
        {
            Vector3? cert = null;
            for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
            {
                if (project.GetCalibrationFrames()[frame].MarkerPositions2D != null)
                    cert = DetectFrameOcclusions(frame, occlusionPointDist, cert, marker);
                else
                {
                    project.GetCalibrationFrames()[frame].Occlusion = null;
                    cert = null;
                }
            }
        }
    }

    /// <summary>
    /// Span of valid inlier markers along the fitted principal direction.
    /// </summary>
    public static float ComputeSpanAlongAxis(MotionProject project)
    {
        zalleLixMath.Vector3d axis = GetPrincipalDirection(project);
        return SpanAlongDirection(new Vector3((float)axis.X, (float)axis.Y, (float)axis.Z), project);
    }

    /// <summary>
    /// A null Occlusion array means no camera is flagged.
    /// </summary>
    private static bool IsOccludedInAnyCamera(CalibrationFrame calibFrame, int marker)
    {
        if (calibFrame.Occlusion != null)
        {
            for (int camera = 0; camera < calibFrame.Occlusion.GetLength(0); camera++)
            {
                if (calibFrame.Occlusion[camera, marker])
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Largest value of Normal·p + D over valid markers not occluded in any camera; it is a signed
    /// distance when Normal has unit length. Points on the negative side never raise the result
    /// above its starting 0, so a cloud entirely behind the plane yields 0.
    /// </summary>
    public static float ComputeMaxPlaneDistance(MotionProject project, SharpDX.Plane markerPlane)
    {
        float maxDist = 0;
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            for (int m = 0; m < calibFrame.MarkerPosition3DValid.Length; m++)
            {
                if (calibFrame.MarkerPosition3DValid[m] && !IsOccludedInAnyCamera(calibFrame, m))
                {
                    float pToP = Vector3.Dot(markerPlane.Normal, calibFrame.MarkerPosition3D[m]) + markerPlane.D;
                    if (pToP > maxDist)
                        maxDist = pToP;
                }
            }
        }
        return maxDist;
    }

    /// <summary>
    /// Rescales so the span becomes new_scale: a span of 2.5 with new_scale 1.0 multiplies the
    /// camera system scale by 0.4. A span of zero or less leaves the project unchanged.
    /// </summary>
    public static void ScaleToSpan(MotionProject project, float new_scale)
    {
        float currScale = ComputeSpanAlongAxis(project);
        if (currScale <= 0)
            return;

        ScaleCameraSystem(new_scale / currScale, project);
    }

    /// <summary>
    /// Same as ScaleToSpan, but uses the largest plane distance as the current size.
    /// </summary>
    public static void ScaleToPlaneDistance(MotionProject project, SharpDX.Plane markerPlane, float new_scale)
    {
        float currScale = ComputeMaxPlaneDistance(project, markerPlane);
        if (currScale <= 0)
            return;

        ScaleCameraSystem(new_scale / currScale, project);
    }

    /// <summary>
    /// Projects each valid inlier marker onto direction and returns the maximum minus the minimum.
    /// With no such markers, both extremes keep their starting values and the result is negative,
    /// which ScaleToSpan treats as a no-op.
    /// </summary>
    private static float SpanAlongDirection(Vector3 direction, MotionProject project)
    {
        double minProj = double.MaxValue;
        double maxProj = double.MinValue;
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            for (int m = 0; m < calibFrame.MarkerPosition3D.Length; m++)
            {
                if (calibFrame.MarkerPosition3DValid[m] && calibFrame.IsInlier[m])
                {
                    Vector3 pos3D = calibFrame.MarkerPosition3D[m];
                    float proj = Vector3.Dot(direction, pos3D);
                    if (proj < minProj)
                        minProj = proj;
                    if (proj > maxProj)
                        maxProj = proj;
                }
            }
        }
        return (float)(maxProj - minProj);
    }

    /// <summary>
    /// When the fit reports TotalWeight 0, the result falls back to UnitY.
    /// </summary>
    public static zalleLixMath.Vector3d GetPrincipalDirection(MotionProject project)
    {
        PrincipalAxes.AxisFit axisFit = FitPrincipalAxis(project);
        if (axisFit.TotalWeight == 0)
            return zalleLixMath.Vector3d.UnitY;
        else
            return PickDominantAxis(axisFit);
    }

    /// <summary>
    /// Scores each fitted axis by the absolute value of its | combination with UnitY and keeps the
    /// largest. If Axis1 and Axis2 tie, Axis2 is kept unless Axis3 scores higher. The chosen axis
    /// is negated if needed so that its | value with UnitY is not negative.
    /// </summary>
    public static zalleLixMath.Vector3d PickDominantAxis(PrincipalAxes.AxisFit axisFit)
    {
        double az = Math.Abs(axisFit.Axis1 | zalleLixMath.Vector3d.UnitY);
        double bz = Math.Abs(axisFit.Axis2 | zalleLixMath.Vector3d.UnitY);
        double cz = Math.Abs(axisFit.Axis3 | zalleLixMath.Vector3d.UnitY);

        zalleLixMath.Vector3d mostOrthogonal =
            az > bz ?
                cz > az ? axisFit.Axis3 : axisFit.Axis1 :
                cz > bz ? axisFit.Axis3 : axisFit.Axis2;

        return ((mostOrthogonal | zalleLixMath.Vector3d.UnitY) < 0 ? -mostOrthogonal : mostOrthogonal);
    }

    /// <summary>
    /// Collects valid inlier markers that are not occluded in any camera over the region and fits
    /// principal axes to them; with no such markers it returns default(AxisFit).
    /// </summary>
    public static PrincipalAxes.AxisFit FitPrincipalAxis(MotionProject project)
    {
        List<zalleLixMath.Vector3d> markers = new List<zalleLixMath.Vector3d>();
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            for (int m = 0; m < calibFrame.MarkerPosition3DValid.Length; m++)
            {
                if (calibFrame.MarkerPosition3DValid[m] && calibFrame.IsInlier[m] && !IsOccludedInAnyCamera(calibFrame, m))
                {
                    markers.Add(VectorConversions.ToZalleLixMathVector3d(calibFrame.MarkerPosition3D[m]));
                }
            }
        }
        if (markers.Count > 0)
            return PrincipalAxes.ComputePrincipalAxes(markers.ToArray());
        else
            return default(PrincipalAxes.AxisFit);
    }

    /// <summary>
    /// Like FitPrincipalAxis, but filters only on validity and on the excluded (frame, marker)
    /// tuples; inlier and occlusion flags are ignored. Each marker scans the whole exclusion array.
    /// </summary>
    public static PrincipalAxes.AxisFit FitAxisExcludingPairs(MotionProject project, Tuple<int, int>[] excludedMarkers)
    {
        List<zalleLixMath.Vector3d> markers = new List<zalleLixMath.Vector3d>();
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            CalibrationFrame calibFrame = project.GetCalibrationFrames()[frame];
            for (int m = 0; m < calibFrame.MarkerPosition3DValid.Length; m++)
            {
                if (calibFrame.MarkerPosition3DValid[m] && !excludedMarkers.Any(id => id.Item1 == frame && id.Item2 == m))
                {
                    markers.Add(VectorConversions.ToZalleLixMathVector3d(calibFrame.MarkerPosition3D[m]));
                }
            }
        }
        if (markers.Count > 0)
            return PrincipalAxes.ComputePrincipalAxes(markers.ToArray());
        else
            return default(PrincipalAxes.AxisFit);
    }

    /// <summary>
    /// Multiplies the header's CameraSystemScale by scaleFactor, so repeated calls compound, then
    /// asks the project to reapply the camera transform.
    /// </summary>
    public static void ScaleCameraSystem(float scaleFactor, MotionProject project)
    {
        project.GetCalibrationHeader().CameraSystemScale *= scaleFactor;
        project.ApplyCameraTransform(true);
    }

    /// <summary>
    /// Parallel worker for TriangulateFramesByMethod; each call touches only its own frame's
    /// markers.
    /// </summary>
    private void AverageFrameMarkers(int frame)
    {
        for (int m = 0; m < project.GetMarkersPerFrame(); m++)
            AverageMarkerPositions(frame, m);
    }
}
