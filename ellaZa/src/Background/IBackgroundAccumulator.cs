/*
 * Contract that takes frame byte arrays through Add and yields BackgroundData from GetResult.
 */
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public interface IBackgroundAccumulator
    {
        int SizeInBytes { get; }

        void Add(byte[] frameData);

        BackgroundData GetResult();
    }
}
