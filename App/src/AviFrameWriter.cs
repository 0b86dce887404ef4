/*
 * Writes fixed-size 32-bit-per-pixel frames into an AVI file through SharpAvi, using an encoder
 * picked from the encoding settings. The constructor checks its arguments, then builds the
 * encoder, the AviWriter and one encoding video stream, in that order. If any of those steps
 * throws, it disposes whatever was already created and rethrows. WriteFrame starts an asynchronous
 * write and keeps its task. WaitForPendingWrite or Dispose then blocks on that task, so
 * WaitForPendingWrite must only be called after a WriteFrame.
 */
using System;
using System.Threading.Tasks;
using SharpAvi;
using SharpAvi.Codecs;
using SharpAvi.Output;
using cytaRia;
using evveTix.Video;

/// <summary>
///   ビデオ ライターを表すクラス
///   IDispose を実装します。
/// </summary>
sealed class AviFrameWriter : IDisposable
{
    #region Fields

    /// <summary>
    /// Bytes in one frame at four bytes per pixel, for example 640 x 480 x 4 = 1,228,800.
    /// </summary>
    private readonly int ThisSize;

    private readonly AviWriter Writer_;

    private readonly IAviVideoStream VideoStream_;

    private readonly IVideoEncoder Encoder_;

    /// <summary>
    /// Task of the most recent frame write; null when no write is pending.
    /// </summary>
    private Task WriteTask_;

    #endregion

    #region Initialization

    public AviFrameWriter(string pathname, int width, int height, double frameRate, int frameCount, AviEncodingSettings encodingSettings)
    {
        if (string.IsNullOrEmpty(pathname))
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603030));
        if (width <= 0)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603035));
        if (height <= 0)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603024));
        if (frameRate <= 0 || frameRate > 10000)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603509));

        // Any failure below leaves a partly built object, so Dispose releases what exists before
        // the exception propagates.
        try
        {
            ThisSize = width * height * 4;
            Encoder_ = CreateEncoder(width, height, frameRate, frameCount, encodingSettings ?? new AviEncodingSettings());
            Writer_ = new AviWriter(pathname);
            Writer_.FramesPerSecond = (decimal)frameRate;
            // The true argument hands ownership of the encoder to the stream; width and height are
            // set on the two lines that follow.
            VideoStream_ = Writer_.AddEncodingVideoStream(Encoder_, true, 1, 1);
            VideoStream_.Width = width;
            VideoStream_.Height = height;
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Uncompressed and Motion JPEG get their own encoders. Every other codec id goes to a VCM
    /// MPEG-4 encoder, built through the single-threaded wrapper's factory; if construction throws,
    /// the error is logged and the factory returns null.
    /// </summary>
    private static IVideoEncoder CreateEncoder(int frameWidth, int frameHeight, double frameRate, int frameCount, AviEncodingSettings encodingSettings)
    {
        if (encodingSettings.VideoCodec == CodecIds.Uncompressed)
        {
            return new UncompressedVideoEncoder(frameWidth, frameHeight);
        }
        if (encodingSettings.VideoCodec == CodecIds.MotionJpeg)
        {
            return new MJpegWpfVideoEncoder(frameWidth, frameHeight, encodingSettings.VideoEncodingQuality);
        }
        return new SingleThreadedVideoEncoderWrapper(() =>
            {
                try
                {
                    return new Mpeg4VcmVideoEncoder(frameWidth, frameHeight, frameRate, frameCount, encodingSettings.VideoEncodingQuality, new[] { encodingSettings.VideoCodec });
                }
                catch (Exception ex)
                {
                    TempLogger.Log(ResourceStrings4.GetString(-194603087), new object[] { ex.ToString() });
                    return null;
                }
            });
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Waits for a pending write before closing the writer, so no frame is cut off; the finally
    /// block closes the writer even if Wait throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (WriteTask_ != null)
            {
                WriteTask_.Wait();
                WriteTask_ = null;
            }
        }
        finally
        {
            if (Writer_ != null)
            {
                Writer_.Close();
            }
            // The video stream owns the encoder once created; otherwise release it here.
            if (VideoStream_ == null)
            {
                DisposableHelper.SafeDispose(Encoder_);
            }
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Longer buffers are accepted, but only the first ThisSize bytes are written, and every frame
    /// is passed with the key-frame flag set.
    /// </summary>
    public void WriteFrame(byte[] data)
    {
        if (data == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194603514));
        if (data.Length < ThisSize)
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603503));
        WriteTask_ = VideoStream_.WriteFrameAsync(true, data, 0, ThisSize);
    }
    public void WaitForPendingWrite()
    {
        WriteTask_.Wait();
        WriteTask_ = null;
    }

    #endregion
}
