namespace ellaZa.Tools {
	/// <summary>
	/// LZF block format: a control byte below 32 starts a run of (control + 1) literal bytes;
	/// otherwise its top 3 bits are the match length minus 2 (7 means one more length byte follows)
	/// and its low 5 bits, with the next byte, the distance back minus 1 (up to 8192). Both methods
	/// write at output index 0 and return 0 when the output is too small or the input is corrupt.
	/// </summary>
	public sealed class LZF : IDataCompressor {
		private const int HASH_LOG = 14;
		private const int MAX_LITERAL = 32;
		private const int MAX_OFFSET = 1 << 13;
		private const int MAX_MATCH = (1 << 8) + (1 << 3);

		private readonly int[] hashTable = new int[1 << HASH_LOG];

		public int Compress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			// Positions are stored plus one, so zero marks an empty slot.
			System.Array.Clear(hashTable, 0, hashTable.Length);
			int ip = offset, end = offset + inputLength, op = 0;
			int literalCount = 0, literalControl = 0;
			while(ip < end) {
				if(ip + 2 < end) {
					int hash = Hash(input, ip);
					int reference = hashTable[hash] - 1;
					hashTable[hash] = ip + 1;
					if(reference >= offset && ip - reference <= MAX_OFFSET
						&& input[reference] == input[ip] && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2]) {
						int maxLength = System.Math.Min(MAX_MATCH, end - ip);
						int length = 3;
						while(length < maxLength && input[reference + length] == input[ip + length])
							length++;
						int storedLength = length - 2, distance = ip - reference - 1;
						if(op + (storedLength < 7 ? 2 : 3) > outputLength)
							return 0;
						if(storedLength < 7) {
							output[op++] = (byte)((storedLength << 5) | (distance >> 8));
						} else {
							output[op++] = (byte)((7 << 5) | (distance >> 8));
							output[op++] = (byte)(storedLength - 7);
						}
						output[op++] = (byte)distance;
						literalCount = 0;
						for(int k = 1; k < length && ip + k + 2 < end; k++)
							hashTable[Hash(input, ip + k)] = ip + k + 1;
						ip += length;
						continue;
					}
				}
				if(literalCount == 0) {
					if(op >= outputLength)
						return 0;
					literalControl = op++;
				}
				if(op >= outputLength)
					return 0;
				output[op++] = input[ip++];
				output[literalControl] = (byte)literalCount++;
				if(literalCount == MAX_LITERAL)
					literalCount = 0;
			}
			return op;
		}

		public int Decompress(byte[] input, int offset, int inputLength, byte[] output, int outputLength) {
			int ip = offset, end = offset + inputLength, op = 0;
			while(ip < end) {
				int control = input[ip++];
				if(control < MAX_LITERAL) {
					int count = control + 1;
					if(op + count > outputLength || ip + count > end)
						return 0;
					System.Buffer.BlockCopy(input, ip, output, op, count);
					ip += count;
					op += count;
				} else {
					int length = control >> 5;
					if(length == 7) {
						if(ip >= end)
							return 0;
						length += input[ip++];
					}
					if(ip >= end)
						return 0;
					int reference = op - ((control & 0x1f) << 8) - 1 - input[ip++];
					length += 2;
					if(reference < 0 || op + length > outputLength)
						return 0;
					// Byte by byte, since a match may overlap the bytes it produces.
					for(int k = 0; k < length; k++)
						output[op++] = output[reference++];
				}
			}
			return op;
		}

		private static int Hash(byte[] data, int position) {
			uint value = (uint)(data[position] << 16 | data[position + 1] << 8 | data[position + 2]);
			return (int)((value * 2654435761u) >> (32 - HASH_LOG));
		}
	}
}
