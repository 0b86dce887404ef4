/*
 * Walks an inclusive range of frames in a frame sequence. Create builds a reader for the sequence,
 * MoveNext seeks the sequence to each next index, and Read and GetItem go through that reader.
 * Dispose disposes the sequence itself, not the reader.
 */
using System;

internal sealed class FrameRangeCursor : IDisposable
{
    private readonly IFrameSequence sequence;

    private readonly FrameReader reader;

    private readonly int length;

    private readonly int start;

    private readonly int end;

    private int index;

    private FrameRangeCursor(IFrameSequence sequence, FrameReader reader, int first, int last)
    {
        this.sequence = sequence;
        this.reader = reader;
        // The index starts one before the first frame, so the first MoveNext lands on the first
        // frame.
        SetIndex(first - 1);
        start = first;
        end = last;
        // The range is inclusive: first 0 and last 9 give a length of 10.
        length = end - start + 1;
    }

    public static FrameRangeCursor Create(IFrameSequence sequence, int firstFrame, int? lastFrame)
    {
        FrameReader frameReader = FrameReader.Create(sequence);
        if (frameReader != null)
        {
            // With no last frame given, the range runs to the final frame, frame count minus one.
            int last = lastFrame ?? sequence.GetFrameCount() - 1;
            return new FrameRangeCursor(sequence, frameReader, firstFrame, last);
        }
        // Returns null when no reader can be made for the sequence, so callers must check for
        // null.
        return null;
    }

    public IStatisticsCounter GetItem()
    {
        return reader.GetFilter();
    }

    public int Length()
    {
        return length;
    }

    public int Start()
    {
        return start;
    }

    public int End()
    {
        return end;
    }

    public int Index()
    {
        return index;
    }

    private void SetIndex(int value)
    {
        index = value;
    }

    public bool MoveNext()
    {
        int next = Index() + 1;
        SetIndex(next);
        // The index is stored even past the end, so after the last frame Index returns end + 1,
        // and each later call moves it further and returns false.
        if (next > end)
        {
            return false;
        }
        if (!sequence.TrySeek(Index()))
        {
            // A failed seek inside the range throws, with the index formatted into the message,
            // instead of returning false.
            throw new NullDataException(string.Format(ResourceStrings4.GetString(-194703750), Index()));
        }
        return true;
    }

    public int Read(Action<byte[], int, int> act)
    {
        return reader.ReadFrame(act);
    }

    public void Dispose()
    {
        sequence.Dispose();
    }
}
