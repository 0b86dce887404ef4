/*
 * Sets up a recording destination, starts and stops a capture against live sources, and aligns
 * recorded character frames with sensor timestamps. The destination is held as one file-name
 * template in DestinationFileName. DestinationFolder, IsDestinationFileNameValid and
 * ResolveFileNameTokens derive the folder, a validity check and the concrete path from it.
 * StartRecording validates the path and walks every live source through a status handshake through
 * busyGate. StopRecording closes the region of interest and reports the result.
 * SynchronizeFrameTimes then drops, interpolates or pads frames so the project has one frame per
 * sensor sample, and finishes by recomputing the region of interest and filling default poses.
 */
using System.Linq;

public sealed partial class MotionCaptureSession : VideoPlayerBase, System.IDisposable, ITrackingSession, IPositionTracker
{
    private void ApplySavedSettings(string settings)
    {
        // Expects seven ';'-separated fields in this order: foot tracking, ground collisions, head
        // tracking, shoulder tracking, spine flexibility, level of detail, smoothing coefficient.
        // An example is "True;false;True;True;3;2;5". Any fields after the seventh are ignored.
        int index = 0;

        try
        {
            string[] values = settings.Split(';');

            // All fields are parsed before any property is assigned. A missing field or one that
            // will not parse throws here, and the empty catch then leaves every setting unchanged.
            bool footTracking = bool.Parse(values[index++]);

            bool groundCollisions = bool.Parse(values[index++]);

            bool headTracking = bool.Parse(values[index++]);

            bool shoulderTracking = bool.Parse(values[index++]);

            int spineFlexibility = int.Parse(values[index++]);

            int levelOfDetail = int.Parse(values[index++]);

            int smoothingCoeff = int.Parse(values[index++]);

            FootTrackingEnabled = footTracking;

            GroundCollisionsEnabled = groundCollisions;

            HeadTrackingEnabled = headTracking;

            ShoulderTrackingEnabled = shoulderTracking;

            SpineFlexibility = spineFlexibility;

            LevelOfDetail = levelOfDetail;

            LiveFilterSmoothingCoeff = smoothingCoeff;
        }
        catch
        {

        }
    }

