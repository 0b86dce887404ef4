using evveTix.MotionCapture;
using evveTix.MotionCapture.Persistence;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using cytaRia;
using evveTix.CharacterAnimation;
using System.Numerics;

public sealed partial class CharacterPoseController : IMotionSource {
	/// <summary>
	/// Every frame and option read goes through the project on each call, so edits made there are
	/// seen at once; this controller keeps only the character index.
	/// </summary>
	private readonly MotionProject mProject;
	private readonly int _characterIndex;
	/// <summary>
	/// Tracks the T-pose's Y translation so IsLikeTPose can still compare against the previous
	/// T-pose height after the character's TPose is replaced.
	/// </summary>
	private float _TOsY;
	private readonly Character3D _character;

	public CharacterPoseController(MotionProject parent, Character3D character, int characterIndex) {
		mProject = parent;
        _character = character;
        _characterIndex = characterIndex;
		_TOsY = character.TPose.Translation.Y;
        this.GetCharacter().PropertyChanged += OnCharacterPropertyChanged;
	}

    public Character3D GetCharacter() {
        return _character;
    }

	public int BeginFrame {
		get { return RegionOfInterest().BeginFrame; }
	}

	public int EndFrame {
		get { return RegionOfInterest().EndFrame; }
	}

    public double GetFrameRate() {
        return Duration().TotalSeconds;
    }

    public ActorAppearance Appearance() {
        return mProject.GetCharacters()[_characterIndex].Appearance;
    }

    public IReadOnlyList<PoseStore> GetFrames() {
        return mProject.GetCharacters()[_characterIndex].Frames;
    }

    public TimelineClip RegionOfInterest() {
        return mProject.RegionOfInterest;
    }

    public JitterRemovalOptions GetJitterOptions() => mProject.GetOptions().JitterRemovalOptions;

    public TimeSpan Duration() {
        return mProject.GetTimePerFrame();
    }

    public PoseStore CurrentFrameData() {
        return GetFrames()[mProject.CurrentFrame];
    }

