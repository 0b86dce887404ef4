/*
 * Implements IDataCompressor with two methods that ignore their arguments and always return zero.
 */
namespace ellaZa.Tools.Contracts {
	internal abstract class DataCompressorContract : IDataCompressor {
		public int Compress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			return default(int);
		}

		public int Decompress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			return default(int);
		}
	}
}
