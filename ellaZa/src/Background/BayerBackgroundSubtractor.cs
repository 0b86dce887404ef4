/*
 * Replaces background in a Bayer frame with fixed marker bytes. Subtract reads the frame, the
 * background mean and the output as arrays of 16-bit pairs, one row of width bytes at a time, and
 * compares each 2x2 Bayer cell with the same cell of the background. A cell whose four bytes all
 * lie within 10 of the background is overwritten with the pattern's marker pair. Any other cell is
 * copied, or left alone when source and destination are the same array.
 */
using System;
using System.Diagnostics.Contracts;
using ellaZa.Codecs.ImageLike.Color.Bayer;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public class BayerBackgroundSubtractor : IBackgroundSubtractor
    {
        /// <summary>
        /// Marker byte values, one per Bayer site; the o1 and o2 words chosen in Subtract pack
        /// these same four bytes.
        /// </summary>
        public const byte BACKGROUND_R = 0x1;
        public const byte BACKGROUND_G1 = 0xFE;
        public const byte BACKGROUND_G2 = 0XFD;
        public const byte BACKGROUND_B = 0x2;

        private readonly BackgroundData background;
        private readonly int width;
        private readonly int height;
        private readonly BayerPattern bayerPattern;

        public BackgroundData Background
        {
            get { return this.background; }
        }

        public BayerBackgroundSubtractor(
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

        /// <summary>
        /// Needs width and height even, and srcData, dstData and Background.Mean each holding at
        /// least width*height bytes laid out alike; the length argument is not read.
        /// </summary>
        unsafe public void Subtract(byte[] srcData, int length, byte[] dstData)
        {
            ushort o1, o2;
            // On a little-endian machine the low byte of a ushort comes first in memory. For Grbg,
            // 0x01FE therefore puts 0xFE on the green site and 0x01 on the red site of the top
            // row, and 0xFD02 puts 0x02 on blue and 0xFD on green in the row below.
            switch (this.bayerPattern)
            {
                case BayerPattern.Grbg:
                    o1 = 0x01FE;
                    o2 = 0XFD02;
                    break;
                case BayerPattern.Rggb:
                    o1 = 0XFE01;
                    o2 = 0x02FD;
                    break;
                default:
                    throw new NotSupportedException("Not supported bayer pattern " + bayerPattern);
            }

            fixed (byte* pSrcData = srcData,
                pDstData = dstData,
                pBackground = this.Background.Mean)
            {
                // All three counts are in ushorts: a row of width bytes holds width/2 pairs, so
                // stride is one full row, and each outer pass covers two rows.
                int w = this.width / 2;
                int stride = this.width / 2;
                int h = this.height / 2;

                ushort* pLocalSrcData = (ushort*)pSrcData, pLocalDstData = (ushort*)pDstData;
                ushort* pLocalBackground = (ushort*)pBackground;
                for (; h > 0; h--)
                {
                    for (int xx = w; xx > 0; xx--)
                    {
                        bool operand = false;

                        ushort src = *pLocalSrcData;
                        ushort src2 = *(pLocalSrcData + stride);
                        ushort bg = *pLocalBackground;

                        // Each byte is compared separately. For example, background 100 and source
                        // 108 give -8 and pass, while 112 gives -12 and leaves the cell unchanged.
                        // The checks nest, so a later pair is read only when the earlier bytes
                        // already match.
                        int difR = (
                            (bg & 0x00ff) - (src & 0x00ff));
                        if (difR >= -10 && difR <= 10)
                        {
                            int difG = (
                                ((bg & 0xff00) >> 8) - ((src & 0xff00) >> 8));
                            if (difG >= -10 && difG <= 10)
                            {
                                // The second row of the cell is compared against the background's
                                // second row, one stride further on.
                                bg = *(pLocalBackground + stride);
                                difR = ((bg & 0x00ff) - (src2 & 0x00ff));
                                if (difR >= -10 && difR <= 10)
                                {
                                    difG = ((bg & 0xff00) >> 8) - ((src2 & 0xff00) >> 8);
                                    if (difG >= -10 && difG <= 10)
                                    {
                                        operand =
                                            (difG >= -10 && difG <= 10);
                                    }
                                }
                            }
                        }

                        if (operand)
                        {
                            *pLocalDstData = o1;
                            *(pLocalDstData + stride) = o2;
                        }
                        else
                        {
                            // Skipping the copy lets Subtract run in place on a single buffer.
                            if (pDstData != pSrcData)
                            {
                                *pLocalDstData = src;
                                *(pLocalDstData + stride) = src2;
                            }
                        }

                        pLocalSrcData++;
                        pLocalDstData++;
                        pLocalBackground++;
                    }
                    // The inner loop has walked one row; adding stride jumps over the row already
                    // handled through src2.
                    pLocalSrcData += stride;
                    pLocalDstData += stride;
                    pLocalBackground += stride;
                }
            }
        }
    }
}