    private void EnsureDestinationFileName()
    {
        // Reads the file name saved under the same registry key that StartRecording writes to
        // after a successful start.
        DestinationFileName = cytaRia.RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-194617939), null);

        if (!IsDestinationFileNameValid)
        {
            // When the restored name is not usable, the DestinationFolder getter returns
            // DefaultFolder. Trimming its trailing separators avoids a doubled separator, so
            // "D:\rec\" and "D:\rec" both become "D:\rec" followed by one separator and
            // DefaultFileName.
            string folder = DestinationFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            char separator = System.IO.Path.DirectorySeparatorChar;

            DestinationFileName = folder + separator.ToString() + DefaultFileName;
        }
    }

    public string ResolveDestinationPath(string fileName)
    {
        return System.IO.Path.Combine(DestinationFolder, fileName);
    }

    public string DestinationFileName
    {
        get
        {
            return destinationFileName;
        }
        set
        {
            // Stores the raw template. Date tokens stay unresolved until ResolveFileNameTokens
            // runs.
            destinationFileName = value;

            RaisePropertyChanged(ResourceStrings4.GetString(-194617908));
        }
    }

    public string DestinationFolder
    {
        get
        {
            if (!IsDestinationFileNameValid)
            {
                return DefaultFolder;
            }

            // The folder comes from the token-resolved, fully qualified path, so a relative
            // template resolves against the current directory.
            return System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(ResolveFileNameTokens()));
        }
        set
        {
            string fileName = DefaultFileName;

            if (IsDestinationFileNameValid)
            {
                // Tokens are only replaced after the last separator, so this directory has the
                // same length as the directory part of the raw template. That lets the raw file
                // name, tokens included, be cut off by length alone. For example,
                // "D:\rec\take.prj" gives directory "D:\rec" of length 6, prefix length 7, and
                // file name "take.prj". A bare name with no directory gives prefix 0.
                string directory = System.IO.Path.GetDirectoryName(ResolveFileNameTokens()).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                int prefixLength = ((directory.Length > 0) ? (directory.Length + 1) : 0);

                fileName = DestinationFileName.Substring(prefixLength);
            }

            // Keeps the current file-name part, or DefaultFileName when the current name is
            // invalid, and moves it into the new folder.
            string folder = value.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            char separator = System.IO.Path.DirectorySeparatorChar;

            DestinationFileName = folder + separator.ToString() + fileName;
        }
    }

    public bool IsDestinationFileNameValid
    {
        get
        {
            if (string.IsNullOrEmpty(DestinationFileName))
            {
                return false;

            }

            // Validity is checked on the resolved path, so a template whose date token resolves to
            // a time-stamped name is judged by that name.
            string path = ResolveFileNameTokens();

            if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0)
            {
                try
                {
                    // The FileInfo constructor can throw on malformed paths, and the empty catch
                    // turns that into false. The directory must already exist and the file must
                    // not, so a name that points at an existing file counts as invalid.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);

                    return System.IO.Directory.Exists(fileInfo.DirectoryName) && !fileInfo.Exists;

                }
                catch
                {

                }
            }

            return false;
        }
    }

    public string ResolveFileNameTokens()
    {
        string fileName = DestinationFileName;

        if (fileName == null)
        {
            return null;
        }

        // Finds where the file-name part starts, so that folder names containing token-like text
        // are left untouched.
        int separatorIndex = fileName.LastIndexOfAny(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });

        int startIndex = ((separatorIndex < 0) ? 0 : (separatorIndex + 1));



        // Every match of DateTokenPattern from startIndex onward is replaced with the current time
        // in one fixed format. Each call reads DateTime.Now again, so two calls can give different
        // paths; StartRecording resolves once and reuses the result.
        return DateTokenPattern.Replace(fileName, System.DateTime.Now.ToString(ResourceStrings4.GetString(-194617898)), int.MaxValue, startIndex);
    }

    private bool IsLiveSourceAvailable()
    {
        return busyGate.AnyBindingReady();
    }

    public bool StartRecording(bool throwOnError)
    {
        if (!IsDestinationFileNameValid)
        {
            MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194617872), ResourceStrings4.GetString(-194618363), throwOnError);

            return false;
        }

        // Resolving once here keeps the project path and the video path on the same timestamp.
        string projectPath = System.IO.Path.GetFullPath(ResolveFileNameTokens());

        ValidateProjectExtension(projectPath);

        Project.ProjectPath = projectPath;

        // The video file sits next to the project file and has the same base name with another
        // extension.
        Project.VideoFilePath = System.IO.Path.ChangeExtension(projectPath, ResourceStrings4.GetString(-194618307));

        if (IsLiveSourceAvailable())
        {
            // The slowest live source must reach within 3 of the project frame rate. At 30 fps a
            // minimum of 26.5 fails and a minimum of 27 passes.
            if (busyGate.MinimumScore() < Project.FrameRate - 3d)
            {
                MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194617872), ResourceStrings4.GetString(-194618291), throwOnError);

                return false;
            }

            try
            {
                // A fixed handshake: sources must accept the stopping status, accept the video
                // file name, accept the preparing status, all report prepared, and all be ready.
                // The || operator stops at the first step that fails, so later steps are not sent.
                if (!busyGate.AllAcceptStatus(cymeRo.Communication.Realtime.MainOperations.LiveSourceStatus.RecordingStopping)

                    || !busyGate.CheckSourcesWith(System.IO.Path.GetFileName(Project.VideoFilePath))

                    || !busyGate.AllAcceptStatus(cymeRo.Communication.Realtime.MainOperations.LiveSourceStatus.RecordingPreparing)

                    || !busyGate.AllStatusEquals(cymeRo.Communication.Realtime.MainOperations.LiveSourceStatus.RecordingPrepared)

                    || !busyGate.AllSourcesReady())
                {
                    MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194617872), ResourceStrings4.GetString(-194618255), throwOnError);

                    return false;
                }

                // The region of interest begins at the current playback position. StopRecording
                // measures the duration from this point.
                Project.RegionOfInterest.BeginTime = Position;

                // Only after a successful start is the unresolved template saved, so
                // EnsureDestinationFileName restores it next time.
                cytaRia.RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-194617939), DestinationFileName);

                return true;
            }
            catch (System.Exception ex)
            {
                // Errors thrown by the handshake are reported through the same path as failed
                // checks, with throwOnError passed along.
                MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194617872), ex.Message, throwOnError);

                return false;
            }
        }

        MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194617872), ResourceStrings4.GetString(-194618223), throwOnError);

        return false;
    }

    public RecordingInfo StopRecording(bool throwOnError)
    {
        if (IsLiveSourceAvailable())
        {
            busyGate.ResetSources();
        }

        // One frame time is subtracted from the span. For example, a begin time of 2 s, a position
        // of 12 s and 30 fps give 10 s minus about 33 ms, roughly 9.967 s.
        Project.RegionOfInterest.Duration = Position - Project.GetTimePerFrame() - Project.RegionOfInterest.BeginTime;

        Project.FramesCount = Project.RegionOfInterest.FramesCount;

        Project.CurrentFrame = 0;

        // An empty or negative range returns null rather than a RecordingInfo.
        if (Project.FramesCount <= 0)
        {
            return null;
        }

        try
        {
            NotifyFlagChanged(true);
        }
        catch (System.Exception ex)
        {
            // If NotifyFlagChanged fails, a RecordingInfo is still returned. It carries the
            // project path with zero frames and zero duration, so callers can tell this case apart
            // from the null of an empty range.
            string message = ResourceStrings4.GetString(-194618174) + ex.Message;

            MessageDialog.ThrowOrShowError(ResourceStrings4.GetString(-194617872), message, throwOnError);

            RecordingInfo failedInfo = new RecordingInfo();

            failedInfo.SetProjectFilePath(Project.ProjectPath);

            failedInfo.SetFramesSaved(0);

            failedInfo.Duration = System.TimeSpan.Zero;

            return failedInfo;
        }

        RecordingInfo info = new RecordingInfo();

        info.SetProjectFilePath(Project.ProjectPath);

        info.SetFramesSaved(Project.FramesCount);

        info.Duration = Project.Duration;

        return info;
    }

    public cytaRia.ViewModelBase CreateViewModel()
    {
        LiveSourceSelectionViewModel viewModel = new LiveSourceSelectionViewModel(busyGate, this);

        // Completion of the source-selection view model calls SetBiomechEnabled on this session.
        viewModel.Completed += SetBiomechEnabled;

        return viewModel;
    }

    private void OnLiveSourceUpdated(object sender, System.EventArgs e)
    {
        DispatchContext context = new DispatchContext();

        context.viewer = this;

        // The minimum source rate is read on the thread that raised the event. Only applying it
        // through UpdateFrameRate is moved onto the Dispatcher.
        context.framesPerSecond = busyGate.MinimumScore();

        Dispatcher.BeginInvoke(new System.Action(context.UpdateFrameRate));
    }

    public System.Threading.Tasks.Task<cymeRo.Communication.Realtime.LiveSourceInfo[]> GetLiveSourcesAsync(System.TimeSpan delay, bool onlyActive)
    {
        // The loader struct carries the arguments and an AsyncTaskMethodBuilder. State -1 marks it
        // as not started. builder.Start runs its MoveNext on the calling thread until the first
        // await, and the returned task completes with the loaded sources.
        LiveSourceLoader loader = default(LiveSourceLoader);

        loader.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<cymeRo.Communication.Realtime.LiveSourceInfo[]>.Create();

        loader.owner = this;

        loader.delay = delay;

        loader.onlyActive = onlyActive;

        loader.state = -1;

        loader.builder.Start(ref loader);

        return loader.builder.Task;
    }

    public System.Threading.Tasks.Task<cymeRo.Communication.Realtime.LiveSourceInfo[]> GetLiveSourcesByNameAsync(System.TimeSpan timeout, string[] names)
    {
        // Uses the same pattern as GetLiveSourcesAsync, with a timeout and a list of source names
        // in place of a delay and a filter for active sources.
        LiveSourcesByNameAsyncState loader = default(LiveSourcesByNameAsyncState);

        loader.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<cymeRo.Communication.Realtime.LiveSourceInfo[]>.Create();

        loader.owner = this;

        loader.timeout = timeout;

        loader.names = names;

        loader.state = -1;

        loader.builder.Start(ref loader);

        return loader.builder.Task;
    }

    private bool TryRunOnDispatcher(bool silent)
    {
        FrameRateImport frameRateImport = new FrameRateImport();

        frameRateImport.viewer = this;

        if (!IsVideoOpen)
        {
            return false;
        }

        frameRateImport.fileName = Project.VideoFilePath;

        // The flag starts as false, and only ImportFrameRate can set it, so a failed or skipped
        // import reports false.
        frameRateImport.synchronized = false;

        // The status window receives the import action and the negation of silent as its third
        // argument. The result is read after ShowAndInvoke returns.
        App.Views.StatusWindow.ShowAndInvoke(new System.Action(frameRateImport.ImportFrameRate), ResourceStrings4.GetString(-194618143), !silent, true);

        return frameRateImport.synchronized;
    }

    private bool SynchronizeFrameTimes(System.Collections.Generic.IReadOnlyList<System.TimeSpan[]> sensorTimes)
    {
        try
        {
            FrameTiming timing = new FrameTiming();

            // Each sensor sample's array of times is averaged into one timestamp. These timestamps
            // form the target timeline, one entry per wanted frame.
            timing.timestamps = sensorTimes.Select(DelegateCache.Instance.AverageTimeSpan).ToList();

            System.Collections.Generic.IReadOnlyList<System.TimeSpan[]> map = Project.GetCharacters()[0].FramesTimeSpans;

            // Frame times come from the first character only, each averaged by ticks and rounded.
            // This list must stay in step with the project frames, which is why later removals
            // touch both.
            System.Collections.Generic.List<System.TimeSpan> list = map.Select((System.TimeSpan[] @var) => new System.TimeSpan((long)System.Math.Round(@var.Average(DelegateCache.Instance.GetTickCount)))).ToList();

            // An empty input makes Min throw, and the outer catch turns that into false.
            if (HasExcessiveDrift(timing.timestamps, list))
            {
                return false;
            }

            // endTime is the first frame time that IsAfterStart accepts. Its index is how many
            // leading frames are candidates to drop.
            timing.endTime = list.First(timing.IsAfterStart);

            int dropCount = list.IndexOf(timing.endTime);

            System.TimeSpan firstSample = timing.timestamps.Last(timing.IsBeforeEnd);

            timing.firstIndex = timing.timestamps.IndexOf(firstSample);

            if (timing.firstIndex == 0 && dropCount > 0)
            {
                System.TimeSpan previous = list[dropCount - 1];

                // Of the first kept frame and the frame just before it, whichever lies closer to
                // the first sample wins. For example, with firstSample at 100 ms, the previous
                // frame at 90 ms and endTime at 120 ms, 10 < 20, so the earlier frame is kept and
                // one fewer frame is dropped.
                if (firstSample - previous < timing.endTime - firstSample)
                {
                    timing.endTime = previous;

                    dropCount--;
                }
            }
            else
            {
                System.TimeSpan next = timing.timestamps[timing.firstIndex + 1];

                // If the next sensor sample lies nearer to the first kept frame than the chosen
                // sample does, alignment starts at that next sample.
                if (timing.endTime - firstSample > next - timing.endTime)
                {
                    firstSample = next;

                    timing.firstIndex++;
                }

                if (timing.firstIndex > 0)
                {
                    // When nothing will be dropped, the samples before firstIndex have no frames.
                    // Copies of the first poses are prepended, one per missing sample, with times
                    // taken from copyContext.
                    if (dropCount == 0)
                    {
                        FrameCopyContext copyContext = new FrameCopyContext();

                        copyContext.Timing = timing;

                        copyContext.StartIndex = copyContext.Timing.firstIndex;

                        PoseStore[] firstPoses = Project.GetCharacters().Select(DelegateCache.Instance.GetFirstFrame).ToArray();

                        copyContext.IndexOffset = 0;

                        while (copyContext.IndexOffset < copyContext.StartIndex)
                        {
                            System.TimeSpan[] array = sensorTimes[0].Select(copyContext.GetFrameTime).ToArray();

                            Project.InsertFrameIntoAll(0, firstPoses, array);

                            list.Insert(0, array[0]);

                            copyContext.IndexOffset++;
                        }
                    }
                    else
                    {
                        // When frames will be dropped, one of them is kept to cover the earlier
                        // sample.
                        dropCount--;
                    }
                }
            }

            for (int i = 0; i < dropCount; i++)
            {
                // Leading frames are removed from the project and from the mirror list together,
                // always at index 0.
                Project.RemoveFrameFromAll(0);

                list.RemoveAt(0);
            }

            timing.lastFrameIndex = 0;

            int sampleIndex = 0;

            timing.frameCount = 0;

            // Walks frame intervals (lastFrameIndex - 1 to lastFrameIndex) alongside sensor
            // samples (sampleIndex). The loop stops when either timeline runs out.
            while (++timing.lastFrameIndex < list.Count)
            {
                FrameAlignmentStep step = new FrameAlignmentStep();

                step.Samples = timing;

                sampleIndex++;

                if (sampleIndex >= step.Samples.timestamps.Count)
                {
                    break;
                }

                step.Start = list[step.Samples.lastFrameIndex - 1];

                step.Span = list[step.Samples.lastFrameIndex] - step.Start;

                int targetIndex = FindNearestIndex(step.Samples.timestamps, sampleIndex, list[step.Samples.lastFrameIndex]);

                if (targetIndex < sampleIndex)
                {
                    System.TimeSpan gap = step.Samples.timestamps[sampleIndex] - list[step.Samples.lastFrameIndex];

                    // The gap threshold is 700 divided by the frame rate, in milliseconds; at 30
                    // fps that is about 23.3 ms. Smaller gaps are accepted without a change.
                    if (gap.TotalMilliseconds > 700d / Project.FrameRate)
                    {
                        System.TimeSpan before = step.Samples.timestamps[targetIndex] - step.Start;

                        System.TimeSpan after = list[step.Samples.lastFrameIndex] - step.Samples.timestamps[targetIndex];

                        // Removes whichever bounding frame lies farther from the nearest sample.
                        // before > after means the sample is closer to the later frame, so the
                        // earlier frame goes. lastFrameIndex then steps back so the loop's
                        // increment revisits the same position.
                        int removeIndex = before.TotalMilliseconds > after.TotalMilliseconds ? step.Samples.lastFrameIndex - 1 : step.Samples.lastFrameIndex;

                        Project.RemoveFrameFromAll(removeIndex);

                        list.RemoveAt(removeIndex);

                        step.Samples.lastFrameIndex--;
                    }
                    else
                    {
                        targetIndex = sampleIndex;
                    }
                }

                while (sampleIndex < targetIndex)
                {
                    FrameBlendContext blendContext = new FrameBlendContext();

                    blendContext.Step = step;

                    System.TimeSpan offset = blendContext.Step.Samples.timestamps[sampleIndex] - blendContext.Step.Start;

                    // The fraction is the sample's position inside the frame interval. For
                    // example, Start 100 ms, Span 40 ms and a sample at 110 ms give 0.25.
                    blendContext.Fraction = offset.TotalMilliseconds / blendContext.Step.Span.TotalMilliseconds;

                    PoseStore[] blendedPoses = Project.GetCharacters().Select(blendContext.InterpolateFrame).ToArray();

                    System.TimeSpan[] blendedTimes = sensorTimes[0].Select(blendContext.InterpolateTime).ToArray();

                    // The interpolated frame is inserted at the sample's index, so project frame
                    // positions follow sample positions.
                    Project.InsertFrameIntoAll(sampleIndex, blendedPoses, blendedTimes);

                    sampleIndex++;

                    blendContext.Step.Samples.frameCount++;
                }

                sampleIndex = targetIndex;
            }

            int framesCount = Project.GetCharacters()[0].Frames.Count;

            int count = timing.timestamps.Count;

            // Trims surplus trailing frames from the end, or pads with copies of the last poses,
            // until every character has one frame per sensor timestamp.
            if (framesCount > count)
            {
                int extraFrames = framesCount - count;

                for (int i = 0; i < extraFrames; i++)
                {
                    Project.RemoveFrameFromAll(framesCount - 1 - i);
                }
            }
            else if (framesCount < count)
            {
                FrameInsertContext insertContext = new FrameInsertContext();

                insertContext.timeline = timing;

                insertContext.count = count - framesCount;

                PoseStore[] lastPoses = Project.GetCharacters().Select(insertContext.timeline.GetLastFrame).ToArray();

                insertContext.offset = 0;

                while (insertContext.offset < insertContext.count)
                {
                    System.TimeSpan[] array2 = sensorTimes[0].Select(insertContext.GetFrameTime).ToArray();

                    Project.InsertFrameIntoAll(sampleIndex, lastPoses, array2);

                    insertContext.offset++;
                }
            }

            Project.FramesCount = Project.GetCharacters()[0].Frames.Count;

            UpdateRegionOfInterest();

            Project.GetTakesTrack().Duration = Project.Duration;

            Project.MainTimelineTrack.Duration = Project.Duration;

            // Runs after the region of interest is updated, so the range is found from the poses
            // as they were before filling. Any exception sends control to the catch, and frames
            // already inserted or removed stay in the project.
            CloneStaticFramePoses();
        }
        catch
        {
            return false;
        }

        return true;
    }

    private void CloneStaticFramePoses()
    {
        // Frame 0 is never changed. The loop runs forward, so a run of default frames all take the
        // pose of the last non-default frame before them, because each one copies the frame just
        // updated.
        for (int i = 1; i < Project.FramesCount; i++)
        {
            if (IsFramePoseDefault(i))
            {
                Project.GetFrames()[i].KeyPose2 = Project.GetFrames()[i - 1].KeyPose2.Clone();
                Project.GetFrames()[i].KeyPose1 = Project.GetFrames()[i - 1].KeyPose2.Clone();
            }
        }
    }

    private void UpdateRegionOfInterest()
    {
        int beginTimeFrame = 0;

        int endTimeFrame = Project.FramesCount - 1;

        // The begin frame is the first non-default pose among all frames except the last five. If
        // no such pose is found, it stays 0.
        for (int i = 0; i < Project.FramesCount - 5; i++)
        {
            if (!IsFramePoseDefault(i))
            {
                beginTimeFrame = i;

                break;
            }
        }

        if (beginTimeFrame < Project.FramesCount)
        {
            // Scans back from the last frame and stops at the first non-default pose. The scan
            // does not go below beginTimeFrame + 6. For example, with 20 frames that are all
            // default, the begin is 0 and the end is 6. With too few frames the loop does not run,
            // and the end stays FramesCount - 1.
            for (int frame = Project.FramesCount - 1; frame > beginTimeFrame + 5; frame--)
            {
                endTimeFrame = frame;

                if (!IsFramePoseDefault(frame))
                {
                    break;
                }
            }
        }
        else
        {
            // Only reached when FramesCount is 0 or less.
            beginTimeFrame = 0;
        }

        Project.RegionOfInterest.SetBeginFrame(beginTimeFrame);

        Project.RegionOfInterest.SetEndFrame(endTimeFrame);

        Project.CurrentFrame = beginTimeFrame;
    }

    private bool HasExcessiveDrift(System.Collections.Generic.IReadOnlyList<System.TimeSpan> first, System.Collections.Generic.IReadOnlyList<System.TimeSpan> second)
    {
        System.TimeSpan firstMin = first.Min();

        System.TimeSpan firstMax = first.Max();

        System.TimeSpan secondMin = second.Min();

        System.TimeSpan secondMax = second.Max();

        // The overlap runs from the later of the two starts to the earlier of the two ends. No
        // overlap at all counts as excessive drift.
        System.TimeSpan t1 = ((firstMin > secondMin) ? firstMin : secondMin);

        System.TimeSpan t2 = ((firstMax < secondMax) ? firstMax : secondMax);

        System.TimeSpan timeSpan = t2 - t1;

        double totalMilliseconds = timeSpan.TotalMilliseconds;

        if (totalMilliseconds <= 0.0)
        {
            return true;
        }

        System.TimeSpan t3 = ((firstMin < secondMin) ? firstMin : secondMin);

        System.TimeSpan t4 = ((firstMax > secondMax) ? firstMax : secondMax);

        timeSpan = t4 - t3;

        double totalMilliseconds2 = timeSpan.TotalMilliseconds;

        // Ten seconds is taken off the combined span, so if the two timelines together cover 10 s
        // or less, drift is never reported.
        totalMilliseconds2 -= 10000.0;

        if (totalMilliseconds2 <= 0.0)
        {
            return false;
        }

        // Reports drift when the overlap covers less than 90% of the reduced span. For example, an
        // overlap of 50 s in a 60 s union gives 50/50, which passes; an overlap of 40 s gives
        // 40/50 = 0.8, which fails.
        return totalMilliseconds / totalMilliseconds2 < 0.9;
    }

    private static PoseStore InterpolatePoses(PoseStore firstPose, PoseStore secondPose, float fraction)
    {
        PoseStore pose = new PoseStore();

        // Each of the three key poses is interpolated on its own. A key pose that is missing on
        // either side becomes null in the result.
        pose.KeyPose1 = SlerpPose(firstPose.KeyPose1, secondPose.KeyPose1, fraction);

        pose.KeyPose2 = SlerpPose(firstPose.KeyPose2, secondPose.KeyPose2, fraction);

        pose.KeyPose3 = SlerpPose(firstPose.KeyPose3, secondPose.KeyPose3, fraction);

        return pose;
    }

    private static evveTix.CharacterAnimation.Pose3D SlerpPose(evveTix.CharacterAnimation.Pose3D from, evveTix.CharacterAnimation.Pose3D to, float fraction)
    {
        if (from == null || to == null)
        {
            return null;
        }

        return evveTix.CharacterAnimation.Pose3D.Slerp(from, to, fraction);
    }
}
