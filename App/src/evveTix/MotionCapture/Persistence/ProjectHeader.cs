/*
 * Collects the stored description of a project: its kind and sub-kind, video layout and file,
 * devices, gyro sensors, light, calibration data, characters, props, options, and live and preview
 * state. Frame count and time per frame define Duration. Each assignment to either through its
 * property pushes the new frame time and duration into a main timeline track, which owns a
 * region-of-interest clip. The static sub-kind checks tell which content a project may hold.
 * CreateCalibrationFrames sizes calibration storage from the frame count, the camera count and the
 * markers per frame, so those must be set before it is called.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using evveTix.Video;
using SharpDX;
using System;

namespace evveTix.MotionCapture.Persistence
{
    public class ProjectHeader
    {
        /// <summary>
        /// Internal, so only code in this assembly can change the kind; new headers start as PK_10.
        /// </summary>
        internal ProjectKind Kind = ProjectKind.PK_10;

        public ProjectSubKind SubKind;

        public VideoLayout VideoLayout;

        public string VideoFilePath;


        public MultiSensorDeviceHeader[] Devices;

        public GyroSensorHeader[] GyroSensors;

        public Light Light = new Light();

        private CalibrationHeader calibrationHeader;

        public CharacterHeader[] Characters;

        public PropHeader[] Props;

        public CalibrationFrame[] CalibrationFrames;

        /// <summary>
        /// Each header gets its own options object, with the defaults set by the ProjectOptions
        /// constructor.
        /// </summary>
        public ProjectOptions Options = new ProjectOptions();
        /// <summary>
        /// True for Calibration and for General; every other sub-kind falls to the default branch
        /// and is rejected.
        /// </summary>
        public static bool CanContainCalibrationData(ProjectSubKind subKind)
        {
            switch (subKind)
            {
                case ProjectSubKind.Calibration:
                    return true;
                default:
                    return subKind == ProjectSubKind.General;
            }
        }
        /// <summary>
        /// True for Action and for General, so a General project passes both this check and
        /// CanContainCalibrationData.
        /// </summary>
        public static bool CanContainActionData(ProjectSubKind subKind)
        {
            switch (subKind)
            {
                case ProjectSubKind.Action:
                    return true;
                default:
                    return subKind == ProjectSubKind.General;
            }
        }
        /// <summary>
        /// The constructor assigns a new CalibrationHeader, so this is non-null until something
        /// sets it to null.
        /// </summary>
        public CalibrationHeader CalibrationHeader
        {
            get
            {
                return calibrationHeader;
            }
            set
            {
                calibrationHeader = value;
            }
        }

        /// <summary>
        /// Replaces any existing frames with FramesCount new ones, each sized by the video layout's
        /// camera count and MarkersPerFrame; with FramesCount zero the array is empty. Later
        /// changes to these values do not resize frames already created.
        /// </summary>
        public void CreateCalibrationFrames()
        {
            CalibrationFrames = new CalibrationFrame[FramesCount];
            for (int i = 0; i < CalibrationFrames.Length; i++)
            {
                CalibrationFrames[i] = new CalibrationFrame(VideoLayout.CamerasCount, MarkersPerFrame);
            }
        }

        private int framesCount;

        /// <summary>
        /// Defaults to one marker per calibration frame.
        /// </summary>
        private int markersPerFrame = 1;

        private TimeSpan timePerFrame;

        public int FramesCount
        {
            get
            {
                return framesCount;
            }
            set
            {
                framesCount = value;
                // Keeps the main track, and the region of interest when it spans the whole track,
                // in step with the new frame count.
                UpdateMainTimelineTrack();
            }
        }

        public int MarkersPerFrame
        {
            get
            {
                return markersPerFrame;
            }
            set
            {
                markersPerFrame = value;
            }
        }

        public TimeSpan TimePerFrame
        {
            get
            {
                return timePerFrame;
            }
            set
            {
                timePerFrame = value;
                UpdateMainTimelineTrack();
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Zero frames return zero rather than the negative span (-1 × TimePerFrame) that
                // the formula below would give.
                if (FramesCount != 0)
                {
                    // N frames span N-1 intervals: 5 frames at 40 ms give 4 × 40 ms = 160 ms, and
                    // a single frame gives zero.
                    return new TimeSpan((FramesCount - 1) * TimePerFrame.Ticks);
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }
        /// <summary>
        /// The clip and the track are both created with Duration, which is zero because no frames
        /// are set yet. The clip is then added to the track. Finally the frame time is copied from
        /// the track into the field directly, bypassing the setter, so no update runs before the
        /// header is complete.
        /// </summary>
        public ProjectHeader()
        {
            CalibrationHeader = new CalibrationHeader();
            roi = new evveTix.CharacterAnimation.TimelineClip(ResourceStrings4.GetString(-194613653)) { Duration = Duration };
            mainTimelineTrack = new CharacterAnimation.TimelineTrack(Duration);
            mainTimelineTrack.Add(roi);
            timePerFrame = mainTimelineTrack.TimePerFrame;
        }
        readonly CharacterAnimation.TimelineTrack mainTimelineTrack;
        readonly evveTix.CharacterAnimation.TimelineClip roi;
        public CharacterAnimation.TimelineTrack MainTimelineTrack
        {
            get
            {
                return mainTimelineTrack;
            }
        }
        public CharacterAnimation.TimelineClip RegionOfInterest
        {
            get { return roi; }
        }

        /// <summary>
        /// Stored as given, with no range check against FramesCount.
        /// </summary>
        private int currentFrame;
        public int CurrentFrame
        {
            get
            {
                return currentFrame;
            }
            set
            {
                currentFrame = value;
            }
        }
        /// <summary>
        /// Whether the clip starts at zero and spans the whole track is decided before the track
        /// changes, because afterwards the comparison would be against the new duration. Only such
        /// a full-length clip is resized, so a narrowed region of interest keeps its own range.
        /// Example: a clip of 0–160 ms on a 160 ms track, with frames raised to 6 at 40 ms, leaves
        /// both the track and the clip at 200 ms.
        /// </summary>
        private void UpdateMainTimelineTrack()
        {
            bool roiCoversWholeTrack;

            roiCoversWholeTrack = roi.BeginTime == TimeSpan.Zero && roi.Duration == mainTimelineTrack.Duration;
            mainTimelineTrack.TimePerFrame = TimePerFrame;
            mainTimelineTrack.Duration = Duration;
            if (roiCoversWholeTrack)
            {
                // Reads the length back from the track, so the clip matches whatever duration the
                // track stored.
                roi.Duration = mainTimelineTrack.Duration;
            }
        }
        /// <summary>
        /// Unlike the main track, the takes track is not created here and stays null until it is
        /// assigned.
        /// </summary>
        private CharacterAnimation.TimelineTrack takesTrack;
        public CharacterAnimation.TimelineTrack TakesTrack
        {
            get
            {
                return takesTrack;
            }
            set
            {
                takesTrack = value;
            }
        }

        /// <summary>
        /// Kept as raw bytes; nothing here decodes or checks them.
        /// </summary>
        private byte[] previewJpegImage;
        public byte[] PreviewJpegImage
        {
            get
            {
                return previewJpegImage;
            }
            set
            {
                previewJpegImage = value;
            }
        }

        /// <summary>
        /// Plain flags with no side effects; nothing in this class reads them.
        /// </summary>
        private bool isLive;
        public bool IsLive
        {
            get
            {
                return isLive;
            }
            set
            {
                isLive = value;
            }
        }
        private bool needToSyncVideoWithLiveTracking;
        public bool NeedToSyncVideoWithLiveTracking
        {
            get
            {
                return needToSyncVideoWithLiveTracking;
            }
            set
            {
                needToSyncVideoWithLiveTracking = value;
            }
        }
    }
}
