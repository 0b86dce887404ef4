using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using velveMex;
using cytaRia;
using static velveMex.VideoRotationExtensions;

/// <summary>
/// Represents the basic properties of a single image obtained from a sensor.
/// </summary>
internal sealed class VideoFrame : CameraConfigBase, IColorFormatSource, IVideoConfig {
    /// <summary>
    /// Set by SetPixelFormat or CopyFrom, and written to the payload as an int right after the base
    /// fields.
    /// </summary>
    private PixelFormat3 pixelFormat;

    private static readonly KeyedSerializer<VideoFrame> serializer;

    static VideoFrame() {
        serializer = new KeyedSerializer<VideoFrame>();
    }

    /// <summary>
    /// The pixel format is copied only when the source also exposes a color format; otherwise the
    /// current value is kept.
    /// </summary>
    public override void CopyFrom(IVideoConfig source) {
        base.CopyFrom(source);

        var colorSource = source as IColorFormatSource;
        if (colorSource != null) {
            SetPixelFormat(colorSource.GetColorFormat());
        }
    }

    public PixelFormat3 GetColorFormat() {
        return pixelFormat;
    }

    public void SetPixelFormat(PixelFormat3 format) {
        pixelFormat = format;
    }

    /// <summary>
    /// A helper to get the total size of this data, for writing purposes
    /// </summary>
    public override int GetFrameCount() {
        // Byte count of one frame for the current width, height and format. For example, 640x480
        // Yuv422 gives 614400 bytes and I420 gives 460800.
        switch (GetColorFormat()) {
            case PixelFormat3.Yuv422:
                return GetWidth() * GetHeight() * 2;                        // 2 bytes per pixel

            case PixelFormat3.I420:
                // Multiply before dividing so that the odd half-pixel count is not truncated
                // early.
                return GetWidth() * GetHeight() * 3 / 2;                    // 1.5 bytes per pixel for planar

            default:
                // Only these two formats have a size; any other format throws instead of returning
                // a guess.
                throw new NotSupportedException($"Data size for pixel PixelFormat {GetColorFormat()} is not defined.");
        }
    }

    /// <summary>
    /// In-memory serialization to a buffer
    /// </summary>
    /// <returns></returns>
    public override byte[] GetPayload() {
        // Fixed field order: base fields, then the pixel format as an int, then the keyed fields.
        // SetPayload must read them back in the same order.
        var writer = MemoryStreamBag.AquireWriter();

        WriteTo(writer);

        writer.Write((int)GetColorFormat());

        serializer.Serialize(this, writer);

        return MemoryStreamBag.Release(writer);
    }

    /// <summary>
    /// Deserialize from a memory buffer
    /// </summary>
    /// <param name="buffer"></param>
    public override void SetPayload(byte[] buffer) {
        // A null buffer is rejected here rather than letting the MemoryStream constructor fail.
        if (buffer == null) {
            throw new NullDataException();
        }

        using (var inMemoryStream = new MemoryStream(buffer))
        using (var reader = new BinaryReader(inMemoryStream, MemoryStreamBag.DefaultEncoding, true)) {
            this.ReadFrom(reader);

            this.SetPixelFormat((PixelFormat3)reader.ReadInt32());

            serializer.Deserialize(this, reader);
        }
    }

    public override bool Equals(object obj) {
        // The base comparison runs first, so equal frames also need equal base fields, pixel
        // format and keyed fields.
        if (!(base.Equals(obj))) {
            return false;
        }

        var typedObj = obj as VideoFrame;
        if (typedObj == null) {
            return false;
        }

        return
            this.GetColorFormat() == typedObj.GetColorFormat()
            && serializer.AreEqual(this, typedObj)
            ;
    }

    public override int GetHashCode() {
        var baseHash = base.GetHashCode();

        // Combines the same three parts that Equals compares, so equal objects always get equal
        // hashes.
        return baseHash
            ^ (int)GetColorFormat()
            ^ serializer.ComputeHash(this)
            ;
    }

    /// <summary>
    /// Creates a new object that reflects application of VideoRotation
    /// </summary>
    /// <returns></returns>
    public override IVideoConfig Clone() {
        // With no rotation the same instance is returned, not a copy, so callers must not change
        // the result.
        if (GetRotation() == default(VideoRotation)) {
            return this;
        }

        var rotatedDesc = new VideoFrame();
        rotatedDesc.CopyFrom(this);
        rotatedDesc.SetRotation(default(VideoRotation));

        var size = this.GetRotation().SwapHorizontalAndVerticalIfNeeded(rotatedDesc.GetWidth(), rotatedDesc.GetHeight());
        rotatedDesc.SetOffsetX(size.Item1);
        rotatedDesc.SetOffsetY(size.Item2);

        var depthRange = this.GetRotation().SwapHorizontalAndVerticalIfNeeded(rotatedDesc.GetFocalLength(), rotatedDesc.GetDistortion());
        rotatedDesc.SetMinDepth(depthRange.Item1);
        rotatedDesc.SetMaxDepth(depthRange.Item2);

        return rotatedDesc;
    }
}
