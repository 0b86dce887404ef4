/*
 * Implements the public player. Construction checks that the reader has frames, builds a frame
 * buffer of about three seconds, creates a render channel for each supported item of every track,
 * and enables sound only when a playback provider and a sound track both exist. Setting FrameIndex
 * renders that frame to all channels in parallel and raises FrameIndexChanged. PlayForward and
 * PlayBackward replace the playback thread with a new one, whose ticks come back through
 * SetFrameIndex. Pause, under playbackSync, stops and joins that thread, and an invalid frame
 * moves the player into the IOError state asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ellaZa.Codecs.Sound;
using ellaZa.Codecs.ImageLike.Color;
using ellaZa.Format;

namespace ellaZa.Player
{
	public partial class Player: IDisposable
	{
		readonly FrameBuffer frameBuffer;
		readonly double framesPerSecond;
		readonly ISoundPlaybackProvider soundPlaybackProvider;
		readonly SoundDecoderFactory soundDecoderFactory;
		readonly object setFrameIndexSync = new object();
		readonly object playbackSync = new object();

		readonly ReadOnlyCollection<IChannel> channels;
		

		volatile bool hideBackground;
		bool muteSound;

		volatile bool canDropFrames = true;
		double soundVolume = 1;

		volatile int frameIndex = -1;
		PlaybackThread playbackThread;
		volatile PlayerState state;

		public Player(VideoReader reader, IJpegDecompressorFactory jpegDecompressorFactory = null, ISoundPlaybackProvider soundPlaybackProvider = null)
		{
			if (reader.FrameCount == 0)
				throw new InvalidOperationException("Video does not contain any frames and can not be played.");

			frameBuffer = new FrameBuffer(reader, ComputeFrameBufferCapacity(reader));
			framesPerSecond = reader.Header.FramesPerSecond;

			channels = CreateChannels(reader, jpegDecompressorFactory);

			if (soundPlaybackProvider != null)
			{
				this.soundPlaybackProvider = soundPlaybackProvider;
				soundDecoderFactory = SoundDecoderFactory.FromReader(reader);
				if (soundDecoderFactory == null)
					this.soundPlaybackProvider = null;
			}

			FrameIndex = 0;
		}

		static int ComputeFrameBufferCapacity(VideoReader reader)
		{
			// Example: 1000 frames at 29.97 fps give min(1000, ceil(89.91)) = 90 cached frames; a
			// 40-frame video caches all 40.
			return Math.Min(
				reader.FrameCount,
				(int)Math.Ceiling(3 * reader.Header.FramesPerSecond)
			);
		}


		ReadOnlyCollection<IChannel> CreateChannels(VideoReader reader, IJpegDecompressorFactory jpegDecopmressorFactory)
		{
			var container = new ChannelFactory(jpegDecopmressorFactory);
			// Track tails are paired with headers by position, so each track header needs a tail
			// at the same index.
			var list = reader.Header.TrackHeaders
				.SelectMany((th, index) => CreateTrackChannels(container, index, th, reader.Tail.TrackTails.ElementAt(index)))
				.ToList()
			;
			list.ForEach(channel => channel.RendererChanged += OnVideoChannelRendererChanged);
			return list.AsReadOnly();
		}

		static IEnumerable<IChannel> CreateTrackChannels(ChannelFactory factory, int trackIndex, ITrackHeaderReadonly header, ITrackTailReadonly tail)
		{
			return header.ItemHeaders
				.Select((h, index) => factory.IsSupportedItemType(h.TypeId) ? factory.CreateChannel(trackIndex, index, h, tail.ItemTails.ElementAt(index)) : null)
				.Where(vc => vc != null)
			;
		}

		public void Dispose()
		{
			Pause();
		}

		#region Public properties

		public ReadOnlyCollection<IChannel> Channels { get { return channels; } }

		public int FrameCount { get { return frameBuffer.FrameCount; } }

		/// <summary>
		/// This is the time of the last frame's start: 100 frames at 25 fps give 99 / 25 = 3.96 s.
		/// </summary>
		public TimeSpan Duration { get { return TimeSpan.FromSeconds((FrameCount - 1) / framesPerSecond); } }

		public bool IsSoundAvailable { get { return soundPlaybackProvider != null && soundDecoderFactory != null; } }

		public bool HideBackground
		{
			get { return hideBackground; }
			set
			{
				if (value != hideBackground)
				{
					// The change is applied while the current frame is held, so that frame is
					// redrawn with the new background setting.
					frameBuffer.ProcessFrame(FrameIndex, frame =>
					{
						foreach (var channel in Channels.OfType<VideoChannel>())
							channel.BackgroundVisualizer.HideBackground = value;
						hideBackground = value;
						RenderFrame(frame);
					});
				}
			}
		}

		public bool CanDropFrames
		{
			get { return canDropFrames; }
			set
			{
				if (value != canDropFrames)
				{
					canDropFrames = value;
					// PlaybackThread reads CanDropFrames only when it is constructed, so active
					// playback is restarted to use the new value.
					switch (State)
					{
						case PlayerState.PlayingForward:
							PlayForward();
							break;
						case PlayerState.PlayingBackward:
							PlayBackward();
							break;
					}
				}
			}
		}


		public double SoundVolume
		{
			get { return soundVolume; }
			set { soundVolume = value; UpdateActualSoundVolume(); }
		}

		public bool MuteSound
		{
			get { return muteSound; }
			set { muteSound = value; UpdateActualSoundVolume(); }
		}

		public int FrameIndex
		{
			get { return frameIndex; }
			// Resetting to -1 forces a render even when the index is unchanged, as for the
			// constructor's first assignment or a seek onto the shown frame.
			set { frameIndex = -1; SetFrameIndex(value); }
		}

		void SetFrameIndex(int value)
		{
			// Playback ticks call this directly, so a repeated index is not redrawn. Storing and
			// rendering happen under setFrameIndexSync so concurrent renders don't interleave, and
			// the event is raised outside the lock.
			if (value != frameIndex)
			{
				lock (setFrameIndexSync)
				{
					frameIndex = value;
					frameBuffer.ProcessFrame(value, frame => RenderFrame(frame));
				}

				RaiseFrameIndexChanged(EventArgs.Empty);
			}
		}

		public event EventHandler FrameIndexChanged;

		void RaiseFrameIndexChanged(EventArgs args)
		{
			var current = FrameIndexChanged;
			if (current != null)
				current(this, args);
		}

		public TimeSpan Position
		{
			get
			{
				double positionSeconds;

				lock (playbackSync)
				{
					if (State == PlayerState.Paused || playbackThread == null)
						return TimeSpan.FromSeconds(FrameIndex / framesPerSecond);

					positionSeconds = playbackThread.Position.TotalSeconds;
				}

				// The thread's clock runs continuously, so it is clamped to the shown frame's
				// period: with frame 50 at 25 fps the result stays between 2.00 and 2.04 s, and
				// never beyond Duration.
				var playbackFrameIndex = FrameIndex;
				var minSeconds = playbackFrameIndex / framesPerSecond;
				var maxSeconds = Math.Min(Duration.TotalSeconds, (playbackFrameIndex + 1) / framesPerSecond);

				return TimeSpan.FromSeconds(Math.Min(maxSeconds, Math.Max(minSeconds, positionSeconds)));
			}
			set
			{
				// Floor picks the frame whose period contains the time: 1.99 s at 25 fps is 49.75,
				// which gives frame 49.
				FrameIndex = (int)Math.Floor(value.TotalSeconds * framesPerSecond);
			}
		}

		public PlayerState State
		{
			get { return state; }
			private set
			{
				if (value != state)
				{
					state = value;
					RaiseStateChanged(EventArgs.Empty);
				}
			}
		}

		public event EventHandler StateChanged;

		void RaiseStateChanged(EventArgs args)
		{
			var current = StateChanged;
			if (current != null)
				current(this, args);
		}

		public System.IO.IOException IOException { get; private set; }

		#endregion

		#region Playback control

		public void PlayForward()
		{
			lock (playbackSync)
			{
				// Pausing first keeps at most one playback thread alive, and holding playbackSync
				// makes the stop and the restart one step for other callers.
				Pause();
				State = PlayerState.PlayingForward;
				CreatePlaybackThread();
			}
		}

		public void PlayBackward()
		{
			lock (playbackSync)
			{
				Pause();
				State = PlayerState.PlayingBackward;
				CreatePlaybackThread();
			}
		}

		public void Pause()
		{
			lock (playbackSync)
			{
				State = PlayerState.Paused;
				if (playbackThread != null)
				{
					// Handlers are detached before the join, so ticks or Finished from the
					// stopping thread don't reach this player.
					playbackThread.Finished -= playbackThread_Finished;
					playbackThread.FrameIndexChanged -= playbackThread_FrameIndexChanged;
					playbackThread.StopAndJoin();
					playbackThread = null;
				}
			}
		}

		public object SavePlaybackState()
		{
			return new PlaybackState()
			{
				State = State,
				FrameIndex = FrameIndex,
				CanDropFrames = CanDropFrames,
				HideBackground = HideBackground
			};
		}

		public void RestorePlaybackState(object state)
		{
			var s = state as PlaybackState;
			if (s == null)
				throw new ArgumentOutOfRangeException("state");

			Pause();
			// The saved index is clamped to this video's range. Settings are restored while
			// paused, and play resumes only if the saved state was playing.
			FrameIndex = Math.Min(FrameCount - 1, Math.Max(0, s.FrameIndex));
			CanDropFrames = s.CanDropFrames;
			HideBackground = s.HideBackground;

			switch (s.State)
			{
				case PlayerState.PlayingForward:
					PlayForward();
					break;
				case PlayerState.PlayingBackward:
					PlayBackward();
					break;
			}
		}

		void CreatePlaybackThread()
		{
			// The volume is pushed only after playbackThread is assigned, because it is written
			// into the current thread's sound engine.
			playbackThread = new PlaybackThread(this); UpdateActualSoundVolume();
			playbackThread.FrameIndexChanged += playbackThread_FrameIndexChanged;
			playbackThread.Finished += playbackThread_Finished;
			playbackThread.Start();
		}

		void playbackThread_FrameIndexChanged(object sender, EventArgs e)
		{
			var playbackThread = (PlaybackThread)sender;
			SetFrameIndex(playbackThread.LastFrameIndex);
		}

		void playbackThread_Finished(object sender, EventArgs e)
		{
			// Pause joins the playback thread, whose Loop raises Finished, so the call is queued
			// through InvokeAsync instead of being made here.
			cytaRia.DelegateHelper.InvokeAsync(Pause);
		}

		void UpdateActualSoundVolume()
		{
			lock (playbackSync)
			{
				if (playbackThread != null)
					playbackThread.SoundVolume = MuteSound ? 0 : SoundVolume;
			}
		}

		#endregion

		#region Rendering

		void RenderFrame(IVideoFrame frame)
		{
			// An invalid frame draws nothing. The pause and the IOError state are applied later
			// through InvokeAsync, because this may run on the playback thread that Pause joins.
			if (!frame.IsValid)
			{
				Action reportError = () =>
				{
					Pause();
					IOException = frame.LastIOException;
					State = PlayerState.IOError;
				};
				cytaRia.DelegateHelper.InvokeAsync(reportError);
				return;
			}

			Action<IChannel> action = channel => RenderFrameToChannel(channel, frame);
			// Each channel renders on its own BeginInvoke worker. All of them are awaited, then
			// EndInvoke rethrows any channel's exception on this thread.
			var asyncResults = Channels
				.Select(channel => action.BeginInvoke(channel, null, null))
				.ToArray()
			;
			var waitHandles = asyncResults
				.Select(ar => ar.AsyncWaitHandle)
				.ToArray()
			;
			waitHandles.All(wh => wh.WaitOne());
			Array.ForEach(asyncResults, ar => action.EndInvoke(ar));
		}

		static void RenderFrameToChannel(IChannel channel, IVideoFrame frame)
		{
			var renderer = channel.Renderer;
			if (renderer == null)
				return;

			int offset, length;
			frame.GetItemLengthAndOffset(channel.TrackIndex, channel.ItemIndex, out length, out offset);

			var imageRenderer = renderer as IImageRenderer;
			var decodedRenderer = renderer as IDecodedRenderer;
			var gyroRenderer = renderer as IGyroRenderer;

			// The renderer type picks the path: image and decoded renderers need a VideoChannel
			// and decode into its buffer first, and any other renderer is handled as a gyro
			// renderer on a GyroChannel.
			if (imageRenderer != null)
			{
				var videoChannel = (VideoChannel)channel;
				videoChannel.Buffer.AccessBits(bufferBits =>
				{
					videoChannel.Decoder.DecodeItem(frame.Data, offset, length, bufferBits);
					videoChannel.BackgroundVisualizer.ProcessBackground(bufferBits);
				});
				videoChannel.Producer.ProduceImageFromBuffer(videoChannel.Buffer);
				imageRenderer.Render(videoChannel.Producer.LastImage);
				return;
			}

			if (decodedRenderer != null)
			{
				var videoChannel = (VideoChannel)channel;
				videoChannel.Buffer.AccessBits(bufferBits =>
				{
					videoChannel.Decoder.DecodeItem(frame.Data, offset, length, bufferBits);
					videoChannel.BackgroundVisualizer.ProcessBackground(bufferBits);
				});
				decodedRenderer.Render(new DecodedFrameData(videoChannel.ItemHeader, videoChannel.Buffer));
				return;
			}

			var gyroChannel = (GyroChannel)channel;
			gyroChannel.GyroBinaryReader.Decode(frame.Data, offset, length);
			gyroRenderer.Render(gyroChannel.GyroBinaryReader.Rotation);
		}

		void OnVideoChannelRendererChanged(object sender, EventArgs args)
		{
			var channel = (IChannel)sender;
			frameBuffer.ProcessFrame(FrameIndex, frame => RenderFrameToChannel(channel, frame));
		}

		#endregion

		/// <summary>
		/// Queues one sound item per frame into the playback engine and keeps sound from lagging
		/// behind. It compares the timestamp span since the first frame with the engine's read
		/// seconds plus the seconds already skipped; when the lag exceeds 0.3 s, half of it is
		/// dropped from the start of the next decoded chunk. The engine is started once the first
		/// chunk is queued.
		/// </summary>
		class SoundDecoder
		{
			const double SKIP_LATENCY_THREASHOLD = 0.300;

			readonly int trackIndex;
			readonly int itemIndex;
			readonly SoundItemDecoder itemDecoder;
			readonly byte[] buffer;

			readonly ISoundPlaybackEngine engine;
			bool engineStarted;

			TimeSpan? startTimeStamp;
			double startReadSeconds;
			double totalSkippedSeconds;

			public SoundDecoder(int trackIndex, int itemIndex, SoundItemDecoder itemDecoder, ISoundPlaybackEngine engine)
			{
				this.trackIndex = trackIndex;
				this.itemIndex = itemIndex;
				this.itemDecoder = itemDecoder;
				buffer = new byte[itemDecoder.Header.MaxItemSizeInBytes];

				this.engine = engine;
			}

			public void Decode(IVideoFrame frame)
			{
				if (engine == null)
					throw new InvalidOperationException("Call Init() first.");

				int offset, length;
				frame.GetItemLengthAndOffset(trackIndex, itemIndex, out length, out offset);
				var frameTimeStamp = frame.GetItemTimeSpan(trackIndex, itemIndex);

				var decodedLength = itemDecoder.DecodeItem(frame.Data, offset, length, buffer);

				ProcessDecodedData(decodedLength, frameTimeStamp);
				GetStartParametersIfNeeded(frameTimeStamp);
				StartEngineIfNeeded();
			}

			void ProcessDecodedData(int decodedLength, TimeSpan? frameTimeStamp)
			{
				var skip = ComputeSkip(frameTimeStamp);
				// When the skip covers the whole chunk nothing is queued, and only the chunk's
				// length counts as skipped.
				if (skip < decodedLength)
					engine.AddDataPortion(buffer, skip, decodedLength - skip);
				else
					skip = decodedLength;

				totalSkippedSeconds += skip / (double)engine.RateInBytesPerSecond;
			}

			int ComputeSkip(TimeSpan? frameTimeStamp)
			{
				if (frameTimeStamp != null && startTimeStamp != null)
				{
					var playSeconds = (frameTimeStamp.Value - startTimeStamp.Value).TotalSeconds;
					var readSeconds = engine.TotalReadInSeconds - startReadSeconds;
					var latency = playSeconds - readSeconds - totalSkippedSeconds;
					if (latency > SKIP_LATENCY_THREASHOLD)
					{
						var skipSeconds = 0.5 * latency;
						var skippedBytes  = (int)(skipSeconds * engine.RateInBytesPerSecond);
						// Rounded down to whole sample frames. Example: a 0.5 s lag at 176400 B/s
						// skips 0.25 s, which is 44100 bytes, and with 2 bytes × 2 channels 44100
						// % 4 = 0, so all 44100 bytes are skipped.
						skippedBytes -= skippedBytes % (itemDecoder.Header.BytesPerChannel * itemDecoder.Header.Channels);
						return skippedBytes;
					}
				}

				return 0;
			}

			void GetStartParametersIfNeeded(TimeSpan? frameTimeStamp)
			{
				// The first decoded frame sets the reference, so its skip is 0; a null timestamp
				// leaves the reference unset, and the next frame sets it again.
				if (startTimeStamp == null)
				{
					startTimeStamp = frameTimeStamp;
					startReadSeconds = engine.TotalReadInSeconds;
				}
			}

			void StartEngineIfNeeded()
			{
				if (!engineStarted)
				{
					engine.Run();
					engineStarted = true;
				}
			}
		}

		class SoundDecoderFactory
		{
			readonly int trackIndex;
			readonly int itemIndex;
			readonly SoundItemDecoder itemDecoder;

			/// <summary>
			/// Uses only the first sound track and its first item; a null result makes the Player
			/// constructor turn sound off.
			/// </summary>
			public static SoundDecoderFactory FromReader(VideoReader reader)
			{
				var track = reader.Header.TrackHeaders
					.Select((th, i) => new { Header = th, Index = i } )
					.FirstOrDefault(t => t.Header.Kind == TrackKind.Sound)
				;
				if (track != null)
				{
					var itemHeader = track.Header.ItemHeaders.FirstOrDefault();
					if (itemHeader != null)
					{
						var itemTail = reader.Tail.TrackTails.ElementAt(track.Index);
						var itemData = itemTail.ItemTails.FirstOrDefault();
						return new SoundDecoderFactory(track.Index, 0, itemHeader, itemData);
					}
				}
				
				return null;
			}

			private SoundDecoderFactory(int trackIndex, int itemIndex, IItemHeaderReadonly header, IDataReadonly tail)
			{
				this.trackIndex = trackIndex;
				this.itemIndex = itemIndex;
				this.itemDecoder = new SoundItemDecoder(header, tail);
			}

			public ISoundItemHeaderReadonly Header { get { return itemDecoder.Header; } }
			
			public SoundDecoder CreateDecoder(ISoundPlaybackEngine engine)
			{
				return new SoundDecoder(trackIndex, itemIndex, itemDecoder, engine);
			}
		}

		/// <summary>
		/// An opaque snapshot from SavePlaybackState; RestorePlaybackState accepts only this type.
		/// </summary>
		class PlaybackState
		{
			public PlayerState State;
			public int FrameIndex;
			public bool CanDropFrames;
			public bool HideBackground;
		}
	}
}
