/*
 * Builds a background from JPEG frames. Each frame is decompressed into a reusable buffer and
 * accumulated through a BitmapBackgroundAccumulator in the decompressor's output format. The
 * resulting mean and max images are then JPEG-compressed at MaxJpegQuality.
 */
using System.Linq;
using ellaZa.Codecs.ImageLike.Color;
using ellaZa.Background;
using cytaRia.Imaging;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Compression
{
    public class JpegBackgroundAccumulator : IBackgroundAccumulator
    {
        private readonly int sizeInBytes;
        private readonly byte[] frameBuffer;
        private readonly IJpegDecompressor decompressor;
        private readonly IJpegCompressor compressor;
        private readonly BitmapBackgroundAccumulator bitmapAccumulator;
        /// <summary>
        /// Set by each Add from the last decompressed frame and reused in Compress, so GetResult
        /// relies on at least one Add having run first.
        /// </summary>
        private BitmapInfo bitmapInfo;

        public JpegBackgroundAccumulator(
            int uncompressedSizeInBytes,
            IJpegDecompressor decompressor,
            IJpegCompressor compressor)
        {
            sizeInBytes = uncompressedSizeInBytes;
            frameBuffer = new byte[uncompressedSizeInBytes];
            this.decompressor = decompressor;
            this.compressor = compressor;
            bitmapAccumulator = new BitmapBackgroundAccumulator(uncompressedSizeInBytes, decompressor.OutputFormat);
        }

        #region Implementation of IBackgroundAccumulator

        public int SizeInBytes
        {
            get { return sizeInBytes; }
        }

        public void Add(byte[] frameData)
        {
            decompressor.Decompress(frameData, 0, frameData.Length, frameBuffer, out bitmapInfo);
            bitmapAccumulator.Add(frameBuffer);
        }

        public BackgroundData GetResult()
        {
            var res = bitmapAccumulator.GetResult();
            return new BackgroundData(Compress(res.Mean), Compress(res.Max));
        }

        private byte[] Compress(byte[] data)
        {
            var compressedSize = compressor.Compress(data, data.Length,
                                                     bitmapInfo, CompressionOptions.MaxJpegQuality, frameBuffer);
            // frameBuffer doubles as the compression output, so the compressed prefix is copied
            // out before the next Compress call overwrites it.
            return frameBuffer.Take(compressedSize).ToArray();
        }
        #endregion
    }
}
