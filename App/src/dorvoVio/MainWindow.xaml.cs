/*
 * Main window of a WPF motion-capture editor: it turns toolbar, menu, slider and keyboard input
 * into calls on one shared MocapContext, then asks the embedded animation editor to redraw.
 * Startup runs in stages. The constructor wires name scopes, key handling and bone-selection
 * watchers. Loaded builds the context from the editor's scene and subscribes to its events.
 * AfterLoad, queued on the dispatcher, initializes the context and then queues startup file
 * opening and the new-version check. File commands follow one pattern: a dialog whose folder is
 * read from and written to the registry, then a Perform… method that shows failures in a message
 * box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using cytaRia;
using evveTix;
using evveTix.AnimationEditor;
using evveTix.CharacterAnimation;
using evveTix.Controls;
using evveTix.MotionCapture;
using evveTix.Video;
using evveTix.XnaIntegration;
using zensaNix;
using Microsoft.Win32;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using dorvoVio.MruList;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using evveTix.SceneGraph;

namespace dorvoVio
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Path set on the window before it loads. OpenFileOnStartup reads it once, after the
		/// context is initialized, and picks project, video or animation opening from the name
		/// alone. Null or empty means nothing is opened.
		/// </summary>
		internal string FileNameArg { get; set; }

		/// <summary>
		/// Registry value name for the highest application version already run for this user.
		/// CheckIsFirstRunOfNewVersion compares against it and raises it.
		/// </summary>
		private const string REGISTRY_VALUE_NAME_FOR_LATEST_VERSION = "Latest Version";
		/// <summary>
		/// Registry value name for the folder of the last file a dialog confirmed. Every file
		/// dialog here starts in that folder and writes back to it.
		/// </summary>
		private const string REGISTRY_VALUE_NAME_FOR_FILE_DIALOG_INITIAL_DIRECTORY = "File Dialog Initial Directory";

		/// <summary>
		/// Recent-project list kept under the given name. A successful open moves the path to the
		/// front, and picking an entry whose file is gone removes it.
		/// </summary>
		private readonly MruListHelper<MruListEntry> projectMruList = new MruListHelper<MruListEntry>("Project MRU List", 10);
		/// <summary>
		/// Recent target-character list. Each entry also stores the motion-transfer profile as
		/// text, so reopening a character from the list restores its bone mapping.
		/// </summary>
		private readonly MruListHelper<TargetCharacterMruListEntry> targetCharacterMruList = new MruListHelper<TargetCharacterMruListEntry>("Target Character MRU List", 10);

		/// <summary>
		/// Created in MainWindow_Loaded only when the editor has a scene. Most handlers dereference
		/// it directly, so they assume load has completed. The CanExecute handlers,
		/// FieldOfView_Changed and SideBySideClick check it for null first.
		/// </summary>
		private MocapContext context;
		/// <summary>
		/// Owned by this window. It receives the context's ProgressChanged events and wraps project
		/// opening and saving through DoWork.
		/// </summary>
		private ProgressDialog progressDialog;
		/// <summary>
		/// Its denial callback reads the live context, so it stays correct as playback starts and
		/// stops. It is disposed and cleared when the window closes.
		/// </summary>
		private PowerManagement powerManagement;

		/// <summary>
		/// Play state and play region captured at slider DragStarted and consumed at DragCompleted
		/// to decide whether and how to resume playback.
		/// </summary>
		private bool wasInPlayBeforeSliderDragStarted;
		private TimelineClip regionOfPlayingBeforeSliderDragStart;

		/// <summary>
		/// InitializeComponent must run first because the three following calls use controls and
		/// menus that it creates from XAML.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			OverrideNameScopesForContextMenus(openProjectButtonMenu, importTargetCharacterButtonMenu, exportAnimationButtonMenu);
			InitKeyboardShortcuts();
			InitPropertyChangedHandlers();
		}

		/// <summary>
		/// Context menus sit outside the window's visual tree, so they do not inherit its name
		/// scope. Giving them the window's scope lets names inside them, such as the OpenCommand
		/// and ImportTargetCharacterCommand items, resolve against the window.
		/// </summary>
		private void OverrideNameScopesForContextMenus(params ContextMenu[] menus)
		{
			foreach (var menu in menus)
				NameScope.SetNameScope(menu, NameScope.GetNameScope(this));
		}

		/// <summary>
		/// Dependency properties on the profile editor raise no CLR change events.
		/// DependencyPropertyDescriptor.AddValueChanged watches SelectedSourceBoneName and
		/// SelectedTargetBoneName on this one instance, so the 3D bone selection follows the
		/// editor's list selection.
		/// </summary>
		private void InitPropertyChangedHandlers()
		{
			var descriptor = DependencyPropertyDescriptor.FromProperty(MotionTransferProfileEditorControl.SelectedSourceBoneNameProperty, typeof(MotionTransferProfileEditorControl));
			descriptor.AddValueChanged(motionTransferProfileEditor, motionTransferProfileEditor_SelectedSourceBoneNameChanged);
			descriptor = DependencyPropertyDescriptor.FromProperty(MotionTransferProfileEditorControl.SelectedTargetBoneNameProperty, typeof(MotionTransferProfileEditorControl));
			descriptor.AddValueChanged(motionTransferProfileEditor, motionTransferProfileEditor_SelectedTargetBoneNameChanged);
		}

		/// <summary>
		/// Both steps are guarded because Loaded can return early or skip context creation, which
		/// leaves context and powerManagement null. Clearing the field after Dispose keeps a later
		/// call from disposing it twice.
		/// </summary>
		private void MainWindow_Closed(object sender, EventArgs e)
		{
			if (context != null && context.IsPlaying)
				context.Pause();
			if (powerManagement != null)
			{
				powerManagement.Dispose();
				powerManagement = null;
			}
		}

		/// <summary>
		/// Passes this window to context.Init. If Init reports failure, the whole application shuts
		/// down rather than running with an uninitialized context.
		/// </summary>
		private void Initialize()
		{
			bool success = context.Init(this);
			if (!success)
				Application.Current.Shutdown();
		}

		/// <summary>
		/// Optional check of the editor's graphics device, run first in Loaded. If it returns
		/// false, Loaded creates nothing and does not queue AfterLoad.
		/// </summary>
		internal Func<IGraphicsDeviceService, bool> CheckVideoGraphicsDeviceCallback { get; set; }

		/// <summary>
		/// Each subscription below needs the context, so all of them sit inside the scene check.
		/// The single dispatcher queue entry at the end starts the rest of startup.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (CheckVideoGraphicsDeviceCallback != null && !CheckVideoGraphicsDeviceCallback(animationEditor))
				return;

			// The lambda is queried by PowerManagement. While the context plays or tracks, it asks
			// to block both standby and display-off; otherwise it asks for nothing. Before the
			// context exists it also returns None.
			powerManagement = new PowerManagement(this, () => context != null && context.IsPlayingOrTracking ? PowerManagement.Denies.StandBy | PowerManagement.Denies.DisplayOff : PowerManagement.Denies.None);

			progressDialog = new ProgressDialog();
			progressDialog.Owner = this;

			animationEditor.Focus();

			if (animationEditor.Scene != null)
			{
				context = new MocapContext(animationEditor.Scene);

				context.AnimationEditor = animationEditor;

				// Update XNA viewport on media position changes
				context.CurrentTimeInvalidated += player_CurrentTimeInvalidated;

				context.PropertyChanged += context_PropertyChanged;
				context.Scene.Character3DVisualizer.StrobeRange.PropertyChanged += Strobe_PropertyChanged;
				animationEditor.PoseChanged += animationEditor_PoseChanged;

				// XAML bindings in the window resolve against the context from here on.
				this.DataContext = context;

				LightOrbit.Scene = context.Scene;
				
				// Both calls read context.Scene and context.ActorProperties, so they must follow
				// the context's creation.
				ResetCameraToolbar();
				UpdateAppearanceRadioButtons();

				context.ProgressChanged += progressDialog.ShowProgress;
				context.ProjectOpened += context_ProjectOpened;

				TakesControl.ExportTake += TakesControl_ExportTake;
				TakesControl.ExportTake3DMAX += TakesControl_ExportTake3DMAX;
				TakesControl.ExportTakeMotionBuilder += TakesControl_ExportTakeMotionBuilder;
				TakesControl.ExportTakeBlender += TakesControl_ExportTakeBlender;
				TakesControl.ExportTakeIClone += TakesControl_ExportTakeIClone;
				TakesControl.ExportTakeVideo += TakesControl_ExportTakeVideo;

				// Plain assignment replaces any earlier handler instead of adding one.
				motionTransferProfileEditor.ProfileChanged = motionTransferProfileEditor_ProfileChanged;

				// Lets the editor seek by frame index through the context's CurrentFrame setter.
				animationEditor.GoToFrameAction = index => context.CurrentFrame = index;
			}

			// Deferring AfterLoad lets this handler return and the window finish loading before
			// the context is initialized.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(AfterLoad));
		}

		/// <summary>
		/// Each follow-up is queued separately. Items at the same priority run in the order queued,
		/// so context.OnLoaded runs before the startup file opens, and that runs before the version
		/// check.
		/// </summary>
		private void AfterLoad()
		{
			Initialize();

			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(context.OnLoaded));

			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(OpenFileOnStartup));
			Dispatcher.BeginInvoke(new Action(CheckIsFirstRunOfNewVersion));
		}

		private void CheckIsFirstRunOfNewVersion()
		{
			string storedVersion = RegistryHelper.RestoreStringValue(REGISTRY_VALUE_NAME_FOR_LATEST_VERSION, "0.0.0.0");
			Version version;
			try
			{
				version = new Version(storedVersion);
			}
			catch
			{
				version = new Version();
			}

			if (App.Version > version)
			{
				RegistryHelper.StoreValueForCurrentUser(REGISTRY_VALUE_NAME_FOR_LATEST_VERSION, App.Version.ToString());
				ShowReleaseNotes();
			}
		}

		/// <summary>
		/// Reloads the profile into the context and then rewrites the current character's
		/// recent-list entry, so its stored profile text matches the edited mapping.
		/// </summary>
		private void motionTransferProfileEditor_ProfileChanged()
		{
			context.ReloadMotionTransferProfile();
			UpdateTargetCharacterMruList();
			animationEditor.Invalidate();
		}

		/// <summary>
		/// Source bone names select on the source character, Character3D.
		/// </summary>
		private void motionTransferProfileEditor_SelectedSourceBoneNameChanged(object sender, EventArgs args)
		{
			var boneName = motionTransferProfileEditor.SelectedSourceBoneName;
			var character = context.Scene.Character3D;
			UpdateCharacterSelection(character, boneName);
		}

		/// <summary>
		/// Target bone names select on the imported character, TargetCharacter3D, which stays null
		/// until a target is imported.
		/// </summary>
		private void motionTransferProfileEditor_SelectedTargetBoneNameChanged(object sender, EventArgs args)
		{
			var boneName = motionTransferProfileEditor.SelectedTargetBoneName;
			var character = context.Scene.TargetCharacter3D;
			UpdateCharacterSelection(character, boneName);
		}

		/// <summary>
		/// The name is trimmed and then compared exactly and case-sensitively with each bone's
		/// Name, and the Find result becomes the selection. A null name clears the selection. A
		/// null character is ignored.
		/// </summary>
		private void UpdateCharacterSelection(Character3D character, string boneName)
		{
			if (character == null)
				return;

			if (boneName != null)
			{
				boneName = boneName.Trim();
				var bone = character.Bones.Find(b => b.Name == boneName);
				character.Selection = bone;
			}
			else
				character.Selection = null;
		}

		/// <summary>
		/// Each take-export handler expects the clicked TimelineClip as sender and passes it on as
		/// the take. The menu and toolbar variants pass null instead, which exports without a take.
		/// </summary>
		private void TakesControl_ExportTakeVideo(object sender, EventArgs e)
		{
			var take = (TimelineClip)sender;
			ExportVideo(take);
		}

		private void TakesControl_ExportTakeIClone(object sender, EventArgs e)
		{
			var take = (TimelineClip)sender;
			Export_iCLone(take);
		}

		private void TakesControl_ExportTake3DMAX(object sender, EventArgs e)
		{
			var take = (TimelineClip)sender;
			Export_3DMAX_Biped(take);
		}

		private void TakesControl_ExportTakeMotionBuilder(object sender, EventArgs e)
		{
			var take = (TimelineClip)sender;
			Export_MotionBuilder(take);
		}

		private void TakesControl_ExportTakeBlender(object sender, EventArgs e)
		{
			var take = (TimelineClip)sender;
			Export_Blender(take);
		}

		private void TakesControl_ExportTake(object sender, EventArgs e)
		{
			var take = (TimelineClip)sender;
			Export(take);
		}

		/// <summary>
		/// Forwards user edits of the pose in the 3D editor to the context.
		/// </summary>
		private void animationEditor_PoseChanged(object sender, EventArgs e)
		{
			context.OnCurrentPoseEditedByUser();
		}

		/// <summary>
		/// Tests run in a fixed order: project file name, then a video format the player supports,
		/// then a 3D animation extension. Names matching none are ignored without a message. Unlike
		/// drag and drop, an animation file here is opened and played, not imported as a target
		/// character.
		/// </summary>
		private void OpenFileOnStartup()
		{
			if (string.IsNullOrEmpty(FileNameArg))
				return;

			if (Project.IsFileNameOfProject(FileNameArg))
				PerformProjectOpening(FileNameArg);
			else if (VideoPlayer.IsFileSupported(FileNameArg))
				PerformVideoOpening(FileNameArg);
			else if (Is3dAnimationFileFormat(FileNameArg))
				PerformAnimationOpening(FileNameArg);
		}

		/// <summary>
		/// Only a change to the strobe Duration needs a redraw; other strobe properties are
		/// ignored.
		/// </summary>
		private void Strobe_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Duration")
				animationEditor.Invalidate();
		}

		private void context_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			animationEditor.Invalidate();
		}

		private void player_CurrentTimeInvalidated(object sender, EventArgs e)
		{
			animationEditor.Invalidate();
		}

		/// <summary>
		/// Jumps to the region-of-interest start when the frame lies after that start and within
		/// its end; otherwise it jumps to frame 0. Example: region 100–200 at frame 150 goes to
		/// 100; pressing again at 100 goes to 0.
		/// </summary>
		private void OnClickRewind(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
			if (context.Project.RegionOfInterest.BeginFrame < context.FixedCurrentFrame && context.Project.RegionOfInterest.EndFrame >= context.FixedCurrentFrame)
				context.FixedCurrentFrame = context.Project.RegionOfInterest.BeginFrame;
			else
				context.FixedCurrentFrame = 0;
		}

		/// <summary>
		/// Pauses first so playback does not overwrite the stepped frame. Range limits are left to
		/// the context's FixedCurrentFrame.
		/// </summary>
		private void OnClickStepBack(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
			context.FixedCurrentFrame -= 1;
		}

		private void OnClickPlay(object sender, RoutedEventArgs e)
		{
			context.Play();
		}

		private void OnClickPause(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
		}

		private void OnClickStepFwd(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
			context.FixedCurrentFrame += 1;
		}

		/// <summary>
		/// Mirrors rewind: from any frame from the region start up to but not including its end, it
		/// jumps to the region end; otherwise it jumps to FramesCount - 1. Example: region 100–200
		/// at 150 goes to 200, and a second press goes to the last frame.
		/// </summary>
		private void OnClickJumpToEnd(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
			if (context.Project.RegionOfInterest.BeginFrame <= context.FixedCurrentFrame && context.Project.RegionOfInterest.EndFrame > context.FixedCurrentFrame)
				context.FixedCurrentFrame = context.Project.RegionOfInterest.EndFrame;
			else
				context.FixedCurrentFrame = context.FramesCount - 1;
		}

		private void OnTrackForwardCoarse(object sender, RoutedEventArgs e)
		{
			context.StartTracking();
		}

		private void OnTrackBackwardCoarse(object sender, RoutedEventArgs e)
		{
			context.StartTrackingBackward();
		}

		/// <summary>
		/// Fine tracking can throw. The message appears in a box instead of propagating out of the
		/// click handler.
		/// </summary>
		private void OnTrackForwardFine(object sender, RoutedEventArgs e)
		{
			try
			{
				context.StartTrackingFine();
			}
			catch (Exception exc)
			{
				MessageBox.Show(this, exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Rotate_Click(object sender, RoutedEventArgs e)
		{
			animationEditor.RotateTool.IsChecked = true;
		}

		/// <summary>
		/// Acts only when the radio button actually became checked and the editor already exists.
		/// </summary>
		private void Select_Click(object sender, RoutedEventArgs e)
		{
			if (((RadioButton)sender).IsChecked == true && animationEditor != null)
				animationEditor.SelectTool.IsChecked = true;
		}

		private void Move_Click(object sender, RoutedEventArgs e)
		{
			animationEditor.MoveTool.IsChecked = true;
		}

		private void OnLearnAppearance(object sender, RoutedEventArgs e)
		{
			context.LearnAppearance();
		}

		private void OnRefitPose(object sender, RoutedEventArgs e)
		{
			context.RefitPose();
		}

		/// <summary>
		/// Passes true only when the 180-degree option is checked; the 90-degree option or no
		/// selection passes false.
		/// </summary>
		private void CalibrateBasedOn3dPlane(object sender, RoutedEventArgs e)
		{
			context.CalibrateBasedOn3dPlane(DepthSensors180DegreesArrangementRadioButton.IsChecked == true);
		}

		private void OnRefitPoseFine(object sender, RoutedEventArgs e)
		{
			context.RefitPoseFine();
		}

		/// <summary>
		/// A video without accurate frame seeking is treated as unrecoverable. Two message boxes
		/// appear, and the application shuts down with exit code 4.
		/// </summary>
		private void CheckSupportsAccurateSeeking()
		{
			if (!context.SupportsAccurateSeeking)
			{
				MessageBox.Show(this, "Cannot open video: incorrect video frame indexing. Please fix indexing or convert the video to uncompressed AVI.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				MessageBox.Show(this, "Application will shut down now because of unrecoverable error.", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
				Application.Current.Shutdown(4);
			}
		}

		/// <summary>
		/// DefaultExt comes from the first pattern of the player's filter. For example, a filter
		/// "*.avi;*.mp4" splits to "*.avi", and trimming '*' leaves ".avi".
		/// </summary>
		private void OnNew(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
			var videoFilter = VideoPlayer.GetFileFilter();
			var fileDialog = new OpenFileDialog
			{
				Title = "Choose Video File",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = string.Format("ellaZa Record ({0})|{0}", videoFilter),
				DefaultExt = videoFilter.Split(';')[0].Trim('*'),
				CheckFileExists = true
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;

			// Focus returns to the editor after the dialog, so single-key shortcuts are not
			// blocked by a focused text box.
			var ret = fileDialog.ShowDialog(this);
			animationEditor.Focus();
			if (ret == true)
				PerformVideoOpening(fileDialog.FileName);
		}

		/// <summary>
		/// The list is rebuilt on every opening, so it reflects the latest entries. A MenuItem
		/// sender also gets a browse item, preceded by a separator only when recent entries exist.
		/// A ContextMenu sender with no entries gets a disabled placeholder instead.
		/// </summary>
		private void OnOpenProjectOpened(object sender, RoutedEventArgs args)
		{
			var itemCollection = ((ItemsControl)sender).Items;
			itemCollection.Clear();

			projectMruList.FillMenu(itemCollection, OpenMruProject);

			if (sender is MenuItem)
			{
				if (itemCollection.Count > 0)
					itemCollection.Add(new Separator());
				var browseItem = new MenuItem { Header = "Select file...", Command = OpenCommand };
				itemCollection.Add(browseItem);
			}
			else if (sender is ContextMenu && itemCollection.Count == 0)
			{
				var notavailableItem = new MenuItem { Header = "(No recent projects)", IsEnabled = false };
				itemCollection.Add(notavailableItem);
			}
		}

		/// <summary>
		/// A stale entry is reported and then dropped from the list, so it does not appear again.
		/// </summary>
		private void OpenMruProject(MruListEntry entry)
		{
			if (entry.FileExists)
				PerformProjectOpening(entry.FilePath);
			else
			{
				MessageBox.Show(this, "File does not exist: " + entry.FilePath, "Open project", MessageBoxButton.OK, MessageBoxImage.Error);
				projectMruList.RemoveFilePathFromList(entry.FilePath);
			}
		}

		private void OnOpen(object sender, RoutedEventArgs e)
		{
			var projectFilter = Project.GetSupportedProjectFileFilters();
			var fileDialog = new OpenFileDialog
			{
				Title = "Open Existing Project",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = string.Format("Motion Capture Project ({0})|{0}", projectFilter),
				DefaultExt = projectFilter.Split(';')[0].Trim('*'),
				CheckFileExists = true
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;

			var ret = fileDialog.ShowDialog(this);
			animationEditor.Focus();
			if (ret == true)
				PerformProjectOpening(fileDialog.FileName);
		}

		/// <summary>
		/// The context opens the project through the progress dialog. CheckVideoFile lets it
		/// confirm or relocate the video first, and UpdateAppearanceRadioButtons refreshes the
		/// actor controls. The remaining UI refresh happens in context_ProjectOpened.
		/// </summary>
		private void PerformProjectOpening(string path)
		{
			context.PauseAll();

			progressDialog.DoWork("Opening project", () => context.OpenProject(path, CheckVideoFile, UpdateAppearanceRadioButtons));
		}

		/// <summary>
		/// Loops until the project's video path exists. Each miss asks whether to locate the file.
		/// Yes followed by a chosen file stores its full path on the project and checks again. No
		/// or a cancelled dialog shows an error and returns false, which refuses the open. An
		/// existing path returns true at once.
		/// </summary>
		private bool CheckVideoFile(Project project)
		{
			while (!File.Exists(project.VideoFilePath))
			{
				string message = "Video file not found:" + Environment.NewLine + project.VideoFilePath;
				MessageBoxResult result = MessageBox.Show(message + Environment.NewLine + "Do you want to locate it manually?", "Video not found", MessageBoxButton.YesNo, MessageBoxImage.Warning);
				if (result == MessageBoxResult.Yes)
				{
					var openFileDialog = new OpenFileDialog();
					openFileDialog.FileName = Path.GetFileName(project.VideoFilePath);
					openFileDialog.InitialDirectory = Path.GetDirectoryName(project.VideoFilePath);
					openFileDialog.CheckFileExists = true;
					openFileDialog.Filter = string.Format("ellaZa Record ({0})|{0}", VideoPlayer.GetFileFilter());
					openFileDialog.DefaultExt = Path.GetExtension(project.VideoFilePath);
					openFileDialog.FileOk += StoreFileDialogInitialDirectory;
					bool? ret = openFileDialog.ShowDialog();
					if (ret == true)
					{
						project.VideoFilePath = Path.GetFullPath(openFileDialog.FileName);
						continue;
					}
				}
				MessageBox.Show(this, "Cannot open project without video file.", "Open project", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs after every successful project open. It records the path in the recent list and
		/// rebuilds camera buttons and radio groups from the new project before checking that the
		/// video supports accurate seeking.
		/// </summary>
		private void context_ProjectOpened(object sender, EventArgs e)
		{
			UpdateProjectMruList(context.Project.ProjectPath);

			ResetCameraToolbar();
			UpdateAppearanceRadioButtons();
			UpdateCalibrationRadioButtons();

			CheckSupportsAccurateSeeking();

			// If the new project hides the selected tab, the first visible tab is selected
			// instead. If no tab is visible, the selection stays as it was.
			var selectedItem = Tabs.SelectedItem as TabItem;
			if (selectedItem != null && selectedItem.Visibility != Visibility.Visible)
			{
				foreach (TabItem item in Tabs.Items)
				{
					if (item != null && item.Visibility == Visibility.Visible)
					{
						// automatically select the first visible item
						Tabs.SelectedItem = item;
						break;
					}
				}
			}
			animationEditor.Focus();
		}

		/// <summary>
		/// Removing before prepending keeps each path once, at the front. Example: [A, B, C] and
		/// opening B gives [B, A, C].
		/// </summary>
		void UpdateProjectMruList(string filePath)
		{
			var recentProjectEntry = new MruListEntry
			{
				FilePath = filePath
			};
			projectMruList.RemoveFilePathFromList(filePath);
			projectMruList.PrependEntryToList(recentProjectEntry);
		}

		/// <summary>
		/// A FileNotFoundException reports its own FileName, which can differ from the requested
		/// file. Every other failure reports the requested name.
		/// </summary>
		private void PerformVideoOpening(string fileName)
		{
			try
			{
				context.Open(fileName);
			}
			catch (FileNotFoundException exc)
			{
				var message = string.Format("Cannot open file '{0}'.\n{1}", exc.FileName, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch (Exception exc)
			{
				var message = string.Format("Cannot open file '{0}'.\n{1}", fileName, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Playback starts right after opening, and a failure in either step produces the same
		/// error box.
		/// </summary>
		private void PerformAnimationOpening(string path)
		{
			try
			{
				context.OpenAnimation(path);
				context.Play();
			}
			catch (Exception exc)
			{
				var message = string.Format("Cannot open file '{0}'.\n{1}", path, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Hides the toolbar while rebuilding it. It adds one radio button per scene camera,
		/// labelled "Camera N" with N underlined, and stores the zero-based index in DataContext
		/// for CameraButton_Click and HandleCameraShortcut. Example: three cameras give Camera 1–3
		/// with indices 0–2. The first camera is checked and selected.
		/// </summary>
		private void ResetCameraToolbar()
		{
			CameraToolbar.Visibility = Visibility.Collapsed;
			CameraToolbar.Items.Clear();
			for (int i = 0; i < context.Scene.Cameras.Count; ++i)
			{
				var cameraNumberUnderline = new Underline();
				cameraNumberUnderline.Inlines.Add((i + 1).ToString());
				var label = new TextBlock();
				label.Inlines.Add("Camera ");
				label.Inlines.Add(cameraNumberUnderline);

				var btn = new RadioButton { 
					Content = label, 
					DataContext = i,
					IsChecked = i == 0 
				};
				btn.Click += CameraButton_Click;
				CameraToolbar.Items.Add(btn);
			}
			context.SelectCamera(0);
			CameraToolbar.Visibility = Visibility.Visible;

			// The camera navigation tools are rebound to the current scene, which can differ after
			// a project or scene load.
			CameraPan.Scene = context.Scene;
			CameraOrbit.Scene = context.Scene;
			CameraZoom.Scene = context.Scene;
			CameraMove.Scene = context.Scene;

			if (context.Scene.Cameras.Count >= 2) {
				// Multiple cameras. Z-reflection is not supported.
				FootTrackingCheckBox.Visibility = Visibility.Visible;
				ZCorrectButton.Visibility = Visibility.Collapsed;
				ZReflectButton.Visibility = Visibility.Collapsed;
			} else {
				if (context.Scene.IsDepthVideo)
				{
					// Depth based tracking supports foot detection
					FootTrackingCheckBox.Visibility = Visibility.Visible;
				}
				else
				{
					FootTrackingCheckBox.Visibility = Visibility.Collapsed;
				}

				if (context.VideoTexture != null && !context.Scene.IsDepthVideo)
				{
					// Video only. Supports z-reflection.
					ZCorrectButton.Visibility = Visibility.Visible;
					ZReflectButton.Visibility = Visibility.Visible;
				}
				else
				{
					ZCorrectButton.Visibility = Visibility.Collapsed;
					ZReflectButton.Visibility = Visibility.Collapsed;
				}
			}

			// Auto FOV adjustment is offered only for three or more cameras on a non-depth scene.
			if (context.Scene.Cameras.Count >= 3 && !context.Scene.IsDepthVideo)
			{
				AutoAdjustFOVCheckBox.Visibility = Visibility.Visible;
			}
			else
			{
				AutoAdjustFOVCheckBox.Visibility = Visibility.Collapsed;
			}

			animationEditor.OrbitTool.Reset();
		}

		/// <summary>
		/// Unchecks the first Project.Cameras.Count toolbar buttons, then checks the clicked one
		/// and selects its camera by the index in DataContext. HandleCameraShortcut also calls
		/// this, passing the button as sender.
		/// </summary>
		private void CameraButton_Click(object sender, RoutedEventArgs e)
		{
			if (context.Project.Cameras != null)
			{
				for (int i = 0; i < context.Project.Cameras.Count; i++)
				{
					var btn = (RadioButton)CameraToolbar.Items[i];
					btn.IsChecked = false;
				}
			}

			var cameraButton = (RadioButton)sender;
			cameraButton.IsChecked = true;
			int cameraIndex = (int)cameraButton.DataContext;
			context.SelectCamera(cameraIndex);

			animationEditor.OrbitTool.Reset();
		}

		/// <summary>
		/// The message is built only from the function name passed in.
		/// </summary>
		private void ShowLicenseException(System.ComponentModel.LicenseException e, string function)
		{
			string message = function + " is not available in evaluation version.";
			MessageBox.Show(this, message, "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// A project without a path goes through Save As. Otherwise playback is paused during the
		/// save and resumed only if it was running before.
		/// </summary>
		void OnSave(object sender, RoutedEventArgs e)
		{
			if (context.Project.ProjectPath == null)
			{
				OnSaveAs(sender, e);
			}
			else
			{
				bool wasPlaying = context.IsPlaying;
				context.Pause();

				progressDialog.DoWork("Saving project", context.Save);

				if (wasPlaying)
					context.Play();
			}
		}

		/// <summary>
		/// Playback resumes even when the dialog is cancelled. The filter is built from the
		/// project's default extension; for example, ".x" gives "Motion Capture Project (*.x)|*.x".
		/// </summary>
		void OnSaveAs(object sender, RoutedEventArgs e)
		{
			bool wasPlaying = context.IsPlaying;
			context.Pause();

			string extension = context.Project.GetDefaultExtensionForProjectFile();
			SaveFileDialog fileDialog = new SaveFileDialog()
			{
				Title = "Save Motion Capture Project",
				RestoreDirectory = true,
				AddExtension = true,
				OverwritePrompt = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = String.Format("Motion Capture Project (*{0})|*{0}", extension),
				DefaultExt = extension,
				FileName = context.Project.SuggestProjectName()
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			var ret = fileDialog.ShowDialog(this);

			if (ret == true)
				progressDialog.DoWork("Saving project", () => context.SaveAs(fileDialog.FileName));

			if (wasPlaying)
				context.Play();
		}

		/// <summary>
		/// The first filter entry lists all four formats together. Per-format entries are appended
		/// after it, so the combined filter is the one shown first.
		/// </summary>
		private void OnOpenAnimation(object sender, RoutedEventArgs e)
		{
			context.PauseAll();
			var fileDialog = new OpenFileDialog
			{
				Title = "Open Animation File",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = "Animation Files (*.bvh;*.fbx;*.dae;*.smd)|*.bvh;*.fbx;*.dae;*.smd",
				DefaultExt = ".bvh"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			fileDialog.Filter += "|BioVison BVH (.BVH)|*.bvh";
			fileDialog.Filter += "|FBX (.fbx)|*.fbx";
			fileDialog.Filter += "|COLLADA (.dae)|*.dae";
			fileDialog.Filter += "|HalfLife 2 (Valve Source Engine .SMD)|*.smd";

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
				PerformAnimationOpening(fileDialog.FileName);
		}

		/// <summary>
		/// Rebuilt on each opening: recent characters first, a separator only when there are any,
		/// then the browse item.
		/// </summary>
		private void FillImportTargetCharacterMenu(ItemCollection items)
		{
			items.Clear();
			targetCharacterMruList.FillMenu(items, OnImportMruTargetCharacter);
			if (items.Count > 0)
				items.Add(new Separator());
			var importTargetCharacterMenuItem = new MenuItem { Header = "Select file...", Command = ImportTargetCharacterCommand };
			items.Add(importTargetCharacterMenuItem);
		}

		private void OnImportTargetCharacterOpened(object sender, RoutedEventArgs e)
		{
			var menuItem = (ItemsControl)sender;
			FillImportTargetCharacterMenu(menuItem.Items);
		}

		/// <summary>
		/// Passes the stored profile text, so the character comes back with the mapping it had when
		/// last recorded.
		/// </summary>
		private void OnImportMruTargetCharacter(TargetCharacterMruListEntry entry)
		{
			PerformTargetCharacterImporting(entry.FilePath, entry.MotionProfileData);
		}

		private void OnImportTargetCharacter(object sender, RoutedEventArgs e)
		{
			var fileDialog = new OpenFileDialog
			{
				Title = "Import Target Character",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = "Character Model Files (*.bvh;*.smd;*.dae;*.fbx)|*.bvh;*.smd;*.dae;*.fbx",
				DefaultExt = ".bvh"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			fileDialog.Filter += "|BioVison BVH, Poser, DAZ3D, SecondLife (.BVH)|*.bvh";
			fileDialog.Filter += "|COLLADA (.dae)|*.dae";
			fileDialog.Filter += "|FBX (.fbx)|*.fbx";
			fileDialog.Filter += "|HalfLife 2 (Valve Source Engine .SMD)|*.smd";

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
				PerformTargetCharacterImporting(fileDialog.FileName, null);
		}

		/// <summary>
		/// Imports the character, then applies the profile when text is given, redraws and starts
		/// playback. Any failure removes the path from the recent list, shows an error and returns
		/// before the list is updated. Success records the character with its current profile.
		/// </summary>
		private void PerformTargetCharacterImporting(string fileName, string motionTransferProfileData)
		{
			context.PauseAll();
			try
			{
				context.ImportTargetCharacter(fileName);
				if (!string.IsNullOrEmpty(motionTransferProfileData))
				{
					var reader = new StringReader(motionTransferProfileData);
					context.LoadMotionTransferProfile(reader);
				}
				animationEditor.Invalidate();
				context.Play();
			}
			catch (Exception exc)
			{
				targetCharacterMruList.RemoveFilePathFromList(fileName);
				var message = string.Format("Cannot open file '{0}'.\n{1}", fileName, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			UpdateTargetCharacterMruList();
		}

		/// <summary>
		/// Serializes the context's current motion-transfer profile to a string and stores it with
		/// the character path as the newest recent entry.
		/// </summary>
		private void UpdateTargetCharacterMruList()
		{
			var writer = new StringWriter();
			context.SaveMotionTransferProfile(writer);
			var recentItemEntry = new TargetCharacterMruListEntry
			{
				FilePath = context.TargetCharacterFilePath,
				MotionProfileData = writer.ToString()
			};
			targetCharacterMruList.PrependEntryToList(recentItemEntry);
		}

		/// <summary>
		/// Takes the name from the project file, then from the video file, then falls back to "My
		/// Animation". A take's description is appended after replacing characters that are invalid
		/// in file names with '_'. Example: project "walk.prj" and take "Jump 1/2" give "walk Jump
		/// 1_2".
		/// </summary>
		private string SuggestFileNameForAnimationExport(TimelineClip take)
		{
			string projectName = Path.GetFileNameWithoutExtension(context.Project.ProjectFileName);
			if (string.IsNullOrEmpty(projectName))
				projectName = Path.GetFileNameWithoutExtension(context.Project.VideoFileName);
			if (string.IsNullOrEmpty(projectName))
				projectName = "My Animation";
			if (take != null)
			{
				string takeDecription = take.Description;
				foreach (var c in Path.GetInvalidFileNameChars())
					takeDecription = takeDecription.Replace(c, '_');
				projectName += " " + takeDecription;
			}
			return projectName;
		}

		private string SuggestFileNameExtensionForAnimationExport()
		{
			string ext = this.context.SuggestFileNameExtensionForAnimationExport();
			return ext;
		}

		/// <summary>
		/// Filters alternate between label and pattern, so patterns sit at odd indices. The first
		/// pattern ending in "." plus defaultExt sets the 1-based FilterIndex. Example: defaultExt
		/// "fbx" with "BVH Animation|*.bvh|FBX (.fbx)|*.fbx" matches i = 1, so the index is 2. With
		/// no match, the dialog keeps its default index.
		/// </summary>
		private SaveFileDialog CreateSaveFileDialogForExport(TimelineClip take, string defaultExt, string filter)
		{
			var fileDialog = new SaveFileDialog
			{
				Title = "Export Animation",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = filter,
				DefaultExt = defaultExt,
				FileName = SuggestFileNameForAnimationExport(take) + "." + defaultExt
			};

			fileDialog.FileOk += StoreFileDialogInitialDirectory;

			var items = filter.Split('|');
			for (int i = 0; i * 2 + 1 < items.Length; ++i)
			{
				if (items[i * 2 + 1].EndsWith("." + defaultExt, StringComparison.InvariantCultureIgnoreCase))
				{
					fileDialog.FilterIndex = i + 1;
					break;
				}
			}
			return fileDialog;
		}

		private void OnExport(object sender, RoutedEventArgs e)
		{
			Export(null);
		}

		/// <summary>
		/// Beeps and does nothing without a context or an available actor. Otherwise it offers all
		/// four formats, preselecting the one the context suggests.
		/// </summary>
		private void Export(TimelineClip take)
		{
			if (context == null || !context.ProjectDescriptor.IsActorAvailable)
			{
				Console.Beep();
				return;
			}
			var extension = SuggestFileNameExtensionForAnimationExport();
			var filter = "BVH Animation|*.bvh|FBX (.fbx)|*.fbx|COLLADA (.dae)|*.dae|Valve Source Engine Animation SMD|*.smd";
			var fileDialog = CreateSaveFileDialogForExport(take, extension, filter);

			ExportAnimation(take, fileDialog, context.ExportAnimationCommand);
		}

		/// <summary>
		/// The dialog is not shown here. The command receives a callback that shows it when the
		/// command needs a path and returns the chosen name, or null if cancelled. Errors are
		/// reported with the dialog's FileName, which is still the suggested name if the dialog
		/// never opened.
		/// </summary>
		private void ExportAnimation(TimelineClip take, SaveFileDialog fileDialog, IAnimationExportCommand command)
		{
			try
			{
				command.Do(take, () =>
				{
					var ret = fileDialog.ShowDialog(this);
					if (ret != true)
						return null;
					return fileDialog.FileName;
				});
			}
			catch (Exception exc)
			{
				var message = string.Format("Cannot export '{0}'.\n{1}", fileDialog.FileName, exc.Message);
				MessageBox.Show(this, message, "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void OnExport_3DMAX_Biped(object sender, RoutedEventArgs e)
		{
			Export_3DMAX_Biped(null);
		}

		/// <summary>
		/// The per-tool exports differ only in filter text and the context command they run. Each
		/// defaults to "bvh", and some also offer an FBX entry.
		/// </summary>
		private void Export_3DMAX_Biped(TimelineClip take)
		{
			var fileDialog = CreateSaveFileDialogForExport(take, "bvh", "3D MAX Biped .BVH Animation|*.bvh");

			ExportAnimation(take, fileDialog, context.Export3dMaxBipedCommand);
		}

		private void OnExport_iClone(object sender, RoutedEventArgs e)
		{
			Export_iCLone(null);
		}

		private void Export_iCLone(TimelineClip take)
		{
			var fileDialog = CreateSaveFileDialogForExport(take, "bvh", "iClone .BVH Animation|*.bvh");

			ExportAnimation(take, fileDialog, context.ExportICloneCommand);
		}

		private void OnExport_MotionBuilder(object sender, RoutedEventArgs e)
		{
			Export_MotionBuilder(null);
		}

		private void Export_MotionBuilder(TimelineClip take)
		{
			var fileDialog = CreateSaveFileDialogForExport(take, "bvh", "MotionBuilder .BVH Animation|*.bvh|MotionBuilder FBX Animation (.fbx)|*.fbx");

			ExportAnimation(take, fileDialog, context.ExportMotionBuilderCommand);
		}

		private void OnExport_Endorphin(object sender, RoutedEventArgs e)
		{
			Export_Endorphin(null);
		}

		private void Export_Endorphin(TimelineClip take)
		{
			var fileDialog = CreateSaveFileDialogForExport(take, "bvh", "Endorphin BVH Animation|*.bvh|Endorphin FBX Animation (.fbx)|*.fbx");

			ExportAnimation(take, fileDialog, context.ExportEndorphinCommand);
		}

		private void OnExport_Blender(object sender, RoutedEventArgs e)
		{
			Export_Blender(null);
		}

		private void Export_Blender(TimelineClip take)
		{
			var fileDialog = CreateSaveFileDialogForExport(take, "bvh", "Blender .BVH Animation|*.bvh");

			ExportAnimation(take, fileDialog, context.ExportBlenderCommand);
		}

		private void OnExportVideo(object sender, RoutedEventArgs e)
		{
			ExportVideo(null);
		}

		/// <summary>
		/// The suggested name gets "_export.avi", for example "walk Take 1_export.avi". The
		/// editor's window handle is passed so the context can render the export.
		/// </summary>
		private void ExportVideo(TimelineClip take)
		{
			var fileDialog = new SaveFileDialog
			{
				Title = "Export Video",
				InitialDirectory = GetFileDialogInitialDirectory(),
				RestoreDirectory = true,
				Filter = "AVI files|*.avi",
				DefaultExt = ".avi"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			string exportedFileName = SuggestFileNameForAnimationExport(take);
			fileDialog.FileName = exportedFileName + "_export." + fileDialog.DefaultExt;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
			{
				try
				{
					context.ExportVideo(fileDialog.FileName, animationEditor.Handle, take);
				}
				catch (Exception exc)
				{
					var message = string.Format("Cannot export '{0}'.\n{1}", fileDialog.FileName, exc.Message);
					MessageBox.Show(this, message, "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Falls back to the user's documents folder when the registry holds no value or an empty
		/// one.
		/// </summary>
		private static string GetFileDialogInitialDirectory()
		{
			var registryValue = cytaRia.RegistryHelper.RestoreStringValue(REGISTRY_VALUE_NAME_FOR_FILE_DIALOG_INITIAL_DIRECTORY, null);
			if (string.IsNullOrEmpty(registryValue))
				registryValue = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			return registryValue;
		}

		/// <summary>
		/// FileOk fires only when the user confirms, before the dialog closes, so a cancelled
		/// dialog leaves the stored folder unchanged. Senders that are not file dialogs are
		/// ignored.
		/// </summary>
		private static void StoreFileDialogInitialDirectory(object sender, CancelEventArgs e)
		{
			var fileDialog = sender as Microsoft.Win32.FileDialog;
			if (fileDialog == null)
				return;
			var directory = Path.GetDirectoryName(fileDialog.FileName);
			RegistryHelper.StoreValueForCurrentUser(REGISTRY_VALUE_NAME_FOR_FILE_DIALOG_INITIAL_DIRECTORY, directory);
		}

		private void OnExit(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Each command carries one key gesture. All use Ctrl except help, which is plain F1.
		/// </summary>
		public static readonly RoutedCommand NewCommand = CreateCommand(Key.N, ModifierKeys.Control);
		public static readonly RoutedCommand OpenCommand = CreateCommand(Key.O, ModifierKeys.Control);
		public static readonly RoutedCommand SaveCommand = CreateCommand(Key.S, ModifierKeys.Control);
		public static readonly RoutedCommand ImportTargetCharacterCommand = CreateCommand(Key.T, ModifierKeys.Control);
		public static readonly RoutedCommand OpenAnimationCommand = CreateCommand(Key.I, ModifierKeys.Control);
		public static readonly RoutedCommand ExportAnimationCommand = CreateCommand(Key.E, ModifierKeys.Control);
		public static readonly RoutedCommand HelpCommand = CreateCommand(Key.F1, ModifierKeys.None);

		/// <summary>
		/// Copy, paste and delete pose reuse Ctrl+C, Ctrl+V and Ctrl+D as routed commands.
		/// </summary>
		public static readonly RoutedCommand CopyPoseCommand = CreateCommand(Key.C, ModifierKeys.Control);
		public static readonly RoutedCommand PastePoseCommand = CreateCommand(Key.V, ModifierKeys.Control);
		public static readonly RoutedCommand DeletePoseCommand = CreateCommand(Key.D, ModifierKeys.Control);

		/// <summary>
		/// Enabled only when the project reports it can be saved. Marking the event handled stops
		/// it from routing further.
		/// </summary>
		private void OnSaveCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = context != null && context.Project != null && context.Project.CanSave;
			e.Handled = true;
		}

		/// <summary>
		/// Commands tied to this handler are enabled only when an actor is available in the current
		/// project.
		/// </summary>
		private void OnActorDependentCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = context != null && context.ProjectDescriptor.IsActorAvailable;
			e.Handled = true;
		}

		private void OnCopyPose(object sender, RoutedEventArgs e)
		{
			context.CopyPose();
		}

		private void OnPastePose(object sender, RoutedEventArgs e)
		{
			context.PastePose();
			animationEditor.Invalidate();
		}

		private void OnDeletePose(object sender, RoutedEventArgs e)
		{
			context.DeletePose();
			animationEditor.Invalidate();
		}

		private void ZReflect_Click(object sender, RoutedEventArgs e)
		{
			context.ZReflect();
			animationEditor.Invalidate();
		}

		/// <summary>
		/// Copies the video frame the context returns to the clipboard. CopyBg_Click instead
		/// converts the current camera's background texture from XNA.
		/// </summary>
		private void CopyVideoFrame_Click(object sender, RoutedEventArgs e)
		{
			var bitmap = context.GetCurrentVideoBitmap();
			Clipboard.SetImage(bitmap);
		}

		private void CopyBg_Click(object sender, RoutedEventArgs e)
		{
			BitmapSource img = XnaBitmapConverter.Convert(context.Scene.PrimaryBackground[context.Scene.CurrentCameraIndex]);
			Clipboard.SetImage(img);
		}

		private void ZCorrect_Click(object sender, RoutedEventArgs e)
		{
			animationEditor.ZCorrectTool.IsChecked = true;
		}

		private void IKMove_Click(object sender, RoutedEventArgs e)
		{
			animationEditor.IKMoveTool.IsChecked = true;
		}

		private void HelpAbout_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var aboutDialog = new AboutBox
			{
				Owner = this,
				LicenseName = context.EditionName
			};
			aboutDialog.ShowDialog();
		}

		private void ManageLicenses_Click(object sender, RoutedEventArgs e)
		{
			context.ShowEnterLicenseKeyDialog();
		}

		/// <summary>
		/// A network-deployed (ClickOnce) install shows the update dialog. A manually launched copy
		/// opens the changelog instead.
		/// </summary>
		private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationDeployment.IsNetworkDeployed)
			{
				var dialog = new CheckForUpdateWindow { Owner = this };
				dialog.ShowDialog();
				return;
			}
			// We are launched manually
			CheckForUpdateWindow.NavigateToChangelog();
		}

		private void OnTrackMarker(object sender, RoutedEventArgs e)
		{
			context.StartTrackingMarker();
		}

		/// <summary>
		/// Writes the same camera-and-light XML as scene saving, but passes true where
		/// SaveCameraArray_Click passes false.
		/// </summary>
		private void ExportPointCloud(object sender, RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog
			{
				Title = "Export calibration point cloud",
				InitialDirectory = GetFileDialogInitialDirectory(),
				RestoreDirectory = true,
				Filter = "XML scene with calibration point cloud|*.calibration.xml",
				DefaultExt = ".calibration.xml"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			string exportedFileName = SuggestFileNameForAnimationExport(null);
			fileDialog.FileName = exportedFileName + "." + fileDialog.DefaultExt;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
			{
				try
				{
					context.Project.SaveCamerasAndLightAsXml(fileDialog.FileName, true);
				}
				catch (Exception exc)
				{
					var message = string.Format("Cannot open file '{0}'.\n{1}", fileDialog.FileName, exc.Message);
					MessageBox.Show(this, message, "Cannot export", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void SaveCameraArray_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog
			{
				Title = "Save Scene",
				InitialDirectory = GetFileDialogInitialDirectory(),
				RestoreDirectory = true,
				Filter = "XML scene|*.xml",
				DefaultExt = ".scene.xml"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			string exportedFileName = SuggestFileNameForAnimationExport(null);
			fileDialog.FileName = exportedFileName + "." + fileDialog.DefaultExt;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
			{
				try
				{
					context.Project.SaveCamerasAndLightAsXml(fileDialog.FileName, false);
				}
				catch (Exception exc)
				{
					var message = string.Format("Cannot open file '{0}'.\n{1}", fileDialog.FileName, exc.Message);
					MessageBox.Show(this, message, "Cannot save scene", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void LoadCameraArray_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new OpenFileDialog
			{
				Title = "Load Scene",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = "Mocap Scene XML files|*.xml",
				DefaultExt = ".xml"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
				PerformSceneLoading(fileDialog.FileName);
		}

		/// <summary>
		/// Names ending in ".xml", in any case, use the XML loader; other names use the other
		/// loader. The toolbar is rebuilt afterwards because the camera count can change.
		/// </summary>
		private void PerformSceneLoading(string fileName)
		{
			try
			{
				if (fileName.EndsWith(".xml", true, CultureInfo.InvariantCulture))
					context.LoadCamerasAndLightFromXML(fileName);
				else
					context.LoadCamerasAndLight(fileName);
				ResetCameraToolbar();
			}
			catch (Exception exc)
			{
				var message = string.Format("Cannot open file '{0}'.\n{1}", fileName, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void MarkAsGround_Click(object sender, RoutedEventArgs e)
		{
			context.MarkAsGround();
			animationEditor.Invalidate();
		}

		private void UnmarkGround_Click(object sender, RoutedEventArgs e)
		{
			context.UnmarkGround();
			animationEditor.Invalidate();
		}

		private void ClearAllGroundPoints_Click(object sender, RoutedEventArgs e)
		{
			context.ClearAllGroundPoints();
			animationEditor.Invalidate();
		}

		private void FindAdditionalGroundPoints_Click(object sender, RoutedEventArgs e)
		{
			context.FindAdditionalGroundPoints();
			animationEditor.Invalidate();
		}

		private void AmbientLightIntencity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			animationEditor.Invalidate();
		}

		/// <summary>
		/// Does nothing before the context exists. It copies the default camera's projection into
		/// the scene, redraws and notifies that the camera changed.
		/// </summary>
		private void FieldOfView_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (context != null)
			{
				context.Scene.Projection = context.Scene.DefaultCamera.Projection;
				animationEditor.Invalidate();
				context.Scene.OnCameraChanged();
			}
		}

		private void SaveActor_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog
			{
				Title = "Save Actor",
				InitialDirectory = GetFileDialogInitialDirectory(),
				RestoreDirectory = true,
				Filter = "Mocap Actor files|*.Actor",
				DefaultExt = ".Actor"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			string exportedFileName = SuggestFileNameForAnimationExport(null);
			fileDialog.FileName = exportedFileName + "." + fileDialog.DefaultExt;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
			{
				context.ActorProperties.Save(fileDialog.FileName);
			}
		}

		private void LoadActor_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new OpenFileDialog
			{
				Title = "Load Actor",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = "Mocap Actor files|*.Actor",
				DefaultExt = ".Actor"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
				PerformActorLoading(fileDialog.FileName);
		}

		/// <summary>
		/// The appearance radio buttons are refreshed because the loaded actor can change clothing
		/// and gender.
		/// </summary>
		private void PerformActorLoading(string fileName)
		{
			try
			{
				context.ActorProperties.Load(fileName);
				UpdateAppearanceRadioButtons();
			}
			catch (Exception exc)
			{
				var message = string.Format("Cannot open file '{0}'.\n{1}", fileName, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Mirrors actor properties into the radio buttons. Clothing values without a case leave
		/// the clothing radios unchanged, and any gender other than Female checks Male.
		/// </summary>
		private void UpdateAppearanceRadioButtons()
		{
			switch (context.ActorProperties.ClothingModel)
			{
			case ClothingModel.LongSleeveShirt:
				LongSleeveShirt.IsChecked = true;
				break;
			case ClothingModel.TShirt:
				TShirt.IsChecked = true;
				break;
			case ClothingModel.TShirtOverLongSleeveShirt:
				TShirtOverLongSleeveShirt.IsChecked = true;
				break;
			}
			if (context.ActorProperties.Gender == Gender.Female)
				Female.IsChecked = true;
			else
				Male.IsChecked = true;
		}

		/// <summary>
		/// Arrangements other than 90 and 180 degrees leave both radio buttons unchanged.
		/// </summary>
		private void UpdateCalibrationRadioButtons()
		{
			switch(context.Project.DepthCalibrationArrangement)
			{
				case DepthCalibrationArrangement.Degrees90:
				{
					DepthSensors90DegreesArrangementRadioButton.IsChecked = true;
					break;
				}
				case DepthCalibrationArrangement.Degrees180:
				{
					DepthSensors180DegreesArrangementRadioButton.IsChecked = true;
					break;
				}
			}
		}

		/// <summary>
		/// The help links open through the shell's default handler for the address.
		/// </summary>
		private void Wiki_Click(object sender, RoutedEventArgs e)
		{
			string url = "http://wiki.vendor.example";
			Process.Start(new ProcessStartInfo(url));
		}

		private void HelpCommunity_Click(object sender, RoutedEventArgs e)
		{
			string url = "http://forum.vendor.example";
			Process.Start(new ProcessStartInfo(url));
		}

		private void Help_VideoTutorials_Click(object sender, RoutedEventArgs e)
		{
			string url = "http://www.vendor.example/video_tutorials.php";
			Process.Start(new ProcessStartInfo(url));
		}

		private void Help_ReleaseNotes_Click(object sender, RoutedEventArgs e)
		{
			ShowReleaseNotes();
		}

		/// <summary>
		/// Checked in priority order: T-shirt, then T-shirt over long sleeve. Anything else falls
		/// back to long sleeve.
		/// </summary>
		private void ClothingModel_Checked(object sender, RoutedEventArgs e)
		{
			if (TShirt.IsChecked.Value)
				context.ActorProperties.ClothingModel = ClothingModel.TShirt;
			else if (TShirtOverLongSleeveShirt.IsChecked.Value)
				context.ActorProperties.ClothingModel = ClothingModel.TShirtOverLongSleeveShirt;
			else
				context.ActorProperties.ClothingModel = ClothingModel.LongSleeveShirt;
			animationEditor.Invalidate();
		}

		/// <summary>
		/// The transform returned by the recentering is applied to the orbit tool, so the view
		/// follows the moved coordinate system.
		/// </summary>
		private void RecenterCoordinateSystemOnCharacter_Click(object sender, RoutedEventArgs e)
		{
			var transform = context.RecenterCoordinateSystemOnCharacter();
			animationEditor.OrbitTool.Adjust(transform);
			animationEditor.Invalidate();
		}

		private void IncreaseTrajectoryFiltering_Click(object sender, RoutedEventArgs e)
		{
			context.IncreaseTrajectoryFiltering();
		}

		private void DecreaseTrajectoryFiltering_Click(object sender, RoutedEventArgs e)
		{
			context.DecreaseTrajectoryFiltering();
		}

		private void JitterRemoval_CalculateTrajectories_Click(object sender, RoutedEventArgs e)
		{
			context.JitterRemoval_CalculateTrajectories();
			animationEditor.Invalidate();
		}

		private void JitterRemoval_Start_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				context.JitterRemoval_Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Each click changes the scale by 0.0003, for example 1.0 to 0.9997.
		/// </summary>
		private void ReduceScale_Click(object sender, RoutedEventArgs e)
		{
			context.CameraSystemScale -= 0.0003f;
		}

		private void IncreaseScale_Click(object sender, RoutedEventArgs e)
		{
			context.CameraSystemScale += 0.0003f;
		}

		/// <summary>
		/// Tracking is paused first. Play state and region are captured before pausing, because
		/// Pause changes what IsPlaying reports.
		/// </summary>
		private void slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			context.PauseTracking();
			wasInPlayBeforeSliderDragStarted = context.IsPlaying;
			regionOfPlayingBeforeSliderDragStart = context.RegionOfPlaying;
			context.Pause();
		}

		/// <summary>
		/// Playback resumes only if it was running at drag start. The saved region is kept only
		/// while the landing frame lies within its begin and end. Example: region 100–200 and a
		/// drop at 250 resume with Play(null).
		/// </summary>
		private void slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (wasInPlayBeforeSliderDragStarted)
			{
				// If slider wasn't moved (drag'n'dropped) outside of playing region, it must be retained
				// But, there's a drawback: when we use slider to jump between timelines, if slider the left thumb
				// remains within playing region, it can be wrongly retained as playing region
				if (regionOfPlayingBeforeSliderDragStart != null)
				{
					if (regionOfPlayingBeforeSliderDragStart.BeginFrame > context.CurrentFrame || regionOfPlayingBeforeSliderDragStart.EndFrame < context.CurrentFrame)
						regionOfPlayingBeforeSliderDragStart = null;
				}
				context.Play(regionOfPlayingBeforeSliderDragStart);
			}
		}

		/// <summary>
		/// Values equal to the context's frame are ignored, so only a real move away from it acts.
		/// During playback the value is truncated, so 150.7 becomes 150. Playback then pauses,
		/// seeks and resumes, keeping the region only when the new frame falls inside it.
		/// </summary>
		private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (e.NewValue != context.CurrentFrame)
			{
				// Do not try to track invisible frame - need to make way for other takes
				context.PauseTracking();

				if (context.IsPlaying)
				{
					int newFrame = (int)e.NewValue;
					TimelineClip range = context.RegionOfPlaying;
					if (range != null)
					{
						if (newFrame < range.BeginFrame || newFrame > range.EndFrame)
							range = null;
					}
					context.Pause();
					context.CurrentFrame = newFrame;
					context.Play(range);
				}
			}
		}

		/// <summary>
		/// Pauses everything when the frame box gains focus, so edits there are not overwritten by
		/// playback.
		/// </summary>
		private void CurrentFrame_GotFocus(object sender, RoutedEventArgs e)
		{
			// Allow current frame edit only when paused
			context.PauseAll();
		}

		/// <summary>
		/// The initializer's FileName is replaced right after, this time without the character's
		/// extension. Example: "hero.fbx" gives "hero.profile.xml", and no character gives
		/// "my_character.profile.xml".
		/// </summary>
		private void MotionTransferProfile_Save_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog
			{
				Title = "Save Motion Transfer Profile",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = "Motion Transfer Profile (XML)|*.profile.xml",
				DefaultExt = "profile.xml",
				FileName = (context.TargetCharacterFileName ?? "my_character") + "." + "profile.xml"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;
			fileDialog.FileName = Path.GetFileNameWithoutExtension(context.TargetCharacterFileName ?? "my_character") + "." + fileDialog.DefaultExt;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
			{
				try
				{
					context.SaveMotionTransferProfile(fileDialog.FileName);
				}
				catch (Exception exc)
				{
					var message = string.Format("Cannot save '{0}'.\n{1}", fileDialog.FileName, exc.Message);
					MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void MotionTransferProfile_Load_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new OpenFileDialog
			{
				Title = "Load Motion Transfer Profile",
				RestoreDirectory = true,
				InitialDirectory = GetFileDialogInitialDirectory(),
				Filter = "XML files|*.xml",
				DefaultExt = "xml"
			};
			fileDialog.FileOk += StoreFileDialogInitialDirectory;

			var ret = fileDialog.ShowDialog(this);
			if (ret == true)
				PerformMotionTransferProfileLoading(fileDialog.FileName);
		}

		/// <summary>
		/// Redraws after loading because the mapping drives how the target character is posed.
		/// </summary>
		private void PerformMotionTransferProfileLoading(string fileName)
		{
			try
			{
				context.LoadMotionTransferProfile(fileName);
				animationEditor.Invalidate();
			}
			catch (Exception exc)
			{
				var message = string.Format("Cannot open file '{0}'.\n{1}", fileName, exc.Message);
				MessageBox.Show(this, message, "Cannot open file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Each command gets exactly one key gesture from the given key and modifiers.
		/// </summary>
		private static RoutedCommand CreateCommand(Key key, ModifierKeys modifiers)
		{
			var command = new RoutedCommand();
			command.InputGestures.Add(new KeyGesture(key, modifiers));
			return command;
		}

		/// <summary>
		/// A preview handler on the window sees key presses before the focused child does, so
		/// single-key shortcuts work wherever focus is.
		/// </summary>
		private void InitKeyboardShortcuts()
		{
			Keyboard.AddPreviewKeyDownHandler(this, HandleKeyboardShortcuts);
		}

		/// <summary>
		/// Any modifier key skips this handler, leaving Ctrl combinations to the routed commands.
		/// An enabled TextBox or an enabled editable ComboBox with focus also skips it, so typing
		/// is unaffected. Recognized keys are marked handled even when the tool button is
		/// unavailable, so they never reach the focused control.
		/// </summary>
		private void HandleKeyboardShortcuts(object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers != ModifierKeys.None)
				return;

			if (Keyboard.FocusedElement is TextBox)
			{
				var textbox = (TextBox)Keyboard.FocusedElement;
				if (textbox.IsEnabled)
					return;
			}

			if (Keyboard.FocusedElement is ComboBox)
			{
				var comboBox = (ComboBox)Keyboard.FocusedElement;
				if (comboBox.IsEnabled && comboBox.IsEditable)
					return;
			}

			switch (e.Key)
			{
				case Key.Space:
					// Auto-repeat is ignored, so holding Space toggles only once, but the repeats
					// are still swallowed.
					if (!e.IsRepeat)
						PlayOrPause();
					e.Handled = true;
					return;

				case Key.OemPeriod: // . (Dot) => Step Forward
					OnClickStepFwd(this, new RoutedEventArgs());
					e.Handled = true;
					return;

				case Key.Oem2: // / (Slash) => Jump to End
					OnClickJumpToEnd(this, new RoutedEventArgs());
					e.Handled = true;
					return;

				case Key.OemComma: // , (Comma) => Step Back
					OnClickStepBack(this, new RoutedEventArgs());
					e.Handled = true;
					return;

				case Key.M: // Rewind
					OnClickRewind(this, new RoutedEventArgs());
					e.Handled = true;
					return;

				case Key.S: // Select tool
					if (SelectButton.IsEnabled && SelectButton.Visibility == Visibility.Visible)
						SelectButton.IsChecked = true;
					e.Handled = true;
					return;

				case Key.Q: // Move tool shortcut
					if (MoveButton.IsEnabled && MoveButton.Visibility == Visibility.Visible)
						MoveButton.IsChecked = true;
					e.Handled = true;
					return;

				case Key.W: // Rotate tool shortcut
					if (RotateButton.IsEnabled && RotateButton.Visibility == Visibility.Visible)
						RotateButton.IsChecked = true;
					e.Handled = true;
					return;

				case Key.E: // IK tool shortcut
					if (IKButton.IsEnabled && IKButton.Visibility == Visibility.Visible)
						IKButton.IsChecked = true;
					e.Handled = true;
					return;

				case Key.I: // Define range (key In)
					context.Project.RegionOfInterest.SetBeginFrame(context.CurrentFrame);
					e.Handled = true;
					return;

				case Key.O: // Define range (key Out)
					context.Project.RegionOfInterest.SetEndFrame(context.CurrentFrame);
					e.Handled = true;
					return;

				default:
					// Unmatched keys are marked handled only when they selected a camera.
					e.Handled = HandleCameraShortcut(e.Key);
					break;
			}
		}

		/// <summary>
		/// Keys 1–9 map to camera indices 0–8, so cameras past the ninth have no key.
		/// </summary>
		static readonly Key[] cameraCommandGestureKeys = new Key[]
		{
			// Note that `CameraToolbar.Items` may be longer than this list
			Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9
		};

		/// <summary>
		/// Example: D3 gives i = 2. The toolbar button whose DataContext is 2 ("Camera 3") is
		/// clicked if it is enabled and visible. If no such button exists, the key is reported as
		/// unhandled.
		/// </summary>
		private bool HandleCameraShortcut(Key key)
		{
			for (int i = 0; i < cameraCommandGestureKeys.Length; ++i)
			{
				if (cameraCommandGestureKeys[i] == key)
				{
					foreach (RadioButton btn in CameraToolbar.Items)
					{
						if ((int)btn.DataContext == i && btn.IsEnabled && btn.Visibility == Visibility.Visible)
						{
							CameraButton_Click(btn, new RoutedEventArgs());
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Tracking counts as running too, so Space also stops tracking.
		/// </summary>
		private void PlayOrPause()
		{
			if (context.IsPlayingOrTracking)
				context.PauseAll();
			else
				context.Play();
		}

		/// <summary>
		/// OriginalSource must be a clip control whose DataContext is a TimelineClip; otherwise
		/// nothing changes. The region takes the clip's begin time and duration.
		/// </summary>
		private void TakesControl_SetAsROI(object sender, RoutedEventArgs e)
		{
			var takeControl = e.OriginalSource as TimelineClipControl;
			if (takeControl == null)
				return;
			var take = takeControl.DataContext as TimelineClip;
			if (take == null)
				return;
			context.Project.RegionOfInterest.BeginTime = take.BeginTime;
			context.Project.RegionOfInterest.Duration = take.Duration;
		}

		/// <summary>
		/// A new take starts at zero, lasts one fifth of the takes' total duration and is numbered
		/// Count + 1. Example: two takes over 60 s add "Take 3" lasting 12 s.
		/// </summary>
		private void TakesControl_AddTake(object sender, RoutedEventArgs e)
		{
			var takes = context.Takes;
			if (takes == null)
				return;
			int i = takes.Count + 1;
			var takeClip = new TimelineClip { BeginTime = TimeSpan.Zero, Duration = TimeSpan.FromSeconds(takes.Duration.TotalSeconds / 5), Description = "Take " + i };
			takes.Add(takeClip);
		}

		/// <summary>
		/// The popup is sized to the button and the list gets focus, so the Return key works at
		/// once.
		/// </summary>
		private void OnResetCameras_Click(object sender, RoutedEventArgs e)
		{
			ResetCamerasPopup.Width = ((Button)sender).ActualWidth;
			ResetCamerasPopup.IsOpen = true;
			ResetCamerasListBox.Focus();
		}

		/// <summary>
		/// Hovering selects the item, so a click or Return then acts on the item under the mouse.
		/// </summary>
		private void ResetCamerasListBoxItem_MouseMove(object sender, MouseEventArgs e)
		{
			((ListBoxItem)sender).IsSelected = true;
		}

		private void ResetCamerasListBoxItem_Selected(object sender, MouseButtonEventArgs e)
		{
			e.Handled = ResetCameras();
		}

		private void ResetCamerasListBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				e.Handled = ResetCameras();
		}

		/// <summary>
		/// Acts only while the popup is open with an item selected. The item's Name is parsed
		/// case-insensitively as a ResetCameraPositionsMode, and Enum.Parse throws if the Name
		/// matches no member. The popup closes before the reset, and true marks the input handled.
		/// </summary>
		private bool ResetCameras()
		{
			if (!ResetCamerasPopup.IsOpen || ResetCamerasListBox.SelectedItem == null)
				return false;
			
			string mode = ((ListBoxItem)ResetCamerasListBox.SelectedItem).Name;
			ResetCamerasPopup.IsOpen = false;
			
			var cameraMode = (ResetCameraPositionsMode)Enum.Parse(typeof(ResetCameraPositionsMode), mode, ignoreCase: true);
			context.ResetCameraPositions(cameraMode);
			
			animationEditor.Invalidate();
			return true;
		}

		private void SideBySideClick(object sender, RoutedEventArgs e)
		{
			if (context != null)
			{
				// A null IsChecked value counts as off.
				context.SideBySideEnabled = SideBySide.IsChecked.HasValue ? SideBySide.IsChecked.Value : false;
				animationEditor.Invalidate();
			}
		}

		/// <summary>
		/// The dialog edits the project's jitter-removal options object directly through its
		/// DataContext.
		/// </summary>
		private void JitterRemoval_Options_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new JitterRemovalOptionsDialog();
			dialog.DataContext = context.Project.Options.JitterRemovalOptions;
			dialog.ShowDialog();
		}

		/// <summary>
		/// Deletion happens only on an explicit Yes.
		/// </summary>
		private void OnDeleteFramesWithinROI(object sender, RoutedEventArgs e)
		{
			var result = MessageBox.Show(this, "Are you sure that you want to delete all animation within Region of Interest?", "Delete animation?", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result == MessageBoxResult.Yes)
			{
				context.DeleteFramesWithinROI();
				animationEditor.Invalidate();
			}
		}

		/// <summary>
		/// Press-and-hold toggle: the background shows while the button is held. Capturing the
		/// mouse makes sure the release reaches this button even if the pointer leaves it.
		/// </summary>
		private void ShowBackgroundDown(object sender, MouseButtonEventArgs e)
		{
			context.Scene.ShowBackground = true;
			animationEditor.Invalidate();
			ShowBackgroundButton.Background = Brushes.DarkGray;
			Mouse.Capture(ShowBackgroundButton);
		}

		/// <summary>
		/// Acts only when this button holds the capture, so a release that began elsewhere changes
		/// nothing.
		/// </summary>
		private void ShowBackgroundUp(object sender, MouseButtonEventArgs e)
		{
			if (Mouse.Captured == ShowBackgroundButton)
			{
				Mouse.Capture(null);
				context.Scene.ShowBackground = false;
				animationEditor.Invalidate();
				ShowBackgroundButton.Background = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Steps down by 1 cm and snaps to whole centimetres. Example: 1.754 m gives 174.4, which
		/// rounds to 174, which stores 1.74 m.
		/// </summary>
		private void DecreaseActorHeight_Click(object sender, RoutedEventArgs e)
		{
			// Actor height is float in context. We need 'centimeters', so multiple it by 100 and round to integer multiples of 1.
			float actorHeightMM = (float)Math.Round((context.ActorProperties.Height - 0.01f) * 100);
			
			// Round the value to an integer number of cm's
			float actorHeightM = (float)(0.01 * actorHeightMM);

			context.ActorProperties.Height = actorHeightM;
			animationEditor.Invalidate();
		}

		/// <summary>
		/// Same snapping upward. Example: 1.754 m gives 176.4, which rounds to 176, which stores
		/// 1.76 m.
		/// </summary>
		private void IncreaseActorHeight_Click(object sender, RoutedEventArgs e)
		{
			// Actor height is float in context. We need 'centimeters', so multiple it by 100 and round to integer multiples of 1.
			float actorHeightMM = (float)Math.Round((context.ActorProperties.Height + 0.01f) * 100);

			// Round the value to an integer number of cm's
			float actorHeightM = (float)(0.01 * actorHeightMM);

			context.ActorProperties.Height = actorHeightM;
			animationEditor.Invalidate();
		}

		private void ViewportBackgroundColor_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = (ColorMenuItem)sender;
			var color = menuItem.Color;
			// Copies the WPF colour channels, alpha included, into an XNA colour.
			context.Scene.ViewportBackgroundColor = new global::Microsoft.Xna.Framework.Graphics.Color(color.R, color.G, color.B, color.A);
		}

		private void DebugDumpDepthData(object sender, RoutedEventArgs e)
		{
			context.DebugDumpDepthData();
		}

		/// <summary>
		/// Unrecognized drops beep. A recognized drop pauses everything and queues the open on the
		/// dispatcher, so the drop handler returns before the file is processed.
		/// </summary>
		private void animationEditor_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			var fileName = GetDroppedFileName(e);
			var action = GetFileOpenAction(fileName);
			if (action == null)
			{
				Console.Beep();
				return;
			}
			context.PauseAll();
			animationEditor.Focus();
			Dispatcher.BeginInvoke(action);
		}

		private void animationEditor_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			var fileName = GetDroppedFileName(e);
			var action = GetFileOpenAction(fileName);
			if (action != null)
			{
				// Only drops that GetFileOpenAction recognizes get the Copy effect; anything else
				// leaves the effect as it was.
				e.Effect = System.Windows.Forms.DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// Only a drop of exactly one file yields a name. Several files, non-file data or any error
		/// while reading the data give null.
		/// </summary>
		private static string GetDroppedFileName(System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					var files = e.Data.GetData(DataFormats.FileDrop) as string[];
					if (files != null && files.Length == 1)
						return files[0];
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Tests run in order: project, supported video, 3D animation (imported as target
		/// character), then ".actor", ".profile.xml" and ".scene.xml". The first match wins.
		/// Example: "rig.profile.xml" has extension ".xml" and loads as a motion-transfer profile;
		/// any other ".xml" gives null.
		/// </summary>
		private Action GetFileOpenAction(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return null;
			if (Project.IsFileNameOfProject(fileName))
				return () => PerformProjectOpening(fileName);
			if (VideoPlayer.IsFileSupported(fileName))
				return () => PerformVideoOpening(fileName);
			if (Is3dAnimationFileFormat(fileName))
				return () => PerformTargetCharacterImporting(fileName, null);
			string extension = Path.GetExtension(fileName);
			if (string.IsNullOrEmpty(extension))
				return null;
			extension = extension.ToLowerInvariant();
			if (extension == ".actor")
				return () => PerformActorLoading(fileName);
			if (extension == ".xml")
			{
				if (fileName.EndsWith(".profile.xml", true, CultureInfo.InvariantCulture))
					return () => PerformMotionTransferProfileLoading(fileName);
				if (fileName.EndsWith(".scene.xml", true, CultureInfo.InvariantCulture))
					return () => PerformSceneLoading(fileName);
			}
			return null;
		}

		/// <summary>
		/// A case-insensitive suffix test, so "Walk.BVH" counts as an animation file.
		/// </summary>
		private static bool Is3dAnimationFileFormat(string path)
		{
			var extensions = new[] { ".dae", ".fbx", ".smd", ".bvh" };
			return extensions.Any(ext => path.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Anything other than the Female radio being checked sets Male.
		/// </summary>
		private void Gender_Checked(object sender, RoutedEventArgs e)
		{
			if (Female.IsChecked.Value)
				context.ActorProperties.Gender = Gender.Female;
			else
				context.ActorProperties.Gender = Gender.Male;
			animationEditor.Invalidate();
		}

		private void Help_SigleDepth_Click(object sender, RoutedEventArgs e)
		{
			ShowHelp("User Guide for Single Depth Sensor Configuration");
		}

		private void Help_DualDepth_Click(object sender, RoutedEventArgs e)
		{
			ShowHelp("User Guide for Dual Depth Sensor Configuration");
		}

		private void Help_MultiplePsEye_Click(object sender, RoutedEventArgs e)
		{
			ShowHelp("User Guide for Multiple PS Eye Cameras Configuration");
		}

		private void ShowReleaseNotes()
		{
			ShowHelp("Release Notes");
		}

		/// <summary>
		/// Errors raised by the help viewer are shown in a message box owned by this window.
		/// </summary>
		private void ShowHelp(string title)
		{
			HelpViewer.ShowHelp(this, title, exc => MessageBox.Show(this, exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
		}
	}
}
