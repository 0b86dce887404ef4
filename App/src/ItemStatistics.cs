/*
 * Stores statistics for one item (three statistical values, four integer counters and a histogram)
 * and converts them to and from bytes. Serialize and Deserialize handle the fixed fields in the
 * same order, then hand the histogram to a keyed serializer registered once in the static
 * constructor under key 1. Equals and GetHashCode cover the same fields plus the keyed part, so
 * two objects that are equal also share a hash code.
 */
using System;
using System.IO;
using cytaRia;
using zalleLixMath;

internal sealed class ItemStatistics : IStatisticsProvider
{
    /// <summary>
    /// Shared by all instances; key 1 maps the histogram to a byte array and back.
    /// </summary>
    private static readonly KeyedSerializer<ItemStatistics> serializer;

    private StatisticalValue positionStats;
    private StatisticalValue velocityStats;
    private StatisticalValue accelerationStats;
    private int frameWidth;
    private int missingCount;
    private int outlierCount;
    private int bitDepth;
    private int[] histogram;

    static ItemStatistics()
    {
        serializer = new KeyedSerializer<ItemStatistics>();
        serializer.Register(1,
            new Func<ItemStatistics, byte[]>(statistics => IntsToBytes(statistics.GetHistogram())),
            new Action<ItemStatistics, byte[]>((statistics, data) => statistics.SetHistogram(BytesToInts(data))));
    }

    public StatisticalValue GetPositionStats()
    {
        return this.positionStats;
    }

    /// <summary>
    /// Writes the field returned by GetPositionStats.
    /// </summary>
    public void SetElapsedStats(StatisticalValue value)
    {
        this.positionStats = value;
    }

    public StatisticalValue GetVelocityStats()
    {
        return this.velocityStats;
    }

    /// <summary>
    /// Writes the field returned by GetVelocityStats.
    /// </summary>
    public void SetSizeStats(StatisticalValue value)
    {
        this.velocityStats = value;
    }

    public StatisticalValue GetAccelerationStats()
    {
        return this.accelerationStats;
    }

    /// <summary>
    /// Writes the field returned by GetAccelerationStats.
    /// </summary>
    public void SetDelayStats(StatisticalValue value)
    {
        this.accelerationStats = value;
    }

    public int GetFrameWidth()
    {
        return this.frameWidth;
    }

    public void SetFrameWidth(int value)
    {
        this.frameWidth = value;
    }

    public int GetMissingCount()
    {
        return this.missingCount;
    }

    /// <summary>
    /// Writes the field returned by GetMissingCount.
    /// </summary>
    public void SetFrameHeight(int value)
    {
        this.missingCount = value;
    }

    public int GetOutlierCount()
    {
        return this.outlierCount;
    }

    /// <summary>
    /// Writes the field returned by GetOutlierCount.
    /// </summary>
    public void SetStride(int value)
    {
        this.outlierCount = value;
    }

    public int GetBitDepth()
    {
        return this.bitDepth;
    }

    public void SetBitDepth(int value)
    {
        this.bitDepth = value;
    }

    public int[] GetHistogram()
    {
        return this.histogram;
    }

    public void SetHistogram(int[] value)
    {
        this.histogram = value;
    }

    internal byte[] Serialize()
    {
        // The write order here must match the read order in Deserialize exactly: three statistical
        // values, frame width, missing count, outlier count, bit depth, then the keyed section.
        BinaryWriter writer = MemoryStreamBag.AquireWriter();
        BinaryExtensions.WriteStatisticalValue(writer, this.positionStats);
        BinaryExtensions.WriteStatisticalValue(writer, this.velocityStats);
        BinaryExtensions.WriteStatisticalValue(writer, this.accelerationStats);
        writer.Write(this.frameWidth);
        writer.Write(this.missingCount);
        writer.Write(this.outlierCount);
        writer.Write(this.bitDepth);
        serializer.Serialize(this, writer);
        return MemoryStreamBag.Release(writer);
    }

    internal void Deserialize(byte[] data)
    {
        // The reader is opened with leaveOpen set, and the outer using block disposes the stream.
        using (var stream = new MemoryStream(data))
        using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
        {
            this.positionStats = BinaryExtensions.ReadStatisticalValue(reader);
            this.velocityStats = BinaryExtensions.ReadStatisticalValue(reader);
            this.accelerationStats = BinaryExtensions.ReadStatisticalValue(reader);
            this.frameWidth = reader.ReadInt32();
            this.missingCount = reader.ReadInt32();
            this.outlierCount = reader.ReadInt32();
            this.bitDepth = reader.ReadInt32();
            serializer.Deserialize(this, reader);
        }
    }

    public override bool Equals(object obj)
    {
        var other = obj as ItemStatistics;
        if (other == null)
            return false;

        // Compares the fixed fields with ==, then lets the keyed serializer compare the histogram
        // part.
        return this.positionStats == other.positionStats
            && this.velocityStats == other.velocityStats
            && this.accelerationStats == other.accelerationStats
            && this.frameWidth == other.frameWidth
            && this.missingCount == other.missingCount
            && this.outlierCount == other.outlierCount
            && this.bitDepth == other.bitDepth
            && serializer.AreEqual(this, other);
    }

    public override int GetHashCode()
    {
        // XOR combines the parts independently of their order. Objects equal under Equals produce
        // the same value, since every compared field contributes.
        return this.positionStats.GetHashCode()
            ^ this.velocityStats.GetHashCode()
            ^ this.accelerationStats.GetHashCode()
            ^ this.frameWidth
            ^ this.missingCount
            ^ this.outlierCount
            ^ this.bitDepth
            ^ serializer.ComputeHash(this);
    }

    private static byte[] IntsToBytes(int[] values)
    {
        // Null and empty both become zero bytes, so when the registered reader runs, a null
        // histogram comes back as an empty array.
        if (values == null || values.Length == 0)
            return new byte[0];

        // Four bytes per value in BitConverter's machine byte order. For example, 2 values give an
        // 8-byte array.
        byte[] result = new byte[values.Length * 4];
        int position = 0;
        for (int i = 0; i < values.Length; i++)
        {
            byte[] bytes = BitConverter.GetBytes(values[i]);
            for (int j = 0; j < 4; j++)
            {
                result[position++] = bytes[j];
            }
        }
        return result;
    }

    private static int[] BytesToInts(byte[] data)
    {
        // One int per four bytes. For example, 8 bytes give 2 values, and an empty array gives an
        // empty result.
        int[] result = new int[data.Length / 4];
        int index = 0;
        for (int offset = 0; offset < data.Length; offset += 4)
        {
            result[index++] = BitConverter.ToInt32(data, offset);
        }
        return result;
    }
}