	private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e) {
		// Runs when the rest pose changes. An empty frame list falls back to a copy of the T-pose;
		// otherwise each frame is realigned to the new rest pose.
		if (e.PropertyName == ResourceStrings4.GetString(-194547951)) {
			if (GetFrames().Count == 0) {
                GetCharacter().CurrentPose = GetCharacter().TPose.Clone();
			} else {
				for (int i = 0; i < GetFrames().Count; i++) {
					PoseStore frame = GetFrames()[i];
					// A frame without KeyPose2 has no solved pose, so it takes the new T-pose
					// translation directly.
					if (frame.KeyPose2 == null) {
						// Replace pose in empty frame.
						if (frame.KeyPose1 != null) {
							frame.KeyPose1.Translation = GetCharacter().TPose.Translation;
						}
						if (i == mProject.CurrentFrame) {
                            GetCharacter().CurrentPose = GetCharacter().TPose.Clone();
						}
                    } else if (i == mProject.CurrentFrame && IsLikeTPose(GetCharacter().CurrentPose)) {
						var calibratedPose = GetCharacter().TPose.Clone();
                        calibratedPose.Translation.X = GetCharacter().CurrentPose.Translation.X;
						calibratedPose.Translation.Z = GetCharacter().CurrentPose.Translation.Z;
                        calibratedPose.Rotations[0] = GetCharacter().CurrentPose.Rotations[0];
                        GetCharacter().CurrentPose = calibratedPose;
                    }
				}
			}
            // Updated last, because IsLikeTPose above must compare against the previous T-pose
            // height.
            _TOsY = GetCharacter().TPose.Translation.Y;
		}
	}

    /// <summary>
    /// Determines if the pose is similar to TPose in similar place in terms of Y-axis
    /// </summary>
    bool IsLikeTPose(Pose3D pose) {
        // The comparison is exact: any Y offset at all, however small, counts as a different pose.
        if (Math.Abs(pose.Translation.Y - _TOsY) > 0f)
            return false;

        // Bone 0 is skipped here; its rotation is checked below only for X and Z, so a turn about
        // the vertical axis still counts as the T-pose.
        for (int i = 1; i < pose.Rotations.Length; i++) {
            if (!Pose3D.IsSameRotation(pose.Rotations[i], GetCharacter().TPose.Rotations[i]))
                return false;
        }

        float tol = 0.000001f;
        if (Math.Abs(pose.Rotations[0].X) >= tol || Math.Abs(pose.Rotations[0].Z) >= tol)
            return false;
        return true;
    }

	public void FindSelectionRange(out int frameStart, out int frameEnd) {
		int frameIndex = mProject.CurrentFrame;
		// The current frame is clamped into the region of interest only when that region holds at
		// least one frame; an empty region leaves it as is.
		if (mProject.RegionOfInterest.FramesCount > 0) {
			if (frameIndex < mProject.RegionOfInterest.BeginFrame) {
				frameIndex = mProject.RegionOfInterest.BeginFrame;
			} else if (frameIndex > mProject.RegionOfInterest.EndFrame) {
				frameIndex = mProject.RegionOfInterest.EndFrame;
			}
		}
		FindSelectionRange(out frameStart, out frameEnd, frameIndex);
	}

	/// <summary>
	/// Grows outward from frameIndex while neighbouring frames stay continuous. If frameIndex
	/// itself is a gap, both ends stay at frameIndex.
	/// </summary>
	public void FindSelectionRange(out int frameStart, out int frameEnd, int frameIndex) {
        frameEnd = frameIndex;
        for (int i = frameIndex; i < GetFrames().Count; i++) {
            frameEnd = i;
            if (IsRangeValid(i, i + 1)) {
                break;
            }
        }
        frameStart = frameIndex;
        for (int i = frameIndex; i >= 0; i--) {
            frameStart = i;
            if (IsRangeValid(i, i - 1)) {
                break;
            }
        }
    }

    /// <summary>
    /// Despite the name, this returns true when the two frames are not continuous, and that stops
    /// the range search.
    /// </summary>
    public bool IsRangeValid(int frameIndex, int otherFrameIndex) {
        return HasPoseGap(GetFrames(), mProject.MaxFrameIndex, frameIndex, otherFrameIndex);
    }

    public static bool HasPoseGap(IReadOnlyList<PoseStore> frames, int lastFrameIndex, int frameIndex, int otherFrameIndex) {
        // An index outside 0..lastFrameIndex, or a frame with no KeyPose2, always counts as a gap,
        // so the range search stops at list ends and at unsolved frames.
        if (frameIndex < 0 || frameIndex > lastFrameIndex || frames[frameIndex].KeyPose2 == null)
            return true;
        if (otherFrameIndex < 0 || otherFrameIndex > lastFrameIndex || frames[otherFrameIndex].KeyPose2 == null) {
            return true;
        }
        return HasPoseGap(frames[frameIndex].KeyPose2, frames[otherFrameIndex].KeyPose2);
    }

    public bool HasPoseGap(int frameIndex) {
        // Frame 0 has no predecessor and so always counts as the start of a gap.
        if (frameIndex <= 0)
            return true;
        if (GetFrames()[frameIndex-1].KeyPose2 == null) {
            return true;
        }
        return HasPoseGap(GetFrames()[frameIndex].KeyPose2, GetFrames()[frameIndex-1].KeyPose2);
    }

    public static bool HasPoseGap(Pose3D pose, Pose3D prevPose) {
        float epsilon = QuaternionMath.AngleFromRotationX(2.3561945f);
        var delta = pose.Translation - prevPose.Translation;
        // A root move of more than 0.5 units between neighbouring frames breaks the steady
        // stretch, whatever the rotations are.
        if (delta.Length() > 0.5f) {
            return true;
        }
        for (int i = 0; i < pose.Rotations.Length; i++) {
            if (QuaternionMath.ShortestAngleTo(pose.Rotations[i], prevPose.Rotations[i]) > epsilon) {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Smooths the stretch around the current frame, then walks forward and backward through the
	/// region of interest, one stretch at a time.
	/// </summary>
	public void FilterTrajectory() {
		int frameBegin; int frameEnd;
		FindSelectionRange(out frameBegin, out frameEnd);
        if (SmoothFrames(frameBegin, frameEnd)) {
            // The displayed pose is refreshed only when the current stretch was actually smoothed.
            GetCharacter().CurrentPose = CurrentFrameData().KeyPose1;
        }
        // A step of 3 skips past the gap frame that ended the previous stretch.
        int nextFrameEnd = frameEnd + 3;
        int prevFrameStart = frameBegin - 3;
		while (nextFrameEnd <= mProject.RegionOfInterest.EndFrame) {
			FindSelectionRange(out frameBegin, out frameEnd, nextFrameEnd);
			SmoothFrames(frameBegin, frameEnd);
			nextFrameEnd = frameEnd + 3;
		}
        while (prevFrameStart >= mProject.RegionOfInterest.BeginFrame) {
            FindSelectionRange(out frameBegin, out frameEnd, prevFrameStart);
            SmoothFrames(frameBegin, frameEnd);
            prevFrameStart = frameBegin - 3;
        }
	}

	private bool SmoothFrames(int frameBegin, int frameEnd) {
        // Stretches of 3 frames or fewer are left untouched; 4 is the smallest length that gets
        // filtered.
        if (frameEnd - frameBegin + 1 > 3) {
            for (int frame = frameBegin; frame <= frameEnd; frame++) {
                // Every pass starts from KeyPose3 when it is present, otherwise from KeyPose2, and
                // always overwrites KeyPose1. Running this twice therefore gives the same result
                // rather than compounding.
                if (GetFrames()[frame].KeyPose3 != null) {
                    GetFrames()[frame].KeyPose1 = GetFrames()[frame].KeyPose3.Clone();
                } else {
                    GetFrames()[frame].KeyPose1 = GetFrames()[frame].KeyPose2.Clone();
                }
			}
            // With zero passes, KeyPose1 is reset to the source pose but left unfiltered.
            var repeat = mProject.GetOptions().TrajectoryFilterPasses;
            for (int n = 0; n < repeat; n++) {
                SmoothRangeAdaptive(frameBegin, frameEnd);
            }
            return true;
		}
        return false;
	}

    public void SmoothRangeWeighted(int frameStart, int frameEnd) {
        ApplyBoneFilter(new CatmullRomSpline(1f), frameStart, frameEnd);
    }
    public void SmoothRangeAdaptive(int frameStart, int frameEnd) {
        ApplyBoneFilter(new SplineInterpolator(), frameStart, frameEnd);
    }

    void ApplyBoneFilter(SplineBase filter, int frameStart, int frameEnd) {
        for (int boneIndex = 0; boneIndex < _character.Bones.Count; boneIndex++) {
            Splice(boneIndex, filter, frameStart, frameEnd);
        }
        Trim(filter, frameStart, frameEnd);
    }

    public void Splice(int boneIndex, SplineBase filter, int frameStart, int frameEnd) {
        FilterBoneRotation(GetFrames(), boneIndex, filter, frameStart, frameEnd);
    }
    public static void FilterBoneRotation(IReadOnlyList<PoseStore> frames, int boneIndex, SplineBase filter, int frameStart, int frameEnd) {
        System.Numerics.Quaternion[] series = new System.Numerics.Quaternion[frameEnd - frameStart + 1];
        for (int frame = frameStart; frame <= frameEnd; ++frame) {
            series[frame - frameStart] = VectorConversions.ToNumericsQuaternion(frames[frame].KeyPose1.Rotations[boneIndex]);
        }
        // Mirror-padding by 2 frames on each side gives the spline neighbours at the range ends.
        // For a 4-frame range the padded series has 8 entries, and trimming returns 4.
        int phase = 2;
        System.Numerics.Quaternion[] padded = SplineBase.MirrorPad(series, phase);
        // The trim uses the same phase as the padding so the output lines up with frameStart.
        series = SplineBase.Trim(filter.ComputeSquadControls(padded), phase);
        for (int frame = frameStart; frame <= frameEnd; ++frame) {
            var quaternions = series[frame - frameStart];
            frames[frame].KeyPose1.Rotations[boneIndex] = VectorConversions.ToSharpDXQuaternion(quaternions);
        }
    }

    public void Trim(SplineBase filter, int frameStart, int frameEnd) {
        Trim(GetFrames(), filter, frameStart, frameEnd);
    }

    /// <summary>
    /// Filters the root translation of KeyPose1 over the range, padded and trimmed as the bone
    /// rotations are.
    /// </summary>
    public static void Trim(IReadOnlyList<PoseStore> frames, SplineBase filter, int frameStart, int frameEnd) {
        System.Numerics.Vector3[] series = new System.Numerics.Vector3[frameEnd - frameStart + 1];
        for (int frame = frameStart; frame <= frameEnd; ++frame) {
            series[frame - frameStart] = VectorConversions.ToNumericsVector3(frames[frame].KeyPose1.Translation);
        }
        int phase = 2;
        series = SplineBase.Trim(filter.ComputeTangents(SplineBase.MirrorPad(series, phase)), phase);
        for (int frame = frameStart; frame <= frameEnd; ++frame) {
            frames[frame].KeyPose1.Translation = VectorConversions.ToSharpDXVector3(series[frame - frameStart]);
        }
    }
}
