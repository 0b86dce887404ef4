/*
 * Internal contract, by default access, that compresses or decompresses an input range into an
 * output array and returns an int.
 */
namespace ellaZa.Tools {
	interface IDataCompressor {
		int Compress( byte[] input, int offset, int inputLength, byte[] output, int outputLength );
		int Decompress( byte[] input, int offset, int inputLength, byte[] output, int outputLength );
	}
}
