/*
 * Null-checking helpers that report whether a list or array is non-empty, compare two byte arrays
 * element by element, and append the tail of a string to a StringBuilder.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class CollectionHelpers
{
    internal static bool HasItems<T>(System.Collections.Generic.List<T> list)
    {
        if (list == null)
        {
            // A null list throws instead of counting as empty.
            throw new ArgumentNullException();
        }
        return list.Count > 0;
    }

    internal static bool HasElements<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }
        return array.Length > 0;
    }

    internal static bool ArraysEqual(byte[] a, byte[] b)
    {
        if (a == null || b == null)
        {
            throw new ArgumentNullException();
        }
        // The same reference returns true at once; otherwise differing lengths return false before
        // the element loop runs.
        if (a == b)
        {
            return true;
        }
        if (a.Length != b.Length)
        {
            return false;
        }
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }

    internal static StringBuilder AppendSubstring(StringBuilder builder, string value, int startIndex)
    {
        // Appends from startIndex to the end of value; a startIndex equal to value.Length appends
        // nothing.
        return builder.Append(value, startIndex, value.Length - startIndex);
    }
}
