/*
 * Reverses BayerBackgroundSubtractor on a Bayer mosaic stored one byte per sample. Each 2x2 cell
 * whose four bytes match the marker layout for the configured pattern gets the four background
 * Mean samples back. Any other cell is copied from the source, or left as it is when source and
 * destination are one buffer. Restore first picks the four expected bytes, then walks the cells
 * with raw pointers over source, destination and Mean at the same offsets, so all three must share
 * the width-by-height layout.
 */
using System;
using ellaZa.Codecs.ImageLike.Color.Bayer;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    /// <summary>
    /// Puts background samples back into 2x2 Bayer cells whose four bytes equal the marker layout
    /// for the configured pattern.
    /// </summary>
    public class BayerBackgroundRestorer : IBackgroundRestorer
    {
        /// <summary>
        /// The Mean of this background is indexed with exactly the frame offsets, so it has to hold
        /// one byte per sample at the same width and height.
        /// </summary>
        private readonly BackgroundData background;
        private readonly int width;
        private readonly int height;
        private readonly BayerPattern bayerPattern;

        public BackgroundData Background
        {
            get { return this.background; }
        }

        public BayerBackgroundRestorer(
            BackgroundData background,
            int width,
            int height,
            BayerPattern bayerPattern)
        {
            this.background = background;
            this.width = width;
            this.height = height;
            this.bayerPattern = bayerPattern;
        }

        unsafe public void Restore(byte[] srcData, byte[] dstData)
        {
            // o00/o10 are the top-row bytes and o01/o11 the bottom-row bytes; they must match the
            // ushort markers written by BayerBackgroundSubtractor.
            byte o00, o10, o01, o11;
            // An unsupported pattern throws here, before any buffer is pinned or written.
            switch(this.bayerPattern)
            {
                case BayerPattern.Grbg:
                    o00 = BayerBackgroundSubtractor.BACKGROUND_G1;
                    o10 = BayerBackgroundSubtractor.BACKGROUND_R;
                    o01 = BayerBackgroundSubtractor.BACKGROUND_B;
                    o11 = BayerBackgroundSubtractor.BACKGROUND_G2;
                    break;
                case BayerPattern.Rggb:
                    o00 = BayerBackgroundSubtractor.BACKGROUND_R;
                    o10 = BayerBackgroundSubtractor.BACKGROUND_G1;
                    o01 = BayerBackgroundSubtractor.BACKGROUND_G2;
                    o11 = BayerBackgroundSubtractor.BACKGROUND_B;
                    break;
                default:
                    throw new NotSupportedException("Not supported bayer pattern " + bayerPattern);
            }

            fixed(byte* pSrcData = srcData,
                pDstData = dstData,
                pBackground = this.Background.Mean)
            {
                // Two bytes, that is two horizontal samples, make up one cell column step.
                int bytesPerPixel = 2;
                
                // In bytes, the stride equals the width because each Bayer sample is one byte.
                int stride = this.width;
                // These count whole cells. Example: 640x480 gives 320 cells per row pair and 240
                // row pairs; with an odd height the last row is never visited.
                int w = width / 2;
				int h = height / 2;

                byte* pLocalSrcData = pSrcData, pLocalDstData = pDstData;
                byte* pLocalBackground = pBackground;
                for (; h > 0; h--)
                {
                    for (int x = w; x > 0; x--)
                    {
                        byte o0 = *pLocalSrcData;
                        byte o1 = *(pLocalSrcData + 1);
                        byte o2 = *(pLocalSrcData + stride);
                        byte o3 = *(pLocalSrcData + stride + 1);
                        // All four bytes must match; a cell holding only some of the marker bytes
                        // is treated as image data and kept.
                        if (o0 == o00 &&
                            o1 == o10 &&
                            o2 == o01 &&
                            o3 == o11)
                        {
                            *pLocalDstData = *pLocalBackground;
                            *(pLocalDstData + 1) = *(pLocalBackground + 1);

                            *(pLocalDstData + stride) = *(pLocalBackground + stride);
                            *(pLocalDstData + stride + 1) = *(pLocalBackground + stride + 1);
                        }
                        else
                        {
                            // Compares the pinned addresses: when both arrays are the same, an
                            // unmatched cell already holds its bytes, so nothing is written.
                            if(pDstData != pSrcData)
                            {
                                *pLocalDstData = o0;
                                *(pLocalDstData + 1) = o1;

                                *(pLocalDstData + stride) = o2;
                                *(pLocalDstData + stride + 1) = o3;
                            }
                        }

                        // Moves to the next cell in the same row pair; the bottom-row samples
                        // follow along through the +stride offsets.
                        pLocalSrcData += bytesPerPixel;
                        pLocalDstData += bytesPerPixel;
                        pLocalBackground += bytesPerPixel;
                    }
                    // Skips the second cell row, which was handled through the +stride offsets.
                    pLocalSrcData += stride;
                    pLocalDstData += stride;
                    pLocalBackground += stride;
                }
            }
        }
    }
}
