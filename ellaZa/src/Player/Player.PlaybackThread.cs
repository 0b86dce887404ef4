/*
 * Runs timed playback on a background thread. Each step waits until the next frame is due,
 * publishes its index through FrameIndexChanged and passes that frame's sound item to the sound
 * decoder. Due times are computed from the start time and the count of frames played, so small
 * delays do not add up; when frames may be dropped and the loop is late, it jumps ahead by the
 * frames it lost. The loop ends when the next index would fall outside the video or StopAndJoin is
 * called. It then disposes the sound engine, stops the frame buffer's reading thread and raises
 * Finished.
 */
using System;
using System.Linq;
using System.Threading;
using ellaZa.Codecs.Sound;
using ellaZa.Format;

namespace ellaZa.Player
{
	partial class Player
	{
		class PlaybackThread
		{
			readonly Thread thread;
			readonly int frameCount;
			readonly double framesPerSecond;
			readonly int frameIncrement;
			readonly DateTime startTime;

			DateTime lastFrameTime;
			int lastFrameIndex;
			readonly TimeSpan startPosition;
			readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
			readonly bool canDropFrames;

			readonly FrameBuffer frameBuffer;

			readonly ISoundPlaybackEngine soundEngine;
			readonly SoundDecoder soundDecoder;

			public TimeSpan Position 
			{
				get 
				{
					// With dropping, the position is the start position plus wall time since
					// start; without it, it is the last shown frame's time plus the time since
					// that frame was shown. The elapsed part is negated for backward play and is
					// zero when the increment is 0.
					var position = canDropFrames ? startPosition : TimeSpan.FromSeconds(lastFrameIndex / framesPerSecond);

					position += new TimeSpan(Math.Sign(frameIncrement) * (DateTime.Now - (canDropFrames ? startTime : lastFrameTime)).Ticks);

					return position;
				}
			}

			public int LastFrameIndex { get { return lastFrameIndex; } }

			public double SoundVolume 
			{ 
				get { return soundEngine == null ? 0 : soundEngine.Volume; } 
				set { if (soundEngine != null) soundEngine.Volume = value; }
			}

			public event EventHandler FrameIndexChanged;
			public event EventHandler Finished;

			public PlaybackThread(Player player)
			{
				frameCount = player.FrameCount;
				framesPerSecond = player.framesPerSecond;
				startPosition = TimeSpan.FromSeconds(player.FrameIndex / framesPerSecond);
				startTime = DateTime.Now;
				lastFrameIndex = player.FrameIndex;
				lastFrameTime = startTime;
				frameIncrement = PlayerStateToFrameIncrement(player.State);
				canDropFrames = player.CanDropFrames;

				frameBuffer = player.frameBuffer;

				CreateSoundPipeline(player, out soundEngine, out soundDecoder);

				thread = new Thread(Loop) { Name = "ellaZa playback", IsBackground = true };
			}

			public void Start()
			{
				thread.Start();
			}

			public void StopAndJoin()
			{
				try
				{
					stopEvent.Set();
				}
				catch (ObjectDisposedException)
				{
				}

				thread.Join();
			}

			void Loop()
			{
				// Starts at 1 because the first frame awaited is the one after the start frame,
				// due one frame period after startTime.
				var playedFrameCount = 1;
				try
				{
					while (!stopEvent.WaitOne(0))
					{
						if (ShouldPause())
						{
							stopEvent.Set();
						}
						else
						{
							var frameIndex = SleepTillNextFrame(ref playedFrameCount);
							lastFrameTime = DateTime.Now;
							lastFrameIndex = frameIndex;
							OnFrameIndexChanged(frameIndex);
							playedFrameCount++;
						}
					}
				}
				finally 
				{
					if (soundEngine != null)
						soundEngine.Dispose();

					frameBuffer.StopReading();
					// Closing the event here is why StopAndJoin tolerates ObjectDisposedException
					// when playback has already finished by itself.
					stopEvent.Close();
				}

				cytaRia.DelegateHelper.RaiseEvent(this, Finished);
			}

			bool ShouldPause()
			{
				return !IsValidFrameIndex(lastFrameIndex + frameIncrement);
			}

			int SleepTillNextFrame(ref int playedFrameCount)
			{
				var nextFrameIndex = lastFrameIndex + frameIncrement;

				var nextFrameTime = startTime + TimeSpan.FromSeconds(playedFrameCount / framesPerSecond);
				var realtimeHasGone = nextFrameTime - DateTime.Now;

				if (realtimeHasGone > TimeSpan.Zero)
				{
					// Prefetching starts at the upcoming frame in the playback direction before
					// the sleep; a late frame without dropping is shown at once.
					frameBuffer.StartReading(nextFrameIndex, frameIncrement);
					Thread.Sleep(realtimeHasGone);
				}
				else if (canDropFrames)
				{
					// Example at 25 fps, forward, 0.2 s late: round(0.2 × 25) = 5 frames are
					// skipped. The target is clamped to the video, and playedFrameCount grows by
					// the distance actually skipped so the schedule stays aligned.
					var framesToDrop = (int)Math.Round(Math.Abs(realtimeHasGone.TotalSeconds) * framesPerSecond);
					var dropFrameIndex = EnsureFrameIndexIsValid(nextFrameIndex + framesToDrop * frameIncrement);
					framesToDrop = Math.Abs(dropFrameIndex - nextFrameIndex);

					playedFrameCount += framesToDrop;
					nextFrameIndex = dropFrameIndex;
					frameBuffer.StartReading(nextFrameIndex, frameIncrement);
				}

				return nextFrameIndex;
			}

			private void OnFrameIndexChanged(int frameIndex)
			{
				cytaRia.DelegateHelper.RaiseEvent(this, FrameIndexChanged);

				if (soundDecoder != null)
					frameBuffer.ProcessFrame(frameIndex, soundDecoder.Decode);
			}

			static int PlayerStateToFrameIncrement(PlayerState state)
			{
				switch (state)
				{
					case PlayerState.PlayingForward:
						return 1;
					case PlayerState.PlayingBackward:
						return -1;
					default:
						return 0;
				}
			}

			static void CreateSoundPipeline(Player player, out ISoundPlaybackEngine engine, out SoundDecoder decoder)
			{
				engine = null;
				decoder = null;

				if (player.IsSoundAvailable)
				{
					var header = player.soundDecoderFactory.Header;
					switch (player.State)
					{
						case PlayerState.PlayingForward:
							engine = player.soundPlaybackProvider.CreateEngineForward(header.FrequencyHz, header.BytesPerChannel, header.Channels);
							break;
						case PlayerState.PlayingBackward:
							engine = player.soundPlaybackProvider.CreateEngineBackward(header.FrequencyHz, header.BytesPerChannel, header.Channels);
							break;
						default:
							return;
					}

					decoder = player.soundDecoderFactory.CreateDecoder(engine);
				}
			}

			bool IsValidFrameIndex(int index)
			{
				return 0 <= index && index < frameCount;
			}

			int EnsureFrameIndexIsValid(int index)
			{
				return Math.Max(0, Math.Min(frameCount - 1, index));
			}
		}			
	}
}
