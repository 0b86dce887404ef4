/*
 * Links an abstract class to IJpegCompressor through ContractClassFor, which gives Code Contracts
 * a place to state the interface's conditions; each body throws NotImplementedException.
 */
using System;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Contracts
{
    using System.Diagnostics.Contracts;

    [ContractClassFor(typeof(IJpegCompressor))]
    abstract class JpegCompressorContract : IJpegCompressor
    {
        /// <summary>
        /// Contract holders are never run; the bodies only satisfy the interface.
        /// </summary>
        public int Compress(byte[] image, int length, BitmapInfo info, int quality, byte[] outBuffer)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetBufferForCompression(BitmapInfo info)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// CompressBuffer takes no BitmapInfo; in JpegCompressor it uses the size and format stored
        /// by the previous GetBufferForCompression call.
        /// </summary>
        public int CompressBuffer(int quality, byte[] outBuffer)
        {
            throw new NotImplementedException();
        }
    }
}
