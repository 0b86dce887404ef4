// Stand-in for the SharpAvi library (not served by the registry): MPEG-4 through the Windows Video Compression
// Manager. No VCM codec is installed for this stand-in: none is listed and creating the encoder throws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpAvi.Codecs
{
    public class Mpeg4VcmVideoEncoder : IVideoEncoder, IDisposable
    {
        public sealed class CodecInfo
        {
            public CodecInfo(FourCC codec, string name)
            {
                Codec = codec;
                Name = name;
            }

            public FourCC Codec { get; }

            public string Name { get; }
        }

        /// <summary>The codecs tried in this order when no other preference is given.</summary>
        public static FourCC[] DefaultCodecPreference { get; } =
        {
            CodecIds.MicrosoftMpeg4V3,
            CodecIds.MicrosoftMpeg4V2,
            CodecIds.Xvid,
            CodecIds.DivX,
        };

        public static IEnumerable<CodecInfo> GetAvailableCodecs()
        {
            return Enumerable.Empty<CodecInfo>();
        }

        public Mpeg4VcmVideoEncoder(int width, int height, double fps, int frameCount, int quality, params FourCC[] codecPreference)
        {
            throw new NotSupportedException("No Video Compression Manager codec is available in this stand-in.");
        }

        public FourCC Codec => throw new NotSupportedException();

        public BitsPerPixel BitsPerPixel => throw new NotSupportedException();

        public int MaxEncodedSize => throw new NotSupportedException();

        public int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
