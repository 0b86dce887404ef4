// Stand-in for the GPU body-tracking SDK wrapper (NvARdotNet): images live in managed memory, no GPU memory or D3D interop.
using System;
using System.Runtime.InteropServices;

namespace NvARdotNet
{
    public enum ImagePixelFormat
    {
        RGB8,
        BGR8,
        RGBA8,
        BGRA8,
    }

    public enum ImageComponentType
    {
        UINT8,
    }

    public enum ImageLayout
    {
        Interleaved,
    }

    public enum ImageMemorySpace
    {
        CPU,
        GPU,
    }

    /// <summary>
    /// A view over an image's pixel bytes.
    /// </summary>
    public struct PixelsData
    {
        public PixelsData(IntPtr unsafePointer, int count)
        {
            UnsafePointer = unsafePointer;
            Count = count;
        }

        public IntPtr UnsafePointer { get; }

        /// <summary>Size in bytes.</summary>
        public int Count { get; }
    }

    /// <summary>
    /// An image; the stand-in keeps its pixels in a pinned managed buffer whatever memory space is asked for.
    /// </summary>
    public sealed class Image : IDisposable
    {
        private byte[] pixels;
        private GCHandle handle;

        public Image(int width, int height, ImagePixelFormat pixelFormat, ImageComponentType componentType,
            ImageLayout layout = ImageLayout.Interleaved, ImageMemorySpace memorySpace = ImageMemorySpace.CPU, int alignment = 0)
        {
            PixelFormat = pixelFormat;
            ComponentType = componentType;

            pixels = new byte[width * height * ChannelCount(pixelFormat)];
            handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        }

        public ImagePixelFormat PixelFormat { get; }
        public ImageComponentType ComponentType { get; }

        public PixelsData PixelsData
        {
            get
            {
                if (pixels == null)
                {
                    throw new ObjectDisposedException(nameof(Image));
                }

                return new PixelsData(handle.AddrOfPinnedObject(), pixels.Length);
            }
        }

        /// <summary>
        /// Maps a wrapped graphics resource for the SDK; the stand-in has nothing to map.
        /// </summary>
        public void MapResource(CudaStream cudaStream)
        {
        }

        public void UnmapResource(CudaStream cudaStream)
        {
        }

        /// <summary>
        /// Copies the source into the destination; the stand-in copies the bytes when both have the same format, and
        /// otherwise leaves the destination as it is (no conversion without a GPU).
        /// </summary>
        public static void Transfer(Image src, Image dst, float scale = 1f, CudaStream cudaStream = null, Image buffer = null)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (dst == null)
            {
                throw new ArgumentNullException(nameof(dst));
            }

            if (src.PixelFormat == dst.PixelFormat && src.ComponentType == dst.ComponentType)
            {
                Array.Copy(src.pixels, dst.pixels, Math.Min(src.pixels.Length, dst.pixels.Length));
            }
        }

        public void Dispose()
        {
            if (pixels != null)
            {
                handle.Free();
                pixels = null;
            }
        }

        private static int ChannelCount(ImagePixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case ImagePixelFormat.RGB8:
                case ImagePixelFormat.BGR8:
                    return 3;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Direct3D interop.
        /// </summary>
        public static class D3D
        {
            // DXGI_FORMAT values of the formats the SDK reads.
            private const int DXGI_FORMAT_R8G8B8A8_UNORM = 28;
            private const int DXGI_FORMAT_R8G8B8A8_UNORM_SRGB = 29;
            private const int DXGI_FORMAT_B8G8R8A8_UNORM = 87;
            private const int DXGI_FORMAT_B8G8R8A8_UNORM_SRGB = 91;

            public static void FromDxgiFormat(int dxgiFormat, out ImagePixelFormat pixelFormat, out ImageComponentType componentType, out ImageLayout layout)
            {
                layout = ImageLayout.Interleaved;
                componentType = ImageComponentType.UINT8;

                switch (dxgiFormat)
                {
                    case DXGI_FORMAT_R8G8B8A8_UNORM:
                    case DXGI_FORMAT_R8G8B8A8_UNORM_SRGB:
                        pixelFormat = ImagePixelFormat.RGBA8;
                        break;
                    case DXGI_FORMAT_B8G8R8A8_UNORM:
                    case DXGI_FORMAT_B8G8R8A8_UNORM_SRGB:
                        pixelFormat = ImagePixelFormat.BGRA8;
                        break;
                    default:
                        throw new NotSupportedException("DXGI format " + dxgiFormat);
                }
            }

            /// <summary>
            /// Wraps a Direct3D 11 texture; the stand-in cannot read GPU textures and returns an empty 1x1 image.
            /// </summary>
            public static Image TextureAsImage(IntPtr d3d11Texture)
            {
                return new Image(1, 1, ImagePixelFormat.BGRA8, ImageComponentType.UINT8, ImageLayout.Interleaved, ImageMemorySpace.GPU);
            }
        }
    }
}
