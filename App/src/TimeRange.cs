/*
 * Holds a start, end and step in ticks and serializes them as a fixed-size record with a trailing
 * marker that Read checks. Equality and hashing use all three values.
 */
using System.IO;

internal sealed class TimeRange : ISerializable2
{
    private long startTicks;
    private long endTicks;
    private long stepTicks;

    public long StartTicks()
    {
        return startTicks;
    }

    public void SetStartTicks(long value)
    {
        startTicks = value;
    }

    public long EndTicks()
    {
        return endTicks;
    }

    public void SetEndTicks(long value)
    {
        endTicks = value;
    }

    public long StepTicks()
    {
        return stepTicks;
    }

    public void SetStepTicks(long value)
    {
        stepTicks = value;
    }

    public static int RecordSize()
    {
        // Three Int64 fields at 8 bytes each plus one UInt32 marker at 4 bytes give 28 bytes,
        // matching what Write emits.
        return 28;
    }

    public void Write(BinaryWriter writer)
    {
        writer.Write(StartTicks());
        writer.Write(EndTicks());
        writer.Write(StepTicks());
        // The marker is written after the three fields; Read expects it in the same place, so both
        // methods must keep this field order.
        writer.Write(1868915817u);
    }

    public void Read(BinaryReader reader)
    {
        SetStartTicks(reader.ReadInt64());
        SetEndTicks(reader.ReadInt64());
        SetStepTicks(reader.ReadInt64());
        BinaryExtensions.ReadExpectedUInt32(reader, 1868915817u);
    }

    public override bool Equals(object obj)
    {
        TimeRange other = obj as TimeRange;
        if (other == null)
        {
            return false;
        }
        return StartTicks() == other.StartTicks() && EndTicks() == other.EndTicks() && StepTicks() == other.StepTicks();
    }

    public override int GetHashCode()
    {
        // Equal ranges always produce equal hashes, as Equals requires.
        return StartTicks().GetHashCode() ^ EndTicks().GetHashCode() ^ StepTicks().GetHashCode();
    }
}
