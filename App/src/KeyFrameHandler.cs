using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

///<summary>
///Keeps the key poses of the timeline clips and the poses of the frames between them.
///</summary>
public sealed class KeyFrameHandler
{
	#region Private Fields

	private readonly MotionCaptureSession StudioModel;
	private readonly string PoseName;
	private readonly Func<CharacterHeader, TimelineTrack> TrackProvider;
	private readonly Func<PoseStore, bool> IsCharacterPoseEditable;
	private readonly Action<PoseStore, bool> PosesChanged;

	private TimelineClip EditedClip;
	private PoseData SourcePose;
	private int SourceBeginFrame;
	private int SourceEndFrame;

	private PoseData CharactersLastRecalculation;
	private readonly string[] PredefinedPoses = new string[] { ResourceStrings4.GetString(-194629278), ResourceStrings4.GetString(-194629264), ResourceStrings4.GetString(-194629234) };

	#endregion

	#region Construction

	///<summary>
	///Constructor.
	///</summary>
	public KeyFrameHandler(MotionCaptureSession studioModel, Func<CharacterHeader, TimelineTrack> trackProvider, string poseName, Func<PoseStore, bool> isEditable, Action<PoseStore, bool> poseChanged)
	{
		if (studioModel == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629223));
		if (trackProvider == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629228));
		if (string.IsNullOrEmpty(poseName)) throw new ArgumentException(ResourceStrings4.GetString(-194629216));
		if (isEditable == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629193));
		if (poseChanged == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629182));

		this.StudioModel = studioModel;
		this.TrackProvider = trackProvider;
		this.PoseName = poseName;
		this.IsCharacterPoseEditable = isEditable;
		this.PosesChanged = poseChanged;

		// Captured so the first OnPoseChanged compares against the pose at construction.
		this.CapturePose();
		this.AddOrRemoveTrackChangeHandler();

		studioModel.Scene.SelectedCharacterChanged += (object s, EventArgs e) => this.AddOrRemoveTrackChangeHandler();
	}

	#endregion

	#region Private Properties

	private TimelineTrack ActiveTrack //the track of the selected character
	{
		get { return this.GetTrack(this.StudioModel.SelectedCharacterIndex); }
	}

	private Bone3D ReferenceBone
	{
		get { return this.StudioModel.CharacterMocaps[this.StudioModel.SelectedCharacterIndex].GetCharacter()[this.PoseName]; }
	}

	#endregion

	#region Private Methods

	private TimelineTrack GetTrack(int characterIndex)
	{
		return this.TrackProvider(this.StudioModel.Project.GetCharacters()[characterIndex]);
	}

	private void ActiveTrack_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// A previously active track still holds this handler; it is detached the first time that
		// track raises an event.
		if (sender != this.ActiveTrack)
		{
			((TimelineTrack)sender).CollectionChanged -= this.ActiveTrack_CollectionChanged;
			return;
		}

		// Reset carries no old or new items, so every clip is resubscribed and all frames are
		// reset.
		if (e.Action == NotifyCollectionChangedAction.Reset)
		{
			this.AddOrRemoveClipChangeHandlers();
			this.SetCharacterToExplicitPoses(0, this.StudioModel.FramesCount - 1);
			return;
		}

		var changedClips = new List<TimelineClip>();
		if (e.Action == NotifyCollectionChangedAction.Remove ||
			e.Action == NotifyCollectionChangedAction.Replace)
		{
			foreach (TimelineClip clip in e.OldItems)
				this.RemoveClipChangeHandlers(clip);
			changedClips.AddRange(e.OldItems.Cast<TimelineClip>());
		}
		if (e.Action == NotifyCollectionChangedAction.Add ||
			e.Action == NotifyCollectionChangedAction.Replace)
		{
			foreach (TimelineClip clip in e.NewItems)
				this.AddClipChangeHandlers(clip);
			changedClips.AddRange(e.NewItems.Cast<TimelineClip>());
		}

		// When no clips changed, the range comes back as FramesCount..-1 and nothing is reset.
		this.GetChangesRange(changedClips, out var firstChangedFrame, out var lastChangedFrame);
		this.SetCharacterToExplicitPoses(firstChangedFrame, lastChangedFrame);
	}

	private void AddOrRemoveTrackChangeHandler()
	{
		// With no track for the selected character, nothing is subscribed.
		if (this.ActiveTrack == null) return;

		this.CapturePose();
		this.AddOrRemoveClipChangeHandlers();
		this.ActiveTrack.CollectionChanged -= this.ActiveTrack_CollectionChanged; // prevents multiple subscribing
		this.ActiveTrack.CollectionChanged += this.ActiveTrack_CollectionChanged;
	}

	private void AddOrRemoveClipChangeHandlers()
	{
		foreach (TimelineClip clip in this.ActiveTrack)
		{
			this.RemoveClipChangeHandlers(clip); // prevents multiple subscribing
			this.AddClipChangeHandlers(clip);
		}
	}

	private void AddClipChangeHandlers(TimelineClip clip)
	{
		clip.EditingStarted += this.Clip_EditingStarted;
		clip.EditingFinished += this.Clip_EditingFinished;
	}

	private void RemoveClipChangeHandlers(TimelineClip clip)
	{
		clip.EditingStarted -= this.Clip_EditingStarted;
		clip.EditingFinished -= this.Clip_EditingFinished;
	}

	private void Clip_EditingStarted(object sender, EventArgs e)
	{
		var clip = (TimelineClip)sender;
		// The clip has left the active track, so its handlers are detached.
		if (!this.ActiveTrack.Contains(clip))
		{
			this.RemoveClipChangeHandlers(clip); //prevent new accidental event
			return;
		}

		// Only one clip may be edited at a time. A second start before the finish throws.
		if (this.EditedClip != null) throw new InvalidOperationException(ResourceStrings4.GetString(-194629155));
		this.EditedClip = clip;

		// The key pose lives at the clip's end frame. It is captured before editing so it can be
		// copied to the new end frame afterwards.
		this.SourcePose = this.GetPose(clip, this.StudioModel.SelectedCharacterIndex);
		this.SourceBeginFrame = clip.BeginFrame;
		this.SourceEndFrame = clip.EndFrame;
	}

	private void Clip_EditingFinished(object sender, EventArgs e)
	{
		var clip = (TimelineClip)sender;
		if (!this.ActiveTrack.Contains(clip))
		{
			this.RemoveClipChangeHandlers(clip); //prevent old accidental event
			return;
		}
		if (clip != this.EditedClip) throw new InvalidOperationException(ResourceStrings4.GetString(-194629132));

		if (this.EditedClip.BeginFrame != this.SourceBeginFrame || this.EditedClip.EndFrame != this.SourceEndFrame)
		{
			this.StudioModel.RecordUndoPoint(this.EditedClip.EndFrame);
			// Copies the captured key pose to the new end frame, after recording the undo point
			// for that frame.
			this.ApplyPoseToCharacter(this.SourcePose, this.EditedClip.EndFrame, this.StudioModel.SelectedCharacterIndex);

			this.GetChangesRange(this.SourceBeginFrame, this.SourceEndFrame, out var oldFirst, out var oldLast);
			this.GetChangesRange(this.EditedClip, out var newFirst, out var newLast);
			// Disjoint old and new ranges are reset separately, so the frames between them stay
			// untouched. Overlapping ranges are reset as one union.
			if (newLast < oldFirst || oldLast < newFirst)
			{
				this.SetCharacterToExplicitPoses(oldFirst, oldLast);
				this.SetCharacterToExplicitPoses(newFirst, newLast);
			}
			else
			{
				this.SetCharacterToExplicitPoses(Math.Min(newFirst, oldFirst), Math.Max(newLast, oldLast));
			}
		}

		// Clearing the state lets the next EditingStarted pass the single-edit check. -1 marks
		// that no edit is in progress.
		this.EditedClip = null;
		this.SourcePose = null;
		this.SourceBeginFrame = -1;
		this.SourceEndFrame = -1;
	}

	#endregion

	#region Public Methods

	///<summary>
	///Returns whether a clip ending at the current frame can be added to the active track.
	///</summary>
	public bool CanCreateClipAtCurrentFrame()
	{
		// Frame 0 cannot end a clip, and only one clip may end on a given frame.
		return this.StudioModel.CurrentFrame > 0 &&
			   this.StudioModel.Project != null &&
			   this.ActiveTrack != null &&
			   this.ActiveTrack.Any(this.EndsAtCurrentFrame) == false;
	}

	///<summary>
	///Creates a new clip on the active track that ends on the current frame.
	///</summary>
	public TimelineClip CreateClipAtCurrentFrame()
	{
		if (!this.CanCreateClipAtCurrentFrame()) throw new InvalidOperationException(ResourceStrings4.GetString(-194629597));

		//a new clip lasts at most half a second
		var currentPoseEndsAt = new TimeSpan(this.StudioModel.CurrentFrame * this.ActiveTrack.TimePerFrame.Ticks);
		// 5,000,000 ticks is half a second. At 400,000 ticks per frame, frame 5 ends at 2,000,000
		// ticks, so the clip begins at zero.
		var currentPoseDuration = new TimeSpan(Math.Min(5000000L, currentPoseEndsAt.Ticks));

		var newClip = new TimelineClip
		{
			BeginTime = currentPoseEndsAt - currentPoseDuration,
			Duration = currentPoseDuration
		};

		// resolve overlap with the clip covering the current frame
		var oldClip = this.ActiveTrack
			.Where(this.CoversCurrentFrame)
			.SingleOrDefault();
		if (oldClip != null)
		{
			// Duration is set before BeginTime moves so the end stays on the current frame. The
			// new clip takes over the old clip's start.
			newClip.Duration = newClip.EndTime - oldClip.BeginTime;
			newClip.BeginTime = oldClip.BeginTime;
			// The old clip keeps only the part after the new clip's end. Its Duration is again
			// taken before its BeginTime moves.
			oldClip.Duration = oldClip.EndTime - newClip.EndTime;
			oldClip.BeginTime = newClip.EndTime;
		}
		else
		{
			// With no earlier clip this is TimeSpan.Zero, which never shortens the new clip.
			var lastClipEnd = (from c in this.ActiveTrack where this.EndsBeforeCurrentFrame(c) orderby c.EndTime select c.EndTime).LastOrDefault();
			if (newClip.BeginTime < lastClipEnd)
			{
				newClip.Duration = newClip.EndTime - lastClipEnd;
				newClip.BeginTime = lastClipEnd;
			}
		}

		this.ActiveTrack.Add(newClip);

		return newClip;
	}

	///<summary>
	///Removes the clips ending within the frame range and recalculates the affected frames.
	///</summary>
	public void RemoveClipsInRange(int beginFrame, int endFrame)
	{
		// A clip is removed when its end frame lies in the inclusive range, even if it begins
		// before beginFrame.
		var clipsToDelete = (from clip in this.ActiveTrack where beginFrame <= clip.EndFrame && clip.EndFrame <= endFrame select clip).ToArray();
		// The range is taken while the clips are still on the track, because the following-clip
		// lookup reads the track. With nothing to delete it is FramesCount..-1, and the union
		// below falls back to beginFrame..endFrame.
		this.GetChangesRange(clipsToDelete, out var firstChangedFrame, out var lastChangedFrame);

		firstChangedFrame = Math.Min(firstChangedFrame, beginFrame);
		lastChangedFrame = Math.Max(lastChangedFrame, endFrame);

		foreach (var clip in clipsToDelete)
			this.ActiveTrack.Remove(clip);

		this.SetCharacterToExplicitPoses(firstChangedFrame, lastChangedFrame);
	}

	///<summary>
	///Moves the begin time of the specified clip, limited by the end of the previous clip
	///and by one frame before its own end.
	///</summary>
	internal static void MoveLeftEdge(TimelineClip clip, TimeSpan desiredLeftTime)
	{
		if (clip == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629543));

		// determine time boundaries
		var maxEndTime = (from c in clip.Parent where c.BeginTime < clip.BeginTime orderby c.EndTime descending select c.EndTime).FirstOrDefault();
		TimeSpan minPossibleBeginTime = maxEndTime;
		// The clip must stay at least one frame long.
		TimeSpan maxPossibleBeginTime = clip.EndTime - clip.TimePerFrame;

		// move accordingly
		if (desiredLeftTime < minPossibleBeginTime)
			desiredLeftTime = minPossibleBeginTime;
		else if (desiredLeftTime > maxPossibleBeginTime)
			desiredLeftTime = maxPossibleBeginTime;

		// Duration is recomputed so the end time stays fixed.
		clip.EditAndNotifyAboutLeftMoved(desiredLeftTime, clip.EndTime - desiredLeftTime);
	}

	///<summary>
	///Moves the end time of the specified clip, keeping it out of the other clips on the track.
	///</summary>
	internal static void MoveRightEdge(TimelineClip clip, TimeSpan desiredRightTime, TimeSpan desiredDuration)
	{
		if (clip == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629548));

		// align to frame
		KeyFrameHandler.AlignRightMove(clip, ref desiredRightTime);
		var desiredLeftTime = desiredRightTime - desiredDuration;

		// prevent clip overlap
		KeyFrameHandler.PreventClipOverlap(clip, desiredRightTime, ref desiredLeftTime);

		// move accordingly
		clip.EditAndNotifyAboutRightMoved(desiredLeftTime, desiredRightTime - desiredLeftTime);
	}

	///<summary>
	///Limits the desired new end time to the track and moves it out of any other clip it falls into.
	///</summary>
	private static void AlignRightMove(TimelineClip clip, ref TimeSpan desiredRightTime)
	{
		// Keeps the end between one frame and the end of the track.
		if (desiredRightTime < clip.TimePerFrame) desiredRightTime = clip.TimePerFrame;
		else if (desiredRightTime > clip.ParentDuration) desiredRightTime = clip.ParentDuration;

		// Integer division floors to a whole frame: with 400,000 ticks per frame, 1,000,000 ticks
		// gives frame 2.
		long alignedEndFrame = desiredRightTime.Ticks / clip.TimePerFrame.Ticks;

		// Finds the other clip whose span, begin exclusive and end inclusive, holds the aligned
		// end frame. SingleOrDefault throws if two clips match, so clips on a track must not
		// overlap.
		TimelineClip nextClip = (from c in clip.Parent where c != clip && c.BeginFrame < alignedEndFrame && alignedEndFrame <= c.EndFrame select c).SingleOrDefault();
		if (nextClip != null)
		{
			var orderedClips = (from c in clip.Parent where c != clip select c).OrderBy((TimelineClip ea) => ea.BeginTime).ToList();
			int index = orderedClips.IndexOf(nextClip);

			//Search for the beginning of the run of adjoining clips.
			int first = index;
			for (; first > 0; first--)
			{
				// Clips count as adjoining while the next one begins at or before the previous end
				// frame; a gap of a frame or more ends the run.
				if (orderedClips[first - 1].EndFrame < orderedClips[first].BeginFrame)
					break;
			}
			var currentBeginning = orderedClips[first].BeginTime;

			//Search for the end of the run of adjoining clips.
			int last = index;
			for (; last < orderedClips.Count - 1; last++)
			{
				if (orderedClips[last].EndFrame < orderedClips[last + 1].BeginFrame)
					break;
			}
			// One frame past the run, because the end frame may not equal the end frame of another
			// clip.
			var maxEnd = orderedClips[last].EndTime + clip.TimePerFrame;

			// If the run starts before the first frame boundary, its start cannot serve as an end,
			// since a clip needs at least one frame.
			if (currentBeginning < clip.TimePerFrame) //not enough space at beginning
			{
				desiredRightTime = maxEnd;
			}
			else if (maxEnd > clip.ParentDuration) //not enough space at end
			{
				desiredRightTime = currentBeginning;
			}
			else if (desiredRightTime - currentBeginning > maxEnd - desiredRightTime) //closer to end than to beginning
			{
				desiredRightTime = maxEnd;
			}
			else //closer to beginning
			{
				desiredRightTime = currentBeginning;
			}
		}
	}

	///<summary>
	///Prevents the new end time causing overlapping of clips.
	///</summary>
	private static void PreventClipOverlap(TimelineClip clip, TimeSpan desiredRightTime, ref TimeSpan desiredLeftTime)
	{
		long desiredFrame = desiredRightTime.Ticks / clip.TimePerFrame.Ticks;
		var minBeginTime = TimeSpan.Zero;

		// The latest-ending clip among those beginning before the desired end frame sets the
		// lowest allowed begin time. Only the left time is clamped.
		var evenPreviousClip = (from c in clip.Parent where c != clip && c.BeginFrame < desiredFrame orderby c.EndTime descending select c).FirstOrDefault();
		minBeginTime = evenPreviousClip != null ? evenPreviousClip.EndTime : TimeSpan.Zero;

		if (desiredLeftTime < minBeginTime)
			desiredLeftTime = minBeginTime;
	}

	private static PoseData InterpolatePoses(PoseData first, PoseData second, float amount)
	{
		var result = new PoseData();

		// The result holds only the bones of the first pose. A bone missing from the second keeps
		// its first rotation, and bones only in the second are dropped.
		foreach (var rotation in first.BoneRotations)
		{
			Quaternion start = rotation.Value, end;
			if (second.BoneRotations.TryGetValue(rotation.Key, out end) == false)
				end = start;

			Quaternion q = Quaternion.Slerp(start, end, amount);
			result.BoneRotations.Add(rotation.Key, q);
		}

		return result;
	}
	#region Applying Poses to Character

	/// <summary>
	/// Resets and recalculates all frames of all characters.
	/// </summary>
	public void RefreshAllCharacters()
	{
		for (int i = 0; i < this.StudioModel.CharacterCount; i++)
		{
			this.SetCharacterToExplicitPoses(0, this.StudioModel.FramesCount - 1, i);
			this.UpdateCharacterToExplicitPoses(0, this.StudioModel.FramesCount - 1, i);
		}
	}

	/// <summary>
	/// Resets all frames of all characters.
	/// </summary>
	public void RefreshAllFrames()
	{
		for (int i = 0; i < this.StudioModel.CharacterCount; i++)
		{
			this.SetCharacterToExplicitPoses(0, this.StudioModel.FramesCount - 1, i);
		}
	}

	/// <summary>
	/// Recalculates the pose of the frame for all characters.
	/// </summary>
	public void RefreshFrameOnAllCharacters(int frame)
	{
		for (int i = 0; i < this.StudioModel.CharacterCount; i++)
			this.UpdateCharacterToExplicitPoses(frame, frame, i);
	}

	/// <summary>
	/// Recalculates characters poses for frame range.
	/// </summary>
	public void RefreshFrameRange(int firstFrame, int lastFrame)
	{
		for (int i = 0; i < this.StudioModel.CharacterCount; i++)
			this.UpdateCharacterToExplicitPoses(firstFrame, lastFrame, i);
	}

	/// <summary>
	/// Resets the frame range of the selected character.
	/// </summary>
	private void SetCharacterToExplicitPoses(int firstFrame, int lastFrame)
	{
		this.SetCharacterToExplicitPoses(firstFrame, lastFrame, this.StudioModel.SelectedCharacterIndex);
	}

	///<summary>
	///Resets the frame range of the character and recalculates the current frame if it lies within the range.
	///</summary>
	private void SetCharacterToExplicitPoses(int firstFrame, int lastFrame, int characterIndex)
	{
		for (int i = firstFrame; i <= lastFrame; i++)
			this.NotifyFrameReset(i, characterIndex);

		// The current frame is recalculated for every character, not just this one.
		if (firstFrame <= this.StudioModel.CurrentFrame && this.StudioModel.CurrentFrame <= lastFrame)
			this.RefreshFrameOnAllCharacters(this.StudioModel.CurrentFrame);
	}

	/// <summary>
	/// Recalculates the poses of the character for the frame range.
	/// </summary>
	private void UpdateCharacterToExplicitPoses(int firstFrame, int lastFrame, int characterIndex) //interpolation per character
	{
		// Empty ranges, or ranges wholly outside the frames, do nothing.
		if (lastFrame < firstFrame) return;
		if (firstFrame >= this.StudioModel.FramesCount) return;
		if (lastFrame < 0) return;

		// A single frame that keeps its own pose needs no recalculation.
		if (firstFrame == lastFrame && this.CharacterPoseExists(firstFrame, characterIndex)) return;

		new PoseRecalculation(this, firstFrame, lastFrame, characterIndex).EvaluateFrames();
	}

	/// <summary>
	/// Reports the frame of the character as reset.
	/// </summary>
	private void NotifyFrameReset(int frame, int characterIndex)
	{
		this.PosesChanged.Invoke(this.StudioModel.CharacterMocaps[characterIndex].GetFrames()[frame], false);
	}

	/// <summary>
	/// Reports the frame of the character as recalculated.
	/// </summary>
	private void NotifyFrameUpdated(int frame, int characterIndex)
	{
		this.PosesChanged.Invoke(this.StudioModel.CharacterMocaps[characterIndex].GetFrames()[frame], true);
	}

	/// <summary>
	/// Returns whether the frame of the character keeps its own pose.
	/// </summary>
	private bool CharacterPoseExists(int frame, int characterIndex)
	{
		return this.IsCharacterPoseEditable(this.StudioModel.CharacterMocaps[characterIndex].GetFrames()[frame]);
	}

	/// <summary>
	/// Returns whether the clip ends at the current frame.
	/// </summary>
	private bool EndsAtCurrentFrame(TimelineClip c)
	{
		return c.EndFrame == this.StudioModel.CurrentFrame;
	}

	/// <summary>
	/// Returns whether the current frame is after BeginFrame and not after EndFrame.
	/// </summary>
	private bool CoversCurrentFrame(TimelineClip c)
	{
		return c.BeginFrame < this.StudioModel.CurrentFrame && this.StudioModel.CurrentFrame <= c.EndFrame;
	}

	/// <summary>
	/// Returns whether the clip ends before the current frame.
	/// </summary>
	private bool EndsBeforeCurrentFrame(TimelineClip c)
	{
		return c.EndFrame < this.StudioModel.CurrentFrame;
	}

	/// <summary>
	/// Calculates the poses of a frame range of a character from the key poses at the ends of the clips.
	/// </summary>
	private class PoseRecalculation
	{
		private readonly KeyFrameHandler Owner;
		private readonly int FirstFrame;
		private readonly int LastFrame;
		private readonly int CharacterIndex;

		private readonly TimelineTrack Track;
		private readonly PoseData TPose;

		private TimelineClip[] RelevantClips;

		public PoseRecalculation(KeyFrameHandler owner, int firstFrame, int lastFrame, int characterIndex)
		{
			Owner = owner;
			FirstFrame = firstFrame;
			LastFrame = lastFrame;
			CharacterIndex = characterIndex;

			Track = owner.GetTrack(characterIndex);
			// The T-pose fills frames before the first key pose, and all frames when there are no
			// clips.
			TPose = owner.GetCharacterPose(owner.StudioModel.CharacterMocaps[characterIndex].GetCharacter().TPose);
		}

		public void EvaluateFrames()
		{
			this.RelevantClips = this.Track
				.OrderBy(c => c.BeginFrame)
				.ToArray();

			if (this.RelevantClips.Length == 0)
			{
				this.EvaluateFrames(frame =>
				{
					if (this.Owner.CharacterPoseExists(frame, this.CharacterIndex))
						return;

					this.Owner.ApplyPoseToCharacter(this.TPose, frame, this.CharacterIndex);
					this.Owner.NotifyFrameUpdated(frame, this.CharacterIndex);
				});
			}
			else
			{
				// Keeps the clips from the last one ending at or before FirstFrame through the
				// first one ending after LastFrame. These are the only key poses any frame in the
				// range can depend on.
				var clipBeforeRange = this.RelevantClips.LastOrDefault(c => c.EndFrame <= this.FirstFrame);
				var clipAfterRange = this.RelevantClips.FirstOrDefault(c => this.LastFrame < c.EndFrame);

				this.RelevantClips = this.RelevantClips.Where(c =>
					(clipBeforeRange == null || c.EndFrame >= clipBeforeRange.EndFrame) &&
					(clipAfterRange == null || c.EndFrame <= clipAfterRange.EndFrame)).ToArray();

				this.EvaluateFrames(this.EvaluateSuchFramesWhereClipExists);
			}

			// After recalculation, the character shows the stored pose of the current frame.
			if (this.FirstFrame <= this.Owner.StudioModel.CurrentFrame && this.Owner.StudioModel.CurrentFrame <= this.LastFrame)
			{
				var model = this.Owner.StudioModel.CharacterMocaps[this.CharacterIndex];
				model.GetCharacter().CurrentPose = model.CurrentFrameData().KeyPose1;
			}
		}

		private void EvaluateFrames(Action<int> evaluateFrame)
		{
			// Ranges over 16 frames run in parallel, so frames are evaluated and reported in no
			// fixed order. Each call must touch only its own frame.
			if (this.LastFrame - this.FirstFrame + 1 > 16)
				Parallel.For(this.FirstFrame, this.LastFrame + 1, evaluateFrame);
			else
				for (int i = this.FirstFrame; i <= this.LastFrame; i++)
					evaluateFrame(i);
		}

		private void EvaluateSuchFramesWhereClipExists(int frame)
		{
			// Frames that keep their own pose are left alone.
			if (this.Owner.CharacterPoseExists(frame, this.CharacterIndex))
				return;

			TimelineClip previousClip = Array.FindLast(this.RelevantClips, (TimelineClip c) => c.EndFrame <= frame);
			TimelineClip nextClip = Array.Find(this.RelevantClips, (TimelineClip c) => frame < c.EndFrame);

			PoseData calculatedPose;
			// With no earlier key pose, at least one clip ends after this frame, so nextClip is
			// not null here.
			if (previousClip == null)
			{
				// Blend amount is (frame - BeginFrame) / FramesCount. For a clip beginning at 10
				// with 20 frames, frame 15 gives 5 / 20 = 0.25.
				if (nextClip.BeginFrame < frame)
					calculatedPose = KeyFrameHandler.InterpolatePoses(this.TPose, this.Owner.GetPose(nextClip, this.CharacterIndex), (frame - nextClip.BeginFrame) / (float)nextClip.FramesCount);
				else
					calculatedPose = this.TPose;
			}
			else
			{
				// This is the key frame itself: its stored pose stays as it is and is only
				// reported.
				if (previousClip.EndFrame == frame)
				{
					this.Owner.NotifyFrameUpdated(frame, this.CharacterIndex);
					return;
				}

				// After the last key pose the character holds that pose.
				if (nextClip == null)
					calculatedPose = this.Owner.GetPose(previousClip, this.CharacterIndex);
				else if (nextClip.BeginFrame < frame)
					calculatedPose = KeyFrameHandler.InterpolatePoses(this.Owner.GetPose(previousClip, this.CharacterIndex), this.Owner.GetPose(nextClip, this.CharacterIndex), (frame - nextClip.BeginFrame) / (float)nextClip.FramesCount);
				else //if no interpolation needed, then copy stored pose
					calculatedPose = this.Owner.GetPose(previousClip, this.CharacterIndex);
			}

			this.Owner.ApplyPoseToCharacter(calculatedPose, frame, this.CharacterIndex);
			this.Owner.NotifyFrameUpdated(frame, this.CharacterIndex);
		}
	}

	#endregion

	#region Recalculating Poses

	/// <summary>
	/// Gets the names of the predefined poses.
	/// </summary>
	public IReadOnlyCollection<string> GetSectionNames()
	{
		return this.PredefinedPoses;
	}

	/// <summary>
	/// Loads the predefined pose with the specified name into the end frame of the clip.
	/// </summary>
	public void LoadPoseFromFile(TimelineClip clip, string predefinedPoseName)
	{
		if (clip == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194629521));
		if (this.ActiveTrack.Contains(clip) == false) throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194629510), ResourceStrings4.GetString(-194629515));

		var fileName = string.Format(ResourceStrings4.GetString(-194629446), this.PoseName, predefinedPoseName, FileTypeRegistry2.PrimaryFileType.Extension);
		var pose = new PoseData();
		try
		{
			using (var stream = EmbeddedResourceLoader.OpenStream(fileName))
				pose.LoadFromXml(stream);
		}
		catch (Exception e)
		{
			// Any load failure is reported as an unknown pose name, with the cause as the inner
			// exception.
			throw new ArgumentOutOfRangeException(string.Format(ResourceStrings4.GetString(-194629415), predefinedPoseName), e);
		}

		// The undo point is recorded before the end frame is overwritten.
		this.StudioModel.RecordUndoPoint(clip.EndFrame);
		this.ApplyPoseToCharacter(pose, clip.EndFrame, this.StudioModel.SelectedCharacterIndex);
		this.GetChangesRange(clip, out var firstChangedFrame, out var lastChangedFrame);
		this.SetCharacterToExplicitPoses(firstChangedFrame, lastChangedFrame);
	}

	/// <summary>
	/// Calculates the new value of <see cref="CharactersLastRecalculation" />.
	/// </summary>
	public void CapturePose()
	{
		this.CharactersLastRecalculation = GetCharacterPose(this.StudioModel.CurrentPose3D);
	}

	/// <summary>
	/// If the current pose of the selected character differs from the last known state, updates the last known state
	/// and recalculates the clip ending at the current frame (if exists) or adds one.
	/// </summary>
	public void OnPoseChanged()
	{
		PoseData charactersPose = GetCharacterPose(this.StudioModel.CurrentPose3D);
		// An unchanged pose does nothing, so repeated notifications create no clips.
		if (charactersPose.Equals(this.CharactersLastRecalculation) == false)
		{
			this.CharactersLastRecalculation = charactersPose;

			// Frame 0 cannot be a clip end.
			if (this.StudioModel.CurrentFrame > 0 && this.ActiveTrack != null)
			{
				TimelineClip clipWithEndFrame = this.ActiveTrack.Where(c => c.EndFrame == this.StudioModel.CurrentFrame).SingleOrDefault();
				if (clipWithEndFrame != null)
					this.RecalculatePosesAtCurrentFrameManually(clipWithEndFrame);
				else
					this.CreateClipAtCurrentFrame();
			}
		}
	}

	/// <summary>
	/// Recalculates the frames affected by the clip.
	/// </summary>
	private void RecalculatePosesAtCurrentFrameManually(TimelineClip clip)
	{
		this.GetChangesRange(clip, out var firstChangedFrame, out var lastChangedFrame);
		this.SetCharacterToExplicitPoses(firstChangedFrame, lastChangedFrame);
	}

	/// <summary>
	/// Returns the pose of the character at the end frame of the clip.
	/// </summary>
	private PoseData GetPose(TimelineClip clip, int characterIndex)
	{
		return this.GetCharacterPose(this.StudioModel.CharacterMocaps[characterIndex].GetFrames()[clip.EndFrame].KeyPose1);
	}

	/// <summary>
	/// Applies the pose to the frame of the character.
	/// </summary>
	private void ApplyPoseToCharacter(PoseData pose, int frame, int characterIndex)
	{
		var model = this.StudioModel.CharacterMocaps[characterIndex];
		var poseStore = model.GetFrames()[frame];
		pose.ApplyTo(poseStore.KeyPose1, model.GetCharacter());

		// The second and third key poses are optional and written only when present.
		if (poseStore.KeyPose2 != null)
			pose.ApplyTo(poseStore.KeyPose2, model.GetCharacter());
		if (poseStore.KeyPose3 != null)
			pose.ApplyTo(poseStore.KeyPose3, model.GetCharacter());
	}

	/// <summary>
	/// Retrieves the pose data from the character pose.
	/// </summary>
	private PoseData GetCharacterPose(Pose3D characterPose)
	{
		var poseData = new PoseData();
		poseData.FillFrom(characterPose, this.ReferenceBone, false, true);

		return poseData;
	}

	#endregion

	#endregion

	///<summary>
	///Returns the union of the frame ranges affected by the clips.
	///</summary>
	private void GetChangesRange(IEnumerable<TimelineClip> clips, out int firstChangedFrame, out int lastChangedFrame)
	{
		// These start values are an empty range, which callers' loops skip when there are no
		// clips.
		firstChangedFrame = this.StudioModel.FramesCount;
		lastChangedFrame = -1;
		foreach (TimelineClip clip in clips)
		{
			this.GetChangesRange(clip, out var temp_firstChangedFrame, out var temp_lastChangedFrame);
			if (temp_firstChangedFrame < firstChangedFrame) firstChangedFrame = temp_firstChangedFrame;
			if (temp_lastChangedFrame > lastChangedFrame) lastChangedFrame = temp_lastChangedFrame;
		}
	}

	///<summary>
	///Returns the changes range from a changed clip as is.
	///</summary>
	private void GetChangesRange(TimelineClip clip, out int firstChangedFrame, out int lastChangedFrame)
	{
		this.GetChangesRange(clip.BeginFrame, clip.EndFrame, out firstChangedFrame, out lastChangedFrame);
	}

	///<summary>
	///Returns the frames affected by a clip with the given begin and end frames:
	///up to the end of the following clip, or up to the last frame.
	///</summary>
	private void GetChangesRange(int beginFrame, int endFrame, out int firstChangedFrame, out int lastChangedFrame)
	{
		// A clip must span at least one frame.
		if (endFrame <= beginFrame) throw new ArgumentException(ResourceStrings4.GetString(-194629384));

		// The next key pose bounds the change. For a clip 10–20 followed by one 20–35, frames
		// 10..35 are affected.
		var followingClip = (from c in this.ActiveTrack where c.BeginFrame >= endFrame orderby c.BeginFrame select c).FirstOrDefault();

		firstChangedFrame = beginFrame;
		// With no following clip, the held pose reaches the last frame.
		lastChangedFrame = followingClip == null ? this.StudioModel.FramesCount - 1 : followingClip.EndFrame;
	}
}
