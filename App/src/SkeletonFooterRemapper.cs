using System;
using System.Collections.Generic;

/// <summary>
/// Rewrites a skeleton track's stored footer (CalibrationResult2) for remapped frames: the first
/// frame becomes the first new slot whose source frame lies in the old range, and the sample count
/// the number of new slots whose source frame does.
/// </summary>
internal sealed class SkeletonFooterRemapper : IBufferOperations
{
    public void SetRange(ByteBlob blob, int start, int count)
    {
        Remap(blob, i => start + i, count);
    }

    public void SetValues(ByteBlob blob, IReadOnlyList<int> values)
    {
        Remap(blob, i => values[i], values == null ? 0 : values.Count);
    }

    public void MapValues(ByteBlob blob, Func<int, int> map, int count)
    {
        Remap(blob, map, count);
    }

    private static void Remap(ByteBlob blob, Func<int, int> map, int count)
    {
        // An empty or null payload is left untouched, as IndexRemapper does.
        if (blob.GetPayload() == null || blob.GetPayload().Length == 0)
        {
            return;
        }
        var result = new CalibrationResult2();
        result.Deserialize(blob.GetPayload());
        int first = -1;
        int samples = 0;
        for (int i = 0; i < count; i++)
        {
            int source = map(i);
            if (source >= result.GetFirstFrame() && source < result.GetFirstFrame() + result.GetSampleCount())
            {
                if (first < 0)
                {
                    first = i;
                }
                samples++;
            }
        }
        result.SetFirstFrame(Math.Max(first, 0));
        result.SetSampleCount(samples);
        blob.SetData(result.Serialize());
    }
}
