using System.IO;

// Copyable, serializable block of bytes.
internal sealed class ByteBlob : ISerializable2, IPayloadSource
{
    private byte[] data;

    public ByteBlob()
    {
    }

    public ByteBlob(IPayloadSource source)
    {
        // A source with a null payload leaves data null; otherwise the bytes are copied, so later
        // edits to the source do not reach this blob.
        if (source.GetPayload() != null)
        {
            SetData(new byte[source.GetPayload().Length]);
            source.GetPayload().CopyTo(GetPayload(), 0);
        }
    }

    public byte[] GetPayload()
    {
        return this.data;
    }

    public void SetData(byte[] value)
    {
        this.data = value;
    }

    void ISerializable2.Write(BinaryWriter writer)
    {
        // The read side expects these same two markers around the array and checks them, so both
        // methods must change together.
        writer.Write((ushort)26940);
        BinaryExtensions.WriteByteArray(writer, GetPayload());
        writer.Write((ushort)15977);
    }

    void ISerializable2.Read(BinaryReader reader)
    {
        BinaryExtensions.ReadExpectedUInt16(reader, 26940);
        SetData(BinaryExtensions.ReadByteArray(reader));
        BinaryExtensions.ReadExpectedUInt16(reader, 15977);
    }

    public override bool Equals(object obj)
    {
        ByteBlob other = obj as ByteBlob;
        if (other == null)
        {
            return false;
        }
        // Equality covers content, not identity, so two blobs holding equal bytes compare equal.
        return BinaryExtensions.ByteArrayEquals(GetPayload(), other.GetPayload());
    }

    public override int GetHashCode()
    {
        return BinaryExtensions.ByteArrayHash(GetPayload());
    }
}
