/*
 * Animation player that forwards playback, frame and timing calls to whichever source is active:
 * its own AnimationPlayer by default, or a video session once Open succeeds. Change and completion
 * events from either source are re-raised only while that source is the active one, and some
 * property names also raise dependent names. Close hands the current frame back to the default
 * source before disposing the session. Volume and mute are kept here so each new session receives
 * them. A nesting counter freezes the reported frame and seeks back to it when the outermost
 * freeze ends.
 */
using System;
using System.ComponentModel;
using System.Linq;
using velveMex;
using evveTix.CharacterAnimation;
using evveTix.Video;
using zalleLixMath;
using zalleLixSkeletonModels;
using K4AdotNet;
using SharpAvi;

public abstract class VideoPlayerBase : AnimationPlayerBase
{
	/// <summary>
	/// Either defaultSource or videoSession; every playback member reads through it.
	/// </summary>
	private IPlaybackTimeline activeSource;

	private IVideoSession videoSession;

	private readonly AnimationPlayer defaultSource = new AnimationPlayer();

	private bool playRequested;

	/// <summary>
	/// Nesting depth of BeginFixedFrame/EndFixedFrame calls; fixedFrame is only meaningful while
	/// this is above zero.
	/// </summary>
	private int fixedFrameDepth;

	private int fixedFrame;

	private bool muteSound;

	/// <summary>
	/// Volume and mute live here so they persist across sessions and can be pushed into each
	/// session that Open creates.
	/// </summary>
	private double soundVolume = 1.0;

	public VideoPlayerBase()
	{
		defaultSource.PropertyChanged += delegate(object a, PropertyChangedEventArgs c)
		{
			// The sender check drops events from a source that is no longer active, and one
			// property name also raises a dependent name.
			if (a == activeSource)
			{
				RaisePropertyChanged(c.PropertyName);
				if (c.PropertyName == ResourceStrings4.GetString(-194637849))
				{
					RaisePropertyChanged(ResourceStrings4.GetString(-194529973));
				}
			}
		};
		defaultSource.AddPlaybackHandler(OnDefaultSourceCompleted);
		activeSource = defaultSource;
	}

	internal IVideoSession GetVideoPlayer()
	{
		return videoSession;
	}

	public bool IsVideoOpen => videoSession != null;

	internal AnimationPlayer GetDefaultSource()
	{
		return defaultSource;
	}

	public SharpDX.Toolkit.Graphics.Texture2DBase[] VideoTexture
	{
		get
		{
			if (!IsVideoOpen)
			{
				return null;
			}
			return videoSession.PrimaryVideoTextures;
		}
	}

	public VideoLayout VideoLayout
	{
		get
		{
			if (videoSession == null)
			{
				return VideoLayout.Dummy;
			}
			return videoSession.VideoLayout;
		}
	}

	private void OnVideoCompleted(object a, EventArgs c)
	{
		// A session that has been replaced cannot raise Completed, because only the active source
		// passes this check.
		if (a == activeSource)
		{
			RaiseCompleted();
		}
	}

	private void OnDefaultSourceCompleted(object a, EventArgs c)
	{
		if (a == activeSource)
		{
			RaiseCompleted();
		}
	}

	private void OnVideoPropertyChanged(object a, PropertyChangedEventArgs c)
	{
		if (a != activeSource)
		{
			return;
		}
		RaisePropertyChanged(c.PropertyName);
		string propertyName = c.PropertyName;
		if (propertyName == ResourceStrings4.GetString(-194637849))
		{
			RaisePropertyChanged(ResourceStrings4.GetString(-194529973));
		}
		else if (propertyName == ResourceStrings4.GetString(-194631045))
		{
			RaisePropertyChanged(ResourceStrings4.GetString(-194631034));
		}
	}

	protected override void RaisePropertyChanged(string a)
	{
		base.RaisePropertyChanged(a);
		// Raising this one name also raises a second one through the same method, so callers that
		// notify it get both.
		if (a == ResourceStrings4.GetString(-194529973))
		{
			RaisePropertyChanged(ResourceStrings4.GetString(-194548415));
		}
	}

	public virtual void Open(string a)
	{
		// Close runs first, so activeSource is back on defaultSource. A null from CreatePlayer
		// leaves it there, and the player stays on its own animation.
		Close();
		if (!string.IsNullOrEmpty(a))
		{
			IVideoSession session = CreatePlayer(a);
			if (session != null)
			{
				// Settings are applied before the handlers are attached and before the session
				// becomes active, so those assignments raise nothing through this player.
				session.SoundVolume = SoundVolume;
				session.MuteSound = MuteSound;
				session.PropertyChanged += OnVideoPropertyChanged;
				session.AddPlaybackHandler(OnVideoCompleted);
				videoSession = session;
				activeSource = videoSession;
			}
		}
		// The same set of names is raised whether or not a session opened, so bindings re-read
		// every value that depends on the source.
		RaisePropertyChanged(ResourceStrings4.GetString(-194630999));
		RaisePropertyChanged(ResourceStrings4.GetString(-194533771));
		RaisePropertyChanged(ResourceStrings4.GetString(-194533804));
		RaisePropertyChanged(ResourceStrings4.GetString(-194533789));
		RaisePropertyChanged(ResourceStrings4.GetString(-194630981));
		RaisePropertyChanged(ResourceStrings4.GetString(-194638326));
		RaisePropertyChanged(ResourceStrings4.GetString(-194637849));
		RaisePropertyChanged(ResourceStrings4.GetString(-194548415));
		RaisePropertyChanged(ResourceStrings4.GetString(-194630961));
	}

