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
        /// Keyed by the texture object, so a texture is wrapped only once until
        /// FreeAllTextureWrappers, and a new texture at a freed one's address gets its own wrapper.
        /// </summary>
        private static readonly Dictionary<Resource, Image> wrappedTexturesMap = new Dictionary<Resource, Image>();

        public static CudaStream CudaStream => cudaStreamLazy.Value;

        public static Image WrapTextureD3D11(Resource textureD3D11)
        {
            lock (wrappedTexturesMap)
            {
                var nativePointer = textureD3D11.NativePointer;

                if (wrappedTexturesMap.TryGetValue(textureD3D11, out var cachedImage))
                {
                    return cachedImage;
                }

                var imageWrap = Image.D3D.TextureAsImage(nativePointer);
                wrappedTexturesMap.Add(textureD3D11, imageWrap);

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
