using System;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibJpeg.Classic;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color
{
    /// <summary>
    /// Hands JPEG compression on to the BitMiracle.LibJpeg.NET package (a port of libjpeg). Gray8
    /// images become grayscale JPEG; Rgb24, Bgr24 and Bgr32 images become colour JPEG.
    /// </summary>
    public sealed class JpegCompressor : IJpegCompressor
    {
        private IntPtr buffer = IntPtr.Zero;
        private BitmapInfo bufferInfo;

        ~JpegCompressor()
        {
            if (buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// The JPEG data is written at the start of outBuffer; a too small buffer throws
        /// NotSupportedException.
        /// </summary>
        public int Compress(byte[] image, int length, BitmapInfo info, int quality, byte[] outBuffer)
        {
            var compressor = new jpeg_compress_struct(new jpeg_error_mgr());
            using (var output = new MemoryStream(outBuffer))
            {
                bool isGray = info.Format == BitmapFormat.Gray8;
                bool isRgb = info.Format == BitmapFormat.Rgb24;
                int bytesPerPixel = info.Format.BytesPerPixel();
                compressor.jpeg_stdio_dest(output);
                compressor.Image_width = info.Width;
                compressor.Image_height = info.Height;
                compressor.Input_components = isGray ? 1 : 3;
                compressor.In_color_space = isGray ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
                compressor.jpeg_set_defaults();
                compressor.jpeg_set_quality(quality, true);
                compressor.jpeg_start_compress(true);

                var row = new[] { new byte[info.Width * compressor.Input_components] };
                for (int y = 0; y < info.Height; y++)
                {
                    int src = y * info.Stride;
                    if (isGray)
                        Buffer.BlockCopy(image, src, row[0], 0, info.Width);
                    else
                        // Bgr24 and Bgr32 keep blue first, so their bytes are swapped into RGB.
                        for (int x = 0, dst = 0; x < info.Width; x++, src += bytesPerPixel, dst += 3)
                        {
                            row[0][dst] = image[isRgb ? src : src + 2];
                            row[0][dst + 1] = image[src + 1];
                            row[0][dst + 2] = image[isRgb ? src + 2 : src];
                        }
                    compressor.jpeg_write_scanlines(row, 1);
                }
                compressor.jpeg_finish_compress();
                return (int)output.Position;
            }
        }

        /// <summary>
        /// The buffer is unmanaged memory kept by this compressor and reused while it is large
        /// enough.
        /// </summary>
        public IntPtr GetBufferForCompression(BitmapInfo info)
        {
            if (buffer == IntPtr.Zero || bufferInfo.ImageSizeInBytes < info.ImageSizeInBytes)
                buffer = buffer == IntPtr.Zero
                    ? Marshal.AllocHGlobal(info.ImageSizeInBytes)
                    : Marshal.ReAllocHGlobal(buffer, (IntPtr)info.ImageSizeInBytes);
            bufferInfo = info;
            return buffer;
        }

        public int CompressBuffer(int quality, byte[] outBuffer)
        {
            var image = new byte[bufferInfo.ImageSizeInBytes];
            Marshal.Copy(buffer, image, 0, image.Length);
            return Compress(image, image.Length, bufferInfo, quality, outBuffer);
        }
    }

    /// <summary> Creates a new JpegCompressor for each caller. </summary>
    public sealed class JpegCompressorFactory : IJpegCompressorFactory
    {
        public IJpegCompressor Create()
        {
            return new JpegCompressor();
        }
    }
}
