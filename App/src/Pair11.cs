/*
 * An immutable pair of two values with value equality. Two pairs are equal when both items compare
 * equal under the default comparers for their types. The hash combines both item hashes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair11<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly T0 item0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly T1 item1;

    [DebuggerHidden]
    public Pair11(T0 item0, T1 item1)
    {
        this.item0 = item0;
        this.item1 = item1;
    }
    public T0 First()
    {
        return item0;
    }
    public T1 Second()
    {
        return item1;
    }
    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        var b = obj as Pair11<T0, T1>;
        // Without an == overload this is a reference check, so the same instance returns true at
        // once.
        if (this == b) return true;
        if (b != null && EqualityComparer<T0>.Default.Equals(item0, b.item0) && EqualityComparer<T1>.Default.Equals(item1, b.item1)) {
            return true;
        }
        return false;
    }
    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (58158916 + EqualityComparer<T0>.Default.GetHashCode(item0)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(item1);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // A null item formats as empty text; for example, a null second item of a pair holding 5
        // gives "(5, )".
        return string.Format(null, "({0}, {1})", item0 == null ? null : item0.ToString(), item1 == null ? null : item1.ToString());
    }
}
