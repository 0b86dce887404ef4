/*
 * Measures how well calibrated cameras agree by pairing blobs that two cameras saw in the same
 * calibration frame and comparing the pairs in world space. Compute walks the project's region of
 * interest and moves each kept blob's origin and normal through its camera's rotation and
 * position. It then averages the center distance and the angle between normals, and grades the
 * result with those averages and the number of frames kept blobs in two or more cameras.
 * RefineVisibility uses four times those averages as tolerances and rewrites each frame's blob
 * flags. VisibilityCache keeps the first copy of each frame's flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using evveTix.MotionCapture.Calibration;
using evveTix.Optics;

using SharpDX;

public sealed partial class CalibrationSummary
{
    /// <summary>
    /// False for Empty, which is the only user of the parameterless constructor; the data
    /// constructor sets it to true.
    /// </summary>
    private bool isValid;
    private int frameCount;
    private double meanAngleRadians;
    private double meanDistance;
    /// <summary>
    /// Returned whenever there is nothing to measure: every value is zero and IsValid is false, so
    /// CalibrationQuality reports Failed because FrameCount is below 150.
    /// </summary>
    public static readonly CalibrationSummary Empty = new CalibrationSummary();
    public bool IsValid
    {
        get { return isValid; }
        private set { isValid = value; }
    }
    public int FrameCount
    {
        get { return frameCount; }
        private set { frameCount = value; }
    }
    public double MeanAngleRadians() { return meanAngleRadians; }
    private void SetMeanAngleRadians(double value) => meanAngleRadians = value;
    public double MeanDistance
    {
        get { return meanDistance; }
        private set { meanDistance = value; }
    }
    /// <summary>
    /// Converts the mean angle for the quality thresholds, e.g. 0.05 radians × 180 / π ≈ 2.86
    /// degrees.
    /// </summary>
    public double MeanAngleDegrees { get { return MeanAngleRadians() * 180 / Math.PI; } }
    public MultiCameraSystemCalibrationStatistics.Quality CalibrationQuality
    {
        get
        {
            // Perfect needs all three limits at once, e.g. distance 0.02, 3 degrees and 320
            // frames.
            if (MeanDistance <= 0.03 && MeanAngleDegrees <= 4 && FrameCount >= 300)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
            }
            // Breaching any single limit gives Failed; anything between the two bands is Good,
            // e.g. distance 0.04, 5 degrees and 200 frames.
            if (MeanDistance > 0.05 || MeanAngleDegrees > 6 || FrameCount < 150) return MultiCameraSystemCalibrationStatistics.Quality.Failed; return MultiCameraSystemCalibrationStatistics.Quality.Good;
        }
    }
    /// <summary>
    /// A null frame, or a frame without blob data, counts as not visible.
    /// </summary>
    internal static bool IsPartiallyVisible(CalibrationFrame frame)
    {
        return frame != null && frame.DetectedBlobs != null && IsPartiallyVisible(frame.DetectedBlobFlags);
    }
    /// <summary>
    /// A false flag marks a kept blob, so a camera counts once it has at least one false flag, and
    /// the inner loop stops at the first one. With [[true,false],[true],[false]], cameras 0 and 2
    /// count, giving 2 and true; null or empty input gives false.
    /// </summary>
    private static bool IsPartiallyVisible(bool[][] excluded)
    {
        int camerasWithBlobs = 0;
        if (excluded != null)
        {
            foreach (bool[] cameraFlags in excluded)
            {
                if (cameraFlags != null)
                {
                    foreach (bool flag in cameraFlags)
                        if (!flag)
                        {
                            camerasWithBlobs++;
                            break;
                        }
                }
            }
        }
        return camerasWithBlobs > 1;
    }
    /// <summary>
    /// Returns Empty for a missing project or frame list, for any frame in the range without blob
    /// data, and when no blob pair was compared.
    /// </summary>
    internal static CalibrationSummary Compute(MotionProject project)
    {
        if (project == null || project.GetCalibrationFrames() == null)
        {
            return Empty;
        }
        int firstIndex, firstBlob, secondBlob;
        CalibrationFrame frame;
        int secondIndex;
        double angleSum, distanceSum;
        int pairCount;
        List<Camera> cameras;
        int validFrames;
        int frameIndex;
        double angle;
        BlobFinder.BlobEllipse[] firstBlobs, secondBlobs;
        Camera firstCamera, secondCamera;
        Vector3 firstCenter, firstNormal;
        validFrames = 0;
        pairCount = 0;
        angleSum = 0;
        distanceSum = 0;
        cameras = project.GetCameras();
        // Both ends of the range are inclusive.
        for (frameIndex = project.RegionOfInterest.BeginFrame; frameIndex <= project.RegionOfInterest.EndFrame; frameIndex++)
        {
            frame = project.GetCalibrationFrames()[frameIndex];
            if (frame.DetectedBlobs == null)
                return Empty;
            // Frames where fewer than two cameras keep a blob are skipped and are not counted in
            // FrameCount.
            if (IsPartiallyVisible(frame))
            {
                validFrames++;
                // Each unordered camera pair is visited once; camera indices line up with the
                // per-camera arrays of DetectedBlobs and DetectedBlobFlags.
                for (firstIndex = 0; firstIndex < cameras.Count - 1; firstIndex++)
                    for (secondIndex = firstIndex + 1; secondIndex < cameras.Count; secondIndex++)
                    {
                        firstCamera = cameras[firstIndex];
                        secondCamera = cameras[secondIndex];
                        firstBlobs = frame.DetectedBlobs[firstIndex];
                        bool[] firstExcluded;
                        secondBlobs = frame.DetectedBlobs[secondIndex];
                        bool[] secondExcluded;
                        firstExcluded = frame.DetectedBlobFlags[firstIndex];
                        secondExcluded = frame.DetectedBlobFlags[secondIndex];
                        for (firstBlob = 0; firstBlob < firstBlobs.Length; firstBlob++)
                        {
                            if (!firstExcluded[firstBlob])
                            {
                                for (secondBlob = 0; secondBlob < secondBlobs.Length; secondBlob++)
                                {
                                    // Blobs are paired by index: when the second camera has more
                                    // blobs, pairs with firstBlob <= secondBlob are taken, and
                                    // when it has fewer, pairs with firstBlob >= secondBlob. With
                                    // 2 and 3 blobs this gives (0,0), (0,1), (0,2), (1,1) and
                                    // (1,2); with equal counts both clauses hold, so every pair is
                                    // compared.
                                    if (!secondExcluded[secondBlob] && ((secondBlobs.Length >= firstBlobs.Length && firstBlob <= secondBlob) || (secondBlobs.Length <= firstBlobs.Length && firstBlob >= secondBlob)))
                                    {
                                        BlobFinder.BlobEllipse first = firstBlobs[firstBlob];
                                        firstCenter = Vector3dExtensions.ToVector3(first.Origin);
                                        firstNormal = Vector3dExtensions.ToVector3(first.Normal);
                                        // Normals are flipped to point toward negative Z before
                                        // rotation, so both blobs of a pair use the same side.
                                        if (firstNormal.Z > 0)
                                        {
                                            firstNormal = -firstNormal;
                                        }
                                        BlobFinder.BlobEllipse second = secondBlobs[secondBlob];
                                        Vector3 secondCenter, secondNormal;
                                        secondCenter = Vector3dExtensions.ToVector3(second.Origin);
                                        secondNormal = Vector3dExtensions.ToVector3(second.Normal);
                                        if (secondNormal.Z > 0)
                                        {
                                            secondNormal = -secondNormal;
                                        }
                                        // Centers get rotation and translation into world space,
                                        // while normals get only the rotation because they are
                                        // directions.
                                        firstCenter = Vector3.Transform(firstCenter, firstCamera.Rotation) + firstCamera.Position;
                                        secondCenter = Vector3.Transform(secondCenter, secondCamera.Rotation) + secondCamera.Position;
                                        firstNormal = Vector3.Transform(firstNormal, firstCamera.Rotation);
                                        secondNormal = Vector3.Transform(secondNormal, secondCamera.Rotation);
                                        // The dot product is clamped to [-1, 1], so rounding just
                                        // outside that range cannot make Acos return NaN.
                                        angle = Math.Acos(Math.Min(1f, Math.Max(-1f, Vector3.Dot(firstNormal, secondNormal))));
                                        // Folding angles above 90 degrees treats opposite normals
                                        // as aligned, e.g. 170 degrees becomes 10.
                                        if (angle > Math.PI / 2)
                                        {
                                            angle = Math.PI - angle;
                                        }
                                        double distance;
                                        distance = (firstCenter - secondCenter).Length();
                                        distanceSum += Math.Abs(distance);
                                        angleSum += Math.Abs(angle);
                                        pairCount++;
                                    }
                                }
                            }
                        }
                    }
            }
        }
        // With no matched pairs there is nothing to average, so the summary is Empty.
        if (pairCount == 0)
            return Empty;
        // Turns the sums into means; pairCount is not zero at this point.
        distanceSum /= pairCount;
        angleSum /= pairCount;
        return new CalibrationSummary(validFrames, angleSum, distanceSum);
    }
    private CalibrationSummary()
    {
    }
    private CalibrationSummary(int frameCount, double meanAngleRadians, double meanDistance)
    {
        IsValid = true;
        FrameCount = frameCount;
        SetMeanAngleRadians(meanAngleRadians);
        MeanDistance = meanDistance;
    }
    /// <summary>
    /// Rewrites frame.DetectedBlobFlags in place for every frame in the region of interest, so a
    /// later Compute on the same project reads the refined flags. Tolerances are four times this
    /// summary's means, e.g. a mean distance of 0.01 allows 0.04; on Empty both tolerances are
    /// zero. The cache is used without a null check.
    /// </summary>
    internal void RefineVisibility(MotionProject project, VisibilityCache cache)
    {
        int firstIndex, firstBlob, secondBlob;
        List<Camera> cameras;
        int secondIndex;
        Vector3 firstNormal, secondNormal;
        int cameraIndex, blobIndex, frameIndex, matchIndex;
        CalibrationFrame frame;
        bool[][] excluded, matched;
        BlobFinder.BlobEllipse[] firstBlobs, secondBlobs;
        double angle;
        Camera firstCamera, secondCamera;
        Vector3 firstCenter, secondCenter;
        if (project == null)
            return;
        double maxDistance;
        maxDistance = 4 * MeanDistance;
        double maxAngle;
        maxAngle = 4 * MeanAngleRadians();
        cameras = project.GetCameras();
        for (frameIndex = project.RegionOfInterest.BeginFrame; frameIndex <= project.RegionOfInterest.EndFrame; frameIndex++)
        {
            frame = project.GetCalibrationFrames()[frameIndex];
            // Flags are read from the cache, not the frame, so a frame refined earlier is judged
            // again against its first copy rather than its already narrowed flags.
            excluded = cache.GetVisibility(project, frameIndex);
            // A null entry from the cache counts as not visible and leaves the frame unchanged.
            if (IsPartiallyVisible(excluded))
            {
                // Holds one matched flag per blob, starting false, sized from the frame's current
                // flag arrays.
                matched = new bool[cameras.Count][];
                for (matchIndex = 0; matchIndex < cameras.Count; matchIndex++)
                {
                    matched[matchIndex] = new bool[frame.DetectedBlobFlags[matchIndex].Length];
                }
                bool[] firstExcluded, firstMatched, secondExcluded, secondMatched;
                for (firstIndex = 0; firstIndex < cameras.Count - 1; firstIndex++)
                    for (secondIndex = firstIndex + 1; secondIndex < cameras.Count; secondIndex++)
                    {
                        firstCamera = cameras[firstIndex];
                        secondCamera = cameras[secondIndex];
                        firstBlobs = frame.DetectedBlobs[firstIndex];
                        firstExcluded = excluded[firstIndex];
                        firstMatched = matched[firstIndex];
                        secondBlobs = frame.DetectedBlobs[secondIndex];
                        secondExcluded = excluded[secondIndex];
                        secondMatched = matched[secondIndex];
                        for (firstBlob = 0; firstBlob < firstBlobs.Length; firstBlob++)
                        {
                            if (!firstExcluded[firstBlob])
                            {
                                for (secondBlob = 0; secondBlob < secondBlobs.Length; secondBlob++)
                                {
                                    // Uses the same index pairing rule as Compute.
                                    if (!secondExcluded[secondBlob] && ((secondBlobs.Length >= firstBlobs.Length && firstBlob <= secondBlob) || (secondBlobs.Length <= firstBlobs.Length && firstBlob >= secondBlob)))
                                    {
                                        BlobFinder.BlobEllipse first = firstBlobs[firstBlob];
                                        firstCenter = Vector3dExtensions.ToVector3(first.Origin);
                                        firstNormal = Vector3dExtensions.ToVector3(first.Normal);
                                        if (firstNormal.Z > 0)
                                        {
                                            firstNormal = -firstNormal;
                                        }
                                        BlobFinder.BlobEllipse second = secondBlobs[secondBlob];
                                        secondCenter = Vector3dExtensions.ToVector3(second.Origin);
                                        secondNormal = Vector3dExtensions.ToVector3(second.Normal);
                                        if (secondNormal.Z > 0)
                                        {
                                            secondNormal = -secondNormal;
                                        }
                                        firstCenter = Vector3.Transform(firstCenter, firstCamera.Rotation) + firstCamera.Position;
                                        secondCenter = Vector3.Transform(secondCenter, secondCamera.Rotation) + secondCamera.Position;
                                        firstNormal = Vector3.Transform(firstNormal, firstCamera.Rotation);
                                        secondNormal = Vector3.Transform(secondNormal, secondCamera.Rotation);
                                        angle = Math.Acos(Math.Min(1f, Math.Max(-1f, Vector3.Dot(firstNormal, secondNormal))));
                                        if (angle > Math.PI / 2)
                                        {
                                            angle = Math.PI - angle;
                                        }
                                        // A blob counts as matched if it lies within both
                                        // tolerances of any blob in any other camera.
                                        if (Math.Abs((firstCenter - secondCenter).Length()) <= maxDistance && Math.Abs(angle) <= maxAngle)
                                        {
                                            firstMatched[firstBlob] = true;
                                            secondMatched[secondBlob] = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                bool[] original, found;
                for (cameraIndex = 0; cameraIndex < cameras.Count; cameraIndex++)
                {
                    original = excluded[cameraIndex];
                    bool[] target;
                    target = frame.DetectedBlobFlags[cameraIndex];
                    found = matched[cameraIndex];
                    for (blobIndex = 0; blobIndex < target.Length; blobIndex++)
                    {
                        // A blob ends up excluded if it was excluded in the cached copy or found
                        // no match; a kept but unmatched blob becomes excluded, and a kept and
                        // matched blob stays kept.
                        target[blobIndex] = original[blobIndex] || !found[blobIndex];
                    }
                }
            }
        }
    }
    /// <summary>
    /// Holds one copy of each frame's blob flags, keyed by frame index and made on the first
    /// request; later calls return that same array even after the frame's own flags change.
    /// </summary>
    internal sealed class VisibilityCache
    {
        private readonly System.Collections.Generic.Dictionary<int, bool[][]> cache = new System.Collections.Generic.Dictionary<int, bool[][]>();
        public VisibilityCache()
        {
        }
        public bool[][] GetVisibility(MotionProject project, int frameIndex)
        {
            evveTix.MotionCapture.Calibration.CalibrationFrame frame;
            // A null frame yields null, and nothing is cached for it.
            frame = project.GetCalibrationFrames()[frameIndex]; if (frame == null)
                return null;
            bool[][] flags;
            if (!cache.TryGetValue(frameIndex, out flags))
            {
                // The flags are copied element by element, so later writes to the frame's flags
                // leave the cached arrays untouched.
                flags = new bool[frame.DetectedBlobFlags.Length][];
                for (int camera = 0; camera < flags.Length; camera++)
                {
                    flags[camera] = new bool[frame.DetectedBlobFlags[camera].Length];
                    for (int blob = 0; blob < flags[camera].Length; blob++)
                    {
                        flags[camera][blob] = frame.DetectedBlobFlags[camera][blob];
                    }
                }
                cache[frameIndex] = flags;
            }
            return flags;
        }
    }
}
