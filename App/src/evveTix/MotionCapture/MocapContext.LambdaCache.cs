/*
 * Gathers small accessor and predicate methods for MocapContext into one nested helper, alongside
 * a few private nested types and a callback interface. LambdaCache exposes one shared instance
 * whose methods read a property, test a flag or reduce a set of durations, and pairs them with
 * static delegate fields that hold delegates of matching signatures. The two duration averagers
 * fill their delegate field on first use from that shared instance and reuse it after. The nested
 * event args, cursor and interface only carry data or declare callbacks; they hold no logic here.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using evveTix.MotionCapture.Realtime;
using evveTix.Optics;
using cymeRo.Communication.Realtime;
using SharpDX;
using System;
using System.Linq;

namespace evveTix.MotionCapture
{
    public sealed partial class MocapContext : ContextBase, IDisposable
    {
        /// <summary>
        /// Holds stateless one-line accessors plus static delegate slots of matching shapes, so one
        /// delegate per accessor can be kept and reused instead of being rebuilt.
        /// </summary>
        [Serializable]
        private sealed class LambdaCache
        {
            internal GyroSensorHeader GetGyroSensorHeader(GyroSensor sensor)
            {
                return sensor.Header;
            }

            /// <summary>
            /// Passes a null int? to the matcher, so the result says how the matcher treats the
            /// absence of a value.
            /// </summary>
            internal bool MatchesNullableDefault(ItemMatcher matcher)
            {
                int? target = default(int?);
                return matcher.Matches(target);
            }

            /// <summary>
            /// Collects, waits for finalizers, then collects again: objects that are only freed
            /// after their finalizer has run become collectable in the second pass.
            /// </summary>
            internal void ForceFullCollection()
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            internal TimelineTrack GetRightHandTrack(CharacterHeader header)
            {
                return header.RHandTrack;
            }

            internal bool GetFrameFlag(CaptureFrame frame)
            {
                return frame.GetFlag();
            }

            internal void SetFrameFlag(CaptureFrame frame, bool value)
            {
                frame.SetFlag(value);
            }

            internal TimelineTrack GetLeftHandTrack(CharacterHeader header)
            {
                return header.LHandTrack;
            }

            internal bool GetFrameAltFlag(CaptureFrame frame)
            {
                return frame.GetAltFlag();
            }

            internal void SetFrameAltFlag(CaptureFrame frame, bool value)
            {
                frame.SetAltFlag(value);
            }

            internal bool HasAppearance(CharacterHeader header)
            {
                return header.Appearance != null;
            }

            internal ActorAppearance GetAppearance(CharacterHeader header)
            {
                return header.Appearance;
            }

            /// <summary>
            /// Maps a frame to its position only when it is a ground plane frame; any other frame
            /// yields -1, the sentinel that IsValidIndex rejects.
            /// </summary>
            internal int GetGroundPlaneIndex(CalibrationFrame frame, int index)
            {
                if (frame.IsGroundPlane)
                {
                    return index;
                }
                return -1;
            }

            /// <summary>
            /// Treats only -1 as the no-match marker, so any other value, negative or not, passes.
            /// </summary>
            internal bool IsValidIndex(int index)
            {
                return index != -1;
            }

            internal MultiCameraSystemCalibrationStatistics CloneStats(CameraCalibration calibration)
            {
                return calibration.Stats.Clone();
            }

            internal bool HasCompatibleVersion(LiveSourcesViewModel.LiveSourceItem item)
            {
                return item.HasCompatibleVersion;
            }

            internal LiveSourceInfo GetSourceInfo(LiveSourcesViewModel.LiveSourceItem item)
            {
                return item.Info;
            }

            internal string GetSourceHostName(LiveSourceInfo info)
            {
                return info.HostName;
            }

            /// <summary>
            /// Negates the protocol check, so true means the source's API version is not one
            /// LiveHello accepts.
            /// </summary>
            internal bool IsIncompatibleVersion(LiveSourceInfo info)
            {
                return !LiveHello.IsProtocolVersion(info.APIVersion);
            }

            /// <summary>
            /// Returns the same HostName as GetSourceHostName.
            /// </summary>
            internal string GetHostName(LiveSourceInfo info)
            {
                return info.HostName;
            }

            /// <summary>
            /// Averages the ticks as a double, then rounds back to whole ticks. With ticks 10 and
            /// 11 the mean 10.5 rounds to 10, since Math.Round sends halves to the even neighbour.
            /// Enumerable.Average throws on an empty array.
            /// </summary>
            internal TimeSpan AverageTimeSpan(TimeSpan[] durations)
            {
                // Reuses the cached selector. On the first call it is built from the shared
                // Instance and stored in TicksSelector, so later calls skip the allocation.
                Func<TimeSpan, long> selector = TicksSelector;
                if (selector == null)
                {
                    selector = (TicksSelector = new Func<TimeSpan, long>(Instance.GetTicks));
                }
                return new TimeSpan((long)Math.Round(durations.Average(selector)));
            }

            internal long GetTicks(TimeSpan duration)
            {
                return duration.Ticks;
            }

            /// <summary>
            /// Works the same way as AverageTimeSpan, but caches its selector in TicksProjection
            /// instead of TicksSelector.
            /// </summary>
            internal TimeSpan MeanTimeSpan(TimeSpan[] durations)
            {
                Func<TimeSpan, long> selector = TicksProjection;
                if (selector == null)
                {
                    selector = (TicksProjection = new Func<TimeSpan, long>(Instance.ToTicks));
                }
                return new TimeSpan((long)Math.Round(durations.Average(selector)));
            }

            internal long ToTicks(TimeSpan duration)
            {
                return duration.Ticks;
            }

            /// <summary>
            /// Assumes the header has at least one frame, since it indexes position 0 directly.
            /// </summary>
            internal CaptureFrame GetFirstFrame(CharacterHeader header)
            {
                return header.Frames[0].ToCaptureFrame();
            }

            internal bool IsReady(AnimationTrackItem item)
            {
                return item.IsReady();
            }

            /// <summary>
            /// Reports readiness through IsReady, giving the same answer as the IsReady accessor.
            /// </summary>
            internal bool IsActive(AnimationTrackItem item)
            {
                return item.IsReady();
            }

            internal string GetBoneName(Bone3D bone)
            {
                return bone.Name;
            }

            internal string GetOriginalBoneName(BoneNode bone)
            {
                return bone.OriginalName;
            }

            /// <summary>
            /// Returns the parent bone's index rather than the bone's own, with -1 for a bone that
            /// has no parent.
            /// </summary>
            internal int GetBoneDepth(Bone3D bone)
            {
                if (bone.Parent == null)
                {
                    return -1;
                }
                return bone.Parent.GetIndex();
            }

            /// <summary>
            /// Uses the same parent-index rule as GetBoneDepth, but for BoneNode, so a root node
            /// also maps to -1.
            /// </summary>
            internal int GetBoneIndex(BoneNode bone)
            {
                if (bone.Parent == null)
                {
                    return -1;
                }
                return bone.Parent.GetIndex();
            }

            internal Vector3 GetBoneOffset(Bone3D bone)
            {
                return bone.Offset;
            }

            internal Vector3 GetOriginalBoneOffset(BoneNode bone)
            {
                return bone.OriginalOffset;
            }

            internal Character3D GetCharacter(CharacterMocap mocap)
            {
                return mocap.Character;
            }

            internal bool CheckFlagState(ItemMatcher matcher)
            {
                return matcher.IsChecked();
            }

            internal bool CheckBoxState(ReadyItem item)
            {
                return item.IsChecked();
            }

            /// <summary>
            /// Acts as the shared target for the cached delegates, which is why the accessor
            /// methods are instance methods.
            /// </summary>
            public static readonly LambdaCache Instance = new LambdaCache();

            /// <summary>
            /// Each static field below is a public, writable slot for one delegate whose signature
            /// matches one accessor above.
            /// </summary>
            public static Func<GyroSensor, GyroSensorHeader> GyroHeaderSelector;

            public static Func<ItemMatcher, bool> PrimaryValidityPredicate;

            public static Action CollectAction;

            public static Func<CharacterHeader, TimelineTrack> RightHandTrackSelector;

            public static Func<CaptureFrame, bool> FrameFlagGetter;

            public static Action<CaptureFrame, bool> FrameFlagSetter;

            public static Func<CharacterHeader, TimelineTrack> LeftHandTrackSelector;

            public static Func<CaptureFrame, bool> FrameAltFlagGetter;

            public static Action<CaptureFrame, bool> FrameAltFlagSetter;

            public static Predicate<CharacterHeader> HasAppearancePredicate;

            public static Func<CharacterHeader, ActorAppearance> AppearanceSelector;

            public static Func<CalibrationFrame, int, int> GroundPlaneIndexSelector;

            public static Func<int, bool> IsValidIndexPredicate;

            public static Func<CameraCalibration, MultiCameraSystemCalibrationStatistics> StatsCloner;

            public static Func<LiveSourcesViewModel.LiveSourceItem, bool> HasCompatibleVersionSelector;

            public static Func<LiveSourcesViewModel.LiveSourceItem, LiveSourceInfo> SourceInfoSelector;

            public static Func<LiveSourceInfo, string> SourceHostNameSelector;

            public static Func<LiveSourceInfo, bool> IncompatibleVersionPredicate;

            public static Func<LiveSourceInfo, string> SourceHostNameSelectorAlt;

            /// <summary>
            /// Filled lazily by AverageTimeSpan and left null until its first call.
            /// </summary>
            public static Func<TimeSpan, long> TicksSelector;

            public static Func<TimeSpan[], TimeSpan> AverageDuration;

            /// <summary>
            /// Filled lazily by MeanTimeSpan and kept apart from TicksSelector.
            /// </summary>
            public static Func<TimeSpan, long> TicksProjection;

            public static Func<TimeSpan[], TimeSpan> MeanDuration;

            public static Func<CharacterHeader, CaptureFrame> FirstFrameSelector;

            public static Func<AnimationTrackItem, bool> ReadyPredicate;

            public static Func<AnimationTrackItem, bool> ActivePredicate;

            public static Func<Bone3D, string> BoneNameSelector;

            public static Func<BoneNode, string> OriginalBoneNameSelector;

            public static Func<Bone3D, int> BoneDepthSelector;

            public static Func<BoneNode, int> BoneIndexSelector;

            public static Func<Bone3D, Vector3> BoneOffsetSelector;

            public static Func<BoneNode, Vector3> OriginalBoneOffsetSelector;

            public static Func<CharacterMocap, Character3D> CharacterSelector;

            public static Func<ItemMatcher, bool> SecondaryValidityPredicate;

            public static Func<ReadyItem, bool> BoxCheckPredicate;
        }

        /// <summary>
        /// Carries one flag in an event raised with project data; IsChanged is a public field that
        /// handlers can set or read.
        /// </summary>
        private sealed class ProjectEventArgs : EventArgs
        {
            public bool IsChanged;
        }

        /// <summary>
        /// Marks a time window from Start to End together with the AlignmentState it belongs to.
        /// All three members are plain public fields.
        /// </summary>
        private sealed class FrameCursor
        {
            public TimeSpan Start;

            public TimeSpan End;

            public AlignmentState Session;
        }

        /// <summary>
        /// Declares the callbacks a caller supplies: building a command for a project, testing
        /// names, toggling a busy state and reporting failures.
        /// </summary>
        public interface CharacterReference
        {
            MocapContext.ProjectCommand CreateCommand(MocapProject project);

            /// <summary>
            /// Takes a plain name string and returns only a yes or no; the interface gives
            /// CanHandle and CanOpen no shared rule.
            /// </summary>
            bool CanHandle(string name);

            bool CanOpen(string name);

            void SetBusy(bool busy);

            void ReportError(Exception error);
        }
    }
}
