/*
 * Chains a sequence after itself n times lazily; zero or negative n yields an empty array.
 */
using System.Collections.Generic;
using System.Linq;

internal static class SequenceExtensions2
{
  public static IEnumerable<T> Repeat<T>(this IEnumerable<T> source, int n)
  where T : class
  {
    if (n <= 0) return new T[0];
    var result = source;
    for (var i = 1; i < n; i++)
      result = result.Concat(source);
    return result;
  }
}
