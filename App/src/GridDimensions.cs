/*
 * Holds three integers, exposed through frame and error accessor names and width, height and depth
 * setters, alongside extra data handled by a shared keyed serializer. The three values give a byte
 * size of three bytes per cell. They are written to and read from a byte array in a fixed order,
 * and they also drive equality and hashing.
 */
using System.IO;
using cytaRia;

internal sealed class GridDimensions : IStatisticsCounter
{
    private int width;
    private int height;
    private int depth;

    private static readonly KeyedSerializer< GridDimensions > serializer = new KeyedSerializer< GridDimensions >();

    public int GetTotalFrames()
    {
        // GetTotalFrames, GetDroppedFrames and GetErrorCount return width, height and depth
        // respectively; all other members reach the fields through these accessors.
        return width;
    }

    public void SetWidth( int value )
    {
        width = value;
    }

    public int GetDroppedFrames()
    {
        return height;
    }

    public void SetHeight( int value )
    {
        height = value;
    }

    public int GetErrorCount()
    {
        return depth;
    }

    public void SetDepth( int value )
    {
        depth = value;
    }

    public int GetByteSize()
    {
        return ComputeByteSize( GetTotalFrames(), GetErrorCount(), GetDroppedFrames() );
    }

    public static int ComputeByteSize( int width, int depth, int height )
    {
        // For example, width 4, height 2 and depth 3 give 4 × 3 × 2 × 3 = 72.
        return width * depth * height * 3;
    }

    internal byte[] Serialize()
    {
        BinaryWriter writer = MemoryStreamBag.AquireWriter();
        // The write order is width, height, depth and then the keyed data; Deserialize reads in
        // the same order, so the two must change together.
        writer.Write( GetTotalFrames() );
        writer.Write( GetDroppedFrames() );
        writer.Write( GetErrorCount() );
        serializer.Serialize( this, writer );
        return MemoryStreamBag.Release( writer );
    }

    internal void Deserialize( byte[] data )
    {
        if ( data == null )
        {
            // A null array is rejected before any field changes.
            throw new NullDataException();
        }

        using ( MemoryStream stream = new MemoryStream( data ) )
        {
            // leaveOpen is true, so the reader does not close the stream; the outer using block
            // disposes of it.
            using ( BinaryReader reader = new BinaryReader( stream, MemoryStreamBag.DefaultEncoding, true ) )
            {
                SetWidth( reader.ReadInt32() );
                SetHeight( reader.ReadInt32() );
                SetDepth( reader.ReadInt32() );
                serializer.Deserialize( this, reader );
            }
        }
    }

    public override bool Equals( object obj )
    {
        GridDimensions other = obj as GridDimensions;
        if ( other == null )
        {
            return false;
        }

        return GetTotalFrames() == other.GetTotalFrames()
            && GetDroppedFrames() == other.GetDroppedFrames()
            && GetErrorCount() == other.GetErrorCount()
            && serializer.AreEqual( this, other );
    }

    public override int GetHashCode()
    {
        // XOR of the three values and the serializer hash, so objects equal under Equals hash the
        // same.
        return GetTotalFrames() ^ GetDroppedFrames() ^ GetErrorCount() ^ serializer.ComputeHash( this );
    }
}
