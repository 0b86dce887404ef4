using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Immutable pair with value equality on both elements, using the default equality comparers.
/// </summary>
internal sealed class Pair10<T, U>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly U second;

    [DebuggerHidden]
    public Pair10(T element1, U element2)
    {
        first = element1;
        second = element2;
    }

    public T GetFirst()
    {
        return first;
    }

    public U GetSecond()
    {
        return second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        if (!(obj is Pair10<T, U> other))
        {
            return false;
        }

        // The type test has already ruled out null, so the null check never changes the result.
        return ReferenceEquals(this, other) || !(other == null) &&
                                            EqualityComparer<T>.Default.Equals(first, other.first) &&
                                            EqualityComparer<U>.Default.Equals(second, other.second);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Mixes both element hashes in order, so swapping the elements usually gives a different
        // hash; null elements are accepted.
        return ((-654510091 + EqualityComparer<T>.Default.GetHashCode(first)) * (-1521134295)) +
               EqualityComparer<U>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // A null element is passed to the format as null and not as text.
        return string.Format(null, ResourceStrings4.GetString(-194578740),
            new object[] { first == null ? null : first.ToString(), second == null ? null : second.ToString() });
    }
}
