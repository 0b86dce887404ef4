/*
 * Runs the menu and toolbar handlers of the main editor window over its CaptureSession, held in
 * the field document. The guard methods (IsSessionIdle, HasOpenVideo, CanToggleNvAr) feed the
 * CanExecute handlers, and the click handlers check them again before acting. Opening a project
 * goes through ConfirmUnsavedChanges and LoadProject, which runs a ProjectLoader through
 * ActionRunner; OnProjectLoaded then updates the recent-files list, the view and the tab
 * selection. Tab selection and enabling are handled by SelectTabByName, SelectTabForElement and
 * UpdateTabsEnabled over the tab control airk.
 */
using ixmeDex;
using zensaNix;
using cytaRia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
namespace ActorSetupWizard
{
	/// <summary>
	/// Lógica de interacción para MainWindow3.xaml
	/// </summary>
	internal sealed partial class MainWindow3 : NotifyingWindow
	{
		/// <summary>
		/// Base guard for the other predicates: a null document counts as not idle, so every
		/// command that depends on this is disabled until a session exists.
		/// </summary>
		private bool IsSessionIdle()
		{
			CaptureSession session = this.document;
			return session != null && !session.IsProcessing;
		}

		private bool HasOpenVideo()
		{
			return this.IsSessionIdle() && this.document.IsVideoOpen;
		}

		/// <summary>
		/// Needs three things at once: an idle session, an open video, and the session reporting
		/// CanApplyNvAR.
		/// </summary>
		private bool CanToggleNvAr()
		{
			if (!this.IsSessionIdle())
			{
				return false;
			}
			if (this.document.IsVideoOpen)
			{
				return this.document.CanApplyNvAR;
			}
			return false;
		}

		/// <summary>
		/// WPF asks these handlers again when commands are requeried, which is why OnProjectLoaded
		/// calls CommandManager.InvalidateRequerySuggested once the state has changed.
		/// </summary>
		private void OnCanExecuteVideo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.HasOpenVideo();
		}

		private void OnCanExecuteNvAr(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.CanToggleNvAr();
		}

		private void OnCanExecuteIdle(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.IsSessionIdle();
		}

		/// <summary>
		/// The guard is checked again here, so a click arriving after the session changed does
		/// nothing instead of acting on a closed video.
		/// </summary>
		private void OnCloseVideoClick(object sender, RoutedEventArgs e)
		{
			if (this.HasOpenVideo())
			{
				this.document.dze();
			}
		}

		/// <summary>
		/// Unlike the other handlers, the layer handlers have no guard and need a non-null
		/// document.
		/// </summary>
		private void OnShowFirstLayer(object sender, RoutedEventArgs e)
		{
			this.document.dsr(CaptureSession.Layer.First, true);
		}

		private void OnHideFirstLayer(object sender, RoutedEventArgs e)
		{
			this.document.dsr(CaptureSession.Layer.First, false);
		}

		private void OnShowSecondLayer(object sender, RoutedEventArgs e)
		{
			this.document.dsr(CaptureSession.Layer.Second, true);
		}

		private void OnHideSecondLayer(object sender, RoutedEventArgs e)
		{
			this.document.dsr(CaptureSession.Layer.Second, false);
		}

		private void OnFinishRecordingClick(object sender, RoutedEventArgs e)
		{
			if (this.HasOpenVideo())
			{
				this.document.dzf();
			}
		}

		/// <summary>
		/// Each preset handler hands its AnimationPreset to the AnimationEditor and then unchecks
		/// airy.
		/// </summary>
		private void OnAnimationPreset0Click(object sender, RoutedEventArgs e)
		{
			this.document.AnimationEditor.__n28403c928f74d84b951e565c(AnimationPreset.Default);
			this.airy.IsChecked = false;
		}

		/// <summary>
		/// Does nothing while aiqu is disabled. Otherwise it checks aiqu and unchecks airy.
		/// </summary>
		public void SelectVideoMode()
		{
			if (this.aiqu.IsEnabled)
			{
				this.aiqu.IsChecked = true;
				this.airy.IsChecked = false;
			}
		}

