/*
 * Holds two values fixed at construction and compares pairs component by component through the
 * default equality comparers; the hash code and string form are built from the same two
 * components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Immutable pair of two values with value equality.
/// </summary>
internal sealed class Pair6<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [DebuggerHidden]
    public Pair6(T0 a, T1 c)
    {
        first = a;
        second = c;
    }

    public T0 GetFirst()
    {
        return first;
    }

    public T1 GetSecond()
    {
        return second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // Reference equality returns early without comparing the components.
        if (this == obj)
        {
            return true;
        }

        // Only a Pair6 with the same type arguments can be equal; null and other types fail this
        // pattern.
        if (obj is Pair6<T0, T1> other)
        {
            if (EqualityComparer<T0>.Default.Equals(first, other.first))
            {
                return EqualityComparer<T1>.Default.Equals(second, other.second);
            }

            return false;
        }

        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Mixes both component hashes with fixed constants, so equal pairs give equal hashes; the
        // default comparer handles null components.
        return (((-713316928 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(second));
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Null components are passed to the resource format string as null.
        return string.Format(null, ResourceStrings4.GetString(-194573013), new object[2] { (first != null) ? first.ToString() : null, (second != null) ? second.ToString() : null });
    }
}
