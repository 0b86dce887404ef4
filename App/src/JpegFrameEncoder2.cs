/*
 * Converts raw frames into a fixed-size pixel buffer and passes frames with a consistent layout to
 * a PixelFormatHolder. On request, it encodes the pair of frames held there with the codec. The
 * first valid frame fixes the width, height, format and stride that later frames must match.
 * ProcessFrame and Encode both use _buffer as scratch space, so their calls must not overlap.
 */
using System;
using System.Linq;
using cytaRia.Imaging;

    internal sealed class JpegFrameEncoder2 : IFrameInfo
    {
        private static readonly cytaRia.TraceWriter Log = new cytaRia.TraceWriter(ResourceStrings4.GetString(-194579535));

        private readonly byte[] _buffer;
        private readonly IBitmapConverter _converter;
        private readonly IBitmapCodec _codec;
        private readonly PixelFormatHolder _frames;
        private BitmapInfo _frameInfo;
        private readonly int _size;

        public JpegFrameEncoder2(int size, IBitmapConverter converter, IBitmapCodec codec)
        {
            _size = size;
            // Scratch space for both the conversion output and the encoder output, sized to
            // exactly one converted frame.
            _buffer = new byte[size];
            _converter = converter;
            _codec = codec;
            _frames = new PixelFormatHolder(size, converter.GetFormat());
        }

        public int GetIndex()
        {
            return _size;
        }

        public void ProcessFrame(byte[] data)
        {
            try
            {
                BitmapInfo info;
                // A conversion is used only when it fills the buffer exactly and reports positive
                // dimensions in the converter's own format; any other result is logged and
                // dropped.
                if (_converter.Convert(data, 0, data.Length, _buffer, out info) == _buffer.Length && IsValid(info))
                {
                    // Until a valid layout is stored, the first valid frame becomes the reference
                    // layout.
                    if (!IsValid(_frameInfo))
                        _frameInfo = info;

                    if (HasSameLayout(_frameInfo, info))
                        _frames.ProcessFrame(_buffer);
                    else
                        Log.Warning(ResourceStrings4.GetString(-194579503));
                }
                else
                {
                    Log.Warning(ResourceStrings4.GetString(-194579467));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, ResourceStrings4.GetString(-194579467));
            }
        }

        public BytePairKey GetFrame()
        {
            BytePairKey frame = _frames.GetFrame();
            return new BytePairKey(Encode(frame.primaryKey), Encode(frame.secondaryKey));
        }

        private byte[] Encode(byte[] raw)
        {
            try
            {
                if (IsValid(_frameInfo))
                {
                    int length = _codec.Encode(raw, raw.Length, _frameInfo, 100, _buffer);
                    // The encoded bytes are copied out of the shared buffer so the next call can
                    // reuse it.
                    return _buffer.Take(length).ToArray();
                }
                Log.Warning(ResourceStrings4.GetString(-194579928));
            }
            catch (Exception e)
            {
                Log.Warning(e, ResourceStrings4.GetString(-194579877));
            }
            Log.Information(ResourceStrings4.GetString(-194579829));
            // A missing layout or an encoder error yields an empty array rather than null.
            return Array.Empty<byte>();
        }

        private bool IsValid(BitmapInfo info)
        {
            return info.Width > 0 && info.Height > 0 && info.Format == _converter.GetFormat();
        }

        private static bool HasSameLayout(BitmapInfo first, BitmapInfo second)
        {
            return first.Width == second.Width &&
                first.Height == second.Height &&
                first.Format == second.Format &&
                first.Stride == second.Stride;
        }
    }
