/*
 * Runs body box detection on Direct3D 11 textures with at most one detection in flight. TryEnqueue
 * copies the texture into a GPU image and starts the detector on a thread-pool task; TryPopResult
 * waits for that task, clears it so a new frame can be queued, and reads the boxes. The detector
 * is created on first enqueue and dropped after junk output, to be rebuilt on the next enqueue.
 */
using NvARdotNet;
using NvARdotNet.Feature;
using SharpDX.Toolkit.Graphics;
using System;
using System.Threading.Tasks;
using Image = NvARdotNet.Image;

namespace brideRo
{
    public sealed class BoxTrackerD3D11 : BoxTrackerBase
    {
        private Image boxEstimatorInputImage;
        private BodyDetection boxEstimator;
        /// <summary>
        /// Non-null while a detection runs or its result is still unread; it gates both enqueue and
        /// pop.
        /// </summary>
        private Task boxEstimatorRunTask;

        public BoxTrackerD3D11(BoxTrackingOptions options, CameraParameters[] parametersOfCameras) : base(options, parametersOfCameras)
        {
        }

        public override void Dispose()
        {
            SharedGpuResources.FreeAllTextureWrappers();
            // Waits for a pending run before freeing the detector and its input image, and ignores
            // that run's failure so disposal still finishes.
            try
            {
                boxEstimatorRunTask?.Wait();
            }
            catch (AggregateException)
            {
            }
            boxEstimatorRunTask = null;
            boxEstimator?.Dispose();
            boxEstimator = null;
            boxEstimatorInputImage?.Dispose();
            boxEstimatorInputImage = null;
        }

        public override bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex)
        {
            if (inputTexture == null)
            {
                throw new ArgumentNullException(nameof(inputTexture));
            }
            // Refuses a new frame until TryPopResult has collected the previous one.
            if (boxEstimatorRunTask != null)
            {
                return false;
            }

            var gpuImage = SharedGpuResources.WrapTextureD3D11((Texture2D)inputTexture);
            if (boxEstimatorInputImage == null)
            {
                boxEstimatorInputImage = CreateGpuImage();
            }

            // The wrapped texture is mapped only for the copy into the detector's own image, so it
            // is unmapped again before the detector runs.
            gpuImage.MapResource(CudaStream);
            try
            {
                Image.Transfer(gpuImage, boxEstimatorInputImage, 1f, CudaStream);
            }
            finally
            {
                gpuImage.UnmapResource(CudaStream);
            }

            CreateBoxEstimatorIfNeeded();
            boxEstimatorRunTask = Task.Run(boxEstimator.Run);
            return true;
        }

        private void CreateBoxEstimatorIfNeeded()
        {
            if (boxEstimator == null)
            {
                boxEstimator = CreateFeature(CudaStream);
                boxEstimator.Load();
                boxEstimator.InputImage = boxEstimatorInputImage;
            }
        }

        public override bool TryPopResult(out BoxOutput output, int timeoutMs = -1)
        {            
            if (boxEstimator == null || boxEstimatorRunTask == null)
            {
                output = null;
                return false;
            }
            bool completed;
            try
            {
                // A timeout of -1 waits without limit; a failed run surfaces as AggregateException
                // and counts as finished, so its error is rethrown below.
                completed = boxEstimatorRunTask.Wait(timeoutMs);
            }
            catch (AggregateException)
            {
                completed = true;
            }
            if (!completed)
            {
                output = null;
                return false;
            }

            var exception = boxEstimatorRunTask.Exception;
            // Cleared before rethrowing so a failed run does not block later enqueues.
            boxEstimatorRunTask = null;
            if (exception != null)
            {
                throw exception;
            }

            output = GetOutput(boxEstimator);
            // The junk result is still returned; dropping the detector makes the next TryEnqueue
            // create and load a fresh one, while the input image is kept.
            if (Options.AutoResetAfterJunkOutput && DetectJunkOutput(output))
            {
                boxEstimator?.Dispose();
                boxEstimator = null;
            }

            return true;
        }
    }
}
