// Stand-in for the SharpAvi library (not served by the registry): a video frame encoder.
namespace SharpAvi.Codecs
{
    public interface IVideoEncoder
    {
        FourCC Codec { get; }

        BitsPerPixel BitsPerPixel { get; }

        /// <summary>The largest number of bytes one encoded frame can take.</summary>
        int MaxEncodedSize { get; }

        /// <summary>Encodes a 32-bit BGR top-down frame; returns the number of bytes written.</summary>
        int EncodeFrame(byte[] source, int srcOffset, byte[] destination, int destOffset, out bool isKeyFrame);
    }
}
