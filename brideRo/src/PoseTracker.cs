/*
 * Runs pose estimation on its own background thread. TryEnqueue copies a frame, from a texture or
 * from raw bytes, into a new image and queues it with its camera index and optional box.
 * BackgroundLoop dequeues each frame, transfers it to a GPU image, runs the estimator and queues
 * the result. TryPopResult takes results off that queue and can wait for one. inSignal and
 * outSignal hand work between the threads, and stopSignal ends both the loop and any waits. An
 * exception on the worker is stored and rethrown by the next TryEnqueue, or by TryPopResult once
 * no result is left to return.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using NvARdotNet;
using cytaRia.Imaging;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Feature = NvARdotNet.Feature;
using Image = NvARdotNet.Image;

namespace brideRo
{
    /// <summary>
    /// Multiple images, but the same result set.
    /// </summary>
    public class PoseTracker : PoseTrackerBase
    {
        /// <summary>
        /// Default limit on how many input frames may wait for processing.
        /// </summary>
        public const int DEFAULT_MAX_QUEUE_SIZE = 5;

        /// <summary>
        /// Will receive possible exceptions from the processing thread.
        /// </summary>
        private volatile Exception lastException;

        /// <summary>
        /// Started in the constructor and joined in Dispose.
        /// </summary>
        private readonly Thread processingThread;

        /// <summary>
        /// Each queued image stays owned by the queue until the worker disposes it after processing
        /// it, or Dispose frees it.
        /// </summary>
        private readonly ConcurrentQueue<(Image image, int cameraIndex, RectangleF? boundingBox)> inQueue = new ConcurrentQueue<(Image, int, RectangleF?)>();
        /// <summary>
        /// Results waiting for TryPopResult; this queue has no size limit.
        /// </summary>
        private readonly ConcurrentQueue<PoseOutput> outQueue = new ConcurrentQueue<PoseOutput>();

        /// <summary>
        /// Set after every enqueue. The worker resets it before checking the queue, so an enqueue
        /// that lands between that check and the wait still wakes it.
        /// </summary>
        private readonly ManualResetEvent inSignal = new ManualResetEvent(false);
        private readonly ManualResetEvent outSignal = new ManualResetEvent(false);
        private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);

        /// <summary>
        /// Reused across texture TryEnqueue calls and reallocated only when the byte length
        /// changes.
        /// </summary>
        private byte[] pixelData;

        public PoseTracker(PoseTrackingOptions options, CameraParameters[] parametersOfCameras, int maxQueueSize = DEFAULT_MAX_QUEUE_SIZE)
        : base(options, parametersOfCameras)
        {
            MaxQueueSize = maxQueueSize;

            // As a background thread, it does not keep the process alive.
            processingThread = new Thread(BackgroundLoop) { Name = "Pose tracker background loop", IsBackground = true };
            processingThread.Start();
        }

        public int MaxQueueSize { get; }
        public int CurrentQueueSize => inQueue.Count;

        #region implementation of IDisposable

        public override void Dispose()
        {
            // The stop signal is set first so the worker leaves its loop; the join then has to
            // finish before the events it waits on are disposed.
            stopSignal.Set();

            if (processingThread.IsAlive)
            {
                processingThread.Join();
            }

            inSignal.Dispose();
            outSignal.Dispose();
            stopSignal.Dispose();

            // Free the rest of input images
            while (inQueue.TryDequeue(out var v))
            {
                // These frames were never processed.
                v.image.Dispose();
            }
        }

        #endregion

        /// <inheritdoc />
        public override bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex, RectangleF? boundingBox = null)
        {
            if (lastException != null)
            {
                throw lastException;
            }

            // A full queue is reported by returning false, not by blocking.
            if (inQueue.Count >= MaxQueueSize)
            {
                return false;
            }

            // Width times height times bytes per pixel; a 1920×1080 texture with a 4-byte format
            // gives 8,294,400 bytes.
            var length = (inputTexture.Width * inputTexture.Height) * inputTexture.Format.SizeInBytes;

            if (pixelData == null || pixelData.Length != length)
            {
                pixelData = new byte[length];
            }

            inputTexture.GetData(pixelData);

            // Derives the NvAR pixel format, component type and layout from the texture's DXGI
            // format.
            Image.D3D.FromDxgiFormat((int)inputTexture.Format.Value, out var pf, out var ct, out var l);
            // The image is sized from the camera parameters, not from the texture.
            var image = new Image(ParametersOfCameras[cameraIndex].Width, ParametersOfCameras[cameraIndex].Height, pf, ct, l);
            var npv = image.PixelsData;
            // Math.Min keeps the copy inside the image buffer when the source is larger; when the
            // source is smaller, the rest of the image is left as allocated.
            Marshal.Copy(pixelData, 0, npv.UnsafePointer, Math.Min(pixelData.Length, npv.Count));

            inQueue.Enqueue((image, cameraIndex, boundingBox));

            inSignal.Set();

            return true;
        }

        public bool TryEnqueue(byte[] pixelData, BitmapFormat pixelFormat, int cameraIndex, RectangleF? boundingBox = null)
        {
            if (lastException != null)
            {
                throw lastException;
            }

            if (inQueue.Count >= MaxQueueSize)
            {
                return false;
            }

            // Raw bytes are taken as 8-bit components in the format given by ToNvar.
            var image = new Image(ParametersOfCameras[cameraIndex].Width, ParametersOfCameras[cameraIndex].Height, ToNvar(pixelFormat), ImageComponentType.UINT8);
            var npv = image.PixelsData;
            Marshal.Copy(pixelData, 0, npv.UnsafePointer, Math.Min(pixelData.Length, npv.Count));

            inQueue.Enqueue((image, cameraIndex, boundingBox));

            inSignal.Set();

            return true;
        }

        /// <summary>
        /// Supports only these three formats; any other throws NotSupportedException.
        /// </summary>
        private static ImagePixelFormat ToNvar(BitmapFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case BitmapFormat.Rgb24: return ImagePixelFormat.RGB8;
                case BitmapFormat.Bgr24: return ImagePixelFormat.BGR8;
                case BitmapFormat.Bgr32: return ImagePixelFormat.BGRA8;
                default: throw new NotSupportedException();
            }
        }

        public override bool TryPopResult(out PoseOutput output, int timeoutMs = -1)
        {
            // Reset before the check, so a result that arrives after the check sets it again and
            // the wait below returns.
            outSignal.Reset();

            if (outQueue.TryDequeue(out output))
            {
                return true;
            }

            // The stored exception is checked only when the queue is empty, so results produced
            // before a failure are still delivered.
            if (lastException != null)
            {
                throw lastException;
            }

            // A timeout of zero makes this a non-blocking poll.
            if (timeoutMs == 0)
            {
                return false;
            }

            var waitHandles = new[] { (WaitHandle)outSignal, stopSignal };
            // Index 1 is stopSignal, so a stopped tracker returns false. After a timeout the code
            // falls through to one more dequeue attempt.
            if (WaitHandle.WaitAny(waitHandles, timeoutMs) == 1)
            {
                return false;
            }

            if (outQueue.TryDequeue(out output))
            {
                return true;
            }

            if (lastException != null)
            {
                throw lastException;
            }

            return false;
        }

        #region private methods

        private void BackgroundLoop()
        {
            // Order matters: index 1 is the stop signal.
            var waitHandles = new[] { (WaitHandle)inSignal, stopSignal };

            Feature.SingleBodyPoseEstimation poseEstimator = null;

            try
            {
                // Both GPU images are created once and reused for every frame; the second is
                // scratch space for Image.Transfer.
                using (var poseEstimatorInputImage = CreateGpuImage())
                using (var imageTransferTempImage = CreateGpuImage())
                {
                    while (true)
                    {
                        inSignal.Reset();

                        if (inQueue.TryDequeue(out var input))
                        {
                            using (input.image)
                            {
                                // An estimator that was given a box is replaced when a frame
                                // arrives without one.
                                if (input.boundingBox == null && poseEstimator?.InputBoundingBox != null)
                                {
                                    poseEstimator?.Dispose();
                                    poseEstimator = null;
                                }


                                if (poseEstimator == null)
                                {
                                    // Created lazily, loaded and bound to the shared input image,
                                    // also after a reset.
                                    poseEstimator = CreateFeature(CudaStream);
                                    poseEstimator.Load();
                                    poseEstimator.InputImage = poseEstimatorInputImage;
                                }

                                // Focal length and box are set per frame from that frame's camera
                                // and request.
                                poseEstimator.InputFocalLength = ParametersOfCameras[input.cameraIndex].FocalLength;
                                poseEstimator.InputBoundingBox = ToNvAR(input.boundingBox);

                                Image.Transfer(input.image, poseEstimator.InputImage, cudaStream: CudaStream, buffer: imageTransferTempImage);

                                poseEstimator.Run();
                                var pose = GetOutput(poseEstimator);

                                // A junk result is still queued, but the estimator is dropped so
                                // the next frame gets a fresh one.
                                if (Options.AutoResetAfterJunkOutput && DetectJunkOutput(pose))
                                {
                                    poseEstimator?.Dispose();
                                    poseEstimator = null;
                                }

                                outQueue.Enqueue(pose);
                                outSignal.Set();
                            }

                            // Keeps draining the queue without waiting while frames remain.
                            continue;
                        }

                        if (WaitHandle.WaitAny(waitHandles) == 1)
                        {
                            break;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ThreadAbortException passes through untouched instead of being stored.
                throw;
            }
            catch (Exception e)
            {
                // Stored for the next TryEnqueue or TryPopResult to rethrow; the loop has ended at this point.
                lastException = e;
                // Wakes a waiting TryPopResult so it sees the stored exception.
                outSignal.Set();
            }
            finally
            {
                // Frees the estimator on every exit path.
                poseEstimator?.Dispose();
            }
        }

        #endregion
    }
}
