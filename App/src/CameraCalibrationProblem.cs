/// <summary>
/// Adjusts the poses of every selected camera except the first, so that marker 0 reprojects onto
/// its observed 2D positions across the chosen calibration frames. The parameter vector holds six
/// values per non-reference camera: a position offset scaled by the initial baseline, and a
/// rotation vector whose length is the angle. ComputeError writes a candidate vector into the
/// project's live cameras through ApplyVector. It replaces them with clones, then sums the squared
/// pixel errors over all frames. A penalty is added for any drift in the spacing between the first
/// two cameras. Every evaluation therefore changes the shared project, and ApplyInitialState
/// rewrites the cameras from the stored parameters.
/// </summary>
internal sealed class CameraCalibrationProblem : ObjectiveFunction
{
    private int[] cameraIds;

    private int[] frameIndices;

    private MotionProject project;

    private readonly ReprojectionAnalyzer analyzer;

    private evveTix.Optics.Camera[] initialCameras;

    private readonly float initialDistance;

    private SharpDX.Vector2[][] markerPositions;

    private SharpDX.Vector2[][] normalizedPositions;

    private SharpDX.Matrix[] normalizationTransforms;

    private float positionScale = 0.9f;

    private float rotationScale = 0.9f;

    public CameraCalibrationProblem(MotionProject trackingData, int[] cameraIDs, int[] timeIndeces)
        : base(CountParameters(cameraIDs))
    {
        cameraIds = cameraIDs;
        frameIndices = timeIndeces;
        project = trackingData;
        analyzer = new ReprojectionAnalyzer(trackingData, cameraIDs);
        initialCameras = new evveTix.Optics.Camera[cameraIDs.Length];
        for (int i = 0; i < cameraIDs.Length; i++)
        {
            initialCameras[i] = trackingData.GetCameras()[cameraIDs[i]].Clone();
        }

        // Reads index 1, so at least two camera ids are required. This baseline is the target for
        // ComputeSpacingError and also sets the position step size.
        initialDistance = (initialCameras[1].Position - initialCameras[0].Position).Length();
        // With cameras 10 units apart, positionScale becomes 0.9 * 10 = 9, so a position parameter
        // of 1 moves a camera 9 units.
        positionScale *= initialDistance;
        // An all-zero vector decodes to no offset and an identity rotation (the angle falls below
        // the epsilon), so the starting state equals the initial cameras.
        SetParameters(new double[GetParameterCount()]);
        markerPositions = new SharpDX.Vector2[trackingData.GetCameras().Count][];
        normalizedPositions = new SharpDX.Vector2[trackingData.GetCameras().Count][];
        normalizationTransforms = new SharpDX.Matrix[trackingData.GetCameras().Count];
        for (int k = 0; k < trackingData.GetCameras().Count; k++)
        {
            markerPositions[k] = new SharpDX.Vector2[timeIndeces.Length];
            for (int m = 0; m < timeIndeces.Length; m++)
            {
                // Only marker index 0 is cached, one 2D position per chosen frame for each camera
                // in the project.
                markerPositions[k][m] = trackingData.GetCalibrationFrames()[timeIndeces[m]].MarkerPositions2D[k, 0];
            }

            normalizedPositions[k] = ShapeAligner.NormalizePoints(markerPositions[k], out normalizationTransforms[k]);
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetParameterCount()
    {
        return CountParameters(cameraIds);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsValid()
    {
        return false;
    }

    private static int CountParameters(int[] cameraIDs)
    {
        // The first camera is the fixed reference and has no parameters; for example, three
        // cameras give 6 * 2 = 12.
        return 6 * (cameraIDs.Length - 1);
    }

    public void ApplyInitialState()
    {
        ApplyVector(GetParameters());
    }

    public override double ComputeError(double[] parameters)
    {
        // Mutates the project's cameras before they are cloned, so the clones are snapshots of
        // this candidate pose.
        ApplyVector(parameters);
        evveTix.Optics.Camera[] cameras = new evveTix.Optics.Camera[cameraIds.Length];
        for (int i = 0; i < cameraIds.Length; i++)
        {
            cameras[i] = project.GetCameras()[cameraIds[i]].Clone();
        }

        // Writes the clones back into the project's camera list, so project cameras are new
        // instances after every evaluation.
        double reprojectionError = ComputeReprojectionError(cameras);
        // Only the first two cameras take part in the spacing penalty, and the first of them never
        // moves.
        double spacingError = ComputeSpacingError(cameras[0], cameras[1]);
        return reprojectionError + spacingError;
    }

    protected void ApplyVector(double[] parameters)
    {
        int index = 0;
        // Starts at 1, so camera 0 keeps its pose and anchors the solution; index advances by six
        // per camera.
        for (int i = 1; i < cameraIds.Length; i++)
        {
            // Resetting to the initial pose first makes the result depend only on the parameters,
            // not on earlier evaluations.
            project.GetCameras()[cameraIds[i]].Position = initialCameras[i].Position;
            project.GetCameras()[cameraIds[i]].Rotation = initialCameras[i].Rotation;
            ApplyCameraVector(ref index, parameters, i);
        }
    }

    private void ApplyCameraVector(ref int k, double[] parameters, int i)
    {
        // Consumes six entries in order (x, y, z offset, then rotation vector) and leaves k at the
        // next camera's block.
        float x = (float)parameters[k++];
        float y = (float)parameters[k++];
        float z = (float)parameters[k++];
        SharpDX.Vector3 offset = positionScale * new SharpDX.Vector3(x, y, z);
        project.GetCameras()[cameraIds[i]].Position = initialCameras[i].Position + offset;
        float axisX = (float)parameters[k++];
        float axisY = (float)parameters[k++];
        float axisZ = (float)parameters[k++];
        SharpDX.Vector3 axis = new SharpDX.Vector3(axisX, axisY, axisZ);
        // The rotation vector's length is its angle, and its direction is the axis.
        float angle = axis.Length();
        float scaledAngle = rotationScale * angle;
        axis.Normalize();
        SharpDX.Quaternion rotation = SharpDX.Quaternion.RotationAxis(axis, scaledAngle);
        // A near-zero vector has no usable direction once normalized, so the rotation is forced to
        // identity.
        if (angle < VectorAngles.Epsilon)
        {
            rotation = SharpDX.Quaternion.Identity;
        }

        rotation.Normalize();
        // The small rotation is composed with the stored initial rotation rather than the current
        // one, so repeated calls do not accumulate.
        SharpDX.Quaternion combined = rotation * initialCameras[i].Rotation;
        combined.Normalize();
        project.GetCameras()[cameraIds[i]].Rotation = combined;
    }

    protected double ComputeSpacingError(evveTix.Optics.Camera camera1, evveTix.Optics.Camera camera2)
    {
        SharpDX.Vector3 difference = camera1.Position - camera2.Position;
        float distance = difference.Length();
        // Example: an initial spacing of 10 and a current spacing of 9.5 give a penalty of 0.5
        // squared = 0.25.
        float deviation = initialDistance - distance;
        return deviation * deviation;
    }

    private double ComputeReprojectionError(evveTix.Optics.Camera[] calibCameras)
    {
        for (int c = 0; c < cameraIds.Length; c++)
        {
            // Replaces the project's camera objects with the supplied ones, so later lookups use
            // them.
            project.GetCameras()[cameraIds[c]] = calibCameras[c];
        }

        double error = 0d;
        for (int h = 0; h < frameIndices.Length; h++)
        {
            // The analyzer is run on this frame for marker 0 before the frame's error is read.
            analyzer.AverageMarkerPositions(frameIndices[h], 0);
            error += ComputeFrameError(frameIndices[h]);
        }

        return error;
    }

    private double ComputeFrameError(int availableIndex)
    {
        evveTix.MotionCapture.Calibration.CalibrationFrame frame = project.GetCalibrationFrames()[availableIndex];
        double error = 0d;
        for (int h = 0; h < cameraIds.Length; h++)
        {
            error += ComputeMarkerError(frame, project, cameraIds[h]);
        }

        return error;
    }

    private double ComputeMarkerError(evveTix.MotionCapture.Calibration.CalibrationFrame calibFrame, MotionProject trackingData, int cameraID)
    {
        // Compares against marker 0 only; the projection's Z is dropped and the squared pixel
        // distance is returned.
        SharpDX.Vector2 observed = calibFrame.MarkerPositions2D[cameraID, 0];
        SharpDX.Vector3 marker = calibFrame.MarkerPosition3D[0];
        SharpDX.Vector3 projected = trackingData.GetCameras()[cameraID].Project(marker);
        return (new SharpDX.Vector2(projected.X, projected.Y) - observed).LengthSquared();
    }
}
