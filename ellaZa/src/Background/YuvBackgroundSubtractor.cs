/*
 * Marks pixel groups in YUYV or I420 frames whose every sample lies within tolerance of the
 * background Mean, writing fixed marker bytes that YuvBackgroundRestorer looks for. Groups that
 * fail are copied to the destination, or left untouched when source and destination are one
 * buffer. Subtract pins source, destination and Mean, then dispatches on the sampling. Both paths
 * walk with raw pointers sized only from width and height, so all three buffers must share the
 * same layout and size. An unsupported sampling throws before anything is written.
 */
using System;
using System.Diagnostics.Contracts;
using ellaZa.Codecs.ImageLike.Color.Yuv;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    /// <summary>
    /// Marks YUV pixel groups that stay close to the background mean, using a looser tolerance on
    /// luma (15) than on chroma (10).
    /// </summary>
    public class YuvBackgroundSubtractor : IBackgroundSubtractor
    {
        /// <summary>
        /// YuvBackgroundRestorer restores a group only when all of its bytes equal these values; in
        /// I420 the Y1 marker goes to the left luma column and Y2 to the right one.
        /// </summary>
        public const byte BACKGROUND_Y1 = 0xa5;
        public const byte BACKGROUND_U = 0x2b;
        public const byte BACKGROUND_Y2 = 0xa6;
        public const byte BACKGROUND_V = 0x14;

        private readonly BackgroundData background;
        private readonly int width;
        private readonly int height;
        private readonly YuvSampling yuvSampling;

        public BackgroundData Background
        {
            get { return this.background; }
        }

        public YuvBackgroundSubtractor(
            BackgroundData background,
            int width,
            int height,
            YuvSampling yuvSampling)
        {
            this.background = background;
            this.width = width;
            this.height = height;
            this.yuvSampling = yuvSampling;
        }
        
        unsafe public void Subtract(byte[] srcData, int length, byte[] dstData)
        {
            // The same offsets are used in all three buffers, so Mean must be stored in the same
            // sampling layout as the frame.
            fixed (byte* pSrcData = srcData,
                pDstData = dstData,
                pBackground = this.Background.Mean)
            {
                switch (yuvSampling)
                {
                    case YuvSampling.Yuv422:
                        SubtractYuyv(pSrcData, pDstData, pBackground);
                        break;
                    case YuvSampling.I420:
                        SubtractI420(pSrcData, pDstData, pBackground);
                        break;
                    default:
                        throw new NotSupportedException("Not supported YUV sampling " + yuvSampling);
                }
            }
        }

        /// <summary>
        /// Each 4-byte group Y1 U Y2 V covers two pixels, and rows are contiguous, so no row skip
        /// is needed. Example: 640x480 walks 320 groups over 480 rows, 614400 bytes in all.
        /// </summary>
        unsafe void SubtractYuyv(byte* pSrcData, byte* pDstData, byte* pBackground)
        {
            // The length argument is not used; the frame size comes only from width and height.
            int h = this.height, w = this.width / 2;
            {
                byte* pLocalSrcData = pSrcData, pLocalDstData = pDstData;
                byte* pLocalBackground = pBackground;
                for (; h > 0; h--)
                {
                    for (int ww = w; ww > 0; ww--)
                    {
                        int difY1, difU, difY2, difV;

                        byte v00 = *pLocalSrcData;
                        byte v01 = *(pLocalSrcData + 1);
                        byte v02 = *(pLocalSrcData + 2);
                        byte v03 = *(pLocalSrcData + 3);

                        // The differences are taken as int, background minus source, so they can
                        // go negative instead of wrapping as bytes would; the signs are dropped
                        // just below.
                        difY1 = *(pLocalBackground) - v00;
                        difU = *(pLocalBackground + 1) - v01;
                        difY2 = *(pLocalBackground + 2) - v02;
                        difV = *(pLocalBackground + 3) - v03;

                        if (difY1 < 0) difY1 = -difY1;
                        if (difU < 0) difU = -difU;
                        if (difY2 < 0) difY2 = -difY2;
                        if (difV < 0) difV = -difV;

                        // Luma may drift by up to 15 and chroma only by 10 before the group counts
                        // as foreground.
                        if (difY1 <= 15 &&
                            difU <= 10 &&
                            difY2 <= 15 &&
                            difV <= 10)
                        {
                            *pLocalDstData = BACKGROUND_Y1;
                            *(pLocalDstData + 1) = BACKGROUND_U;
                            *(pLocalDstData + 2) = BACKGROUND_Y2;
                            *(pLocalDstData + 3) = BACKGROUND_V;
                        }
                        else
                        {
                            // When source and destination are the same array, the failing group
                            // already holds its bytes, so the copy is skipped.
                            if (pDstData != pSrcData)
                            {
                                *pLocalDstData = v00;
                                *(pLocalDstData + 1) = v01;
                                *(pLocalDstData + 2) = v02;
                                *(pLocalDstData + 3) = v03;
                            }
                        }
                        // Every pointer moves by one whole 4-byte group.
                        pLocalSrcData += 4;
                        pLocalDstData += 4;
                        pLocalBackground += 4;
                    }
                }
            }
        }

        /// <summary>
        /// Compares each 2x2 luma block together with its shared U and V samples. The block is
        /// marked only when all six are within tolerance.
        /// </summary>
        unsafe void SubtractI420(byte* pSrcData, byte* pDstData, byte* pBackground)
        {
            // These count 2x2 luma blocks, which is also the count of samples in each chroma
            // plane. Example: 640x480 gives 320 blocks per row pair and 240 row pairs.
            int w = this.width >> 1, h = this.height >> 1;

            // Example: 640x480 gives a Y plane of 307200 bytes and U and V planes of 76800 bytes
            // each, 460800 bytes per frame.
            int yPlaneSize = this.width * this.height;
            int uvPlaneSize = yPlaneSize >> 2;

            // Two Y row pointers cover the top and bottom rows of a block together, so each U and
            // V sample is checked with its own 2x2 luma block.
            byte* pSrcY0 = pSrcData;
            byte* pSrcY1 = pSrcY0 + this.width;
            byte* pSrcU = pSrcData + yPlaneSize;
            byte* pSrcV = pSrcU + uvPlaneSize;

            byte* pDstY0 = pDstData;
            byte* pDstY1 = pDstY0 + this.width;
            byte* pDstU = pDstData + yPlaneSize;
            byte* pDstV = pDstU + uvPlaneSize;

            byte* pBackgroundY0 = pBackground;
            byte* pBackgroundY1 = pBackgroundY0 + this.width;
            byte* pBackgroundU = pBackground + yPlaneSize;
            byte* pBackgroundV = pBackgroundU + uvPlaneSize;
            for (; h > 0; h--)
            {
                for (int ww = w; ww > 0; ww--)
                {
                    int difY00, difY10, difY01, difY11, difU, difV;

                    // The source pointers advance through these post-increments, like the
                    // background pointers below.
                    byte su = *pSrcU++;
                    byte sv = *pSrcV++;
                    byte sy00 = *pSrcY0++;
                    byte sy10 = *pSrcY0++;
                    byte sy01 = *pSrcY1++;
                    byte sy11 = *pSrcY1++;

                    // Background pointers advance here through post-increment, so the end of the
                    // loop body steps only the destination pointers.
                    difY00 = *pBackgroundY0++ - sy00;
                    difY10 = *pBackgroundY0++ - sy10;
                    difY01 = *pBackgroundY1++ - sy01;
                    difY11 = *pBackgroundY1++ - sy11;
                    difU = *pBackgroundU++ - su;
                    difV = *pBackgroundV++ - sv;

                    if (difY00 < 0)
                    {
                        difY00 = -difY00;
                    }
                    if (difY10 < 0)
                    {
                        difY10 = -difY10;
                    }
                    if (difY01 < 0)
                    {
                        difY01 = -difY01;
                    }
                    if (difY11 < 0)
                    {
                        difY11 = -difY11;
                    }
                    if (difU < 0)
                    {
                        difU = -difU;
                    }
                    if (difV < 0)
                    {
                        difV = -difV;
                    }

                    // One sample out of range keeps the whole block as data. Example: luma
                    // differences 3, 15, 0 and 7 pass, but a U difference of 11 fails, so the
                    // block is copied.
                    if (difY00 <= 15 &&
                        difY10 <= 15 &&
                        difY01 <= 15 &&
                        difY11 <= 15 &&
                        difU <= 10 &&
                        difV <= 10)
                    {
                        *pDstY0 = BACKGROUND_Y1;
                        *(pDstY0 + 1) = BACKGROUND_Y2;

                        *pDstY1 = BACKGROUND_Y1;
                        *(pDstY1 + 1) = BACKGROUND_Y2;

                        *pDstU = BACKGROUND_U;
                        *pDstV = BACKGROUND_V;
                    }
                    else
                    {
                        // When the destination is the source buffer, the failing block is already
                        // in place.
                        if(pDstData != pSrcData)
                        {
                            *pDstY0 = sy00;
                            *(pDstY0 + 1) = sy10;

                            *pDstY1 = sy01;
                            *(pDstY1 + 1) = sy11;

                            *pDstU = su;
                            *pDstV = sv;
                        }
                    }

                    // Only the destination pointers are stepped here, two luma bytes and one
                    // chroma byte per block.
                    pDstY0 += 2;
                    pDstY1 += 2;
                    pDstU++;
                    pDstV++;
                }

                // Skips one extra row per Y pointer, since each pass covers two rows.
                pBackgroundY0 += this.width;
                pBackgroundY1 += this.width;
                pDstY0 += this.width;
                pDstY1 += this.width;
                // The chroma pointers need no skip: each U and V row holds width / 2 samples,
                // which the inner loop has fully consumed.
                pSrcY0 += this.width;
                pSrcY1 += this.width;
            }
        }
    }
}
