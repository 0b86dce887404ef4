/*
 * Implements IBufferOperations with methods that accept their arguments and leave the blob
 * unchanged.
 */
using System;
using System.Collections.Generic;

internal sealed class NoOpPoseSink : IBufferOperations
{
    public void SetRange(ByteBlob blob, int start, int count)
    {
    }

    public void SetValues(ByteBlob blob, IReadOnlyList<int> values)
    {
    }

    public void MapValues(ByteBlob blob, Func<int, int> map, int count)
    {
    }
}
