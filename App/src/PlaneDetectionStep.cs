/*
 * Fits a plane from background points seen by every camera in the project. It gathers valid points
 * lying near Y = 0 from each camera's background capture, passes them with a Hough transform over
 * two tilt ranges and an offset range to DetectFloorPlane, and then posts the handler
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using velveMex;

using zalleLixMath;

internal sealed class PlaneDetectionStep : CalibrationTask
{
    public PlaneDetectionStep(MotionCaptureSession session)
        : base(session, Enumerable.Range(0, session.Project.GetCameras().Count).ToArray())
    {
    }

    protected override void RunPlaneStep()
    {
        HoughTransformForPlaneDetection hough = CreateHoughTransform();
        Vector3d[] points = CollectFloorPoints();
        DetectFloorPlane(hough, points, null);
        Post(NotifyHandlers);
    }

    private Vector3d[] CollectFloorPoints()
    {
        var points = new List<Vector3d>(10000);
        foreach (int index in cameraIndices)
        {
            foreach (SharpDX.Vector4 p in CaptureBackgroundTexture(index))
            {
                // Keeps points with positive W and within 0.25 of Y = 0; others are dropped before
                // plane detection.
                if (p.W > 0f && Math.Abs(p.Y) < 0.25)
                {
                    points.Add(new Vector3d(p.X, p.Y, p.Z));
                }
            }
        }
        return points.ToArray();
    }

    private HoughTransformForPlaneDetection CreateHoughTransform()
    {
        var firstTilt = new DiscreteRange(-0.15707963267948966, 0.15707963267948966, 0.01308996938995747);
        var secondTilt = new DiscreteRange(-0.15707963267948966, 0.15707963267948966, 0.01308996938995747);
        var offset = new DiscreteRange(-0.2, 0.2, 0.02);
        // Both tilt ranges are identical, so the order in which they are passed does not change
        // the grid.
        return new HoughTransformForPlaneDetection(secondTilt, firstTilt, offset);
    }
}
