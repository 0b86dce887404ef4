// Stand-in for the SharpDX Toolkit renderer: an image in managed memory; it neither decodes nor encodes image files.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SharpDX.Toolkit.Graphics
{
    public enum ImageFileType
    {
        Dds,
        Png,
        Gif,
        Jpg,
        Bmp,
        Tiff,
        Wmp,
        Tga,
    }

    public sealed class Image : IDisposable
    {
        private readonly byte[] pixels;
        private GCHandle handle;

        private Image(TextureDescription description)
        {
            Description = description;
            pixels = new byte[description.Width * description.Height * description.Format.SizeInBytes];
            handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        }

        public TextureDescription Description { get; }

        public object Tag { get; set; }

        internal byte[] Pixels => pixels;

        public static Image New2D(int width, int height, MipMapCount mipMapCount, PixelFormat format, int arraySize = 1)
        {
            return new Image(Texture.Describe(width, height, 1, mipMapCount, format, TextureFlags.ShaderResource, arraySize, SharpDX.Direct3D11.ResourceUsage.Default));
        }

        public static Image Load(string fileName)
        {
            throw new NotSupportedException("The stand-in decodes no image file: " + fileName);
        }

        public void Save(Stream imageStream, ImageFileType fileType)
        {
            throw new NotSupportedException("The stand-in encodes no " + fileType + " image.");
        }

        public PixelBuffer GetPixelBuffer(int arrayOrZSliceIndex, int mipmap)
        {
            return new PixelBuffer(this);
        }

        public void Dispose()
        {
            if (handle.IsAllocated)
            {
                handle.Free();
            }
        }

        public sealed class PixelBuffer
        {
            private readonly Image image;

            internal PixelBuffer(Image image)
            {
                this.image = image;
            }

            public IntPtr DataPointer => image.handle.AddrOfPinnedObject();

            public void SetPixels<T>(T[] sourcePixels, int yOffset = 0) where T : struct
            {
                var rowSize = image.Description.Width * image.Description.Format.SizeInBytes;
                ByteCopy.FromArray(sourcePixels, 0, image.pixels, yOffset * rowSize, sourcePixels.Length * Utilities.SizeOf<T>());
            }
        }
    }
}
