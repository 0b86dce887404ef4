/*
 * Counts, for each frame in a fixed range, how many sampled pixels have a luminance of at least 99
 * on a 0-255 scale. The constructor picks the byte weights for the pixel format. It treats each
 * image row as one batch and derives sampling steps that thin large images toward 320x240. Each
 * Add call counts one frame's rows in parallel and stores the total in a LuminanceData at the next
 * frame index, so frames must arrive in order from beginFrame.
 */
namespace cytaRia.Imaging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public sealed class LuminanceCalculator
    {
        private LuminanceData detectorData;
        private int currentFrameIndex;
        private const byte MIN_LUMINANCE_TO_COUNT = 99;
        private const int TARGET_RESOLUTION_WIDTH = 320;
        private const int TARGET_RESOLUTION_HEIGHT = 240;

        /// <summary>
        /// Per-row counts filled by the parallel loop; each iteration writes only its own slot, so
        /// no locking is needed, and slots past the visited rows stay zero.
        /// </summary>
        private int[] frameTotalLuminanceByBatch;
        /// <summary>
        /// Despite the name, this is a count of bright sampled pixels, not a summed luminance.
        /// </summary>
        private int frameTotalLuminance;

        private readonly int bytesPerFrame;
        private readonly int bytesPerPixel;
        private readonly int bytesPerBatch;
        private readonly int numBatches;
        private readonly PixelBytesToLuminanceCoeffs luminanceFromBytes;
        private readonly int widthDecreaseFactor = 1;
        private readonly int heightDecreaseFactor = 1;

        private struct PixelBytesToLuminanceCoeffs
        {
            public int K0;
            public int K1;
            public int K2;
        }

        /// <summary>
        /// Integer weights per thousand for a pixel's first, second and third byte; they sum to
        /// 1000, so the result stays within 0-255. BGR formats swap the red and blue weights to
        /// match byte order, Gray8 passes the byte through, and Unknown yields zero, so no pixel is
        /// counted.
        /// </summary>
        private static Dictionary<BitmapFormat, PixelBytesToLuminanceCoeffs> LuminanceFromBytes = new Dictionary<BitmapFormat, PixelBytesToLuminanceCoeffs>
        {
            { BitmapFormat.Unknown, new PixelBytesToLuminanceCoeffs { K0 = 0, K1 = 0, K2 = 0 } },
            { BitmapFormat.Gray8, new PixelBytesToLuminanceCoeffs { K0 = 1000, K1 = 0, K2 = 0 } },
            { BitmapFormat.Rgb24, new PixelBytesToLuminanceCoeffs { K0 = 299, K1 = 587, K2 = 114 } },
            { BitmapFormat.Bgr24, new PixelBytesToLuminanceCoeffs { K0 = 114, K1 = 587, K2 = 299 } },
            { BitmapFormat.Bgr32, new PixelBytesToLuminanceCoeffs { K0 = 114, K1 = 587, K2 = 299 } }
        };

        public LuminanceCalculator(int beginFrame, int endFrame, int imageWidth, int imageHeight, BitmapFormat format, int bytesPerPixel)
        {
            this.detectorData = new LuminanceData(beginFrame, endFrame);
            this.currentFrameIndex = beginFrame;

            this.luminanceFromBytes = LuminanceFromBytes[format];
            this.bytesPerPixel = bytesPerPixel;
            this.bytesPerFrame = imageWidth * imageHeight * bytesPerPixel;

            // Default num batches
            this.numBatches = imageHeight;
            // With numBatches equal to the height, this is exactly one row: 640x480 at 3 bytes per
            // pixel gives 1920 bytes.
            this.bytesPerBatch = (int)Math.Ceiling((double)(imageWidth * imageHeight) / this.numBatches) * bytesPerPixel;
            this.frameTotalLuminanceByBatch = new int[this.numBatches];

            // Create a resulting image that has less pixels (performance improvement)
            this.widthDecreaseFactor = Math.Max(1, imageWidth / TARGET_RESOLUTION_WIDTH);
            // Integer division: 640x480 gives factors 2 and 2, so every second pixel of every
            // second row is read; at or below 320x240 both are 1.
            this.heightDecreaseFactor = Math.Max(1, imageHeight / TARGET_RESOLUTION_HEIGHT);
        }

        public void Add(byte[] imageData)
        {
            CalculateLuminance(imageData);
            // Stores the count at the current index and then advances, so each call is taken as
            // the next consecutive frame.
            this.detectorData.Add(this.frameTotalLuminance, this.currentFrameIndex);
            this.currentFrameIndex++;
        }

        /// <summary>
        /// A serial, pointer-based form of the same count, which pins the array and accumulates
        /// straight into frameTotalLuminance.
        /// </summary>
        private unsafe void CalculateLuminanceUnsafe(byte[] pixels)
        {
            fixed (byte* pPixels = pixels)
            {
                this.frameTotalLuminance = 0;

                for (int batchId = 0; batchId < this.numBatches / this.heightDecreaseFactor; batchId++)
                {
                    int batchBegin = this.bytesPerBatch * batchId * this.heightDecreaseFactor;
                    int batchEnd = Math.Min(batchBegin + this.bytesPerBatch, this.bytesPerFrame);

                    int pixelOffset = this.bytesPerPixel * this.widthDecreaseFactor;

                    if (this.bytesPerPixel > 1)
                    {
                        for (int currPixelOffset = batchBegin; currPixelOffset < batchEnd; currPixelOffset += pixelOffset)
                        {
                            byte* underlyingBytes = pPixels + currPixelOffset;
                            byte luminance = (byte)(
                                (*underlyingBytes++ * this.luminanceFromBytes.K0
                                    + *underlyingBytes++ * this.luminanceFromBytes.K1
                                    + *underlyingBytes++ * this.luminanceFromBytes.K2) / 1000);
                            if (luminance >= MIN_LUMINANCE_TO_COUNT)
                                this.frameTotalLuminance++;
                        }
                    }
                    else
                    {
                        for (int currPixelOffset = batchBegin; currPixelOffset < batchEnd; currPixelOffset += pixelOffset)
                        {
                            byte luminance = (byte)(pPixels[currPixelOffset] * this.luminanceFromBytes.K0 / 1000);
                            if (luminance >= MIN_LUMINANCE_TO_COUNT)
                                this.frameTotalLuminance++;
                        }
                    }
                }
            }
        }

        private void CalculateLuminance(byte[] pixels)
        {
            // Only height/heightDecreaseFactor rows are visited, and batch i starts at row
            // i*heightDecreaseFactor: 480/2 gives 240 iterations over rows 0, 2, 4 and so on.
            Parallel.For(0, this.numBatches / this.heightDecreaseFactor, batchId =>
            {
                int batchBegin = this.bytesPerBatch * batchId * this.heightDecreaseFactor;
                // Clamped to the frame size so the last row stays within bytesPerFrame.
                int batchEnd = Math.Min(batchBegin + this.bytesPerBatch, this.bytesPerFrame);
                int luminanceCount = 0;
                int pixelOffset = this.bytesPerPixel * this.widthDecreaseFactor;

                if (this.bytesPerPixel > 1)
                {
                    for (int currPixelOffset = batchBegin; currPixelOffset < batchEnd; currPixelOffset += pixelOffset)
                    {
                        // Only the first three bytes are read, so the fourth byte of Bgr32 is
                        // skipped. Example for Rgb24: bytes 200, 100, 50 give (59800 + 58700 +
                        // 5700) / 1000 = 124, which counts.
                        byte luminance = (byte)((
                              pixels[currPixelOffset] * this.luminanceFromBytes.K0
                            + pixels[currPixelOffset + 1] * this.luminanceFromBytes.K1
                            + pixels[currPixelOffset + 2] * this.luminanceFromBytes.K2)
                            / 1000);
                        if (luminance >= MIN_LUMINANCE_TO_COUNT)
                            luminanceCount++;
                    }
                }
                else
                {
                    for (int currPixelOffset = batchBegin; currPixelOffset < batchEnd; currPixelOffset += pixelOffset)
                    {
                        byte luminance = (byte)(pixels[currPixelOffset] * this.luminanceFromBytes.K0 / 1000);
                        if (luminance >= MIN_LUMINANCE_TO_COUNT)
                            luminanceCount++;
                    }
                }

                this.frameTotalLuminanceByBatch[batchId] = luminanceCount;
            });

            // Parallel.For returns only after every iteration has finished, so the sum sees all of
            // this frame's row counts.
            this.frameTotalLuminance = this.frameTotalLuminanceByBatch.Sum();
        }

        private static byte RgbToLuminance(byte r, byte g, byte b)
        {
            // Uses the same weights as the Rgb24 entry; the maximum, 255*1000/1000, is 255 and
            // fits a byte.
            return (byte)((r * 299 + g * 587 + b * 114) / 1000);
        }

        public LuminanceData GetResult()
        {
            // Returns the live object, so later Add calls keep changing what the caller holds.
            return this.detectorData;
        }
    }
}
