/*
 * Nested helper classes for the motion capture session. Most of them hold values set by the caller
 * in public fields, usually including an Owner link back to the session, and expose one method
 * whose signature fits a delegate or event handler. These methods cover frame lookup and blending,
 * affinity scoring, starting a live broadcast, projecting poses, applying joint limits, filtering
 * hosts, listing tracking algorithms, handling calibration events and loading clips on the
 * dispatcher. DelegateCache collects static delegate fields and a shared Instance whose small
 * projection and predicate methods do not use instance state.
 */
using App.Views;
using brideRo;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Persistence;
using evveTix.SharpDXIntegration;
using cymeRo.Communication.Realtime;
using cymeRo.Communication.Realtime.MainOperations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
	private sealed partial class FrameCopyContext
	{
		/// <summary>
		/// Looks up the timestamp at firstIndex - StartIndex + IndexOffset. For example, firstIndex
		/// 10, StartIndex 4 and IndexOffset 1 read timestamps[7].
		/// </summary>
		internal TimeSpan GetFrameTime(TimeSpan time)
		{
			return Timing.timestamps[Timing.firstIndex - StartIndex + IndexOffset];
		}
	}

	/// <summary>
	/// Holds a square table of pairwise affinities together with a reference value. ComputeScore
	/// passes the chosen indices and the table to SumPairwiseAffinity.
	/// </summary>
	private sealed class AffinityMatrix
	{
		public float[,] Affinities;

		public float MatchValue;

		internal float ComputeScore(int[] indices)
		{
			return SumPairwiseAffinity(indices, Affinities);
		}

		/// <summary>
		/// Keeps an entry only when its score is exactly equal to MatchValue, compared as floats.
		/// </summary>
		internal bool IsAboveThreshold(KeyValuePair<int[], float> entry)
		{
			return entry.Value == MatchValue;
		}
	}

	/// <summary>
	/// After TryStartBroadcast returns, the caller reads Failed and ErrorMessage as the outcome.
	/// DispatcherAction is the work that InvokeOnDispatcher runs on the UI dispatcher.
	/// </summary>
	private sealed class BroadcastStarter
	{
		public MotionCaptureSession Owner;

		public string ErrorMessage;

		public bool Failed;

		public Action DispatcherAction;

		public Func<evveTix.Optics.Camera, TransformTriple> CameraPoseSelector;

		/// <summary>
		/// Startup goes through these stages in order: run every source, hand the collected results
		/// to the depth source, and require Connecting, BroadcastingPreparing and then
		/// BroadcastingPrepared. Next it applies calibration from the camera poses and character
		/// height, and requires Broadcasting. Any false check sets Failed, and &amp;&amp; stops the
		/// later checks from running. Exceptions are caught and their message is stored.
		/// </summary>
		internal void TryStartBroadcast()
		{
			try
			{
				// The level of detail becomes a single flag, true for any value above zero.
				if (Owner.busyGate.RunAllSources(Owner.LevelOfDetail > 0))
				{
					try
					{
						// This inner catch records the error and sets Failed. The !Failed check
						// below then skips the status handshake, without leaving through the outer
						// catch.
						Owner.liveStatusHelper.SetDepthSource(Owner.busyGate.CollectResults());
					}
					catch (Exception ex)
					{
						ErrorMessage = ex.Message;
						Failed = true;
					}
					if (!Failed)
					{
						if (Owner.busyGate.AllAcceptStatus(LiveSourceStatus.Connecting) && Owner.busyGate.AllAcceptStatus(LiveSourceStatus.BroadcastingPreparing) && Owner.busyGate.AllStatusEquals(LiveSourceStatus.BroadcastingPrepared))
						{
							// The selector is created on first use and cached in the field, so
							// later calls reuse the same delegate. It maps each scene camera to a
							// pose.
							TransformTriple[] poses = Owner.Scene.Cameras.Select(CameraPoseSelector ?? (CameraPoseSelector = ToCameraPose)).ToArray();
							if (Owner.busyGate.ApplyCalibration(poses, Owner.Character3D.Height) && Owner.busyGate.AllAcceptStatus(LiveSourceStatus.BroadcastingPrepared) && Owner.busyGate.AllStatusEquals(LiveSourceStatus.Broadcasting))
							{
								// Frames per second is taken from the gate's minimum score across
								// sources.
								Owner.LiveStatus.CameraFramesPerSecond = Owner.busyGate.MinimumScore();
								// The handler is subscribed only after every source has reached
								// Broadcasting. A failed start therefore leaves no subscription.
								Owner.busyGate.AddStatusChanged(new EventHandler(Owner.OnLiveSourceUpdated));
							}
							else
							{
								Failed = true;
							}
						}
						else
						{
							Failed = true;
						}
					}
				}
				else
				{
					Failed = true;
				}
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				Failed = true;
			}
		}

		/// <summary>
		/// Position, direction and up vector are each converted separately through
		/// Owner.ToVector3d.
		/// </summary>
		internal TransformTriple ToCameraPose(evveTix.Optics.Camera camera)
		{
			TransformTriple pose = default(TransformTriple);
			pose.Position = Owner.ToVector3d(camera.Position);
			pose.Direction = Owner.ToVector3d(camera.Direction);
			pose.Up = Owner.ToVector3d(camera.Up);
			return pose;
		}

		internal void InvokeOnDispatcher()
		{
			// Wait blocks the calling thread until DispatcherAction has finished on the
			// dispatcher.
			Owner.Dispatcher.InvokeAsync(DispatcherAction).Wait();
		}
	}

	/// <summary>
	/// Binds a skeleton so that Owner.ProjectPose can be used as a one-argument converter from 3D
	/// to 2D poses.
	/// </summary>
	private sealed class PoseConverter
	{
		public MotionCaptureSession Owner;

		public IDepthSensorInfo Skeleton;

		internal PoseData2 ConvertPose(PoseData3 pose)
		{
			return Owner.ProjectPose(Skeleton, pose);
		}
	}

	private sealed class JointLimitApplier
	{
		public MotionCaptureSession Owner;

		public FrameFlags2 LimitFlags;

		/// <summary>
		/// Each flag independently selects one limb on character 0: IsVisible the left toe,
		/// IsTracked the right toe, IsEnabled the left hand and IsSelected the right hand. All of
		/// them use swing-twist limits, and the hands also take Owner.TrackingOptions.
		/// </summary>
		internal void ApplyLimits(evveTix.CharacterAnimation.Pose3D pose)
		{
			evveTix.CharacterAnimation.Character3D character = Owner.GetCharacter3D(0);
			if (LimitFlags.IsVisible)
			{
				PoseSolverBase.LimitLeftToe(character, JointLimits.JointLimitsType.SWING_TWIST, pose);
			}
			if (LimitFlags.IsTracked)
			{
				PoseSolverBase.LimitRightToe(character, JointLimits.JointLimitsType.SWING_TWIST, pose);
			}
			if (LimitFlags.IsEnabled)
			{
				PoseSolverBase.LimitLeftHand(character, Owner.TrackingOptions, JointLimits.JointLimitsType.SWING_TWIST, pose);
			}
			if (LimitFlags.IsSelected)
			{
				PoseSolverBase.LimitRightHand(character, Owner.TrackingOptions, JointLimits.JointLimitsType.SWING_TWIST, pose);
			}
		}
	}

	private sealed class HostFilter
	{
		public string[] AllowedHosts;

		internal bool IsAllowedHost(LiveSourceInfo source)
		{
			// The host name is matched case-insensitively with invariant culture, so "Cam-A"
			// matches "cam-a". A name that is not in the list returns false.
			return AllowedHosts.Contains(source.HostName, StringComparer.InvariantCultureIgnoreCase);
		}
	}

	private sealed class FrameAlignmentStep
	{
		/// <summary>
		/// Timing samples for one alignment step, with its start time and span, which
		/// FrameBlendContext reads.
		/// </summary>
		public FrameTiming Samples;

		public TimeSpan Start;

		public TimeSpan Span;
	}

	private sealed class FrameBlendContext
	{
		public double Fraction;

		public FrameAlignmentStep Step;

		/// <summary>
		/// Blends the frame just before lastFrameIndex + frameCount with the frame at that index.
		/// With lastFrameIndex 5 and frameCount 3, frames 7 and 8 are blended using Fraction as a
		/// float. Both indices must lie inside header.Frames.
		/// </summary>
		internal PoseStore InterpolateFrame(CharacterHeader header)
		{
			PoseStore previous = header.Frames[Step.Samples.lastFrameIndex + Step.Samples.frameCount - 1];
			PoseStore next = header.Frames[Step.Samples.lastFrameIndex + Step.Samples.frameCount];
			return InterpolatePoses(previous, next, (float)Fraction);
		}

		internal TimeSpan InterpolateTime(TimeSpan time)
		{
			// Fraction scales the span between the two frames. With Start = 100 ticks, Span = 40
			// ticks and Fraction 0.5, the result is 120 ticks.
			return new TimeSpan(Step.Start.Ticks + (long)(Fraction * Step.Span.Ticks));
		}
	}

	/// <summary>
	/// Hand-written iterator that lists tracking algorithms. Fast is listed only when Gaussian
	/// tracking is available, and FastWithAutoRecover only after Fast and when NvAR can be applied.
	/// Standard is always listed, followed by StandardWithAutoRecover when NvAR can be applied.
	/// With both true the order is Fast, FastWithAutoRecover, Standard, StandardWithAutoRecover;
	/// with both false only Standard is listed.
	/// </summary>
	private sealed class AlgorithmEnumerator : IEnumerable<TrackingAlgorithm>, IEnumerator<TrackingAlgorithm>
	{
		/// <summary>
		/// State values: -2 means created or disposed and not yet enumerating, 0 means start, 1 to
		/// 4 are resume points and -1 means finished.
		/// </summary>
		private int currentState;

		private TrackingAlgorithm currentAlgorithm;

		private int creatorThreadId;

		public MotionCaptureSession Owner;

		public AlgorithmEnumerator(int state)
		{
			currentState = state;
			// The creating thread is remembered so that GetEnumerator hands this same object out
			// only on that thread.
			creatorThreadId = Environment.CurrentManagedThreadId;
		}

		void IDisposable.Dispose()
		{
			currentState = -2;
		}

		bool IEnumerator.MoveNext()
		{
			// Each case sets -1 before it reads Owner, so an exception thrown by a property leaves
			// the enumerator finished.
			switch (currentState)
			{
			case 0:
				currentState = -1;
				if (Owner.IsGaussianTrackingAvailable)
				{
					currentAlgorithm = TrackingAlgorithm.Fast;
					currentState = 1;
					return true;
				}
				break;
			case 1:
				currentState = -1;
				if (Owner.CanApplyNvAR)
				{
					currentAlgorithm = TrackingAlgorithm.FastWithAutoRecover;
					currentState = 2;
					return true;
				}
				break;
			case 2:
				currentState = -1;
				break;
			case 3:
				currentState = -1;
				if (Owner.CanApplyNvAR)
				{
					currentAlgorithm = TrackingAlgorithm.StandardWithAutoRecover;
					currentState = 4;
					return true;
				}
				return false;
			case 4:
				currentState = -1;
				return false;
			default:
				return false;
			}
			// States 0, 1 and 2 reach this point by break, so Standard is yielded exactly once,
			// and enumeration continues at state 3.
			currentAlgorithm = TrackingAlgorithm.Standard;
			currentState = 3;
			return true;
		}

		TrackingAlgorithm IEnumerator<TrackingAlgorithm>.Current => currentAlgorithm;

		void IEnumerator.Reset()
		{
			// Reset is not supported. Call GetEnumerator again to enumerate a second time.
			throw new NotSupportedException();
		}

		object IEnumerator.Current => currentAlgorithm;

		IEnumerator<TrackingAlgorithm> IEnumerable<TrackingAlgorithm>.GetEnumerator()
		{
			// This instance is reused only when it is idle and on its creating thread. Otherwise a
			// fresh enumerator sharing the same Owner is returned, so overlapping enumerations
			// keep separate states.
			if (currentState == -2 && creatorThreadId == Environment.CurrentManagedThreadId)
			{
				currentState = 0;
				return this;
			}
			return new AlgorithmEnumerator(0)
			{
				Owner = Owner
			};
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<TrackingAlgorithm>)this).GetEnumerator();
		}
	}

	/// <summary>
	/// Stores Argument for three event handlers. One starts a DNN pass with mode 1, one starts a
	/// marker pass, and one raises CalibrationCompleted.
	/// </summary>
	private sealed class CalibrationStartState
	{
		public MotionCaptureSession Owner;

		public int Argument;

		internal void SetModeFlagged(object sender, FramesPerSecondEventArgs e)
		{
			Owner.StartDnnPass(1, Argument);
		}

		internal void SetMode(object sender, FramesPerSecondEventArgs e)
		{
			Owner.StartMarkerPass(Argument);
		}

		internal void RaiseStatusChanged(object sender, FramesPerSecondEventArgs e)
		{
			// The event is copied to a local, so the null check and the call use the same handler
			// list. When there are no subscribers, nothing is raised.
			EventHandler<CalibrationEventArgs> handler = Owner.CalibrationCompleted;
			if (handler != null)
			{
				CalibrationEventArgs args = new CalibrationEventArgs();
				// The elapsed time is taken from the incoming event, and Enabled is set to true.
				args.SetElapsed(e.GetElapsed());
				args.SetEnabled(true);
				handler.Invoke(sender, args);
			}
		}
	}

	private sealed class JointConfidenceReader3
	{
		public PoseData3 Pose;

		internal float GetConfidence(int index)
		{
			return Pose.JointConfidences[index];
		}
	}

	private sealed class ClipResourceLoader
	{
		/// <summary>
		/// Loads Resource from ResourcePath with the owner's graphics device.
		/// InvokeLoadOnDispatcher runs LoadAction on the dispatcher and blocks until it finishes.
		/// </summary>
		public AnimationClipBase Resource;

		public string ResourcePath;

		public MotionCaptureSession Owner;

		public Action LoadAction;

		internal void LoadResource()
		{
			Resource.Load(ResourcePath, Owner.GraphicsDevice);
		}

		internal void InvokeLoadOnDispatcher()
		{
			Owner.Dispatcher.InvokeAsync(LoadAction).Wait();
		}
	}

	private sealed class ProcessingContext
	{
		/// <summary>
		/// Joint index and session, shared with JointDistanceTest through its Joint field.
		/// </summary>
		public int Index;

		public MotionCaptureSession Owner;
	}

	private sealed class JointDistanceTest
	{
		public System.Numerics.Vector3 ReferencePoint;

		public ProcessingContext Joint;

		/// <summary>
		/// Returns true only for a non-null pose whose joint position is not NaN, whose confidence
		/// is above 0.5, and whose position lies more than a quarter of the actor height from
		/// ReferencePoint. With a height of 1.8 the limit is 0.45, so a joint 0.5 away counts as
		/// far.
		/// </summary>
		internal bool IsFarFromReference(PoseData3 pose)
		{
			if (!(pose is null) && !NumericsExtensions.IsNaN(pose.JointPositionsM[Joint.Index]) && pose.JointConfidences[Joint.Index] > 0.5f)
			{
				return (ReferencePoint - pose.JointPositionsM[Joint.Index]).Length() > Joint.Owner.ActorProperties.Height * 0.25f;
			}
			return false;
		}
	}

	[Serializable]
	private sealed partial class DelegateCache
	{
		/// <summary>
		/// Static delegate slots. Their target methods, where shown, are instance methods of the
		/// shared Instance below.
		/// </summary>
		public static Func<TrackingMode, KeyValuePair<TrackingMode, string>> TrackingModeToEntry;

		public static Func<KeyValuePair<TrackingMode, string>, bool> IsEntryLabeled;

		public static Func<GpuInfo, bool> IsGpuCompatible;

		public static Func<KeyValuePair<int, PoseStore.BodyPose>, PoseData3> EntryToPose;

		public static Func<PoseData3, bool> IsPose3Valid;

		public static Func<PoseData2, bool> IsPose2Valid;

		public static Func<bool, bool> FlagOne;

		public static Func<bool, bool> FlagTwo;

		public static Func<bool, bool> FlagThree;

		public static Func<bool, bool> FlagFour;

		public static Func<bool, bool> FlagFive;

		public static Func<KeyValuePair<int[], float>, float> EntryScore;

		public static Func<bool, bool> FlagSix;

		public static Func<KeyValuePair<int[], float>, float> EntryValue;

		public static Func<bool, bool> FlagSeven;

		public static Func<PoseData2, bool> IsPose2Present;

		public static Func<bool, bool> FlagEight;

		public static Func<bool, bool> FlagNine;

		public static Func<PoseData3, bool> IsPose3Ready;

		public static Func<System.Numerics.Vector3, float> VectorMagnitude;

		public static Func<System.Numerics.Vector3, float> VectorComponentX;

		public static Func<System.Numerics.Vector3, float> VectorComponentY;

		public static Func<ValueTuple<float, float>, float> TupleFirstValue;

		public static Func<PoseData3, bool> IsPose3Tracked;

		public static Func<PoseData3, bool> IsPose3Usable;

		public static Func<System.Numerics.Vector3, bool> IsVectorValid;

		public static Func<KinematicState, bool> IsJointValid;

		public static Func<evveTix.Optics.Camera, SharpDX.Matrix> CameraToMatrix;

		public static Func<evveTix.Optics.Camera, CameraParameters> CameraToParameters;

		public static Func<GpuInfo, bool> IsGpuAvailable;

		public static Func<GyroSensor, GyroSensorHeader> GyroToHeader;

		public static Func<IDataProbe, bool> IsTakeValid;

		public static Action OnCaptureCompleted;

		public static Func<CharacterHeader, evveTix.CharacterAnimation.TimelineTrack> HeaderToTrack;

		public static Func<PoseStore, bool> IsFrameLoaded;

		public static Action<PoseStore, bool> SetFrameLoaded;

		public static Func<CharacterHeader, evveTix.CharacterAnimation.TimelineTrack> HeaderToSecondaryTrack;

		public static Func<PoseStore, bool> IsFrameReady;

		public static Action<PoseStore, bool> SetFrameReady;

		public static Func<CharacterHeader, evveTix.CharacterAnimation.ActorAppearance> HeaderToAppearance;

		public static Func<bool, bool> FlagTen;

		public static Func<bool, bool> FlagEleven;

		public static Func<bool, bool> FlagTwelve;

		public static Func<bool, bool> FlagThirteen;

		public static Func<evveTix.MotionCapture.Calibration.CalibrationFrame, int, int> FrameToIndex;

		public static Func<int, bool> IsIndexValid;

		public static Func<CameraViewModel, evveTix.Optics.MultiCameraSystemCalibrationStatistics> CameraToStatistics;

		public static Func<evveTix.Optics.Camera, CameraParameters> CameraToDnnParameters;

		public static Func<LiveSourceSelectionViewModel.LiveSourceItem, bool> IsItemSelected;

		public static Func<LiveSourceSelectionViewModel.LiveSourceItem, LiveSourceInfo> ItemToSource;

		public static Func<LiveSourceInfo, string> SourceToName;

		public static Func<LiveSourceInfo, bool> IsSourceAvailable;

		public static Func<LiveSourceInfo, string> LiveSourceToHost;

		public static Func<TimeSpan, long> AverageSelectorCache;

		public static Func<TimeSpan[], TimeSpan> AverageTime;

		public static Func<TimeSpan, long> TicksSelector;

		public static Func<TimeSpan[], TimeSpan> MedianTime;

		public static Func<CharacterHeader, PoseStore> HeaderToSession;

		public static Func<FrameSource, bool> IsSourceActive;

		public static Func<FrameSource, bool> IsCueActive;

		public static Func<evveTix.CharacterAnimation.Bone3D, string> BoneToName;

		public static Func<SkeletonJoint, string> BoneDescriptorToName;

		public static Func<evveTix.CharacterAnimation.Bone3D, int> BoneToIndex;

		public static Func<SkeletonJoint, int> BoneDescriptorToIndex;

		public static Func<evveTix.CharacterAnimation.Bone3D, SharpDX.Vector3> BoneToPosition;

		public static Func<SkeletonJoint, SharpDX.Vector3> BoneDescriptorToPosition;

		public static Func<CharacterPoseController, evveTix.CharacterAnimation.Character3D> ControllerToCharacter;

		public static Func<IDataProbe, bool> IsTakeReady;

		public static Func<IInputDevice, bool> IsClipReady;

		public static Func<TrackingAlgorithm, KeyValuePair<TrackingAlgorithm, string>> AlgorithmToEntry;

		/// <summary>
		/// Created once during type initialization and shared by all callers.
		/// </summary>
		public static readonly DelegateCache Instance = new DelegateCache();

		/// <summary>
		/// Pairs the mode with the text that GetAlgorithmDescription returns for it, for use as a
		/// labeled entry.
		/// </summary>
		internal KeyValuePair<TrackingMode, string> CreateModeEntry(TrackingMode mode)
		{
			return new KeyValuePair<TrackingMode, string>(mode, GetAlgorithmDescription(mode));
		}

		internal bool IsGpuSupported(GpuInfo gpu)
		{
			// True when ClassifyGpu places the GPU in a tier that IsDedicatedTier accepts.
			return GpuSupport.IsDedicatedTier(GpuSupport.ClassifyGpu(gpu));
		}

		/// <summary>
		/// HasPoseData and IsPoseDataPresent are true for a non-null PoseData3. IsPoseDataMissing
		/// and IsPoseDataNull are true for a null PoseData2.
		/// </summary>
		internal bool HasPoseData(PoseData3 pose)
		{
			return pose != null;
		}

		internal bool IsPoseDataMissing(PoseData2 pose)
		{
			return pose == null;
		}

		/// <summary>
		/// The PassFlag methods return their input unchanged. NegateFlag returns the opposite
		/// value.
		/// </summary>
		internal bool PassFlagOne(bool flag)
		{
			return flag;
		}

		internal bool PassFlagTwo(bool flag)
		{
			return flag;
		}

		internal float GetScoreValue(KeyValuePair<int[], float> entry)
		{
			return entry.Value;
		}

		internal bool PassFlagThree(bool flag)
		{
			return flag;
		}

		internal float GetEntryValue(KeyValuePair<int[], float> entry)
		{
			return entry.Value;
		}

		internal bool IsPoseDataNull(PoseData2 pose)
		{
			return pose == null;
		}

		internal bool PassFlagFour(bool flag)
		{
			return flag;
		}

		internal bool NegateFlag(bool flag)
		{
			return !flag;
		}

		internal bool IsPoseDataPresent(PoseData3 pose)
		{
			return pose != null;
		}

		/// <summary>
		/// GetVectorY returns the Y component and GetVectorZ returns the Z component.
		/// </summary>
		internal float GetVectorY(System.Numerics.Vector3 vector)
		{
			return vector.Y;
		}

		internal float GetVectorZ(System.Numerics.Vector3 vector)
		{
			return vector.Z;
		}

		internal float GetTupleFirst(ValueTuple<float, float> tuple)
		{
			return tuple.Item1;
		}

		/// <summary>
		/// Delegates to the source's own IsSpecialized check.
		/// </summary>
		internal bool IsItemReady(FrameSource source)
		{
			return source.IsSpecialized();
		}

		/// <summary>
		/// World to camera: the inverse of the camera's Transform, which turns the stored world poses
		/// back into the view's own space.
		/// </summary>
		internal SharpDX.Matrix GetInverseTransform(evveTix.Optics.Camera camera)
		{
			return SharpDX.Matrix.Invert(camera.Transform);
		}

		/// <summary>
		/// Copies the resolution and narrows the focal length in pixels from double to float.
		/// </summary>
		internal CameraParameters ToCameraParameters(evveTix.Optics.Camera camera)
		{
			return new CameraParameters
			{
				Width = camera.ResolutionWidth,
				Height = camera.ResolutionHeight,
				FocalLength = (float)camera.FocalLengthInPixels
			};
		}

		/// <summary>
		/// Runs a collection, waits for finalizers, then collects again, so objects freed by
		/// finalizers are reclaimed too.
		/// </summary>
		internal void ReleaseMemory()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		internal evveTix.CharacterAnimation.TimelineTrack GetRightHandTrack(CharacterHeader header)
		{
			return header.RHandTrack;
		}

		/// <summary>
		/// Two getter/setter pairs on a frame: GetFrameFlag and SetFrameFlag wrap the tracked
		/// state, and GetFrameState and SetFrameState wrap the locked state.
		/// </summary>
		internal bool GetFrameFlag(PoseStore frame)
		{
			return frame.IsTracked();
		}

		internal void SetFrameFlag(PoseStore frame, bool value)
		{
			frame.SetTracked(value);
		}

		internal bool GetFrameState(PoseStore frame)
		{
			return frame.IsLocked();
		}

		internal void SetFrameState(PoseStore frame, bool value)
		{
			frame.SetLocked(value);
		}

		internal TimeSpan AverageTimeSpan(TimeSpan[] durations)
		{
			// Averages the tick counts as a double and rounds to the nearest tick, with halves
			// going to the even value. For example, 10 and 11 ticks give 10.5, which becomes 10
			// ticks. An empty array makes Average throw.
			return new TimeSpan((long)Math.Round(durations.Average(GetTickCount)));
		}

		internal long GetTickCount(TimeSpan duration)
		{
			return duration.Ticks;
		}

		/// <summary>
		/// A deep clone of the first frame, as FrameTiming.GetLastFrame gives of the last one, so
		/// the frames put in front do not share the original first frame.
		/// </summary>
		internal PoseStore GetFirstFrame(CharacterHeader header)
		{
			return header.Frames[0].DeepClone();
		}

		/// <summary>
		/// The frame's own index when it holds a ground plane, otherwise -1, which IsValidIndex
		/// rejects.
		/// </summary>
		internal int GetGroundPlaneIndex(evveTix.MotionCapture.Calibration.CalibrationFrame frame, int index)
		{
			return frame.IsGroundPlane.Any(v => v) ? index : -1;
		}

		internal bool IsValidIndex(int index)
		{
			return index != -1;
		}

		internal string GetHostName(LiveSourceInfo info)
		{
			return info.HostName;
		}

		internal bool IsVersionCompatible(LiveSourceSelectionViewModel.LiveSourceItem item)
		{
			return item.HasCompatibleVersion;
		}

		internal bool IsApiVersionOutdated(LiveSourceInfo info)
		{
			// True when LiveSourceFactory does not accept the source's API version as current.
			return !LiveSourceFactory.IsCurrentVersion(info.APIVersion);
		}
	}
}
