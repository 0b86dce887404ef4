// Stand-in for the GPU body-tracking SDK wrapper (NvARdotNet): no runtime is loaded, nothing runs on a GPU.
using System;

namespace NvARdotNet
{
    public static class Sdk
    {
        /// <summary>
        /// Version of the loaded SDK runtime; null, since the stand-in loads none.
        /// </summary>
        public static Version Version => null;
    }

    public enum ProcessingMode
    {
        Mode0,
        Mode1,
    }

    public struct Rect
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
    }

    /// <summary>
    /// A CUDA stream handle; the stand-in holds no device stream.
    /// </summary>
    public sealed class CudaStream : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
