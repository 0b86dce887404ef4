/*
 * Routed event handlers and helpers for MainWindow2 that drive the shared session field: playback
 * and tracking commands, animation edit modes, skeleton display cycling, opening projects and
 * recent files, and selecting and enabling tabs in mainTabControl. Command availability flows
 * through IsIdle, CanUseVideo and CanApplyNvidiaAR, which the CanExecute handlers publish and
 * several handlers check again before calling session. BrowseProject, OpenFile and
 * OpenLastRecording first ask ConfirmSaveChanges and then go through ConfirmAndRun, which stops
 * tracking before running the load under StatusWindow. The tab helpers pick among visible tab
 * items only, and fall back to the first visible tab when the current selection is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using zensaNix;
using cytaRia;
using evveTix.MotionCapture;
using ixmeDex.MruList;

namespace App.Views
{
	internal sealed partial class MainWindow2 : ExportWindow
	{
		#region Event handlers

		/// <summary>
		/// Stops any running tracking first, then advances the fixed frame by one; no upper bound
		/// is checked in this handler.
		/// </summary>
		void StepForward(object sender, RoutedEventArgs e)
		{
			session.StopTracking();
			++session.FixedCurrentFrame;
		}

		/// <summary>
		/// Jumps to the end of the region of interest only when the current frame lies in
		/// [BeginFrame, EndFrame); otherwise it goes to the last frame. With a region of 10 to 50
		/// and 100 frames, frame 20 goes to 50, while frame 5 or 50 goes to 99.
		/// </summary>
		void SeekRegion(object sender, RoutedEventArgs e)
		{
			session.StopTracking();
			if (session.Project.RegionOfInterest.BeginFrame <= session.FixedCurrentFrame)
			{
				if (session.Project.RegionOfInterest.EndFrame > session.FixedCurrentFrame)
				{
					session.FixedCurrentFrame = session.Project.RegionOfInterest.EndFrame;
					PosePanel.ScrollToFrame(session.Project.RegionOfInterest.EndFrame);
					return;
				}
			}
			session.FixedCurrentFrame = session.FramesCount - 1;
			PosePanel.ScrollToRightEnd();
		}

		void ResetPlayback(object sender, RoutedEventArgs e)
		{
			session.StopTracking();
		}

		/// <summary>
		/// Returns false while session is null, so the CanExecute handlers keep commands disabled
		/// before a session exists.
		/// </summary>
		bool IsIdle()
		{
			if (null != session)
			{
				if (!session.IsProcessing)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True only when the session is idle and a video is open.
		/// </summary>
		bool CanUseVideo()
		{
			if (IsIdle())
			{
				if (false == session.IsVideoOpen)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds session.CanApplyNvAR to the CanUseVideo conditions, in the same order.
		/// </summary>
		bool CanApplyNvidiaAR()
		{
			if (IsIdle())
			{
				if (false == session.IsVideoOpen)
				{
					return false;
				}
				if (false == session.CanApplyNvAR)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		void CanExecuteVideoCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanUseVideo();
		}

		void CanExecuteNvArCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanApplyNvidiaAR();
		}

		void CanExecuteIdleCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsIdle();
		}

		/// <summary>
		/// Checks CanUseVideo again rather than relying on CanExecute, so an invocation while
		/// processing or without a video does nothing.
		/// </summary>
		void StartPlayback(object sender, RoutedEventArgs e)
		{
			if (false == CanUseVideo())
			{
				return;
			}
			session.TrackFramesForward();
		}

		/// <summary>
		/// Each Enable and Disable pair passes its request kind and an on or off flag to
		/// session.TrackFrame.
		/// </summary>
		void EnableFirstOption(object sender, RoutedEventArgs e)
		{
			session.TrackFrame(MotionCaptureSession.TrackingRequestKind.Primary, true);
		}

		void DisableFirstOption(object sender, RoutedEventArgs e)
		{
			session.TrackFrame(MotionCaptureSession.TrackingRequestKind.Primary, false);
		}

		void EnableSecondOption(object sender, RoutedEventArgs e)
		{
			session.TrackFrame(MotionCaptureSession.TrackingRequestKind.Secondary, true);
		}

		void DisableSecondOption(object sender, RoutedEventArgs e)
		{
			session.TrackFrame(MotionCaptureSession.TrackingRequestKind.Secondary, false);
		}

		/// <summary>
		/// Guarded like StartPlayback, but tracks backward through the frames.
		/// </summary>
		void ProcessProject(object sender, RoutedEventArgs e)
		{
			if (false == CanUseVideo())
			{
				return;
			}
			session.TrackFramesBackward();
		}

		private void ResetAnimationMode(object sender, RoutedEventArgs e)
		{
			session.AnimationEditor.SetSelection(AnimationMode.Select);
			// Switching edit mode also clears both modeFiveToggle and modeSixToggle.
			modeFiveToggle.IsChecked = false;
			modeSixToggle.IsChecked = false;
		}

		/// <summary>
		/// Does nothing while ModeRadioZero is disabled. Unlike the Select handlers, it does not
		/// call SetSelection itself; it only checks ModeRadioZero and clears both toggles.
		/// </summary>
		public void SelectDefaultMode()
		{
			if (ModeRadioZero.IsEnabled)
			{
				ModeRadioZero.IsChecked = true;
				modeFiveToggle.IsChecked = false;
				modeSixToggle.IsChecked = false;
			}
		}

		private void SelectAnimationOne(object sender, RoutedEventArgs e)
		{
			session.AnimationEditor.SetSelection(AnimationMode.Move);
			modeFiveToggle.IsChecked = false;
			modeSixToggle.IsChecked = false;
		}

		private void SelectAnimationTwo(object sender, RoutedEventArgs e)
		{
			session.AnimationEditor.SetSelection(AnimationMode.Rotate);
			modeFiveToggle.IsChecked = false;
			modeSixToggle.IsChecked = false;
		}

		private void SelectAnimationThree(object sender, RoutedEventArgs e)
		{
			session.AnimationEditor.SetSelection(AnimationMode.Scale);
			modeFiveToggle.IsChecked = false;
			modeSixToggle.IsChecked = false;
		}

		private void SelectAnimationFour(object sender, RoutedEventArgs e)
		{
			session.AnimationEditor.SetSelection(AnimationMode.Pose);
			modeFiveToggle.IsChecked = false;
			modeSixToggle.IsChecked = false;
		}

		void ExportMotion(object sender, RoutedEventArgs e)
		{
			if (false == CanUseVideo())
			{
				return;
			}
			session.StartFullTracking();
		}

		void RunCleanup(object sender, RoutedEventArgs e)
		{
			if (false == CanUseVideo())
			{
				return;
			}
			session.StartClothingTracking();
		}

		void Reprocess(object sender, RoutedEventArgs e)
		{
			if (false == CanUseVideo())
			{
				return;
			}
			session.UpdateTrackingForCurrentFrame();
		}

		/// <summary>
		/// Passes false to EstimateActorHeight; StartCaptureForced is the same with true. Any
		/// exception is caught and shown as an error dialog carrying the message that
		/// ExceptionExtensions.UnwrapOne returns.
		/// </summary>
		private void StartCapture(object sender, RoutedEventArgs e)
		{
			if (CanApplyNvidiaAR())
			{
				try
				{
					session.EstimateActorHeight(false);
				}
				catch (Exception ex)
				{
					global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194621619), ExceptionExtensions.UnwrapOne(ex).Message);
				}
			}
		}

		private void StartCaptureForced(object sender, RoutedEventArgs e)
		{
			if (CanApplyNvidiaAR())
			{
				try
				{
					session.EstimateActorHeight(true);
				}
				catch (Exception ex)
				{
					global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194621619), ExceptionExtensions.UnwrapOne(ex).Message);
				}
			}
		}

		void Recalibrate(object sender, RoutedEventArgs e)
		{
			if (false == CanUseVideo())
			{
				return;
			}
			session.ApplySkeletonFrames();
		}

		/// <summary>
		/// Calibration projects cycle None, then CurrentFrame, then PointsFromZones, and any other
		/// value returns to None. Other projects only toggle between None and CurrentFrame, so a
		/// PointsFromZones value there also becomes None.
		/// </summary>
		private void ToggleSkeletonDisplay(object sender, RoutedEventArgs e)
		{
			if (ProjectSubKind.Calibration == session.Project.GetSubKind())
			{
				switch (session.ShowSkeletonData)
				{
					case CharacterViewport.SkeletonDisplayMode.None:
						session.ShowSkeletonData = CharacterViewport.SkeletonDisplayMode.CurrentFrame;
						break;
					case CharacterViewport.SkeletonDisplayMode.CurrentFrame:
						session.ShowSkeletonData = CharacterViewport.SkeletonDisplayMode.PointsFromZones;
						break;
					default:
						session.ShowSkeletonData = CharacterViewport.SkeletonDisplayMode.None;
						break;
				}
				return;
			}
			if (CharacterViewport.SkeletonDisplayMode.None == session.ShowSkeletonData)
			{
				session.ShowSkeletonData = CharacterViewport.SkeletonDisplayMode.CurrentFrame;
			}
			else
			{
				session.ShowSkeletonData = CharacterViewport.SkeletonDisplayMode.None;
			}
		}

		/// <summary>
		/// The result and the file name are read inside the using block, before the dialog wrapper
		/// is disposed. Only a true result opens the file; false or null leaves the current project
		/// alone.
		/// </summary>
		private void BrowseRecording(object sender, RoutedEventArgs e)
		{
			if (false == ConfirmSaveChanges())
			{
				return;
			}
			bool? val;
			string fileName;
			using (var dialog = FileOpenDialogWrapper.Create(ProjectFileTypes.DefaultFileType, ResourceStrings4.GetString(-194584976)))
			{
				val = dialog.ShowDialog(this);
				fileName = dialog.GetFileName();
			}
			if (val.GetValueOrDefault())
			{
				OpenProjectFile(fileName);
			}
		}

		/// <summary>
		/// A live session is reloaded with false; any other session gets DispatchFlag(false).
		/// </summary>
		private void StopSession(object sender, RoutedEventArgs e)
		{
			if (false == ConfirmSaveChanges())
			{
				return;
			}
			if (session.Scene.ProjectDescriptor.IsLiveSession)
			{
				session.Reload(false);
				return;
			}
			session.DispatchFlag(false);
		}

		/// <summary>
		/// Passes the chosen path straight to session.LoadProjectFile; a cancelled dialog (false or
		/// null) does nothing.
		/// </summary>
		private void OpenVideoFile(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog
			{
				DefaultExt = ResourceStrings4.GetString(-194584944),
				Filter = ResourceStrings4.GetString(-194584926),
				FilterIndex = 0
			};
			if (dialog.ShowDialog(this).GetValueOrDefault())
			{
				session.LoadProjectFile(dialog.FileName);
			}
		}

		/// <summary>
		/// Shown modally with session.MainWindow as owner and a view model created by the session
		/// as its data context.
		/// </summary>
		private void ShowProjectDialog(object sender, RoutedEventArgs e)
		{
			ObservableDialog dialog = new ObservableDialog
			{
				Owner = session.MainWindow
			};
			ViewModelBase dataContext = session.CreateViewModel();
			dialog.DataContext = dataContext;
			dialog.ShowDialog();
		}

		public RecentFileList<MruListEntry> GetRecentFiles()
		{
			return _mruList;
		}

		/// <summary>
		/// Rebuilds the submenu each time it opens: clears the sender's items, adds recent entries
		/// with 10 passed as the count, adds a separator only if any entries were added, and always
		/// ends with an item bound to OpenProjectCommand. The sender must be an ItemsControl or the
		/// cast throws.
		/// </summary>
		private void BuildRecentFilesMenu(object sender, RoutedEventArgs e)
		{
			var items = ((ItemsControl)sender).Items;
			items.Clear();
			_mruList.AddMenuItems(items, OpenRecentEntry, 10);
			if (0 < items.Count)
			{
				var value = new Separator();
				items.Add(value);
			}
			var value2 = new MenuItem
			{
				Header = ResourceStrings4.GetString(-194584850),
				Command = OpenProjectCommand
			};
			items.Add(value2);
		}

		/// <summary>
		/// An existing file opens through OpenFile, which asks to save changes first. A missing
		/// file shows an error with its path and is removed from _mruList, so it will not appear
		/// the next time the menu is built.
		/// </summary>
		void OpenRecentEntry(MruListEntry item)
		{
			if (item.FileExists)
			{
				OpenFile(item.FilePath);
				return;
			}
			global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194592071), ResourceStrings4.GetString(-194584845) + item.FilePath);
			_mruList.Remove(item.FilePath);
		}

		/// <summary>
		/// Same flow as BrowseRecording, but the dialog offers every project type and the chosen
		/// file goes through ConfirmAndRun.
		/// </summary>
		private void BrowseProject(object sender, RoutedEventArgs e)
		{
			if (false == ConfirmSaveChanges())
			{
				return;
			}
			bool? val;
			string fileName;
			using (var dialog = FileOpenDialogWrapper.Create<ProjectFileType>(ProjectFileTypes2.AllProjectTypes, ResourceStrings4.GetString(-194586337)))
			{
				val = dialog.ShowDialog(this);
				fileName = dialog.GetFileName();
			}
			if (val.GetValueOrDefault())
			{
				ConfirmAndRun(fileName);
			}
		}

		/// <summary>
		/// ConfirmSaveChanges returning false cancels the open.
		/// </summary>
		internal void OpenFile(string path)
		{
			if (false == ConfirmSaveChanges())
			{
				return;
			}
			ConfirmAndRun(path);
		}

		/// <summary>
		/// The last recording's project path is read before the save prompt; nothing happens when
		/// there is no last recording.
		/// </summary>
		private void OpenLastRecording(object sender, EventArgs e)
		{
			if (session.LiveStatus.HasLastRecording)
			{
				string path = session.LiveStatus.LastRecordingResult.GetProjectFilePath();
				if (ConfirmSaveChanges())
				{
					ConfirmAndRun(path);
				}
			}
		}

		/// <summary>
		/// Asks no question itself; its callers ask ConfirmSaveChanges. It packs the owner and path
		/// into a CallbackContext, stops tracking, then runs context.Execute through
		/// StatusWindow.ShowAndInvoke.
		/// </summary>
		private void ConfirmAndRun(string path)
		{
			var context = new CallbackContext();
			context.Owner = this;
			context.FilePath = path;
			session.StopTracking();
			StatusWindow.ShowAndInvoke(context.Execute, ResourceStrings4.GetString(-194586291), true, true);
		}

		/// <summary>
		/// Uses the session title as the tab name; when no visible tab has that name,
		/// SelectTabByName's fallback applies.
		/// </summary>
		private void SelectProjectTab()
		{
			string name = session.ProjectDescriptor.GetSessionTitle();
			SelectTabByName(name);
		}

		private bool SelectTab(TabItem tabItem)
		{
			return SelectTabByName(tabItem?.Name);
		}

		/// <summary>
		/// Returns true when a visible tab named name (ignoring case) is selected. If none matches
		/// and the current selection is null or hidden, the first visible tab is selected instead.
		/// With tabs A hidden and B visible, a hidden selection and name A, B is selected and false
		/// is returned.
		/// </summary>
		internal bool SelectTabByName(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				foreach (TabItem item in mainTabControl.Items)
				{
					if (null == item)
					{
						continue;
					}
					if (Visibility.Visible == item.Visibility && name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						mainTabControl.SelectedItem = item;
						return true;
					}
				}
			}
			// Reached when name is empty or matches no visible tab; a visible current selection is
			// kept and false is returned.
			TabItem selected = mainTabControl.SelectedItem as TabItem;
			if (null == selected || Visibility.Visible != selected.Visibility)
			{
				foreach (TabItem item2 in mainTabControl.Items)
				{
					if (null != item2 && Visibility.Visible == item2.Visibility)
					{
						mainTabControl.SelectedItem = item2;
						return string.Equals(name, item2.Name, StringComparison.InvariantCultureIgnoreCase);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Walks up the logical tree from element, not from element itself, and selects the first
		/// ancestor that is an item of mainTabControl. If no ancestor is a tab item, the selection stays
		/// unchanged.
		/// </summary>
		internal void SelectTabForElement(DependencyObject element)
		{
			DependencyObject current = element;
			while (null != current)
			{
				// The check starts at the parent, and a null parent at the root fails Contains and
				// ends the loop.
				current = LogicalTreeHelper.GetParent(current);
				if (mainTabControl.Items.Contains(current))
				{
					SelectTab(current as TabItem);
					return;
				}
			}
		}

		/// <summary>
		/// In a live session only RecordingTab and sceneControlTab are shown or hidden by
		/// LiveStatus.InProgress, and enablement is left unchanged. Otherwise every tab is enabled
		/// or disabled together by IsProcessing.
		/// </summary>
		private void UpdateTabStates()
		{
			MotionProject project = session.Project;
			bool isLiveSession;
			if (null == project)
			{
				isLiveSession = false;
			}
			else
			{
				SessionViewPolicy projectDescriptor = project.ProjectDescriptor;
				bool? val;
				if (null == projectDescriptor)
				{
					val = null;
				}
				else
				{
					val = projectDescriptor.IsLiveSession;
				}
				// A null project or a null descriptor both count as not live.
				isLiveSession = val.GetValueOrDefault();
			}
			if (isLiveSession)
			{
				SetTabHidden(RecordingTab, session.LiveStatus.InProgress);
				SetTabHidden(sceneControlTab, session.LiveStatus.InProgress);
				return;
			}
			if (false == session.IsProcessing)
			{
				foreach (TabItem item in mainTabControl.Items)
				{
					SetTabEnabled(item, true);
				}
				return;
			}
			foreach (TabItem item2 in mainTabControl.Items)
			{
				SetTabEnabled(item2, false);
			}
		}

		/// <summary>
		/// Disables the content as well when it is a UIElement; any other content only follows the
		/// tab header.
		/// </summary>
		private void SetTabEnabled(TabItem tabItem, bool enable)
		{
			tabItem.IsEnabled = enable;
			if (tabItem.Content is UIElement uIElement)
			{
				uIElement.IsEnabled = enable;
			}
		}

		private void SetTabHidden(TabItem tabItem, bool isHidden)
		{
			// Collapsed tabs take no space, and SelectTabByName skips them in both of its passes.
			tabItem.Visibility = ((!isHidden) ? Visibility.Visible : Visibility.Collapsed);
		}

		/// <summary>
		/// Selects clothingTab at load. If it is hidden, SelectTab falls back to the first visible tab
		/// when the current selection is not visible.
		/// </summary>
		private void OnLoaded(object sender, EventArgs e)
		{
			// The result of SelectTab is discarded; a false result only means clothingTab was not
			// the tab that ended up selected.
			_ = SelectTab(clothingTab);
		}
		#endregion
	}
}
