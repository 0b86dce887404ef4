/*
 * Puts background pixels back where a bitmap frame carries the marker colour written by
 * BitmapBackgroundSubtractor. Restore walks the background mean pixel by pixel and checks the
 * first three bytes of each source pixel against the marker triple for the format. It then writes
 * either the background pixel or the source pixel to the destination.
 */
using cytaRia.Imaging;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public class BitmapBackgroundRestorer : IBackgroundRestorer
    {
        public BackgroundData Background { get; private set; }
        public BitmapFormat BitmapFormat { get; private set; }

        public BitmapBackgroundRestorer(
            BackgroundData background,
            BitmapFormat bitmapFormat)
        {
            this.Background = background;
            this.BitmapFormat = bitmapFormat;
        }

        unsafe public void Restore(byte[] srcData, byte[] dstData)
        {
            int bytesPerPixel = this.BitmapFormat.BytesPerPixel();

            byte marker0, marker1, marker2;
            // Sharing the subtractor's format-to-marker mapping keeps the channel order the same
            // in both directions.
            BitmapBackgroundSubtractor.BitmapFormatToBackgroundMarkerBytes(this.BitmapFormat, out marker0, out marker1, out marker2);


            fixed (byte* pSrcData = srcData,
                pDstData = dstData,
                pBackground = this.Background.Mean)
            {
                byte* pLocalBackground = pBackground, pLocalBackgroundEnd = pBackground + this.Background.Mean.Length;
                byte* pLocalSrcData = pSrcData, pLocalDstData = pDstData;
                // The loop is bounded by the mean's length, so srcData and dstData must be at
                // least that long.
                while(pLocalBackground < pLocalBackgroundEnd)
                {
                    byte v0 = *pLocalSrcData;
                    byte v1 = *(pLocalSrcData + 1);
                    byte v2 = *(pLocalSrcData + 2);
                    if(v0 == marker0 && v1 == marker1 && v2 == marker2)
                    {
                        *pLocalDstData = *pLocalBackground;
                        *(pLocalDstData + 1) = *(pLocalBackground + 1);
                        *(pLocalDstData + 2) = *(pLocalBackground + 2);
                    }
                    else
                    {
                        *pLocalDstData = v0;
                        *(pLocalDstData + 1) = v1;
                        *(pLocalDstData + 2) = v2;
                    }

                    // Only three bytes per pixel are written; for Bgr32 the fourth byte of each
                    // dstData pixel is not touched.
                    pLocalBackground += bytesPerPixel;
                    pLocalSrcData += bytesPerPixel;
                    pLocalDstData += bytesPerPixel;
                }
            }
        }
    }
}
