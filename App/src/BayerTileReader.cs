/*
 * Loads a header from the reader's payload and optional statistics from a second source, then
 * decodes the header's two background images. Each decode runs the bitmap converter into one
 * shared tile buffer and rearranges it into a Bayer layout in the caller's array. The
 * constructor's order matters: the header must hold its payload before the buffer is sized from
 * its width and height, and background decoding comes last because it uses both. Each Decode call
 * overwrites the shared buffer.
 */
using cytaRia.Imaging;

internal sealed class BayerTileReader : IVideoSource, Codec
{
    private readonly VideoOrientation header;
    private readonly ItemStatistics statistics;
    private readonly IBitmapConverter converter;
    private readonly byte[] tileBuffer;
    public readonly short formatId;

    public BayerTileReader(IShortReader reader, IPayloadSource statisticsSource, IBitmapConverter converter)
    {
        this.converter = converter;
        header = new VideoOrientation();
        header.SetPayload(reader.GetPayload());
        // The tile buffer is sized to one image of the header's dimensions, and every decoded tile is
        // written into it.
        tileBuffer = new byte[new BitmapInfo { Width = header.GetWidth(), Height = header.GetHeight(), Format = GetFormat() }.ImageSizeInBytes];
        statistics = new ItemStatistics();
        // Statistics are read only from a non-null, non-empty payload; otherwise they stay as
        // newly constructed.
        if (statisticsSource.GetPayload() != null)
        {
            if (statisticsSource.GetPayload().Length != 0)
            {
                statistics.Deserialize(statisticsSource.GetPayload());
            }
        }
        formatId = reader.GetVersion();
        // This must follow the tile buffer allocation, since DecodeImage calls Decode, which
        // writes into that buffer.
        DecodeBackground();
    }

    public IColorFilterSource GetTileInfo()
    {
        return header;
    }

    IVideoConfig IVideoSource.GetFrameHeader()
    {
        return GetTileInfo();
    }

    public IStatisticsProvider GetDetails()
    {
        return statistics;
    }

    private void DecodeBackground()
    {
        // Both keys are replaced by their decoded images; a null or empty key stays null.
        header.Background = new BytePairKey(DecodeImage(header.Background.primaryKey), DecodeImage(header.Background.secondaryKey));
    }

    private byte[] DecodeImage(byte[] data)
    {
        if (data != null && data.Length != 0)
        {
            var info = new BitmapInfo
            {
                Width = header.GetWidth(),
                Height = header.GetHeight(),
                Format = GetFormat()
            };
            var image = new byte[info.ImageSizeInBytes];
            // Decode reports the tile buffer's length. Both arrays are sized from the same width,
            // height and format, so this check fails only if the converter's format has changed
            // since construction.
            if (Decode(data, 0, data.Length, image) != image.Length)
            {
                throw new NullDataException();
            }
            return image;
        }
        return null;
    }

    public int Decode(byte[] source, int offset, int length, byte[] destination)
    {
        BitmapInfo info;
        converter.Convert(source, offset, length, tileBuffer, out info);
        ImageConverters.BayerFromTile(tileBuffer, header.GetWidth(), header.GetHeight(), destination);
        // The result is the tile buffer size, not a count of bytes written to the destination.
        return tileBuffer.Length;
    }

    public BitmapFormat GetFormat()
    {
        return converter.GetFormat();
    }

    public bool IsReady()
    {
        return false;
    }

    public BytePairKey Background
    {
        get { return header.Background; }
    }

    /// <summary>
    /// The dimension and frame-count getters all read from the header loaded in the constructor.
    /// </summary>
    public int GetWidth()
    {
        return GetTileInfo().GetWidth();
    }

    public int GetHeight()
    {
        return GetTileInfo().GetHeight();
    }

    public int GetFrameCount()
    {
        return GetTileInfo().GetFrameCount();
    }
}
