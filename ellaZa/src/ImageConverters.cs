using System;

namespace cytaRia.Imaging
{
    /// <summary>
    /// Pixel layout conversions of tightly packed images: Bayer mosaics, their tiled form, YUV and
    /// RGB/BGR into BGR images of 3 or 4 bytes per pixel (the fourth byte is set to 0xFF).
    /// </summary>
    public static class ImageConverters
    {
        /// <summary>
        /// Regroups a Bayer mosaic into a tile of the same size: the four 2x2 cell positions become
        /// four quadrants (even row/even column top left, even/odd top right, odd/even bottom left,
        /// odd/odd bottom right), each a smooth half-size image.
        /// </summary>
        public static void BayerToTile(byte[] bayer, int width, int height, byte[] tile)
        {
            int halfWidth = width / 2, halfHeight = height / 2;
            for (int y = 0; y < halfHeight * 2; y++)
            {
                int tileRow = (y & 1) * halfHeight + (y >> 1);
                for (int x = 0; x < halfWidth * 2; x++)
                    tile[tileRow * width + (x & 1) * halfWidth + (x >> 1)] = bayer[y * width + x];
            }
        }

        /// <summary> Reverses BayerToTile. </summary>
        public static void BayerFromTile(byte[] tile, int width, int height, byte[] bayer)
        {
            int halfWidth = width / 2, halfHeight = height / 2;
            for (int y = 0; y < halfHeight * 2; y++)
            {
                int tileRow = (y & 1) * halfHeight + (y >> 1);
                for (int x = 0; x < halfWidth * 2; x++)
                    bayer[y * width + x] = tile[tileRow * width + (x & 1) * halfWidth + (x >> 1)];
            }
        }

        public static void BgrToBgr(byte[] src, int srcBytesPerPixel, int pixelCount, byte[] dst, int dstBytesPerPixel)
        {
            for (int i = 0, s = 0, d = 0; i < pixelCount; i++, s += srcBytesPerPixel, d += dstBytesPerPixel)
                SetPixel(dst, d, dstBytesPerPixel, src[s], src[s + 1], src[s + 2]);
        }

        public static void RgbToBgr(byte[] src, int srcBytesPerPixel, int pixelCount, byte[] dst, int dstBytesPerPixel)
        {
            for (int i = 0, s = 0, d = 0; i < pixelCount; i++, s += srcBytesPerPixel, d += dstBytesPerPixel)
                SetPixel(dst, d, dstBytesPerPixel, src[s + 2], src[s + 1], src[s]);
        }

        /// <summary> Demosaics an RGGB mosaic (red at even row, even column). </summary>
        public static void BayerRggbToBgr(byte[] bayer, int width, int height, byte[] dst, int dstBytesPerPixel)
        {
            BayerToBgr(bayer, width, height, dst, dstBytesPerPixel, 0, 0);
        }

        /// <summary> Demosaics a GRBG mosaic (red at even row, odd column). </summary>
        public static void BayerGrbgToBgr(byte[] bayer, int width, int height, byte[] dst, int dstBytesPerPixel)
        {
            BayerToBgr(bayer, width, height, dst, dstBytesPerPixel, 0, 1);
        }

        /// <summary> YUYV (4:2:2, Y0 U Y1 V for each pair of pixels) to BGR. </summary>
        public static void YuyvToBgr(byte[] src, int width, int height, byte[] dst, int dstBytesPerPixel)
        {
            int pixelCount = width * height;
            for (int i = 0, s = 0, d = 0; i + 1 < pixelCount; i += 2, s += 4, d += 2 * dstBytesPerPixel)
            {
                YuvToBgr(src[s], src[s + 1], src[s + 3], dst, d, dstBytesPerPixel);
                YuvToBgr(src[s + 2], src[s + 1], src[s + 3], dst, d + dstBytesPerPixel, dstBytesPerPixel);
            }
        }

        /// <summary> I420 (Y plane, then U and V planes of a quarter size each) to BGR. </summary>
        public static void I420ToBgr(byte[] src, int width, int height, byte[] dst, int dstBytesPerPixel)
        {
            int yPlaneSize = width * height;
            int uvWidth = width / 2;
            int uPlane = yPlaneSize, vPlane = yPlaneSize + yPlaneSize / 4;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int uv = (y / 2) * uvWidth + x / 2;
                    YuvToBgr(src[y * width + x], src[uPlane + uv], src[vPlane + uv], dst, (y * width + x) * dstBytesPerPixel, dstBytesPerPixel);
                }
            }
        }

        /// <summary>
        /// Bilinear demosaic: each pixel keeps its own sample and takes the other two colours as
        /// the mean of its 3x3 neighbours of that colour (clamped at the borders).
        /// </summary>
        private static void BayerToBgr(byte[] bayer, int width, int height, byte[] dst, int dstBytesPerPixel, int redRow, int redColumn)
        {
            var sums = new int[3];
            var counts = new int[3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Array.Clear(sums, 0, 3);
                    Array.Clear(counts, 0, 3);
                    for (int yy = Math.Max(0, y - 1); yy <= Math.Min(height - 1, y + 1); yy++)
                    {
                        for (int xx = Math.Max(0, x - 1); xx <= Math.Min(width - 1, x + 1); xx++)
                        {
                            int color = BayerColorAt(yy, xx, redRow, redColumn);
                            sums[color] += bayer[yy * width + xx];
                            counts[color]++;
                        }
                    }
                    int own = BayerColorAt(y, x, redRow, redColumn);
                    sums[own] = bayer[y * width + x];
                    counts[own] = 1;
                    SetPixel(dst, (y * width + x) * dstBytesPerPixel, dstBytesPerPixel,
                        Mean(sums[2], counts[2]), Mean(sums[1], counts[1]), Mean(sums[0], counts[0]));
                }
            }
        }

        /// <returns>0 for red, 1 for green, 2 for blue.</returns>
        private static int BayerColorAt(int y, int x, int redRow, int redColumn)
        {
            bool redRowParity = (y & 1) == redRow, redColumnParity = (x & 1) == redColumn;
            if (redRowParity && redColumnParity)
                return 0;
            if (!redRowParity && !redColumnParity)
                return 2;
            return 1;
        }

        private static byte Mean(int sum, int count)
        {
            return count == 0 ? (byte)0 : (byte)(sum / count);
        }

        /// <summary> ITU-R BT.601 full-range YUV to BGR. </summary>
        private static void YuvToBgr(byte y, byte u, byte v, byte[] dst, int offset, int dstBytesPerPixel)
        {
            double cb = u - 128, cr = v - 128;
            SetPixel(dst, offset, dstBytesPerPixel,
                Clamp(y + 1.772 * cb),
                Clamp(y - 0.344136 * cb - 0.714136 * cr),
                Clamp(y + 1.402 * cr));
        }

        private static byte Clamp(double value)
        {
            return value <= 0 ? (byte)0 : value >= 255 ? (byte)255 : (byte)Math.Round(value);
        }

        private static void SetPixel(byte[] dst, int offset, int dstBytesPerPixel, byte b, byte g, byte r)
        {
            dst[offset] = b;
            dst[offset + 1] = g;
            dst[offset + 2] = r;
            if (dstBytesPerPixel > 3)
                dst[offset + 3] = 0xFF;
        }
    }
}
