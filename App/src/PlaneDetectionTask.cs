internal sealed partial class PlaneDetectionTask : CalibrationTask
{
    /// <summary>
    /// The single camera whose background texture supplies the points; it is also the only id
    /// passed to the base task.
    /// </summary>
    private readonly int cameraIndex;

    /// <summary>
    /// Chooses between a coarse search over a wide range and a refinement over narrow ranges with
    /// finer steps.
    /// </summary>
    private readonly bool refine;

    public PlaneDetectionTask(MotionCaptureSession session, int cameraIndex, bool refine)
        : base(session, new int[] { cameraIndex })
    {
        this.cameraIndex = cameraIndex;
        this.refine = refine;
    }

    protected override void RunPlaneStep()
    {
        zalleLixMath.Vector3d[] points = CollectPoints(cameraIndex);
        velveMex.HoughTransformForPlaneDetection detector = CreatePlaneDetector();
        // The refine pass passes no value as the third argument, while the coarse pass passes
        // zero.
        if (refine)
        {
            DetectFloorPlane(detector, points, default(System.Nullable<double>));
        }
        else
        {
            DetectFloorPlane(detector, points, new System.Nullable<double>(0d));
        }

        // Handlers are notified through Post after detection finishes, not called directly from
        // this method.
        Post(new System.Action(NotifyHandlers));
    }

    private zalleLixMath.Vector3d[] CollectPoints(int camera)
    {
        SharpDX.Vector4[] source = CaptureBackgroundTexture(camera);
        // The capacity of a third of the input matches the coarse pass, which reads only the last
        // third.
        System.Collections.Generic.List<zalleLixMath.Vector3d> result = new System.Collections.Generic.List<zalleLixMath.Vector3d>(source.Length / 3);
        // The coarse pass starts at two thirds of the array; for example, 300 entries start at
        // index 200. The refine pass scans all entries.
        for (int i = refine ? 0 : 2 * source.Length / 3; i < source.Length; i++)
        {
            SharpDX.Vector4 point = source[i];
            // Entries with a non-positive W are skipped as invalid points.
            if (point.W > 0f)
            {
                // When refining, only points with Y within 0.2 of zero are kept.
                if (!refine || System.Math.Abs(point.Y) < 0.2)
                {
                    result.Add(new zalleLixMath.Vector3d(point.X, point.Y, point.Z));
                }
            }
        }

        return result.ToArray();
    }

    private velveMex.HoughTransformForPlaneDetection CreatePlaneDetector()
    {
        // The refine ranges are narrower and use finer steps than the coarse ones; the coarse tilt
        // range is not symmetric.
        velveMex.DiscreteRange tiltRange = refine
            ? new velveMex.DiscreteRange(-0.10471975511965977, 0.10471975511965977, 0.01308996938995747)
            : new velveMex.DiscreteRange(-0.2617993877991494, 0.7853981633974483, 0.02617993877991494);
        velveMex.DiscreteRange rollRange = refine
            ? new velveMex.DiscreteRange(-0.10471975511965977, 0.10471975511965977, 0.01308996938995747)
            : new velveMex.DiscreteRange(-0.2617993877991494, 0.2617993877991494, 0.02617993877991494);
        velveMex.DiscreteRange offsetRange = refine
            ? new velveMex.DiscreteRange(-0.12, 0.12, 0.02)
            : new velveMex.DiscreteRange(-2d, 2d, 0.04);
        // The arguments go in the order roll, tilt, offset, even though tilt is built first.
        return new velveMex.HoughTransformForPlaneDetection(rollRange, tiltRange, offsetRange);
    }
}
