/*
 * Nested helper classes and async state machines for a motion-capture session: delegate closures
 * that carry captured values into UI-thread work, event handlers and filters, plus two awaitable
 * workflows that discover live capture sources and start them. The source workflow runs in two
 * stages: the by-name machine awaits the owner's GetLiveSourcesAsync, which the loader machine
 * answers by monitoring network adapters for a delay. DeferredTrackingTask chains a frame player,
 * a scene job queue and pose application through callbacks, so its steps run in order as each
 * stage completes. Other helpers build per-project calibration data, window titles and character
 * headers from the owner's current project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using brideRo;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using cymeRo.Communication;
using cymeRo.Communication.Realtime;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
	private sealed class CharacterFrameLoop
	{
		public MotionCaptureSession owner;

		public BodyPart track;

		public int lastRangeLength;

		public Action processAction;

		/// <summary>
		/// Caches the ProcessCharacters delegate in processAction on first use, then queues it on
		/// the owner's dispatcher and blocks the calling thread until it has run.
		/// </summary>
		internal void RunOnUiThread()
		{
			Dispatcher dispatcher = owner.Dispatcher;
			Action action = processAction;
			if (action == null)
			{
				action = (processAction = new Action(ProcessCharacters));
			}
			dispatcher.InvokeAsync(action).Wait();
		}

		/// <summary>
		/// Each outer pass walks the region of interest inclusively and adjusts the stored track
		/// from the mocap hint on every frame; for BeginFrame 10 and EndFrame 19 that is ten calls,
		/// and lastRangeLength becomes 10.
		/// </summary>
		internal void ProcessCharacters()
		{
			for (int i = 0; i < owner.CharacterCount; i++)
			{
				int beginFrame = owner.Project.RegionOfInterest.BeginFrame;
				int endFrame = owner.Project.RegionOfInterest.EndFrame;
				for (int j = beginFrame; j <= endFrame; j++)
				{
					TrackingJob.AdjustBasedOnMocapHint(owner, track, j);
				}
				lastRangeLength = endFrame - beginFrame + 1;
			}
		}
	}

	private sealed class NameReader
	{
		public string loadedName;

		/// <summary>
		/// The out argument always assigns loadedName, so it is overwritten even when the title
		/// lookup fails.
		/// </summary>
		internal bool TryReadName(ITitledSource source)
		{
			return source.TryGetTitle(out loadedName);
		}
	}

	private sealed class SkeletonResolver
	{
		public ExportOptions options;

		public CharacterHeaderFactory headerFactory;

		/// <summary>
		/// A found version is written straight into headerFactory.version through the out
		/// parameter, so headerFactory must be set before this is called.
		/// </summary>
		internal bool TryResolve(IDataProbe probe)
		{
			return probe.TryFindEntry(options, out headerFactory.version);
		}
	}

	private sealed class ClipFrameFilter
	{
		public int minFrame;

		/// <summary>
		/// True only when the clip's inclusive range contains minFrame: a clip spanning 5 to 12
		/// passes for minFrame 8 and fails for minFrame 13.
		/// </summary>
		internal bool OverlapsFrom(TimelineClip clip)
		{
			if (clip.BeginFrame <= minFrame)
			{
				return clip.EndFrame >= minFrame;
			}
			return false;
		}
	}

	private sealed class EventForwarder
	{
		public MotionCaptureSession owner;

		public bool flag;

		/// <summary>
		/// Forwards the event to CompleteCalibration along with the flag captured when this
		/// forwarder was built.
		/// </summary>
		internal void OnEvent(object sender, EventArgs e)
		{
			owner.CompleteCalibration(sender, e, flag);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct LiveSourceLoader : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder<LiveSourceInfo[]> builder;

		public MotionCaptureSession owner;

		public TimeSpan delay;

		public bool onlyActive;

		private LiveSourceSelectionViewModel sourceList;

		private TaskAwaiter awaiter;

		/// <summary>
		/// State 0 means resuming after the delay; any other value is the first entry. It starts
		/// adapter monitoring, waits out the delay so sources can be discovered, then returns each
		/// listed source's Info, keeping only version-compatible entries when onlyActive is set.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int num = state;
			MotionCaptureSession mainWindow = owner;
			LiveSourceInfo[] result;
			try
			{
				TaskAwaiter taskAwaiter;
				if (num != 0)
				{
					LiveSourceSelectionViewModel viewModel;
					sourceList = (viewModel = new LiveSourceSelectionViewModel(mainWindow.busyGate, mainWindow));
					// A failure to start monitoring surfaces as an ApplicationException on the
					// returned task, not as a thrown call.
					if (!viewModel.StartMonitoring(NetworkAdapterInfo.All))
					{
						throw new ApplicationException(ResourceStrings4.GetString(-194629108));
					}
					taskAwaiter = Task.Delay(delay).GetAwaiter();
					if (!taskAwaiter.IsCompleted)
					{
						num = (state = 0);
						awaiter = taskAwaiter;
						builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
				}
				else
				{
					taskAwaiter = awaiter;
					awaiter = default(TaskAwaiter);
					num = (state = -1);
				}
				taskAwaiter.GetResult();
				IEnumerable<LiveSourceSelectionViewModel.LiveSourceItem> source = sourceList.LiveSourceList.AsEnumerable();
				if (onlyActive)
				{
					source = from x in source
						where DelegateCache.Instance.IsVersionCompatible(x)
						select x;
				}
				result = (from x in source
					select x.Info into x
					select x).ToArray();
			}
			catch (Exception exception)
			{
				// State -2 marks the machine finished; sourceList is released on both the error
				// and success paths.
				state = -2;
				sourceList = null;
				builder.SetException(exception);
				return;
			}
			state = -2;
			sourceList = null;
			builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	private sealed class JointConfidenceReader2
	{
		public int jointIndex;

		/// <summary>
		/// A missing pose yields float.MaxValue instead of a real confidence value.
		/// </summary>
		internal float GetJointConfidence(PoseData2 pose)
		{
			if (pose == null)
			{
				return float.MaxValue;
			}
			return pose.JointConfidences[jointIndex];
		}
	}

	private sealed class MessageShower
	{
		public string message;

		public MotionCaptureSession owner;

		internal void ShowMessage()
		{
			MessageDialog.ShowError(owner.ownerWindow, ResourceStrings4.GetString(-194628859), message);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct LiveSourcesByNameAsyncState : IAsyncStateMachine
	{
		public int state;

		public AsyncTaskMethodBuilder<LiveSourceInfo[]> builder;

		public string[] names;

		public MotionCaptureSession owner;

		public TimeSpan timeout;

		private HostFilter selection;

		private TaskAwaiter<LiveSourceInfo[]> awaiter;

		/// <summary>
		/// Awaits every live source without the compatibility filter, then validates the requested
		/// host names before starting anything. A null names array is replaced by an empty one,
		/// which skips all host checks and starts every found source.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			TaskAwaiter<LiveSourceInfo[]> resultAwaiter;
			int num = state;
			MotionCaptureSession mainWindow = owner;
			LiveSourceInfo[] result;
			try
			{
				if (num != 0)
				{
					selection = new HostFilter
					{
						AllowedHosts = names
					};
					if (selection.AllowedHosts == null)
					{
						selection.AllowedHosts = Array.Empty<string>();
					}
					resultAwaiter = mainWindow.GetLiveSourcesAsync(timeout, false).GetAwaiter();
					if (!resultAwaiter.IsCompleted)
					{
						num = (state = 0);
						awaiter = resultAwaiter;
						builder.AwaitUnsafeOnCompleted(ref resultAwaiter, ref this);
						return;
					}
				}
				else
				{
					resultAwaiter = awaiter;
					awaiter = default(TaskAwaiter<LiveSourceInfo[]>);
					num = (state = -1);
				}
				// An empty discovery result fails the whole call before any host checks or starts.
				IEnumerable<LiveSourceInfo> enumerable = resultAwaiter.GetResult().AsEnumerable();
				if (!enumerable.Any())
				{
					throw new ApplicationException(ResourceStrings4.GetString(-194628793));
				}
				if (CollectionHelpers.HasElements(selection.AllowedHosts))
				{
					// Requested hosts with no matching discovered host, compared
					// case-insensitively, are collected; if any remain the error message joins
					// them with a separator string.
					IEnumerable<string> enumerable2 = selection.AllowedHosts.Except(from x in enumerable
						select DelegateCache.Instance.GetHostName(x), StringComparer.InvariantCultureIgnoreCase);
					if (enumerable2.Any())
					{
						throw new ApplicationException(ResourceStrings4.GetString(-194628764) + string.Join(ResourceStrings4.GetString(-194572445), enumerable2));
					}
					// A requested host that is present but reports an outdated API version is also
					// rejected, after the missing-host check.
					IEnumerable<string> enumerable3 = (from x in enumerable
						where DelegateCache.Instance.IsApiVersionOutdated(x)
						select DelegateCache.Instance.GetHostName(x)).Intersect(selection.AllowedHosts, StringComparer.InvariantCultureIgnoreCase);
					if (enumerable3.Any())
					{
						throw new ApplicationException(ResourceStrings4.GetString(-194628706) + string.Join(ResourceStrings4.GetString(-194572445), enumerable3));
					}
					enumerable = enumerable.Where(selection.IsAllowedHost);
				}
				try
				{
					mainWindow.busyGate.StartSources(enumerable);
				}
				catch (ApplicationException)
				{
					throw;
				}
				catch (Exception ex)
				{
					Exception exception = ex.UnwrapOne();
					throw new ApplicationException(ResourceStrings4.GetString(-194628671) + exception.Message);
				}
				// The project is saved only after the sources started without error.
				mainWindow.SaveProjectFile(true);
				result = enumerable.ToArray();
			}
			catch (Exception exception2)
			{
				state = -2;
				selection = null;
				builder.SetException(exception2);
				return;
			}
			state = -2;
			selection = null;
			builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			builder.SetStateMachine(stateMachine);
		}
	}

	private sealed class DeferredTrackingTask
	{
		private readonly MotionCaptureSession owner;

		private readonly FramePlayer player;

		private readonly int originalPasses;

		private SceneJobQueue jobQueue;

		/// <summary>
		/// Keeps the larger of the current filter pass count and the scene classification so it can
		/// be restored later. The same handler is attached to both the ticked and completed events.
		/// </summary>
		public DeferredTrackingTask(MotionCaptureSession session, bool avatarMode)
		{
			owner = session;
			originalPasses = Math.Max(session.TrajectoryFilterPasses, PoseSmoother.ClassifyScene(session));
			player = new FramePlayer(session, avatarMode, ResourceStrings4.GetString(-194629046), new Action<FramePlayer>(OnCaptureReady), true);
			player.AddTicked(new EventHandler<FramesPerSecondEventArgs>(OnTrackerCompleted));
			player.AddCompleted(new EventHandler<FramesPerSecondEventArgs>(OnTrackerCompleted));
		}

		/// <summary>
		/// Starts the chain: the player's ready callback runs OnCaptureReady, the job queue's
		/// completion runs OnPreviewClosed, which executes the player, whose first tick or
		/// completion runs OnTrackerCompleted.
		/// </summary>
		public void ApplyTracker()
		{
			owner.BeginJob(player);
		}

		/// <summary>
		/// Detaches itself from both events first, so whichever fires first is handled once; then
		/// redraws, restores the filter pass count and raises PassCompleted.
		/// </summary>
		private void OnTrackerCompleted(object sender, FramesPerSecondEventArgs e)
		{
			player.RemoveTicked(new EventHandler<FramesPerSecondEventArgs>(OnTrackerCompleted));
			player.RemoveCompleted(new EventHandler<FramesPerSecondEventArgs>(OnTrackerCompleted));
			owner.Scene.DrawAndPresent();
			owner.TrajectoryFilterPasses = originalPasses;
			owner.PassCompleted?.Invoke(sender, e);
		}

		/// <summary>
		/// Seeds the current mocap frame from freshly detected poses before the preview job queue
		/// is built, registered with the owner and started.
		/// </summary>
		private void OnCaptureReady(FramePlayer sender)
		{
			owner.DetectPoses(owner.CurrentFrame, PoseRefreshMode.Default);
			Pose3D pose = owner.CurrentMocapFrame?.GetFilteredPose3D();
			ApplyMocapPose(pose);
			CreatePreview();
			owner.SetJobQueue(jobQueue);
			jobQueue.Start();
		}

		private void CreatePreview()
		{
			jobQueue = new SceneJobQueue(owner, owner.SelectedCharacterIndex, owner.Dispatcher);
			jobQueue.AddCompleted(new EventHandler(OnPreviewClosed));
			// Enqueues each depth source that PoseSmoother enumerates for the owner.
			PoseSmoother.EnumerateDepthSources(owner).ToList().ForEach(jobQueue.Enqueue);
		}

		private void OnPreviewClosed(object sender, EventArgs e)
		{
			if (jobQueue != null)
			{
				jobQueue.RemoveCompleted(new EventHandler(OnPreviewClosed));
			}
			// Reads the last pose from the queue before it is unregistered and dropped; a null
			// queue or null last pose gives a null pose, which ApplyMocapPose ignores.
			Pose3D pose = jobQueue?.GetLastPose()?.KeyPose1;
			owner.SetJobQueue(null);
			jobQueue = null;
			ApplyMocapPose(pose);
			owner.ApplyDnnTrackingToFrame(owner.CurrentFrame);
			player.Execute();
		}

		/// <summary>
		/// Does nothing for a null pose. Otherwise both key poses get separate clones so later
		/// edits to one do not alter the other, the third key pose is cleared and bone matrices are
		/// recomputed from the pose.
		/// </summary>
		private void ApplyMocapPose(Pose3D pose)
		{
			if (!(pose == null))
			{
				owner.CurrentMocapFrame.KeyPose1 = pose.Clone();
				owner.CurrentMocapFrame.KeyPose2 = pose.Clone();
				owner.CurrentMocapFrame.KeyPose3 = null;
				owner.CurrentMocapFrame.BoneMatrices = owner.Character3D.ToAbsolutePose(pose);
				owner.UpdateCurrentFramePoses();
			}
		}
	}

	private sealed class MessageDialogShower
	{
		public string message;

		public MotionCaptureSession owner;

		internal void ShowMessageDialog()
		{
			MessageDialog.ShowError(owner.ownerWindow, ResourceStrings4.GetString(-194628859), message);
		}
	}

	public sealed class BoardCalibrator
	{
		private MotionProject activeProject;

		private TransformMatrix[] cameraViews;

		private bool[] cameraEnabled;

		private CameraPairMetrics cameraSet;

		public MotionProject Project
		{
			get
			{
				return activeProject;
			}
			private set
			{
				activeProject = value;
			}
		}

		public TransformMatrix[] GetCameraViews()
		{
			return cameraViews;
		}

		private void SetCameraViews(TransformMatrix[] value)
		{
			cameraViews = value;
		}

		public bool[] GetCameraEnabled()
		{
			return cameraEnabled;
		}

		private void SetCameraEnabled(bool[] value)
		{
			cameraEnabled = value;
		}

		public CameraPairMetrics GetCameraSet()
		{
			return cameraSet;
		}

		private void SetCameraSet(CameraPairMetrics value)
		{
			cameraSet = value;
		}

		/// <summary>
		/// Builds one 4x3 matrix per camera from the transposed view-projection product. The
		/// enabled flags start all false, one per camera count reported by the project.
		/// </summary>
		public static BoardCalibrator Create(MotionProject project)
		{
			BoardCalibrator obj = new BoardCalibrator
			{
				Project = project
			};
			List<Camera> cameraList = project.GetCameras();
			obj.SetCameraViews((from x in cameraList
				select MatrixConverter.ToMatrix4x3(SharpDX.Matrix.Transpose(x.View * x.Projection))).ToArray());
			obj.SetCameraEnabled(new bool[project.GetCameraCount()]);
			obj.SetCameraSet(new CameraPairMetrics(project.GetCameras().ToArray()));
			return obj;
		}
	}

	private sealed class WindowPropertyWatcher
	{
		public bool isMatched;

		public Window window;

		public MotionCaptureSession owner;

		/// <summary>
		/// isMatched becomes true only when the dialog result is Confirmed.
		/// </summary>
		internal void Evaluate()
		{
			isMatched = InvocationBridge.CreateDialog(window, new Action<string, string>(owner.ShowNamedMessage)) == InvocationBridge.DialogOutcome.Confirmed;
		}

		/// <summary>
		/// Only a change to one specific property name refreshes the biomechanics tab visibility;
		/// all other changes are ignored.
		/// </summary>
		internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == ResourceStrings4.GetString(-194521244))
			{
				owner.UpdateBiomechTabVisibility();
			}
		}
	}

	private sealed class ActivationRelay
	{
		public Action<bool> callback;

		/// <summary>
		/// Both handlers ignore their event data and report only which event fired: true here,
		/// false for deactivation.
		/// </summary>
		internal void OnActivated(object sender, FramesPerSecondEventArgs e)
		{
			callback(true);
		}

		internal void OnDeactivated(object sender, FramesPerSecondEventArgs e)
		{
			callback(false);
		}
	}

	private sealed class TitleUpdater
	{
		public MotionCaptureSession owner;

		public string suffix;

		public string updateGuid;

		/// <summary>
		/// The title is built as the project file name (or the video file name when that is empty),
		/// plus an unsaved marker, then a separator, then the calibration path with the suffix
		/// wrapped after it when the suffix is non-empty. The window title is assigned only when it
		/// differs, and the suffix and update id are stored on the owner.
		/// </summary>
		internal void RefreshTitle()
		{
			owner.logPath = suffix;
			string text = owner.calibrationPath;
			if (!string.IsNullOrEmpty(suffix))
			{
				text = text + ResourceStrings4.GetString(-194628812) + suffix + ResourceStrings4.GetString(-194556714);
			}
			string text2 = string.Empty;
			if (owner.Project != null)
			{
				text2 = owner.Project.ProjectFileName;
				if (string.IsNullOrEmpty(text2))
				{
					text2 = owner.Project.VideoFileName;
				}
				if (owner.ProjectHasUnsavedChanges)
				{
					text2 += ResourceStrings4.GetString(-194574538);
				}
			}
			if (!string.IsNullOrEmpty(text2))
			{
				text = text2 + ResourceStrings4.GetString(-194628787) + text;
			}
			if (owner.ownerWindow.Title != text)
			{
				owner.ownerWindow.Title = text;
			}
			owner.AppUpdateGuid = updateGuid;
		}
	}

	private sealed class CharacterHeaderFactory
	{
		public SemanticVersion version;

		public MotionCaptureSession owner;

		/// <summary>
		/// Each hand gets its own track instance sized to the project's duration and per-frame
		/// time.
		/// </summary>
		internal CharacterHeader CreateHeader(ActorAppearance appearance)
		{
			return new CharacterHeader
			{
				Appearance = appearance,
				RHandTrack = new TimelineTrack
				{
					Duration = owner.Project.Duration,
					TimePerFrame = owner.Project.GetTimePerFrame()
				},
				LHandTrack = new TimelineTrack
				{
					Duration = owner.Project.Duration,
					TimePerFrame = owner.Project.GetTimePerFrame()
				}
			};
		}
	}

	private sealed partial class FrameCopyContext
	{
		public int StartIndex;

		public int IndexOffset;

		public FrameTiming Timing;

		public Func<TimeSpan, TimeSpan> MapTime;
	}
}
