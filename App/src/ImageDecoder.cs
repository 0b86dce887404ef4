/*
 * Decodes compressed images through an injected bitmap converter and checks each result against
 * the width and height held in a DepthConfig loaded from a reader's payload. The constructor loads
 * that config, reads statistics from a second payload when it has bytes, takes the codec type from
 * the reader's version and then decodes both halves of the background key. After construction,
 * Background holds decoded pixels rather than compressed bytes. Decode reports a converter
 * exception or a dimension mismatch as 0, and the private ConfigureData overload turns any length
 * other than the full image size into a NullDataException.
 */
using System;
using cytaRia.Imaging;
using ellaZa.Codecs;

/// <summary>
/// Class to decompress clip frames and the background images of a clip
/// </summary>
internal sealed class ImageDecoder : IVideoSource, Codec
{
    private readonly DepthConfig motionCaptureSessionData;
    private readonly ItemStatistics codec;
    private readonly IBitmapConverter benchmarkCodec;
    public readonly CodecTypeId CodecType;

    public ImageDecoder(IShortReader mode, IPayloadSource recordingOptions, IBitmapConverter codec)
    {
        this.motionCaptureSessionData = new DepthConfig();
        // The payload has to be loaded first, because the width and height used by every later
        // decode come from it.
        this.motionCaptureSessionData.SetPayload(mode.GetPayload());
        this.benchmarkCodec = codec;
        this.codec = new ItemStatistics();
        // If the payload is null or empty, the statistics object stays as newly constructed.
        if (recordingOptions.GetPayload() != null)
        {
            if (recordingOptions.GetPayload().Length > 0)
            {
                this.codec.Deserialize(recordingOptions.GetPayload());
            }
        }
        this.CodecType = (CodecTypeId)mode.GetVersion();
        // This must run last in the constructor: decoding needs the config's dimensions and the
        // converter's format.
        this.ConfigureData();
    }

    public IIndexedSource GetSettings()
    {
        return this.motionCaptureSessionData;
    }

    IVideoConfig IVideoSource.GetFrameHeader()
    {
        return this.GetSettings();
    }

    public IStatisticsProvider GetDetails()
    {
        return this.codec;
    }

    private void ConfigureData()
    {
        // Each half is decoded on its own, so a null or empty half becomes null instead of
        // throwing, while the other half can still decode.
        this.motionCaptureSessionData.Background = new BytePairKey(this.ConfigureData(this.motionCaptureSessionData.Background.primaryKey), this.ConfigureData(this.motionCaptureSessionData.Background.secondaryKey));
    }

    /// <summary>
    /// to decompress bytes.
    /// </summary>
    /// <param name="rgb24">bytes.</param>
    /// <returns>decompressed bytes.</returns>
    private byte[] ConfigureData(byte[] rgb24)
    {
        if (rgb24 == null || rgb24.Length == 0)
        {
            return null;
        }

        // The buffer is sized from the config's dimensions, not from the compressed input. Decode
        // must fill it exactly for the result to be accepted.
        BitmapInfo format = new BitmapInfo { Width = this.motionCaptureSessionData.GetWidth(), Height = this.motionCaptureSessionData.GetHeight(), Format = this.GetFormat() };
        byte[] bytes = new byte[format.ImageSizeInBytes];
        // A short decode or a size mismatch counts as corrupt data, because Decode signals
        // both as 0.
        if (Decode(rgb24, 0, rgb24.Length, bytes) != bytes.Length)
        {
            throw new NullDataException();
        }

        return bytes;
    }

    /// <summary>
    /// To decompress clips.
    /// </summary>
    /// <param name="comp">Compressed clips</param>
    /// <param name="compOffset">Compressed offset for clips</param>
    /// <param name="compLength">Compressed length for clips</param>
    /// <param name="dest">destination to hold clips after decompression</param>
    /// <returns>length of decompressed video</returns>
    public int Decode(byte[] comp, int compOffset, int compLength, byte[] dest)
    {
        try
        {
            BitmapInfo format;
            // The converter reports the dimensions it found in the data. Those, not the buffer
            // size, decide whether the frame matches this clip.
            int length = this.benchmarkCodec.Convert(comp, compOffset, compLength, dest, out format);
            if (format.Width != this.motionCaptureSessionData.GetWidth() || format.Height != this.motionCaptureSessionData.GetHeight())
            {
                return 0;
            }
            else
            {
                return length;
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public BitmapFormat GetFormat()
    {
        return this.benchmarkCodec.GetFormat();
    }

    public bool IsReady()
    {
        return false;
    }

    public BytePairKey Background
    {
        get
        {
            return this.motionCaptureSessionData.Background;
        }
    }

    public int GetWidth()
    {
        return this.motionCaptureSessionData.GetWidth();
    }

    public int GetHeight()
    {
        return this.motionCaptureSessionData.GetHeight();
    }

    public int GetFrameCount()
    {
        // This is the byte size of one frame: at 3 bytes per pixel and 640 by 480, it gives 3 ×
        // 640 × 480 = 921600.
        return this.GetFormat().BytesPerPixel() * this.GetWidth() * this.GetHeight();
    }
}
