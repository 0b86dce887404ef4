using System;
using System.Collections.Generic;
using NvARdotNet;
using SharpDX.Direct3D11;
using Image = NvARdotNet.Image;

namespace brideRo
{
    /// <summary>
    /// Process-wide state: one CUDA stream and one wrapper cache shared by all trackers.
    /// </summary>
    internal static class SharedGpuResources
    {
        private static readonly Lazy<CudaStream> cudaStreamLazy = new Lazy<CudaStream>(() => new CudaStream());
        /// <summary>
        /// Keyed by native texture pointer, so a texture is wrapped only once until
        /// FreeAllTextureWrappers.
        /// </summary>
        private static readonly Dictionary<IntPtr, Image> wrappedTexturesMap = new Dictionary<IntPtr, Image>();

        public static CudaStream CudaStream => cudaStreamLazy.Value;

        public static Image WrapTextureD3D11(Resource textureD3D11)
        {
            lock (wrappedTexturesMap)
            {
                var nativePointer = textureD3D11.NativePointer;

                // A freed texture whose address is reused would get back the old wrapper.
                if (wrappedTexturesMap.TryGetValue(nativePointer, out var cachedImage))
                {
                    return cachedImage;
                }

                var imageWrap = Image.D3D.TextureAsImage(textureD3D11.NativePointer);
                wrappedTexturesMap.Add(nativePointer, imageWrap);

                return imageWrap;
            }
        }

        public static void FreeAllTextureWrappers()
        {
            lock (wrappedTexturesMap)
            {
                foreach (var image in wrappedTexturesMap.Values)
                {
                    image.Dispose();
                }

                wrappedTexturesMap.Clear();
            }
        }
    }
}
