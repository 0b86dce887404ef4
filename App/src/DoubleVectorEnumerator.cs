/*
 * Walks a DoubleVector by index. The position starts at -1, before the first element. The length
 * is captured at construction, and MoveNext throws if the vector's length later differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using evveTix.Optimization;

internal sealed class DoubleVectorEnumerator : IEnumerator
{
    private DoubleVector refVar;
    private int count;
    private int maxsize;

    public DoubleVectorEnumerator(DoubleVector v)
    {
        this.refVar = v;
        this.count = -1;
        // This captured length is what MoveNext compares against to spot a vector that changed
        // size.
        this.maxsize = refVar.Length();
    }

    public double GetCurrent()
    {
        if (count < 0 || count >= maxsize)
        {
            throw new InvalidOperationException();
        }

        return refVar[count];
    }

    object IEnumerator.Current
    {
        get { return this.GetCurrent(); }
    }

    public bool MoveNext()
    {
        if (this.maxsize != refVar.Length())
        {
            throw new InvalidOperationException();
        }

        this.count++;

        if (this.count >= this.maxsize)
        {
            // Pinned at the end so further MoveNext calls keep returning false and Current keeps
            // throwing.
            this.count = this.maxsize;

            return false;
        }
        else
        {
            return true;
        }
    }

    public void Reset()
    {
        // Reset does not re-read the length, so a resized vector still makes the next MoveNext
        // throw.
        this.count = -1;
    }
}
