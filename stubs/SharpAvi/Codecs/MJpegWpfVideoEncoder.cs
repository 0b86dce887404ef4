// Stand-in for the SharpAvi library (not served by the registry): Motion JPEG frames through the WPF JPEG encoder.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SharpAvi.Codecs
{
    public class MJpegWpfVideoEncoder : IVideoEncoder
    {
        private readonly int width;
        private readonly int height;
        private readonly int quality;

        public MJpegWpfVideoEncoder(int width, int height, int quality)
        {
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
            if (quality < 1 || quality > 100) throw new ArgumentOutOfRangeException(nameof(quality));
            this.width = width;
            this.height = height;
            this.quality = quality;
        }

        public FourCC Codec => CodecIds.MotionJpeg;

        public BitsPerPixel BitsPerPixel => BitsPerPixel.Bpp24;

        // A JPEG frame is far smaller than the raw one; the raw size bounds it.
        public int MaxEncodedSize => Math.Max(width * height * 4, 1024);

        public int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame)
        {
            var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, source, width * 4);
            var encoder = new JpegBitmapEncoder { QualityLevel = quality };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream(destination, destOffset, destination.Length - destOffset))
            {
                encoder.Save(stream);
                isKeyFrame = true;
                return (int)stream.Position;
            }
        }
    }
}