	protected void Close()
	{
		// Pause reaches the session while it is still active. FixedCurrentFrame is read before the
		// switch, so the default source resumes at the session's frame, or at the frozen frame if
		// one is held.
		Pause();
		if (!object.ReferenceEquals(activeSource, defaultSource))
		{
			defaultSource.CurrentFrame = FixedCurrentFrame;
			activeSource = defaultSource;
		}
		if (IsVideoOpen)
		{
			INotifyPropertyChanged notifier = videoSession;
			if (notifier != null)
			{
				// Handlers are removed before Dispose so the disposed session's events no longer
				// reach this player through them.
				notifier.PropertyChanged -= OnVideoPropertyChanged;
			}
			videoSession.RemovePlaybackHandler(OnVideoCompleted);
			videoSession.Dispose();
			videoSession = null;
			OnVideoClosed();
		}
		RaisePropertyChanged(ResourceStrings4.GetString(-194630999));
		RaisePropertyChanged(ResourceStrings4.GetString(-194533771));
		RaisePropertyChanged(ResourceStrings4.GetString(-194533804));
		RaisePropertyChanged(ResourceStrings4.GetString(-194533789));
		RaisePropertyChanged(ResourceStrings4.GetString(-194630981));
		RaisePropertyChanged(ResourceStrings4.GetString(-194638326));
		RaisePropertyChanged(ResourceStrings4.GetString(-194637849));
		RaisePropertyChanged(ResourceStrings4.GetString(-194548415));
		RaisePropertyChanged(ResourceStrings4.GetString(-194630961));
	}

	public override void SeekTo(int a)
	{
		activeSource.SeekTo(a);
	}

	public override bool IsPlaying
	{
		get
		{
			if (activeSource != null)
			{
				return activeSource.IsPlaying;
			}
			return false;
		}
	}

	protected bool IsPlayRequested()
	{
		return playRequested;
	}

	private void SetPlayRequested(bool a)
	{
		playRequested = a;
	}

	public override void SetClip(TimelineClip a, bool c = false)
	{
		activeSource.SetClip(a, c);
		SetPlayRequested(c);
	}

	public override void Pause()
	{
		activeSource.Pause();
	}

	public void BeginFixedFrame()
	{
		// Only the outermost call captures the frame: Begin, Begin, End, End captures once and
		// seeks once, at the last End.
		if (fixedFrameDepth == 0)
		{
			fixedFrame = activeSource.CurrentFrame;
		}
		fixedFrameDepth++;
	}

	public void EndFixedFrame()
	{
		fixedFrameDepth--;
		if (fixedFrameDepth == 0)
		{
			SeekTo(fixedFrame);
		}
	}

	public bool IsInFixedCurrentFrameMode => fixedFrameDepth > 0;

	public int FixedCurrentFrame
	{
		get
		{
			if (!IsInFixedCurrentFrameMode)
			{
				return CurrentFrame;
			}
			return fixedFrame;
		}
		set
		{
			// Clamped into 0..MaxFrameIndex: with MaxFrameIndex 99, 120 becomes 99 and -5 becomes
			// 0. While frozen, only the held frame changes and is announced; the source does not
			// move.
			int num = Math.Max(0, Math.Min(MaxFrameIndex, value));
			if (IsInFixedCurrentFrameMode)
			{
				fixedFrame = num;
				RaisePropertyChanged(ResourceStrings4.GetString(-194529973));
			}
			else
			{
				CurrentFrame = num;
			}
		}
	}

	/// <summary>
	/// Uses the frozen frame when one is held: 40 ms per frame at frame 25 gives 1.0 s.
	/// </summary>
	public override TimeSpan Position => TimeSpan.FromSeconds(TimePerFrame.TotalSeconds * FixedCurrentFrame);

	public override int CurrentFrame
	{
		get
		{
			return activeSource.CurrentFrame;
		}
		set
		{
			SeekTo(value);
			// With suppression on, the seek still happens but this notification is skipped.
			if (!SuppressPropertyChangedForTracking)
			{
				RaisePropertyChanged(ResourceStrings4.GetString(-194637849));
			}
		}
	}

	public bool SuppressPropertyChangedForTracking
	{
		get
		{
			return activeSource.SuppressPropertyChangedForTracking;
		}
		set
		{
			activeSource.SuppressPropertyChangedForTracking = value;
			if (value)
			{
				RaisePropertyChanged(ResourceStrings4.GetString(-194529973));
			}
		}
	}

	public override int FramesCount => activeSource.FramesCount;

	public override TimeSpan TimePerFrame => activeSource.TimePerFrame;

	public bool IsSoundAvailable
	{
		get
		{
			// Only a session can report sound; the default animation gives false.
			if (!(activeSource is IVideoSession session))
			{
				return false;
			}
			return session.IsSoundAvailable;
		}
	}

	public double SoundVolume
	{
		get
		{
			return soundVolume;
		}
		set
		{
			soundVolume = value;
			IVideoSession session = GetVideoPlayer();
			if (session != null)
			{
				session.SoundVolume = value;
			}
			else
			{
				RaisePropertyChanged(ResourceStrings4.GetString(-194630954));
			}
		}
	}

	public bool MuteSound
	{
		get
		{
			return muteSound;
		}
		set
		{
			muteSound = value;
			IVideoSession session = GetVideoPlayer();
			if (session != null)
			{
				session.MuteSound = value;
			}
			else
			{
				RaisePropertyChanged(ResourceStrings4.GetString(-194630920));
			}
		}
	}

	protected abstract IVideoSession CreatePlayer(string p0);

	protected abstract void OnVideoClosed();

	/// <summary>
	/// Redraws the scene for the current state; the player itself has nothing to draw, the session
	/// overrides it.
	/// </summary>
	protected virtual void RefreshScene()
	{
	}
}
