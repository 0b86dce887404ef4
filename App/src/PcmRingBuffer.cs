/*
 * A fixed-size byte ring buffer that feeds PCM audio to NAudio through IWaveProvider.
 * WriteToBuffer appends data, dropping a whole chunk that would not fit and optionally storing it
 * with its frames reversed. NAudio's Read calls ReadFromBuffer, which copies out what is
 * available, applies the volume to 16-bit samples and pads the rest with zeros. Both positions
 * only grow and are mapped into the array by modulo. syncRoot serializes reads and writes, and
 * positionLock guards the positions for the getters.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using evveTix.Optics;

internal sealed partial class PcmRingBuffer : NAudio.Wave.IWaveProvider {
    private readonly bool convertSamples;
    private readonly NAudio.Wave.WaveFormat waveFormat;
    private readonly int bytesPerSecond;
    private readonly byte[] ringBuffer;
    /// <summary>
    /// Total bytes ever written and read. readPosition never passes writePosition, and their
    /// difference, the fill level, never exceeds ringBuffer.Length.
    /// </summary>
    private long writePosition;
    private long readPosition;
    private readonly object syncRoot = new object();
    private readonly System.Threading.ReaderWriterLockSlim positionLock = new System.Threading.ReaderWriterLockSlim();
    private volatile float volume = 1f;

    public PcmRingBuffer(int sampleRate, int bytesPerSample, int channels, bool convert) {
        convertSamples = convert;
        waveFormat = new NAudio.Wave.WaveFormat(sampleRate, bytesPerSample * 8, channels);
        bytesPerSecond = sampleRate * bytesPerSample * channels;
        // Capacity is five seconds of audio: at 44100 Hz, 2 bytes per sample and 2 channels that
        // is 176400 bytes per second and 882000 bytes in all.
        ringBuffer = new byte[GetBytesPerSecond() * 5];
    }

    public NAudio.Wave.WaveFormat WaveFormat {
        get {
            return waveFormat;
        }
    }

    public float GetVolume() {
        return volume;
    }

    public void SetVolume(float value) {
        volume = value;
    }

    public int GetBytesPerSecond() {
        return bytesPerSecond;
    }

    public int GetBufferLength() {
        return ringBuffer.Length;
    }

    public int GetAvailableBytes() {
        positionLock.EnterReadLock();
        int available = (int)(writePosition - readPosition);
        positionLock.ExitReadLock();
        return available;
    }

    public long GetReadPosition() {
        positionLock.EnterReadLock();
        long position = readPosition;
        positionLock.ExitReadLock();
        return position;
    }

    public double GetReadSeconds() {
        positionLock.EnterReadLock();
        // Seconds already read, from bytes read divided by the byte rate; 352800 bytes at 176400
        // bytes per second gives 2.0.
        double seconds = (double)readPosition / GetBytesPerSecond();
        positionLock.ExitReadLock();
        return seconds;
    }

    public int ReadFromBuffer(byte[] buffer, int offset, int count) {
        lock (syncRoot) {
            positionLock.EnterReadLock();
            // Reads at most what has been written and not yet read, starting at the read position
            // modulo the capacity.
            int toRead = System.Math.Min(count, (int)(writePosition - readPosition));
            int start = (int)(readPosition % ringBuffer.Length);
            positionLock.ExitReadLock();
            int tail = ringBuffer.Length - start;
            // A read that crosses the end of the array is split in two. With capacity 1000, start
            // 900 and 300 bytes to read, 100 bytes come from the end and 200 from the front.
            if (tail < toRead) {
                CopyFromBuffer(start, buffer, offset, tail);
                CopyFromBuffer(0, buffer, offset + tail, toRead - tail);
            }
            else {
                CopyFromBuffer(start, buffer, offset, toRead);
            }

            positionLock.EnterWriteLock();
            readPosition += toRead;
            positionLock.ExitWriteLock();
            // Any shortfall is filled with zeros and the full count is always returned, so
            // playback receives silence rather than a short read when the ring runs dry.
            if (count - toRead > 0) {
                System.Array.Clear(buffer, offset + toRead, count - toRead);
            }
        }

        return count;
    }

    int NAudio.Wave.IWaveProvider.Read(byte[] buffer, int offset, int count) {
        return ReadFromBuffer(buffer, offset, count);
    }

    public void WriteToBuffer(byte[] data, int offset, int count) {
        lock (syncRoot) {
            positionLock.EnterReadLock();
            // A chunk that would push the fill level past capacity is dropped whole, with no
            // partial write and no error.
            bool overflow = writePosition + count - readPosition > ringBuffer.Length;
            positionLock.ExitReadLock();
            if (overflow) {
                return;
            }

            WriteChunk(data, offset, count);
        }
    }

    private void WriteChunk(byte[] data, int offset, int count) {
        positionLock.EnterReadLock();
        int start = (int)(writePosition % ringBuffer.Length);
        positionLock.ExitReadLock();
        int tail = ringBuffer.Length - start;
        // A chunk that crosses the array end is split at the end, and each part is written by a
        // recursive call that advances writePosition on its own.
        if (tail < count) {
            WriteChunk(data, offset, tail);
            WriteChunk(data, offset + tail, count - tail);
            return;
        }

        if (convertSamples) {
            CopyConvertedToBuffer(data, offset, count, start);
        }
        else {
            CopyToBuffer(data, offset, count, start);
        }

        // writePosition advances only after the bytes are in place, so readers never count bytes
        // that have not been copied yet.
        positionLock.EnterWriteLock();
        writePosition += count;
        positionLock.ExitWriteLock();
    }

    private void CopyToBuffer(byte[] data, int offset, int count, int position) {
        System.Buffer.BlockCopy(data, offset, ringBuffer, position, count);
    }

    /// <summary>
    /// Stores the chunk with its sample frames in reverse order (backward playback); the channel
    /// order inside each frame is kept.
    /// </summary>
    private void CopyConvertedToBuffer(byte[] data, int offset, int count, int position) {
        int frameSize = waveFormat.BlockAlign;
        // Only whole frames are copied, and output frame i is input frame frames-1-i; with 4-byte
        // frames and a 12-byte chunk, input frames 0, 1, 2 are stored as 2, 1, 0.
        int frames = count / frameSize;
        for (int i = 0; i < frames; i++) {
            System.Buffer.BlockCopy(data, offset + (frames - 1 - i) * frameSize, ringBuffer, position + i * frameSize, frameSize);
        }
    }

    /// <summary>
    /// Copies bytes out of the ring and applies the volume to 16-bit samples.
    /// </summary>
    private void CopyFromBuffer(int position, byte[] buffer, int offset, int count) {
        System.Buffer.BlockCopy(ringBuffer, position, buffer, offset, count);
        // The volume is read once per copy, so a concurrent SetVolume takes effect on the next
        // copy.
        float gain = volume;
        // Scaling runs only for 16-bit formats with a gain other than 1. Each little-endian sample
        // is multiplied, truncated toward zero and clamped to the short range, so 30000 at gain
        // 1.5 becomes 32767.
        if (gain != 1f && waveFormat.BitsPerSample == 16) {
            // The bound i + 1 < offset + count keeps both bytes of every sample inside the range
            // just copied; a trailing odd byte is left unscaled.
            for (int i = offset; i + 1 < offset + count; i += 2) {
                int sample = (int)(System.BitConverter.ToInt16(buffer, i) * gain);
                sample = System.Math.Max(short.MinValue, System.Math.Min(short.MaxValue, sample));
                buffer[i] = (byte)sample;
                buffer[i + 1] = (byte)(sample >> 8);
            }
        }
    }
}
