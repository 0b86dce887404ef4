/*
 * Hides either codec encoding or a plain byte copy behind one delegate, which Decode invokes.
 * Stream info is built by swapping the config's background pair for encoded copies, writing the
 * config payload into a record tagged with the Jpeg codec id, and then putting the original pair
 * back. The footer carries the serialized statistics.
 */
using System;
using System.Linq;
using cytaRia.Imaging;
using ellaZa.Codecs;

internal sealed class JpegImageWriter : ISessionHost, ISessionSource
{
    private readonly DepthConfig config;
    private readonly IMetadataSource metadata;
    private readonly EncodeCallback encoder;
    private readonly CodecTypeId codecType;
    private bool passThrough;
    private readonly ItemStatistics statistics = new ItemStatistics();

    public JpegImageWriter(DepthConfig config, BitmapFormat format, IBitmapCodec codec, IMetadataSource metadata = null)
    {
        this.config = config;
        this.metadata = metadata;
        codecType = CodecTypeId.Jpeg;
        var bitmapInfo = new BitmapInfo
        {
            Width = config.GetWidth(),
            Height = config.GetHeight(),
            Format = format
        };
        // IsValid reports this flag, so it returns false for a writer built with a codec.
        SetPassThrough(false);
        // Quality and bitmap info are captured when the writer is built, so later changes to the
        // config's index do not reach the encoder.
        int quality = config.GetIndex().Value;
        encoder = (source, length, destination) => codec.Encode(source, length, bitmapInfo, quality, destination);
    }

    public JpegImageWriter(DepthConfig config, IMetadataSource metadata = null)
    {
        this.config = config;
        this.metadata = metadata;
        codecType = CodecTypeId.Jpeg;
        // A copy-only writer reports true from IsValid.
        SetPassThrough(true);
        encoder = (source, length, destination) =>
        {
            // The copy needs a destination of at least length bytes.
            Buffer.BlockCopy(source, 0, destination, 0, length);
            return length;
        };
    }

    public bool IsValid()
    {
        return passThrough;
    }

    private void SetPassThrough(bool value)
    {
        passThrough = value;
    }

    public ellaZa.Format.TrackKind GetHeader()
    {
        return ellaZa.Format.TrackKind.Color;
    }

    public IIndexedSource GetSource()
    {
        return config;
    }

    public ItemStatistics GetSession()
    {
        return statistics;
    }

    public VersionedRecord GetStreamInfo()
    {
        return BuildStreamInfo(metadata);
    }

    public ByteBlob GetFooter()
    {
        var footer = new ByteBlob();
        footer.SetData(statistics.Serialize());
        return footer;
    }

    public int Decode(byte[] source, int length, byte[] destination)
    {
        return encoder(source, length, destination);
    }

    private VersionedRecord BuildStreamInfo(IMetadataSource source)
    {
        var savedBackground = config.Background;
        try
        {
            // The swap exists only so that config.GetPayload below serializes the encoded
            // backgrounds.
            config.Background = new BytePairKey(EncodeBackground(config.Background.primaryKey), EncodeBackground(config.Background.secondaryKey));
            var record = new VersionedRecord(source);
            record.SetVersion((short)codecType);
            record.SetData(config.GetPayload());
            return record;
        }
        finally
        {
            // The original pair is restored even when encoding or record building throws.
            config.Background = savedBackground;
        }
    }

    private byte[] EncodeBackground(byte[] data)
    {
        if (data != null && data.Length != 0)
        {
            // Output must fit in twice the input size. For 1000 input bytes the buffer holds 2000,
            // and a result of 300 yields a 300-byte array.
            var buffer = new byte[data.Length * 2];
            int count = Decode(data, data.Length, buffer);
            return buffer.Take(count).ToArray();
        }
        // A null or empty background stays null.
        return null;
    }

    private delegate int EncodeCallback(byte[] source, int length, byte[] destination);
}
