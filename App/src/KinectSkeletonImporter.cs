using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// Imports the skeleton frames recorded in the video file into the calibration frames of the project
/// </summary>
internal sealed class KinectSkeletonImporter : ObservableBase
{
    /// <summary>
    /// The session whose project is imported into
    /// </summary>
    private readonly MotionCaptureSession _MSession;

    /// <summary>
    /// The mapper that opens the recorded sources
    /// </summary>
    private readonly IDataMapper _MMapper;

    /// <summary>
    /// The class constructor
    /// </summary>
    /// <param name="session">The session whose project is imported into</param>
    /// <param name="mapper">The mapper that opens the recorded sources</param>
    public KinectSkeletonImporter(MotionCaptureSession session, IDataMapper mapper)
    {
        _MSession = session;
        _MMapper = mapper;
    }

    /// <summary>
    /// Gets the value of the task
    /// </summary>
    public override double ComputeValue()
    {
        return 1d;
    }

    /// <summary>
    /// Starts the import
    /// </summary>
    public override void Execute()
    {
        Post(_MRun);
    }

    /// <summary>
    /// Runs the import and reports a failure to the user
    /// </summary>
    private void _MRun()
    {
        try
        {
            _MImport();
        }
        catch (Exception ex)
        {
            MessageDialog.ShowError(ResourceStrings4.GetString(-194633878), ex.Message);
        }
        // Handlers are notified on both success and failure.
        base.NotifyHandlers();
    }

    /// <summary>
    /// Checks if any frame of the region of interest lacks skeleton data
    /// </summary>
    /// <param name="project">The project to check</param>
    /// <returns><c>true</c> if there are no calibration frames or any frame lacks skeletons or body ids</returns>
    public static bool HasSkeletonData(MotionProject project)
    {
        // A missing frame list counts as lacking data, so the import will create it.
        if (project.GetCalibrationFrames() == null)
            return true;
        var begin = project.RegionOfInterest.BeginFrame;
        var end = project.RegionOfInterest.EndFrame;
        // The region end is inclusive, and every index in it must exist in the calibration frames.
        for (var index = begin; index <= end; index++)
        {
            if (project.GetCalibrationFrames()[index].KinectSkeletons == null ||
                project.GetCalibrationFrames()[index].KinectSkeletonBodyIds == null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the skeletons of every frame of the region of interest that has none
    /// </summary>
    private void _MImport()
    {
        Func<double, bool> report = progress =>
        {
            // Negative progress skips the value update but still waits for dispatch and polls for
            // a stop.
            if (progress >= 0d)
                onValueChanged.Invoke(progress);
            WaitForDispatch();
            return !isStopped;
        };
        if (!report(0d))
            return;
        var project = _MSession.Project;
        // Nothing is missing, so the task only reports completion.
        if (!HasSkeletonData(project))
        {
            report(1d);
            return;
        }
        using (var stream = File.OpenRead(project.VideoFilePath))
        using (var reader = new AnimationFileReader(stream, false))
        {
            SkeletonFrameReader[] readers;
            // The player is disposed once the readers are built; the readers keep only the track
            // and group they were given.
            using (var player = _MMapper.Map(reader))
            {
                readers = player.GetSinks().OfType<KinectSkeletonSource>()
                    .Select(source => new SkeletonFrameReader(reader.GetTrack(), reader.GetGroup(),
                        source.GetWidth(), source.GetHeight()))
                    .ToArray();
            }
            // Body ids and calibration results are cleared on every frame, even outside the
            // region, because they depend on the new skeletons; skeletons already present are
            // kept.
            if (project.GetCalibrationFrames() == null)
                project.InitCalibrationFrames();
            else
            {
                foreach (var frame in project.GetCalibrationFrames())
                {
                    frame.KinectSkeletonBodyIds = null;
                    frame.KinectSkeletonCalibrationResult = null;
                }
            }
            var begin = project.RegionOfInterest.BeginFrame;
            var end = project.RegionOfInterest.EndFrame;
            for (var index = begin; index <= end; index++)
            {
                var frame = project.GetCalibrationFrames()[index];
                // Frames that already have skeletons are skipped, so an interrupted import resumes
                // where it stopped.
                if (frame.KinectSkeletons != null)
                    continue;
                reader.TrySeek(index);
                var skeletons = new K2SkeletonFrame[readers.Length];
                for (var readerIndex = 0; readerIndex < readers.Length; readerIndex++)
                    skeletons[readerIndex] = readers[readerIndex].ReadFrame(reader.CurrentFrame);
                frame.KinectSkeletons = skeletons;
                // Progress counts from the start of the region: frame begin+4 of a 10-frame region
                // reports 0.5.
                if (!report((index + 1 - begin) / (double)(end - begin + 1)))
                    break;
            }
        }
        // Completion is only reported when the user has not stopped the task.
        if (!isStopped)
            report(1d);
    }

    /// <summary>
    /// Reads the skeleton frames of one source from the recorded data
    /// </summary>
    private sealed class SkeletonFrameReader
    {
        private readonly int _MWidth;
        private readonly int _MHeight;
        private readonly ArchiveEntry _MEntry;
        private readonly SkeletonBinaryReader _MReader;
        private readonly byte[] _MBuffer;

        public SkeletonFrameReader(ITimelineTrack track, ISceneGroup group, int width, int height)
        {
            _MWidth = width;
            _MHeight = height;
            _MEntry = new ArchiveEntry(track.GetKeyframes()[width].GetStreams()[height],
                group.GetGroups()[width].GetChildren()[height]);
            _MReader = new SkeletonBinaryReader(_MEntry.GetBuffer().GetSkeletonModel());
            _MBuffer = new byte[_MEntry.GetBuffer().GetMaxDataSize()];
        }

        public K2SkeletonFrame ReadFrame(IResultInfo frame)
        {
            // An invalid frame yields a null skeleton slot rather than an error.
            if (frame == null || !frame.IsValid)
                return null;
            int offset, length;
            frame.GetIndexRange(_MWidth, _MHeight, out offset, out length);
            var count = _MEntry.ReadInto(frame.GetData(), length, offset, _MBuffer);
            return _MReader.ReadK2SkeletonFrame(_MBuffer, 0, count);
        }
    }
}
