/*
 * Builds a frame-range evaluator that starts at the session's current frame and widens its region
 * of interest to cover that frame. The constructor then walks backwards to find the earliest frame
 * it may rewrite. Each step applies one frame of smoothing prediction before it runs. Each
 * progress report schedules the frames between that earliest frame and the current frame, clamped
 * to the region and the frame count.
 */
using System;
using evveTix.CharacterAnimation;

internal class ClampedRangeSampler : MocapEvaluatorBase
{
    private readonly int firstFrame;
    private readonly int startFrame;
    private readonly PoseSmoother smoother;

    public ClampedRangeSampler( MotionCaptureSession session ) : base( session )
    {
        smoother = new PoseSmoother( session );
        // startFrame must be assigned before AdjustRegionOfInterest runs, because that method
        // reads it to move the region.
        startFrame = session.CurrentFrame;
        AdjustRegionOfInterest();
        firstFrame = startFrame;

        // Walks back from the frame before startFrame. For example, with startFrame 10, frames 9
        // and 8 fully posed, and a pose gap at 7, firstFrame ends at 7; if frame 8 lacked a
        // KeyPose2 instead, it ends at 9.
        for ( int frame = startFrame - 1; frame >= session.Project.RegionOfInterest.BeginFrame; frame-- )
        {
            bool hasMissingPose = false;
            for ( int characterIndex = 0; characterIndex < session.CharacterCount; characterIndex++ )
            {
                if ( session.CharacterMocaps[ characterIndex ].GetFrames()[ frame ].KeyPose2 == null )
                {
                    hasMissingPose = true;
                }
            }

            // A frame where any character has no KeyPose2 ends the walk without being included.
            if ( hasMissingPose )
            {
                break;
            }

            // The frame is taken before the gap test, so a frame with a pose gap is itself the
            // earliest included frame.
            firstFrame = frame;

            bool isKeyFrame = false;
            for ( int characterIndex = 0; characterIndex < session.CharacterCount; characterIndex++ )
            {
                if ( session.CharacterMocaps[ characterIndex ].HasPoseGap( frame ) )
                {
                    isKeyFrame = true;
                }
            }

            if ( isKeyFrame )
            {
                break;
            }
        }
    }

    public override int BeginFrame
    {
        get { return startFrame; }
    }

    /// <summary>
    /// Changes the region only when startFrame lies outside it, so the backward walk's lower bound
    /// never exceeds startFrame in either branch.
    /// </summary>
    private void AdjustRegionOfInterest()
    {
        if ( startFrame < context.Project.RegionOfInterest.BeginFrame )
        {
            // The clip at the old begin frame is read before the begin moves, so it can be
            // compared with the clip at the new begin.
            TimelineClip previousClip = context.Takes.GetAt( context.Project.RegionOfInterest.BeginFrame );
            context.Project.RegionOfInterest.SetBeginFrame( startFrame );
            TimelineClip clip = context.Takes.GetAt( startFrame );
            // The end moves only when startFrame falls in a different clip than the old begin;
            // otherwise the old end is kept.
            if ( clip != null && !ReferenceEquals( clip, previousClip ) )
            {
                context.Project.RegionOfInterest.SetEndFrame( clip.EndFrame );
            }
        }
        else if ( startFrame > context.Project.RegionOfInterest.EndFrame )
        {
            context.Project.RegionOfInterest.SetBeginFrame( startFrame );
            TimelineClip clip = context.Takes.GetAt( startFrame );
            if ( clip != null )
            {
                context.Project.RegionOfInterest.SetEndFrame( clip.EndFrame );
                return;
            }

            // With no clip at startFrame, the region runs to the last project frame.
            context.Project.RegionOfInterest.SetEndFrame( context.Project.FramesCount - 1 );
        }
    }

    protected override string Caption
    {
        get { return ResourceStrings4.GetString( -194561093 ); }
    }

    protected override void OnBeforeStep()
    {
        // The flag turns true once the current frame is more than three past firstFrame, so with
        // firstFrame 7 it holds from frame 11.
        smoother.ApplyPrediction( GetExtraCount(), context.CurrentFrame > firstFrame + 3, context, -1 );
    }

    internal override int GetExtraCount()
    {
        return 1;
    }

    protected override void OnProgress( int step )
    {
        int currentFrame = context.CurrentFrame;
        // With firstFrame 7, current frame 12 and step 3, this schedules frames 9 through 12,
        // provided the region end and frame count reach 12.
        int fromFrame = Math.Max( firstFrame, currentFrame - step );
        int toFrame = currentFrame;
        toFrame = Math.Min( toFrame, context.Project.RegionOfInterest.EndFrame );
        toFrame = Math.Min( toFrame, context.FramesCount - 1 );
        ScheduleFrame( fromFrame, toFrame, trajectoryPasses, true );
    }
}
