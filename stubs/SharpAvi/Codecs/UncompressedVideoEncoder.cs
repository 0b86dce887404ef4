// Stand-in for the SharpAvi library (not served by the registry): writes frames as uncompressed 24-bit DIBs.
using System;

namespace SharpAvi.Codecs
{
    public class UncompressedVideoEncoder : IVideoEncoder
    {
        private readonly int width;
        private readonly int height;
        private readonly int stride;

        public UncompressedVideoEncoder(int width, int height)
        {
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
            this.width = width;
            this.height = height;
            // DIB rows are padded to a multiple of four bytes.
            stride = (width * 3 + 3) & ~3;
        }

        public FourCC Codec => CodecIds.Uncompressed;

        public BitsPerPixel BitsPerPixel => BitsPerPixel.Bpp24;

        public int MaxEncodedSize => stride * height;

        /// <summary>Drops the fourth byte of each pixel and stores the rows bottom-up, as a DIB does.</summary>
        public int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame)
        {
            for (int y = 0; y < height; y++)
            {
                int src = srcOffset + y * width * 4;
                int dst = destOffset + (height - 1 - y) * stride;
                for (int x = 0; x < width; x++, src += 4, dst += 3)
                {
                    destination[dst] = source[src];
                    destination[dst + 1] = source[src + 1];
                    destination[dst + 2] = source[src + 2];
                }
                for (int p = width * 3; p < stride; p++)
                    destination[destOffset + (height - 1 - y) * stride + p] = 0;
            }
            isKeyFrame = true;
            return MaxEncodedSize;
        }
    }
}
