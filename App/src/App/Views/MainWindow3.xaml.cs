/*
 * Handles part of a main window's UI events and routes them to the editor session. A name text box
 * commits or reverts its binding from the keyboard, and CanExecute handlers enable commands
 * according to the session's project, descriptor, character and clipboard pose. File drops are
 * mapped by ResolveDropAction to a TimelineCommands method chosen by file type. Pose files are
 * loaded from XML into the clipboard or saved from it, then recorded in one of three recent lists
 * picked by PoseMatcher against the current character. The two hand lists also back the playback's
 * hand pose sources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;
using dorvoVio.MruList;


namespace App.Views
{
	internal sealed partial class MainWindow3 : ObservableDialog
	{
		private void FocusNameBox(object s, ExecutedRoutedEventArgs e)
		{
			nameTextBox.Focus();
		}

		private void OnNameBoxGotFocus(object s, RoutedEventArgs e)
		{
			// Calls lpe on the session before selecting all the text, so focusing the box also
			// runs that session step.
			editorSession.lpe();
			nameTextBox.SelectAll();
		}

		private void OnNameBoxLostFocus(object s, RoutedEventArgs e)
		{
			// isReady is set only while OnNameBoxKeyDown runs. If focus leaves because of Enter or
			// Escape, the push is skipped here because the key handler already pushed or reverted
			// the text.
			if (!isReady)
				nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
		}

		private void OnNameBoxKeyDown(object sender, KeyEventArgs e)
		{
			// The previous flag value is kept so the finally block restores it even if a binding
			// update throws.
			bool hold = isReady;
			try
			{
				isReady = true;
				switch (e.Key)
				{
					case Key.Return:
						// Enter pushes the typed text to the source, then moves focus to the next
						// element.
						nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
						nameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						break;
					case Key.Escape:
						// Escape reloads the text from the source, discarding the edit. Moving
						// focus with the flag set keeps the lost-focus handler from pushing
						// anything.
						nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
						nameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						break;
				}
			}
			finally
			{
				isReady = hold;
			}
		}


		public ICommand CheckForUpdateCommand
		{ 
			get
			{
				// Returns null, so no command is bound, when qmc() or its qmh() result is null.
				// qmc() is called up to three times per get.
				if (AppHelper.qmc() == null || AppHelper.qmc().qmh() == null)
					return null;
				return AppHelper.qmc().qmh().CheckForUpdateCommand;
			}
		}
		public ICommand ConfirmUpdateCommand
		{
			get
			{
				if (AppHelper.qmc() == null || AppHelper.qmc().qmh() == null)
					return null;
				return AppHelper.qmc().qmh().ConfirmUpdateInstallationCommand;
			}
		}

		/// <summary>
		/// Builds a RoutedCommand with exactly one key gesture, so the command can be raised by
		/// that key combination.
		/// </summary>
		private static RoutedCommand CreateKeyCommand(Key key, ModifierKeys modifiers)
		{
			RoutedCommand command = new RoutedCommand();
			command.InputGestures.Add(new KeyGesture(key, modifiers));
			return command;
		}

		private void CanExecuteSave(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute =
			editorSession != null &&
			editorSession.Project != null &&
			editorSession.Project.CanSave;
			// Marking the event handled stops the CanExecute query from routing further up the
			// element tree.
			e.Handled = true;
		}

		private void CanExecuteHasFrames(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute =
			editorSession != null && editorSession.Project != null && editorSession.Project.FramesCount > 0;
			e.Handled = true;
		}

		private void CanExecuteWithDescriptor(object sender, CanExecuteRoutedEventArgs e)
		{
			// Unlike the save and frames checks, ProjectDescriptor is used without its own null
			// check.
			e.CanExecute = editorSession != null && editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8();
			e.Handled = true;
		}

		private void CanExecuteHasCharacter(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute =
			editorSession != null &&
			editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8() &&
			editorSession.Character3D != null;
			e.Handled = true;
		}

		private void CanExecuteHasPose(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute =
			editorSession != null &&
			editorSession.ProjectDescriptor.__n4ae911e0b3a98caffd02f6d8() &&
			GetPoseFromClipboard() != null;
			e.Handled = true;
		}

		private void OnTimelineRefresh(object sender, RoutedEventArgs e)
		{
			analysisView.RunRecordedBatch();
		}

		private void HandlePlaybackChanged(bool value)
		{
			// While playing or processing, the value is ignored and lpe is called. Otherwise the
			// value is passed to lqe.
			if (editorSession.IsPlayingOrProcessing)
			{
				editorSession.lpe();
			}
			else
			{
				editorSession.lqe(value);
			}
		}

		private void OnResetAnimation(object sender, RoutedEventArgs e)
		{
			editorSession.lpl();
			// The same animation editor call follows the background change below, after the scene
			// is updated.
			editorSession.AnimationEditor.__nbdeca9d7cd8300d04be79082();
		}

		private void OnViewportBackgroundChanged(object s, RoutedEventArgs e)
		{
			// The sender must be a ColorMenuItem, or the cast throws. Its channels are copied one
			// by one into a SharpDX.Color for the scene.
			var clr = ((ColorMenuItem)s).Color;
			editorSession.Scene.ViewportBackgroundColor = new SharpDX.Color(clr.R, clr.G, clr.B, clr.A);
			editorSession.AnimationEditor.__nbdeca9d7cd8300d04be79082();
		}

		void OnPlaceholderClick1(object s, RoutedEventArgs e)
		{

		}

		void OnPlaceholderClick2(object s, RoutedEventArgs e)
		{

		}

		void OnPlaceholderClick3(object s, RoutedEventArgs e)
		{
		}

		void OnAttachToWorkspace(object sender, RoutedEventArgs e)
		{
			editorSession.lrf(this);
		}

		private void OnFileDrop(object sender, DragEventArgs e)
		{
			// The drop is marked handled before any check, so it doesn't route further even when
			// it is rejected with a beep.
			e.Handled = true;
			var sourceName = GetDroppedFileName(e);

			bool hardwareBreak;
			Action act = ResolveDropAction(sourceName, out hardwareBreak);
			if (act == null)
			{
				System.Console.Beep();
				return;
			}
			// hardwareBreak is true only for pose and project files. Those first ask
			// ConfirmSaveChanges, and declining cancels the drop.
			if (hardwareBreak && !ConfirmSaveChanges()) return;
			editorSession.lpe();
			// The action is queued on the dispatcher, so it runs after the drop event has
			// returned.
			this.Dispatcher.BeginInvoke(act);
		}

		private void OnFileDragOver(object sender, DragEventArgs e)
		{
			var sourceName = GetDroppedFileName(e);
			var act = ResolveDropAction(sourceName);
			// Masking Copy with AllowedEffects yields None when the drag source doesn't allow
			// copying, even for a recognised file.
			e.Effects = act == null ? DragDropEffects.None : DragDropEffects.Copy & e.AllowedEffects;
			e.Handled = true;
		}

		private static string GetDroppedFileName(DragEventArgs e)
		{
			string[] names = null;
			string result = null;
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					names = e.Data.GetData(DataFormats.FileDrop) as string[];
					// Only a drop of exactly one file gives a name. Two or more files give null,
					// and so does any exception reading the data object.
					if (names != null && names.Length == 1)
						result = names[0];
				}
			}
			catch (Exception) { }
			return result;
		}

		private Action ResolveDropAction(string path)
		{
			bool dummy;
			// The two overloads share one chain of checks. This one is used during drag-over,
			// where only whether an action exists matters.
			return ResolveDropAction(path, out dummy);
		}
		private Action ResolveDropAction(string path, out bool hardwareBreak)
		{
			// The commands object carries the path and this window into whichever of its methods
			// is returned.
			var commands = new TimelineCommands();
			commands.abba = path;
			commands.abaz = this;

			hardwareBreak = false;
			if (string.IsNullOrEmpty(path))
				return null;

			// The first matching check wins, so order matters. A path accepted by
			// PoseFileRecognizer is handled as a pose even if a later extension group would also
			// match it.
			if (PoseFileRecognizer.udc(path, true))
			{
				hardwareBreak = true;
				return new Action(commands.ActivateItem);
			}
			else if (ProjectFileRecognizer.sjq(path))
			{
				hardwareBreak = true;
				return new Action(commands.SelectItem);
			}
			else if (IsAnimationFileName(path))
				return new Action(commands.ApplyItemSetting);
			else if (MotionFileRecognizer.nsb(path))
				return new Action(commands.MoveItemUp);
			else if (ActorAppearance.IsFileNameOfActorAppearance(path))
				return new Action(commands.MoveItemDown);
			else if (evveTix.Biomech.Editor.BiomechEditor.IsFileNameOfProfile(path))
				return new Action(commands.DuplicateItem);
			else if (((FileTypesGroupOfT<FileType>)ModelFileTypes.enz).IsMatchExtension(path))
				return new Action(commands.abbh);
			else if (((FileTypesGroupOfT<FileType>)SceneFileTypes.uhb).IsMatchExtension(path))
				return new Action(commands.abbi);
			else if (((FileTypesGroupOfT<FileType>)PoseFileTypes.szb).IsMatchExtension(path))
				return new Action(commands.abbj);
			// An unrecognised type returns null: drag-over shows no effect, and a drop beeps.
			return null;
		}

		private static bool IsAnimationFileName(string path)
		{
			var matcher = new ExtensionMatcher();
			matcher.abbr = path;
			string[] extensions = new string[]
			{
				StringTable.pxg(1111058442),
				StringTable.pxg(1111058495),
				StringTable.pxg(1111058453),
				StringTable.pxg(1111058484),
				StringTable.pxg(1111059424)
			};
			// Any stops at the first of the five extension strings that matcher.abbs accepts for
			// the stored path.
			return extensions.Any(matcher.abbs);
		}

		private void OnRunAction1(object sender, RoutedEventArgs e)
		{
			// Each numbered handler passes a different StringTable string to RunActionSafely and
			// differs in nothing else.
			RunActionSafely(StringTable.pxg(1110996948));
		}

		private void OnRunAction2(object sender, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996875));
		}

		private void OnRunAction3(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996800));
		}

		private void OnRunAction4(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996795));
		}

		private void OnRunAction5(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996710));
		}

		private void OnRunAction6(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996692));
		}

		private void OnRunAction7(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996671));
		}

		private void OnRunAction8(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996627));
		}

		private void OnRunAction9(object s, RoutedEventArgs e)
		{
			RunActionSafely(StringTable.pxg(1110996586));
		}

		private void RunActionPrimary()
		{
			RunActionSafely(StringTable.pxg(1110996551));
		}

		private void RunActionSecondary()
		{
			RunActionSafely(StringTable.pxg(1110996571));
		}

		private void RunActionTertiary()
		{
			// This is the only action that goes through RunActionAndRefresh, which passes true and
			// ShowError instead of false and the inline error lambda.
			RunActionAndRefresh(StringTable.pxg(1110996532));
		}

		private void RunActionSafely(string path)
		{
			XpsDocumentViewerWindow.ShowDocument(this, path, false, ex =>
				DialogService.xxi(this, StringTable.pxg(1111070016), ExceptionExtensions.UnwrapOne(ex).Message));
		}

		private void RunActionAndRefresh(string path)
		{
			XpsDocumentViewerWindow.ShowDocument(this, path, true, ShowError);
		}

		private void OnOpenLink1(object s, RoutedEventArgs e)
		{
			// Each link handler starts a process from a StringTable string, with no error handling
			// around Process.Start.
			Process.Start(new ProcessStartInfo(StringTable.pxg(1110996482)));
		}

		private void OnOpenLink2(object s, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(StringTable.pxg(1110997455)));
		}

		private void OnOpenLink3(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(StringTable.pxg(1110997402)));
		}

		private void OnRecentMenuOpening2(object s, RoutedEventArgs e)
		{
			var items = ((ItemsControl)s).Items;
			// The menu is cleared and rebuilt on every opening, so it reflects the list's current
			// state.
			items.Clear();
			recentProjectsList.fde(items, m =>
				{
					// A missing file is reported, then passed to fcx on the list, instead of being
					// loaded.
					if (m.FileExists)
						LoadPose(m.FilePath);
					else
					{
						DialogService.xxi(this, StringTable.pxg(1110997343),
							StringTable.pxg(1110995952) + m.FilePath);
						recentProjectsList.fcx(m.FilePath);
					}
				}, int.MaxValue);
			// The separator and open-dialog entry are added only when the sender is a MenuItem.
			// The separator appears only if there are recent items above it.
			if(s is MenuItem)
			{
				if (items.Count > 0)
					items.Add(new Separator());
				var _openDialogItem = new MenuItem()
				{
					Header = StringTable.pxg(1110994971),
					Command = LoopCommand
				};
				items.Add(_openDialogItem);
			}
		}

		private void OnOpenPoseFile(object s, RoutedEventArgs e)
		{
			bool? result;
			string fileName;
			using (var iwd = FileSelectionDialog.dqm<FileType>(
				(FileTypesGroupOfT<FileType>)PoseFileTypes.szb, StringTable.pxg(1110997305)))
			{
				result = iwd.dqt(this);
				// The file name is read before the dialog is disposed. A null result, such as a
				// closed dialog, counts as not confirmed.
				fileName = iwd.dqn();
			}
			if (result.GetValueOrDefault(false))
				LoadPose(fileName);
		}

		private void LoadPose(string path)
		{
			var pd = new PoseData();
			try
			{
				pd.LoadFromXml(path);
				CopyPoseToClipboard(pd);
			}
			catch (Exception ex)
			{
				DialogService.xxi(this,
					StringTable.pxg(1110997343),
					StringTable.pxg(1110997238)
					+ path
					+ StringTable.pxg(1111038357)
					+ ExceptionExtensions.UnwrapOne(ex).Message);
				// Returning here skips recording the path and the success message, so a failed
				// load leaves the recent lists unchanged.
				return;
			}
			RecordRecentPose(path, pd);
			DialogService.xxj(this, StringTable.pxg(1110997343),
				StringTable.pxg(1110997207));
		}

		private void OnSavePose(object s, RoutedEventArgs e)
		{
			var cl = GetPoseFromClipboard();
			// Without a pose on the clipboard there is nothing to save, so the handler beeps and
			// opens no dialog.
			if (cl == null)
			{
				Console.Beep();
				return;
			}
			bool? result;
			string fileName;
			using (var iwd = SaveFileDialog.kph<FileType>(
				(FileTypesGroupOfT<FileType>)PoseFileTypes.szb, StringTable.pxg(1110997138)))
			{
				result = iwd.kpu(this);
				fileName = iwd.kpi();
			}
			if (result.GetValueOrDefault(false))
			{
				try
				{
					cl.SaveAsXml(fileName);
				}
				catch (Exception ex)
				{
					DialogService.xxi(this,
						StringTable.pxg(1110997113),
						StringTable.pxg(1110997073) +
						fileName +
						Environment.NewLine +
						ExceptionExtensions.UnwrapOne(ex).Message);
					return;
				}
				// Reached only after a successful write, so a failed save is never recorded.
				RecordRecentPose(fileName, cl);
			}
		}

		private void ApplyHandPose(TimelineClip tlClip, HandPoseMruListEntry poseEntry, bool rightHand)
		{
			if (poseEntry.FileExists)
			{
				var pd = new PoseData();
				try
				{
					pd.LoadFromXml(poseEntry.FilePath);
				}
				catch (Exception ex)
				{
					DialogService.xxi(this, StringTable.pxg(1110997041), StringTable.pxg(1110997238)
						+ poseEntry.FilePath + System.Environment.NewLine
					+ ExceptionExtensions.UnwrapOne(ex).Message);
					return;
				}
				// The right hand is checked with nea and the left with neb. A pose that fails the
				// check for the chosen hand is rejected with a message.
				if (
					(rightHand && PoseMatcher.nea(pd, editorSession.Character3D))
					||
					(!rightHand && PoseMatcher.neb(pd, editorSession.Character3D))
					)
				{
					// With a clip, the current frame moves to the clip's EndFrame before lpi, so
					// the pose goes in at that frame.
					if (tlClip != null)
						editorSession.CurrentFrame =
						tlClip.EndFrame;
					editorSession.lpi(pd);
					RecordRecentHandPose(rightHand ? recentPosesList : recentHandPosesList, poseEntry.FilePath);
				}
				else
					DialogService.xxi(this, StringTable.pxg(1110997041), StringTable.pxg(1110997004));
			}
			else
			{
				// A missing file is reported and passed to fcx on the list for that hand:
				// recentPosesList for right, recentHandPosesList for left.
				DialogService.xxi(this, StringTable.pxg(1110997041), StringTable.pxg(1110995952) + poseEntry.FilePath);
				(rightHand ? recentPosesList : recentHandPosesList).fcx(poseEntry.FilePath);
			}
		}

		private void RecordRecentPose(string path, PoseData pd)
		{
			// nea is tested first, so a pose accepted by both checks goes to recentPosesList. A
			// pose accepted by neither goes to the general recent list.
			if (PoseMatcher.nea(pd, editorSession.Character3D))
				RecordRecentHandPose(recentPosesList, path);
			else if (PoseMatcher.neb(pd, editorSession.Character3D))
				RecordRecentHandPose(recentHandPosesList, path);
			else
				RecordRecentFile(path);
		}
		private void RecordRecentFile(string path)
		{
			var pertyType = new MruListEntry();
			pertyType.FilePath = path;
			var mle = pertyType;
			// fcx with the path always precedes fcy with the new entry, on the same list.
			recentProjectsList.fcx(path);
			recentProjectsList.fcy(mle);
		}

		private static void RecordRecentHandPose(MruListStore<HandPoseMruListEntry> recentHandPoses, string path)
		{
			var pertyType = new HandPoseMruListEntry();
			pertyType.FilePath = path;
			var mle = pertyType;
			recentHandPoses.fcx(path);
			recentHandPoses.fcy(mle);
		}

		private void InitializeHandPoseSources()
		{
			// The right-hand source uses LoadHandPose. The left-hand source wraps ApplyHandPose
			// with rightHand false.
			playback.RHandCustomPosesSource = new HandPoseSource(recentPosesList, LoadHandPose);
			playback.LHandCustomPosesSource = new HandPoseSource(recentHandPosesList,
				(tlClip, pose) => ApplyHandPose(tlClip, pose, false));
		}

		private void OnRightHandMenuOpening(object sender, RoutedEventArgs e)
		{
			var ctxMenu = (ContextMenu)sender;
			PopulateContextMenu(ctxMenu, playback.MenuItemsForPredefinedRHand);
		}

		private void OnLeftHandMenuOpening(object sender, RoutedEventArgs e)
		{
			var ctxMenu = (ContextMenu)sender;
			PopulateContextMenu(ctxMenu, playback.MenuItemsForPredefinedLHand);
		}

		private static void PopulateContextMenu(ContextMenu ctxMenu, IEnumerable<FrameworkElement> items)
		{
			// Clearing first means each opening shows only the playback's current predefined
			// items, with no copies from earlier openings.
			ctxMenu.Items.Clear();
			foreach (var item in items)
				ctxMenu.Items.Add(item);

		}
	}
}
