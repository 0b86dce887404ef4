// Stand-in for the SharpAvi library (not served by the registry): a video stream of an AVI file.
using System.Threading.Tasks;

namespace SharpAvi.Output
{
    public interface IAviVideoStream
    {
        int Width { get; set; }

        int Height { get; set; }

        BitsPerPixel BitsPerPixel { get; }

        FourCC Codec { get; }

        int FramesWritten { get; }

        void WriteFrame(bool isKeyFrame, byte[] frameData, int startIndex, int count);

        Task WriteFrameAsync(bool isKeyFrame, byte[] frameData, int startIndex, int count);
    }
}
