/*
 * Decodes a JPEG held in a byte range into a caller's buffer, writing tightly packed rows in the
 * requested format one scanline at a time. The factory fixes the output format for each instance.
 * Each Decompress call builds its own libjpeg state, so nothing is carried between calls.
 */
using System.IO;
using BitMiracle.LibJpeg.Classic;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color
{
    /// <summary>
    /// Hands JPEG decompression on to the BitMiracle.LibJpeg.NET package (a port of libjpeg) and
    /// writes the pixels in the output format: Gray8, Rgb24, Bgr24 or Bgr32 (fourth byte 0xFF).
    /// </summary>
    public sealed class JpegDecompressor : IJpegDecompressor
    {
        public JpegDecompressor(BitmapFormat outputFormat)
        {
            OutputFormat = outputFormat;
        }

        public BitmapFormat OutputFormat { get; private set; }

        public int Decompress(byte[] data, int offset, int length, byte[] outBuffer, out BitmapInfo bitmapInfo)
        {
            var decompressor = new jpeg_decompress_struct(new jpeg_error_mgr());
            // A read-only view over just the given range, so bytes outside it are never read.
            using (var input = new MemoryStream(data, offset, length, false))
            {
                bool isGray = OutputFormat == BitmapFormat.Gray8;
                bool isRgb = OutputFormat == BitmapFormat.Rgb24;
                int bytesPerPixel = OutputFormat.BytesPerPixel();
                decompressor.jpeg_stdio_src(input);
                // The header is read first so that the next line can override the colour space the
                // library chose; Rgb and Bgr outputs both request RGB and are reordered below.
                decompressor.jpeg_read_header(true);
                decompressor.Out_color_space = isGray ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
                decompressor.jpeg_start_decompress();
                bitmapInfo = new BitmapInfo
                {
                    Width = decompressor.Output_width,
                    Height = decompressor.Output_height,
                    Format = OutputFormat
                };

                // The row width comes from Output_components (1 for gray, 3 for RGB), not from the
                // output format's bytes per pixel.
                var row = new[] { new byte[bitmapInfo.Width * decompressor.Output_components] };
                while (decompressor.Output_scanline < bitmapInfo.Height)
                {
                    // The offset is taken before reading, because jpeg_read_scanlines advances
                    // Output_scanline; row 2 of a 640-wide Bgr32 image starts at 2*2560 = 5120.
                    int dst = decompressor.Output_scanline * bitmapInfo.Stride;
                    decompressor.jpeg_read_scanlines(row, 1);
                    if (isGray)
                    {
                        System.Buffer.BlockCopy(row[0], 0, outBuffer, dst, bitmapInfo.Width);
                        continue;
                    }
                    for (int x = 0, src = 0; x < bitmapInfo.Width; x++, src += 3, dst += bytesPerPixel)
                    {
                        // Rgb24 copies R, G, B in order; the Bgr formats swap the first and third
                        // samples so blue comes first.
                        outBuffer[dst] = row[0][isRgb ? src : src + 2];
                        outBuffer[dst + 1] = row[0][src + 1];
                        outBuffer[dst + 2] = row[0][isRgb ? src + 2 : src];
                        if (bytesPerPixel > 3)
                            outBuffer[dst + 3] = 0xFF;
                    }
                }
                decompressor.jpeg_finish_decompress();
                // Returns the packed output size, for example 921600 for 640x480 Rgb24; outBuffer
                // must hold this many bytes or the writes above throw IndexOutOfRangeException.
                return bitmapInfo.ImageSizeInBytes;
            }
        }
    }

    /// <summary> Creates a JpegDecompressor for the requested output format. </summary>
    public sealed class JpegDecompressorFactory : IJpegDecompressorFactory
    {
        public IJpegDecompressor Create(BitmapFormat bitmapFormat)
        {
            return new JpegDecompressor(bitmapFormat);
        }
    }
}
