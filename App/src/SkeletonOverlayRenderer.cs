/*
 * Draws calibration-time body skeletons from one or all depth sensors as an overlay in a
 * CharacterViewport. On each Prepare it checks that the region of interest holds sensor skeletons
 * and gives each body id a stable color class. It then counts an upper bound of joint markers,
 * sizes the instance array and fills it: per-frame body centers or fused joints over the region,
 * then the full skeleton of the current frame. Bones, trajectories and residuals take no instance
 * slots; they are handed segment by segment to one shared line renderer and one triangle gizmo.
 * The filled markers are then drawn as instanced meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;
using InstanceData = InstancedShapePrimitive.InstanceData;
using SkeletonBodyCalibration = evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration;
using JointCalibration = evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration;
using JointTrackingState = evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration.JointTrackingState;

/// <summary>
/// Holds three child renderers that are created in ApplyDefaults and released in ReleaseResources;
/// all drawing work happens in Prepare, and picking is reported as supported.
/// </summary>
public sealed class SkeletonOverlayRenderer : RenderableBase
{
    /// <summary>
    /// Color classes indexed by body class or camera index; GetJointColor wraps indices with modulo
    /// 6, so class 6 reuses Orange.
    /// </summary>
    private static readonly Color[] JointClasses = new[]
    {
        Color.Orange, Color.Magenta, Color.Olive,
        Color.Blue, Color.Red, new Color(0, 144, 208), // light blue
    };
    /// <summary>
    /// Blend target for joints and bones whose shade weight is negative: a weight of -0.5 mixes the
    /// base color halfway toward black.
    /// </summary>
    private static readonly Vector3 DestinationColor = Color.Black.ToVector3();
    /// <summary>
    /// Blend target for positive weights: a weight of 0.5 applied to Blue (0,0,1) gives
    /// (0.5,0.5,1).
    /// </summary>
    private static readonly Vector3 SourceColor = Color.White.ToVector3();
    /// <summary>
    /// Used for inferred joints, bones with an inferred end, sensor points from a camera that marks
    /// the joint NotTracked, and fused joints that are not camera-relative.
    /// </summary>
    private static readonly Color UntrackedColor = Color.White;
    /// <summary>
    /// Tint of the hip-to-hip and joint-to-joint lines drawn between two sensors' views of the same
    /// body.
    /// </summary>
    private static readonly Color ResidualsColor = ColorPalettes.DarkRedTone;
    /// <summary>
    /// Joint index used as the body center for center markers, trajectories and hip residual lines.
    /// </summary>
    private static readonly int HipCenter = 0;
    /// <summary>
    /// Joints per sensor body; the per-body loops, the shade table and the per-body instance budget
    /// all assume this count.
    /// </summary>
    private static readonly int JointCount = 25;
    /// <summary>
    /// Lets PresentResidualLinesForCurrentBodyJoints walk every joint index without building a
    /// range on each call.
    /// </summary>
    private static readonly int[] AllJointIndices = Enumerable.Range(0, JointCount).ToArray();
    /// <summary>
    /// Pairs of joint indices joined by a bone line in RenderBones, 24 in all; both indices in each
    /// pair must be below JointCount.
    /// </summary>
    private static readonly Tuple<int, int>[] BoneJointIndexTuples = new[]
    {
        Tuple.Create(3, 2),
        Tuple.Create(2, 20),
        Tuple.Create(20, 4),
        Tuple.Create(4, 5),
        Tuple.Create(5, 6),
        Tuple.Create(6, 7),
        Tuple.Create(7, 21),
        Tuple.Create(6, 22),

        Tuple.Create(20, 8),
        Tuple.Create(8, 9),
        Tuple.Create(9, 10),
        Tuple.Create(10, 11),
        Tuple.Create(11, 23),
        Tuple.Create(10, 24),

        Tuple.Create(20, 1),
        Tuple.Create(1, 0),

        Tuple.Create(0, 12),
        Tuple.Create(12, 13),
        Tuple.Create(13, 14),
        Tuple.Create(14, 15),

        Tuple.Create(0, 16),
        Tuple.Create(16, 17),
        Tuple.Create(17, 18),
        Tuple.Create(18, 19),
    };
    /// <summary>
    /// Per-joint shade shift of -1, 0 or 1, built once; RenderSkeleton halves it and RenderBones
    /// averages two and halves, so no shift ever exceeds half the way toward black or white.
    /// </summary>
    private static readonly float[] JointColorAlphas = GetJointColorAlphas();

    private MotionProject _Project;
    /// <summary>
    /// Instanced mesh renderer that draws the filled part of _InstanceData on each Prepare.
    /// </summary>
    private SkeletonMeshRenderer _Instances;
    /// <summary>
    /// Reused between Prepare calls while its length equals the new instance bound, and reallocated
    /// otherwise.
    /// </summary>
    private InstanceData[] _InstanceData;
    /// <summary>
    /// Number of leading entries of _InstanceData filled by the latest SetupInstanceData; entries
    /// past it are not drawn.
    /// </summary>
    private int _InstanceCount;
    /// <summary>
    /// Shared line renderer reconfigured for every bone, trajectory and residual segment; each
    /// segment sets endpoints and tint and then calls Prepare before the next segment overwrites
    /// them.
    /// </summary>
    private LineRenderer _ResidualLines;
    /// <summary>
    /// Triangle gizmo reused for each fused-mode residual, configured and prepared once per
    /// residual.
    /// </summary>
    private TriangleGizmo _ResidualTriangles;

    /// <summary>
    /// Fills all 25 slots explicitly; indices given -1 are paired with indices given +1 (4 with 8,
    /// 5 with 9 and so on), so paired joints get opposite shades of one body color, while the
    /// joints given 0 keep the base color.
    /// </summary>
    private static float[] GetJointColorAlphas()
    {
        var alphas = new float[JointCount];
        alphas[0] = 0f;
        alphas[1] = 0f;
        alphas[20] = 0f;
        alphas[2] = 0f;
        alphas[3] = 0f;
        alphas[4] = -1f;
        alphas[8] = 1f;
        alphas[5] = -1f;
        alphas[9] = 1f;
        alphas[6] = -1f;
        alphas[10] = 1f;
        alphas[7] = -1f;
        alphas[11] = 1f;
        alphas[21] = -1f;
        alphas[23] = 1f;
        alphas[22] = -1f;
        alphas[24] = 1f;
        alphas[12] = -1f;
        alphas[16] = 1f;
        alphas[13] = -1f;
        alphas[17] = 1f;
        alphas[14] = -1f;
        alphas[18] = 1f;
        alphas[15] = -1f;
        alphas[19] = 1f;
        return alphas;
    }

    /// <summary>
    /// Source of calibration frames, cameras, the region of interest, and the current frame and
    /// camera; while it is null, Prepare draws nothing.
    /// </summary>
    public MotionProject Project
    {
        get { return _Project; }
        set { _Project = value; }
    }

    /// <summary>
    /// Creates the child renderers; this must run before Prepare, which uses them without null
    /// checks.
    /// </summary>
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);

        _Instances = new SkeletonMeshRenderer();
        _Instances.ApplyDefaults(scene);

        _ResidualLines = new LineRenderer();
        _ResidualLines.ApplyDefaults(scene);

        _ResidualTriangles = new TriangleGizmo();
        _ResidualTriangles.ApplyDefaults(scene);
    }

    /// <summary>
    /// The null checks cover a release that happens before ApplyDefaults ran; the base release runs
    /// last, so the children are disposed first.
    /// </summary>
    protected override void ReleaseResources()
    {
        if (_Instances != null) _Instances.Dispose();
        if (_ResidualLines != null) _ResidualLines.Dispose();
        if (_ResidualTriangles != null) _ResidualTriangles.Dispose();

        base.ReleaseResources();
    }

    public override void Render(Scene2 scene)
    {
    }

    public override bool SupportsPicking()
    {
        return true;
    }

    public override void ApplyColorSource(Scene2 scene, Func<Color> getMeshColor)
    {
    }

    /// <summary>
    /// Draws nothing unless the project has calibration frames, some frame in the region has sensor
    /// skeletons, the scene is a CharacterViewport and skeleton display is on. FusedBody mode
    /// switches to fused joints; any other non-None mode shows per-sensor skeletons.
    /// </summary>
    public override void Prepare(Scene2 scene)
    {
        if (Project == null || Project.GetCalibrationFrames() == null)
            return;

        // A single frame with sensor skeletons anywhere in the region is enough to go on.
        bool hasKinectSkeletons = false;
        // Region bounds are inclusive, and every index in them must be valid for
        // GetCalibrationFrames.
        for (int i = Project.RegionOfInterest.BeginFrame; i <= Project.RegionOfInterest.EndFrame; ++i)
        {
            var frame = Project.GetCalibrationFrames()[i];
            if (frame.KinectSkeletons != null)
            {
                hasKinectSkeletons = true;
                break;
            }
        }
        if (!hasKinectSkeletons)
            return;

        var viewport = scene as CharacterViewport;
        if (viewport == null || viewport.ShowSkeletons == CharacterViewport.SkeletonDisplayMode.None)
            return;

        var showMergedSkeleton = (viewport.ShowSkeletons == CharacterViewport.SkeletonDisplayMode.FusedBody);
        // Line and triangle segments are prepared inside this call; the instanced markers it fills
        // are drawn afterwards in one batch.
        SetupInstanceData(scene, showMergedSkeleton);

        _Instances.DrawCount(scene, _InstanceData, _InstanceCount);
    }

    /// <summary>
    /// Sizes _InstanceData from the count methods, then fills it through the setup methods, which
    /// write at instanceNum and advance it; each writer must stay within what its count method
    /// added, or the array index runs past the end.
    /// </summary>
    private void SetupInstanceData(Scene2 scene, bool showMergedSkeleton)
    {
        if (Project.GetCalibrationFrames() == null)
            return;

        var viewport = scene as CharacterViewport;
        // Without a CharacterViewport the defaults are per-body colors, no residuals, a scale of 1
        // and only the selected camera.
        var skeletonColor = (viewport != null) ? viewport.SkeletonColor : CharacterViewport.SkeletonColorScheme.JointClasses;
        // ShowResiduals is read as an int: 0 turns residuals off and 2 selects fused residuals;
        // any other value shows residuals in the non-fused form.
        var residualsMode = (viewport != null) ? (int)viewport.ShowResiduals : 0;
        var showResiduals = residualsMode != 0;
        var residualsFused = residualsMode == 2;
        var residualLinesScale = (viewport != null) ? (float)viewport.ResidualsScale : 1.0f;

        // If not using all sensors, we only care about the selected camera's skeletons.
        int beginCamera, endCamera;
        if (viewport != null && viewport.ShowDepthFromAllSensors)
        {
            // Camera ranges are half-open: three cameras give 0 up to 3, and camera 1 alone gives
            // 1 up to 2.
            beginCamera = 0;
            endCamera = Project.GetCameras().Count;
        }
        else
        {
            beginCamera = Project.currentMarkerIndex;
            endCamera = beginCamera + 1;
        }

        // Determine our offset into unique color classes to support multiple skeletons.
        Dictionary<int, int> bodyMap;
        int nBodies;
        // Uses all cameras rather than the selected range, so a body's color class stays the same
        // whether one sensor or all of them are shown.
        EnumerateKinectSkeletonBodyIds(0, Project.GetCameras().Count, out nBodies, out bodyMap);

        // Count the number of instances we will need.
        var instanceCount = 0;
        // Each count method adds to the running total it receives; merged mode budgets fused and
        // per-sensor joints, otherwise one center marker per sensor body per frame.
        instanceCount = showMergedSkeleton
            ? CountInstancesForMergedSkeletons(beginCamera, endCamera, instanceCount)
            : CountInstancesForSkeletons(beginCamera, endCamera, instanceCount);
        // The current frame's full skeletons are counted only when CurrentFrame indexes a
        // calibration frame; the same check guards their setup below.
        if (Project.CurrentFrame >= 0 && Project.CurrentFrame < Project.GetCalibrationFrames().Length)
        {
            instanceCount = CountInstancesForCurrentSkeletons(Project.GetCalibrationFrames()[Project.CurrentFrame], beginCamera, endCamera, instanceCount);
        }

        // A matching length keeps the old array with its stale entries; only the first entries
        // written below are drawn.
        if (_InstanceData == null || _InstanceData.Length != instanceCount)
        {
            _InstanceData = new InstanceData[instanceCount];
            _InstanceCount = 0;
        }

        var instanceNum = 0;
        // Residual lines take no instance slots, so SetupInstanceDataForResiduals gets no
        // instanceNum.
        if (!showMergedSkeleton)
        {
            SetupInstanceDataForSkeletons(beginCamera, endCamera, skeletonColor, bodyMap, scene, ref instanceNum);
            if (showResiduals)
                SetupInstanceDataForResiduals(beginCamera, endCamera, scene);
        }
        else
        {
            // In merged mode, residuals are triangles drawn inside the merged setup, so the
            // separate residual passes are skipped.
            SetupInstanceDataForMergedSkeletons(beginCamera, endCamera, skeletonColor, bodyMap, scene, showResiduals, residualsFused, residualLinesScale, ref instanceNum);
        }
        if (Project.CurrentFrame >= 0 && Project.CurrentFrame < Project.GetCalibrationFrames().Length)
        {
            var currentFrame = Project.GetCalibrationFrames()[Project.CurrentFrame];
            SetupInstanceDataForCurrentSkeletons(currentFrame, beginCamera, endCamera, skeletonColor, bodyMap, nBodies, scene, ref instanceNum);
            if (!showMergedSkeleton && showResiduals)
                SetupInstanceDataForCurrentResiduals(currentFrame, beginCamera, endCamera, scene, ref instanceNum);
        }
        // Records how many entries were written; this can be lower than the counted bound, because
        // untracked joints and hips add nothing.
        _InstanceCount = instanceNum;
    }

    /// <summary>
    /// Gives each body id a dense color class in order of first appearance: first the ids listed by
    /// the sensors, frame by frame and camera by camera, then calibration-result body ids not yet
    /// seen. For example, cam0 ids [5,7] and cam1 ids [7,9] map 5, 7 and 9 to 0, 1 and 2, and
    /// nBodies ends at 3. Frames whose skeleton or id arrays lack one entry per camera are skipped.
    /// </summary>
    private void EnumerateKinectSkeletonBodyIds(int beginCamera, int endCamera, out int nBodies, out Dictionary<int, int> bodyMap)
    {
        nBodies = 0;
        bodyMap = new Dictionary<int, int>();
        for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
        {
            var calibFrame = Project.GetCalibrationFrames()[frameNum];
            if (calibFrame.KinectSkeletons == null)
                continue;
            if (calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
                continue;
            for (int i = beginCamera; i < endCamera; ++i)
            {
                if (calibFrame.KinectSkeletonBodyIds == null)
                    continue;
                if (calibFrame.KinectSkeletonBodyIds.Length != Project.GetCameras().Count)
                    continue;
                var bodyIds = calibFrame.KinectSkeletonBodyIds[i];
                if (bodyIds == null)
                    continue;
                foreach (var bodyId in bodyIds)
                {
                    // A repeated id keeps its first class, so a body seen by several sensors or in
                    // many frames gets one color.
                    if (bodyMap.ContainsKey(bodyId))
                        continue;
                    bodyMap[bodyId] = nBodies++;
                }
            }
        }

        // The second pass covers fused bodies that no sensor id list holds, so merged trajectories
        // can still find a class.
        for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
        {
            var calibFrame = Project.GetCalibrationFrames()[frameNum];
            if (calibFrame.KinectSkeletonCalibrationResult == null)
                continue;
            foreach (var pair in calibFrame.KinectSkeletonCalibrationResult.Bodies)
            {
                var oldId = pair.Key;
                if (bodyMap.ContainsKey(oldId))
                    continue;
                bodyMap[oldId] = nBodies++;
            }
        }
    }

    /// <summary>
    /// Adds one slot per non-null sensor body per valid frame for its center marker; bodies whose
    /// hip isn't tracked use none, so the total is an upper bound.
    /// </summary>
    private int CountInstancesForSkeletons(int beginCamera, int endCamera, int instanceNum)
    {
        for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
        {
            var calibFrame = Project.GetCalibrationFrames()[frameNum];
            if (calibFrame.KinectSkeletons == null)
                continue;
            if (calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
                continue;
            for (int i = beginCamera; i < endCamera; ++i)
            {
                var frame = calibFrame.KinectSkeletons[i];
                if (frame == null)
                    continue;
                foreach (var body in frame.Bodies)
                {
                    if (body == null)
                        continue;
                    instanceNum++;
                }
            }
        }
        return instanceNum;
    }

    /// <summary>
    /// Walks the region frame by frame, keeping the previous frame's world body centers so each
    /// body's center can be joined to where it was one frame earlier.
    /// </summary>
    private void SetupInstanceDataForSkeletons(int beginCamera, int endCamera, CharacterViewport.SkeletonColorScheme skeletonColor, Dictionary<int, int> bodyMap, Scene2 scene, ref int instanceNum)
    {
        // Trajectory segments use the selected camera's resolution, whichever camera saw the body.
        Action<Vector3, Vector3, Color> addLine = (start, end, color) =>
        {
            var currentCam = Project.GetCameras()[Project.currentMarkerIndex];
            _ResidualLines.SetEndpoints(start, end, currentCam.ResolutionWidth, currentCam.ResolutionHeight);
            _ResidualLines.Tint = color;
            _ResidualLines.Prepare(scene);
        };

        Dictionary<BodyJointKey, Vector3> worldBodyCenters = null;
        for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
        {
            // A frame skipped below still replaces the map with an empty one, so trajectories
            // break at a frame without valid skeletons instead of bridging it.
            var worldBodyCenters0 = worldBodyCenters;
            worldBodyCenters = new Dictionary<BodyJointKey, Vector3>();
            var calibFrame = Project.GetCalibrationFrames()[frameNum];
            if (calibFrame.KinectSkeletons == null || calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
                continue;
            for (int i = beginCamera; i < endCamera; ++i)
            {
                var camera = Project.GetCameras()[i];
                var frame = calibFrame.KinectSkeletons[i];
                if (frame == null)
                    continue;
                // Id arrays may be missing; such bodies then get id 0 and draw no trajectory.
                var bodyIds = (calibFrame.KinectSkeletonBodyIds != null) ? calibFrame.KinectSkeletonBodyIds[i] : null;
                for (int j = 0; j < frame.Bodies.Length; ++j)
                {
                    var body = frame.Bodies[j];
                    if (body == null)
                        continue;
                    PresentSkeletonForSkeletons(body, i, camera, skeletonColor, bodyMap, bodyIds, j, worldBodyCenters0, worldBodyCenters, addLine, ref instanceNum);
                }
            }
        }
    }

    /// <summary>
    /// Counts fused joints and per-sensor joint points for every valid frame in the region,
    /// whichever bodies the setup later visits.
    /// </summary>
    private int CountInstancesForMergedSkeletons(int beginCamera, int endCamera, int instanceCount)
    {
        for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
        {
            var calibFrame = Project.GetCalibrationFrames()[frameNum];
            if (calibFrame.KinectSkeletons == null)
                continue;
            if (calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
                continue;
            for (int i = beginCamera; i < endCamera; ++i)
            {
                var frame = calibFrame.KinectSkeletons[i];
                if (frame == null)
                    continue;
                foreach (var body in frame.Bodies)
                {
                    if (body == null)
                        continue;
                    // This is an upper bound: each sensor body can add one observed point per
                    // joint, or 25.
                    instanceCount += JointCount;
                }
            }
            // Fused joints are drawn per calibration body, not per sensor body, so they are
            // counted from the calibration result.
            if (calibFrame.KinectSkeletonCalibrationResult != null)
                foreach (var pair in calibFrame.KinectSkeletonCalibrationResult.Bodies)
                    instanceCount += pair.Value.Joints.Count;
        }
        return instanceCount;
    }

    /// <summary>
    /// First collects every fused body id from valid frames, then for each id walks the region,
    /// drawing its fused joints, its per-sensor points or residuals, and joint trajectories from
    /// the previous frame.
    /// </summary>
    private void SetupInstanceDataForMergedSkeletons(int beginCamera, int endCamera, CharacterViewport.SkeletonColorScheme skeletonColor, Dictionary<int, int> bodyMap, Scene2 scene, bool showResiduals, bool residualsFused, float residualLinesScale, ref int instanceNum)
    {
        // Residual triangle from the fused position toward the sensor's position, stretched by
        // residualLinesScale: with a scale of 2, fused (0,0,0) and sensor (1,0,0) give a far
        // corner at (2,0,0). Outliers are tinted dark green and the rest dark red.
        Action<Vector3, Vector3, bool> addResidual = (joint1, joint2, outlier) =>
        {
            var color = outlier ? ColorPalettes.DarkGreenTone : ColorPalettes.DarkRedTone;
            var joint3 = joint1 + residualLinesScale * (joint2 - joint1);
            var currentCam = Project.GetCameras()[Project.currentMarkerIndex];
            _ResidualTriangles.Configure(joint1, joint3, currentCam.ResolutionWidth, currentCam.ResolutionHeight);
            _ResidualTriangles.Tint = color;
            _ResidualTriangles.Prepare(scene);
        };

        // A set, so each fused body is processed once however many frames hold it.
        var seenBodies = new HashSet<int>();
        for (int frameNum1 = Project.RegionOfInterest.BeginFrame; frameNum1 <= Project.RegionOfInterest.EndFrame; ++frameNum1)
        {
            var calibFrame = Project.GetCalibrationFrames()[frameNum1];
            if (calibFrame.KinectSkeletons != null && calibFrame.KinectSkeletons.Length == Project.GetCameras().Count && calibFrame.KinectSkeletonCalibrationResult != null)
                foreach (var pair in calibFrame.KinectSkeletonCalibrationResult.Bodies)
                    seenBodies.Add(pair.Key);
        }
        foreach (var bodyId in seenBodies)
        {
            // Built per body so the trajectory tint follows that body's class; schemes other than
            // JointClasses use class 0.
            Action<Vector3, Vector3> addTrajectory = (start, end) =>
            {
                var currentCam = Project.GetCameras()[Project.currentMarkerIndex];
                _ResidualLines.SetEndpoints(start, end, currentCam.ResolutionWidth, currentCam.ResolutionHeight);
                Color color;
                if (skeletonColor == CharacterViewport.SkeletonColorScheme.JointClasses)
                {
                    int colorClass;
                    if (bodyMap.TryGetValue(bodyId, out colorClass))
                        color = GetJointColor(colorClass);
                    else
                        color = UntrackedColor;
                }
                else
                {
                    color = GetJointColor(0);
                }
                _ResidualLines.Tint = color;
                _ResidualLines.Prepare(scene);
            };

            // A frame is used only when its skeleton and id arrays both hold one entry per camera
            // and its calibration result includes this body.
            for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
            {
                var calibFrame = Project.GetCalibrationFrames()[frameNum];
                if (calibFrame.KinectSkeletons == null)
                    continue;
                if (calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
                    continue;
                if (calibFrame.KinectSkeletonBodyIds == null)
                    continue;
                if (calibFrame.KinectSkeletonBodyIds.Length != Project.GetCameras().Count)
                    continue;
                if (calibFrame.KinectSkeletonCalibrationResult == null)
                    continue;
                SkeletonBodyCalibration bodyResult;
                if (!calibFrame.KinectSkeletonCalibrationResult.Bodies.TryGetValue(bodyId, out bodyResult))
                    continue;
                // Marks the current frame, whose markers are enlarged and whose residuals are
                // always shown.
                var isCurrentBody = frameNum == Project.CurrentFrame;
                // The region's first frame has no predecessor, so its joints start no trajectory.
                var prevCalibFrame = (frameNum > Project.RegionOfInterest.BeginFrame)
                    ? Project.GetCalibrationFrames()[frameNum - 1]
                    : null;

                PresentSkeletonForMerged(bodyId, calibFrame, beginCamera, endCamera, isCurrentBody, showResiduals, residualsFused,
                    addResidual, prevCalibFrame, addTrajectory, ref instanceNum);
            }
        }
    }

    /// <summary>
    /// For every frame in the region except the current one, draws a line between the hip centers
    /// of each pair of sensor bodies that share a nonzero id, pairing each camera only with later
    /// ones. With cameras 0 to 2 the pairs are (0,1), (0,2) and (1,2); with only one camera
    /// selected there is no pair and nothing is drawn.
    /// </summary>
    private void SetupInstanceDataForResiduals(int beginCamera, int endCamera, Scene2 scene)
    {
        for (int frameNum = Project.RegionOfInterest.BeginFrame; frameNum <= Project.RegionOfInterest.EndFrame; ++frameNum)
        {
            // The current frame gets per-joint residual lines from
            // SetupInstanceDataForCurrentResiduals instead.
            if (frameNum == Project.CurrentFrame)
                continue;
            var frame = Project.GetCalibrationFrames()[frameNum];
            if (frame.KinectSkeletons == null || frame.KinectSkeletons.Length != Project.GetCameras().Count)
                continue;
            if (frame.KinectSkeletonBodyIds == null || frame.KinectSkeletonBodyIds.Length != Project.GetCameras().Count)
                continue;
            for (var camIndex = beginCamera; camIndex < endCamera; camIndex++)
            {
                var camera0 = Project.GetCameras()[camIndex];
                var cam0Frame = frame.KinectSkeletons[camIndex];
                var cam0BodyIds = frame.KinectSkeletonBodyIds[camIndex];
                if (cam0Frame == null || cam0BodyIds == null)
                    continue;
                for (var bodyIndex = 0; bodyIndex < cam0Frame.Bodies.Length; ++bodyIndex)
                {
                    var cam0BodyId = cam0BodyIds[bodyIndex];
                    // Id 0 is treated as having no identity and is never matched.
                    if (cam0BodyId == 0)
                        continue;
                    var body0 = cam0Frame.Bodies[bodyIndex];
                    if (body0 == null)
                        continue;
                    for (var camIndex1 = camIndex + 1; camIndex1 < endCamera; camIndex1++)
                    {
                        var camera1 = Project.GetCameras()[camIndex1];
                        var cam1Frame = frame.KinectSkeletons[camIndex1];
                        var cam1BodyIds = frame.KinectSkeletonBodyIds[camIndex1];
                        if (cam1Frame == null || cam1BodyIds == null)
                            continue;
                        for (var bodyIndex1 = 0; bodyIndex1 < cam1Frame.Bodies.Length; ++bodyIndex1)
                        {
                            if (cam1BodyIds[bodyIndex1] != cam0BodyId)
                                continue;
                            var body1 = cam1Frame.Bodies[bodyIndex1];
                            if (body1 == null)
                                continue;
                            PresentResidualLinesForBodyJoints(body0, camera0, body1, camera1, scene);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Budgets JointCount slots for each non-null body in the current frame, which is the most
    /// RenderSkeleton can write per body.
    /// </summary>
    private int CountInstancesForCurrentSkeletons(CalibrationFrame calibFrame, int beginCamera, int endCamera, int instanceNum)
    {
        if (calibFrame.KinectSkeletons == null || calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
            return instanceNum;
        for (int i = beginCamera; i < endCamera; ++i)
        {
            var frame = calibFrame.KinectSkeletons[i];
            if (frame == null)
                continue;
            foreach (var body in frame.Bodies)
            {
                if (body == null)
                    continue;
                instanceNum += JointCount;
            }
        }
        return instanceNum;
    }

    /// <summary>
    /// Draws the current frame's full skeletons, with bones as lines and joints as instances; the
    /// selected camera's skeletons are drawn twice as large.
    /// </summary>
    private void SetupInstanceDataForCurrentSkeletons(CalibrationFrame calibFrame, int beginCamera, int endCamera, CharacterViewport.SkeletonColorScheme skeletonColor, Dictionary<int, int> bodyMap, int nBodies, Scene2 scene, ref int instanceNum)
    {
        if (calibFrame.KinectSkeletons == null || calibFrame.KinectSkeletons.Length != Project.GetCameras().Count)
            return;
        // Counts bodies with no mapped id so each gets its own class after the mapped ones: with
        // nBodies at 4, two such bodies get classes 4 and 5, Red and the light blue, and a seventh
        // class wraps to Orange.
        var nextOverflowIndex = 0;
        for (int i = beginCamera; i < endCamera; ++i)
        {
            var camera = Project.GetCameras()[i];
            var frame = calibFrame.KinectSkeletons[i];
            if (frame == null)
                continue;
            var isCurrentCamera = i == Project.currentMarkerIndex;
            var bodyIds = (calibFrame.KinectSkeletonBodyIds != null) ? calibFrame.KinectSkeletonBodyIds[i] : null;
            for (int j = 0; j < frame.Bodies.Length; ++j)
            {
                var body = frame.Bodies[j];
                if (body == null)
                    continue;
                int bodyClass;
                switch (skeletonColor)
                {
                    case CharacterViewport.SkeletonColorScheme.JointClasses:
                        // For each body, use a different color.
                        if (bodyIds == null || !bodyMap.TryGetValue(bodyIds[j], out bodyClass))
                            bodyClass = nBodies + nextOverflowIndex++;
                        break;
                    case CharacterViewport.SkeletonColorScheme.JointCamera:
                        // For each body, use the color of the camera.
                        bodyClass = i;
                        break;
                    default:
                        bodyClass = 0;
                        break;
                }
                var color = GetJointColor(bodyClass);
                // Bones go first through the line renderer; RenderSkeleton then writes this body's
                // joint instances.
                RenderBones(body, color, camera, scene);
                RenderSkeleton(body, color, isCurrentCamera, camera, ref instanceNum);
            }
        }
    }

    /// <summary>
    /// Per-joint version of the residual pass, for the current frame only: for body pairs with
    /// equal nonzero ids in two cameras, each joint fully tracked in both gets a line between its
    /// two world positions.
    /// </summary>
    private void SetupInstanceDataForCurrentResiduals(CalibrationFrame frame, int beginCamera, int endCamera, Scene2 scene, ref int instanceNum)
    {
        if (frame.KinectSkeletons == null || frame.KinectSkeletons.Length != Project.GetCameras().Count)
            return;
        if (frame.KinectSkeletonBodyIds == null || frame.KinectSkeletonBodyIds.Length != Project.GetCameras().Count)
            return;
        // The last camera can only be the second of a pair, so the outer loop stops one short of
        // it.
        for (var camIndex = beginCamera; camIndex < endCamera - 1; camIndex++)
        {
            var camera0 = Project.GetCameras()[camIndex];
            var cam0Frame = frame.KinectSkeletons[camIndex];
            var cam0BodyIds = frame.KinectSkeletonBodyIds[camIndex];
            if (cam0Frame == null || cam0BodyIds == null)
                continue;
            for (var bodyIndex = 0; bodyIndex < cam0Frame.Bodies.Length; ++bodyIndex)
            {
                var body0 = cam0Frame.Bodies[bodyIndex];
                if (body0 == null)
                    continue;
                var cam0BodyId = cam0BodyIds[bodyIndex];
                if (cam0BodyId == 0)
                    continue;
                for (var camIndex1 = camIndex + 1; camIndex1 < endCamera; camIndex1++)
                {
                    var camera1 = Project.GetCameras()[camIndex1];
                    var cam1Frame = frame.KinectSkeletons[camIndex1];
                    var cam1BodyIds = frame.KinectSkeletonBodyIds[camIndex1];
                    if (cam1Frame == null || cam1BodyIds == null)
                        continue;
                    for (var bodyIndex1 = 0; bodyIndex1 < cam1Frame.Bodies.Length; ++bodyIndex1)
                    {
                        if (cam1BodyIds[bodyIndex1] != cam0BodyId)
                            continue;
                        var body1 = cam1Frame.Bodies[bodyIndex1];
                        if (body1 == null)
                            continue;
                        PresentResidualLinesForCurrentBodyJoints(body0, camera0, body1, camera1, scene);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes one faint, small center marker at the body's hip if the hip is tracked, and links it
    /// to the center of the same camera and id in the previous frame. An inferred hip gives white;
    /// otherwise the color scheme picks the class color, the camera color or class 0, with BlueTone
    /// for bodies without a mapped id.
    /// </summary>
    private int PresentSkeletonForSkeletons(K2SkeletonBody body, int cameraIndex, Camera camera, CharacterViewport.SkeletonColorScheme skeletonColor, Dictionary<int, int> bodyMap, int[] bodyIds, int bodyIndex, Dictionary<BodyJointKey, Vector3> prevBodies, Dictionary<BodyJointKey, Vector3> curBodies, Action<Vector3, Vector3, Color> addLine, ref int instanceNum)
    {
        var trackingStatus = body.JointTrackingStatuses[HipCenter];
        if (IsJointTracked(trackingStatus))
        {
            Color color;
            if (!IsJointFullyTracked(trackingStatus))
            {
                color = UntrackedColor;
            }
            else if (skeletonColor == CharacterViewport.SkeletonColorScheme.JointClasses)
            {
                // For each body, use a different color.
                int colorClass;
                if (bodyIds != null && bodyMap.TryGetValue(bodyIds[bodyIndex], out colorClass))
                    color = GetJointColor(colorClass);
                else
                    color = ColorPalettes.BlueTone;
            }
            else if (skeletonColor == CharacterViewport.SkeletonColorScheme.JointCamera)
            {
                color = GetJointColor(cameraIndex);
            }
            else
            {
                color = GetJointColor(0);
            }

            var bodyCenter = body.JointGlobalPositions[HipCenter];
            // The sensor-space joint becomes a world position by rotating with camera.Rotation and
            // then adding camera.Position; every joint below uses the same conversion.
            var worldBodyCenter = Vector3.Transform(new Vector3((float)bodyCenter.X, (float)bodyCenter.Y, (float)bodyCenter.Z), camera.Rotation) + camera.Position;
            // Scale 0.3 and alpha 0.2 keep the region-wide centers small and faint next to the
            // current frame's full skeleton.
            _InstanceData[instanceNum].Transform = Matrix.Scaling(0.3f) * Matrix.Translation(worldBodyCenter);
            _InstanceData[instanceNum].Color = new Vector4(color.ToVector3(), 0.2f);
            instanceNum++;

            // Keyed by camera index as well as id, so two sensors seeing one body draw separate
            // trajectories.
            var bodyId = (bodyIds != null) ? bodyIds[bodyIndex] : 0;
            BodyJointKey prevKey;
            prevKey.CameraIndex = cameraIndex;
            prevKey.BodyId = bodyId;

            Vector3 prevBodyCenter;
            // Id 0 means no identity, so no segment is drawn even if an earlier center exists.
            if (bodyId != 0 && prevBodies != null && prevBodies.TryGetValue(prevKey, out prevBodyCenter))
            {
                addLine(prevBodyCenter, worldBodyCenter, color);
            }

            curBodies[prevKey] = worldBodyCenter;
        }

        return instanceNum;
    }

    /// <summary>
    /// For one fused body in one frame, draws each camera-relative fused joint colored by
    /// reliability: red if unreliable, green-yellow if any camera inferred it, green otherwise.
    /// Each such joint is linked to the previous frame's joint. The method then visits each sensor
    /// body with this id that tracks the joint: without residuals each sensor point becomes a
    /// smaller instance, and with residuals a triangle joins the fused and sensor positions.
    /// </summary>
    private void PresentSkeletonForMerged(int bodyId, CalibrationFrame calibFrame, int beginCamera, int endCamera, bool isCurrentBody, bool showResiduals, bool residualsFused,
        Action<Vector3, Vector3, bool> addResidual, CalibrationFrame prevCalibFrame, Action<Vector3, Vector3> addTrajectory, ref int instanceNum)
    {
        SkeletonBodyCalibration bodyResult;
        if (calibFrame.KinectSkeletonCalibrationResult == null || !calibFrame.KinectSkeletonCalibrationResult.Bodies.TryGetValue(bodyId, out bodyResult))
            return;
        // The current frame's markers are drawn three times larger.
        var sizeScale = isCurrentBody ? 3.0f : 1.0f;

        foreach (var jointResult in bodyResult.Joints)
        {
            var color = UntrackedColor;
            var hasUnreliableCameras = false;
            // Joints that are not camera-relative get no fused marker or trajectory, yet their
            // sensor points are still drawn in white.
            if (jointResult.Value.IsCameraRelative)
            {
                if (!jointResult.Value.IsReliable)
                {
                    color = ColorPalettes.RedTone;
                }
                else if (jointResult.Value.TrackingStates.Any(s => s == JointTrackingState.Inferred))
                {
                    color = ColorPalettes.GreenYellowTone;
                    hasUnreliableCameras = true;
                }
                else
                {
                    color = ColorPalettes.GreenShade;
                }

                var w0 = jointResult.Value.Position;
                _InstanceData[instanceNum].Transform = Matrix.Scaling(sizeScale) * Matrix.Translation(w0);
                _InstanceData[instanceNum].Color = new Vector4(color.ToVector3(), 1);
                instanceNum++;

                SkeletonBodyCalibration prevBody;
                JointCalibration prevJoint;
                // The trajectory needs the same body and joint in the previous frame, also
                // camera-relative; otherwise no segment starts here.
                if (prevCalibFrame != null && prevCalibFrame.KinectSkeletonCalibrationResult != null
                    && prevCalibFrame.KinectSkeletonCalibrationResult.Bodies.TryGetValue(bodyId, out prevBody)
                    && prevBody.Joints.TryGetValue(jointResult.Key, out prevJoint)
                    && prevJoint.IsCameraRelative)
                {
                    addTrajectory(prevJoint.Position, jointResult.Value.Position);
                }
            }

            for (var camIndex = beginCamera; camIndex < endCamera; camIndex++)
            {
                var camera = Project.GetCameras()[camIndex];
                var cam0Frame = calibFrame.KinectSkeletons[camIndex];
                var cam0BodyIds = calibFrame.KinectSkeletonBodyIds[camIndex];
                if (cam0Frame == null || cam0BodyIds == null)
                    continue;
                for (var bodyIndex = 0; bodyIndex < cam0Frame.Bodies.Length; ++bodyIndex)
                {
                    if (cam0BodyIds[bodyIndex] != bodyId)
                        continue;
                    var cam0Body = cam0Frame.Bodies[bodyIndex];
                    if (cam0Body == null)
                        continue;
                    // jointResult.Key indexes the sensor body's joint arrays, so fused joint keys
                    // must be valid indices there.
                    var trackingStatus = cam0Body.JointTrackingStatuses[jointResult.Key];
                    if (!IsJointTracked(trackingStatus))
                        continue;
                    var cam0Joint = cam0Body.JointGlobalPositions[jointResult.Key];
                    var worldJoint = Vector3.Transform(new Vector3((float)cam0Joint.X, (float)cam0Joint.Y, (float)cam0Joint.Z), camera.Rotation) + camera.Position;
                    // Sensor points are drawn at 0.3 of the fused size; a camera that didn't track
                    // the joint shows white, and if some camera inferred it, the inferring cameras
                    // show orange and the rest green-yellow.
                    if (!showResiduals)
                    {
                        var jointColor = color;
                        // TrackingStates is indexed by camera index, so it must hold an entry for
                        // every camera in the range.
                        if (jointResult.Value.TrackingStates[camIndex] == JointTrackingState.NotTracked)
                        {
                            jointColor = UntrackedColor;
                        }
                        else if (hasUnreliableCameras)
                        {
                            if (jointResult.Value.TrackingStates[camIndex] == JointTrackingState.Inferred)
                                jointColor = ColorPalettes.OrangeTone;
                            else
                                jointColor = ColorPalettes.GreenYellowTone;
                        }
                        _InstanceData[instanceNum].Transform = Matrix.Scaling(sizeScale * 0.3f) * Matrix.Translation(worldJoint);
                        _InstanceData[instanceNum].Color = new Vector4(jointColor.ToVector3(), 1);
                        instanceNum++;
                    }
                    else if (jointResult.Value.IsCameraRelative)
                    {
                        var isOutlierResidual = jointResult.Value.TrackingStates[camIndex] == JointTrackingState.Outlier;
                        // Non-outlier residuals show only for the current frame unless fused
                        // residual mode is on; outliers always show.
                        if (isOutlierResidual || isCurrentBody || residualsFused)
                            addResidual(jointResult.Value.Position, worldJoint, isOutlierResidual);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hip-to-hip residual line between two sensors' views of one body, drawn only when both hips
    /// are fully tracked; the line width uses the first camera's resolution.
    /// </summary>
    private void PresentResidualLinesForBodyJoints(K2SkeletonBody cam0Body, Camera cam0, K2SkeletonBody cam1Body, Camera cam1, Scene2 scene)
    {
        if (!IsJointFullyTracked(cam0Body.JointTrackingStatuses[HipCenter]))
            return;
        if (!IsJointFullyTracked(cam1Body.JointTrackingStatuses[HipCenter]))
            return;
        var cam0BodyCenter = cam0Body.JointGlobalPositions[HipCenter];
        var cam1BodyCenter = cam1Body.JointGlobalPositions[HipCenter];
        var worldBodyCenter0 = Vector3.Transform(new Vector3((float)cam0BodyCenter.X, (float)cam0BodyCenter.Y, (float)cam0BodyCenter.Z), cam0.Rotation) + cam0.Position;
        var worldBodyCenter1 = Vector3.Transform(new Vector3((float)cam1BodyCenter.X, (float)cam1BodyCenter.Y, (float)cam1BodyCenter.Z), cam1.Rotation) + cam1.Position;
        _ResidualLines.SetEndpoints(worldBodyCenter0, worldBodyCenter1, cam0.ResolutionWidth, cam0.ResolutionHeight);
        _ResidualLines.Tint = ResidualsColor;
        _ResidualLines.Prepare(scene);
    }

    /// <summary>
    /// Writes one instance per tracked joint, so at most JointCount. Inferred joints are white, and
    /// the others take the base color shaded by the joint's weight. For example, with Blue a weight
    /// of -1 halves toward black to give (0,0,0.5), +1 gives (0.5,0.5,1), and 0 keeps blue. The
    /// bold skeleton is drawn at scale 2.
    /// </summary>
    private void RenderSkeleton(K2SkeletonBody body, Color color, bool isBoldedSkeleton, Camera camera, ref int instanceNum)
    {
        float scale = isBoldedSkeleton ? 2 : 1;
        var baseColor = color.ToVector3();
        for (var i = 0; i < JointCount; ++i)
        {
            var trackingStatus = body.JointTrackingStatuses[i];
            if (!IsJointTracked(trackingStatus))
                continue;
            Vector3 jointColor;
            if (!IsJointFullyTracked(trackingStatus))
            {
                jointColor = UntrackedColor.ToVector3();
            }
            else
            {
                var jointColorAlpha = 0.5f * JointColorAlphas[i];
                if (jointColorAlpha < 0)
                    jointColor = -jointColorAlpha * DestinationColor + (1 + jointColorAlpha) * baseColor;
                else
                    jointColor = jointColorAlpha * SourceColor + (1 - jointColorAlpha) * baseColor;
            }
            var body0Joint = body.JointGlobalPositions[i];
            var worldBodyJoint = Vector3.Transform(new Vector3((float)body0Joint.X, (float)body0Joint.Y, (float)body0Joint.Z), camera.Rotation) + camera.Position;
            _InstanceData[instanceNum].Transform = Matrix.Scaling(scale) * Matrix.Translation(worldBodyJoint);
            _InstanceData[instanceNum].Color = new Vector4(jointColor, 1);
            instanceNum++;
        }
    }

    /// <summary>
    /// Draws each bone in BoneJointIndexTuples as a line when both ends are at least inferred. The
    /// bone is white if either end is inferred; otherwise it takes the body color shaded by a
    /// quarter of the two ends' weights. Bone (20,4) has weights 0 and -1, giving -0.25, so it is a
    /// quarter of the way toward black; bone (4,5) gets -0.5.
    /// </summary>
    private void RenderBones(K2SkeletonBody body, Color color, Camera camera, Scene2 scene)
    {
        foreach (var boneJointIndexTuple in BoneJointIndexTuples)
        {
            var boneStart = boneJointIndexTuple.Item1;
            var boneEnd = boneJointIndexTuple.Item2;
            var boneStartStatus = body.JointTrackingStatuses[boneStart];
            var boneEndStatus = body.JointTrackingStatuses[boneEnd];
            if (!IsJointTracked(boneStartStatus))
                continue;
            if (!IsJointTracked(boneEndStatus))
                continue;

            Vector3 boneColor;
            if (!IsJointFullyTracked(boneStartStatus) || !IsJointFullyTracked(boneEndStatus))
            {
                boneColor = UntrackedColor.ToVector3();
            }
            else
            {
                var boneColorAlpha = 0.25f * (JointColorAlphas[boneStart] + JointColorAlphas[boneEnd]);
                var extendedColor = color.ToVector3();
                if (boneColorAlpha < 0)
                    boneColor = -boneColorAlpha * DestinationColor + (1 + boneColorAlpha) * extendedColor;
                else
                    boneColor = boneColorAlpha * SourceColor + (1 - boneColorAlpha) * extendedColor;
            }

            var body0BoneStart = body.JointGlobalPositions[boneStart];
            var body0BoneEnd = body.JointGlobalPositions[boneEnd];

            var worldBodyBoneStart = Vector3.Transform(new Vector3((float)body0BoneStart.X, (float)body0BoneStart.Y, (float)body0BoneStart.Z), camera.Rotation) + camera.Position;
            var worldBodyBoneEnd = Vector3.Transform(new Vector3((float)body0BoneEnd.X, (float)body0BoneEnd.Y, (float)body0BoneEnd.Z), camera.Rotation) + camera.Position;
            var resolutionWidth = camera.ResolutionWidth;
            var resolutionHeight = camera.ResolutionHeight;
            _ResidualLines.SetEndpoints(worldBodyBoneStart, worldBodyBoneEnd, resolutionWidth, resolutionHeight);
            _ResidualLines.Tint = new Color(boneColor);
            _ResidualLines.Prepare(scene);
        }
    }

    /// <summary>
    /// Every joint line shares the ResidualsColor tint and the first camera's resolution, and
    /// joints inferred by either camera are left out.
    /// </summary>
    private void PresentResidualLinesForCurrentBodyJoints(K2SkeletonBody cam0Body, Camera cam0, K2SkeletonBody cam1Body, Camera cam1, Scene2 scene)
    {
        var residualColor = ResidualsColor.ToVector3();
        foreach (var i in AllJointIndices)
        {
            var cam0JointStatus = cam0Body.JointTrackingStatuses[i];
            var cam1JointStatus = cam1Body.JointTrackingStatuses[i];
            if (!IsJointFullyTracked(cam0JointStatus) || !IsJointFullyTracked(cam1JointStatus))
                continue;
            var cam0Joint = cam0Body.JointGlobalPositions[i];
            var cam1Joint = cam1Body.JointGlobalPositions[i];
            var worldJoint0 = Vector3.Transform(new Vector3((float)cam0Joint.X, (float)cam0Joint.Y, (float)cam0Joint.Z), cam0.Rotation) + cam0.Position;
            var worldJoint1 = Vector3.Transform(new Vector3((float)cam1Joint.X, (float)cam1Joint.Y, (float)cam1Joint.Z), cam1.Rotation) + cam1.Position;
            _ResidualLines.SetEndpoints(worldJoint0, worldJoint1, cam0.ResolutionWidth, cam0.ResolutionHeight);
            _ResidualLines.Tint = new Color(residualColor);
            _ResidualLines.Prepare(scene);
        }
    }

    /// <summary>
    /// Maps a class or camera index onto the palette with modulo, so indices 0, 6 and 12 all give
    /// Orange.
    /// </summary>
    private Color GetJointColor(int skeletonIndex)
    {
        var c = JointClasses;
        return c[skeletonIndex % JointClasses.Length];
    }

    /// <summary>
    /// True for Tracked and Inferred; this decides whether a joint or bone is drawn at all.
    /// </summary>
    private bool IsJointTracked(TrackingStatus status)
    {
        switch (status)
        {
            case TrackingStatus.Tracked:
            case TrackingStatus.Inferred:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Only Tracked counts; inferred joints are still drawn, but in white, and are left out of
    /// residual lines.
    /// </summary>
    private bool IsJointFullyTracked(TrackingStatus status)
    {
        switch (status)
        {
            case TrackingStatus.Tracked:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Instanced joint-marker mesh with lighting turned on; its vertices come from
    /// MirroredVertexMesh.BuildMirroredVertices.
    /// </summary>
    private sealed class SkeletonMeshRenderer : InstanceBufferRenderer
    {
        public SkeletonMeshRenderer()
        {
            UseLighting = true;
        }

        protected override evveTix.SceneGraph.VertexPositionNormalColorTexture[] CreateVertices()
        {
            return MirroredVertexMesh.BuildMirroredVertices();
        }
    }

    /// <summary>
    /// Trajectory map key pairing a camera index with a body id; as a struct of two ints it
    /// compares by value as a dictionary key.
    /// </summary>
    private struct BodyJointKey
    {
        public int CameraIndex;
        public int BodyId;
    }
}
