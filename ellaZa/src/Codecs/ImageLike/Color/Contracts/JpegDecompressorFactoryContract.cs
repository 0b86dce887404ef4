/*
 * Ties an abstract class to IJpegDecompressorFactory with ContractClassFor, so Code Contracts can
 * attach conditions to Create; its body throws NotImplementedException.
 */
using System;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Contracts
{
    using System.Diagnostics.Contracts;

    [ContractClassFor(typeof(IJpegDecompressorFactory))]
    abstract class JpegDecompressorFactoryContract : IJpegDecompressorFactory
    {
        /// <summary>
        /// Placeholder body; only the attached contracts matter.
        /// </summary>
        public IJpegDecompressor Create(BitmapFormat bitmapFormat)
        {
            throw new NotImplementedException();
        }
    }
}
