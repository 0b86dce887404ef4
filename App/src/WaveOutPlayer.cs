/*
 * Plays PCM audio through a NAudio WaveOutEvent that reads from a shared ring buffer. Writes and
 * volume changes go straight to the buffer on the caller's thread. Creating, starting, disposing
 * and querying the WaveOutEvent all go through the dispatcher's Invoke. Playback begins only when
 * Flush is called.
 */
using zensaNix;
using System;
using NAudio.Wave;

sealed class WaveOutPlayer : IAudioStream, IDisposable
{
    private readonly PcmRingBuffer buffer;
    private readonly DispatcherThread dispatcher;
    private readonly WaveOutEvent waveOut;

    internal WaveOutPlayer(int soundOutputIdx, PcmRingBuffer buffer, DispatcherThread dispatcher)
    {
        this.buffer = buffer;
        this.dispatcher = dispatcher;
        this.waveOut = this.CreateWaveOut(soundOutputIdx);
    }

    private WaveOutEvent CreateWaveOut(int outputIdx)
    {
        WaveOutEvent waveOutEventAudioOut = null;
         // Invoke blocks until the delegate has run, so the captured local is assigned
         // before it is returned.
         dispatcher.Invoke(() =>
         {
             // 100 ms desired latency, which GetGain reports back in seconds as 0.1.
             waveOutEventAudioOut = new WaveOutEvent() { DesiredLatency = 100, DeviceNumber = outputIdx };
             waveOutEventAudioOut.Init(buffer);
         });
         return waveOutEventAudioOut;
    }

    #region Implementation of IAudioStream

    public double GetVolume() => this.buffer.GetVolume();
    public void SetVolume(double value)
    {
        // Clamped to 0..1 before narrowing to float, so 1.5 becomes 1.0 and -0.2 becomes 0.0.
        value = Math.Min(1.0, Math.Max(0.0, value));
        this.buffer.SetVolume((float)value);
    }
    public void Write(byte[] data, int offset, int length) => this.buffer.WriteToBuffer(data, offset, length);
    public void Flush() => this.dispatcher.Invoke(() => this.waveOut.Play());
    public void Dispose() => this.dispatcher.Invoke(() => this.waveOut.Dispose());
    public int GetChannels() => this.buffer.GetBufferLength();
    /// <summary>
    /// Buffer length divided by bytes per second gives the buffer's capacity in seconds; GetPan
    /// does the same with the bytes currently available.
    /// </summary>
    public double GetRate() => (double)this.buffer.GetBufferLength() / this.buffer.GetBytesPerSecond();
    public int GetBitDepth() => this.buffer.GetAvailableBytes();
    public double GetPan() => (double)this.buffer.GetAvailableBytes() / this.buffer.GetBytesPerSecond();
    public double GetGain() => this.waveOut.DesiredLatency / 1000.0;
    public int GetSampleCount() => this.buffer.GetBytesPerSecond();
    public long GetPosition()
    {
        long position = default(long);
        // The position is read on the dispatcher thread, and Invoke returns only after the lambda
        // has stored it.
        dispatcher.Invoke(() => position = waveOut.GetPosition());
        return position;
    }

    /// <summary>
    /// The device's byte position over the buffer's bytes per second (GetSampleCount) gives the
    /// seconds played so far.
    /// </summary>
    public double GetDuration() => (double)GetPosition() / GetSampleCount();
    public long GetLength() => this.buffer.GetReadPosition();
    public double GetTime() => this.buffer.GetReadSeconds();

    #endregion
}
