/*
 * Rebuilds the working key poses of every character in a tracking session over a frame range, then
 * smooths them. For each frame, ProcMocapPose copies a clone of KeyPose3, or else KeyPose2, into
 * KeyPose1. When the range spans more than three frames, it runs Trim and a per-bone Splice
 * through one shared SplineInterpolator for the requested number of passes. A
 * PoseConstraintApplier is created lazily and kept across calls until ResetCache clears it, and it
 * is applied before smoothing. InvokeWithDispatcher widens the range per character and runs
 * through a caller-supplied wrapper, while ApplyToAll uses the given range as is.
 */
using zalleLixMath;
using evveTix;
using evveTix.CharacterAnimation;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Runtime.ConstrainedExecution;

internal sealed partial class KeyframeBaker
{
    private readonly ITrackingSession _charMocapsInfo;
    /// <summary>
    /// Null until InvokeWithDispatcher runs or ApplyToAll is called with isExpand; after ResetCache
    /// the next such call builds a fresh one.
    /// </summary>
    private PoseConstraintApplier _epnodeSkipCheck;
    private readonly SplineInterpolator _interpolator;
    public KeyframeBaker(ITrackingSession characterMocaps)
    {
        _charMocapsInfo = characterMocaps;
        _interpolator = new SplineInterpolator();
    }

    public void ResetCache()
    {
        _epnodeSkipCheck = null;
    }

    /// <summary>
    /// Prefers KeyPose3 and falls back to KeyPose2. It returns null when both are null, and
    /// otherwise a clone, so KeyPose1 never shares the stored instance.
    /// </summary>
    private Pose3D GetMocapPose(int index, int frame)
    {
        if (_charMocapsInfo.ICharacterMocaps[index].GetFrames()[frame].KeyPose3 != null)
            return _charMocapsInfo.ICharacterMocaps[index].GetFrames()[frame].KeyPose3.Clone();
        return _charMocapsInfo.ICharacterMocaps[index].GetFrames()[frame].KeyPose2?.Clone();
    }

    public void InvokeWithDispatcher(int beginindex, int endindex, int iterations, Action<Action> pauseAction)
    {
        #region ---split
        if (pauseAction == null)
        {
            // With no wrapper given, the work runs immediately on the calling thread.
            pauseAction = action => action();
        }
        Action action1 = () =>
                    {
                        if (_epnodeSkipCheck == null)
                        {
                            // Built from beginindex only on first use; later calls reuse it even
                            // when their beginindex differs.
                            _epnodeSkipCheck = new PoseConstraintApplier(_charMocapsInfo, beginindex, false);
                        }
                        for (int index = 0; index < _charMocapsInfo.CharacterCount; index++)
                        {
                            var ics = _charMocapsInfo.ICharacterMocaps[index];
                            // Each character widens the requested range on its own, starting
                            // from the original beginindex and endindex.
                            int charBegin = GetStartFrameIndex(ics, beginindex);
                            int charEnd = GetEndtFrameIndex(ics, endindex);

                            for (int j = charBegin; j <= charEnd; j++)
                            {
                                // Constraints are applied to every frame of the widened range
                                // before KeyPose1 is rebuilt from the source poses.
                                _epnodeSkipCheck.ApplyAll(index, j);
                            }

                            ProcMocapPose(index, charBegin, charEnd, iterations);
                            // The character's displayed pose is set to the session's current-frame
                            // KeyPose1 once its range is processed.
                            ics.GetCharacter().CurrentPose = _charMocapsInfo.CurrentMocapFrame.KeyPose1;
                        }
                    };

        pauseAction(action1);
        #endregion

    }

    public void ApplyToAll(int beginindex, int endindex, int iterations, bool isExpand)
    {
        // Without isExpand and with no cached applier, constraints are skipped entirely; otherwise
        // they are applied only at the current frame, not across the range.
        if (isExpand && _epnodeSkipCheck == null)
        {
            _epnodeSkipCheck = new PoseConstraintApplier(_charMocapsInfo, _charMocapsInfo.GetCurrentFrameIndex(), true);
        }
        for (int characterindex = 0; characterindex < _charMocapsInfo.CharacterCount; characterindex++)
        {
            if (_epnodeSkipCheck != null)
            {
                _epnodeSkipCheck.ApplyAll(characterindex, _charMocapsInfo.GetCurrentFrameIndex());
            }
            ProcMocapPose(characterindex, beginindex, endindex, iterations);
        }
    }

    private void ProcMocapPose(int characterindex, int beginindex, int endindex, int iterations)
    {
        for (int i = beginindex; i <= endindex; i++)
        {
            _charMocapsInfo.ICharacterMocaps[characterindex].GetFrames()[i].KeyPose1 =
                GetMocapPose(characterindex, i);
        }
        // The range must exceed three frames to be smoothed: begin 10 and end 12 gives 3 and is
        // skipped, while 10 to 13 gives 4 and runs.
        if (Math.Abs(endindex - beginindex + 1) > 3)
        {
            for (int pass = 0; pass < iterations; pass++)
            {
                // Each pass trims the whole range, then splices every bone in order; iterations of
                // zero or less leave only the copied poses.
                _charMocapsInfo.ICharacterMocaps[characterindex].Trim(_interpolator, beginindex, endindex);

                int bonesCount = _charMocapsInfo.ICharacterMocaps[characterindex].GetCharacter().Bones.Count;
                for (int i = 0; i < bonesCount; i++)
                {
                    _charMocapsInfo.ICharacterMocaps[characterindex].Splice(i, _interpolator, beginindex, endindex);
                }
            }
        }
    }

    /// <summary>
    /// Walks backward from the start and returns the first i where IsRangeValid(i, i - 1) holds. If
    /// none holds, the result is 0. For example, a start of 5 checks 5, 4, 3 and so on down to (0,
    /// -1).
    /// </summary>
    private int GetStartFrameIndex(IMotionSource charMocaps, int buffStartFrameIndex)
    {
        for (int i = buffStartFrameIndex; i >= 0; i--)
        {
            if (charMocaps.IsRangeValid(i, i - 1))
            {
                return i;
            }
        }
        return 0;
    }
    /// <summary>
    /// Walks forward and returns the first i where IsRangeValid(i, i + 1) holds; if none does, the
    /// last frame index. An end at or beyond the frame count skips the loop and also yields Count -
    /// 1.
    /// </summary>
    private int GetEndtFrameIndex(IMotionSource charMocaps, int buffEndFrameIndex)
    {
        for (int i = buffEndFrameIndex; i < charMocaps.GetFrames().Count; i++)
        {
            if (charMocaps.IsRangeValid(i, i + 1))
            {
                return i;
            }
        }
        return charMocaps.GetFrames().Count - 1;
    }

}
