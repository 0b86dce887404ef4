using System.Drawing;
using System.Windows;
using SharpDX;

internal static class BitHelper
{
    internal static int ExtractBits(byte rgb, int start, int length)
    {
        int mask = (1 << length) - 1;
        return (rgb >> start) & mask;
    }


    internal static System.Drawing.Color ColorFromBytes(byte low, byte high)
    {
        int r, g, b;

        r = (ExtractBits(low, 2, 5)) << 3;
        g = (ExtractBits(low, 0, 2) << 6) + (ExtractBits(high, 5, 3) << 3);
        b = (ExtractBits(high, 0, 5)) << 3;

        return System.Drawing.Color.FromArgb(ExtractBits(low, 7, 1) * 255, r, g, b);
    }

    /// <summary>
    /// Converts an integer value to its binary representation.
    /// </summary>
    /// <param name="number">Integer value that should be converted.</param>
    /// <returns>32 character string of binary digits.</returns>
    internal static string ToBinaryString32(int number)
    {
        char[] chars = new char[32];

        int digit = 31;
        for (int i = 0; i < 32; ++i, --digit)
        {
            if ((number & (1 << i)) != 0)
                chars[digit] = '1';
            else
                chars[digit] = '0';
        }
        return new string(chars);
    }

    /// <summary>
    /// Converts a short value to its binary representation.
    /// </summary>
    /// <param name="number">Short value that should be converted.</param>
    /// <returns>16 character string of binary digits.</returns>
    internal static string ToBinaryString16(short number)
    {
        char[] chars = new char[16];

        int digit = 15;
        for (int i = 0; i < 16; ++i, --digit)
        {
            if ((number & (1 << i)) != 0)
                chars[digit] = '1';
            else
                chars[digit] = '0';
        }
        return new string(chars);
    }
}
