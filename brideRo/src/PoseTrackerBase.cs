using System.Linq;
using NvARdotNet;
using Feature = NvARdotNet.Feature;
using Image = NvARdotNet.Image;

using System.Numerics;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Quaternion = System.Numerics.Quaternion;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace brideRo
{
    /// <summary>
    /// Abstract base class of the pose trackers: <see cref="PoseTrackerD3D11"/> and <see cref="PoseTracker"/>.
    /// </summary>
    public abstract class PoseTrackerBase : TrackerBase
    {
        public PoseTrackingOptions Options { get; }

        /// <summary>
        /// Enqueues an input texture for the processing.
        /// This method may be called before the result from a previous call is retrieved (a queuing behaviour).
        /// </summary>
        /// <param name="inputTexture">The input image.</param>
        /// <param name="cameraIndex">The index of the camera (in the camera parameters array), that this input image belongs to.</param>
        /// <param name="boundingBox">Optional bounding box or null to asume the full image.</param>
        /// <returns>True if the input texture was enqueued; false if not (upon the queue being full).</returns>
        public abstract bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex, RectangleF? boundingBox = null);

        /// <summary>
        /// Tries to pop out (dequeue) an earlier posted processing result from the processing queue.
        /// </summary>
        /// <param name="output">The result or null.</param>
        /// <param name="timeoutMs">The optional timeout argument may be used to wait (a blocking operation) to get a result.</param>
        /// <returns>True to mmeans an output was dequeued.</returns>
        public abstract bool TryPopResult(out PoseOutput output, int timeoutMs = -1);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="options">Pose tracking options.</param>
        /// <param name="parametersOfCameras">Parameters of the cameras.</param>
        protected PoseTrackerBase(PoseTrackingOptions options, CameraParameters[] parametersOfCameras) : base(parametersOfCameras)
        {
            Options = options;
        }

        /// <summary>
        /// Temporal is always off, so every frame is estimated without state carried from earlier
        /// frames.
        /// </summary>
        protected Feature.SingleBodyPoseEstimation CreateFeature(CudaStream cudaStream)
        {
            var poseEstimator = new Feature.SingleBodyPoseEstimation { CudaStream = cudaStream };
            // HighQuality selects Mode0; otherwise Mode1.
            poseEstimator.Mode = Options.HighQuality ? ProcessingMode.Mode0 : ProcessingMode.Mode1;
            poseEstimator.ModelDir = Options.ModelDir;
            poseEstimator.Temporal = false;
            poseEstimator.UseCudaGraph = Options.UseCudaGraph;

            return poseEstimator;
        }

        protected static PoseOutput GetOutput(Feature.SingleBodyPoseEstimation feature)
        {
            return new PoseOutput
            {
                BoundingBox = ToBoundingBox(feature.OutputBoundingBox),
                Pose2 = GetOutputPose2(feature),
                Pose3 = GetOutputPose3(feature),
            };
        }

        protected static PoseData2 GetOutputPose2(Feature.SingleBodyPoseEstimation feature)
        {
            // Null when no body was detected, so callers must check Pose2 and Pose3 for null.
            if (feature.OutputBodyCount == 0)
                return null;

            var jointConfidencesSrc = feature.OutputKeyPointConfidences;
            var jointPositionsSrc = feature.OutputKeyPoints;

            // Uses the Rect overload; a body count above zero is taken to mean a box is present.
            var output = new PoseData2(PoseModels.BodyNvar34) { BoundingBox = ToBoundingBox(feature.OutputBoundingBox).Value };
            // Source arrays are read by joint index, so they must hold at least
            // BodyNvar34.JointCount entries.
            for (var j = 0; j < PoseModels.BodyNvar34.JointCount; j++)
            {
                output.JointConfidences[j] = jointConfidencesSrc[j];
                var position = jointPositionsSrc[j];
                output.JointPositionsPx[j] = new Vector2(position.X, position.Y);
            }

            return output;
        }

        protected static PoseData3 GetOutputPose3(Feature.SingleBodyPoseEstimation feature)
        {
            if (feature.OutputBodyCount == 0)
                return null;

            var jointConfidencesSrc = feature.OutputKeyPointConfidences;
            var jointPositionsSrc = feature.OutputKeyPoints3D;
            var jointRotationsSrc = feature.OutputJointAngles;

            var output = new PoseData3(PoseModels.BodyNvar34);
            for (var j = 0; j < PoseModels.BodyNvar34.JointCount; j++)
            {
                output.JointConfidences[j] = jointConfidencesSrc[j];

                var position = jointPositionsSrc[j];
                output.JointPositionsM[j] = new Vector3(position.X, position.Y, position.Z);

                var rot = jointRotationsSrc[j];
                output.JointRotations[j] = new Quaternion(rot.X, rot.Y, rot.Z, rot.W);
            }

            return output;
        }

        /// <summary>
        /// Null output or no 3D pose never counts as junk.
        /// </summary>
        protected static bool DetectJunkOutput(PoseOutput output)
        {
            if (output == null || output.Pose3 == null)
                return false;

            // A joint counts as junk only when all three coordinates are NaN.
            if (output.Pose3.JointPositionsM.Any((p) => float.IsNaN(p.X) && float.IsNaN(p.Y) && float.IsNaN(p.Z)))
            {
                return true;
            }

            // Confidences outside [-0.1, 1.1] or non-finite are treated as junk; the 0.1 margin
            // tolerates slight overshoot.
            if (output.Pose3.JointConfidences.Any((c) => float.IsNaN(c) || float.IsInfinity(c) || c < -0.1f || c > 1.1f))
            {
                return true;
            }

            return false;
        }
    }
}
