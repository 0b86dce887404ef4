/*
 * Runs a motion-capture recording session and conforms its result to a separately recorded
 * animation file. StartRecording checks the destination and the live sources, moves them through
 * their recording states and marks the region start at the current Position. StopRecording closes
 * that region and sends a flag message, returning a RecordingResult. TryResampleFrames then uses
 * per-frame times from ReadFrameTimes to drop, interpolate, backfill or pad project frames until
 * the project has one frame per recorded frame. UpdateRegionOfInterest and CopyStaticPoses use
 * IsFrameTPose to trim and fill the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

using ActorWardrobe;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using evveTix.MotionCapture.Realtime;
using cymeRo.Communication.Realtime;
using zensaNix;
using SharpDX.Toolkit.Graphics;

namespace evveTix.MotionCapture
{
    public sealed partial class MocapContext : ContextBase, IDisposable
    {
        /// <summary>
        /// Returns true only when every check passes; each failure shows a message through
        /// MessageService and leaves recording unstarted. The project and video paths are assigned
        /// before the source checks, so they stay changed even when a later check rejects the
        /// start.
        /// </summary>
        public bool StartRecording( bool showQuestions )
        {
            if ( !IsDestinationFileNameValid )
            {
                MessageService.Show( StringLookup.Get( -2113653433 ), StringLookup.Get( -2113653414 ), showQuestions );
                return false;
            }

            string fullPath = Path.GetFullPath( GetResolvedFileName() );
            ValidateProjectExtension( fullPath );
            Project.ProjectPath = fullPath;
            // The video file shares the project's full path and differs only in its extension.
            Project.VideoFilePath = Path.ChangeExtension( fullPath, StringLookup.Get( -2113653630 ) );

            if ( !IsLiveSourcesReady() )
            {
                MessageService.Show( StringLookup.Get( -2113653433 ), StringLookup.Get( -2113653722 ), showQuestions );
                return false;
            }

            // Rejects sources that run more than 3 frames per second below the project rate; for a
            // 30 fps project, a slowest source at 26.5 fps fails because 26.5 < 27.
            if ( liveSources.MinimumFrameRate() < Project.FrameRate - 3d )
            {
                MessageService.Show( StringLookup.Get( -2113653433 ), StringLookup.Get( -2113653614 ), showQuestions );
                return false;
            }

            try
            {
                // The && chain stops at the first false step, so later status transitions are not
                // requested once an earlier one fails. The sources are validated against the video
                // file's name only, without its folder.
                if ( liveSources.CheckStatus( MainOperations.LiveSourceStatus.RecordingStopping )
                     && liveSources.ValidateAll( Path.GetFileName( Project.VideoFilePath ) )
                     && liveSources.CheckStatus( MainOperations.LiveSourceStatus.RecordingPreparing )
                     && liveSources.AllHaveStatus( MainOperations.LiveSourceStatus.RecordingPrepared )
                     && liveSources.AllReady() )
                {
                    // The recorded region starts at the playhead position at the moment recording
                    // begins, and StopRecording measures the duration from it.
                    Project.RegionOfInterest.BeginTime = Position;
                    // Keeps the chosen destination name in the current user's registry hive.
                    RegistryHelper.StoreValueForCurrentUser( StringLookup.Get( -2113653454 ), DestinationFileName );
                    return true;
                }

                MessageService.Show( StringLookup.Get( -2113653433 ), StringLookup.Get( -2113653562 ), showQuestions );
                return false;
            }
            catch ( Exception ex )
            {
                MessageService.Show( StringLookup.Get( -2113653433 ), ex.Message, showQuestions );
                return false;
            }
        }

        /// <summary>
        /// Returns null when the closed region holds no frames. When the flag message fails, it
        /// returns a result with zero frames and zero duration but still carrying the project path,
        /// so callers can tell the two failures apart.
        /// </summary>
        public RecordingResult StopRecording( bool showQuestions )
        {
            if ( IsLiveSourcesReady() )
            {
                liveSources.StartAll();
            }

            // The duration ends one frame before the current Position, and the frame count is the
            // region's count plus one. If Position has barely moved past BeginTime, the duration
            // goes negative and the zero-or-less check below returns null.
            Project.RegionOfInterest.Duration = Position - Project.GetFrameDuration() - Project.RegionOfInterest.BeginTime;
            Project.FramesCount = Project.RegionOfInterest.FramesCount + 1;
            Project.CurrentFrame = 0;

            if ( Project.FramesCount <= 0 )
            {
                return null;
            }

            try
            {
                SendFlagMessage( true );
            }
            catch ( Exception ex )
            {
                string message = string.Concat( StringLookup.Get( -2113653735 ), ex.Message );
                MessageService.Show( StringLookup.Get( -2113653433 ), message, showQuestions );

                var failedResult = new RecordingResult();
                failedResult.SetProjectPath( Project.ProjectPath );
                failedResult.SetFramesCount( 0 );
                failedResult.Duration = TimeSpan.Zero;
                return failedResult;
            }

            var result = new RecordingResult();
            result.SetProjectPath( Project.ProjectPath );
            result.SetFramesCount( Project.FramesCount );
            result.Duration = Project.Duration;
            return result;
        }

        /// <summary>
        /// Completing the view model saves the capture with argument false. The lambda keeps a
        /// reference to this context for as long as the view model lives.
        /// </summary>
        public ViewModelBase CreateLiveSourcesViewModel()
        {
            var viewModel = new LiveSourcesViewModel( liveSources, this );
            viewModel.Completed += ( sender, args ) => SaveCapture( false );
            return viewModel;
        }

        /// <summary>
        /// The slowest source's frame rate is read when the event is raised. It is applied later,
        /// asynchronously, through Dispatcher.BeginInvoke by DispatchState.ApplyFps.
        /// </summary>
        private void OnSourceStatusChanged( object sender, EventArgs e )
        {
            var dispatchState = new DispatchState();
            dispatchState.Owner = this;
            dispatchState.FramesPerSecond = liveSources.MinimumFrameRate();
            Dispatcher.BeginInvoke( new Action( dispatchState.ApplyFps ) );
        }

        /// <summary>
        /// The Task comes from an AsyncTaskMethodBuilder over a hand-built state machine. State -1
        /// marks it as not started, and Builder.Start runs its first step on the calling thread
        /// until it first suspends.
        /// </summary>
        [AsyncStateMachine( typeof( DelayedListStateMachine ) )]
        public Task<LiveSourceInfo[]> GetLiveSourcesAsync( TimeSpan timeout, bool allTypes )
        {
            var stateMachine = new DelayedListStateMachine();
            stateMachine.Builder = AsyncTaskMethodBuilder<LiveSourceInfo[]>.Create();
            stateMachine.Owner = this;
            stateMachine.Delay = timeout;
            stateMachine.CompatibleOnly = allTypes;
            stateMachine.State = -1;
            stateMachine.Builder.Start( ref stateMachine );
            return stateMachine.Builder.Task;
        }

        [AsyncStateMachine( typeof( FetchSourcesStateMachine ) )]
        public Task<LiveSourceInfo[]> GetLiveSourcesByNameAsync( TimeSpan timeout, string[] serials )
        {
            var stateMachine = new FetchSourcesStateMachine();
            stateMachine.Builder = AsyncTaskMethodBuilder<LiveSourceInfo[]>.Create();
            stateMachine.Owner = this;
            stateMachine.Timeout = timeout;
            stateMachine.ExcludedHosts = serials;
            stateMachine.State = -1;
            stateMachine.Builder.Start( ref stateMachine );
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Returns false without showing anything when no video is open. Otherwise, ApplyFrameRate
        /// runs inside LoadingWindow, which is shown only when silent is false. The result is
        /// importer.Succeeded, which starts false and stays false unless ApplyFrameRate sets it.
        /// </summary>
        private bool TryProcessVideo( bool silent )
        {
            var importer = new FrameRateImporter();
            importer.Owner = this;

            if ( !IsVideoOpen )
            {
                return false;
            }

            importer.FilePath = Project.VideoFilePath;
            importer.Succeeded = false;
            LoadingWindow.ShowAndRun( importer.ApplyFrameRate, StringLookup.Get( -2113653642 ), !silent, true );
            return importer.Succeeded;
        }

        /// <summary>
        /// Returns false both when the timelines are judged aligned, in which case nothing changes,
        /// and when any exception occurs. In the exception case, edits already made to the project
        /// stay in place. Recorded times are one value per recorded frame from AverageDuration, and
        /// project times are the rounded mean tick count of character 0's per-frame spans.
        /// </summary>
        private bool TryResampleFrames( IReadOnlyList<TimeSpan[]> characterFramesTimeSpans )
        {
            try
            {
                var alignment = new AlignmentState();
                alignment.FrameTimes = characterFramesTimeSpans
                    .Select( spans => DelegateCache.Instance.AverageDuration( spans ) )
                    .ToList();

                var projectTimes = Project.GetCharacterHeaders()[ 0 ].FramesTimeSpans
                    .Select( spans => new TimeSpan( (long)Math.Round( spans.Average( span => DelegateCache.Instance.GetTicksValue( span ) ) ) ) )
                    .ToList();

                if ( AreTimelinesAligned( alignment.FrameTimes, projectTimes ) )
                {
                    return false;
                }

                // AnchorTime is the first project time accepted by IsAfterStart, and skippedCount
                // is the number of project frames before it. nearestTime is the last recorded time
                // accepted by IsBeforeEnd.
                alignment.AnchorTime = projectTimes.First( alignment.IsAfterStart );
                int skippedCount = projectTimes.IndexOf( alignment.AnchorTime );
                var nearestTime = alignment.FrameTimes.Last( alignment.IsBeforeEnd );
                alignment.CurrentIndex = alignment.FrameTimes.IndexOf( nearestTime );

                // When the match is the first recorded frame, the anchor moves back one project
                // frame if that earlier frame is closer to nearestTime than the current anchor is.
                if ( alignment.CurrentIndex == 0 && skippedCount > 0 )
                {
                    var previousTime = projectTimes[ skippedCount - 1 ];

                    if ( nearestTime - previousTime < alignment.AnchorTime - nearestTime )
                    {
                        alignment.AnchorTime = previousTime;
                        skippedCount--;
                    }
                }
                else
                {
                    var nextTime = alignment.FrameTimes[ alignment.CurrentIndex + 1 ];

                    // Advances to the next recorded frame when the anchor lies nearer to it than
                    // to nearestTime.
                    if ( alignment.AnchorTime - nearestTime > nextTime - alignment.AnchorTime )
                    {
                        alignment.CurrentIndex++;
                    }

                    if ( alignment.CurrentIndex > 0 )
                    {
                        // When no leading project frames are skipped but recorded frames precede
                        // the match, CurrentIndex copies of character frame 0 are prepended so
                        // both timelines start together. Each copy gets times from
                        // backfill.SampleTime.
                        if ( skippedCount == 0 )
                        {
                            var backfill = new BackfillState();
                            backfill.Range = alignment;
                            backfill.FrameOffset = backfill.Range.CurrentIndex;

                            var firstFrames = Project.GetCharacterHeaders()
                                .Select( header => header.Frames[ 0 ].Copy() )
                                .ToArray();

                            for ( backfill.SampleOffset = 0; backfill.SampleOffset < backfill.FrameOffset; backfill.SampleOffset++ )
                            {
                                var sampleTimes = characterFramesTimeSpans[ 0 ].Select( backfill.SampleTime ).ToArray();
                                Project.InsertFrame( 0, firstFrames, sampleTimes );
                                projectTimes.Insert( 0, sampleTimes[ 0 ] );
                            }
                        }
                        else
                        {
                            skippedCount--;
                        }
                    }
                }

                // Drops the leading project frames that fall before the chosen anchor, in both the
                // project and projectTimes, so the two lists stay index-aligned.
                for ( int i = 0; i < skippedCount; i++ )
                {
                    Project.RemoveFrame( 0 );
                    projectTimes.RemoveAt( 0 );
                }

                int frameIndex = 0;
                alignment.InsertedCount = 0;

                // Walks two cursors: StartIndex over project frames and frameIndex over recorded
                // frames. For each project interval [Start, Start+End], End being the interval
                // length, the recorded frames that fall inside it are filled with interpolated
                // frames.
                for ( alignment.StartIndex = 1; alignment.StartIndex < projectTimes.Count; alignment.StartIndex++ )
                {
                    var cursor = new FrameCursor();
                    cursor.Session = alignment;
                    frameIndex++;

                    if ( frameIndex >= cursor.Session.FrameTimes.Count )
                    {
                        break;
                    }

                    cursor.Start = projectTimes[ alignment.StartIndex - 1 ];
                    cursor.End = projectTimes[ alignment.StartIndex ] - cursor.Start;
                    int nearestIndex = FindNearestFrameIndex( alignment.FrameTimes, frameIndex, projectTimes[ alignment.StartIndex ] );

                    // nearestIndex is frameIndex - 1 when the previous recorded frame is the
                    // closer one. The threshold 700 / FrameRate ms is 0.7 of a frame, because one
                    // frame lasts 1000 / FrameRate ms; at 25 fps that is 28 ms of a 40 ms frame.
                    if ( nearestIndex < frameIndex )
                    {
                        var drift = alignment.FrameTimes[ frameIndex ] - projectTimes[ alignment.StartIndex ];

                        if ( drift.TotalMilliseconds > 700d / Project.FrameRate )
                        {
                            var distanceToPrevious = alignment.FrameTimes[ nearestIndex ] - cursor.Start;
                            var distanceToNext = projectTimes[ alignment.StartIndex ] - alignment.FrameTimes[ nearestIndex ];
                            // Removes whichever project frame, previous or current, lies nearer to
                            // the matched recorded time. Decrementing StartIndex makes the loop
                            // re-examine the same position after the removal.
                            int removeIndex = distanceToPrevious.TotalMilliseconds > distanceToNext.TotalMilliseconds
                                ? alignment.StartIndex - 1
                                : alignment.StartIndex;

                            Project.RemoveFrame( removeIndex );
                            projectTimes.RemoveAt( removeIndex );
                            alignment.StartIndex--;
                        }
                        else
                        {
                            nearestIndex = frameIndex;
                        }
                    }

                    // With project times 0 and 40 ms and recorded times 0, 20 and 40 ms,
                    // frameIndex 1 gets nearestIndex 2. The ratio (20 - 0) / 40 = 0.5 then inserts
                    // one frame halfway between the neighbours.
                    while ( frameIndex < nearestIndex )
                    {
                        var interpolation = new InterpolationContext();
                        interpolation.Context = cursor;
                        interpolation.Ratio = ( interpolation.Context.Session.FrameTimes[ frameIndex ] - interpolation.Context.Start ).TotalMilliseconds
                                              / interpolation.Context.End.TotalMilliseconds;

                        var frames = Project.GetCharacterHeaders().Select( interpolation.GetInterpolatedFrame ).ToArray();
                        var times = characterFramesTimeSpans[ 0 ].Select( interpolation.ScaleTime ).ToArray();
                        Project.InsertFrame( frameIndex, frames, times );
                        frameIndex++;
                        alignment.InsertedCount++;
                    }

                    frameIndex = nearestIndex;
                }

                // The loop can leave the project longer or shorter than the recorded sequence.
                // Extra frames are cut from the end, and missing ones are inserted at frameIndex
                // from alignment.GetFrame, so the final count equals the recorded frame count.
                int headerFramesCount = Project.GetCharacterHeaders()[ 0 ].Frames.Count;
                int targetFramesCount = alignment.FrameTimes.Count;

                if ( headerFramesCount > targetFramesCount )
                {
                    int excessCount = headerFramesCount - targetFramesCount;

                    for ( int i = 0; i < excessCount; i++ )
                    {
                        Project.RemoveFrame( headerFramesCount - 1 - i );
                    }
                }
                else if ( headerFramesCount < targetFramesCount )
                {
                    var padding = new PadState();
                    padding.Alignment = alignment;
                    padding.Count = targetFramesCount - headerFramesCount;

                    var paddingFrames = Project.GetCharacterHeaders().Select( padding.Alignment.GetFrame ).ToArray();

                    for ( padding.Index = 0; padding.Index < padding.Count; padding.Index++ )
                    {
                        var paddingTimes = characterFramesTimeSpans[ 0 ].Select( padding.SampleTime ).ToArray();
                        Project.InsertFrame( frameIndex, paddingFrames, paddingTimes );
                    }
                }

                // The frame count, region, both timeline durations and static poses are recomputed
                // only after the frame list is final.
                Project.FramesCount = Project.GetCharacterHeaders()[ 0 ].Frames.Count;
                UpdateRegionOfInterest();
                Project.GetTimeline().Duration = Project.Duration;
                Project.MainTimelineTrack.Duration = Project.Duration;
                CopyStaticPoses();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each frame flagged by IsFrameTPose takes a clone of the previous frame's SecondaryPose
        /// for both its Secondary and Primary poses. Frames are visited in order, so a run of
        /// flagged frames all inherit the pose of the last unflagged frame before the run. Frame 0
        /// is never replaced.
        /// </summary>
        private void CopyStaticPoses()
        {
            for ( int frame = 1; frame < Project.FramesCount; frame++ )
            {
                if ( IsFrameTPose( frame ) )
                {
                    Project.GetFrames()[ frame ].SecondaryPose = Project.GetFrames()[ frame - 1 ].SecondaryPose.Clone();
                    Project.GetFrames()[ frame ].PrimaryPose = Project.GetFrames()[ frame - 1 ].SecondaryPose.Clone();
                }
            }
        }

        /// <summary>
        /// With 20 frames where frames 0–2 and 17–19 are T-poses, beginFrame is 3. The backward
        /// scan passes 19, 18 and 17 and stops at 16, giving the region 3–16. The last five frames
        /// are never chosen as the start, and the end stays at least six frames after the start
        /// while frames remain to scan.
        /// </summary>
        private void UpdateRegionOfInterest()
        {
            int beginFrame = 0;
            int endFrame = Project.FramesCount - 1;

            for ( int frame = 0; frame < Project.FramesCount - 5; frame++ )
            {
                if ( !IsFrameTPose( frame ) )
                {
                    beginFrame = frame;
                    break;
                }
            }

            // When FramesCount is zero, this test fails and the region is set to begin 0, end -1.
            if ( beginFrame < Project.FramesCount )
            {
                for ( int frame = Project.FramesCount - 1; frame > beginFrame + 5; frame-- )
                {
                    endFrame = frame;

                    if ( !IsFrameTPose( frame ) )
                    {
                        break;
                    }
                }
            }
            else
            {
                beginFrame = 0;
            }

            Project.RegionOfInterest.SetBeginFrame( beginFrame );
            Project.RegionOfInterest.SetEndFrame( endFrame );
            Project.CurrentFrame = beginFrame;
        }

        /// <summary>
        /// Returns true when the two spans do not overlap, or when the overlap is under 90% of the
        /// combined span less 10000 ms. The counts here are milliseconds, not frames. For example,
        /// spans 0–60000 and 5000–65000 overlap for 55000 ms, and the combined 65000 less 10000 is
        /// 55000, giving a ratio of 1 and a result of false. Empty input makes Min throw.
        /// </summary>
        private bool AreTimelinesAligned( IReadOnlyList<TimeSpan> framesTimeSpans1, IReadOnlyList<TimeSpan> framesTimeSpans2 )
        {
            var startTime1 = framesTimeSpans1.Min();
            var endTime1 = framesTimeSpans1.Max();
            var startTime2 = framesTimeSpans2.Min();
            var endTime2 = framesTimeSpans2.Max();

            var commonStartTime = startTime1 > startTime2 ? startTime1 : startTime2;
            var commonDuration = ( endTime1 < endTime2 ? endTime1 : endTime2 ) - commonStartTime;
            var commonFramesCount = commonDuration.TotalMilliseconds;

            if ( commonFramesCount <= 0.0 )
            {
                return true;
            }

            var fullStartTime = startTime1 < startTime2 ? startTime1 : startTime2;
            var fullDuration = ( endTime1 > endTime2 ? endTime1 : endTime2 ) - fullStartTime;
            var fullFramesCount = fullDuration.TotalMilliseconds - 10000.0;

            if ( fullFramesCount <= 0.0 )
            {
                return false;
            }

            return commonFramesCount / fullFramesCount < 0.9;
        }

        /// <summary>
        /// Each of the three poses is slerped independently. A pose that is null on either side
        /// becomes null in the blended frame.
        /// </summary>
        private static CaptureFrame BlendFrames( CaptureFrame frame1, CaptureFrame frame2, float position2 )
        {
            var result = new CaptureFrame();
            result.PrimaryPose = SlerpPose( frame1.PrimaryPose, frame2.PrimaryPose, position2 );
            result.SecondaryPose = SlerpPose( frame1.SecondaryPose, frame2.SecondaryPose, position2 );
            result.TertiaryPose = SlerpPose( frame1.TertiaryPose, frame2.TertiaryPose, position2 );
            return result;
        }

        private static Pose3D SlerpPose( Pose3D pose1, Pose3D pose2, float position2 )
        {
            if ( pose1 == null || pose2 == null )
            {
                return null;
            }

            return Pose3D.Slerp( pose1, pose2, position2 );
        }

        /// <summary>
        /// Scans from firstIndex for the first time at or after the target, then steps back one
        /// when the earlier time is at least as close, so ties go to the earlier index. For times
        /// 0, 20 and 40, firstIndex 1 and target 30, the scan reaches index 2, the distances tie at
        /// 10 and the result is 1. The result is Count when every time is earlier than the target.
        /// </summary>
        private static int FindNearestFrameIndex( IReadOnlyList<TimeSpan> framesTimeSpans, int firstIndex, TimeSpan timeSpan )
        {
            var closestFrameIndex = firstIndex;

            for ( ; closestFrameIndex < framesTimeSpans.Count; ++closestFrameIndex )
            {
                var frameTimeSpan = framesTimeSpans[ closestFrameIndex ];

                if ( frameTimeSpan >= timeSpan )
                {
                    break;
                }
            }

            if ( closestFrameIndex < framesTimeSpans.Count && closestFrameIndex > 0 )
            {
                var frameTimeSpan = framesTimeSpans[ closestFrameIndex ];
                var dist1 = timeSpan - framesTimeSpans[ closestFrameIndex - 1 ];
                var dist2 = frameTimeSpan    - timeSpan;

                if ( dist1 <= dist2 )
                {
                    closestFrameIndex--;
                }
            }

            return closestFrameIndex;
        }

        /// <summary>
        /// Returns one array per animation frame with one time per selected track item. The
        /// do/while reads the current frame before advancing, so a readable file always yields at
        /// least one entry.
        /// </summary>
        private List<TimeSpan[]> ReadFrameTimes( string filePath, out double frequency )
        {
            var characterFramesTimeSpans = new List<TimeSpan[]>();

            using ( var fileStream = File.OpenRead( filePath ) )
            using ( var reader = new BinaryAnimationReader( fileStream, false ) )
            {
                frequency = reader.GetFrameRate().ToHertz();

                int trackId;
                int tcount;

                using ( var source = resourceOptions.OpenSource( reader ) )
                {
                    var objectResults = source.GetItems().OfType< AnimationTrackItem >();

                    if ( objectResults == null )
                    {
                        throw new ApplicationException( @"Solution reader has no object results." );
                    }

                    // When any track item has valid data, only body items are kept. The selection
                    // sets how many times are read per frame, while the times themselves are read
                    // under the first item's track id.
                    if ( objectResults.Any( objRes => DelegateCache.Instance.HasValidData( objRes ) ) )
                    {
                        objectResults = objectResults.Where( objRes => objRes.IsBody() );
                    }

                    // First throws when no item remains, so a file without track items fails here.
                    trackId = objectResults.First().GetTrackId();
                    tcount  = objectResults.Count();
                }

                do
                {
                    var results = new TimeSpan[ tcount ];

                    for ( int n = 0; n < tcount; ++n )
                    {
                        var posrot = reader.CurrentFrame.GetTime( trackId, n );

                        // A frame missing any requested time aborts the whole read rather than
                        // leaving a gap.
                        if ( !posrot.HasValue )
                        {
                            throw new FormatException( @"Position/rotation not found." );
                        }

                        results[ n ] = posrot.Value;
                    }

                    characterFramesTimeSpans.Add( results );
                }
                while ( reader.ReadNextFrame() );
            }

            return characterFramesTimeSpans;
        }

        /// <summary>
        /// Backed by isLoadingProject, and notifies only on an actual change, so repeated sets of
        /// the same value raise nothing.
        /// </summary>
        public bool IsStreamingAnimation
        {
            get { return isLoadingProject; }
            private set
            {
                if ( value != isLoadingProject )
                {
                    isLoadingProject = value;
                    OnPropertyChanged( StringLookup.Get( -2113655911 ) );
                }
            }
        }

        public int AnimationStreamingUdpPort
        {
            get { return streamPort; }
            set
            {
                if ( value != streamPort )
                {
                    streamPort = value;
                    OnPropertyChanged( StringLookup.Get( -2113655822 ) );
                }
            }
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        public AnimationEditorView AnimationEditor
        {
            get { return animationEditorView; }
        }

        public CharacterMocap[] CharacterMocaps
        {
            get { return characterMocaps; }
        }

        public int CharacterCount
        {
            get { return Project.GetCharacterHeaders().Length; }
        }

        public bool ContainsMultipleCharacters
        {
            get { return CharacterCount > 1; }
        }

        /// <summary>
        /// Indexes characterMocaps directly, so an out-of-range index throws.
        /// </summary>
        public Character3D GetCharacter3D( int characterIndex )
        {
            return characterMocaps[ characterIndex ].Character;
        }

        public Character3D Character3D
        {
            get { return Scene.Character3D; }
        }

        private EditorState GetEditorState()
        {
            return editorState;
        }

        /// <summary>
        /// Unlike the properties above, this raises the change notification on every call, even
        /// when the value is the same.
        /// </summary>
        private void SetEditorState( EditorState value )
        {
            editorState = value;
            OnPropertyChanged( StringLookup.Get( -2113654532 ) );
        }
    }
}
