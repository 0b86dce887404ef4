/*
 * Converts calibration sessions and skeleton frame buffers to and from a binary stream through
 * BinaryWriter and BinaryReader extension methods. Each Write overload has a matching Read that
 * consumes the same fields in the same order, so the two sides must change together. Most reads
 * fill objects or arrays the caller has already sized, and a stored length that differs from the
 * existing one raises CalibrationFormatException. Absent values are stored either as a boolean
 * presence flag or as a -1 or empty-string sentinel. Counts taken from the stream are checked
 * against the remaining bytes before large arrays are allocated.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using velveMex;
using evveTix.ModelData;
using zalleLixMath;
using zalleLixSkeletonModels;

#pragma warning disable CS1591

internal static class CalibrationSerialization
{
    /// <summary>
    /// Capacity goes first so Read can reject a buffer of a different size before touching
    /// anything. The three collections follow in the order Read expects them.
    /// </summary>
    public static void Write(this BinaryWriter writer, SkeletonFrameBuffer value)
    {
        writer.Write(value.GetCapacity());
        writer.Write(value.IsValid);
        Write(writer, value.timestamps);
        Write(writer, value.kinectFrames);
        Write(writer, value.binaryFrames);
    }

    /// <summary>
    /// The target buffer is not resized. It must already have the capacity that was written,
    /// otherwise nothing is changed and the method throws.
    /// </summary>
    public static void Read(this BinaryReader reader, SkeletonFrameBuffer value)
    {
        if (reader.ReadInt32() != value.GetCapacity())
        {
            throw new CalibrationFormatException();
        }
        value.IsValid = reader.ReadBoolean();
        Read(reader, value.timestamps);
        Read(reader, value.kinectFrames);
        Read(reader, value.binaryFrames);
    }

    /// <summary>
    /// Null segment or block arrays are written as empty arrays. A missing endpoint is written as
    /// an empty address and port 0, and Read turns that pair back into null.
    /// </summary>
    public static void Write(this BinaryWriter writer, SessionInfo value)
    {
        writer.Write(value.GetFirstIndex());
        writer.Write(value.GetLastIndex());
        writer.Write(value.IsActive());
        writer.Write(value.GetTimeStamp());
        writer.Write(value.GetRetryCount());
        writer.Write(value.GetMaxRetries());
        Write(writer, value.GetSegments() ?? new CalibrationState[0]);
        // The active flag was written above, and Read uses it to decide whether a block array
        // follows. That is why it must come before the arrays.
        if (value.IsActive())
        {
            Write(writer, value.GetBlocks() ?? new CalibrationParameters[0]);
        }
        writer.Write(value.GetRemoteEndPoint()?.Address?.ToString() ?? string.Empty);
        writer.Write(value.GetRemoteEndPoint()?.Port ?? 0);
    }

    /// <summary>
    /// FirstIndex also serves as the length of the segment and block arrays, so it must be
    /// positive. The stored length prefix of each array must equal it, or the array Read throws.
    /// </summary>
    public static void Read(this BinaryReader reader, SessionInfo value)
    {
        value.SetFirstIndex(reader.ReadInt32());
        if (value.GetFirstIndex() <= 0) throw new CalibrationFormatException();
        value.SetLastIndex(reader.ReadInt32());
        if (value.GetLastIndex() < 0) throw new CalibrationFormatException();
        value.SetActive(reader.ReadBoolean());
        value.SetTimeStamp(reader.ReadDouble());
        value.SetRetryCount(reader.ReadInt32());
        if (value.GetRetryCount() < 0) throw new CalibrationFormatException();
        value.SetMaxRetries(reader.ReadInt32());
        if (value.GetMaxRetries() < 0) throw new CalibrationFormatException();
        // 63 is the smallest serialized CalibrationState: 4+4+4 for rotation, width and height,
        // 8+8 for the offsets, 1 for an empty label, 32 for the plane, and 1+1 for the two absence
        // flags. With FirstIndex 1000, at least 63000 bytes must remain.
        EnsureAvailable(reader, value.GetFirstIndex(), 63);
        value.SetSegments(new CalibrationState[value.GetFirstIndex()]);
        Read(reader, value.GetSegments());
        if (value.IsActive())
        {
            // 29 is the smallest serialized CalibrationParameters: three ints (12), two doubles
            // (16) and one approximation flag (1).
            EnsureAvailable(reader, value.GetFirstIndex(), 29);
            value.SetBlocks(new CalibrationParameters[value.GetFirstIndex()]);
            Read(reader, value.GetBlocks());
        }
        var addrString = reader.ReadString();
        var port = reader.ReadInt32();
        IPAddress addr = null;
        // If the address fails to parse, TryParse leaves addr null, so the endpoint becomes null
        // rather than the read failing.
        if (!string.IsNullOrEmpty(addrString)) IPAddress.TryParse(addrString, out addr);
        // A null address or a port of 0 or less yields no endpoint.
        value.SetRemoteEndPoint(addr != null && port > 0 ? new IPEndPoint(addr, port) : null);
    }

    /// <summary>
    /// Guards an allocation of count items of itemSize bytes each. Counts that are negative or
    /// above int.MaxValue are rejected outright. The byte check applies only to seekable streams;
    /// other streams are trusted to fail later while reading. Because count is a long, count *
    /// itemSize cannot overflow for these ranges.
    /// </summary>
    private static void EnsureAvailable(BinaryReader reader, long count, int itemSize)
    {
        if (count < 0 || count > int.MaxValue)
        {
            throw new CalibrationFormatException();
        }
        var stream = reader.BaseStream;
        if (stream.CanSeek && count * itemSize > stream.Length - stream.Position)
        {
            throw new CalibrationFormatException();
        }
    }

    private static void Write(this BinaryWriter writer, CalibrationParameters[] values)
    {
        // Null and empty are both stored as length 0.
        if (values == null || values.Length == 0)
        {
            writer.Write(0);
            return;
        }
        writer.Write(values.Length);
        for (var i = 0; i < values.Length; i += 1)
        {
            Write(writer, values[i]);
        }
    }

    private static void Read(this BinaryReader reader, CalibrationParameters[] values)
    {
        // The array is preallocated by the caller, and every slot is replaced with a freshly
        // constructed instance.
        if (reader.ReadInt32() != values.Length)
        {
            throw new CalibrationFormatException();
        }
        for (var i = 0; i < values.Length; i += 1)
        {
            values[i] = new CalibrationParameters();
            Read(reader, values[i]);
        }
    }

    /// <summary>
    /// A null focal value is stored as -1. Read maps any negative value back to null, so negative
    /// focal values cannot round-trip.
    /// </summary>
    private static void Write(this BinaryWriter writer, CalibrationParameters value)
    {
        writer.Write((int)value.GetRotation());
        writer.Write(value.GetWidth());
        writer.Write(value.GetHeight());
        writer.Write(value.GetFocalX() ?? -1);
        writer.Write(value.GetFocalY() ?? -1);
        Write(writer, value.GetApproximation());
    }

    private static void Read(this BinaryReader reader, CalibrationParameters value)
    {
        value.SetRotation((VideoRotation)reader.ReadInt32());
        value.SetWidth(reader.ReadInt32());
        // Width and height must be positive. The same check guards CalibrationState, where these
        // values size the depth table.
        if (value.GetWidth() <= 0) throw new CalibrationFormatException();
        value.SetHeight(reader.ReadInt32());
        if (value.GetHeight() <= 0) throw new CalibrationFormatException();
        value.SetFocalX(reader.ReadDouble());
        if (value.GetFocalX() < 0) value.SetFocalX(null);
        value.SetFocalY(reader.ReadDouble());
        if (value.GetFocalY() < 0) value.SetFocalY(null);
        value.SetApproximation(ReadApproximation(reader));
    }

    private static void Write(this BinaryWriter writer, CalibrationState[] values)
    {
        // Unlike the CalibrationParameters overload, this one expects a non-null array.
        writer.Write(values.Length);
        for (var i = 0; i < values.Length; i += 1)
        {
            Write(writer, values[i]);
        }
    }

    private static void Read(this BinaryReader reader, CalibrationState[] values)
    {
        if (reader.ReadInt32() != values.Length)
        {
            throw new CalibrationFormatException();
        }
        for (var i = 0; i < values.Length; i += 1)
        {
            values[i] = new CalibrationState();
            Read(reader, values[i]);
        }
    }

    private static void Write(this BinaryWriter writer, CalibrationState value)
    {
        writer.Write((int)value.GetRotation());
        writer.Write(value.GetWidth());
        writer.Write(value.GetHeight());
        // Null offsets use the same -1 sentinel as the focal values. A null label is written as an
        // empty string and comes back as an empty string, not null.
        writer.Write(value.GetHorizontalOffset() ?? -1);
        writer.Write(value.GetVerticalOffset() ?? -1);
        writer.Write(value.GetLabel() ?? string.Empty);
        Write(writer, value.GetGroundPlane());
        Write(writer, value.GetSkeletonModel());
        Write(writer, value.GetDepthTable());
    }

    private static void Read(this BinaryReader reader, CalibrationState value)
    {
        value.SetRotation((VideoRotation)reader.ReadInt32());
        value.SetWidth(reader.ReadInt32());
        if (value.GetWidth() <= 0) throw new CalibrationFormatException();
        value.SetHeight(reader.ReadInt32());
        if (value.GetHeight() <= 0) throw new CalibrationFormatException();
        value.SetHorizontalOffset(reader.ReadDouble());
        if (value.GetHorizontalOffset() < 0) value.SetHorizontalOffset(null);
        value.SetVerticalOffset(reader.ReadDouble());
        if (value.GetVerticalOffset() < 0) value.SetVerticalOffset(null);
        value.SetLabel(reader.ReadString());
        value.SetGroundPlane(ReadPlane(reader));
        value.SetSkeletonModel(ReadSkeletonModel(reader));
        // The depth table carries no dimensions of its own. It takes the width and height read
        // just above, so their order must be kept.
        value.SetDepthTable(ReadDepthTable(reader, value.GetWidth(), value.GetHeight()));
    }

    /// <summary>
    /// Only the items up to the last segment end are written. SegmentEnds must be non-empty,
    /// because Last throws on an empty sequence.
    /// </summary>
    private static void Write<T>(this BinaryWriter writer, DataBlock<T> block, Action<BinaryWriter, T[], int> writeItems) where T : struct
    {
        writer.Write(block.SegmentCount());
        Write(writer, block.SegmentEnds);
        writeItems(writer, block.Items, block.SegmentEnds.Last());
    }

    /// <summary>
    /// The block's segment count, SegmentEnds length and Items capacity must already match the
    /// stored data. Items beyond the stored count are left as they were.
    /// </summary>
    private static void Read<T>(this BinaryReader reader, DataBlock<T> block, Action<BinaryReader, T[]> readItems) where T : struct
    {
        if (reader.ReadInt32() != block.SegmentCount())
        {
            throw new CalibrationFormatException();
        }
        Read(reader, block.SegmentEnds);
        readItems(reader, block.Items);
    }

    private static int GetSerializedSize<T>(this DataBlock<T> block) where T : struct
    {
        // Counts three ints plus one int per segment, then the full Items capacity at ElementSize
        // bytes each. For example, 2 segments and 10 items of 16 bytes give 5*4 + 160 = 180.
        return (3 + block.SegmentCount()) * 4 + block.Items.Length * DataBlock<T>.ElementSize;
    }

    private static void Write(this BinaryWriter writer, DataBlock<byte> block)
    {
        Write(writer, block, WriteItems);
    }

    private static void Read(this BinaryReader reader, DataBlock<byte> block)
    {
        Read(reader, block, ReadItems);
    }

    private static void WriteItems(BinaryWriter writer, byte[] items, int count)
    {
        // The count is written explicitly because the raw bytes that follow carry no length of
        // their own.
        writer.Write(count);
        writer.Write(items, 0, count);
    }

    private static void ReadItems(BinaryReader reader, byte[] items)
    {
        var count = reader.ReadInt32();
        if (count < 0 || count > items.Length)
        {
            throw new CalibrationFormatException();
        }
        var offset = 0;
        // Stream reads may return fewer bytes than requested, so the loop continues until count
        // bytes arrive. A return of 0 means the stream ended, which is then reported as a format
        // error.
        while (offset < count)
        {
            var read = reader.Read(items, offset, count - offset);
            if (read <= 0)
            {
                break;
            }
            offset += read;
        }
        if (offset != count)
        {
            throw new CalibrationFormatException();
        }
    }

    private static void Write(this BinaryWriter writer, DataBlock<FloatQuad> block)
    {
        Write(writer, block, WriteItems);
    }

    private static void Read(this BinaryReader reader, DataBlock<FloatQuad> block)
    {
        Read(reader, block, ReadItems);
    }

    private static void WriteItems(BinaryWriter writer, FloatQuad[] items, int count)
    {
        writer.Write(count);
        for (var i = 0; i < count; i += 1)
        {
            Write(writer, items[i]);
        }
    }

    /// <summary>
    /// Each FloatQuad takes 16 bytes: four singles read in X, Y, Z, W order.
    /// </summary>
    private static void ReadItems(BinaryReader reader, FloatQuad[] items)
    {
        var count = reader.ReadInt32();
        if (count < 0 || count > items.Length)
        {
            throw new CalibrationFormatException();
        }
        for (var i = 0; i < count; i += 1)
        {
            Read(reader, ref items[i]);
        }
    }

    private static void Write(this BinaryWriter writer, int[] values)
    {
        writer.Write(values.Length);
        for (var i = 0; i < values.Length; i += 1)
        {
            writer.Write(values[i]);
        }
    }

    private static void Read(this BinaryReader reader, int[] values)
    {
        // The caller's array length must match the stored prefix. Only the contents are
        // overwritten.
        if (reader.ReadInt32() != values.Length)
        {
            throw new CalibrationFormatException();
        }
        for (var i = 0; i < values.Length; i += 1)
        {
            values[i] = reader.ReadInt32();
        }
    }

    private static void Write(this BinaryWriter writer, TimeSpan[] values)
    {
        writer.Write(values.Length);
        for (var i = 0; i < values.Length; i += 1)
        {
            Write(writer, values[i]);
        }
    }

    private static void Read(this BinaryReader reader, TimeSpan[] values)
    {
        if (reader.ReadInt32() != values.Length)
        {
            throw new CalibrationFormatException();
        }
        for (var i = 0; i < values.Length; i += 1)
        {
            values[i] = ReadTimeSpan(reader);
        }
    }

    private static void Write(this BinaryWriter writer, TimeSpan value)
    {
        // Storing raw ticks as Int64 keeps the exact value, including negative spans.
        writer.Write(value.Ticks);
    }

    private static TimeSpan ReadTimeSpan(this BinaryReader reader)
    {
        return TimeSpan.FromTicks(reader.ReadInt64());
    }

    private static void Write(this BinaryWriter writer, FloatQuad value)
    {
        writer.Write(value.X);
        writer.Write(value.Y);
        writer.Write(value.Z);
        writer.Write(value.W);
    }

    private static void Read(this BinaryReader reader, ref FloatQuad value)
    {
        value.X = reader.ReadSingle();
        value.Y = reader.ReadSingle();
        value.Z = reader.ReadSingle();
        value.W = reader.ReadSingle();
    }

    private static void Write(this BinaryWriter writer, SkeletonModel? value)
    {
        // The presence flag lets Read return null without consuming an enum value.
        writer.Write(value.HasValue);
        if (value.HasValue)
        {
            writer.Write((int)value.Value);
        }
    }

    private static SkeletonModel? ReadSkeletonModel(this BinaryReader reader)
    {
        if (!reader.ReadBoolean())
        {
            return null;
        }
        return (SkeletonModel)reader.ReadInt32();
    }

    /// <summary>
    /// Four doubles with no flag, so a default Plane is always written in full.
    /// </summary>
    private static void Write(this BinaryWriter writer, Plane value)
    {
        writer.Write(value.A);
        writer.Write(value.B);
        writer.Write(value.C);
        writer.Write(value.D);
    }

    private static Plane ReadPlane(this BinaryReader reader)
    {
        return new Plane
        {
            A = reader.ReadDouble(),
            B = reader.ReadDouble(),
            C = reader.ReadDouble(),
            D = reader.ReadDouble()
        };
    }

    /// <summary>
    /// Each coordinate is narrowed to float, 8 bytes per entry, which drops precision. No length is
    /// written, so AsArray must hold exactly width * height entries of the owning state.
    /// </summary>
    private static void Write(this BinaryWriter writer, IDepthToCameraSpaceTable value)
    {
        writer.Write(value != null);
        if (value == null)
        {
            return;
        }

        foreach (var coord in value.AsArray)
        {
            writer.Write((float)coord.X);
            writer.Write((float)coord.Y);
        }
    }

    private static IDepthToCameraSpaceTable ReadDepthTable(this BinaryReader reader, int width, int height)
    {
        if (!reader.ReadBoolean())
        {
            return null;
        }
        // Multiplying as long avoids int overflow. For example, 512 by 424 gives 217088 entries,
        // so at least 1736704 bytes must remain on a seekable stream.
        var count = (long)width * height;
        EnsureAvailable(reader, count, 8);
        var vAsArray = new Vector2d[count];
        for (var i = 0; i < vAsArray.Length; i += 1)
        {
            vAsArray[i].X = reader.ReadSingle();
            vAsArray[i].Y = reader.ReadSingle();
        }
        return new DepthToCameraSpaceTable(width, height, vAsArray);
    }

    private static void Write(this BinaryWriter writer, IDepthToColorApproximation value)
    {
        writer.Write(value != null);
        if (value == null)
        {
            return;
        }

        writer.Write(value.DepthCoefficient);
        writer.Write(value.HorizontalOffset);
        writer.Write(value.HorizontalXCoefficient);
        writer.Write(value.HorizontalYCoefficient);
        writer.Write(value.VerticalOffset);
        writer.Write(value.VerticalXCoefficient);
        writer.Write(value.VerticalYCoefficient);

        writer.Write((int)value.SpecCalibrationDataKind);
        // The length encodes three cases: -1 for null data, 0 for empty data, and a positive value
        // for the byte count.
        var n = value.SpecCalibrationData?.Length ?? -1;
        writer.Write(n);
        if (n > 0)
        {
            // BinaryWriter.Write(byte[]) emits only the raw bytes, which is why n was written
            // separately just above.
            writer.Write(value.SpecCalibrationData);
        }
    }

    private static IDepthToColorApproximation ReadApproximation(this BinaryReader reader)
    {
        if (!reader.ReadBoolean())
        {
            return null;
        }

        var approximation = new DepthToColorApproximation
        {
            DepthCoefficient = reader.ReadDouble(),
            HorizontalOffset = reader.ReadDouble(),
            HorizontalXCoefficient = reader.ReadDouble(),
            HorizontalYCoefficient = reader.ReadDouble(),
            VerticalOffset = reader.ReadDouble(),
            VerticalXCoefficient = reader.ReadDouble(),
            VerticalYCoefficient = reader.ReadDouble(),

            SpecCalibrationDataKind = (SpecCalibrationDataKind)reader.ReadInt32()
        };

        var n = reader.ReadInt32();
        // This reverses the sentinel written above: a positive n reads that many bytes, 0 gives an
        // empty array, and any negative value gives null.
        approximation.SpecCalibrationData = n > 0 ? reader.ReadBytes(n) : n == 0 ? new byte[0] : null;
        return approximation;
    }
}
