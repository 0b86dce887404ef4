/// <summary>
/// Searches repeatedly for a better camera-rig fit. Execute snapshots every camera, then Step
/// reposts itself up to 1000 times. Each time it restores the snapshot, builds a fresh
/// CameraRigFitter and keeps the one with the highest GetCost, redrawing with the best poses so
/// far. Once stopped or done, NotifyHandlers applies the winner, rescales the aligned cameras to
/// the original distance between the first two selected cameras, and clears marker highlights.
/// </summary>
sealed class CameraRigAligner : DispatcherBase {
    readonly MotionProject project;
    readonly evveTix.Optics.Camera[] savedCameras;
    readonly CharacterViewport viewport;
    readonly int[] cameraIndices;
    readonly int alignedCount;
    readonly float tolerance;
    float baseline;
    int iteration;
    CameraRigFitter bestFitter;
    double bestScore;

    public CameraRigAligner(MotionProject project, CharacterViewport viewport, int[] cameraIndices, float tolerance) {
        this.project = project;
        this.viewport = viewport;
        this.tolerance = tolerance;
        this.cameraIndices = cameraIndices;
        savedCameras = new evveTix.Optics.Camera[project.GetCameras().Count];
        // Three cameras are aligned when more than two indices are given, otherwise two.
        // cameraIndices needs at least two entries, since Execute reads the second one.
        alignedCount = cameraIndices.Length > 2 ? 3 : 2;
    }

    static SharpDX.Vector3[] probeDirections = new SharpDX.Vector3[]{
        new SharpDX.Vector3(1, 1, 1),
        new SharpDX.Vector3(-1, 1, -1),
        new SharpDX.Vector3(1, -1, 1),
        new SharpDX.Vector3(-1, -1, -1),
        new SharpDX.Vector3(1, -1, -1),
        new SharpDX.Vector3(-1, -1, 1),
        new SharpDX.Vector3(-1, 1, 1),
        new SharpDX.Vector3(1, 1, -1)
    };

    public override void Execute() {
        for (var i = 0; i < project.GetCameras().Count; i++) {
            project.GetCameras()[i].SyncDelay = 0;
            // This snapshot is the starting point for every attempt and for the final result;
            // RestoreCameras copies back only position and rotation.
            savedCameras[i] = project.GetCameras()[i].Clone();
        }

        var cam0 = savedCameras[cameraIndices[0]];
        var cam1 = savedCameras[cameraIndices[1]];
        baseline = (cam1.Position - cam0.Position).Length();

        iteration = 0;
        // Starting from the lowest possible score means the first valid fitter with a greater
        // score becomes the best.
        bestScore = double.MinValue;
        bestFitter = null;

        Post(Step);
    }

    void Step() {
        if (!isStopped) {
            iteration++;
            RestoreCameras();
            var fitter = new CameraRigFitter(project, cameraIndices, alignedCount, tolerance);
            if (fitter.IsValid) {
                var score = fitter.GetCost();
                if (score > bestScore) {
                    bestScore = score;
                    bestFitter = fitter;
                }
                // The snapshot is restored again so the best poses are applied to it, rather than
                // on top of the camera state this attempt left.
                RestoreCameras();
                if (bestFitter != null) {
                    bestFitter.ApplyPoses();
                    bestFitter.ResetSolver();
                }
                // The current attempt's selection is highlighted, while the cameras show the best
                // fit.
                fitter.HighlightSelected();
                viewport.NotifyStateChanged();
                viewport.DrawAndPresent();
            }
        }

        if (!isStopped && iteration < 1000)
            Post(Step);
        else
            Post(NotifyHandlers);
    }

    protected override void NotifyHandlers() {
        RestoreCameras();
        if (bestFitter != null) {
            bestFitter.ApplyPoses();
            RestoreBaselineScale();
            bestFitter.ResetSolver();
            bestFitter.HighlightSelected();
            ReprojectionAnalyzer.RefreshState(project);
        }

        // This runs whether or not a best fitter exists, so highlights are cleared even when no
        // attempt was valid.
        for (var i = 0; i < project.GetCalibrationFrames().Length; i++) {
            var frame = project.GetCalibrationFrames()[i];
            for (var marker = 0; marker < project.GetMarkersPerFrame(); marker++)
                project.GetCalibrationFrames()[i].IsHighlighted[marker] = false;
        }

        viewport.NotifyStateChanged();
        viewport.DrawAndPresent();
        base.NotifyHandlers();
    }

    void RestoreCameras() {
        for (int i = 0; i < project.GetCameras().Count; i++) {
            project.GetCameras()[i].Position = savedCameras[i].Position;
            project.GetCameras()[i].Rotation = savedCameras[i].Rotation;
        }
    }

    void RestoreBaselineScale() {
        var origin = project.GetCameras()[cameraIndices[0]];
        var currentDistance = (project.GetCameras()[cameraIndices[1]].Position - origin.Position).Length();
        // Example: a baseline of 2 and a current distance of 0.5 give a scale of 4, so a camera
        // 0.5 from the first selected camera moves to 2 along the same line.
        var scale = baseline / currentDistance;
        for (var i = 1; i < alignedCount; i++) {
            var camera = project.GetCameras()[cameraIndices[i]];
            var offset = camera.Position - origin.Position;
            offset *= scale;
            var position = origin.Position + offset;
            camera.Position = position;
        }
    }
}
