/*
 * Handles the main window's user actions. These include committing or reverting the value text
 * box, deciding when commands are enabled, and opening dropped files by type. It also opens help
 * pages and web links, keeps the recent-file and hand-pose lists, applies hand poses and steps
 * between clips. Most handlers act through the shared mocapContext. Pose loading and saving feed
 * m_mruProjects, m_mruGoodRHandPoses and m_mruGoodLHandPoses, which later rebuild menus.
 * m_bBreakBindings is raised while the key handler runs so the lost-focus handler skips its own
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using cytaRia;
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using ixmeDex;
using ixmeDex.MruList;

namespace App.CameraControls
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	internal sealed partial class MainWindow
	{
		/// <summary>
		/// Commits the edited text when focus leaves. The Return and Escape branches below move
		/// focus themselves, which raises LostFocus; the flag stops that from pushing the text a
		/// second time.
		/// </summary>
		void OnValueTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			if (m_bBreakBindings)
				return;

			this.valueTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
		}

		void OnValueTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// The previous value is restored in finally rather than cleared, so the flag stays
			// correct if this runs while it is already set.
			bool bPrevBreakBindings = m_bBreakBindings;
			try
			{
				m_bBreakBindings = true;
				switch (e.Key)
				{
					case Key.Return:
						// Return pushes the typed text into the bound source, then moves focus to
						// the next element.
						this.valueTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
						this.valueTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						break;
					case Key.Escape:
						// Escape reloads the text from the source, discarding the edit before
						// focus moves on.
						this.valueTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateTarget();
						this.valueTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						break;
				}
			}
			finally
			{
				m_bBreakBindings = bPrevBreakBindings;
			}
		}

        public ICommand UpdateCheckCommand
        {
            get
            {
                // With no host or no main entry point the property yields null, so a control bound
                // to it ends up with no command.
                if (ApplicationHost.GetCurrent() == null || ApplicationHost.GetCurrent().GetMainEntryPoint() == null)
                    return null;

                return ApplicationHost.GetCurrent().GetMainEntryPoint().CheckForUpdateCommand;
            }
        }

        public ICommand ConfirmUpdateCommand
        {
            get
            {
                if (ApplicationHost.GetCurrent() == null || ApplicationHost.GetCurrent().GetMainEntryPoint() == null)
                    return null;

                return ApplicationHost.GetCurrent().GetMainEntryPoint().ConfirmUpdateInstallationCommand;
            }
        }

		/// <summary>
		/// Builds a command that carries only one keyboard gesture; no execute or can-execute
		/// handlers are attached here.
		/// </summary>
		private static RoutedCommand CreateShortcutCommand(Key key, ModifierKeys modifierKeys)
		{
			RoutedCommand command = new RoutedCommand();
			command.InputGestures.Add(new KeyGesture(key, modifierKeys));
			return command;
		}

		void CanExecuteSave(object sender, CanExecuteRoutedEventArgs e)
		{
			// Each CanExecute handler sets Handled so the query stops at this handler instead of
			// routing further.
			e.CanExecute = mocapContext != null && mocapContext.Project != null && mocapContext.Project.CanSave;
			e.Handled = true;
		}

		void CanExecuteHasFrames(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = mocapContext != null && mocapContext.Project != null && mocapContext.Project.FramesCount > 0;
			e.Handled = true;
		}

		void CanExecuteNotLiveSession(object sender, CanExecuteRoutedEventArgs e)
		{
			// A live session disables the command outright; otherwise the decision falls through
			// to the loaded-scene check.
			if (mocapContext != null && mocapContext.ProjectDescriptor?.IsLiveSession == true)
			{
				e.CanExecute = false;
				e.Handled = true;
				return;
			}
			CanExecuteWhenDescriptorValid(sender, e);
		}

		void CanExecuteWhenDescriptorValid(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = mocapContext != null && mocapContext.ProjectDescriptor.IsLoadedScene;
			e.Handled = true;
		}

		void CanExecuteWhenCharacterLoaded(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = mocapContext != null && mocapContext.ProjectDescriptor.IsLoadedScene && mocapContext.Character3D != null;
			e.Handled = true;
		}

		void CanExecuteWhenPoseLoaded(object sender, CanExecuteRoutedEventArgs e)
		{
			// GetPoseFromClipboard is called on every requery, so enablement follows the current
			// clipboard content.
			e.CanExecute = mocapContext != null && mocapContext.ProjectDescriptor.IsLoadedScene && GetPoseFromClipboard() != null;
			e.Handled = true;
		}

		void ResetTimeline(object sender, RoutedEventArgs e)
		{
			TrackPanel.StartRecording();
		}

		void HandlePlayPause(bool bFlag)
		{
			// Acts as a toggle: a running playback or processing is stopped, otherwise playback
			// starts with the given flag.
			if (mocapContext.IsPlayingOrProcessing)
			{
				mocapContext.StopPlaybackOrProcessingVideo();
				return;
			}
			mocapContext.StartPlayback(bFlag);
		}

		void ResetAnimationEditor(object sender, RoutedEventArgs e)
		{
			mocapContext.ResetAnimation();
			mocapContext.AnimationEditor.UpdateTimelineSections();
		}

		void SyncBackgroundVisibility(object sender, EventArgs e)
		{
			mocapContext.Scene.ShowBackground = this.showBackgroundButton.IsPressed;

			mocapContext.AnimationEditor.UpdateTimelineSections();
		}

		private void OnViewportColorChanged(object sender, RoutedEventArgs e)
		{
			// The WPF colour is copied channel by channel, alpha included, into the SharpDX colour
			// the scene uses.
			Color color = ((ColorSwatch)sender).Color;

			this.mocapContext.Scene.ViewportBackgroundColor = new SharpDX.Color(color.R, color.G, color.B, color.A);
			this.mocapContext.AnimationEditor.UpdateTimelineSections();
		}

		void OnReservedAction1(object sender, RoutedEventArgs e)
		{

		}

		void OnReservedAction2(object sender, RoutedEventArgs e)
		{

		}

		void OnReservedAction3(object sender, RoutedEventArgs e)
		{

		}

		void AttachToContext(object sender, RoutedEventArgs e)
		{
			mocapContext.ShowAnimationProjectPropertiesWindow(this);
		}

		void OnFileDrop(object sender, DragEventArgs e)
		{
			// Rejects drops that are not exactly one recognised file with a beep. For the types
			// that report bCheckKmcp, it asks before discarding changes, then stops playback.
			// Loading is queued on the dispatcher, so it runs after this drop handler has
			// returned.
			e.Handled = true;

			string sPath = GetDroppedFilePath(e);

			bool bCheckKmcp;
			Action dragAction = GetOpenAction(sPath, out bCheckKmcp);
			if (dragAction == null)
			{
				System.Console.Beep();
				return;
			}

			if (bCheckKmcp && !ConfirmDiscardChanges())
				return;

			this.mocapContext.StopPlaybackOrProcessingVideo();

			this.Dispatcher.BeginInvoke(dragAction);
		}

		void OnFileDragOver(object sender, DragEventArgs e)
		{
			string sPath = GetDroppedFilePath(e);

			var dragAction = GetOpenAction(sPath);
			// Uses the same type resolution as the drop, so the copy cursor appears only for
			// loadable files and only if the source allows copying.
			e.Effects = dragAction != null ? (e.AllowedEffects & DragDropEffects.Copy) : DragDropEffects.None;

			e.Handled = true;
		}

		/// <summary>
		/// Yields a path only when the data holds exactly one file. No files, several files, or any
		/// exception while reading the data all give null.
		/// </summary>
		static string GetDroppedFilePath(DragEventArgs e)
		{
			string[] files = null;
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					files = e.Data.GetData(DataFormats.FileDrop) as string[];
					if (files != null && files.Length == 1)
						return files[0];
				}
			}
			catch
			{
			}

			return null;
		}

		Action GetOpenAction(string sPath)
		{
			bool bCheckKmcp;
			return GetOpenAction(sPath, out bCheckKmcp);
		}

		/// <summary>
		/// Tests run in order and the first match wins, so a path matching several tests goes to
		/// the earliest loader. bCheckKmcp is set only for the two types whose drop asks to confirm
		/// discarding changes. An empty or null path gives null.
		/// </summary>
		Action GetOpenAction(string sPath, out bool bCheckKmcp)
		{
			bCheckKmcp = false;

			if (string.IsNullOrEmpty(sPath))
				return null;

			if (MocapProject.IsKmcpFilePath(sPath, true))
			{
				bCheckKmcp = true;
				return () => { this.mocapContext.LoadKmcpProject(sPath); };
			}
			if (BvhUtils.IsBvhFilePath(sPath))
			{
				bCheckKmcp = true;
				return () => { this.mocapContext.LoadBvh(sPath); };
			}
			if (IsSpecialFileExtension(sPath))
				return () => { this.mocapContext.LoadCharacter(sPath); };
			if (BatchViewModel.IsBatchFilePath(sPath))
				return () => { this.mocapContext.LoadFbx(sPath); };
			if (ActorAppearance.IsFileNameOfActorAppearance(sPath))
				return () => { this.mocapContext.LoadActorAppearance(sPath); };
			if (BiomechEditor.IsFileNameOfProfile(sPath))
				return () => { this.mocapContext.LoadBiomechProfile(sPath); };
			if (AnimationFileTypes.PoseEditorAndMusclesPackage.IsMatchExtension(sPath))
				return () => { this.mocapContext.LoadAB2(sPath); };
			if (ProjectFileTypes.PoseEditorAndDataPackage.IsMatchExtension(sPath))
				return () => { this.mocapContext.LoadAB(sPath); };
			if (PoseFileTypes.All.IsMatchExtension(sPath))
				return () => { this.mocapContext.LoadMemFile(sPath); };

			return null;
		}

		private static bool IsSpecialFileExtension(string sPath)
		{
			// Case-insensitive suffix match against the configured character-model extension plus
			// four fixed ones; for example "Model.FBX" matches ".fbx".
			var extensions = new[] { SVTB.Current.MocapStudio_FileAssociations_CharacterModel, ".fbx", ".x", ".obj", ".3ds" };
			return extensions.Any(ext => sPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
		}

		void OpenHelpPage1(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282169));
		}

		void OpenHelpPage2(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282094));
		}

		void OpenHelpPage3(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282069));
		}

		void OpenHelpPage4(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282270));
		}

		void OpenHelpPage5(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282187));
		}

		void OpenHelpPage6(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282425));
		}

		void OpenHelpPage7(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282386));
		}

		void OpenHelpPage8(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282342));
		}

		void OpenHelpPage9(object sender, RoutedEventArgs e)
		{
			OpenDocument(StringTable.GetString(563282319));
		}

		void OpenHelpPage10()
		{
			OpenDocument(StringTable.GetString(563283562));
		}

		void OpenHelpPage11()
		{
			OpenDocument(StringTable.GetString(563283582));
		}

		void OpenHelpPage12()
		{
			OpenDocumentShowingErrors(StringTable.GetString(563283545));
		}

		void OpenDocument(string sPath)
		{
			// Errors go to ShowError. The variant below instead passes true and shows a warning
			// with the message of the exception after ExceptionExtensions.UnwrapOne.
			BackgroundTasks.OpenFile(this, sPath, false, ShowError);
		}

		void OpenDocumentShowingErrors(string sPath)
		{
			BackgroundTasks.OpenFile(this, sPath, true, ex =>
			{
				DialogService.ShowWarning(this, StringTable.GetString(563254513), ExceptionExtensions.UnwrapOne(ex).Message);
			});
		}

		void OpenWebLink1(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(SVTB.Current.MocapStudio_ReportBug_WebSiteUrl));
		}

		void OpenWebLink2(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(SVTB.Current.MocapStudio_Support_WebSiteUrl));
		}

		void OpenWebLink3(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(SVTB.Current.MocapStudio_Help_WebSiteUrl));
		}

		void OpenWebLink4(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(StringTable.GetString(563283825)));
		}

		void PopulateRecentFilesMenu(object sender, RoutedEventArgs e)
		{
			// The list is rebuilt from m_mruProjects each time the menu opens, so removed or added
			// entries show up at once.
			var items = ((ItemsControl)sender).Items;
			items.Clear();

			m_mruProjects.ForEach(items, mru => { OpenRecentFile(mru); }, int.MaxValue);

			// Only a MenuItem gets the extra submenu bound to LockCommand. The separator is added
			// just when recent entries exist, so an empty list shows no leading separator.
			if (sender is MenuItem)
			{
				if (items.Count > 0)
					items.Add(new System.Windows.Controls.Separator());
				MenuItem submenu = new MenuItem() { Header = MocapStudioStrings.MainWindow_MenuItem_MoreMruProjectsSubMenu, Command = LockCommand };
				items.Add(submenu);
			}
		}

		void OpenRecentFile(MruListEntry mru)
		{
			// A missing file is reported and dropped from the list, so it no longer appears the
			// next time the menu is built.
			if (mru.FileExists)
				LoadPoseFromFile(mru.FilePath);
			else
			{
				DialogService.ShowWarning(this, MocapStudioStrings.Warning_KmcpFilePath, MocapStudioStrings.Warning_CustomMessage_MruProject + mru.FilePath);
				m_mruProjects.Remove(mru.FilePath);
			}
		}

		void OnOpenPoseFile(object sender, RoutedEventArgs e)
		{
			bool? result;
			string sPath;
			// Result and file name are read inside the using block because the dialog is disposed
			// after it; loading happens only when the result is true, not on false or null.
			using (FileOpenDialog dialog = FileOpenDialog.Create(PoseFileTypes.All, StringTable.GetString(563283729)))
			{
				result = dialog.ShowDialog(this);
				sPath = dialog.GetFileName();
			}

			if (result == true)
				LoadPoseFromFile(sPath);
		}

		/// <summary>
		/// Loads the XML and copies the pose. On any failure it warns and returns before the pose
		/// is recorded, so only files that loaded reach a recent list.
		/// </summary>
		void LoadPoseFromFile(string sPath)
		{
			PoseData pose = new PoseData();
			try
			{
				pose.LoadFromXml(sPath);
				CopyPose(pose);
			}
			catch (Exception ex)
			{
				DialogService.ShowWarning(this, MocapStudioStrings.Warning_KmcpFilePath, string.Concat(StringTable.GetString(563283932), sPath, StringTable.GetString(563262001), ExceptionExtensions.UnwrapOne(ex).Message));
				return;
			}

			AddRecentPose(sPath, pose);
			DialogService.ShowInformation(this, MocapStudioStrings.Warning_KmcpFilePath, StringTable.GetString(563283903));
		}

		void SavePoseToFile(object sender, RoutedEventArgs e)
		{
			// A beep signals that there is no pose on the clipboard to save.
			PoseData pose = GetPoseFromClipboard();
			if (pose == null)
			{
				System.Console.Beep();
				return;
			}

			bool? result;
			string sPath;
			using (FileSaveDialog dialog = FileSaveDialog.Create(PoseFileTypes.All, StringTable.GetString(563283064)))
			{
				result = dialog.ShowDialog(this);
				sPath = dialog.GetFileName();
			}

			if (result == true)
			{
				try
				{
					pose.SaveAsXml(sPath);
				}
				catch (Exception ex)
				{
					DialogService.ShowWarning(this, StringTable.GetString(563283025), StringTable.GetString(563283001) + sPath + Environment.NewLine + ExceptionExtensions.UnwrapOne(ex).Message);
					return;
				}
				// The recent lists are updated only after a successful save, never after a failed
				// one.
				AddRecentPose(sPath, pose);
			}
		}

		/// <summary>
		/// Loads a recent hand pose and applies it only if it matches the requested hand for the
		/// current character. With a clip, the current frame first moves to the clip's end frame,
		/// so the pose lands there. A mismatch warns but keeps the entry. A missing file warns and
		/// removes it.
		/// </summary>
		void ApplyHandPose(TimelineClip clip, HandPoseMruListEntry mru, bool bRightHand)
		{
			if (mru.FileExists)
			{
				PoseData pose = new PoseData();
				try
				{
					pose.LoadFromXml(mru.FilePath);
				}
				catch (Exception ex)
				{
					DialogService.ShowWarning(this, StringTable.GetString(563282969), StringTable.GetString(563283932) + mru.FilePath + Environment.NewLine + ExceptionExtensions.UnwrapOne(ex).Message);
					return;
				}

				// && binds tighter than ||, so this reads (right requested and right pose) or
				// (left requested and left pose).
				if (bRightHand && HandPoseUtils.IsRightHandPose(pose, mocapContext.Character3D) || !bRightHand && HandPoseUtils.IsLeftHandPose(pose, mocapContext.Character3D))
				{
					if (clip != null)
						mocapContext.CurrentFrame = clip.EndFrame;
					mocapContext.ApplyPose(pose);
					AddRecentHandPose(bRightHand ? m_mruGoodRHandPoses : m_mruGoodLHandPoses, mru.FilePath);
					return;
				}

				DialogService.ShowWarning(this, StringTable.GetString(563282969), StringTable.GetString(563283170));
				return;
			}

			DialogService.ShowWarning(this, StringTable.GetString(563282969), MocapStudioStrings.Warning_CustomMessage_MruProject + mru.FilePath);
			(bRightHand ? m_mruGoodRHandPoses : m_mruGoodLHandPoses).Remove(mru.FilePath);
		}

		/// <summary>
		/// Sorts a pose into a list: right-hand poses first, then left-hand, otherwise the general
		/// recent list. A pose passing both hand checks goes only to the right-hand list.
		/// </summary>
		void AddRecentPose(string sPath, PoseData pose)
		{
			if (HandPoseUtils.IsRightHandPose(pose, mocapContext.Character3D))
			{
				AddRecentHandPose(m_mruGoodRHandPoses, sPath);
				return;
			}
			if (HandPoseUtils.IsLeftHandPose(pose, mocapContext.Character3D))
			{
				AddRecentHandPose(m_mruGoodLHandPoses, sPath);
				return;
			}
			AddRecentPose(sPath);
		}

		void AddRecentPose(string sPath)
		{
			// Removing the path before adding keeps a path from appearing twice; a repeated path
			// is replaced by the new entry.
			MruListEntry mru = new MruListEntry() { FilePath = sPath };
			m_mruProjects.Remove(sPath);
			m_mruProjects.Add(mru);
		}

		static void AddRecentHandPose(BoundedList<HandPoseMruListEntry> mruList, string sPath)
		{
			// Same remove-then-add rule as the general list, applied to whichever hand list is
			// passed in.
			HandPoseMruListEntry mru = new HandPoseMruListEntry() { FilePath = sPath };
			mruList.Remove(sPath);
			mruList.Add(mru);
		}

		void InitializeHandPoseSources()
		{
			// The right hand goes through ApplyHandPoseToClip; the left hand calls ApplyHandPose
			// directly with bRightHand false.
			frameNavigator.RHandCustomPosesSource = new HandPoseMenuBuilder(m_mruGoodRHandPoses, ApplyHandPoseToClip);
			frameNavigator.LHandCustomPosesSource = new HandPoseMenuBuilder(m_mruGoodLHandPoses, (clip, mru) => { ApplyHandPose(clip, mru, false); });
		}

		void OnRightHandMenuOpening(object sender, RoutedEventArgs e)
		{
			FillContextMenu((ContextMenu)sender, frameNavigator.MenuItemsForPredefinedRHand);
		}

		void OnLeftHandMenuOpening(object sender, RoutedEventArgs e)
		{
			FillContextMenu((ContextMenu)sender, frameNavigator.MenuItemsForPredefinedLHand);
		}

		static void FillContextMenu(ContextMenu contextMenu, IEnumerable<FrameworkElement> menuItems)
		{
			// Clearing first keeps items from piling up when the menu is opened again.
			contextMenu.Items.Clear();
			foreach (FrameworkElement item in menuItems)
				contextMenu.Items.Add(item);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// Preview events tunnel from the window down, so this override runs ResetCapture
			// before any child element handles the input.
			ResetCapture();
			base.OnPreviewMouseDown(e);
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			ResetCapture();
			base.OnPreviewMouseUp(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			ResetCapture();
			base.OnPreviewKeyDown(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			// Deferred at Input priority, so the reset runs after the activation completes rather
			// than during it.
			this.Dispatcher.BeginInvoke(new Action(ResetCapture), DispatcherPriority.Input);
			base.OnActivated(e);
		}

		void OnPreviousClipClicked(object sender, RoutedEventArgs e)
		{
			// A beep means there is no context or no clip to move to. On success the toolbar radio
			// buttons are synced to the new clip.
			if (mocapContext != null && mocapContext.SelectPreviousClip())
			{
				UpdateModeRadioButtons();
				return;
			}
			System.Console.Beep();
		}

		void OnNextClipClicked(object sender, RoutedEventArgs e)
		{
			if (mocapContext != null && mocapContext.SelectNextClip())
			{
				UpdateModeRadioButtons();
				return;
			}
			System.Console.Beep();
		}

		void UpdateModeRadioButtons()
		{
			// Only RadioButton items advance the index; other toolbar items are skipped. For
			// example, with items [button, radio, separator, radio] and CurrentClipIndex 1, the
			// second radio button is checked and the first is unchecked.
			if (mocapContext != null && mocapContext.Project != null && mocapContext.Project.GetClips() != null)
			{
				int index = 0;
				foreach (object item in modeToolBar.Items)
				{
					RadioButton radioButton = item as RadioButton;
					if (radioButton == null)
						continue;
					radioButton.IsChecked = index++ == mocapContext.Project.CurrentClipIndex;
				}
			}
		}
	}
}
