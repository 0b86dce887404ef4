/*
 * Connects the main editor window's menus, toolbar, drag-and-drop, hand-pose menus and undo/redo
 * to the shared mocapContext. CanExecute handlers read mocapContext, its project and its
 * descriptor to enable commands, and each marks the query handled. Dropped or opened files are
 * matched against a fixed order of file-type tests that picks an open delegate. Loaded or saved
 * poses are filed into one of three recent lists: right-hand, left-hand or general. Keyboard,
 * mouse and activation events call adtg before the base handling.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using cytaRia;
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;
using ixmeDex.MruList;
using zensaNix;

namespace ActorWardrobe
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	internal sealed partial class MainWindow2 : EditorWindowBase
	{

	#region Command bindings

		/// <summary>Command that checks for application updates.</summary>
		public ICommand CheckUpdateCommand
		{
			// Returns null while AppHost.wks() or its wkx() is null, so a binding has no command
			// until both exist.
			get
			{
				if (AppHost.wks() == null || AppHost.wks().wkx() == null)
				{
					return null;
				}
				return AppHost.wks().wkx().CheckForUpdateCommand;
			}
		}

		/// <summary>Command that confirms the installation of a downloaded update.</summary>
		public ICommand ConfirmUpdateCommand
		{
			get
			{
				if (AppHost.wks() == null || AppHost.wks().wkx() == null)
				{
					return null;
				}
				return AppHost.wks().wkx().ConfirmUpdateInstallationCommand;
			}
		}

		/// <summary>
		/// Builds a RoutedCommand that carries exactly one keyboard gesture, for example Ctrl+S
		/// from Key.S with ModifierKeys.Control.
		/// </summary>
		private static RoutedCommand CreateGestureCommand(Key key, ModifierKeys modifiers)
		{
			RoutedCommand command = new RoutedCommand();
			command.InputGestures.Add(new KeyGesture(key, modifiers));
			return command;
		}

		private void CanExecuteSave(object sender, CanExecuteRoutedEventArgs e)
		{
			// Short-circuit order keeps a null context or project from being dereferenced; the
			// project's own CanSave has the last word.
			e.CanExecute = ((mocapContext != null) && (mocapContext.Project != null)) && mocapContext.Project.CanSave;
			// Setting Handled stops the CanExecute query from routing further up the tree; every
			// handler here does the same.
			e.Handled = true;
		}

		private void CanExecuteHasFrames(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (mocapContext != null) && (mocapContext.Project != null) && (mocapContext.Project.FramesCount > 0);
			e.Handled = true;
		}

		private void CanExecuteIfNotLive(object sender, CanExecuteRoutedEventArgs e)
		{
			// A live session always disables the command; otherwise the project-validity rule
			// decides.
			if (mocapContext?.ProjectDescriptor?.IsLiveSession == true)
			{
				e.CanExecute = false;
				e.Handled = true;
				return;
			}
			CanExecuteProjectValid(sender, e);
		}

		private void CanExecuteProjectValid(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (mocapContext != null) && mocapContext.ProjectDescriptor.__nbac9c2f865c6146a20ce583f();
			e.Handled = true;
		}

		private void CanExecuteHasCharacter(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (mocapContext != null) && mocapContext.ProjectDescriptor.__nbac9c2f865c6146a20ce583f() && (mocapContext.Character3D != null);
			e.Handled = true;
		}

		private void CanExecuteHasPose(object sender, CanExecuteRoutedEventArgs e)
		{
			// Reads the clipboard on every CanExecute query, so the command enables as soon as a
			// pose is copied there.
			e.CanExecute = (mocapContext != null) && mocapContext.ProjectDescriptor.__nbac9c2f865c6146a20ce583f() && (GetPoseFromClipboard() != null);
			e.Handled = true;
		}

		#endregion

		private void OnCheckUpdateClick(object sender, RoutedEventArgs e)
		{
			ExportPanel.adcu();
		}

		/// <summary>
		/// Acts as a toggle: a running playback or processing is stopped, otherwise playback starts
		/// with the given region flag.
		/// </summary>
		private void ApplyPlaybackState(bool regionOfInterest)
		{
			if (mocapContext.IsPlayingOrProcessing)
			{
				mocapContext.StopAllTracking();
				return;
			}
			mocapContext.PlayRegionOfInterest(regionOfInterest);
		}

		private void ResetEditorLayout(object sender, RoutedEventArgs e)
		{
			mocapContext.ResetRegion();
			mocapContext.AnimationEditor.__n573847d3e4a11349a2712b31();
		}

		private void OnViewportBackgroundChanged(object sender, EventArgs e)
		{
			// Every scene change in these handlers is followed by the same AnimationEditor call.
			mocapContext.Scene.ShowBackground = adld.IsPressed;
			mocapContext.AnimationEditor.__n573847d3e4a11349a2712b31();
		}

		private void OnBackgroundColorChanged(object sender, RoutedEventArgs e)
		{
			// The sender must be a ColorPicker or the cast throws; its channels are copied into
			// SharpDX's byte constructor in R, G, B, A order.
			var color = ((ColorPicker) sender).Color;
			mocapContext.Scene.ViewportBackgroundColor = new SharpDX.Color(color.R, color.G, color.B, color.A);
			mocapContext.AnimationEditor.__n573847d3e4a11349a2712b31();
		}

		private void HandleNoOpOne(object sender, RoutedEventArgs e)
		{
		}
		private void HandleNoOpTwo(object sender, RoutedEventArgs e)
		{
		}
		private void HandleNoOpThree(object sender, RoutedEventArgs e)
		{
		}

		private void OnPoseSaveRequested(object sender, RoutedEventArgs e)
		{
			mocapContext.ExportCurrentFrameImage(this);
		}

		private void OnFileDrop(object sender, DragEventArgs e)
		{
			// Marked handled first so the drop never routes further, even when it is rejected.
			e.Handled = true;
			string filePath = GetDroppedFilePath(e);
			bool stopsCurrentWork;
			var action = GetOpenActionAndFlag(filePath, out stopsCurrentWork);
			
			if (action == null)
			{
				Console.Beep();
				return;
			}
			// Only project and camera files set the flag; for them ador() must return true or the
			// drop is abandoned.
			if (stopsCurrentWork && !ador())
			{
				return;
			}

			// Tracking stops before the open delegate is queued, and BeginInvoke runs it after
			// this drop handler returns.
			mocapContext.StopAllTracking();
			Dispatcher.BeginInvoke(action);
		}

		private void OnFileDragOver(object sender, DragEventArgs e)
		{
			string filePath = GetDroppedFilePath(e);
			var action = GetOpenAction(filePath);
			// The Copy effect is shown only if the source allows it; the AND with AllowedEffects
			// gives None otherwise.
			e.Effects = action == null ? DragDropEffects.None : e.AllowedEffects & DragDropEffects.Copy;
			e.Handled = true;
		}

		/// <summary>
		/// Yields a path only for exactly one dropped file; zero or several files, non-file data or
		/// any exception all give null.
		/// </summary>
		private static string GetDroppedFilePath(DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
					if (files != null)
					{
						if (files.Length == 1)
						{
							return files[0];
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		private Action GetOpenAction(string filePath)
		{
			bool stopsCurrentWork;
			return GetOpenActionAndFlag(filePath, out stopsCurrentWork);
		}

		/// <summary>
		/// Tests run in a fixed order and the first match wins, so a file matching several tests
		/// gets the earlier delegate. The delegate comes from a context holding this window and the
		/// path and is returned without being run; null or empty paths and unmatched files give
		/// null.
		/// </summary>
		private Action GetOpenActionAndFlag(string filePath, out bool stopsCurrentWork)
		{
			var context = new OpenActionContext();
			context.adwy = this;
			context.adwz = filePath;
	
			stopsCurrentWork = false;
	
			if (string.IsNullOrEmpty(context.adwz))
			{
				return null;
			}
			
			// Project and camera files are the only kinds that set stopsCurrentWork.
			if (MocapProject.mwc(context.adwz, true))
			{
				stopsCurrentWork = true;
				return context.adxa;
			}
	
			if (CameraHelpers.fqf(context.adwz))
			{
				stopsCurrentWork = true;
				return context.adxb;
			}
	
			if (IsFileNameMatch(context.adwz))
			{
				return context.adxc;
			}

			if (JointFiles.jtf(context.adwz))
			{
				return context.adxd;
			}

			if (ActorAppearance.IsFileNameOfActorAppearance(context.adwz))
			{
				return context.adxe;
			}
	
			if (BiomechEditor.IsFileNameOfProfile(context.adwz))
			{
				return context.adxf;
			}
	
			if (FileDialogDefaults.pxp.IsMatchExtension(context.adwz))
			{
				return context.adxg;
			}
	
			if (FileTypeRegistry.hxh.IsMatchExtension(context.adwz))
			{
				return context.adxh;
			}
	
			if (PoseFileTypes.fcp.IsMatchExtension(context.adwz))
			{
				return context.adxi;
			}
		
			return null;
		}

		private static bool IsFileNameMatch(string fileName)
		{
			var context = new NameMatchContext();
			context.adwt = fileName;
			// True when the context predicate adwu accepts any one of the five listed entries for
			// the stored name.
			return new[] { "|c[0]", "|c[11]", "|c[2]", "|c[10]", "|c[6]" }.Any(context.adwu);
		}

		private void RunActionOne(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[85]");
		}
		private void RunActionTwo(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[49]");
		}

		private void RunActionThree(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[50]");
		}
		private void RunActionFour(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[3]");
		}
		private void RunActionFive(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[28]");
		}

		private void RunActionSix(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[37]");
		}
		private void RunActionSeven(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[44]");
		}
		private void RunActionEight(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[31]");
		}
		private void RunActionNine(object sender, RoutedEventArgs e)
		{
			RunGuardedTask("|c[2]");
		}

		private void RunActionTen()
		{
			RunGuardedTask("|c[50]");
		}

		private void RunActionEleven()
		{
			RunGuardedTask("|c[14]");
		}
		private void RunActionTwelve()
		{
			RunGuardedTaskRaw("|c[25]");
		}

		/// <summary>
		/// Runs the task with flag false and shows the first unwrapped exception's message in a
		/// dialog; the Raw variant passes true and ShowError instead.
		/// </summary>
		private void RunGuardedTask(string task)
		{
			TaskRunner.abqb(this, task, false, (exc) =>
			{
				MessageService.eny(this, "|c[90]", exc.UnwrapOne().Message);
			});
		}
	
		private void RunGuardedTaskRaw(string task)
		{
			TaskRunner.abqb(this, task, true, ShowError);
		}

		private void OpenLinkOne(object sender, RoutedEventArgs e)
		{
			// Each link handler hands a fixed string to the shell through Process.Start.
			Process.Start(new ProcessStartInfo("|c[29]"));
		}
		private void OpenLinkTwo(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo("|c[71]"));
		}

		private void OpenLinkThree(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo("|c[68]"));
		}
		private void OpenLinkFour(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo("|c[53]"));
		}

		private void PopulateRecentMenu(object sender, RoutedEventArgs e)
		{
			// The list is rebuilt from scratch on every open, so no stale entries remain.
			ItemCollection items = ((ItemsControl) sender).Items;
			items.Clear();
			recentProjects.swx(items, OpenRecentEntry, int.MaxValue);
	
			if (sender is MenuItem)
			{
				// A separator goes in only when recent entries exist, and the clear item is added
				// only for MenuItem senders.
				if (items.Count > 0)
				{
					items.Add(new Separator());
				}
				items.Add(new MenuItem { Header = "|c[38]", Command = ClearRecentCommand });
			}
		}

		/// <summary>
		/// A missing file gets an error message and a swo call with its path instead of being
		/// loaded.
		/// </summary>
		private void OpenRecentEntry(MruListEntry entry)
		{
			if (entry.FileExists)
			{
				LoadPoseFile(entry.FilePath);
				return;
			}

			MessageService.eny(this, "|c[22]", "|c[19]" + entry.FilePath);
			recentProjects.swo(entry.FilePath);
		}

		private void OnOpenPoseFile(object sender, RoutedEventArgs e)
		{
			bool? result;
			string filePath;

			using (var dialog = FileOpenDialog.mso<FileType>(PoseFileTypes.fcp, "|c[42]"))
			{
				result = dialog.msv(this);
				filePath = dialog.msp();
			}
			if (result == true)
			{
				LoadPoseFile(filePath);
			}
		}

		private void LoadPoseFile(string filePath)
		{
			PoseData pose = new PoseData();
			try
			{
				pose.LoadFromXml(filePath);
				// Copying to the clipboard sits inside the try, so a failure in either step shows
				// one error and skips recording and the success message.
				CopyPoseToClipboard(pose);
			}
			catch (Exception exc)
			{
				MessageService.eny(this, "|c[22]", "|c[91]" + filePath + "|c[92]" + exc.UnwrapOne().Message);
				return;
			}
	
			RememberPose(filePath, pose);
			MessageService.eoa(this, "|c[22]", "|c[93]");
		}

		private void OnSavePose(object sender, RoutedEventArgs e)
		{
			// Saves the pose on the clipboard; with none there it only beeps.
			var sel = GetPoseFromClipboard();
			if (sel == null)
			{
				Console.Beep();
				return;
			}
			bool? result;
			string filePath;
			using (var dialog = FileSaveDialog.rar<FileType>(PoseFileTypes.fcp, "|c[41]"))
			{
				result = dialog.rbe(this);
				filePath = dialog.ras();
			}
			// A nullable result counts only when true, so null and false both cancel.
			if (result == true)
			{
				try
				{
					sel.SaveAsXml(filePath);
				}
				catch (Exception exc)
				{
					MessageService.eny(this, "|c[94]", "|c[95]" + filePath + Environment.NewLine + exc.UnwrapOne().Message);
					return;
				}
				RememberPose(filePath, sel);
			}
		}

		private void ApplyHandPose(TimelineClip clip, HandPoseMruListEntry entry, bool isRightHand)
		{
			if (entry.FileExists)
			{
				var pose = new PoseData();
				try
				{
					pose.LoadFromXml(entry.FilePath);
				}
				catch (Exception exc)
				{
					MessageService.eny(this, "|c[96]", "|c[91]" + entry.FilePath + Environment.NewLine + exc.UnwrapOne().Message);
					return;
				}

				// The right- or left-hand validator is chosen by isRightHand and checks the pose
				// against the current Character3D.
				if ((isRightHand && PoseDataValidator.vim(pose, mocapContext.Character3D)) || (!isRightHand && PoseDataValidator.vin(pose, mocapContext.Character3D)))
				{
					if (clip != null)
					{
						// With a clip, the current frame moves to its EndFrame first, so the pose
						// is applied at the clip's end.
						mocapContext.CurrentFrame = clip.EndFrame;
					}
					mocapContext.ApplyPoseData(pose);
					AddHandPoseEntry(isRightHand ? rightHandPoses : leftHandPoses, entry.FilePath);
					return;
				}
				MessageService.eny(this, "|c[96]", "|c[97]");
				return;
			}
			MessageService.eny(this, "|c[96]", "|c[19]" + entry.FilePath);
			(isRightHand ? rightHandPoses : leftHandPoses).swo(entry.FilePath);
		}

		/// <summary>
		/// The right-hand check comes first, so a pose passing both validators goes only to the
		/// right-hand list; one passing neither goes to the general recent list.
		/// </summary>
		private void RememberPose(string filePath, PoseData pose)
		{
			if (PoseDataValidator.vim(pose, mocapContext.Character3D))
			{
				AddHandPoseEntry(rightHandPoses, filePath);
				return;
			}

			if (PoseDataValidator.vin(pose, mocapContext.Character3D))
			{
				AddHandPoseEntry(leftHandPoses, filePath);
				return;
			}
	
			RememberPoseFile(filePath);
		}

		/// <summary>
		/// Calls swo before swp with the same path, the same pair AddHandPoseEntry uses on a hand
		/// list.
		/// </summary>
		private void RememberPoseFile(string filePath)
		{
			var descriptor = new MruListEntry { FilePath = filePath };
			recentProjects.swo(filePath);
			recentProjects.swp(descriptor);
		}

		private static void AddHandPoseEntry(MruCollection<HandPoseMruListEntry> list, string filePath)
		{
			var entry = new HandPoseMruListEntry { FilePath = filePath };
			list.swo(filePath);
			list.swp(entry);
		}

		// Assign the custom pose sources of the right and left hand context menus:
		private void BindHandPoseSources()
		{
			// The right hand uses ApplyPoseEntry while the left hand wraps ApplyHandPose with
			// isRightHand false.
			adle.RHandCustomPosesSource = new CustomPosesSource(rightHandPoses, ApplyPoseEntry);
			adle.LHandCustomPosesSource = new CustomPosesSource(leftHandPoses, (tlc, acp) => ApplyHandPose(tlc, acp, false));
		}

		private void OnRightHandMenuOpening(object sender, RoutedEventArgs e)
		{
			FillContextMenu((ContextMenu)sender, adle.MenuItemsForPredefinedRHand);
		}

		private void OnLeftHandMenuOpening(object sender, RoutedEventArgs e)
		{
			FillContextMenu((ContextMenu)sender, adle.MenuItemsForPredefinedLHand);
		}

		/// <summary>
		/// Clears the menu on every opening, then adds the predefined items in the order given.
		/// </summary>
		private static void FillContextMenu(ContextMenu menu, System.Collections.Generic.IEnumerable<FrameworkElement> items)
		{
			FrameworkElement element;
			menu.Items.Clear();
			foreach (var v in items)
			{
				element = v;
				menu.Items.Add(element);
			}
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// adtg runs before the base class handles the event, here and in the two overrides
			// below.
			adtg();
			base.OnPreviewMouseDown(e);
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			adtg();
			base.OnPreviewMouseUp(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			adtg();
			base.OnPreviewKeyDown(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			// Queued at Input priority, so adtg runs after activation handling rather than inside
			// it.
			Dispatcher.BeginInvoke(new Action(adtg), DispatcherPriority.Input);
			base.OnActivated(e);
		}

		private void OnUndoClick(object sender, RoutedEventArgs e)
		{
			// Beeps when there is no context or nothing was undone; after a successful undo the
			// mode radio buttons are resynced.
			if (mocapContext != null && mocapContext.TryUndo())
			{
				UpdateModeChecks();
			}
			else
			{
				Console.Beep();
			}
		}

		private void OnRedoClick(object sender, RoutedEventArgs e)
		{
			if (mocapContext != null && mocapContext.TryRedo())
			{
				UpdateModeChecks();
			}
			else
			{
				Console.Beep();
			}
		}

		/// <summary>
		/// Only RadioButtons are counted, so the nth RadioButton is checked when n equals
		/// Project.mtt: with items [RadioButton, Separator, RadioButton] and mtt 1, the second
		/// RadioButton is checked and the first unchecked.
		/// </summary>
		private void UpdateModeChecks()
		{
			RadioButton button = null;
			if (mocapContext != null && mocapContext.Project != null && mocapContext.Project.muk() != null)
			{
				int v = 0;
				foreach (var v0 in modeToolBar.Items)
				{
					var v1 = v0 as RadioButton;
					if (v1 == null)
					{
						continue;
					}
					button = v1;
					button.IsChecked = (v++) == mocapContext.Project.mtt;
				}
			}
		}

		private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (mocapContext != null) && mocapContext.IsUndoAvailable;
			e.Handled = true;
		}

		private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (mocapContext != null) && mocapContext.IsRedoAvailable;
			e.Handled = true;
		}
	}
}
