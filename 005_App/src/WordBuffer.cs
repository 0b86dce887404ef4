/// <summary>
/// Defines the <see cref="WordBuffer" />: the LZF block codec of the "Lzf" stream types. A control
/// byte below 32 starts (control + 1) literal bytes; otherwise its top 3 bits are the match length
/// minus 2 (7: one more length byte follows) and its low 5 bits with the next byte the distance
/// back minus 1. Both directions write from output index 0; the last argument is the output
/// capacity (the callers pass the output's length), and 0 is returned when it is too small or the
/// input is corrupt.
/// </summary>
internal sealed class WordBuffer : IBlockTransform
{
    /// <summary>
    /// Defines the words: the compressor's hash table, input position + 1 per 3-byte hash.
    /// </summary>
    private readonly ulong[] words = new ulong[16384];

    /// <summary>
    /// Initializes a new instance of the <see cref="WordBuffer"/> class.
    /// </summary>
    public WordBuffer()
    {
    }

    public int Encode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        System.Array.Clear(words, 0, words.Length);
        int end = inputOffset + count;
        int position = inputOffset;
        int written = 1;
        int literals = 0;
        while (position < end)
        {
            int match = 0, distance = 0;
            if (position + 2 < end)
            {
                int slot = HashAt(input, position);
                long candidate = (long)words[slot] - 1;
                words[slot] = (ulong)(position + 1);
                distance = position - (int)candidate - 1;
                if (candidate >= inputOffset && distance < 8192)
                {
                    int longest = System.Math.Min(264, end - position);
                    while (match < longest && input[candidate + match] == input[position + match])
                        match++;
                }
            }
            if (match >= 3)
            {
                if (written + 3 > outputOffset)
                    return 0;
                // Closes the literal run (or takes back its unused control byte).
                if (literals == 0)
                    written--;
                else
                    output[written - literals - 1] = (byte)(literals - 1);
                literals = 0;
                int stored = match - 2;
                output[written++] = (byte)((System.Math.Min(stored, 7) << 5) | (distance >> 8));
                if (stored >= 7)
                    output[written++] = (byte)(stored - 7);
                output[written++] = (byte)distance;
                written++;
                for (int k = 1; k < match && position + k + 2 < end; k++)
                    words[HashAt(input, position + k)] = (ulong)(position + k + 1);
                position += match;
                continue;
            }
            if (written >= outputOffset)
                return 0;
            output[written++] = input[position++];
            if (++literals == 32)
            {
                output[written - 33] = 31;
                literals = 0;
                written++;
            }
        }
        if (literals == 0)
            written--;
        else
            output[written - literals - 1] = (byte)(literals - 1);
        return written;
    }

    public int Decode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        int end = inputOffset + count;
        int position = inputOffset;
        int written = 0;
        while (position < end)
        {
            int control = input[position++];
            if (control < 32)
            {
                int run = control + 1;
                if (written + run > outputOffset || position + run > end)
                    return 0;
                System.Buffer.BlockCopy(input, position, output, written, run);
                position += run;
                written += run;
                continue;
            }
            int length = control >> 5;
            if (length == 7)
            {
                if (position >= end)
                    return 0;
                length += input[position++];
            }
            if (position >= end)
                return 0;
            int source = written - ((control & 0x1f) << 8) - 1 - input[position++];
            length += 2;
            if (source < 0 || written + length > outputOffset)
                return 0;
            // Byte by byte, because a match may overlap the bytes it produces.
            while (length-- > 0)
                output[written++] = output[source++];
        }
        return written;
    }

    private static int HashAt(byte[] data, int position)
    {
        uint value = (uint)(data[position] << 16 | data[position + 1] << 8 | data[position + 2]);
        return (int)((value * 2654435761u) >> 18);
    }
}
