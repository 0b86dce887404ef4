/*
 * Reverses DepthBackgroundSubtractor on 16-bit depth samples: every sample equal to
 * BACKGROUND_DEPTH is replaced by the stored mean depth, and every other sample is copied
 * unchanged. The byte and ushort overloads pin their arrays and share one pointer loop.
 */
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    /// <summary>
    /// Replaces BACKGROUND_DEPTH samples with the stored mean depth; other samples are copied.
    /// </summary>
    public class DepthBackgroundRestorer: IBackgroundRestorer
    {
        /// <summary>
        /// Mean holds one ushort per pixel, read through a byte array cast to a ushort pointer.
        /// </summary>
        public BackgroundData Background { get; private set; }

        public DepthBackgroundRestorer(BackgroundData background)
        {
            this.Background = background;
        }

        /// <summary>
        /// Byte arrays are read as native-order ushorts, so each depth sample takes two bytes of
        /// the array.
        /// </summary>
        unsafe public void Restore(byte[] srcDepthData, byte[] dstDepthData)
        {
            fixed(byte* pSrcData = srcDepthData, pDstData = dstDepthData)
            {
                Restore((ushort*)pSrcData, (ushort*)pDstData);
            }
        }

        public unsafe void Restore(ushort[] srcDepthData, ushort[] dstDepthData)
        {
            fixed(ushort* pSrcData = srcDepthData, pDstData = dstDepthData)
            {
                Restore(pSrcData, pDstData);
            }
        }

        unsafe private void Restore(ushort* pSrcData, ushort* pDstData)
        {
            fixed(byte* pMeanData = this.Background.Mean)
            {
                // The iteration count comes from the mean buffer, so both source and destination
                // need at least that many samples.
                ushort* pLocalMeanData = (ushort*)pMeanData, pLocalMeanDataEnd = (ushort*)(pMeanData + this.Background.Mean.Length);
                ushort* pLocalSrcData = pSrcData, pLocalDstData = pDstData;
                while(pLocalMeanData < pLocalMeanDataEnd)
                {
                    ushort v = *pLocalSrcData;
                    // Each sample is read before its slot in the destination is written, so source
                    // and destination may be the same array.
                    if(v == DepthBackgroundSubtractor.BACKGROUND_DEPTH)
                    {
                        v = *pLocalMeanData;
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