		private void OnAnimationPreset1Click(object sender, RoutedEventArgs e)
		{
			this.document.AnimationEditor.__n28403c928f74d84b951e565c(AnimationPreset.Correction);
			this.airy.IsChecked = false;
		}

		private void OnAnimationPreset2Click(object sender, RoutedEventArgs e)
		{
			this.document.AnimationEditor.__n28403c928f74d84b951e565c(AnimationPreset.MarkerCorrection);
			this.airy.IsChecked = false;
		}

		private void OnAnimationPreset3Click(object sender, RoutedEventArgs e)
		{
			this.document.AnimationEditor.__n28403c928f74d84b951e565c(AnimationPreset.Animation);
			this.airy.IsChecked = false;
		}

		private void OnAnimationPreset4Click(object sender, RoutedEventArgs e)
		{
			this.document.AnimationEditor.__n28403c928f74d84b951e565c(AnimationPreset.CorrectionOnScene);
			this.airy.IsChecked = false;
		}

		private void OnSaveSnapshotClick(object sender, RoutedEventArgs e)
		{
			if (this.HasOpenVideo())
			{
				this.document.dyp();
			}
		}

		private void OnReprocessClick(object sender, RoutedEventArgs e)
		{
			if (this.HasOpenVideo())
			{
				this.document.dyo();
			}
		}

		private void OnResetClick(object sender, RoutedEventArgs e)
		{
			if (this.HasOpenVideo())
			{
				this.document.dys();
			}
		}

		/// <summary>
		/// Both playback handlers go through the stricter CanToggleNvAr guard, not HasOpenVideo.
		/// </summary>
		private void OnSetPlaybackOff(object sender, RoutedEventArgs e)
		{
			if (this.CanToggleNvAr())
			{
				this.document.dqh(false);
			}
		}

