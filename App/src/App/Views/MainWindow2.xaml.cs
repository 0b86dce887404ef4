namespace App.Views
{
	internal sealed partial class MainWindow2 : ExportWindow, System.Windows.Markup.IComponentConnector
	{
		private void OnEditTabLoaded(object sender, System.EventArgs e)
		{
			this.SelectTab(this.sceneControlTab);
		}

		private void OnAnimationTabLoaded(object sender, System.EventArgs e)
		{
			this.SelectTab(this.transferTab);
		}

		private void AddRecentFile(string path)
		{
			// Only project files go into the list; other openable files are skipped without error.
			if (!MotionProject.IsProjectFileExtension(path, false))
			{
				return;
			}
			ixmeDex.MruList.MruListEntry mruListEntry = new ixmeDex.MruList.MruListEntry
			{
				FilePath = path
			};
			// Removing the path first keeps each path in the list only once, so reopening a file
			// moves it rather than duplicating it.
			this._mruList.Remove(path);
			this._mruList.Add(mruListEntry);
			zensaNix.WindowsRecentFilesList.Add(path);
		}

		private bool ConfirmSaveChanges()
		{
			// Tracking is stopped and undo history cleared before the unsaved check, so even a
			// cancelled prompt leaves the undo history empty.
			if (this.session != null)
			{
				this.session.StopTracking();
				this.session.ResetUndoHistory();
				if (this.session.ProjectHasUnsavedChanges)
				{
					global::MessageDialog.DialogOptions options = new global::MessageDialog.DialogOptions();
					options.SetOwner(this);
					options.SetTitle(ResourceStrings4.GetString(-194586282));
					options.SetMainInstruction(ResourceStrings4.GetString(-194586244));
					options.SetContent(ResourceStrings4.GetString(-194586222));
					options.GetButtons().Add(global::MessageDialog.DialogButton.CreateCommandButton(ResourceStrings4.GetString(-194586165), ResourceStrings4.GetString(-194586170)));
					options.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194586127), ResourceStrings4.GetString(-194586622)));
					options.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194520981), ResourceStrings4.GetString(-194586591)));
					// A null result means the dialog was dismissed without a button; that counts
					// as cancel, so the caller aborts.
					int? choice = global::MessageDialog.ShowTaskDialog(options);
					if (!choice.HasValue)
					{
						return false;
					}
					// Choice indices follow the order the buttons were added: 0 saves, 1 discards,
					// anything else cancels.
					switch (choice.GetValueOrDefault())
					{
						case 0:
							this.session.StopTracking();
							// Returns true after saving even if the save is declined or fails,
							// since SaveProject reports nothing back.
							this.SaveProject(this, new System.Windows.RoutedEventArgs());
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

		private void OpenProjectFile(string path)
		{
			this.session.StopTracking();
			try
			{
				this.session.OpenAnimationFile(path);
				FileDialogHelper.SaveLastDirectory(path);
			}
			catch (System.IO.FileNotFoundException ex)
			{
				string mess = string.Format(ResourceStrings4.GetString(-194597786), ex.FileName, ex.Message);
				global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194597736), mess);
			}
			catch (System.Exception ex)
			{
				// UnwrapOne strips one wrapper layer so the message shown is the inner cause.
				string mess2 = string.Format(ResourceStrings4.GetString(-194597786), path, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
				global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194597736), mess2);
			}
		}

		private void LoadProjectFile(string path)
		{
			this.session.StopTracking();
			try
			{
				// Any failure while switching state or resuming playback is shown to the user
				// instead of propagating.
				this.session.DispatchStateChange(path, false);
				this.session.Play(false);
			}
			catch (System.Exception ex)
			{
				string mess = string.Format(ResourceStrings4.GetString(-194597786), path, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
				global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194597736), mess);
			}
		}

		private void RefreshCameraList()
		{
			// Characters are rebuilt first so both toolbars match the newly loaded scene.
			this.RefreshCharacterList();
			this.cameraToolBar.Items.Clear();
			System.Windows.Style style = (System.Windows.Style)base.Resources[MainWindow2.RadioStyleKey];
			int num = 0;
			// Each button stores its camera index in DataContext; OnCameraSelected casts it back
			// to int, so it must stay a boxed int.
			while (num < this.session.Scene.Cameras.Count)
			{
				System.Windows.Controls.RadioButton radioButton = new System.Windows.Controls.RadioButton
				{
					Style = style,
					DataContext = num,
					ToolTip = string.Format(ResourceStrings4.GetString(-194586526), num + 1),
					IsChecked = new bool?(num == 0)
				};
				radioButton.Click += new System.Windows.RoutedEventHandler(this.OnCameraSelected);
				this.cameraToolBar.Items.Add(radioButton);
				num++;
			}
			this.session.SelectCamera(0);
			this.cameraDragLabel.Viewport = this.session.Scene;
			this.backgroundPanel.Viewport = this.session.Scene;
			this.cameraDragHandle.Viewport = this.session.Scene;
			this.cameraLabel.Viewport = this.session.Scene;
			// The four-way mode and resetCharacterButton are shown only for a single camera with a non-depth video
			// texture.
			if (this.session.Scene.Cameras.Count >= 2)
			{
				this.ModeRadioFour.Visibility = System.Windows.Visibility.Collapsed;
				this.resetCharacterButton.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				if (this.session.VideoTexture != null && !this.session.Scene.IsDepthVideo)
				{
					this.ModeRadioFour.Visibility = System.Windows.Visibility.Visible;
					this.resetCharacterButton.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					this.ModeRadioFour.Visibility = System.Windows.Visibility.Collapsed;
					this.resetCharacterButton.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
			this.session.AnimationEditor.Refresh();
			this.sceneControlPanel.UpdateCalibrationWarning();
			this.analysisTabHost.UpdateButtonStates();
			this.biomechTabHost.UpdateVisibility();
			this.poseControl.RefreshProjectState();
		}

		private void OnCameraSelected(object sender, System.Windows.RoutedEventArgs e)
		{
			foreach (System.Windows.Controls.RadioButton current in System.Linq.Enumerable.OfType<System.Windows.Controls.RadioButton>(this.cameraToolBar.Items))
			{
				// Buttons are checked by hand so only the clicked one stays on, regardless of
				// style grouping.
				current.IsChecked = new bool?(current == sender);
			}
			int num = (int)((System.Windows.Controls.RadioButton)sender).DataContext;
			this.session.SelectCamera(num);
			this.session.AnimationEditor.Refresh();
		}

		private void RefreshCharacterList()
		{
			this.characterToolBar.Items.Clear();
			System.Windows.Style style = (System.Windows.Style)base.Resources[MainWindow2.RadioStyleKey];
			int num = 0;
			while (num < this.session.CharacterCount)
			{
				System.Windows.Controls.RadioButton radioButton = new System.Windows.Controls.RadioButton
				{
					Style = style,
					DataContext = num,
					ToolTip = string.Format(ResourceStrings4.GetString(-194586486), num + 1),
					IsChecked = new bool?(num == 0)
				};
				radioButton.Click += new System.Windows.RoutedEventHandler(this.OnCharacterSelected);
				this.characterToolBar.Items.Add(radioButton);
				num++;
			}
		}

		private void OnCharacterSelected(object sender, System.Windows.RoutedEventArgs e)
		{
			foreach (System.Windows.Controls.RadioButton current in System.Linq.Enumerable.OfType<System.Windows.Controls.RadioButton>(this.characterToolBar.Items))
			{
				current.IsChecked = new bool?(current == sender);
			}
			int num = (int)((System.Windows.Controls.RadioButton)sender).DataContext;
			this.session.SelectedCharacterIndex = num;
		}

		private void SaveProject(object sender, System.Windows.RoutedEventArgs e)
		{
			// A project that has never been saved falls through to Save As to get a path.
			if (!this.session.Project.HasProjectPath())
			{
				this.SaveProjectAs(sender, e);
				return;
			}
			// Playback is paused during saving and resumed only if it was running before.
			bool isPlaying = this.session.IsPlaying;
			this.session.Pause();
			if (this.session.QueryExternalState())
			{
				StatusWindow.ShowAndInvoke(new System.Action(() => this.session.NotifyFlagChanged(false)), ResourceStrings4.GetString(-194596395), true, true);
			}
			if (isPlaying)
			{
				this.session.Play(false);
			}
		}

		private void SaveProjectAs(object sender, System.Windows.RoutedEventArgs e)
		{
			MainWindow2.ProjectPathHandler handler = new MainWindow2.ProjectPathHandler();
			handler.Editor = this;
			bool isPlaying = this.session.IsPlaying;
			this.session.Pause();
			ProjectFileType fileType = this.session.Project.GetProjectFormat();
			// With no known project format there is nothing to save to, so the user only hears a
			// beep; playback is not resumed on this path.
			if (fileType == null)
			{
				System.Console.Beep();
				return;
			}
			if (this.session.QueryExternalState())
			{
				bool? flag;
				using (FileSaveDialogWrapper dialog = FileSaveDialogWrapper.Create(fileType, ResourceStrings4.GetString(-194586469)))
				{
					dialog.SetInitialDirectory(this.session.Project.GetExpectedProjectPath());
					flag = dialog.ShowDialog(this);
					// The file name is read before the dialog is disposed, even when the dialog
					// was cancelled.
					handler.ProjectPath = dialog.GetFileName();
				}
				if (flag.GetValueOrDefault())
				{
					StatusWindow.ShowAndInvoke(new System.Action(handler.RemoveProject), ResourceStrings4.GetString(-194596395), true, true);
					// The recent list takes the project's path after the save, not the raw dialog
					// name.
					this.AddRecentFile(this.session.Project.ProjectPath);
				}
			}
			if (isPlaying)
			{
				this.session.Play(false);
			}
		}

		private void ResetProject(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!this.ConfirmSaveChanges())
			{
				return;
			}
			this.session.Reload(false);
		}

		private void OpenProjectWithDialog(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!this.ConfirmSaveChanges())
			{
				return;
			}
			bool? flag;
			string path;
			using (FileOpenDialogWrapper dialog = FileOpenDialogWrapper.Create(FileTypes3.PrimaryFileTypes, ResourceStrings4.GetString(-194586443)))
			{
				flag = dialog.ShowDialog(this);
				path = dialog.GetFileName();
			}
			if (flag.GetValueOrDefault())
			{
				this.LoadProjectFile(path);
			}
		}

		private void ForwardEditCommand(object sender, System.Windows.RoutedEventArgs e)
		{
			this.skeletonTabHost.OnOpenProfileClick(sender, e);
		}

		private void ForwardPasteCommand(object sender, System.Windows.RoutedEventArgs e)
		{
			this.skeletonTabHost.OnMenuOpened(sender, e);
		}

		private void OnClipCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.skeletonTabHost.ExportClip(e.Parameter as evveTix.CharacterAnimation.TimelineClip);
		}

		private void OnExportClipExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ExportVideo(e.Parameter as evveTix.CharacterAnimation.TimelineClip, false);
		}

		private void OnExportClipCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Clip export is enabled only while a video is open; ExportVideo checks the same
			// again.
			e.CanExecute = this.session != null && this.session.IsVideoOpen;
		}

		private void ExportVideo(evveTix.CharacterAnimation.TimelineClip clip, bool clean)
		{
			// The state is created before the guard so the progress callback can carry the file
			// name.
			MainWindow2.UiDispatchState state = new MainWindow2.UiDispatchState();
			state.Owner = this;
			if (this.session == null || !this.session.IsVideoOpen)
			{
				return;
			}
			evveTix.Video.AviEncodingSettings aviEncodingSettings = VideoEncodingDialog.ShowEncodingSettings(this);
			if (aviEncodingSettings != null)
			{
				bool? flag;
				string name;
				using (FileSaveDialogWrapper dialog = FileSaveDialogWrapper.Create(FileDialogDefaults.avi, ResourceStrings4.GetString(-194586388)))
				{
					name = this.session.GetClipDescription(clip);
					dialog.SetInitialDirectory(FileDialogDefaults.avi.SetExtension(name + ResourceStrings4.GetString(-194555507)));
					flag = dialog.ShowDialog(this);
					state.FilePath = dialog.GetFileName();
				}
				if (flag.GetValueOrDefault())
				{
					// Set before exporting; on failure a refresh is queued to restore the window.
					this.DisableResizeOnWindows8();
					try
					{
						// The clean path gets no progress callback, unlike the normal export.
						if (!clean)
						{
							this.session.ExportVideo(state.FilePath, clip, aviEncodingSettings, new System.Action<bool>(state.Post));
						}
						else
						{
							this.session.ExportCleanVideo(state.FilePath, clip, aviEncodingSettings);
						}
					}
					catch (System.Exception ex)
					{
						this.QueueRefresh();
						string mess = string.Format(ResourceStrings4.GetString(-194595960), state.FilePath, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
						global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194614244), mess);
					}
				}
			}
		}

		private void ExportVideoWithoutAudio(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ExportVideo(e.Parameter as evveTix.CharacterAnimation.TimelineClip, true);
		}

		private void ShowFileOptions(string path)
		{
			string extension = System.IO.Path.GetExtension(path);
			// The open-with-OS button is shown disabled when no program is registered for the
			// extension.
			bool flag = cytaRia.RegistryHelper.GetExtensionOpenCommand(extension) != null;
			global::MessageDialog.DialogOptions options = new global::MessageDialog.DialogOptions();
			options.SetTitle(ResourceStrings4.GetString(-194585852));
			options.SetMainInstruction(ResourceStrings4.GetString(-194585833));
			options.SetContent(string.Format(ResourceStrings4.GetString(-194585803), path));
			System.Collections.Generic.IList<global::MessageDialog.DialogButton> buttons = options.GetButtons();
			global::MessageDialog.DialogButton value;
			if (!flag)
			{
				value = new global::MessageDialog.DialogButton();
				value.SetDescription(ResourceStrings4.GetString(-194592414));
				value.SetText(string.Format(ResourceStrings4.GetString(-194592387), extension));
				value.IsEnabled = false;
			}
			else
			{
				value = new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194592414), ResourceStrings4.GetString(-194585741));
			}
			buttons.Add(value);
			options.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194592280), ResourceStrings4.GetString(-194585690)));
			options.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194592723), ResourceStrings4.GetString(-194585643)));
			options.GetButtons().Add(global::MessageDialog.DialogButton.CreateCommandButton(ResourceStrings4.GetString(-194592654), ResourceStrings4.GetString(-194592640)));
			int? choice = global::MessageDialog.ShowTaskDialog(options);
			if (!choice.HasValue)
			{
				return;
			}
			// Indices match the order the buttons were added; the last button and dismissal do
			// nothing.
			switch (choice.GetValueOrDefault())
			{
				case 0:
					cytaRia.FileUtils.OpenByOS(path);
					return;
				case 1:
					cytaRia.FileUtils.OpenContainingFolder(path);
					return;
				case 2:
					zensaNix.ClipboardHelper.TrySetText(path);
					return;
			}
		}

		private void OnExitClick(object sender, System.Windows.RoutedEventArgs e)
		{
			base.Close();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// A declined save prompt cancels closing; updater and recent-file sync run only when
			// the window really closes.
			if (!this.ConfirmSaveChanges())
			{
				e.Cancel = true;
			}
			if (!e.Cancel)
			{
				MainApplication.GetCurrent().GetAutoUpdater().OnAppExiting();
				this.SyncRecentFiles();
			}
			base.OnClosing(e);
		}

		private void CopyPoseToClipboard(evveTix.CharacterAnimation.PoseData pose)
		{
			// A beep signals either no pose to copy or a clipboard failure.
			if (pose != null && zensaNix.ClipboardHelper.TrySetCustomData<evveTix.CharacterAnimation.PoseData>(pose))
			{
				return;
			}
			System.Console.Beep();
		}

		private evveTix.CharacterAnimation.PoseData GetPoseFromClipboard()
		{
			evveTix.CharacterAnimation.PoseData result;
			// The Try result is ignored; result is expected null when the clipboard holds no pose,
			// which callers treat as failure.
			zensaNix.ClipboardHelper.TryGetCustomData<evveTix.CharacterAnimation.PoseData>(out result);
			return result;
		}

		private void OnCopyCurrentPose(object sender, System.Windows.RoutedEventArgs e)
		{
			evveTix.CharacterAnimation.PoseData pose = this.session.GetCurrentPoseData();
			this.CopyPoseToClipboard(pose);
		}

		private void OnCopyPoseWithoutCamera(object sender, System.Windows.RoutedEventArgs e)
		{
			// The two flags choose which parts go into the pose; the other copy handlers use the
			// other combinations.
			evveTix.CharacterAnimation.PoseData pose = this.session.GetSelectedBonePoseData(true, false);
			this.CopyPoseToClipboard(pose);
		}

		private void OnCopyPoseWithCamera(object sender, System.Windows.RoutedEventArgs e)
		{
			evveTix.CharacterAnimation.PoseData pose = this.session.GetSelectedBonePoseData(true, true);
			this.CopyPoseToClipboard(pose);
		}

		private void OnCopyCameraPose(object sender, System.Windows.RoutedEventArgs e)
		{
			evveTix.CharacterAnimation.PoseData pose = this.session.GetSelectedBonePoseData(false, true);
			this.CopyPoseToClipboard(pose);
		}

		private void OnPastePose(object sender, System.Windows.RoutedEventArgs e)
		{
			evveTix.CharacterAnimation.PoseData pose = this.GetPoseFromClipboard();
			if (pose != null && this.session.ApplyPoseData(pose))
			{
				return;
			}
			System.Console.Beep();
		}

		private void OnPastePoseReplace(object sender, System.Windows.RoutedEventArgs e)
		{
			evveTix.CharacterAnimation.PoseData pose = this.GetPoseFromClipboard();
			if (pose != null && this.session.ApplyPoseToRegion(pose))
			{
				return;
			}
			System.Console.Beep();
		}

		private void OnUndoExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.session.CopyRightHandToLeft();
		}

		private void OnRedoExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.session.CopyLeftHandToRight();
		}

		private void OnResetViewClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.session.ResetCurrentFrame();
		}

		private void OnResetCharacterClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.session.ReflectSelectedBone();
		}

		public bool IsVideoOpen
		{
			get
			{
				// The getter reads IsMenuBiomechEnableChecked while the setter writes IsMenuBiomechEnableCheckedKey; the two fields are used as
				// they stand here.
				return (bool)this.GetValue(MainWindow2.IsMenuBiomechEnableChecked);
			}
			private set
			{
				base.SetValue(MainWindow2.IsMenuBiomechEnableCheckedKey, value);
			}
		}

		private void OnCopyImageClick(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Media.Imaging.BitmapSource bitmapSource = this.session.GetVideoFrameBitmap();
			if (bitmapSource == null || !zensaNix.ClipboardHelper.TrySetImage(bitmapSource))
			{
				System.Console.Beep();
			}
		}

		private void OnCopyBackgroundClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// The background is taken only if an entry exists for the current camera index;
			// otherwise the user hears a beep.
			bool flag = this.session != null && this.session.Scene != null && this.session.Scene.PrimaryBackground != null && this.session.Scene.CurrentCameraIndex >= 0 && this.session.Scene.PrimaryBackground.Length > this.session.Scene.CurrentCameraIndex;
			System.Windows.Media.Imaging.BitmapSource bitmapSource = flag ? evveTix.SharpDXIntegration.BitmapTextureConverter.Convert(this.session.Scene.PrimaryBackground[this.session.Scene.CurrentCameraIndex]) : null;
			if (bitmapSource == null || !zensaNix.ClipboardHelper.TrySetImage(bitmapSource))
			{
				System.Console.Beep();
			}
		}

		private void OnHelpAboutClick(object sender, System.Windows.RoutedEventArgs e)
		{
			object[] args = new object[] { this, sender, e };
			ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "g:\"H!Yd(M*", args);
		}

		private void OnHelpManualClick(object sender, System.Windows.RoutedEventArgs e)
		{
			object[] args = new object[] { this, sender, e };
			ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "Ha^AlYd(M(", args);
		}

		private void OnHelpSupportClick(object sender, System.Windows.RoutedEventArgs e)
		{
			object[] args = new object[] { this, sender, e };
			ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "bI4jgYd(M.", args);
		}

		private void OnHelpFeedbackClick(object sender, System.Windows.RoutedEventArgs e)
		{
			object[] args = new object[] { this, sender, e };
			ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "qR3iAYd(M5", args);
		}

		private void SaveProjectFileAs(object sender, System.Windows.RoutedEventArgs e)
		{
			bool? flag;
			string fileName;
			using (FileSaveDialogWrapper dialog = FileSaveDialogWrapper.Create(FileTypes.TertiaryFileType, ResourceStrings4.GetString(-194586090)))
			{
				string name = this.session.GetClipDescription(null);
				// The suggested file name comes from the whole-project description, as null is
				// passed for the clip.
				dialog.SetInitialDirectory(FileTypes.TertiaryFileType.SetExtension(name));
				flag = dialog.ShowDialog(this);
				fileName = dialog.GetFileName();
			}
			if (!flag.GetValueOrDefault())
			{
				return;
			}
			try
			{
				// Passing true here and false in ExportProjectFile is the only difference between
				// the two saves.
				this.session.Project.SaveProjectXml(fileName, true);
			}
			catch (System.Exception ex)
			{
				string mess = string.Format(ResourceStrings4.GetString(-194597786), fileName, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
				global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586032), mess);
			}
		}

		private void ExportProjectFile(object sender, System.Windows.RoutedEventArgs e)
		{
			bool? flag;
			string fileName;
			using (FileSaveDialogWrapper dialog = FileSaveDialogWrapper.Create(FileTypes.PrimaryFileGroup, ResourceStrings4.GetString(-194586012)))
			{
				string name = this.session.GetClipDescription(null);
				dialog.SetInitialDirectory(FileTypes.PrimaryFileType.SetExtension(name));
				flag = dialog.ShowDialog(this);
				fileName = dialog.GetFileName();
			}
			if (!flag.GetValueOrDefault())
			{
				return;
			}
			try
			{
				this.session.Project.SaveProjectXml(fileName, false);
			}
			catch (System.Exception ex)
			{
				string mess = string.Format(ResourceStrings4.GetString(-194597786), fileName, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
				global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194585956), mess);
			}
		}

		private void OpenProjectFileClick(object sender, System.Windows.RoutedEventArgs e)
		{
			bool? flag;
			string path;
			using (FileOpenDialogWrapper dialog = FileOpenDialogWrapper.Create(FileTypes.AllFileGroup, ResourceStrings4.GetString(-194585948)))
			{
				flag = dialog.ShowDialog(this);
				path = dialog.GetFileName();
			}
			if (!flag.GetValueOrDefault())
			{
				return;
			}
			this.OpenProjectPath(path);
		}

		private void OpenProjectPath(string path)
		{
			// Loading needs the tab named by sceneControlTab; if it cannot be selected the open is refused
			// with a beep.
			if (!this.SelectTab(this.sceneControlTab))
			{
				System.Console.Beep();
				return;
			}
			try
			{
				this.session.LoadProjectFile2(path);
				// The toolbars are rebuilt only after a successful load, so a failed load keeps
				// the old lists.
				this.RefreshCameraList();
			}
			catch (System.Exception ex)
			{
				string mess = string.Format(ResourceStrings4.GetString(-194597786), path, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
				global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194597736), mess);
			}
		}

		private void OnSceneScaleChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			// Scale is applied to the scene before the editor refreshes, so the editor reads the
			// new scale.
			this.session.Scene.UpdateProjection();
			this.session.AnimationEditor.End();
		}
	}
}
