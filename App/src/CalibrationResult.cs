/*
 * Builds a gold pulsing glow effect, and computes statistics and quality grades for a multi-camera
 * calibration from a motion project's calibration frames. The static methods read and rewrite
 * per-frame marker state inside the project's region of interest. ResetFrames clears positions,
 * marks every marker as an inlier and unoccludes every view. UpdateInliers keeps the views whose
 * world points agree and marks the rest occluded. FillMarkerPositions averages visible views into
 * a world position. CreateFromCameras walks the same frames to gather pairwise errors, occlusion
 * counts and a bounding box, which the constructor reduces to the values the quality properties
 * grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using SharpDX;
using evveTix.Optics;
using evveTix.MotionCapture.Calibration;

/// <summary>
/// Creates a gold glow effect that pulses twice.
/// </summary>
static class GlowEffectFactory
{
    /// <summary>
    /// The returned drop shadow already has its opacity animated. It fades in over half a second,
    /// holds at full strength for another half, and fades out by 1.5 s; the cycle runs twice, about
    /// 3 s in all. Because the last keyframe is 0, the glow ends invisible.
    /// </summary>
    public static System.Windows.Media.Effects.Effect CreateGlowEffect()
    {
        DoubleAnimationUsingKeyFrames animation = null;
        // ShadowDepth 0 centres the shadow under the element so it surrounds it as a halo instead
        // of falling to one side, and the base opacity of 0 keeps it hidden outside the animation.
        DropShadowEffect glow = new DropShadowEffect
        {
            Color = Colors.Gold,
            ShadowDepth = 0,
            BlurRadius = 7,
            Opacity = 0,
        };
        var keyFrames = new DoubleAnimationUsingKeyFrames();
        keyFrames.KeyFrames.Add(new LinearDoubleKeyFrame(0,
                                    KeyTime.FromTimeSpan(new TimeSpan(0, 0, seconds: 0))));
        keyFrames.KeyFrames.Add(new LinearDoubleKeyFrame(1,
                                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
        keyFrames.KeyFrames.Add(new LinearDoubleKeyFrame(1,
                                    KeyTime.FromTimeSpan(new TimeSpan(0, 0, seconds: 1))));
        keyFrames.KeyFrames.Add(new LinearDoubleKeyFrame(0,
                                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.5))));

        // A count of 2 plays the 1.5 s timeline twice, which gives the two pulses.
        keyFrames.RepeatBehavior = new RepeatBehavior(2);
        animation = keyFrames;
        glow.BeginAnimation(DropShadowEffect.OpacityProperty, animation);
        return glow;
    }
}

/// <summary>
/// Quality statistics of a multi-camera calibration, computed from the
/// calibration frames of a project.
/// </summary>
public sealed class CalibrationResult
{
    /// <summary>
    /// Result whose fields all keep their defaults; it is returned whenever data is missing or no
    /// correspondence was found. Zero inliers and a zero baseline grade Failed, while a zero mean
    /// error and zero coverage grade Perfect.
    /// </summary>
    public static readonly CalibrationResult Empty = new CalibrationResult();

    private int inlierCount = 0;
    private double meanError = 0;
    /// <summary>
    /// Largest occlusion count of any single camera and marker pair across the scanned frames;
    /// ViewCoverage is built from it.
    /// </summary>
    private int maxViews = 0;
    /// <summary>
    /// Per-axis extent of the world-space bounding box of the visible inlier points; stays zero
    /// when no frame had an inlier.
    /// </summary>
    private Vector3 baseline = new Vector3();
    private static readonly float[] markerErrorOffsets;
    /// <summary>
    /// Markers per frame; any value above 1 cuts the InlierQuality limits to a third.
    /// </summary>
    private int markerCount = 1; // Applicable markers

    private CalibrationResult()
    {
    }

    /// <summary>
    /// Reduces the per-marker sums from CreateFromCameras to the stored statistics. That caller
    /// only constructs a result when some correspondence count is non-zero, so the divisions below
    /// never see a zero total. With a single marker, its one count is therefore positive.
    /// </summary>
    private CalibrationResult(int the_NumMarkers, int num_inliers, double[] a_SkewResidual, int[] num_2viewCorrespondences,
        int[,] num_occludedMarkers, Vector3 minBB, Vector3 maxBB)
    {
        this.markerCount = the_NumMarkers;
        InlierCount = num_inliers;

        // One marker: the mean is its summed pair distance over its pair count, so 3.2 over 64
        // pairs gives 0.05.
        if (a_SkewResidual.Length == 1)
        {
            MeanError = a_SkewResidual[0] / num_2viewCorrespondences[0];
        }
        else
        {
            // Several markers: residuals and counts are pooled before dividing, so markers with
            // more pairs weigh more. Residuals 2.0 and 1.0 with counts 40 and 10 give 3.0 / 50 =
            // 0.06, not the 0.075 that averaging the per-marker means would give.
            MeanError = 0.0;
            int totalCorrespondences = 0;
            for (int i = 0; i < a_SkewResidual.Length; ++i)
            {
                // Per marker, an offset times sqrt(2) is taken off each correspondence before the
                // total is divided by all correspondences. No offsets are set, so none is taken off.
                float offset = markerErrorOffsets != null ? markerErrorOffsets[i] : 0f;
                MeanError += a_SkewResidual[i] - Math.Sqrt(2) * offset * num_2viewCorrespondences[i];
                totalCorrespondences += num_2viewCorrespondences[i];
            }

            MeanError /= totalCorrespondences;
        }

        // Scans every camera and marker occlusion count and keeps the largest.
        SetMaxViews(0);
        for (int i = 0; i < num_occludedMarkers.GetLength(0); ++i)
        {
            for (int j = 0; j < num_occludedMarkers.GetLength(1); ++j)
            {
                SetMaxViews(Math.Max(GetMaxViews(), num_occludedMarkers[i, j]));
            }
        }

        // Without a calibrated frame, minBB and maxBB would still hold their float extremes, so
        // the baseline is only set when some frame counted.
        if (num_inliers > 0)
        {
            SetBaseline(new Vector3(maxBB.X - minBB.X,
                maxBB.Y - minBB.Y,
                maxBB.Z - minBB.Z));
        }
    }

    public bool HasInliers
    {
        get { return InlierCount > 0; }
    }

    public int InlierCount
    {
        get { return this.inlierCount; }
        private set { this.inlierCount = value; }
    }

    public double MeanError
    {
        get { return this.meanError; }
        private set { this.meanError = value; }
    }

    public int GetMaxViews()
    {
        return this.maxViews;
    }

    private void SetMaxViews(int value)
    {
        this.maxViews = value;
    }

    /// <summary>
    /// The largest camera-and-marker occlusion count as a percentage of calibrated frames, so a
    /// higher value means some camera missed a marker more often. For example, 45 occlusions over
    /// 150 frames gives 30.
    /// </summary>
    public double ViewCoverage
    {
        get
        {
            // Guards the division; Empty and results without calibrated frames report 0.
            if (InlierCount > 0)
            {
                return GetMaxViews() * 100.0 / InlierCount;
            }
            return 0;
        }
    }

    public Vector3 GetBaseline()
    {
        return this.baseline;
    }

    private void SetBaseline(Vector3 value)
    {
        this.baseline = value;
    }

    /// <summary>
    /// Shortest side of the bounding box, so a volume that is flat along any one axis grades low
    /// even if the other sides are wide.
    /// </summary>
    public double MinBaselineAxis
    {
        get { return Math.Min(GetBaseline().X, Math.Min(GetBaseline().Y, GetBaseline().Z)); }
    }

    /// <summary>
    /// Grades the number of calibrated frames. With one marker the limits are 200 and 500; with
    /// several they shrink to 66 and 165. So 150 frames grade Good with three markers but Failed
    /// with one.
    /// </summary>
    public MultiCameraSystemCalibrationStatistics.Quality InlierQuality
    {
        get
        {
            float scale = markerCount > 1 ? 0.33f : 1f;
            if (InlierCount < 200f * scale)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Failed;
            }
            if (InlierCount < 500f * scale)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Good;
            }
            return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
        }
    }

    /// <summary>
    /// Both tests are strict, so a mean of exactly 0.05 still grades Perfect and exactly 0.08
    /// grades Good.
    /// </summary>
    public MultiCameraSystemCalibrationStatistics.Quality ErrorQuality
    {
        get
        {
            if (MeanError > 0.08)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Failed;
            }
            if (MeanError > 0.05)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Good;
            }
            return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
        }
    }

    /// <summary>
    /// Grades the shortest bounding-box side; Empty's zero baseline falls in the Failed band.
    /// </summary>
    public MultiCameraSystemCalibrationStatistics.Quality BaselineQuality
    {
        get
        {
            double minAxis = MinBaselineAxis;
            if (minAxis < 0.5)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Failed;
            }
            if (minAxis < 1.0)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Good;
            }
            return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
        }
    }

    /// <summary>
    /// Higher coverage grades worse. The 30 from the ViewCoverage example is not above 30, so it
    /// still grades Perfect.
    /// </summary>
    public MultiCameraSystemCalibrationStatistics.Quality CoverageQuality
    {
        get
        {
            if (ViewCoverage > 60)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Failed;
            }
            if (ViewCoverage > 30)
            {
                return MultiCameraSystemCalibrationStatistics.Quality.Good;
            }
            return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
        }
    }

    /// <summary>
    /// Combines the four grades by taking whichever sorts lowest in the Quality enum, so one grade
    /// can decide the overall result regardless of the others.
    /// </summary>
    public MultiCameraSystemCalibrationStatistics.Quality CalibrationQuality
    {
        get
        {
            var qualities = new List<MultiCameraSystemCalibrationStatistics.Quality>();
            qualities.Add(InlierQuality);
            qualities.Add(ErrorQuality);
            qualities.Add(BaselineQuality);
            qualities.Add(CoverageQuality);
            return qualities.Min();
        }
    }

    /// <summary>
    /// Hands CreateFromCameras the cameras as produced by each one's Clone. A null project yields a
    /// null array, which that method answers with Empty.
    /// </summary>
    internal static CalibrationResult CreateFromData(MotionProject a_core)
    {
        Camera[] cameras = a_core == null
            ? null
            : a_core.GetCameras().Select(z => z.Clone()).ToArray();
        return CreateFromCameras(a_core, cameras);
    }

    /// <summary>
    /// Scans the region of interest, both bounds inclusive. For each inlier marker, every
    /// non-occluded view's camera-space point is moved into world space by rotating it and adding
    /// the camera position. The distance between each pair of such points is added to the marker's
    /// residual, occluded views are counted per camera, and the visible points grow a bounding box.
    /// A frame with at least one inlier marker counts as calibrated.
    /// </summary>
    internal static CalibrationResult CreateFromCameras(MotionProject a_core, Camera[] a_cameras)
    {
        // Missing project, cameras or frames give Empty instead of partial statistics.
        if (a_core == null || a_cameras == null || a_core.GetCalibrationFrames() == null)
        {
            return Empty;
        }

        // Number of validly calibrated frames
        int the_num_calibratedFrames = 0;

        // The number of two-view correspondences, per marker
        var correspondenceCounts = new int[a_core.GetMarkersPerFrame()];
        var the_view2viewSkewError = new double[a_core.GetMarkersPerFrame()];

        // Occlusion counts with cameras as rows and markers as columns; the constructor takes the
        // largest entry.
        int[,] occlusions = new int[a_core.GetCameras().Count, a_core.GetMarkersPerFrame()];
        // Starting the corners at the opposite float extremes lets the first visible point set
        // both of them.
        Vector3 minBB = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxBB = new Vector3(float.MinValue, float.MinValue, float.MinValue);


        for (int frameIndex = a_core.RegionOfInterest.BeginFrame;
            frameIndex <= a_core.RegionOfInterest.EndFrame;
            frameIndex++)
        {
            var currentFrame = a_core.GetCalibrationFrames()[frameIndex];

            // A frame without camera-space points ends the whole scan with Empty, even after
            // earlier frames were processed.
            if (currentFrame.CameraPositions3D == null)
            {
                return Empty;
            }
            bool hasInlier = false;
            // For each marker
            for (int markerIndex = 0; markerIndex < a_core.GetMarkersPerFrame(); ++markerIndex)
            {
                if (currentFrame.IsInlier[
                    markerIndex])
                {
                    hasInlier = true;

                    // TWO view correspondences
                    for (int viewIndex = 0; viewIndex < a_cameras.Length - 1; ++viewIndex)
                    {
                        // Each unordered pair of visible views is visited once because the inner
                        // loop starts after the outer view. Three visible cameras give 3 pairs;
                        // four give 6.
                        if (!currentFrame.Occlusion[viewIndex, markerIndex])
                        {
                            var cam = a_cameras[viewIndex];
                            var firstPoint = currentFrame.CameraPositions3D[viewIndex, markerIndex];
                            {
                                firstPoint = Vector3.Transform(firstPoint, cam.Rotation) + cam.Position;
                            }

                            for (int subViewIndex = viewIndex + 1; subViewIndex < a_cameras.Length; ++subViewIndex)
                            {
                                if (!currentFrame.Occlusion[subViewIndex, markerIndex])
                                {
                                    var otherCam = a_cameras[subViewIndex];
                                    var which = currentFrame.CameraPositions3D[subViewIndex, markerIndex];
                                    {
                                        which = Vector3.Transform(which, otherCam.Rotation) + otherCam.Position;
                                    }
                                    // 2 View correspondence
                                    the_view2viewSkewError[markerIndex] += (firstPoint - which).Length();
                                    // Each pair adds one to the marker's count, which the
                                    // constructor divides the summed distances by.
                                    correspondenceCounts[markerIndex]++;
                                }
                            }
                        }
                    }

                    // Occlusion, BB
                    for (int viewIndex = 0; viewIndex < a_cameras.Length; ++viewIndex)
                    {
                        // Occluded views only add to the occlusion counts, and only visible views
                        // grow the bounding box.
                        if (currentFrame.Occlusion[viewIndex, markerIndex])
                        {
                            occlusions[viewIndex, markerIndex]++;
                        }
                        else
                        {
                            var cam = a_cameras[viewIndex];
                            var point = currentFrame.CameraPositions3D[viewIndex, markerIndex];
                            {
                                point = Vector3.Transform(point, cam.Rotation) + cam.Position;
                            }

                            // Get BB
                            minBB.X = Math.Min(minBB.X, point.X);
                            minBB.Y = Math.Min(minBB.Y, point.Y);
                            minBB.Z = Math.Min(minBB.Z, point.Z);

                            maxBB.X = Math.Max(maxBB.X, point.X);
                            maxBB.Y = Math.Max(maxBB.Y, point.Y);
                            maxBB.Z = Math.Max(maxBB.Z, point.Z);
                        }
                    }

                }
            }

            // Just check if frame is calibrated
            if (hasInlier)
            {
                // A frame counts once however many of its markers are inliers; this count becomes
                // InlierCount.
                the_num_calibratedFrames++;
            }

        }

        // With no pair in any frame there is nothing to average, so Empty is returned; this also
        // keeps the constructor's divisors non-zero.
        if (correspondenceCounts.All(x => x == 0))
        {
            return Empty;
        }

        return new CalibrationResult(a_core.GetMarkersPerFrame(), the_num_calibratedFrames, the_view2viewSkewError, correspondenceCounts, occlusions, minBB, maxBB);
    }

    /// <summary>
    /// Puts each marker of each frame in the region of interest back to its starting state:
    /// position zero and invalid, inlier, and seen by every camera. After this, UpdateInliers
    /// compares all views of a marker, since none starts out occluded.
    /// </summary>
    internal static void ResetFrames(MotionProject a_core)
    {
        // Reset points
        for (int frame_index = a_core.RegionOfInterest.BeginFrame;
                frame_index <= a_core.RegionOfInterest.EndFrame;
                frame_index++)
        {
            var current_frame = a_core.GetCalibrationFrames()[frame_index];
            for (int markerIndex = 0; markerIndex < a_core.GetMarkersPerFrame(); ++markerIndex)
            {
                current_frame.MarkerPosition3DValid[markerIndex] = false;
                current_frame.MarkerPosition3D[markerIndex] = Vector3.Zero;
                current_frame.IsInlier[markerIndex] = true; // Set as inlier
                // A frame without an occlusion table is left without one; otherwise only this
                // marker's column is cleared, for every camera row.
                if (current_frame.Occlusion != null)
                {
                    for (int j = 0; j < current_frame.Occlusion.GetLength(0); ++j)
                    {
                        current_frame.Occlusion[j, markerIndex] = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each frame that has camera-space points, stores each marker's world position as the mean
    /// of its world points and marks it valid. Frames without camera-space points are skipped and
    /// keep their earlier positions.
    /// </summary>
    internal static void FillMarkerPositions(MotionProject a_core)
    {
        if (a_core == null)
        {
            return;
        }

        if (a_core.GetCameras() == null ||
            a_core.GetCameras().Count == 0)
        {
            return;
        }
        else if (a_core.GetCalibrationFrames() == null)
        {
            return;
        }

        for (int frame_index = a_core.RegionOfInterest.BeginFrame;
            frame_index <= a_core.RegionOfInterest.EndFrame;
            frame_index++)
        {
            CalibrationFrame current_frame = a_core.GetCalibrationFrames()[frame_index];
            if (current_frame.CameraPositions3D == null)
            {
                continue;
            }

            for (int markerIndex = 0; markerIndex < a_core.GetMarkersPerFrame(); ++markerIndex)
            {
                Vector3 the_wrldPt3d = new Vector3();
                int num_cnt = 0;
                // Only inlier markers average their visible views. An outlier, or a marker hidden
                // from every camera, leaves num_cnt at 0.
                if (current_frame.IsInlier[markerIndex])
                {
                    for (int j = 0; j < a_core.GetCameras().Count; j++)
                    {
                        if (!current_frame.Occlusion[j, markerIndex])
                        {
                            Camera current_camera = a_core.GetCameras()[j];
                            var currentPoint = current_frame.CameraPositions3D[j, markerIndex];

                            // transformed into world space
                            currentPoint = Vector3.Transform(currentPoint, current_camera.Rotation) + current_camera.Position;
                            the_wrldPt3d += currentPoint;
                            num_cnt++;
                        }
                    }
                }

                // Falls back to averaging every camera, occluded or not, so each marker still
                // receives a position.
                if (num_cnt == 0)
                {
                    for (int j = 0; j < a_core.GetCameras().Count; ++j)
                    {
                        {
                            Camera current_camera = a_core.GetCameras()[j];
                            var currentPoint = current_frame.CameraPositions3D[j, markerIndex];

                            // transformed into world space
                            currentPoint = Vector3.Transform(currentPoint, current_camera.Rotation) + current_camera.Position;
                            the_wrldPt3d += currentPoint;
                            num_cnt++;
                        }
                    }
                }

                // Divides the sum by the number of views used. For example, world points (0,0,0)
                // and (2,0,4) give (1,0,2).
                the_wrldPt3d *= (1.0f / num_cnt);
                current_frame.MarkerPosition3D[markerIndex] = the_wrldPt3d;
                current_frame.MarkerPosition3DValid[markerIndex] = true;
            }
        }
    }

    /// <summary>
    /// Decides, per frame and marker, whether the cameras agree on the marker's position. With more
    /// than two cameras it also marks the views that disagree as occluded. handle_y_only compares
    /// world Y alone instead of the full 3D distance.
    /// </summary>
    internal static void UpdateInliers(MotionProject a_core, bool handle_y_only)
    {
        if (a_core == null)
        {
            return;
        }

        List<Camera> thecams = a_core.GetCameras();
        // World points per camera, reused across markers and frames. Occluded views keep stale
        // entries, but every later read skips occluded views.
        Vector3[] the_wrldPt3d = new Vector3[thecams.Count];
        // Room for every ordered camera pair, n times (n - 1). That is the most one marker can
        // fill, since each agreeing pair is stored in both directions.
        KeyValuePair<int, int>[] the_pairIndices = new KeyValuePair<int, int>[the_wrldPt3d.Length * (the_wrldPt3d.Length - 1)];

        for (int frame_index = a_core.RegionOfInterest.BeginFrame;
                frame_index <= a_core.RegionOfInterest.EndFrame;
                frame_index++)
        {
            CalibrationFrame currentFrame = a_core.GetCalibrationFrames()[frame_index];
            // Frames without camera-space points keep their inlier flags and occlusion unchanged.
            if (currentFrame.CameraPositions3D == null)
            {
                continue;
            }

            for (int markerIndex = 0; markerIndex < a_core.GetMarkersPerFrame(); ++markerIndex)
            {
                for (int i = 0; i < the_wrldPt3d.Length; i++)
                {
                    if (!currentFrame.Occlusion[i, markerIndex])
                    {
                        var cam = thecams[i];
                        Vector3 currentPoint = currentFrame.CameraPositions3D[i, markerIndex];
                        {
                            currentPoint = Vector3.Transform(currentPoint, cam.Rotation) + cam.Position;
                        }

                        the_wrldPt3d[i] = currentPoint;
                    }
                }

                int num_pairs = 0;
                // Pair up the views whose world points lie close to each other
                for (int i = 0; i < the_wrldPt3d.Length - 1; i++)
                {
                    if (currentFrame.Occlusion[i, markerIndex])
                    {
                        continue;
                    }

                    for (int j = i + 1; j < the_wrldPt3d.Length; j++)
                    {
                        if (currentFrame.Occlusion[j, markerIndex])
                        {
                            continue;
                        }

                        float distance = (handle_y_only) ?
                        (Math.Abs(the_wrldPt3d[i].Y - the_wrldPt3d[j].Y)) :
                        ((the_wrldPt3d[i] - the_wrldPt3d[j]).Length());

                        // Views closer than 0.25, or closer in Y alone when handle_y_only is set,
                        // count as agreeing.
                        if (distance < 0.250f)
                        {
                            the_pairIndices[num_pairs++] = new KeyValuePair<int, int>(i, j);
                            the_pairIndices[num_pairs++] = new KeyValuePair<int, int>(j, i);
                        }
                    }
                }

                // A marker is an inlier as soon as any two visible views agree.
                currentFrame.IsInlier[markerIndex] = num_pairs > 0;

                // With two cameras the one agreeing pair is kept as it is, and no view is pruned.
                if (currentFrame.IsInlier[markerIndex] && the_wrldPt3d.Length > 2)
                {
                    var inlierIndices = the_pairIndices.Take(num_pairs);

                    int the_maxInlier = -1;
                    int the_accumInlier = 0;
                    // Find index with most correspondences
                    for (int i = 0; i < the_wrldPt3d.Length; i++)
                    {
                        // Counts view i's agreeing partners. The strict comparison below keeps the
                        // lowest index on a tie.
                        int c_i = inlierIndices.Count(z => z.Key == i);

                        if (c_i > the_accumInlier)
                        {
                            the_maxInlier = i;
                            the_accumInlier = c_i;
                        }
                    }

                    if (the_maxInlier >= 0)
                    {
                        for (int i = 0; i < the_wrldPt3d.Length; i++)
                        {
                            if (currentFrame.Occlusion[i, markerIndex])
                            {
                                continue;
                            }

                            // Keeps the best-connected view and every view that agrees with it,
                            // and marks the rest occluded; views that were already occluded stay
                            // occluded. Example with three cameras, where A and B agree and C is
                            // far from both: A and B each have one partner, A wins the tie, B
                            // stays visible, and C becomes occluded.
                            currentFrame.Occlusion[i, markerIndex] =
                                (i == the_maxInlier) ?
                                (false) :
                                (inlierIndices.Any(z => z.Key == the_maxInlier && z.Value == i) == false);
                        }
                    }
                }
            }
        }
    }
}
