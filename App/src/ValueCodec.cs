/*
 * Converts a sequence of bool, int and double values to text and back, each value as an
 * 11-character token followed by a space, or by CR LF after every fifth. Writing runs Reset, one
 * AddSlot per value, BeginWrite to size the buffer from that count, the write calls, then ToText.
 * Reading runs BeginRead on an Idle instance, then the read calls in the order the values were
 * written, since the caller, not the token, picks the decoder. Methods called in the wrong state
 * throw ProfileLoadException.
 */
using System;

public sealed class ValueCodec
{
    /// <summary>
    /// Idle is set only by the constructor, so BeginRead needs an instance that has never been
    /// Reset or read; Reset enters Counting from any state.
    /// </summary>
    private enum CodecState
    {
        Idle,
        Counting,
        Writing,
        Reading
    }

    private CodecState state;
    /// <summary>
    /// Number of values announced by AddSlot; BeginWrite sizes the output buffer from it.
    /// </summary>
    private int nByteRemain;
    private int nOverflow;
    /// <summary>
    /// Counts the values written so far; every fifth one ends its line with CR LF instead of a
    /// space.
    /// </summary>
    private int nReadByte;
    /// <summary>
    /// Next free index in toRead, and also the length that ToText returns.
    /// </summary>
    private int nReadOffset;
    /// <summary>
    /// Read position in toConvert, moved past each token and the whitespace before it.
    /// </summary>
    private int nConvertedLen;
    private char[] toRead;
    private char[] toConvert;
    private static char[] b64ToChar;
    private static int[] charToB64;

    public ValueCodec()
    {
        state = CodecState.Idle;
        nByteRemain = 0;
        nOverflow = 0;
    }

    public void Reset()
    {
        this.nByteRemain = 0;
        this.nOverflow = 0;
        state = CodecState.Counting;
    }

