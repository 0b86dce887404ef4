/// <summary>
/// Creates audio streams, as buffers or surfaces, from three integers.
/// </summary>
public interface ISegmentFactory
{
    IAudioStream CreateBuffer(int first, int second, int third);
    IAudioStream CreateSurface(int first, int second, int third);
}
