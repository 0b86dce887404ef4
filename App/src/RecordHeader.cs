/*
 * Reads fixed-layout record headers from a DmxReader2 stream, one after another.
 */
using System;

public sealed class RecordHeader
{
    public int nameLength;

    public int descriptionLength;

    public Guid Id;

    public string Name;

    public string Description;

    /// <summary>
    /// Reads the fields in stream order: two Int32 lengths, a 16-byte Guid, then the name and the
    /// description, each read using its own stored length.
    /// </summary>
    public static RecordHeader Read(DmxReader2 reader)
    {
        RecordHeader header = new RecordHeader();
        header.nameLength = reader.Reader.ReadInt32();
        header.descriptionLength = reader.Reader.ReadInt32();
        header.Id = new Guid(reader.Reader.ReadBytes(16));
        header.Name = reader.GetString(header.nameLength);
        header.Description = reader.GetString(header.descriptionLength);
        return header;
    }

    /// <summary>
    /// The reader advances with each header, so a count of 0 returns an empty array.
    /// </summary>
    public static RecordHeader[] ReadMany(DmxReader2 reader, int count)
    {
        RecordHeader[] headers = new RecordHeader[count];
        for (int i = 0; i < count; i++)
        {
            headers[i] = RecordHeader.Read(reader);
        }
        return headers;
    }
}
