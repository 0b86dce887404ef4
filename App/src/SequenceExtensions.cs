/*
 * Repeats a sequence count times through lazy Concat calls, enumerating source again for each
 * copy; a count of zero or less yields empty.
 */
using System.Collections.Generic;
using System.Linq;

internal static class SequenceExtensions
{
    public static IEnumerable<T> RepeatSequence<T>(this IEnumerable<T> source, int count)
        where T : class
    {
        if (count <= 0)
            return new T[0];
        IEnumerable<T> result = source;
        for (int n = 1; n < count; n++)
            result = result.Concat(source);
        return result;
    }
}
