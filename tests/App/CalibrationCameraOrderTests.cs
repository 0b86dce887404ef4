using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Calibration (old algorithm): the step CalibrationStage queues before the segment
    /// passes (CameraSetupStep) puts the cameras into the shared grouping in their order around the
    /// ring (CameraLayout.GetAngularOrder), starting at camera 0, and reports itself finished so the
    /// stage goes on to the next step.
    /// </summary>
    public class CalibrationCameraOrderTests
    {
        [Fact]
        public void CamerasAreListedInTheirOrderAroundTheRing()
        {
            // Camera i stands at ring slot Slots[i] (60 degrees apart) on a slightly tilted ring.
            int[] slots = { 0, 3, 1, 5, 2, 4 };
            var cameras = new List<Camera>();
            foreach (int slot in slots)
            {
                double angle = slot * Math.PI / 3;
                float x = 1 + 4 * (float)Math.Cos(angle), z = -2 + 4 * (float)Math.Sin(angle);
                cameras.Add(new Camera { Position = new Vector3(x, 2 + 0.1f * x, z) });
            }
            var project = new MotionProject(new ProjectHeader());
            project.SetCameras(cameras);
            project.SetMarkersPerFrame(1);
            project.FramesCount = 10;
            var grouping = new PointCloudGrouping(cameras.Count, project.FramesCount, project.GetMarkersPerFrame());
            var step = new CameraSetupStep(project, grouping);
            bool finished = false;
            step.AddHandler((sender, e) => finished = true);

            step.Execute();

            // Slots 0..5 one way round or the other: cameras 0, 2, 4, 1, 5, 3 or 0, 3, 5, 1, 4, 2.
            int[] order = grouping.excluded;
            Assert.True(order.SequenceEqual(new[] { 0, 2, 4, 1, 5, 3 }) || order.SequenceEqual(new[] { 0, 3, 5, 1, 4, 2 }), string.Join(",", order));
            Assert.True(finished);
        }
    }
}
