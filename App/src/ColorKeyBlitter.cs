/*
 * Replaces key-coloured pixels in a video frame with the matching pixels of a stored background
 * image, for either packed four-byte groups or I420 planes. UpdateBackground pins the source,
 * destination and background arrays and picks a copy routine by pixel format. Both routines
 * compare against the YuvBackgroundSubtractor key constants and walk all three buffers in step, so
 * the background bytes must have the frame's layout and size. When source and destination are the
 * same array, only keyed pixels are written.
 */
using ellaZa.Background;

internal sealed class ColorKeyBlitter : IBackgroundUpdater
{
    /// <summary>
    /// Its primaryKey array is read as the background image, laid out exactly like the frames.
    /// </summary>
    private readonly BytePairKey background;
    private readonly int bufferWidth;
    private readonly int bufferHeight;
    private readonly PixelFormat3 pixelFormat;

    public ColorKeyBlitter(BytePairKey background, int bufferWidth, int height, PixelFormat3 pixelFormat)
    {
        this.background = background;
        this.bufferWidth = bufferWidth;
        this.bufferHeight = height;
        this.pixelFormat = pixelFormat;
    }

    public BytePairKey Background
    {
        get
        {
            return this.background;
        }
    }

    /// <summary>
    /// Copies the source frame to the destination with the background put in where the key colour
    /// is; the same array may be both.
    /// </summary>
    public unsafe void UpdateBackground(byte[] first, byte[] second)
    {
        // Any format other than I420 takes the packed path, and all three arrays stay pinned for
        // the whole copy.
        fixed (byte* source = first, destination = second, backgroundImage = this.background.primaryKey)
        {
            if (this.pixelFormat == PixelFormat3.I420)
            {
                this.CopyKeyedPlanar(source, destination, backgroundImage);
            }
            else
            {
                this.CopyKeyedPacked(source, destination, backgroundImage);
            }
        }
    }

    private unsafe void CopyKeyedPacked(byte* source, byte* destination, byte* backgroundImage)
    {
        // Each four-byte group holds two pixels, so a 640-pixel row is 320 groups, or 1280 bytes.
        int width = this.bufferWidth / 2;

        int h = this.bufferHeight;
        byte* pSrc = source,
               pDst = destination,
               pBackground = backgroundImage;

        for (; h > 0; h--)
        {
            for (int i = width; i > 0; i--)
            {
                byte b1 = pSrc[0],
                     g1 = pSrc[1],
                     r1 = pSrc[2],
                     a1 = pSrc[3];
                // Bytes are compared in Y1, U, Y2, V order, and a group is replaced only when all
                // four match, so a half-keyed pair keeps its source bytes.
                if (b1 == YuvBackgroundSubtractor.BACKGROUND_Y1 && g1 == YuvBackgroundSubtractor.BACKGROUND_U && r1 == YuvBackgroundSubtractor.BACKGROUND_Y2 && a1 == YuvBackgroundSubtractor.BACKGROUND_V)
                {
                    pDst[0] = pBackground[0];
                    pDst[1] = pBackground[1];
                    pDst[2] = pBackground[2];
                    pDst[3] = pBackground[3];
                }
                else if (destination != source)
                {
                    pDst[0] = b1;
                    pDst[1] = g1;
                    pDst[2] = r1;
                    pDst[3] = a1;
                }

                // All three pointers advance together whether or not anything was written, which
                // keeps the buffers aligned.
                pSrc += 4;
                pDst += 4;
                pBackground += 4;
            }
        }
    }

    private unsafe void CopyKeyedPlanar(byte* source, byte* destination, byte* backgroundImage)
    {
        // The loop walks 2x2 luma blocks, and each block shares one U and one V sample.
        int width = this.bufferWidth / 2;
        int height = this.bufferHeight / 2;

        // Example: 640x480 gives lumaSize 307200 and chromaSize 76800, so U starts at byte 307200
        // and V at 384000 in each buffer.
        int lumaSize = this.bufferWidth * this.bufferHeight;
        int chromaSize = lumaSize >> 2;

        // Row0 and Row1 point at two adjacent luma rows, and the U and V planes follow the luma
        // plane.
        byte* pSrcRow0 = source,
               pSrcRow1 = source + this.bufferWidth,
               pSrcU = source + lumaSize,
               pSrcV = pSrcU + chromaSize;
        byte* pDstRow0 = destination,
               pDstRow1 = destination + this.bufferWidth,
               pDstU = destination + lumaSize,
               pDstV = pDstU + chromaSize;
        byte* pBgRow0 = backgroundImage,
               pBgRow1 = backgroundImage + this.bufferWidth,
               pBgU = backgroundImage + lumaSize,
               pBgV = pBgU + chromaSize;

        for (int h = height; h > 0; h--)
        {
            for (int i = width; i > 0; i--)
            {
                // Source pointers advance by post-increment here, while destination and background
                // pointers advance by the explicit steps below.
                byte u = *pSrcU++;
                byte v = *pSrcV++;
                byte y00 = *pSrcRow0++;
                byte y01 = *pSrcRow0++;
                byte y10 = *pSrcRow1++;
                byte y11 = *pSrcRow1++;

                // A block counts as keyed only if both left luma samples equal Y1, both right ones
                // equal Y2 and the chroma matches; then all six bytes come from the background.
                if (y00 == YuvBackgroundSubtractor.BACKGROUND_Y1 && y10 == YuvBackgroundSubtractor.BACKGROUND_Y1 && u == YuvBackgroundSubtractor.BACKGROUND_U && y01 == YuvBackgroundSubtractor.BACKGROUND_Y2 && y11 == YuvBackgroundSubtractor.BACKGROUND_Y2 && v == YuvBackgroundSubtractor.BACKGROUND_V)
                {
                    pDstRow0[0] = pBgRow0[0];
                    pDstRow0[1] = pBgRow0[1];
                    pDstRow1[0] = pBgRow1[0];
                    pDstRow1[1] = pBgRow1[1];
                    pDstU[0] = pBgU[0];
                    pDstV[0] = pBgV[0];
                }
                else if (destination != source)
                {
                    pDstRow0[0] = y00;
                    pDstRow0[1] = y01;
                    pDstRow1[0] = y10;
                    pDstRow1[1] = y11;
                    pDstU[0] = u;
                    pDstV[0] = v;
                }

                pDstRow0 += 2;
                pDstRow1 += 2;
                pDstU++;
                pDstV++;
                pBgRow0 += 2;
                pBgRow1 += 2;
                pBgU++;
                pBgV++;
            }

            // After a block row, Row0 sits where Row1 began, so adding bufferWidth moves both down
            // two rows to the next pair. The chroma pointers need no step here because each chroma
            // row is exactly width samples long.
            pBgRow0 += this.bufferWidth;
            pBgRow1 += this.bufferWidth;
            pDstRow0 += this.bufferWidth;
            pDstRow1 += this.bufferWidth;
            pSrcRow0 += this.bufferWidth;
            pSrcRow1 += this.bufferWidth;
        }
    }
}
