/*
 * Lists codec identifiers as short values, grouped by media (bitmap, JPEG, Bayer, YUV, depth,
 * gyro, sound, skeleton), with uncompressed, LZF, LZ4 and background-subtracted variants.
 */
namespace ellaZa.Codecs
{
    /// <summary>
    /// The short base type matches ItemHeader.TypeId, a short, so a member converts to it without
    /// loss.
    /// </summary>
    public enum CodecTypeId : short
    {
        BitmapUncompressed = 155,
        BitmapSubtractedBackgroundLzf = 154,
        BitmapSubtractedBackgroundLz4 = 153,

        Jpeg = 166,

        BayerUncompressed = 177,
        BayerSubtractedBackgroundLzf = 176,
        BayerSubtractedBackgroundLz4 = 173,

        BayerJpeg = 171,

        YuvUncompressed = 88,
        YuvSubtractedBackgroundLzf = 187,
        YuvSubtractedBackgroundLz4 = 183,
        
        DepthLzf = 299,
        DepthSubtractedBackgroundLzf = 298,
        DepthLz4 = 294,
        DepthSubtractedBackgroundLz4 = 293,

        GyroQuaternionUpsideDown = 501,
        GyroQuaternion = 502,
        
        SoundUncompressed = 301,

        Skeleton = 401,
    }
}
