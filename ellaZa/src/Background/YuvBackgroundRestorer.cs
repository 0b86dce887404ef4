/*
 * Puts background back into YUV frames wherever YuvBackgroundSubtractor's marker values appear.
 * Restore pins the three buffers and dispatches on the sampling: packed 4:2:2 goes to RestoreYuyv,
 * planar I420 goes to RestoreI420, and anything else throws. Both paths check whole sample groups
 * against the markers. They copy either the background's bytes or the source bytes into the
 * destination, skipping the copy when source and destination are the same array.
 */
using System;
using ellaZa.Codecs.ImageLike.Color.Yuv;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public class YuvBackgroundRestorer : IBackgroundRestorer
    {
        /// <summary>
        /// background.Mean must use the same sampling layout and dimensions as the frames passed to
        /// Restore.
        /// </summary>
        private readonly BackgroundData background;
        private readonly int width;
        private readonly int height;
        private readonly YuvSampling yuvSampling;

        public BackgroundData Background 
        {
            get { return this.background; }
        }

        public YuvBackgroundRestorer(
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

        unsafe public void Restore(byte[] srcData, byte[] dstData)
        {
            fixed (byte* pSrcData = srcData, pDstData = dstData, pBackground = this.Background.Mean)
            {
                switch (yuvSampling)
                {
                    case YuvSampling.Yuv422:
                        RestoreYuyv(pSrcData, pDstData, pBackground);
                        break;
                    case YuvSampling.I420:
                        RestoreI420(pSrcData, pDstData, pBackground);
                        break;
                    default:
                        throw new NotSupportedException("Not supported YUV sampling " + yuvSampling);
                }
            }
        }

        /// <summary>
        /// Packed layout: each 4-byte group holds Y1, U, Y2 and V for two horizontal pixels, so a
        /// row is width*2 bytes and rows follow without padding. A group is restored only when all
        /// four bytes equal the marker values.
        /// </summary>
        unsafe void RestoreYuyv(byte* pSrcData, byte* pDstData, byte* pBackground)
        {
            // w counts two-pixel groups per row; every row is walked because chroma is halved only
            // horizontally.
            int w = this.width / 2;
            int h = this.height;
            byte* pLocalSrcData = pSrcData, pLocalDstData = pDstData;
            byte* pLocalBackground = pBackground;
            for (; h > 0; h--)
            {
                for (int ww = w; ww > 0; ww--)
                {
                    byte y1 = *pLocalSrcData;
                    byte u = *(pLocalSrcData + 1);
                    byte y2 = *(pLocalSrcData + 2);
                    byte v = *(pLocalSrcData + 3);

                    if (y1 == YuvBackgroundSubtractor.BACKGROUND_Y1 &&
                        u == YuvBackgroundSubtractor.BACKGROUND_U &&
                        y2 == YuvBackgroundSubtractor.BACKGROUND_Y2 &&
                        v == YuvBackgroundSubtractor.BACKGROUND_V)
                    {
                        *pLocalDstData = *pLocalBackground;
                        *(pLocalDstData + 1) = *(pLocalBackground + 1);
                        *(pLocalDstData + 2) = *(pLocalBackground + 2);
                        *(pLocalDstData + 3) = *(pLocalBackground + 3);
                    }
                    else
                    {
                        if (pDstData != pSrcData)
                        {
                            *pLocalDstData = y1;
                            *(pLocalDstData + 1) = u;
                            *(pLocalDstData + 2) = y2;
                            *(pLocalDstData + 3) = v;
                        }
                    }

                    pLocalSrcData += 4;
                    pLocalDstData += 4;
                    pLocalBackground += 4;
                }
            }
        }

        /// <summary>
        /// Planar layout: the Y plane is width*height bytes, followed by U and V planes of a
        /// quarter of that each. For width 4 and height 2 this places U at byte 8 and V at byte 10
        /// of a 12-byte frame. Each step covers a 2x2 luma block sharing one U and one V sample.
        /// </summary>
        unsafe void RestoreI420(byte* pSrcData, byte* pDstData, byte* pBackground)
        {
            int w = this.width / 2;
            int h = this.height / 2;

            int yPlaneSize = this.width * this.height;
            int uvPlaneSize = yPlaneSize >> 2;

            // Y0 and Y1 point at two consecutive luma rows, so a 2x2 block is read in one step.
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
                    // Source pointers advance as they are read; destination and background
                    // pointers move explicitly after the compare so all three stay aligned.
                    byte su = *pSrcU++;
                    byte sv = *pSrcV++;
                    byte sy00 = *pSrcY0++;
                    byte sy10 = *pSrcY0++;
                    byte sy01 = *pSrcY1++;
                    byte sy11 = *pSrcY1++;

                    // The left column of the block must equal BACKGROUND_Y1 and the right column
                    // BACKGROUND_Y2, the same left and right luma markers as in the packed layout.
                    if (sy00 == YuvBackgroundSubtractor.BACKGROUND_Y1 &&
                        sy01 == YuvBackgroundSubtractor.BACKGROUND_Y1 &&
                        su == YuvBackgroundSubtractor.BACKGROUND_U &&
                        sy10 == YuvBackgroundSubtractor.BACKGROUND_Y2 &&
                        sy11 == YuvBackgroundSubtractor.BACKGROUND_Y2 &&
                        sv == YuvBackgroundSubtractor.BACKGROUND_V)
                    {
                        *pDstY0 = *pBackgroundY0;
                        *(pDstY0 + 1) = *(pBackgroundY0 + 1);

                        *pDstY1 = *pBackgroundY1;
                        *(pDstY1 + 1) = *(pBackgroundY1 + 1);
                        
                        *pDstU = *pBackgroundU;
                        *pDstV = *pBackgroundV;
                    }
                    else
                    {
                        if (pDstData != pSrcData)
                        {
                            *pDstY0 = sy00;
                            *(pDstY0 + 1) = sy10;
                            
                            *pDstY1 = sy01;
                            *(pDstY1 + 1) = sy11;

                            *pDstU = su;
                            *pDstV = sv;
                        }
                    }
                    pDstY0 += 2;
                    pDstY1 += 2;
                    pDstU++;
                    pDstV++;

                    pBackgroundY0 += 2;
                    pBackgroundY1 += 2;
                    pBackgroundU++;
                    pBackgroundV++;
                }
                // After one pair of rows, Y0 sits at the start of the row Y1 just finished, so
                // adding width moves both past the pair. The U and V pointers need no skip because
                // each chroma row is exactly w samples.
                pBackgroundY0 += this.width;
                pBackgroundY1 += this.width;
                pDstY0 += this.width;
                pDstY1 += this.width;
                pSrcY0 += this.width;
                pSrcY1 += this.width;
            }
        }
    }
}
