/*
 * Marks background areas of a 24- or 32-bit bitmap frame with a fixed colour. Subtract walks the
 * frame in 2x2 pixel blocks and sums each of the three colour bytes over the block, for both the
 * frame and the background mean. It then compares the averaged differences with a threshold.
 * Blocks close to the background get the marker triple from BitmapFormatToBackgroundMarkerBytes in
 * all four pixels, which BitmapBackgroundRestorer later looks for; other blocks are copied unless
 * the call is in place.
 */
using System;
using cytaRia.Imaging;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public class BitmapBackgroundSubtractor : IBackgroundSubtractor
    {
        /// <summary>
        /// Marker components; their order in memory depends on the bitmap format.
        /// </summary>
        public const byte BACKGROUND_R = 0x1;
        public const byte BACKGROUND_G = 0xfe;
        public const byte BACKGROUND_B = 0x2;

        private readonly int width;
        private readonly int height;

        public BackgroundData Background { get; private set; }
        public BitmapFormat BitmapFormat { get; private set; }

        public BitmapBackgroundSubtractor(
            BackgroundData background,
            BitmapFormat bitmapFormat,
            int width,
            int height)
        {
            this.Background = background;
            this.BitmapFormat = bitmapFormat;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Expects srcData, dstData and Background.Mean to share one layout and hold at least
        /// width*height pixels; the length argument is not read. With an odd height the last row is
        /// never visited.
        /// </summary>
        unsafe public void Subtract(byte[] srcData, int length, byte[] dstData)
        {
            int bytesPerPixel = this.BitmapFormat.BytesPerPixel();
			int bytesPerPixel2 = bytesPerPixel * 2;

            byte marker0, marker1, marker2;
            BitmapFormatToBackgroundMarkerBytes(this.BitmapFormat, out marker0, out marker1, out marker2);

            fixed (byte* pSrcData = srcData,
				pDstData = dstData,
                pBackground = this.Background.Mean)
            {
				// stride is one full row in bytes and assumes rows carry no padding.
				int stride = width * bytesPerPixel;
				int w = width / 2;
				int h = height / 2;

                byte* pLocalSrcData = pSrcData, pLocalDstData = pDstData, pLocalBackground = pBackground;
                for (; h > 0; h--)
                {
                    for (int xx = w; xx > 0; xx--)
                    {
                        int b0 = 0, g0 = 0, r0 = 0;
                        int bB = 0, gB = 0, rB = 0;
                        for (int y = 0; y < 2; y++)
                        {
                            for (int x = 0; x < 2; x++)
                            {
                                // Offsets 0, bytesPerPixel, stride and stride+bytesPerPixel
                                // address the four pixels of the block; bytes 0 to 2 of each are
                                // summed whatever the format's channel order.
                                int offset = x * bytesPerPixel + y * stride;
                                b0 += pLocalSrcData[offset];
                                g0 += *(pLocalSrcData + offset + 1);
                                r0 += *(pLocalSrcData + offset + 2);

                                bB += pLocalBackground[offset];
                                gB += *(pLocalBackground + offset + 1);
                                rB += *(pLocalBackground + offset + 2);
                            }
                        }

						int difCount = 0;
                        int bDif, gDif, rDif;
                        
						// Shifting right by two averages the four-pixel sum, rounding toward
						// negative infinity, so a sum difference of -18 becomes -5. Each negative
						// channel is counted before its sign is dropped.
						bDif = b0 - bB;
						bDif >>= 2;
						if (bDif < 0)
						{
							bDif = -bDif;
                            difCount++;
						}
						gDif = g0 - gB;
						gDif >>= 2;
						if (gDif < 0)
						{
							gDif = -gDif;
                            difCount++;
						}
						rDif = r0 - rB;
						rDif >>= 2;
						if (rDif < 0)
						{
							rDif = -rDif;
                            difCount++;
						}

                        // difCount 0 or 3 means all three differences share one sign, with zero
                        // counted as non-negative, and selects THREASHOLD_COLOR_DIFF2; mixed signs
                        // select THREASHOLD_COLOR_DIFF.
                        int operand =
                            difCount == 0 || difCount == 3 ?
                                ColorThreasholds.THREASHOLD_COLOR_DIFF2 :
                                ColorThreasholds.THREASHOLD_COLOR_DIFF;

                        // All three averaged differences must be within the chosen threshold; a
                        // single channel above it keeps the whole block.
                        if (bDif <= operand && gDif <= operand && rDif <= operand)
                        {
                            for (int y = 0; y < 2; y++)
                            {
                                for (int x = 0; x < 2; x++)
                                {
                                    int offset = x * bytesPerPixel + y * stride;
                                    pLocalDstData[offset] = marker0;
                                    *(pLocalDstData + offset + 1) = marker1;
                                    *(pLocalDstData + offset + 2) = marker2;
                                }
                            }
                        }
                        else
                        {
                            // Skipping the copy when both arrays are the same lets the method work
                            // in place.
                            if (pDstData != pSrcData)
                            {
                                for (int y = 0; y < 2; y++)
                                {
                                    for (int x = 0; x < 2; x++)
                                    {
                                        int offset = x * bytesPerPixel + y * stride;
                                        pLocalDstData[offset] = pLocalSrcData[offset];
                                        *(pLocalDstData + offset + 1) = *(pLocalSrcData + offset + 1);
                                        *(pLocalDstData + offset + 2) = *(pLocalSrcData + offset + 2);
                                    }
                                }
                            }
                        }

                        // Each block is two pixels wide, so the pointers move by two pixels.
                        pLocalBackground += bytesPerPixel2;
                        pLocalSrcData += bytesPerPixel2;
                        pLocalDstData += bytesPerPixel2;
                    }
                    // Skips the second row of the block pair, plus the unvisited last pixel of an
                    // odd-width row, because the inner loop consumed every block column of one row.
                    int rowSkip = stride + (width % 2) * bytesPerPixel;
                    pLocalBackground += rowSkip;
                    pLocalSrcData += rowSkip;
                    pLocalDstData += rowSkip;
                }
            }
        }

		/// <summary>
		/// Maps the format to the byte order of the marker. Bgr24 and Bgr32 store blue first and
		/// Rgb24 stores red first, so the same colour lands in the same channel; any other format
		/// throws NotSupportedException. BitmapBackgroundRestorer calls this as well.
		/// </summary>
		internal static void BitmapFormatToBackgroundMarkerBytes(BitmapFormat bitmapFormat, out byte marker0, out byte marker1, out byte marker2)
		{
			switch(bitmapFormat)
			{
			case BitmapFormat.Bgr24:
			case BitmapFormat.Bgr32:
				marker0 = BACKGROUND_B;
				marker1 = BACKGROUND_G;
				marker2 = BACKGROUND_R;
				break;
			case BitmapFormat.Rgb24:
				marker0 = BACKGROUND_R;
				marker1 = BACKGROUND_G;
				marker2 = BACKGROUND_B;
				break;
			default:
				throw new NotSupportedException("Bitmap format " + bitmapFormat + " is not supported");
			}
		}
	}
}
