using System;
using System.IO;
using System.Linq;


internal sealed class ByteBlob2 : ISerializable2
{
    byte[] data = new byte[0];

    public void Execute(Stream stream) => ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "B\"#.WYd(Je", new object[] { this, stream });

    public void Execute(ISerializable2 other) => ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "o!Z!9Yd(J\\", new object[] { this, other });

    public void Read(BinaryReader reader)
    {
        var buf = reader.ReadInt32();
        if (buf < 0)
            throw new NullDataException();

        Stream source = reader.BaseStream;
        if (!source.CanSeek)
        {
            // A non-seekable stream cannot report how many bytes remain, so the block is gathered
            // in chunks. A bogus length then fails at end of stream instead of allocating the full
            // claimed size up front.
            data = ReadInChunks(reader, buf);
            return;
        }
        // On seekable streams, reject a length larger than the bytes left before allocating
        // anything.
        if (buf > source.Length - source.Position)
            throw new NullDataException();

        // Reuse the current array when its size already matches.
        if(data.Length != buf)
            data = new byte[ buf];
        if (reader.Read(data, 0, buf) != buf)
        {
            throw new NullDataException();
        }
    }

    private static byte[] ReadInChunks(BinaryReader reader, int count)
    {
        using (var ms = new MemoryStream())
        {
            var chunk = new byte[81920];
            while (count > 0)
            {
                int n = reader.Read(chunk, 0, Math.Min(chunk.Length, count));
                if (n <= 0)
                    throw new NullDataException();
                ms.Write(chunk, 0, n);
                count -= n;
            }
            return ms.ToArray();
        }
    }

    public void Write(BinaryWriter writer)
    {
        // Int32 length prefix first; Read expects exactly this layout.
        writer.Write(this.data.Length);
        writer.Write(this.data);             
    }

    public override bool Equals(object ob)
    {
        ByteBlob2 f = ob as ByteBlob2;
        if(f == null)
        {
            return false;
        }
        return ((data.Length == f.data.Length) && CollectionHelpers.ArraysEqual(this.data, f.data));
    }

    public override int GetHashCode()
        => data.Length ^ data.Sum(a=> a);
}