    public void AddSlot()
    {
        if (state != CodecState.Counting)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }
        this.nByteRemain++;
    }

    /// <summary>
    /// Each value takes 11 characters, and each line of up to five values adds spaces between
    /// values and two line-end characters. With 7 slots FullLines is 2 and LastLineVals 2, giving
    /// 77 value characters, 4 + 1 spaces and 4 line-end characters, 86 in all.
    /// </summary>
    private int GetEnc64CharLength()
    {
        if (state != CodecState.Counting)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        // No slots yields a one-character buffer, and ToText on it returns an empty string.
        if (nByteRemain == 0)
        {
            nOverflow = 1;
            return nOverflow;
        }

        // Divides into lines of five, rounded up, and LastLineVals holds the count on the last
        // line, 5 when it divides evenly; 10 slots give 2 and 5.
        int FullLines = this.nByteRemain / 5;
        int LastLineVals = 5;
        if (nByteRemain % 5 != 0)
        {
            LastLineVals = nByteRemain % 5;
            FullLines++;
        }

        // (FullLines - 1) * 5 + LastLineVals equals nByteRemain, so this line counts 11 characters
        // per value.
        int Ret = ((FullLines - 1) * 5 + LastLineVals) * 11;
        Ret += (FullLines - 1) * 4 + (LastLineVals - 1);
        Ret += FullLines * 2;

        nOverflow = Ret;
        return Ret;
    }

    public void BeginWrite()
    {
        int Size = GetEnc64CharLength();

        if (state != CodecState.Counting)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        state = CodecState.Writing;
        // Sized for the slots counted so far; a value beyond that count does not fit.
        toRead = new char[Size];
        nReadByte = 0;
        nReadOffset = 0;
    }

    public void BeginRead(string bsons64)
    {
        state = (state == CodecState.Idle) ? CodecState.Reading : throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));

        this.toConvert = bsons64.ToCharArray();
        this.nConvertedLen = 0;
    }

    public void WriteBool(bool val)
    {
        if (state != CodecState.Writing)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        // A bool becomes eleven '1' or '0' characters, the same width as an int or double token.
        Set11RepeatChar(val, this.toRead, ref this.nReadOffset);
        nReadByte++;

        // Values 1 to 4 of a line get a trailing space and the fifth gets CR LF; all three write
        // methods share this layout.
        if (nReadByte % 5 != 0)
        {
            toRead[nReadOffset] = ' ';
            nReadOffset++;
        }
        else
        {
            toRead[nReadOffset] = '\r';
            toRead[nReadOffset + 1] = '\n';
            nReadOffset += 2;
        }
    }

    public void WriteInt(int val)
    {
        if (state != CodecState.Writing)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        Encode32BitToRepeatCharBase64(val, this.toRead, ref this.nReadOffset);
        nReadByte++;

        if (nReadByte % 5 != 0)
        {
            toRead[nReadOffset] = ' ';
            nReadOffset++;
        }
        else
        {
            toRead[nReadOffset] = '\r';
            toRead[nReadOffset + 1] = '\n';
            nReadOffset += 2;
        }
    }

    public void WriteDouble(double val)
    {
        if (state != CodecState.Writing)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        EncodeDoubleToRepeatChars(val, this.toRead, ref this.nReadOffset);
        nReadByte++;

        if (nReadByte % 5 != 0)
        {
            toRead[nReadOffset] = ' ';
            nReadOffset++;
        }
        else
        {
            toRead[nReadOffset] = '\r';
            toRead[nReadOffset + 1] = '\n';
            nReadOffset += 2;
        }
    }

    public bool ReadBool()
    {
        return state != CodecState.Reading ? throw new ProfileLoadException(ResourceStrings4.GetString(-194574740)) : GetBoolFromRepeatChar(this.toConvert, ref this.nConvertedLen);
    }

    public int ReadInt()
    {
        if (state != CodecState.Reading)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        return Decode32BitRepeatChars(this.toConvert, ref this.nConvertedLen);
    }

    public double ReadDouble()
    {
        if (state != CodecState.Reading)
        {
            throw new ProfileLoadException(ResourceStrings4.GetString(-194574740));
        }

        return DecodeDoubleFromRepeatChars(this.toConvert, ref this.nConvertedLen);
    }

    public void Flush()
    {
    }

    /// <summary>
    /// Returns only the written part, including the space or CR LF after the last value.
    /// </summary>
    public string ToText()
    {
        return new string(this.toRead, 0, this.nReadOffset);
    }

    private static char ConvertTo64RepeatChar(int Val)
    {
        // Digits outside 0 to 63 become '?'; MakeFiveBytesAfterThree only yields 0 to 63, since
        // each digit has at most six bits.
        return (Val >= 0 && Val <= 63) ? b64ToChar[Val] : '?';
    }

    private static int ConvertFrom64RepeatChar(char Ch)
    {
        return (Ch >= '\0' && Ch < 127) ? charToB64[(int)Ch] : -1;
    }

    /// <summary>
    /// Splits three bytes into four six-bit digits, lowest bits first: digit 0 is the low six bits
    /// of byte 0 and digit 3 the high six bits of byte 2. Bytes FF 00 00 give 63, 3, 0, 0.
    /// </summary>
    private static void MakeFiveBytesAfterThree(byte[] source, int srcoffset, int[] destination, int dstoffset)
    {
        destination[dstoffset] = source[srcoffset] & 0x3F;
        destination[dstoffset + 1] = (int)((source[srcoffset] >> 6) | ((source[srcoffset + 1] & 0x0F) << 2));
        destination[dstoffset + 2] = (int)((source[srcoffset + 1] >> 4) | ((source[srcoffset + 2] & 0x03) << 4));
        destination[dstoffset + 3] = (int)((source[srcoffset + 2] >> 2));
    }

    /// <summary>
    /// Reverses MakeFiveBytesAfterThree, so the digits 63, 3, 0, 0 rebuild the bytes FF 00 00.
    /// </summary>
    private static void MakeThreeBytesAfterFour(int[] source, int srcoffset, byte[] destination, int dstoffset)
    {
        destination[dstoffset] = (byte)(source[srcoffset] | ((source[srcoffset + 1] & 0x03) << 6));
        destination[dstoffset + 1] = (byte)((source[srcoffset + 1] >> 2) | ((source[srcoffset + 2] & 0x0F) << 4));
        destination[dstoffset + 2] = (byte)((source[srcoffset + 2] >> 4) | (source[srcoffset + 3] << 2));
    }

    private static void Set11RepeatChar(bool Val, char[] Dest, ref int DestOffset)
    {
        char ch = Val ? '1' : '0';

        for (int i = 0; i < 11; i++)
        {
            Dest[DestOffset + i] = ch;
        }

        DestOffset += 11;
    }

    /// <summary>
    /// Accepts any nonempty token made only of '0' or only of '1', so a single '1' reads as true
    /// just as eleven do. Mixed digits, any other character or an empty token throw.
    /// </summary>
    private static bool GetBoolFromRepeatChar(char[] Src, ref int SrcOffset)
    {
        string ExStr = ResourceStrings4.GetString(-194574702);

        bool HasZero = false;
        bool HasOne = false;

        // Skips the separator left after the previous token. If only whitespace remains, the index
        // runs past the array and IndexOutOfRangeException is thrown instead.
        while (Src[SrcOffset] == ' ' || Src[SrcOffset] == '\t' || Src[SrcOffset] == '\n' || Src[SrcOffset] == '\r')
        {
            SrcOffset++;
        }

        // A NUL also ends a token. Text written by this class ends every token with a space or
        // line break, so this scan stops inside the array.
        while (Src[SrcOffset] != ' ' && Src[SrcOffset] != '\t' && Src[SrcOffset] != '\n' && Src[SrcOffset] != '\r' && Src[SrcOffset] != 0)
        {
            if (Src[SrcOffset] == '0')
            {
                HasZero = true;
                SrcOffset++;
            }
            else if (Src[SrcOffset] == '1')
            {
                HasOne = true;
                SrcOffset++;
            }
            else
            {
                throw new ProfileLoadException(ExStr);
            }
        }

        if (!HasZero && !HasOne)
        {
            throw new ProfileLoadException(ExStr);
        }

        if (HasZero && HasOne)
        {
            throw new ProfileLoadException(ExStr);
        }

        return HasOne ? true : false;
    }

    /// <summary>
    /// Four little-endian value bytes, four sign bytes and one zero byte make nine bytes, or twelve
    /// digits. Only eleven are written, because the twelfth comes from the zero byte alone. -1
    /// becomes ten 63s followed by 15.
    /// </summary>
    private static void Encode32BitToRepeatCharBase64(int Val, char[] Dest, ref int DestOffset)
    {
        byte[] BytesVal = System.BitConverter.GetBytes(Val);
        byte[] b64DataIn = new byte[9];
        int[] b64DataOut = new int[12];

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(BytesVal);
        }

        // Gives 0xFF for negatives and 0 otherwise, extending the value to 64 bits as the
        // decoder's range check expects.
        byte UpperVal = Val < 0 ? System.Convert.ToByte(255) : System.Convert.ToByte(0);

        for (int i = 0; i < 4; i++)
        {
            b64DataIn[i] = BytesVal[i];
        }

        for (int i = 4; i < 8; i++)
        {
            b64DataIn[i] = UpperVal;
        }

        b64DataIn[8] = 0;

        MakeFiveBytesAfterThree(b64DataIn, 0, b64DataOut, 0);
        MakeFiveBytesAfterThree(b64DataIn, 3, b64DataOut, 4);
        MakeFiveBytesAfterThree(b64DataIn, 6, b64DataOut, 8);

        for (int i = 0; i < 11; i++)
        {
            Dest[DestOffset + i] = ConvertTo64RepeatChar(b64DataOut[i]);
        }

        DestOffset += 11;
    }

    /// <summary>
    /// Takes one to eleven digits and treats the missing trailing ones as zero, so a single digit 5
    /// decodes to 5.
    /// </summary>
    private static int Decode32BitRepeatChars(char[] Src, ref int SrcOffset)
    {
        int IRealLength;
        int[] b64DataIn = new int[12];
        byte[] b64DataOut = new byte[9];
        byte[] BytesVal = new byte[4];
        int i;

        string ExStr = ResourceStrings4.GetString(-194574631);
        string ExStr2 = ResourceStrings4.GetString(-194576128);

        int realLength = 0;
        while (Src[SrcOffset] == ' ' || Src[SrcOffset] == '\t' || Src[SrcOffset] == '\n' || Src[SrcOffset] == '\r')
        {
            SrcOffset++;
        }

        while (Src[SrcOffset] != ' ' && Src[SrcOffset] != '\t' && Src[SrcOffset] != '\n' && Src[SrcOffset] != '\r' && Src[SrcOffset] != 0)
        {
            int v = ConvertFrom64RepeatChar(Src[SrcOffset]);

            // A character outside the table or a twelfth digit throws.
            if (v < 0 || realLength >= 11)
            {
                throw new ProfileLoadException(ExStr);
            }

            b64DataIn[realLength] = v;

            realLength++;
            SrcOffset++;
        }

        if (realLength == 0)
        {
            throw new ProfileLoadException(ExStr);
        }

        IRealLength = realLength;
        for (i = IRealLength; i < 12; i++)
        {
            b64DataIn[i] = 0;
        }

        MakeThreeBytesAfterFour(b64DataIn, 0, b64DataOut, 0);
        MakeThreeBytesAfterFour(b64DataIn, 4, b64DataOut, 3);
        MakeThreeBytesAfterFour(b64DataIn, 8, b64DataOut, 6);

        // Bytes 4 to 7 must each equal the sign fill of byte 3's top bit, as the encoder wrote
        // them. Otherwise the 64-bit value lies outside the int range and ExStr2 is thrown.
        byte ByteOverflow = ((b64DataOut[3] & 0x80) != 0) ? System.Convert.ToByte(255) : System.Convert.ToByte(0);

        for (i = 4; i < 8; i++)
        {
            if (b64DataOut[i] != ByteOverflow)
            {
                throw new ProfileLoadException(ExStr2);
            }
        }

        for (i = 0; i < 4; i++)
        {
            BytesVal[i] = b64DataOut[i];
        }

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(BytesVal);
        }

        return System.BitConverter.ToInt32(BytesVal, 0);
    }

    /// <summary>
    /// Finite values keep their full 64-bit pattern, so -0.0 and subnormals round-trip exactly.
    /// Every NaN, whatever its bits, is written as the same word and reads back as double.NaN.
    /// </summary>
    private static void EncodeDoubleToRepeatChars(double val, char[] Dest, ref int DestOffset)
    {
        int[] b64DataOut = new int[12];
        byte[] b64DataIn = new byte[9];

        if (double.IsNaN(val))
        {
            Dest[DestOffset] = '.';
            Dest[DestOffset + 1] = 'n';
            Dest[DestOffset + 2] = 'a';
            Dest[DestOffset + 3] = 'n';
            Dest[DestOffset + 4] = '_';
            Dest[DestOffset + 5] = '_';
            Dest[DestOffset + 6] = '_';
            Dest[DestOffset + 7] = '_';
            Dest[DestOffset + 8] = '_';
            Dest[DestOffset + 9] = '_';
            Dest[DestOffset + 10] = '_';

            DestOffset += 11;
            return;
        }
        if (double.IsPositiveInfinity(val))
        {
            Dest[DestOffset] = '.';
            Dest[DestOffset + 1] = 'p';
            Dest[DestOffset + 2] = 'o';
            Dest[DestOffset + 3] = 's';
            Dest[DestOffset + 4] = 'i';
            Dest[DestOffset + 5] = 'n';
            Dest[DestOffset + 6] = 'f';
            Dest[DestOffset + 7] = '_';
            Dest[DestOffset + 8] = '_';
            Dest[DestOffset + 9] = '_';
            Dest[DestOffset + 10] = '_';

            DestOffset += 11;
            return;
        }
        if (double.IsNegativeInfinity(val))
        {
            Dest[DestOffset] = '.';
            Dest[DestOffset + 1] = 'n';
            Dest[DestOffset + 2] = 'e';
            Dest[DestOffset + 3] = 'g';
            Dest[DestOffset + 4] = 'i';
            Dest[DestOffset + 5] = 'n';
            Dest[DestOffset + 6] = 'f';
            Dest[DestOffset + 7] = '_';
            Dest[DestOffset + 8] = '_';
            Dest[DestOffset + 9] = '_';
            Dest[DestOffset + 10] = '_';

            DestOffset += 11;
            return;
        }

        byte[] BytesVal = System.BitConverter.GetBytes((double)val);

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(BytesVal);
        }

        // Eight value bytes and one zero byte give twelve digits; the twelfth depends only on the
        // zero byte and is not written.
        for (int i = 0; i < 8; i++)
        {
            b64DataIn[i] = BytesVal[i];
        }

        for (int i = 8; i < 9; i++)
        {
            b64DataIn[i] = 0;
        }

        MakeFiveBytesAfterThree(b64DataIn, 0, b64DataOut, 0);
        MakeFiveBytesAfterThree(b64DataIn, 3, b64DataOut, 4);
        MakeFiveBytesAfterThree(b64DataIn, 6, b64DataOut, 8);

        for (int i = 0; i < 11; i++)
        {
            Dest[DestOffset + i] = ConvertTo64RepeatChar(b64DataOut[i]);
        }

        DestOffset += 11;
    }

    /// <summary>
    /// Unlike the int decoder, this needs exactly eleven digits, since all eight bytes carry value
    /// bits.
    /// </summary>
    private static double DecodeDoubleFromRepeatChars(char[] Src, ref int SrcOffset)
    {
        string ExStr = ResourceStrings4.GetString(-194576023);

        int[] b64DataIn = new int[12];
        byte[] b64DataOut = new byte[9];

        byte[] BytesVal = new byte[8];
        int j;

        while (Src[SrcOffset] == ' ' || Src[SrcOffset] == '\t' || Src[SrcOffset] == '\n' || Src[SrcOffset] == '\r')
        {
            SrcOffset++;
        }

        if (Src[SrcOffset] == '.')
        {
            // Takes the next eleven characters as one word; new string throws
            // ArgumentOutOfRangeException if fewer remain.
            string sv = new string(Src, SrcOffset, 11);

            // A match with one of the three resource strings selects NaN, positive infinity or
            // negative infinity; any other dot word throws.
            if (sv == ResourceStrings4.GetString(-194575969))
            {
                SrcOffset += 11;
                return double.NaN;
            }
            else if (sv == ResourceStrings4.GetString(-194575967))
            {
                SrcOffset += 11;
                return double.PositiveInfinity;
            }
            else if (sv == ResourceStrings4.GetString(-194575949))
            {
                SrcOffset += 11;
                return double.NegativeInfinity;
            }

            throw new ProfileLoadException(ExStr);
        }

        int realLength = 0;
        while (Src[SrcOffset] != ' ' && Src[SrcOffset] != '\t' && Src[SrcOffset] != '\n' && Src[SrcOffset] != '\r' && Src[SrcOffset] != 0)
        {
            int v = ConvertFrom64RepeatChar(Src[SrcOffset]);

            if (v < 0 || realLength >= 11)
            {
                throw new ProfileLoadException(ExStr);
            }

            b64DataIn[realLength] = v;

            realLength++;
            SrcOffset++;
        }

        if (realLength != 11)
        {
            throw new ProfileLoadException(ExStr);
        }

        // The unwritten twelfth digit is set to zero. It only feeds byte 8, which is discarded,
        // while digits 9 and 10 rebuild byte 7.
        b64DataIn[11] = 0;

        MakeThreeBytesAfterFour(b64DataIn, 0, b64DataOut, 0);
        MakeThreeBytesAfterFour(b64DataIn, 4, b64DataOut, 3);
        MakeThreeBytesAfterFour(b64DataIn, 8, b64DataOut, 6);

        for (j = 0; j < 8; j++)
        {
            BytesVal[j] = b64DataOut[j];
        }

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(BytesVal);
        }

        return System.BitConverter.ToDouble(BytesVal, 0);
    }
}
