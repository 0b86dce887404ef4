/*
 * Wires the main window's pose menus, recent-file lists, undo/redo commands, editor commit hooks
 * and layout persistence to the editing session. Pose files are read into PoseData and applied, or
 * taken from the clipboard pose and written out. Each loaded or saved path then goes into the
 * general recent-files list or into the right- or left-hand recent list, depending on whether
 * BoneHierarchy classifies the pose as a right- or left-hand pose for the session's character.
 * Every input event first commits pending edits to the session, and many handlers tolerate a null
 * session by beeping or doing nothing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics;
using evveTix.CharacterAnimation;
using cytaRia;

namespace App.Ui
{
	public sealed partial class MainWindow2 : Window
	{
		void ShowLoadPoseMenu() => RequestLoadPose(LookupStrings.Get(-1053680594));

		void ShowSavePoseMenu() => RequestSavePose(LookupStrings.Get(-1053680617));

		void RequestLoadPose(string fileName) =>
			DocumentPreviewWindow.Show(this, fileName, false, new Action<Exception>(ReportLoadError));

		void RequestSavePose(string fileName) =>
			DocumentPreviewWindow.Show(this, fileName, true, new Action<Exception>(ReportSaveError));

		void OpenHomepage(object sender, RoutedEventArgs e) =>
			Process.Start(new System.Diagnostics.ProcessStartInfo(LookupStrings.Get(-1053680635)));

		void OpenTutorials(object sender, RoutedEventArgs e) =>
			Process.Start(new System.Diagnostics.ProcessStartInfo(LookupStrings.Get(-1053680454)));

		void OpenSupport(object sender, RoutedEventArgs e) =>
			Process.Start(new System.Diagnostics.ProcessStartInfo(LookupStrings.Get(-1053680275)));

		void PopulateRecentFilesMenu(object sender, RoutedEventArgs e)
		{
			// The same handler can serve any ItemsControl, so the items are cleared and rebuilt on
			// each call rather than appended to.
			ItemCollection itemCollection = ((ItemsControl)sender).Items;

			itemCollection.Clear();
			recentFiles.FillMenu(itemCollection, new Action<dorvoVio.MruList.MruListEntry>(OpenRecentFile));

			// The separator and the clear-recent entry are added only when the sender is a
			// MenuItem, and the separator only when at least one recent entry was filled in above
			// it.
			if (sender is MenuItem)
			{
				if (itemCollection.Count > 0)
					itemCollection.Add(new Separator());

				itemCollection.Add(new MenuItem() {
					Header = LookupStrings.Get(-1053685617),
					Command = ClearRecentCommand
				});
			}
		}

		void OpenRecentFile(dorvoVio.MruList.MruListEntry entry)
		{
			// A missing file is reported and dropped from the list, so the stale entry does not
			// show up again the next time the menu is rebuilt.
			if (entry.FileExists)
			{
				LoadPoseFile(entry.FilePath);
				return;
			}

			Dialogs.ShowError(this, LookupStrings.Get(-1053680342), LookupStrings.Get(-1053685409) + entry.FilePath);
			recentFiles.RemoveByPath(entry.FilePath);
		}

		void OnLoadPose(object sender, RoutedEventArgs e)
		{
			FileDialog fileDialog = new FileDialog();
			bool? result;
			string fileName;

			// The dialog is disposed in the finally block before any file is read, so the result
			// and file name are copied out inside the try.
			try
			{
				fileDialog.Title = LookupStrings.Get(-1053680342);
				fileDialog.SetFilter(string.Format(LookupStrings.Get(-1053680372), PoseData.FileNameExtension));
				fileDialog.SetDefaultExtension(PoseData.FileNameExtension);

				result = fileDialog.ShowDialog(this);
				fileName = fileDialog.GetFileName();
			}
			finally { ((IDisposable)fileDialog).Dispose(); }

			// The result is a nullable bool, so comparing it with true treats both null and false
			// as a cancel.
			if (true == result)
				LoadPoseFile(fileName);
		}

		void LoadPoseFile(string fileName)
		{
			PoseData poseData = new PoseData();

			// ApplyPose sits inside the try, so a failure while parsing or while applying shows
			// the error and returns before the path is added to a recent list or the success
			// message appears.
			try { poseData.LoadFromXml(fileName); ApplyPose(poseData); }
			catch (Exception ex) { Dialogs.ShowError(this, LookupStrings.Get(-1053680342), LookupStrings.Get(-1053680146) + fileName + LookupStrings.Get(-1053622560) + ex.Message); return; }
			ApplyLoadedPose(fileName, poseData);
			Dialogs.ShowInfo(this, LookupStrings.Get(-1053680342), LookupStrings.Get(-1053680177));
		}

		void OnSavePose(object sender, RoutedEventArgs e)
		{
			// When no clipboard pose is available, the handler beeps and opens no dialog.
			PoseData poseData = GetClipboardPose();

			if (poseData == null) { Console.Beep(); return; }

			ExportDialog exportDialog = new ExportDialog();
			string fileName;
			try
			{
				exportDialog.Title = LookupStrings.Get(-1053680238);
				exportDialog.SetFilter(string.Format(LookupStrings.Get(-1053680372), PoseData.FileNameExtension));
				exportDialog.SetDefaultExtension(PoseData.FileNameExtension);

				if (true != exportDialog.ShowDialog(this))
					return;

				fileName = exportDialog.GetFileName();
			}
			finally { ((IDisposable)exportDialog).Dispose(); }

			try { poseData.SaveAsXml(fileName); }
			catch (Exception ex) { Dialogs.ShowError(this, LookupStrings.Get(-1053680238), LookupStrings.Get(-1053681030) + fileName + Environment.NewLine + ex.Message); return; }
			// A saved file is added to a recent list in the same way as a loaded one, so it can be
			// reopened from the menus.
			ApplyLoadedPose(fileName, poseData);
		}

		void LoadHandPoseEntry(dorvoVio.MruList.HandPoseMruListEntry entry, bool isRightHand)
		{
			if (entry.FileExists)
			{
				PoseData poseData = new PoseData();
				try { poseData.LoadFromXml(entry.FilePath); }
				catch (Exception ex) { Dialogs.ShowError(this, LookupStrings.Get(-1053681062), LookupStrings.Get(-1053680146) + entry.FilePath + Environment.NewLine + ex.Message); return; }

				// The pose must match the requested side for the session's character; a left-hand
				// file chosen from the right-hand list is rejected before anything is applied.
				if (!(isRightHand ? BoneHierarchy.IsRightHandPose(poseData, session.Character3D) : BoneHierarchy.IsLeftHandPose(poseData, session.Character3D)))
				{ Dialogs.ShowError(this, LookupStrings.Get(-1053681062), LookupStrings.Get(-1053681091)); return; }
				session.ApplyHandPose(poseData);
				// On success the path moves to the top of the list for the side that was
				// requested.
				AddRecentHandPose(isRightHand ? recentHandPoses : leftHandRecentPoses, entry.FilePath);
			}
			else
			{
				Dialogs.ShowError(this, LookupStrings.Get(-1053681062), LookupStrings.Get(-1053685409) + entry.FilePath);
				(isRightHand ? recentHandPoses : leftHandRecentPoses).RemoveByPath(entry.FilePath);
			}
		}

		/// <summary>
		/// The right-hand check runs first, so a pose that passes both checks is filed only under
		/// the right hand. A pose that matches neither hand goes to the general recent-files list.
		/// </summary>
		void ApplyLoadedPose(string fileName, PoseData poseData)
		{
			if (BoneHierarchy.IsRightHandPose(poseData, session.Character3D))
			{
				AddRecentHandPose(recentHandPoses, fileName);
				return;
			}

			if (BoneHierarchy.IsLeftHandPose(poseData, session.Character3D))
			{
				AddRecentHandPose(leftHandRecentPoses, fileName);
				return;
			}

			AddRecentPose(fileName);
		}

		void AddRecentPose(string fileName)
		{
			dorvoVio.MruList.MruListEntry mruListEntry = new dorvoVio.MruList.MruListEntry() {
				FilePath = fileName
			};

			// Removing the path before adding it keeps each path in the list at most once, and a
			// reopened file moves to the top instead of being duplicated.
			recentFiles.RemoveByPath(fileName);
			recentFiles.AddToTop(mruListEntry);
		}

		/// <summary>
		/// Static because the caller passes in the right- or left-hand list to update.
		/// </summary>
		static void AddRecentHandPose(RecentList<dorvoVio.MruList.HandPoseMruListEntry> list, string fileName)
		{
			dorvoVio.MruList.HandPoseMruListEntry hpe = new dorvoVio.MruList.HandPoseMruListEntry() {
				FilePath = fileName
			};

			list.RemoveByPath(fileName);
			list.AddToTop(hpe);
		}

		void BindHandPoseSources()
		{
			// Each hand gets its own menu source over its own list, with a separate callback per
			// side.
			handPosePanel.RHandCustomPosesSource = new MruMenuBuilder(recentHandPoses, new Action<dorvoVio.MruList.HandPoseMruListEntry>(OpenRecentPose));
			handPosePanel.LHandCustomPosesSource = new MruMenuBuilder(leftHandRecentPoses, new Action<dorvoVio.MruList.HandPoseMruListEntry>(OpenRecentPoseDeferred));
		}

		#region event handlers

		void OnEditorEvent(object sender, EventArgs e) => CommitChanges();

		/// <summary>
		/// Preview events tunnel from the window down, so pending edits are committed before any
		/// child control handles the click or key.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			CommitChanges();
			base.OnPreviewMouseDown(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			CommitChanges();
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// After a successful undo or redo, the toolbar radio buttons and the clothing and gender
		/// checks are re-synced to the session. With no session, or when nothing can be undone or
		/// redone, the handler beeps.
		/// </summary>
		void ExecuteUndo(object sender, RoutedEventArgs e) { if (session != null && session.Undo()) UpdateProjectRadioButtons(); else Console.Beep(); }
		void ExecuteRedo(object sender, RoutedEventArgs e) { if (session != null && session.Redo()) UpdateProjectRadioButtons(); else Console.Beep(); }

		void UpdateProjectRadioButtons()
		{
			if (session != null && session.Project != null && session.Project.Arrangement != null)
			{
				// The counter advances only for RadioButton items, so other toolbar items do not
				// shift the index. For example, with toolbar items [Button, Radio, Radio] and
				// ArrangementIndex 1, only the second radio button is checked.
				int currQ = 0;

				foreach (object arrangementItem in MainToolBar.Items)
				{
					if (arrangementItem is RadioButton radioButon)
						radioButon.IsChecked = currQ++ == session.Project.ArrangementIndex;
				}
			}

			// This runs even when there is no session or arrangement.
			SyncClothingAndGenderChecks();
		}

		void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = null != session ? session.IsUndoAvailable : false;
			// Marking the event handled stops the CanExecute query from routing further.
			e.Handled = true;
		}

		void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = null != session ? session.IsRedoAvailable : false;
			e.Handled = true;
		}

		void CommitChanges()
		{
			if (session != null)
				session.CommitChanges();
		}

		void OnSceneSelected(object sender, EyeDropperControl.EyeDropperEventArgs e)
		{
			// Scene selection is started before the viewport and scene are handed to the
			// eye-dropper arguments.
			session.BeginSceneSelection();
			e.SetViewport(previewViewbox);
			e.Scene = session.Scene;
		}

		void ResetHandPose(object sender, RoutedEventArgs e) => handPosePanel.ZoomIn();
		void ApplyHandPose(object sender, RoutedEventArgs e) => handPosePanel.ZoomOut();
		/// <summary>
		/// The FramesCount check keeps ScrollToFrame from being called when the session has no
		/// frames.
		/// </summary>
		void ShowCurrentFrame(object sender, RoutedEventArgs e) { if (session != null && session.FramesCount > 0) handPosePanel.ScrollToFrame(session.CurrentFrame); }
		void OnEmptyClick(object sender, RoutedEventArgs e) { }

		void RestoreColumnWidth()
		{
			int column = Grid.GetColumn(MainTabs);
			Grid grid = (Grid)MainTabs.Parent;
			// The column's current width is truncated to an int and passed with the same registry
			// key that StoreColumnWidth writes.
			int width = (int)grid.ColumnDefinitions[column].Width.Value;
			grid.ColumnDefinitions[column].Width = new GridLength(RegistryHelper.RestoreInt32Value(LookupStrings.Get(-1053681144), width));
		}

		void StoreColumnWidth(object sender, EventArgs e)
		{
			int column = Grid.GetColumn(MainTabs);
			Grid grid = (Grid)MainTabs.Parent;
			// ActualWidth is the rendered width, so the value saved is what the user last saw
			// after dragging the splitter.
			int width = (int)grid.ColumnDefinitions[column].ActualWidth;
			RegistryHelper.StoreValueForCurrentUser(LookupStrings.Get(-1053681144), width);
		}

		void OnSplitterSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
			{
				Grid grid = (Grid)sender;
				ColumnDefinition column = grid.ColumnDefinitions[1];
				// This caps column 1 at half the grid width, but never below its MinWidth. With a
				// width of 800 and MinWidth 200, MaxWidth becomes 400; with a width of 300, half
				// is 150, so MaxWidth stays at 200.
				column.MaxWidth = Math.Max(grid.ColumnDefinitions[1].MinWidth, e.NewSize.Width / 2d);
			}
		}

		void InvokeScriptHandler(object sender, RoutedEventArgs e)
		{
			Invoker invoker = ResourceAccess.GetInvoker();
			Stream stream = ResourceAccess.GetStream();
			// The window, the sender and the event args are passed along as the invocation's
			// arguments.
			invoker.Invoke(stream, "D-'8$9heDZ", new object[] { this, sender, e }, null, null);
		}
		#endregion
	}
}
