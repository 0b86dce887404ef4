using zensaNix;

/// <summary>
/// The players' sound output: each stream is a WaveOut player on the default output device over
/// a ring buffer of the track's format (sample rate, bytes per sample, channels). Forward
/// playback writes samples as they come; backward playback reverses them. One dispatcher thread
/// runs the device calls of every stream.
/// </summary>
sealed class ConfigProvider : ISegmentFactory
{
    readonly DispatcherThread dispatcher = new DispatcherThread();

    public IAudioStream CreateBuffer(int first, int second, int third)
    {
        return new WaveOutPlayer(0, new PcmRingBuffer(first, second, third, false), dispatcher);
    }

    public IAudioStream CreateSurface(int first, int second, int third)
    {
        return new WaveOutPlayer(0, new PcmRingBuffer(first, second, third, true), dispatcher);
    }
}
