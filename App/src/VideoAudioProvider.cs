/*
 * Supplies NAudio with PCM decoded from the sound track of a frame sequence. The constructor finds
 * the sound track, builds a decoder, a WaveFormat, one reusable decode buffer and a timestamp
 * table with one slot per frame. Read first copies out any leftover decoded bytes, then advances
 * the sequence frame by frame. Each valid frame is decoded into the shared buffer and copied out
 * until the request is filled or the sequence ends. Along the way Read records each frame index's
 * audio time, raises readProgressed once per frame pulled and raises positionChanged after every
 * read that returns data.
 */
using cytaRia;
using NAudio.Wave;
using System;

internal sealed class VideoAudioProvider : IWaveProvider
{
	private readonly IFrameSequence frameSequence;

	private readonly int audioTrackIndex;

	private readonly AudioDecoder decoder;

	private readonly byte[] decodeBuffer;

	private int bufferLength;

	private int bufferOffset;

	private long decodedBytes;

	private long readBytes;

	private readonly WaveFormat waveFormat;

	private readonly TimeSpan duration;

	private TimeSpan position;

	private EventHandler positionChanged;

	private EventHandler readProgressed;

	private readonly TimeSpan[] framePositions;

	private int lastFrameIndex = -1;

	public VideoAudioProvider(IFrameSequence sequence)
	{
		frameSequence = sequence;
		audioTrackIndex = TimingExtensions.FindTrackIndex(sequence.GetTrack(), ellaZa.Format.TrackKind.Sound);
		if (audioTrackIndex < 0)
		{
			// A sequence without a sound track cannot supply audio and is rejected.
			throw new InvalidOperationException(ResourceStrings4.GetString(-194706368));
		}
		IShortReader reader = sequence.GetTrack().GetKeyframes()[audioTrackIndex].GetStreams()[0];
		IPayloadSource source = sequence.GetGroup().GetGroups()[audioTrackIndex].GetChildren()[0];
		decoder = new AudioDecoder(reader, source);
		IStatisticsCounter format = decoder.GetFormat();
		// NAudio's WaveFormat takes sample rate, bits per sample and channels. So GetDroppedFrames
		// fills the rate, GetErrorCount times 8 fills the bits and GetTotalFrames fills the
		// channels. For example, 48000, 2 and 2 give 48 kHz, 16-bit stereo.
		waveFormat = new WaveFormat(format.GetDroppedFrames(), format.GetErrorCount() * 8, format.GetTotalFrames());
		// Every frame decodes into this one buffer, so its contents are replaced on each decode.
		decodeBuffer = new byte[format.GetByteSize()];
		// The duration in seconds is the frame count divided by the track's GetOffset value.
		duration = TimeSpanHelper.FromSecondsPrecise(sequence.GetFrameCount() / sequence.GetTrack().GetOffset());
		framePositions = new TimeSpan[sequence.GetFrameCount()];
	}

	public WaveFormat WaveFormat => waveFormat;

	public TimeSpan Duration()
	{
		return duration;
	}

	public TimeSpan Position()
	{
		return position;
	}

	private void SetPosition(TimeSpan value)
	{
		position = value;
	}

	public void AddPositionChanged(EventHandler handler)
	{
		// Subscribes without a lock by combining the handlers and swapping them in with
		// CompareExchange. If another thread changed the field in the meantime, the loop retries.
		EventHandler eventHandler = positionChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref positionChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public void RemovePositionChanged(EventHandler handler)
	{
		EventHandler eventHandler = positionChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref positionChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public int CurrentFrameIndex()
	{
		// The current frame index is read through GetCount.
		return frameSequence.CurrentFrame.GetCount();
	}

	public void AddReadProgressed(EventHandler handler)
	{
		EventHandler eventHandler = readProgressed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref readProgressed, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public void RemoveReadProgressed(EventHandler handler)
	{
		EventHandler eventHandler = readProgressed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref readProgressed, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public TimeSpan[] GetFramePositions()
	{
		return framePositions;
	}

	public int Read(byte[] array, int offset, int count)
	{
		int num = ReadFromBuffer(array, offset, count);
		// Frames are pulled only while the request is still short. A frame that MoveNext returns
		// but that is not valid is skipped.
		while (num < count && frameSequence.MoveNext())
		{
			readProgressed?.Invoke(this, EventArgs.Empty);
			IResultInfo currentFrame = frameSequence.CurrentFrame;
			if (currentFrame.IsValid)
			{
				TimeSpan timeSpan = BytesToTime(decodedBytes);
				// Every frame index after the last one recorded, up to this frame, gets the audio
				// time at which this frame's data starts. For example, if the last index was 4 and
				// this one is 7, slots 5, 6 and 7 all get the same time.
				for (int i = lastFrameIndex + 1; i <= currentFrame.GetCount(); i++)
				{
					GetFramePositions()[i] = timeSpan;
				}
				lastFrameIndex = currentFrame.GetCount();
				currentFrame.GetIndexRange(audioTrackIndex, 0, out var start, out var length);
				// The decoded length replaces the buffer's contents and is added to decodedBytes,
				// which keeps the running total of decoded bytes. The read offset is reset before
				// copying starts.
				decodedBytes += (bufferLength = decoder.Decode(currentFrame.GetData(), length, start, decodeBuffer));
				bufferOffset = 0;
				num += ReadFromBuffer(array, offset + num, count - num);
			}
		}
		// Position follows the bytes actually delivered, so it lags decodedBytes by whatever is
		// still left in the buffer.
		if (num > 0)
		{
			readBytes += num;
			SetPosition(BytesToTime(readBytes));
			positionChanged?.Invoke(this, EventArgs.Empty);
		}
		return num;
	}

	private int ReadFromBuffer(byte[] destination, int destinationOffset, int count)
	{
		// Copies whichever is smaller, the undelivered decoded bytes or the amount requested. An
		// empty buffer or a zero count copies nothing.
		int num = Math.Min(bufferLength - bufferOffset, count);
		if (num > 0)
		{
			Buffer.BlockCopy(decodeBuffer, bufferOffset, destination, destinationOffset, num);
			bufferOffset += num;
		}
		return num;
	}

	private TimeSpan BytesToTime(long bytes)
	{
		IStatisticsCounter format = decoder.GetFormat();
		double num = 1.0 / format.GetDroppedFrames();
		// Bytes are divided by GetErrorCount times GetTotalFrames using integer division, which
		// drops partial sample frames, and the result is scaled by 1/GetDroppedFrames. For
		// example, with 2, 2 and 48000, 192000 bytes give 48000 frames, which is one second.
		return TimeSpanHelper.FromSecondsPrecise(bytes / (format.GetErrorCount() * format.GetTotalFrames()) * num);
	}
}
