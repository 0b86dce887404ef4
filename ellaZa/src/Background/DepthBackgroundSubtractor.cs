/*
 * Marks depth pixels that match a stored background by replacing them with 0xFFFF. Each frame
 * value is compared with the background mean at the same position. The result is always written to
 * the destination, so in-place calls work.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public class DepthBackgroundSubtractor : IBackgroundSubtractor
    {
        public const ushort BACKGROUND_DEPTH = 0xffff;

        public BackgroundData Background
        {
            get;
            private set;
        }

        public DepthBackgroundSubtractor(BackgroundData background)
        {
            this.Background = background;
        }

        unsafe public void Subtract(
            ushort[] srcDepthData,
            ushort[] dstDepthData)
        {
            fixed (ushort* pSrcData = srcDepthData, pDstData = dstDepthData)
            {
                Subtract(pSrcData, pDstData);
            }
        }

        unsafe public void Subtract(byte[] srcDepthData, int length, byte[] dstDepthData)
        {
            fixed (byte* pSrcData = srcDepthData, pDstData = dstDepthData)
            {
                Subtract((ushort*)pSrcData, (ushort*)pDstData);
            }
        }

        /// <summary>
        /// The tolerance is v&gt;&gt;5, about three percent: v 1600 allows 50, so a mean of 1560
        /// marks the pixel. A zero reading has tolerance 0 and is marked only where the mean is
        /// also 0. The loop length comes from the mean, not from the frame arrays.
        /// </summary>
        unsafe private void Subtract(ushort* pSrcData, ushort* pDstData)
        {
            fixed (byte* pMeanData = this.Background.Mean)
            {
                ushort* pLocalMeanData = (ushort *)pMeanData, pLocalMeanDataEnd = (ushort *)(pMeanData + this.Background.Mean.Length);
                ushort* pLocalSrcData = pSrcData, pLocalDstData = pDstData;
                while(pLocalMeanData < pLocalMeanDataEnd)
                {
                    ushort v = *pLocalSrcData;
                    if (Math.Abs(v-*pLocalMeanData) <= (v >> 5))
                    {
                        v = BACKGROUND_DEPTH;
                    }
                    *pLocalDstData = v;

                    pLocalMeanData++;
                    pLocalSrcData++;
                    pLocalDstData++;
                }
            }
        }
    }
}
