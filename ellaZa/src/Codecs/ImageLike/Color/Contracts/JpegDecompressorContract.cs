/*
 * Code Contracts class for IJpegDecompressor, paired with that interface's ContractClass attribute
 * through ContractClassFor; both members only throw NotImplementedException and declare no
 * conditions.
 */
using System;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Contracts
{
    using System.Diagnostics.Contracts;

    [ContractClassFor(typeof(IJpegDecompressor))]
    abstract class JpegDecompressorContract : IJpegDecompressor
    {
        public BitmapFormat OutputFormat
        {
            get { throw new NotImplementedException(); }
        }

        public int Decompress(byte[] data, int offset, int length, byte[] outBuffer, out BitmapInfo bitmapInfo)
        {
            throw new NotImplementedException();
        }
    }
}