		private void OnSetPlaybackOn(object sender, RoutedEventArgs e)
		{
			if (this.CanToggleNvAr())
			{
				this.document.dqh(true);
			}
		}

		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			if (this.HasOpenVideo())
			{
				this.document.dyt();
			}
		}

		/// <summary>
		/// Calibration projects cycle through three states: Hidden→Skeleton→Detailed→Hidden. Other
		/// projects toggle between Hidden and Skeleton, and a Detailed value left over from
		/// calibration goes to Hidden.
		/// </summary>
		private void OnToggleSkeletonClick(object sender, RoutedEventArgs e)
		{
			if (this.document.Project.plg() == evveTix.MotionCapture.ProjectSubKind.Calibration)
			{
				switch (this.document.ShowSkeletonData)
				{
				case Display.SkeletonDisplayMode.Hidden:
					this.document.ShowSkeletonData = Display.SkeletonDisplayMode.Skeleton;
					break;
				case Display.SkeletonDisplayMode.Skeleton:
					this.document.ShowSkeletonData = Display.SkeletonDisplayMode.Detailed;
					break;
				default:
					this.document.ShowSkeletonData = Display.SkeletonDisplayMode.Hidden;
					break;
				}
			}
			else if (this.document.ShowSkeletonData == Display.SkeletonDisplayMode.Hidden)
			{
				this.document.ShowSkeletonData = Display.SkeletonDisplayMode.Skeleton;
			}
			else
			{
				this.document.ShowSkeletonData = Display.SkeletonDisplayMode.Hidden;
			}
		}

		/// <summary>
		/// Returns before any dialog opens if the user cancels at the unsaved-changes prompt. The
		/// dialog is disposed before the import starts, so only its result and the path are kept.
		/// </summary>
		private void OnImportClick(object sender, RoutedEventArgs e)
		{
			bool? flag = null;
			string text = null;
			if (!this.ConfirmUnsavedChanges())
			{
				return;
			}
			using (FileImportDialog dialog = FileImportDialog.ols(ExecutablePaths.spt, ResourceStrings4.GetString(-1721321101)))
			{
				flag = dialog.olz(this);
				text = dialog.olt();
			}
			// Imports only when the dialog result is true; false and null both skip the import.
			if (flag.GetValueOrDefault() && flag.HasValue)
			{
				this.ImportFile(text);
			}
		}

		/// <summary>
		/// Goes through the same confirmation, then calls dtm or dtj depending on whether the
		/// current project descriptor is a live session.
		/// </summary>
		private void OnLiveSessionClick(object sender, RoutedEventArgs e)
		{
			if (this.ConfirmUnsavedChanges())
			{
				if (this.document.Scene.ProjectDescriptor.IsLiveSession)
				{
					this.document.dtm(false);
				}
				else
				{
					this.document.dtj(false);
				}
			}
		}

		private void OnBrowseFileClick(object sender, RoutedEventArgs e)
		{
			bool expected = true;
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				DefaultExt = ResourceStrings4.GetString(-1721321197),
				Filter = ResourceStrings4.GetString(-1721321171),
				FilterIndex = 0
			};
			// A cancelled or closed dialog gives null, which GetValueOrDefault turns into false,
			// so dvq only receives a file the user picked.
			bool value = openFileDialog.ShowDialog(this).GetValueOrDefault();
			if (value == expected && value)
			{
				this.document.dvq(openFileDialog.FileName);
			}
		}

		/// <summary>
		/// Shown modally, owned by the document's main window, with dwj's result as its data
		/// context.
		/// </summary>
		private void OnShowProjectDialogClick(object sender, RoutedEventArgs e)
		{
			MainWindow2 dialog = new MainWindow2
			{
				Owner = this.document.MainWindow,
				DataContext = this.document.dwj()
			};
			dialog.ShowDialog();
		}

		public MruCollection<MruList.MruListEntry> GetRecentFiles()
		{
			return this.recentFiles;
		}

		/// <summary>
		/// Rebuilds the submenu each time it opens, so the entries match the list as it is now. qyu
		/// is passed the limit 10. The separator is added only when at least one entry was
		/// produced, and the final command item is always present.
		/// </summary>
		private void OnRecentMenuOpening(object sender, RoutedEventArgs e)
		{
			ItemCollection items = ((ItemsControl)sender).Items;
			items.Clear();
			this.recentFiles.qyu(items, this.OnRecentEntryClick, 10);
			if (items.Count > 0)
			{
				items.Add(new Separator());
			}
			MenuItem menuItem = new MenuItem
			{
				Header = ResourceStrings4.GetString(-1721320735),
				Command = dje_zCAUBUTXK_ejd
			};
			items.Add(menuItem);
		}

		/// <summary>
		/// An entry whose file no longer exists shows a message with the path and is passed to qyl,
		/// so it is not offered again.
		/// </summary>
		private void OnRecentEntryClick(MruList.MruListEntry entry)
		{
			if (entry.FileExists)
			{
				this.OpenFile(entry.FilePath);
				return;
			}
			Dialogs.fzd(this, ResourceStrings4.GetString(-1721320140), ResourceStrings4.GetString(-1721320706) + entry.FilePath);
			this.recentFiles.qyl(entry.FilePath);
		}

		private void OnOpenFileClick(object sender, RoutedEventArgs e)
		{
			bool? flag = null;
			string text = null;
			if (!this.ConfirmUnsavedChanges())
			{
				return;
			}
			using (FileImportDialog dialog = FileImportDialog.ols<MotionFileType>(FileTypes2.abva, ResourceStrings4.GetString(-1721320814)))
			{
				flag = dialog.olz(this);
				text = dialog.olt();
			}
			if (flag.GetValueOrDefault() && flag.HasValue)
			{
				this.LoadProject(text);
			}
		}

		internal void OpenFile(string path)
		{
			if (this.ConfirmUnsavedChanges())
			{
				this.LoadProject(path);
			}
		}

		/// <summary>
		/// Does nothing without a finished recording. Otherwise the recording's path is loaded only
		/// after the unsaved-changes check passes.
		/// </summary>
		private void OnRecordingFinished(object sender, EventArgs e)
		{
			if (this.document.LiveStatus.HasLastRecording)
			{
				string path = this.document.LiveStatus.LastRecordingResult.ylv();
				if (this.ConfirmUnsavedChanges())
				{
					this.LoadProject(path);
				}
			}
		}

		/// <summary>
		/// Calls dzm first, then runs ProjectLoader.RunImport through ActionRunner with a
		/// resource-string caption. The loader holds this window and the path.
		/// </summary>
		private void LoadProject(string path)
		{
			this.document.dzm();
			ActionRunner.ahzp(new ProjectLoader { editor = this, sourcePath = path }.RunImport, ResourceStrings4.GetString(-1721320896), true, true);
		}

		/// <summary>
		/// The order matters: the recent list and view are updated before tab and mode selection,
		/// and command states are requeried last so the buttons reflect the new document.
		/// </summary>
		private void OnProjectLoaded(object sender, EventArgs e)
		{
			this.AddRecentProject(this.document.Project.ProjectPath);
			this.RefreshView();
			this.SelectProjectTab();
			this.SelectVideoMode();
			this.IsVideoOpen = this.document != null && this.document.IsVideoOpen;
			CommandManager.InvalidateRequerySuggested();
		}

		private void SelectProjectTab()
		{
			string tabName = this.document.ProjectDescriptor.__n2162105b94a206dd0e800f0a();
			this.SelectTabByName(tabName);
		}

		private bool SelectTab(TabItem tab)
		{
			return this.SelectTabByName(tab?.Name);
		}

		/// <summary>
		/// Looks for a visible tab whose Name matches, ignoring case, and returns true if found. If
		/// none matches and the current selection is missing or hidden, the first visible tab is
		/// selected. In that case the result is true only if that tab's name matches. Example:
		/// asking for a collapsed tab while a hidden tab is selected picks the first visible tab
		/// and returns false. If the current selection is still visible, it is left as is and the
		/// result is false.
		/// </summary>
		internal bool SelectTabByName(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				foreach (TabItem item in airk.Items)
				{
					if (item != null && item.Visibility == Visibility.Visible && name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						airk.SelectedItem = item;
						return true;
					}
				}
			}
			if (!(airk.SelectedItem is TabItem tabItem) || tabItem.Visibility != Visibility.Visible)
			{
				foreach (TabItem item2 in airk.Items)
				{
					if (item2 != null && item2.Visibility == Visibility.Visible)
					{
						airk.SelectedItem = item2;
						return string.Equals(name, item2.Name, StringComparison.InvariantCultureIgnoreCase);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The walk starts at the parent, so the element itself is never tested. It stops at the
		/// first ancestor that is one of airk's items, and selects it as a tab if it is one.
		/// </summary>
		internal void SelectTabForElement(DependencyObject element)
		{
			DependencyObject dependencyObject = element;
			while (dependencyObject != null)
			{
				dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
				if (!airk.Items.Contains(dependencyObject))
				{
					continue;
				}
				SelectTab(dependencyObject as TabItem);
				break;
			}
		}

		/// <summary>
		/// In a live session, only the visibility of aisg and airr changes: both are collapsed
		/// while recording is in progress. Enabled states are left untouched. A null Project or
		/// descriptor gives a null flag and falls through to the processing rule.
		/// </summary>
		private void UpdateTabsEnabled()
		{
			bool? flag = this.document.Project?.ProjectDescriptor?.IsLiveSession;
			if (flag.GetValueOrDefault() && flag.HasValue)
			{
				this.SetTabVisibility(this.aisg, this.document.LiveStatus.InProgress);
				this.SetTabVisibility(this.airr, this.document.LiveStatus.InProgress);
				return;
			}
			// Outside live sessions, every tab is enabled exactly when the session is not
			// processing.
			if (!this.document.IsProcessing)
			{
				foreach (TabItem item in airk.Items)
				{
					this.SetTabEnabled(item, true);
				}
				return;
			}
			foreach (TabItem item2 in airk.Items)
			{
				this.SetTabEnabled(item2, false);
			}
		}

		/// <summary>
		/// The content is set as well as the header, so controls inside an already selected tab
		/// follow the same state.
		/// </summary>
		private void SetTabEnabled(TabItem tab, bool enabled)
		{
			tab.IsEnabled = enabled;
			if (tab.Content is UIElement uIElement)
			{
				uIElement.IsEnabled = enabled;
			}
		}

		/// <summary>
		/// A true argument hides the tab; false shows it.
		/// </summary>
		private void SetTabVisibility(TabItem tab, bool collapsed)
		{
			tab.Visibility = (collapsed ? Visibility.Collapsed : Visibility.Visible);
		}

		private void OnCalibrationTabChanged(object sender, EventArgs e)
		{
			this.SelectTab(this.ImportTab);
		}

		private void OnCaptureTabChanged(object sender, EventArgs e)
		{
			this.SelectTab(this.airr);
		}

		private void OnReviewTabChanged(object sender, EventArgs e)
		{
			this.SelectTab(this.aish);
		}

		/// <summary>
		/// Only paths accepted by AnimationFileChecker.pni are recorded. The path is first passed
		/// to qyl, the same call used to drop missing entries, so it is not listed twice. Then qym
		/// receives the new entry, and the path is also given to the Windows recent-files list.
		/// </summary>
		private void AddRecentProject(string path)
		{
			if (AnimationFileChecker.pni(path, false))
			{
				MruList.MruListEntry entry = new MruList.MruListEntry
				{
					FilePath = path
				};
				this.recentFiles.qyl(path);
				this.recentFiles.qym(entry);
				WindowsRecentFilesList.Add(path);
			}
		}

		/// <summary>
		/// A null document always allows the action to go ahead. dzm and ebm run before
		/// ProjectHasUnsavedChanges is read.
		/// </summary>
		private bool ConfirmUnsavedChanges()
		{
			if (this.document != null)
			{
				this.document.dzm();
				this.document.ebm();
				if (this.document.ProjectHasUnsavedChanges)
				{
					Dialogs.DialogOptions options = new Dialogs.DialogOptions();
					options.gao(this);
					options.gaq(ResourceStrings4.GetString(-1721320871));
					options.gau(ResourceStrings4.GetString(-1721320841));
					options.gas(ResourceStrings4.GetString(-1721320931));
					options.gbd().Add(Dialogs.DialogButton.gbt(ResourceStrings4.GetString(-1721320506), ResourceStrings4.GetString(-1721320503)));
					options.gbd().Add(new Dialogs.DialogButton(ResourceStrings4.GetString(-1721320452), ResourceStrings4.GetString(-1721320563)));
					options.gbd().Add(new Dialogs.DialogButton(ResourceStrings4.GetString(-1721261605), ResourceStrings4.GetString(-1721320532)));
					// Three buttons are added in order. Result 0 saves through OnSaveScene and
					// goes ahead, result 1 goes ahead without saving, and any other value, such as
					// closing the dialog, cancels with false.
					switch (Dialogs.fzj(options))
					{
					case 0:
						this.document.dzm();
						this.OnSaveScene(this, new RoutedEventArgs());
						break;
					case 1:
						break;
					default:
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The path is added to RecentFilesList only after a successful import. A failure is shown
		/// in a dialog and not rethrown.
		/// </summary>
		private void ImportFile(string path)
		{
			this.document.dzm();
			try
			{
				this.document.__nfe0644481ea6195f4a7db99b(path);
				RecentFilesList.zys(path);
			}
			catch (FileNotFoundException ex)
			{
				string message = string.Format(ResourceStrings4.GetString(-1721307333), ex.FileName, ex.Message);
				Dialogs.fzd(this, ResourceStrings4.GetString(-1721308955), message);
			}
			catch (Exception exception)
			{
				string message = string.Format(ResourceStrings4.GetString(-1721307333), path, exception.UnwrapOne().Message);
				Dialogs.fzd(this, ResourceStrings4.GetString(-1721308955), message);
			}
		}

		/// <summary>
		/// dth and ear run in sequence inside one try. If dth throws, ear is skipped and the error
		/// is shown in a dialog.
		/// </summary>
		private void OpenProjectFile(string fileName)
		{
			this.document.dzm();
			try
			{
				this.document.dth(fileName, false);
				this.document.ear(false);
			}
			catch (Exception exception)
			{
				string message = string.Format(ResourceStrings4.GetString(-1721307333), fileName, exception.UnwrapOne().Message);
				Dialogs.fzd(this, ResourceStrings4.GetString(-1721308955), message);
			}
		}
	}
}
