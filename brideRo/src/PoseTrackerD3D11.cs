using System;
using System.Linq;
using System.Threading.Tasks;
using NvARdotNet;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Feature = NvARdotNet.Feature;
using Image = NvARdotNet.Image;

namespace brideRo
{
    /// <summary>
    /// 1 image (in a time), the same texture overwritten with the estimation output.
    /// </summary>
    public sealed class PoseTrackerD3D11 : PoseTrackerBase
    {
        /// <summary>
        /// Kept across frames; its dimensions come from the camera parameters and must match every
        /// camera.
        /// </summary>
        private Image poseEstimatorInputImage;
        private Feature.SingleBodyPoseEstimation poseEstimator;
        /// <summary>
        /// Non-null while a run is pending; at most one frame is in flight at a time.
        /// </summary>
        private Task poseEstimatorRunTask;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="options">Pose tracking options.</param>
        /// <param name="parametersOfCameras">Parameters of the cameras.</param>
        public PoseTrackerD3D11(PoseTrackingOptions options, CameraParameters[] parametersOfCameras) : base(options, parametersOfCameras)
        {
        }

        #region PoseEstimatorBase

        /// <summary>
        /// Enqueues an input image for the processing.
        /// The input texture may be overwritten later on (when calling the <see cref="TryPopResult"/>).
        /// </summary>
        /// <param name="inputTexture">The input texture.</param>
        /// <param name="cameraIndex">The index of the camera (in the camera parameters array), that this input image belongs to.</param>
        /// <param name="boundingBox">Optional bounding box or null to asume the full image.</param>
        /// <returns>True if the input texture has been enqueued successfully.</returns>
        public override bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex, RectangleF? boundingBox = null)
        {
            if (inputTexture == null)
            {
                throw new ArgumentNullException(nameof(inputTexture));
            }

            // Refuses a new frame until TryPopResult has collected the previous run.
            if (poseEstimatorRunTask != null)
            {
                return false;
            }

            var image = SharedGpuResources.WrapTextureD3D11(inputTexture);

            if (poseEstimatorInputImage == null)
            {
                poseEstimatorInputImage = CreateGpuImage();
            }

            // The texture is mapped only for the transfer and unmapped even if the transfer
            // throws, so D3D can use it again.
            image.MapResource(CudaStream);

            try
            {
                Image.Transfer(image, poseEstimatorInputImage, cudaStream: CudaStream);
            }
            finally
            {
                image.UnmapResource(CudaStream);
            }

            // A switch from a bounding box to full-image input recreates the estimator, as in the
            // queued tracker.
            if (boundingBox == null && poseEstimator?.InputBoundingBox != null)
            {
                poseEstimator?.Dispose();
                poseEstimator = null;
            }

            CreatePoseEstimatorIfNeeded();

            poseEstimator.InputFocalLength = ParametersOfCameras[cameraIndex].FocalLength;
            poseEstimator.InputBoundingBox = ToNvAR(boundingBox);

            // Run executes on the thread pool; the output is read only after TryPopResult has
            // waited for it.
            poseEstimatorRunTask = Task.Run(new Action(poseEstimator.Run));

            return true;
        }

        private void CreatePoseEstimatorIfNeeded()
        {
            if (poseEstimator == null)
            {
                poseEstimator = CreateFeature(CudaStream);
                poseEstimator.Load();
                poseEstimator.InputImage = poseEstimatorInputImage;
            }
        }

        /// <summary>
        /// Tries to pop out (dequeue) an earlier posted processing result from the processing queue.
        /// </summary>
        /// <param name="output">The result or null.</param>
        /// <param name="timeoutMs">The optional timeout argument may be used to wait (a blocking operation) to get a result.</param>
        /// <returns>True to mmeans an output was dequeued.</returns>
        public override bool TryPopResult(out PoseOutput output, int timeoutMs = -1)
        {
            if (poseEstimator == null || poseEstimatorRunTask == null)
            {
                output = null;
                return false;
            }

            // Wait returns false on timeout; the task stays pending so a later call can collect
            // it.
            if (!Task.WhenAny(poseEstimatorRunTask).Wait(timeoutMs))
            {
                output = null;
                return false;
            }

            var ex = poseEstimatorRunTask.Exception;
            // Cleared before the rethrow so a failed run does not block every later TryEnqueue.
            poseEstimatorRunTask = null;

            if (ex != null)
            {
                // Task.Exception is an AggregateException wrapping the run's error.
                throw ex;
            }

            output = GetOutput(poseEstimator);

            // The output is read before the reset, so the junk result is still returned.
            if (Options.AutoResetAfterJunkOutput && DetectJunkOutput(output))
            {
                poseEstimator?.Dispose();
                poseEstimator = null;
            }

            return true;
        }

        #endregion

        public override void Dispose()
        {
            // Frees the wrappers for every tracker, since the wrapper map is static and shared.
            SharedGpuResources.FreeAllTextureWrappers();
            // A pending run still uses the estimator and the input image, so it completes first.
            if (poseEstimatorRunTask != null)
            {
                Task.WhenAny(poseEstimatorRunTask).Wait();
                poseEstimatorRunTask = null;
            }
            poseEstimator?.Dispose();
            poseEstimator = null;
            poseEstimatorInputImage?.Dispose();
            poseEstimatorInputImage = null;
        }
    }
}
