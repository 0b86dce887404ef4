/*
 * Compresses the background key pair of a depth calibration with an LZ4 block transform and wraps
 * the calibration payload in a versioned stream record tagged with a codec id. The constructor
 * picks that id from the background-subtraction flag. GetStreamInfo builds the record from the
 * metadata source given at construction, and GetFooter serializes the statistics object that
 * GetSession returns. The pose sequence below sets its tolerances before the base option handling
 * runs.
 */
using System.Linq;

sealed class DepthFrameCompressor : ISessionHost, ISessionSource
{
    private readonly DepthCalibrationData capture;
    private readonly IMetadataSource preview;
    private readonly byte[] backgroundBuffer;
    private readonly ellaZa.Codecs.CodecTypeId MotionType;
    private readonly IBlockTransform lz4 = new Lz4Codec();
    private readonly ItemStatistics statistics = new ItemStatistics();
    /// <summary>
    /// Создать новый источник данных глубины
    /// </summary>
    /// <param name="isBackgroundSubtracted"></param>
    /// <param name="calibration"></param>
    /// <param name="preview"></param>
    public DepthFrameCompressor(bool isBackgroundSubtracted, DepthCalibrationData calibration, IMetadataSource preview = null)
    {
        capture = calibration;
        this.preview = preview;
        backgroundBuffer = new byte[calibration.GetFrameCount()];
        // The chosen codec id is later cast to short and stored as the record version.
        MotionType = isBackgroundSubtracted
            ? ellaZa.Codecs.CodecTypeId.DepthSubtractedBackgroundLz4
            : ellaZa.Codecs.CodecTypeId.DepthLz4;
    }

    /// <returns>Ложь</returns>
    public bool IsValid() => false;

    public ellaZa.Format.TrackKind GetHeader() => ellaZa.Format.TrackKind.Depth;

    /// <summary>
    /// Вернуть источник захваченных данных
    /// </summary>
    /// <returns></returns>
    public IDepthCalibrationSource GetSource() => capture;

    /// <summary>
    /// Получить статистику
    /// </summary>
    /// <returns></returns>
    public ItemStatistics GetSession() => statistics;

    public VersionedRecord GetStreamInfo() => EncodeCapturedImage(preview);

    public ByteBlob GetFooter()
    {
        var footer = new ByteBlob();
        footer.SetData(statistics.Serialize());
        return footer;
    }

    /// <summary>
    /// Метод прокладки для сжатия захваченных данных
    /// </summary>
    /// <param name="data"></param>
    /// <param name="length"></param>
    /// <param name="destination"></param>
    /// <returns></returns>
    public int Decode(byte[] data, int length, byte[] destination) => lz4.Encode(data, 0, length, destination, destination.Length);

    private VersionedRecord EncodeCapturedImage(IMetadataSource preview)
    {
        VersionedRecord returnValue = null;
        // The original background is kept so the finally block can restore it even if compression
        // or payload creation throws.
        var background = capture.Background;
        try
        {
            // Each key is compressed on its own, and a null or empty key becomes null.
            capture.Background = new BytePairKey(MaybeProcessFrame(capture.Background.primaryKey), MaybeProcessFrame(capture.Background.secondaryKey));
            var result = new VersionedRecord(preview);
            result.SetVersion((short)MotionType);
            // The payload is taken while the compressed background is set on the calibration.
            result.SetData(capture.GetPayload());
            returnValue = result;
        }
        finally
        {
            capture.Background = background;
        }
        // Сжать кадр, если он не пуст
        byte[] MaybeProcessFrame(byte[] input)
        {
            if (input is null || input.Length == 0) return null;
            // The buffer is twice the input size, so a 1000-byte key gets a 2000-byte buffer, and
            // that length is passed as the capacity.
            var result = new byte[input.Length * 2];
            var actualLength = Decode(input, input.Length, result);
            // The result is trimmed to the length the codec returned, so 612 bytes written into a
            // 2000-byte buffer yield a 612-byte array.
            return result.Take(actualLength).ToArray();
        }
        return returnValue;
    }
}

public sealed class CharacterPoseController2 : PoseSequence
{
    protected override void ApplyOptions(CharacterViewport settings)
    {
        // Both values are set before the base call, so they are already in place when it runs.
        Tolerance = 1e-5;
        Epsilon = 1e-4f;
        base.ApplyOptions(settings);
    }

    public override void OnPoseApplied(evveTix.CharacterAnimation.Pose3D pose) => ApplyFootLimits(pose);
}
