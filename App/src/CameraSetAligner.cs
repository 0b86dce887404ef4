/*
 * Estimates the poses of three selected cameras from marker observations and scores the result.
 * The constructor runs the whole pipeline. It picks camera ids, with index 0 as the reference
 * whose pose is kept, and samples marker observations seen by all three into a SampleStore. It
 * then solves poses for the other two and writes them into the project cameras, rescales them to
 * the pre-solve baseline and scores the pose by inlier fraction. ApplyAlignment, RefreshSolver and
 * ClearHighlights then act on the project cameras, the sample store and the analyzer left by the
 * constructor.
 */
using evveTix.CharacterAnimation;
using evveTix.Optics;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class CameraSetAligner
{
    private readonly MotionProject doc;

    private readonly int[] fixed_cameras;

    private readonly int[] unfixed_cameras;

    private readonly float ray_std_error;

    private readonly int start_frame;

    /// <summary>
    /// Distance between the first two selected cameras before solving, kept so ADM_Read_Cameras can
    /// restore that scale afterwards.
    /// </summary>
    private float estimated_baseline;

    private int[] selected_cameras;

    /// <summary>
    /// Clones of the selected cameras' poses, first taken from the project and then replaced by the
    /// solved poses in Fix_Unfixed; ApplyAlignment copies them back to the project.
    /// </summary>
    private Camera[] selected_cameras_parameters;

    /// <summary>
    /// Used as the loop bound in ApplyAlignment over selected_cameras_parameters, which holds three
    /// entries.
    /// </summary>
    private readonly int attempts_count = 3;

    private ReprojectionAnalyzer calibration_system;

    /// <summary>
    /// Inlier fraction from Evaluate_Pose, or 0 when the solve or the distance check fails;
    /// returned by Score.
    /// </summary>
    private readonly double ratio;

    private SampleStore avib;

    /// <summary>
    /// Shared by all instances for camera choice and marker sampling.
    /// </summary>
    private static readonly Random g_rand = new Random();

    private SampleStore ADM_GetVIB()
    {
        return this.avib;
    }

    private void ADM_SetVIB(SampleStore value)
    {
        this.avib = value;
    }

    public double Score()
    {
        return this.ratio;
    }

    public int[] SelectedCameras()
    {
        return this.selected_cameras;
    }

    public CameraSetAligner(MotionProject _doc, int[] _fixed_cameras, int[] _unfixed_cameras, int _start_frame, float _ray_std_error)
    {
        this.doc = _doc;
        this.fixed_cameras = _fixed_cameras;
        this.unfixed_cameras = _unfixed_cameras;
        this.ray_std_error = _ray_std_error;
        this.start_frame = _start_frame;
        if (this.ADM_Initialize())
        {
            if (this.Fix_Unfixed())
            {
                this.ADM_Read_Cameras();
                this.ratio = this.Evaluate_Pose();
                return;
            }
            // A failed solve still yields an object, with score 0.
            this.ratio = 0;
            return;
        }
        // ADM_Initialize returns false only when no full set of marker samples could be drawn, so
        // this error is raised just for that case, with its message chosen by the project's
        // markers per frame.
        if (_doc.GetMarkersPerFrame() == 1)
        {
            throw new ApplicationException(LocalizedStrings3.GetResourceText5());
        }
        throw new ApplicationException(LocalizedStrings3.GetResourceText4());
    }

    private bool ADM_Initialize()
    {
        this.selected_cameras = this.SelectCameras();
        this.selected_cameras_parameters = Enumerable.ToArray(Enumerable.Select(this.selected_cameras, (int id) => this.doc.GetCameras()[id].Clone()));
        // Taken from the unsolved project poses, before Fix_Unfixed moves anything.
        this.estimated_baseline = (this.selected_cameras_parameters[1].Position - this.selected_cameras_parameters[0].Position).Length();
        if (this.Create_Background_Solver())
        {
            this.calibration_system = new ReprojectionAnalyzer(this.doc, this.selected_cameras);
            return true;
        }
        return false;
    }

    private int[] SelectCameras()
    {
        // Without fixed cameras, three unfixed ones are drawn; otherwise two fixed ones come
        // first, so the reference camera at index 0 is always a fixed one.
        if (this.fixed_cameras == null || this.fixed_cameras.Length == 0)
        {
            return this.ChooseRandom(this.unfixed_cameras, 3);
        }
        return Enumerable.ToArray(Enumerable.Concat(this.ChooseRandom(this.fixed_cameras, 2), this.ChooseRandom(this.unfixed_cameras, 1)));
    }

    private int[] ChooseRandom(int[] arr, int count)
    {
        List<int> list = new List<int>();
        // Counts distinct ids, so duplicates in the input don't help; this also guarantees the
        // rejection loop below can finish.
        if (Enumerable.Count(Enumerable.Distinct(arr)) < count)
        {
            throw new ArgumentException("Not enough distinct cameras to choose from.", "arr");
        }
        while (list.Count < count)
        {
            int item = this.ChooseRandom(arr);
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
        return list.ToArray();
    }

    private int ChooseRandom(int[] arr)
    {
        // A one-element array needs no draw; an empty one never gets here from the list overload,
        // whose distinct-count check rejects it first.
        if (arr.Length <= 1)
        {
            return arr[0];
        }
        return arr[CameraSetAligner.g_rand.Next(arr.Length)];
    }

    /// <summary>
    /// Builds synthetic observations of 100 random points through a random rig built around the
    /// first newly chosen camera, and replaces the sample store with them.
    /// </summary>
    private void Create_Initial_Cameras()
    {
        int[] array = this.SelectCameras();
        Random rand = new Random((int)DateTime.UtcNow.Ticks);
        Vector4Value[] array2 = CameraRig.CreateRandomPoints(100, rand);
        Camera[] data_cameras = CameraRig.BuildCameras(this.doc.GetCameras()[array[0]], rand, 1f, 30f, 30f, 30f);
        this.ADM_SetVIB(CameraRig.CreateObservations(array, data_cameras, array2));
    }

    private bool Create_Background_Solver()
    {
        // start_frame is used as the number of samples to draw and must not exceed the frames in
        // the region of interest.
        if (this.doc.RegionOfInterest.FramesCount < this.start_frame)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194636465));
        }
        Tuple<int, int>[] markerIndices = this.ADM_GetRandomMarkerRayShots(this.start_frame);
        if (markerIndices == null)
        {
            return false;
        }
        this.ADM_SetVIB(new SampleStore(this.selected_cameras.Length, markerIndices));
        for (int i = 0; i < this.selected_cameras.Length; i++)
        {
            Vector2[] array = new Vector2[markerIndices.Length];
            for (int j = 0; j < markerIndices.Length; j++)
            {
                int item = markerIndices[j].Item1;
                int item2 = markerIndices[j].Item2;
                // Each sampled marker is highlighted in its frame; ClearHighlights later restores
                // exactly these marks.
                this.doc.GetCalibrationFrames()[item].IsHighlighted[item2] = true;
                array[j] = this.doc.GetCalibrationFrames()[item].MarkerPositions2D[this.selected_cameras[i], item2];
            }
            // Store slot i holds camera i's 2D positions and their unprojected rays, in the same
            // sample order for every camera.
            this.ADM_GetVIB().SetViewData(i, array, PointCloudMath.Unproject(array, this.doc.GetCameras()[this.selected_cameras[i]]));
        }
        return true;
    }

    private Tuple<int, int>[] ADM_GetRandomMarkerRayShots(int count)
    {
        TimelineClip regionOfInterest = this.doc.RegionOfInterest;
        Tuple<int, int>[] array = new Tuple<int, int>[count];
        for (int i = 0; i < count; i++)
        {
            Tuple<int, int> item = null;
            int num = 0;
            do
            {
                // The counter restarts for each slot, so each sample gets up to 1000 draws, and
                // one slot that fails returns null for the whole set.
                if (++num > 1000)
                {
                    return null;
                }
                // The frame is offset from BeginFrame, so samples stay inside the region of
                // interest, and the marker index is any of the markers per frame.
                item = Tuple.Create(regionOfInterest.BeginFrame + CameraSetAligner.g_rand.Next(regionOfInterest.FramesCount), CameraSetAligner.g_rand.Next(this.doc.GetMarkersPerFrame()));
            }
            while (Enumerable.Any(array, (Tuple<int, int> createBackgroundMarker) => createBackgroundMarker != null && createBackgroundMarker.Item1 == item.Item1 && createBackgroundMarker.Item2 == item.Item2) || !ReprojectionAnalyzer.AllMarkersVisibleAt(this.doc, item.Item1, this.selected_cameras, item.Item2));
            array[i] = item;
        }
        return array;
    }

    private bool Fix_Unfixed()
    {
        try
        {
            // The transform is built only from the sampled observations, so it depends on which
            // pairs were drawn.
            BoneConstraintBuilder builder = new BoneConstraintBuilder(this.ADM_GetVIB());
            Tensor3 tensor = builder.BuildTransform();
            Transform3 signs = MatrixConverter.GetProjectionSigns(this.doc.GetCameras()[this.selected_cameras[0]]);
            // The tensor, contracted on each axis with the reference camera's sign matrix, must be
            // valid, or the solve is abandoned before any camera changes.
            if (!tensor.Contract(signs, signs, signs).IsValid)
            {
                return false;
            }
            CameraMatrix cameraM1 = new CameraMatrix(this.doc.GetCameras()[this.selected_cameras[0]]);
            CameraMatrix cameraM2 = new CameraMatrix(this.doc.GetCameras()[this.selected_cameras[1]]);
            CameraMatrix cameraM3 = new CameraMatrix(this.doc.GetCameras()[this.selected_cameras[2]]);
            ProbeSolver solver = new ProbeSolver(tensor, this.ADM_GetVIB(), cameraM1, cameraM2, cameraM3, 0, 1, 2);
            solver.Solve();

            // The solver's rotation is conjugated by the sign matrix and its translation
            // multiplied by it, converting the relative pose into the reference camera's
            // convention.
            CameraMatrix2 transRare1 = new CameraMatrix2(cameraM2, signs * solver.GetSecondary().GetRotation() * signs, new Vector32((Matrix3)signs * (ColumnVector)solver.GetSecondary().GetTranslation()));
            CameraMatrix2 transRare2 = new CameraMatrix2(cameraM3, signs * solver.GetTertiary().GetRotation() * signs, new Vector32((Matrix3)signs * (ColumnVector)solver.GetTertiary().GetTranslation()));

            Camera newCamera1 = this.doc.GetCameras()[this.selected_cameras[0]];
            Camera newCamera2 = CameraSetAligner.OffsetCamera(newCamera1, transRare1);
            Camera newCamera3 = CameraSetAligner.OffsetCamera(newCamera1, transRare2);
            // OffsetCamera returns null on a NaN rotation, and the project is left untouched in
            // that case.
            if (newCamera2 == null || newCamera3 == null)
            {
                return false;
            }
            // The project cameras are overwritten here, before the clones below are stored.
            this.Change_Camera_Extrinsics(newCamera2, this.doc.GetCameras()[this.selected_cameras[1]]);
            this.Change_Camera_Extrinsics(newCamera3, this.doc.GetCameras()[this.selected_cameras[2]]);
            this.selected_cameras_parameters[0] = newCamera1.Clone();
            this.selected_cameras_parameters[1] = newCamera2.Clone();
            this.selected_cameras_parameters[2] = newCamera3.Clone();
        }
        catch (ArithmeticException)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Composes a relative pose onto a reference camera: the relative rotation becomes a quaternion
    /// multiplied onto the reference rotation, and the relative camera center is rotated into the
    /// reference frame and added to the reference position.
    /// </summary>
    public static Camera OffsetCamera(Camera standard, CameraMatrix2 successors)
    {
        Camera result = standard.Clone();
        Matrix matrix = MatrixConverter.ToSharpMatrix(successors.GetRotation());
        Vector3 scale;
        Quaternion rotation;
        Vector3 translation;
        matrix.Decompose(out scale, out rotation, out translation);
        result.Rotation = standard.Rotation * rotation;
        if (NaNChecks.IsNaN(result.Rotation))
        {
            return null;
        }
        Vector32 center = successors.ComputeCameraCenter();
        Vector3 vector2 = new Vector3((float)center[0], (float)center[1], (float)center[2]);
        vector2 = Vector3.Transform(vector2, standard.Rotation);
        result.Position = vector2 + standard.Position;
        return result;
    }

    /// <summary>
    /// Rescales the solved layout about camera 0 so its distance to camera 1 equals
    /// estimated_baseline. For example, a baseline of 2 and a solved distance of 0.5 give a factor
    /// of 4, and every other camera's offset from camera 0 is multiplied by 4.
    /// </summary>
    private void ADM_Read_Cameras()
    {
        Camera camera = this.doc.GetCameras()[this.selected_cameras[0]];
        float num = (this.doc.GetCameras()[this.selected_cameras[1]].Position - camera.Position).Length();
        float num2 = this.estimated_baseline / num;
        for (int i = 1; i < this.selected_cameras.Length; i++)
        {
            Camera camera2 = this.doc.GetCameras()[this.selected_cameras[i]];
            Vector3 vector = camera2.Position - camera.Position;
            vector *= num2;
            Vector3 position = camera.Position + vector;
            camera2.Position = position;
        }
    }

    /// <summary>
    /// Returns inliers over valid markers in the region for these cameras, so 450 inliers of 600
    /// valid markers give 0.75.
    /// </summary>
    private double Evaluate_Pose()
    {
        if (!this.Check_Camera_Distances())
        {
            return 0;
        }
        this.calibration_system.TriangulateFramesByMethod();
        this.calibration_system.FlagInlierMarkers(this.ray_std_error);
        double num = this.calibration_system.CountInliers(true);
        double num2 = ReprojectionAnalyzer.CountValidMarkersInRange(this.doc, this.doc.RegionOfInterest.BeginFrame, this.doc.RegionOfInterest.EndFrame, this.selected_cameras);
        return num / num2;
    }

    private bool Check_Camera_Distances()
    {
        // Any pair of the three selected cameras more than 1000 units apart makes the pose score
        // 0.
        if ((this.doc.GetCameras()[this.selected_cameras[0]].Position - this.doc.GetCameras()[this.selected_cameras[1]].Position).Length() > 1000f || (this.doc.GetCameras()[this.selected_cameras[0]].Position - this.doc.GetCameras()[this.selected_cameras[2]].Position).Length() > 1000f || (this.doc.GetCameras()[this.selected_cameras[1]].Position - this.doc.GetCameras()[this.selected_cameras[2]].Position).Length() > 1000f)
        {
            return false;
        }
        return true;
    }

    public void ApplyAlignment()
    {
        // Writes the poses stored in selected_cameras_parameters back into the project's cameras,
        // in the same order as selected_cameras.
        for (int i = 0; i < this.attempts_count; i++)
        {
            this.Change_Camera_Extrinsics(this.selected_cameras_parameters[i], this.doc.GetCameras()[this.selected_cameras[i]]);
            continue;
        }
    }

    private void Change_Camera_Extrinsics(Camera source, Camera dest)
    {
        dest.Position = source.Position;
        dest.Rotation = source.Rotation;
    }

    /// <summary>
    /// Re-triangulates with the current project cameras and re-flags inliers with the same ray
    /// error as at construction.
    /// </summary>
    public void RefreshSolver()
    {
        this.calibration_system.TriangulateFrames();
        this.calibration_system.FlagInlierMarkers(this.ray_std_error);
    }

    /// <summary>
    /// Clears every highlight, then re-marks only the (frame, marker) pairs held in the sample
    /// store.
    /// </summary>
    public void ClearHighlights()
    {
        for (int i = 0; i < this.doc.GetCalibrationFrames().Length; i++)
        {
            for (int j = 0; j < this.doc.GetMarkersPerFrame(); j++)
            {
                this.doc.GetCalibrationFrames()[i].IsHighlighted[j] = false;
            }
        }
        for (int k = 0; k < this.ADM_GetVIB().GetEntryCount(); k++)
        {
            Tuple<int, int> tuple = this.ADM_GetVIB().GetSizes()[k];
            this.doc.GetCalibrationFrames()[tuple.Item1].IsHighlighted[tuple.Item2] = true;
        }
    }
}
