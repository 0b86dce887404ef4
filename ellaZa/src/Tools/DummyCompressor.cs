/*
 * Pass-through IDataCompressor: both methods copy inputLength bytes from input at offset to the
 * start of output and return that count, or return 0 without copying when outputLength is smaller.
 */
using System;
using LZ4Sharp;

namespace ellaZa.Tools {
	internal class DummyCompressor : IDataCompressor {
		public int Compress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			if(outputLength < inputLength)
				return 0;
			Buffer.BlockCopy(input, offset, output, 0, inputLength);
			return inputLength;
		}

		public int Decompress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			if(outputLength < inputLength)
				return 0;
			Buffer.BlockCopy(input, offset, output, 0, inputLength);
			return inputLength;
		}
	}
}
