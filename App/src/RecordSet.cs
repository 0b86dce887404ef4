/*
 * Holds a track kind, an optional payload byte array and a list of versioned records, and can be
 * built as a copy of another skeleton package. It writes and reads them in a fixed layout: a start
 * marker, the kind as a short, the payload, the entries and an end marker. Writing throws unless
 * every entry is in band for the kind, and reading applies the same check. Equality and hashing
 * cover all three parts.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class RecordSet : ISerializable2, ISkeletonPackage, IPayloadSource
{
    private ellaZa.Format.TrackKind kind;
    private byte[] payload;
    public readonly List<VersionedRecord> entries = new List<VersionedRecord>();

    [System.Runtime.CompilerServices.SpecialName]
    public ellaZa.Format.TrackKind GetHeader() => kind;
    
    public RecordSet() { }
    
    public RecordSet(ISkeletonPackage source)
    {
        SetKind(source.GetHeader());
        if (source.GetPayload() != null)
        {
            // The payload goes into a new array, so later changes to the source's array do not
            // reach this set.
            SetPayload(new byte[source.GetPayload().Length]);
            source.GetPayload().CopyTo(GetPayload(), 0);
        }
        foreach (IShortReader e in source.GetStreams())
        {
            entries.Add(new VersionedRecord(e));
        }
    }
    
    public void SetKind(ellaZa.Format.TrackKind value) => kind = value;
    
    [System.Runtime.CompilerServices.SpecialName]
    public byte[] GetPayload() => payload;
    
    public void SetPayload(byte[] value) => payload = value;

    private bool AreEntriesInBand()
    {
        // An empty entry list counts as invalid, so an empty set can neither be written nor
        // accepted on read.
        if (entries.Count == 0) return false;
        foreach (var entry in entries) if (entry == null || !BandLookup.IsInBand(entry.GetVersion(), GetHeader())) return false;
        return true;
    }

    void ISerializable2.Write(BinaryWriter writer)
    {
        if (!AreEntriesInBand()) throw new ArgumentException(ResourceStrings4.GetString(-194704083));
        
        writer.Write((ushort)0x543C);
        writer.Write((short)GetHeader());
        BinaryExtensions.WriteByteArray(writer, GetPayload());
        BinarySerializationExtensions.WriteAll(entries, writer);
        writer.Write((ushort)0x3E54);
    }

    void ISerializable2.Read(BinaryReader reader)
    {
        BinaryExtensions.ReadExpectedUInt16(reader, 0x543C);
        SetKind((ellaZa.Format.TrackKind)reader.ReadInt16());
        SetPayload(BinaryExtensions.ReadByteArray(reader));
        BinarySerializationExtensions.ReadAll(entries, reader);
        BinaryExtensions.ReadExpectedUInt16(reader, 0x3E54);
        // The band check runs only after the end marker is read, so the whole record is consumed
        // before the data is rejected.
        if (!AreEntriesInBand()) throw new NullDataException();
    }
    
    public override bool Equals(object obj) => obj is RecordSet other && GetHeader() == other.GetHeader() && BinaryExtensions.ByteArrayEquals(GetPayload(), other.GetPayload()) && BinarySerializationExtensions.ContentEquals(entries, other.entries);

    public override int GetHashCode() => ((short)GetHeader() ^ BinaryExtensions.ByteArrayHash(GetPayload())) ^ BinarySerializationExtensions.GetContentHash(entries);

    /// <summary>
    /// This returns the entries list itself, not a copy, so later changes to entries show through.
    /// </summary>
    IReadOnlyList<IShortReader> ISkeletonPackage.GetStreams() => entries;
}
