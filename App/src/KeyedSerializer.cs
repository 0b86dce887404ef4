/*
 * Serializes an object as a sequence of keyed byte records, one per registered entry, written in
 * registration order and ended by a zero key. Deserialize reads records until that terminator or
 * the end of the stream, and passes each record to the deserializer registered for its key.
 * Records with unknown keys are read and dropped. AreEqual and ComputeHash serialize through the
 * same entries and work on those bytes, so two objects count as equal exactly when every
 * serializer produces identical bytes for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class KeyedSerializer<T> where T : class
{
    /// <summary>
    /// Kept as a list so Serialize writes entries in the order they were registered.
    /// </summary>
    private readonly List<EntryRecord> _entries = new List<EntryRecord>();

    /// <summary>
    /// Keys must be positive to round-trip, because Deserialize stops at the first key of zero or
    /// less. Registering a key a second time throws ArgumentException.
    /// </summary>
    public void Register(int key, Func<T, byte[]> serializer, Action<T, byte[]> deserializer)
    {
        var existing = FindEntry(key);
        if (existing.HasValue)
            throw new ArgumentException(ResourceStrings4.GetString(-194580042) + key.ToString(), ResourceStrings4.GetString(-194580010));

        var entry = new EntryRecord();
        entry.key = key;
        entry.serializer = serializer;
        entry.deserializer = deserializer;
        _entries.Add(entry);
    }

    public void Serialize(T item, BinaryWriter writer)
    {
        foreach (var entry in _entries)
        {
            var data = entry.serializer(item);
            writer.Write(entry.key);
            // BinaryWriter.Write(byte[]) writes no length of its own, so the length goes first.
            // For example, key 5 with 3 bytes takes 4+4+3 = 11 bytes.
            writer.Write(data.Length);
            writer.Write(data);
        }
        writer.Write(0);
    }

    public void Deserialize(T item, BinaryReader reader)
    {
        while (true)
        {
            var key = ReadKey(reader);
            // Stops either at the written terminator or at a clean end of stream.
            if (!key.HasValue || key.Value <= 0)
                break;

            int length = reader.ReadInt32();
            var data = new byte[length];
            // A short read means the record was truncated, and this throws NullDataException.
            if (reader.Read(data, 0, length) != length)
                throw new NullDataException();

            var entry = FindEntry(key.Value);
            // The bytes of an unknown key have already been consumed, so reading continues in step
            // with the next record.
            if (entry.HasValue)
                entry.Value.deserializer(item, data);
        }
    }

    public bool AreEqual(T first, T second)
    {
        if (first == null)
            return second == null;
        if (second == null)
            return false;

        foreach (var entry in _entries)
        {
            var firstData = entry.serializer(first);
            var secondData = entry.serializer(second);
            if (!BinaryExtensions.ByteArrayEquals(firstData, secondData))
                return false;
        }
        return true;
    }

    /// <summary>
    /// XOR of the per-entry hashes; with no entries the result is 0, and a null item also gives 0.
    /// </summary>
    public int ComputeHash(T item)
    {
        if (item == null)
            return 0;

        int hash = 0;
        foreach (var entry in _entries)
        {
            var data = entry.serializer(item);
            hash ^= BinaryExtensions.ByteArrayHash(data);
        }
        return hash;
    }

    /// <summary>
    /// Wrapping each entry in a nullable makes a missing key come back as null rather than as a
    /// default record with key 0.
    /// </summary>
    private EntryRecord? FindEntry(int key)
    {
        return _entries
            .Where(entry => entry.key == key)
            .Select(entry => new EntryRecord?(entry))
            .FirstOrDefault();
    }

    private int? ReadKey(BinaryReader reader)
    {
        var buffer = new byte[4];
        // Zero bytes read means a clean end of stream; between 1 and 3 bytes means the stream is
        // truncated.
        int read = reader.Read(buffer, 0, buffer.Length);
        if (read == 0)
            return null;
        if (read != buffer.Length)
            throw new NullDataException();
        return BitConverter.ToInt32(buffer, 0);
    }

    private struct EntryRecord
    {
        public int key;
        public Func<T, byte[]> serializer;
        public Action<T, byte[]> deserializer;
    }
}
