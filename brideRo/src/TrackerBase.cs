/*
 * Base for the trackers. It holds the camera parameter array, exposes the CUDA stream from
 * SharedGpuResources to every tracker, allocates GPU images sized from the cameras, and converts
 * boxes between SharpDX, NvAR and BoundingBox.
 */
using System;
using System.Linq;
using NvARdotNet;
using SharpDX;

namespace brideRo
{
    /// <summary>
    /// Abstract base class of the trackers.
    /// </summary>
    public abstract class TrackerBase : IDisposable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parametersOfCameras">Parameters of the cameras.</param>
        protected TrackerBase(CameraParameters[] parametersOfCameras)
        {
            // The array reference is kept, not copied.
            ParametersOfCameras = parametersOfCameras;
        }

        public static Version RuntimeVersion => Sdk.Version;

        public CameraParameters[] ParametersOfCameras { get; }

        protected static CudaStream CudaStream => SharedGpuResources.CudaStream;

        public abstract void Dispose();

        protected Image CreateGpuImage()
        {
            // Single() requires every camera to share one width and one height. Cameras of 1280
            // and 1920 width, or an empty array, throw InvalidOperationException.
            var width = ParametersOfCameras.Select((cp) => cp.Width).Distinct().Single();
            var height = ParametersOfCameras.Select((cp) => cp.Height).Distinct().Single();

            // One interleaved BGR8 image of 8-bit components in GPU memory.
            return new Image(width, height, ImagePixelFormat.BGR8, ImageComponentType.UINT8, ImageLayout.Interleaved, ImageMemorySpace.GPU, 1);
        }

        protected static BoundingBox? ToBoundingBox(Rect? bbox)
        {
            if (!bbox.HasValue)
            {
                return null;
            }

            return new BoundingBox { X = bbox.Value.X, Y = bbox.Value.Y, Width = bbox.Value.Width, Height = bbox.Value.Height };
        }

        protected static BoundingBox ToBoundingBox(Rect bbox)
        {
            return new BoundingBox { X = bbox.X, Y = bbox.Y, Width = bbox.Width, Height = bbox.Height };
        }

        protected static Rect ToNvAR(RectangleF rect)
        {
            // The rectangle's Left and Top become X and Y.
            return new Rect { X = rect.Left, Y = rect.Top, Width = rect.Width, Height = rect.Height };
        }

        protected static Rect? ToNvAR(RectangleF? rect)
        {
            if (rect.HasValue)
            {
                return ToNvAR(rect.Value);
            }

            return null;
        }
    }
}
