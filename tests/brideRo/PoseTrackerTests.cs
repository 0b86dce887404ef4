using System;
using System.Linq;
using System.Numerics;
using brideRo;
using cytaRia.Imaging;
using NvARdotNet;
using NvARdotNet.Feature;
using RectangleF = SharpDX.RectangleF;
using SharpDX.Toolkit.Graphics;
using Xunit;
using J = brideRo.PoseModel.BodyNvar34.JointIndicies;

namespace Tests.brideRo
{
    public class PoseTrackerTests
    {
        private static readonly CameraParameters[] Cameras = { new CameraParameters { Width = 4, Height = 2, FocalLength = 500f } };

        /// <summary>
        /// Reaches the base class's conversion of the SDK's output.
        /// </summary>
        private sealed class Probe : PoseTrackerBase
        {
            public Probe(PoseTrackingOptions options) : base(options, Cameras)
            {
            }

            public static PoseOutput Output(SingleBodyPoseEstimation feature) => GetOutput(feature);

            public static bool IsJunk(PoseOutput output) => DetectJunkOutput(output);

            public override bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex, RectangleF? boundingBox = null) => throw new NotSupportedException();

            public override bool TryPopResult(out PoseOutput output, int timeoutMs = -1) => throw new NotSupportedException();

            public override void Dispose()
            {
            }
        }

        private static SingleBodyPoseEstimation DetectedBody()
        {
            var feature = new SingleBodyPoseEstimation
            {
                OutputBodyCount = 1,
                OutputBoundingBox = new Rect { X = 10, Y = 20, Width = 30, Height = 40 },
            };

            for (var j = 0; j < PoseModels.BodyNvar34.JointCount; j++)
            {
                feature.OutputKeyPoints[j] = new Vector2(j, 2 * j);
                feature.OutputKeyPoints3D[j] = new Vector3(j, 0.5f, -j);
                feature.OutputJointAngles[j] = Quaternion.Identity;
                feature.OutputKeyPointConfidences[j] = 0.9f;
            }

            return feature;
        }

        [Fact]
        public void GetOutput_ConvertsKeyPointsIntoPoses()
        {
            var output = Probe.Output(DetectedBody());

            Assert.Equal(new BoundingBox { X = 10, Y = 20, Width = 30, Height = 40 }, output.BoundingBox);
            Assert.Same(PoseModels.BodyNvar34, output.Pose2.Model);
            Assert.Equal(output.BoundingBox.Value, output.Pose2.BoundingBox);
            Assert.Equal(new Vector2(J.Neck, 2 * J.Neck), output.Pose2.JointPositionsPx[J.Neck]);
            Assert.Equal(new Vector3(J.Nose, 0.5f, -J.Nose), output.Pose3.JointPositionsM[J.Nose]);
            Assert.Equal(Quaternion.Identity, output.Pose3.JointRotations[J.LeftWrist]);
            Assert.All(output.Pose2.JointConfidences.Concat(output.Pose3.JointConfidences), (c) => Assert.Equal(0.9f, c));
            Assert.False(Probe.IsJunk(output));

            var none = Probe.Output(new SingleBodyPoseEstimation { OutputBodyCount = 0 });
            Assert.Null(none.BoundingBox);
            Assert.Null(none.Pose2);
            Assert.Null(none.Pose3);
            Assert.False(Probe.IsJunk(none));
        }

        [Fact]
        public void DetectJunkOutput_FlagsLostJointsAndWildConfidences()
        {
            var lostJoint = Probe.Output(DetectedBody());
            lostJoint.Pose3.JointPositionsM[J.Pelvis] = new Vector3(float.NaN);
            Assert.True(Probe.IsJunk(lostJoint));

            var wildConfidence = Probe.Output(DetectedBody());
            wildConfidence.Pose3.JointConfidences[J.Pelvis] = 1.2f;
            Assert.True(Probe.IsJunk(wildConfidence));
        }

        [Fact]
        public void PoseTracker_DeliversAResultForEachQueuedFrame()
        {
            using (var tracker = new PoseTracker(new PoseTrackingOptions { AutoResetAfterJunkOutput = true }, Cameras))
            {
                Assert.True(tracker.TryEnqueue(new byte[4 * 2 * 3], BitmapFormat.Bgr24, 0));
                Assert.True(tracker.TryEnqueue(new byte[4 * 2 * 4], BitmapFormat.Bgr32, 0, new RectangleF(0, 0, 2, 2)));

                Assert.True(tracker.TryPopResult(out var first, 5000));
                Assert.True(tracker.TryPopResult(out var second, 5000));
                // The stand-in SDK finds no body.
                Assert.Null(first.Pose3);
                Assert.Null(second.Pose2);
                Assert.False(tracker.TryPopResult(out _, 0));
            }
        }

        [Fact]
        public void PoseTracker_HandsAWorkerFailureToTheWaitingCaller()
        {
            // Cameras of two sizes: the worker can't make its one input image and stops.
            var cameras = new[] { Cameras[0], new CameraParameters { Width = 8, Height = 4, FocalLength = 500f } };
            using (var tracker = new PoseTracker(new PoseTrackingOptions(), cameras))
            {
                Assert.Throws<InvalidOperationException>(() => tracker.TryPopResult(out _, 5000));
            }
        }

        [Fact]
        public void PoseTracker_RefusesUnsupportedFormatsAndAFullQueue()
        {
            using (var tracker = new PoseTracker(new PoseTrackingOptions(), Cameras, maxQueueSize: 0))
            {
                Assert.False(tracker.TryEnqueue(new byte[4 * 2 * 3], BitmapFormat.Rgb24, 0));
            }

            using (var tracker = new PoseTracker(new PoseTrackingOptions(), Cameras))
            {
                Assert.Throws<NotSupportedException>(() => tracker.TryEnqueue(new byte[4 * 2], BitmapFormat.Gray8, 0));
            }
        }
    }
}
