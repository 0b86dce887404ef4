// Stand-in for the SharpDX Toolkit renderer: an image in managed memory; 32-bit images are read and written through
// System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public enum ImageFileType
    {
        Jpg,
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
            using (var bitmap = new Bitmap(fileName))
            {
                var image = New2D(bitmap.Width, bitmap.Height, 1, PixelFormat.B8G8R8A8.UNorm);
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    CopyRows(data.Scan0, data.Stride, image.handle.AddrOfPinnedObject(), bitmap.Width * 4, bitmap.Height);
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }

                return image;
            }
        }

        /// <summary>
        /// Writes a 32-bit BGRA or BGRX image as a bitmap, PNG or JPEG file.
        /// </summary>
        public void Save(Stream imageStream, ImageFileType fileType)
        {
            var format = (Format)Description.Format;
            if (format != Format.B8G8R8A8_UNorm && format != Format.B8G8R8X8_UNorm)
            {
                throw new NotSupportedException("Saving " + format + " images");
            }

            var width = Description.Width;
            var height = Description.Height;
            using (var bitmap = new Bitmap(width, height, format == Format.B8G8R8A8_UNorm ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                try
                {
                    CopyRows(handle.AddrOfPinnedObject(), width * 4, data.Scan0, data.Stride, height);
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }

                bitmap.Save(imageStream, ToImageFormat(fileType));
            }
        }

        private static void CopyRows(IntPtr source, int sourceStride, IntPtr destination, int destinationStride, int rows)
        {
            var row = new byte[Math.Min(sourceStride, destinationStride)];
            for (var y = 0; y < rows; y++)
            {
                Marshal.Copy(source + y * sourceStride, row, 0, row.Length);
                Marshal.Copy(row, 0, destination + y * destinationStride, row.Length);
            }
        }

        private static ImageFormat ToImageFormat(ImageFileType fileType)
        {
            switch (fileType)
            {
                case ImageFileType.Jpg: return ImageFormat.Jpeg;
                default: throw new NotSupportedException("Saving " + fileType + " files");
            }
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
