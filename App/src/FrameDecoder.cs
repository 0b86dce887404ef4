/*
 * Decodes compressed depth frames using calibration data supplied by the reader. The constructor
 * loads the calibration and optional background statistics, and sizes a frame buffer from the
 * calibration's frame count. It picks a block decoder from the codec type in the reader's version
 * and wraps it in a ZeroPaddingReader of that size. It then decodes the two stored background
 * images in place. Every decode must produce exactly the buffer length, or a NullDataException is
 * thrown.
 */
using System;
using System.Collections.Concurrent;
using evveTix;
using evveTix.CharacterAnimation;
using cytaRia;
using cytaRia.Imaging;
using SharpDX;
using evveTix.CharacterAnimation.ImportExport;
using ellaZa.Codecs;

internal sealed class FrameDecoder : IVideoSource, Codec
{
    private readonly DepthCalibrationData calibrationData;
    private readonly ItemStatistics statistics;
    private readonly IBlockTransform decoder;
    private readonly byte[] frameBuffer;

    public readonly CodecTypeId CodecType;

    public FrameDecoder(IShortReader reader, IPayloadSource backgroundSource)
    {
        calibrationData = new DepthCalibrationData();
        calibrationData.SetPayload(reader.GetPayload());
        statistics = new ItemStatistics();
        // Statistics are read only when the background source has a non-empty payload; otherwise
        // they keep their defaults.
        if (backgroundSource.GetPayload() != null && backgroundSource.GetPayload().Length > 0)
            statistics.Deserialize(backgroundSource.GetPayload());

        // Sized from GetFrameCount, and every decode is checked against this length.
        frameBuffer = new byte[calibrationData.GetFrameCount()];
        this.CodecType = (CodecTypeId)reader.GetVersion();
        switch (this.CodecType)
        {
            case CodecTypeId.DepthLz4:
            case CodecTypeId.DepthSubtractedBackgroundLz4:
                this.decoder = new Lz4Codec();
                break;
            case CodecTypeId.DepthLzf:
            case CodecTypeId.DepthSubtractedBackgroundLzf:
                this.decoder = new WordBuffer();
                break;
        }
        // Placed after the switch, so either codec choice is wrapped with the same target size.
        this.decoder = new ZeroPaddingReader(this.decoder, calibrationData.GetFrameCount());

        // Runs last because DecodeImage needs frameBuffer and the wrapped decoder to be set.
        UpdateBackground();
    }
    public IDepthCalibrationSource GetSettings()
    {
        return calibrationData;
    }
    IVideoConfig IVideoSource.GetFrameHeader()
    {
        return GetSettings();
    }
    public IStatisticsProvider GetDetails()
    {
        return statistics;
    }
    /// <summary>
    /// Decodes into frameBuffer, then copies the bytes into the ushort array at two bytes per
    /// value. For example, 614400 decoded bytes give 307200 depth values. shortDepth must hold at
    /// least len / 2 values.
    /// </summary>
    public int DecodeToUShorts(byte[] frame, int offset, int length, ushort[] shortDepth)
    {
        int len = this.decoder.Decode(frame, offset, length, frameBuffer, frameBuffer.Length);
        if (len != frameBuffer.Length)
            throw new NullDataException();

        Buffer.BlockCopy(frameBuffer, 0, shortDepth, 0, len);
        return len / 2;
    }
    private void UpdateBackground()
    {
        // Both background keys are replaced by their decoded forms. A null or empty key becomes
        // null.
        calibrationData.Background = new BytePairKey(DecodeImage(calibrationData.Background.primaryKey), DecodeImage(calibrationData.Background.secondaryKey));
    }
    private byte[] DecodeImage(byte[] encoded)
    {
        if (encoded != null && encoded.Length != 0)
        {
            byte[] decoded = new byte[frameBuffer.Length];
            if (Decode(encoded, 0, encoded.Length, decoded) != decoded.Length)
                throw new NullDataException();
            return decoded;
        }
        return null;
    }
    public int Decode(byte[] frame, int offset, int length, byte[] output)
    {
        int len = this.decoder.Decode(frame, offset, length, output, output.Length);
        // The result is checked against frameBuffer's length, not output's, so output must be that
        // size; DecodeImage allocates it that way.
        if (len != frameBuffer.Length)
            throw new NullDataException();
        return len;
    }

    /// <summary>
    /// True only for the two background-subtracted codec types.
    /// </summary>
    public bool IsReady()
    {
        return this.CodecType == CodecTypeId.DepthSubtractedBackgroundLzf || this.CodecType == CodecTypeId.DepthSubtractedBackgroundLz4;
    }
    public BitmapFormat GetFormat()
    {
        return default(BitmapFormat);
    }
    public BytePairKey Background
    {
        get { return this.calibrationData.Background; }
    }
    public int GetWidth()
    {
        return calibrationData.GetWidth();
    }
    public int GetHeight()
    {
        return calibrationData.GetHeight();
    }
    public int GetFrameCount()
    {
        return calibrationData.GetFrameCount();
    }
}
