/*
 * Draws the detected calibration blobs of the project's current frame as small lit markers in
 * world space. Prepare picks one camera or every camera and passes each to PrepareCamera.
 * PrepareCamera colours each blob and places five markers for it through PrepareMarker. The same
 * node is prepared once per marker, so Tint, opacity and the world matrix must be set before each
 * base.Prepare call.
 */
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using zalleLixMath;

public sealed class CalibrationOverlay : ModelNode
{
    private MotionProject project;
    private bool showAllCameras;

    public CalibrationOverlay() : base(LookupKeys.ShaderKeys.LookupKey1)
    {
    }

    public MotionProject Project {
        get => project;
        set => project=value;
    }

    public override void Render(Scene2 scene)
    {
    }

    public bool GetShowAllCameras()
        => showAllCameras;

    public void SetShowAllCameras(bool value)
    {
        showAllCameras=value;
    }

    public override void Prepare(Scene2 scene)
    {
        if(Project==null)
            return;

        // Computed once per Prepare and shared by every camera, so all accepted blobs in one pass
        // get the same colour.
        bool partiallyVisible=CalibrationSummary.IsPartiallyVisible(GetCurrentFrame());
        // Either every camera is drawn, or only the camera at Project.currentMarkerIndex.
        if(GetShowAllCameras())
        {
            for(int i=0; i<Project.GetCameras().Count; i++)
                PrepareCamera(scene, i, partiallyVisible);
            return;
        }
        PrepareCamera(scene, Project.currentMarkerIndex, partiallyVisible);
    }

    private void PrepareCamera(Scene2 scene, int cameraIndex, bool partiallyVisible)
    {
        if(Project==null)
            return;

        CalibrationFrame frame=GetCurrentFrame();
        // A null frame, a missing blob table or a camera index outside that table yields null, so
        // this camera is skipped.
        BlobFinder.BlobEllipse[] blobs=frame!=null&&frame.DetectedBlobs!=null&&frame.DetectedBlobs.Length>cameraIndex&&cameraIndex>=0
            ? frame.DetectedBlobs[cameraIndex]
            : null;
        if(blobs==null||blobs.Length==0)
            return;

        bool[] rejected=frame.DetectedBlobFlags!=null ? frame.DetectedBlobFlags[cameraIndex] : null;
        Camera camera=Project.GetCameras()[cameraIndex];
        UseLighting=true;
        SetOpacity(0.75f);

        for(int i=0; i<blobs.Length; i++)
        {
            // A blob counts as accepted only when a flag exists for it and that flag is false.
            // With no flag array, or one too short, the blob is drawn red.
            bool accepted=rejected!=null&&rejected.Length>i&&!rejected[i];
            BlobFinder.BlobEllipse blob=blobs[i];
            Tint=accepted ? (partiallyVisible ? SharpDX.Color.Green : SharpDX.Color.Yellow) : SharpDX.Color.Red;
            PrepareMarker(blob.Origin, camera, scene);
            // The four corners of the blob's box are the origin plus or minus each axis times its
            // half size. For example, origin (0,0,0), AxisU (1,0,0) with HalfSizeU 2 and AxisV
            // (0,1,0) with HalfSizeV 1 give (-2,-1), (-2,1), (2,-1) and (2,1).
            PrepareMarker(blob.Origin-blob.AxisU*blob.HalfSizeU-blob.AxisV*blob.HalfSizeV, camera, scene);
            PrepareMarker(blob.Origin-blob.AxisU*blob.HalfSizeU+blob.AxisV*blob.HalfSizeV, camera, scene);
            PrepareMarker(blob.Origin+blob.AxisU*blob.HalfSizeU-blob.AxisV*blob.HalfSizeV, camera, scene);
            PrepareMarker(blob.Origin+blob.AxisU*blob.HalfSizeU+blob.AxisV*blob.HalfSizeV, camera, scene);
        }
    }

    private void PrepareMarker(Vector3d point, Camera camera, Scene2 scene)
    {
        SharpDX.Vector3 position=new SharpDX.Vector3((float)point.X, (float)point.Y, (float)point.Z);
        // Moves the point from the camera's frame into world space by rotating it with the camera
        // rotation, then adding the camera position.
        position=SharpDX.Vector3.Transform(position, camera.Rotation)+camera.Position;
        // Scaling comes before translation, so the marker shrinks to 0.05 about its own centre and
        // is then moved onto the point.
        SetWorldMatrix(SharpDX.Matrix.Scaling(0.05f)*SharpDX.Matrix.Translation(position));
        base.Prepare(scene);
    }

    private CalibrationFrame GetCurrentFrame()
    {
        // Null here means nothing to draw: there is no project, no frame list, or CurrentFrame
        // lies outside the list.
        if(Project==null
            ||Project.GetCalibrationFrames()==null
            ||Project.GetCalibrationFrames().Length<=Project.CurrentFrame
            ||Project.CurrentFrame<0)
            return null;
        return Project.GetCalibrationFrames()[Project.CurrentFrame];
    }
}
