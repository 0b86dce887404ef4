/*
 * Adapts the LZ4Sharp compressor and decompressor, created once in the constructor, to
 * IDataCompressor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using LZ4Sharp;

namespace ellaZa.Tools {
	[SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
	internal sealed class LZ4 : IDataCompressor {
		private readonly ILZ4Compressor compressor;
		private readonly ILZ4Decompressor decompressor;

		public LZ4() {
			compressor = LZ4CompressorFactory.CreateNew();
			decompressor = LZ4DecompressorFactory.CreateNew();
		}

		public int Compress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			// Returns the library's result, and the output is written from index 0; outputLength
			// is not passed on.
			return compressor.Compress(input, offset, inputLength, output, 0);
		}

		public int Decompress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			// Here the output array comes before the count in the library call, with inputLength
			// as the last argument.
			return decompressor.Decompress(input, offset, output, 0, inputLength);
		}
	}
}
