/*
 * Code Contracts class for IJpegCompressorFactory, tied to it by ContractClassFor; Create only
 * throws and states no conditions.
 */
using System;

namespace ellaZa.Codecs.ImageLike.Color.Contracts
{
    using System.Diagnostics.Contracts;

    [ContractClassFor(typeof(IJpegCompressorFactory))]
    abstract class JpegCompressorFactoryContract : IJpegCompressorFactory
    {
        public IJpegCompressor Create()
        {
            throw new NotImplementedException();
        }
    }
}
