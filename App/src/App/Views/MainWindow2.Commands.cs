using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using cytaRia;

using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;

using ixmeDex.MruList;

namespace App.Views
{
    internal sealed partial class MainWindow2 : ExportWindow
    {
        /// <summary>
        /// Scale changes can fire before the session exists; without session there is no scene to
        /// update.
        /// </summary>
        private void OnSceneScaleChanged2(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (session == null)
                return;

            session.Scene.UpdateProjection();
            session.Scene.NotifyStateChanged();
            session.AnimationEditor.End();
        }

        /// <summary>
        /// If the tab cannot be selected, the file is not loaded and only a beep signals it.
        /// </summary>
        private void OpenInImportPanel(string filePath)
        {
            if (!SelectTab(clothingTab))
            {
                System.Console.Beep();
                return;
            }

            clothingView.LoadActor(filePath);
        }

        private void OpenInMotionPanel(string filePath)
        {
            if (!SelectTab(MotionTab))
            {
                System.Console.Beep();
                return;
            }

            MotionPanel.ProcessPath(filePath);
        }

        /// <summary>
        /// Switches to the export tab and loads the profile into its panel, poseControl.
        /// </summary>
        private void OpenInExportPanel(string filePath)
        {
            if (!SelectTab(ExportTab))
            {
                System.Console.Beep();
                return;
            }

            poseControl.LoadProfile2(filePath);
        }

        #region Buttons commands

        private void OpenHelpPage(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-194585878)));
        }

        private void OpenForumPage(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-194587384)));
        }

        private void HandleDefaultOperation(object sender, RoutedEventArgs e)
        {
            RunDefaultOperation();
        }

        private void HandleSecondaryOperation(object sender, RoutedEventArgs e)
        {
            RunSecondaryOperation();
        }

        private void StopSession2(object sender, RoutedEventArgs e)
        {
            session.UpdateAnimationPose();
        }

        /// <summary>
        /// Toggles the floor-adjust mode. Entering it remembers the previous mode in animationMode and
        /// unchecks that mode's button; clicking again while already in this mode only re-checks
        /// the remembered button and does not call SetMode.
        /// </summary>
        private void SelectModeFive(object sender, RoutedEventArgs e)
        {
            if (session.AnimationEditor.GetSelection() != AnimationMode.FloorAdjust)
            {
                animationMode = session.AnimationEditor.GetSelection();
                session.AnimationEditor.SetSelection(AnimationMode.FloorAdjust);
                GetModeButton(animationMode).IsChecked = false;
                return;
            }

            GetModeButton(animationMode).IsChecked = true;
        }

        /// <summary>
        /// Same toggle pattern as the floor-adjust handler, for jump mode; both share animationMode, so
        /// entering one from the other remembers the other as the previous mode.
        /// </summary>
        private void SelectModeSix(object sender, RoutedEventArgs e)
        {
            if (session.AnimationEditor.GetSelection() != AnimationMode.Jump)
            {
                animationMode = session.AnimationEditor.GetSelection();
                session.AnimationEditor.SetSelection(AnimationMode.Jump);
                GetModeButton(animationMode).IsChecked = false;
                return;
            }

            GetModeButton(animationMode).IsChecked = true;
        }

        /// <summary>
        /// Any mode not listed falls back to the select-mode button, so callers always get a
        /// non-null button.
        /// </summary>
        private ToggleButton GetModeButton(AnimationMode mode)
        {
            switch (mode)
            {
                case AnimationMode.Select:
                    return ModeRadioZero;
                case AnimationMode.Move:
                    return ModeRadioOne;
                case AnimationMode.Rotate:
                    return ModeRadioTwo;
                case AnimationMode.Scale:
                    return ModeRadioThree;
                case AnimationMode.Pose:
                    return ModeRadioFour;
                case AnimationMode.FloorAdjust:
                    return modeFiveToggle;
                case AnimationMode.Jump:
                    return modeSixToggle;
            }
            return ModeRadioZero;
        }

        /// <summary>
        /// The idle actions do nothing without a session or while processing is in progress.
        /// </summary>
        private void RunIdleActionOne(object sender, RoutedEventArgs e)
        {
            if (session == null || session.IsProcessing)
            {
                return;
            }

            session.IncreaseFilterPasses();
        }

        private void RunIdleActionTwo(object sender, RoutedEventArgs e)
        {
            if (session == null || session.IsProcessing)
            {
                return;
            }

            session.ResetLightPosition();
        }

        private void RunIdleActionThree(object sender, RoutedEventArgs e)
        {
            if (session == null || session.IsProcessing)
            {
                return;
            }

            session.DecreaseFilterPasses();
        }

        /// <summary>
        /// Tracking failures are shown in an error box with the message of the unwrapped exception
        /// instead of propagating to the event loop.
        /// </summary>
        private void RunActionWithErrorBox(object sender, RoutedEventArgs e)
        {
            if (session == null || session.IsProcessing)
            {
                return;
            }

            try
            {
                session.StartTracking();
            }
            catch (Exception ex)
            {
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194552319), ExceptionExtensions.UnwrapOne(ex).Message);
            }
        }

        private void RunSecondActionWithErrorBox(object sender, RoutedEventArgs e)
        {
            if (session == null || session.IsProcessing)
            {
                return;
            }

            try
            {
                session.TrackAndReport();
            }
            catch (Exception ex)
            {
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194552319), ExceptionExtensions.UnwrapOne(ex).Message);
            }
        }

        private void FocusNameBox(object sender, ExecutedRoutedEventArgs e)
        {
            nameTextBox.Focus();
        }

        private void ResetAndSelectName(object sender, RoutedEventArgs e)
        {
            session.StopTracking();
            nameTextBox.SelectAll();
        }

        /// <summary>
        /// modeLocked is true while a key in the name box is being handled; the commit is skipped then,
        /// so focus moving away during Return or Escape does not push the text a second time or
        /// overwrite a reverted value.
        /// </summary>
        private void CommitNameIfEdited(object sender, RoutedEventArgs e)
        {
            if (!modeLocked)
            {
                nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Return pushes the edited text to the source, Escape reloads it from the source; both
        /// then move focus on. The previous flag value is restored in finally so nested or throwing
        /// handling leaves it consistent.
        /// </summary>
        private void OnNameKeyDown(object sender, KeyEventArgs e)
        {
            bool wasHandlingKey = modeLocked;
            modeLocked = true;
            try
            {
                switch (e.Key)
                {
                    case Key.Return:
                        nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                        nameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        break;
                    case Key.Escape:
                        nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                        nameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        break;
                }
            }
            finally
            {
                modeLocked = wasHandlingKey;
            }
        }

        #endregion

        #region Other commands

        /// <summary>
        /// Both update commands are null when there is no current application or auto-updater.
        /// </summary>
        public ICommand CheckForUpdateCommand => MainApplication.GetCurrent()?.GetAutoUpdater()?.CheckForUpdateCommand;

        public ICommand ConfirmUpdateCommand => MainApplication.GetCurrent()?.GetAutoUpdater()?.ConfirmUpdateInstallationCommand;

        private static RoutedCommand CreateShortcutCommand(Key k, ModifierKeys mk)
        {
            var command = new RoutedCommand();
            command.InputGestures.Add(new KeyGesture(k, mk));
            return command;
        }

        private void CanSaveProject(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (session != null) && (session.Project != null) && (session.Project.CanSave);
            e.Handled = true;
        }

        private void CanUseFrames(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (session != null) && (session.Project != null) && (session.Project.FramesCount > 0);
            e.Handled = true;
        }

        /// <summary>
        /// Live sessions block the command outright; otherwise the ordinary descriptor check
        /// decides.
        /// </summary>
        private void CanRunOutsideLiveSession(object sender, CanExecuteRoutedEventArgs e)
        {
            var projectDescriptor = session?.ProjectDescriptor;
            if (projectDescriptor?.IsLiveSession == true)
            {
                e.CanExecute = false;
                e.Handled = true;
                return;
            }

            CanRunWhenDescriptorValid(sender, e);
        }

        /// <summary>
        /// session.ProjectDescriptor is dereferenced without a null check once session is present.
        /// </summary>
        private void CanRunWhenDescriptorValid(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (session != null) && session.ProjectDescriptor.IsAutoRefreshEnabled();
            e.Handled = true;
        }

        private void CanUseCharacter(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (session != null) && session.ProjectDescriptor.IsAutoRefreshEnabled() && session.Character3D != null;
            e.Handled = true;
        }

        /// <summary>
        /// Enabled only when a pose can be read from the clipboard, so this check runs on every
        /// command re-query.
        /// </summary>
        private void CanUseTargetModel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (session != null) && session.ProjectDescriptor.IsAutoRefreshEnabled()
                && (GetPoseFromClipboard() != null);
            e.Handled = true;
        }

        private void ResetMotionPanel(object sender, RoutedEventArgs e)
        {
            MotionPanel.ResetBatch();
        }

        /// <summary>
        /// Acts as a toggle: if playing or processing, it stops and ignores value; only when idle
        /// does it start playing with value.
        /// </summary>
        private void UpdatePlayingState(bool value)
        {
            if (session.IsPlayingOrProcessing)
            {
                session.StopTracking();
                return;
            }

            session.Play(value);
        }

        private void ResetAnimationEditor(object sender, RoutedEventArgs e)
        {
            session.ClearRegionFrames();
            session.AnimationEditor.End();
        }

        /// <summary>
        /// Converts the WPF colour channel by channel into a SharpDX colour, keeping alpha, then
        /// redraws so the viewport shows the change.
        /// </summary>
        private void OnBackgroundColorChanged(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color color = ((ColorMenuItem)sender).Color;
            session.Scene.ViewportBackgroundColor = new SharpDX.Color(color.R, color.G, color.B, color.A);
            session.AnimationEditor.End();
        }

        private void OnReservedOne(object sender, RoutedEventArgs e)
        {
        }

        private void OnReservedTwo(object sender, RoutedEventArgs e)
        {
        }

        private void OnReservedThree(object sender, RoutedEventArgs e)
        {
        }

        private void AttachView(object sender, RoutedEventArgs e)
        {
            session.SaveFrameImage(this);
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// Drop handler: accepts exactly one file, picks an opener by extension, and defers the
        /// actual open to the dispatcher so the drag-drop operation can finish first. A path with
        /// no matching opener only beeps.
        /// </summary>
        private void OnFileDropped(object sender, DragEventArgs e)
        {
            e.Handled = true;

            var filePath = GetDroppedFilePath(e);

            bool isSavedProject;
            var fileOpener = GetOpenActionForPathAndFlag(filePath, out isSavedProject);

            if (fileOpener == null)
            {
                System.Console.Beep();
                return;
            }

            // Only project files and supported videos set this flag; those replace the current
            // session, so unsaved changes must be confirmed before anything else is touched.
            // Declining the prompt aborts the drop with tracking still running.
            if (isSavedProject)
            {
                if (!ConfirmSaveChanges())
                    return;
            }

            // Tracking is stopped before the deferred open is queued, so the opener never runs
            // against an active tracking pass.
            session.StopTracking();

            // BeginInvoke returns immediately; the opener runs later on the UI thread, after this
            // handler and the drop event have completed.
            this.Dispatcher.BeginInvoke(fileOpener);
        }

        /// <summary>
        /// Must use the same lookup as the drop handler, so the cursor shows Copy only for files
        /// the drop would actually open. Copy is masked with AllowedEffects so a source that
        /// forbids copying yields None.
        /// </summary>
        private void OnFileDragOver(object sender, DragEventArgs e)
        {
            var filePath = GetDroppedFilePath(e);
            var fileOpener = GetOpenActionForPath(filePath);

            e.Effects = fileOpener == null
                ? DragDropEffects.None
                : e.AllowedEffects & DragDropEffects.Copy;

            e.Handled = true;
        }

        /// <summary>
        /// Returns null unless the data holds exactly one path; multi-file drops, non-file data and
        /// any exception from reading the data object all count as "nothing to open".
        /// </summary>
        private static string GetDroppedFilePath(DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var array = e.Data.GetData(DataFormats.FileDrop) as string[];
                    if (array != null)
                    {
                        if (array.Length == 1)
                            return array[0];
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private Action GetOpenActionForPath(string filePath)
        {
            bool isSavedProject;
            return GetOpenActionForPathAndFlag(filePath, out isSavedProject);
        }

        /// <summary>
        /// Order of checks matters: the first matching test wins, so a path that fits several
        /// groups is handled by the earliest one. Project and video checks come first because they
        /// are the only ones that set isSavedProject. A null or empty path returns null with the
        /// flag false.
        /// </summary>
        private Action GetOpenActionForPathAndFlag(string filePath, out bool isSavedProject)
        {
            var context = new FileOpenContext();
            context.Editor = this;
            context.FilePath = filePath;

            isSavedProject = false;
            if (string.IsNullOrEmpty(context.FilePath))
                return null;

            if (MotionProject.IsProjectFileExtension(context.FilePath, true))
            {
                isSavedProject = true;
                return context.ImportFile;
            }

            if (VideoPlayer.IsSupportedFile(context.FilePath))
            {
                isSavedProject = true;
                return context.ReloadFile;
            }

            if (HasKnownExtension(context.FilePath))
            {
                return context.QueueFileForExport;
            }

            if (BatchViewModel.IsSupportedFile(context.FilePath))
            {
                return context.ExportFile;
            }

            if (ActorAppearance.IsFileNameOfActorAppearance(context.FilePath))
            {
                return context.RemoveFile;
            }

            if (BiomechEditor.IsFileNameOfProfile(context.FilePath))
            {
                return context.RenameFile;
            }

            if (FileTypeRegistry.FileTypeGroup.IsMatchExtension(context.FilePath))
            {
                return context.SelectFile;
            }

            if (FileTypes.PrimaryFileGroup.IsMatchExtension(context.FilePath))
            {
                return context.PreviewFile;
            }

            if (FileTypeRegistry2.AllFileTypes.IsMatchExtension(context.FilePath))
            {
                return context.ArchiveFile;
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive suffix match against a fixed list of five resource-defined endings; any
        /// single match is enough.
        /// </summary>
        private static bool HasKnownExtension(string filePath)
        {
            var context = new ExtensionMatchContext();
            context.FileName = filePath;

            var extensions = new[]
            {
                ResourceStrings4.GetString(-194547145),
                ResourceStrings4.GetString(-194547140),
                ResourceStrings4.GetString(-194547134),
                ResourceStrings4.GetString(-194547167),
                ResourceStrings4.GetString(-194547107),
            };

            return extensions.Any(context.EndsWithIgnoreCase);
        }

        #endregion

        #region Documents and links

        private void OnOperationOne(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587369));
        }

        private void OnOperationTwo(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587298));
        }

        private void OnOperationThree(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587261));
        }

        private void OnOperationFour(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587186));
        }

        private void OnOperationFive(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587143));
        }

        private void OnOperationSix(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587625));
        }

        private void OnOperationSeven(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587582));
        }

        private void OnOperationEight(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587562));
        }

        private void OnOperationNine(object sender, RoutedEventArgs e)
        {
            RunOperation(ResourceStrings4.GetString(-194587523));
        }

        private void RunDefaultOperation()
        {
            RunOperation(ResourceStrings4.GetString(-194587494));
        }

        private void RunSecondaryOperation()
        {
            RunOperation(ResourceStrings4.GetString(-194587474));
        }

        private void RunOperationAsync()
        {
            RunOperationWithFlag(ResourceStrings4.GetString(-194587465));
        }

        /// <summary>
        /// Documents from these handlers open with the flag false and errors go to an exception
        /// dialog; RunOperationWithFlag passes true and reports errors as a message instead.
        /// </summary>
        private void RunOperation(string documentName)
        {
            XpsDocumentViewer.ShowDocument(this, documentName, false, new Action<Exception>(ShowExceptionDialog));
        }

        private void RunOperationWithFlag(string documentName)
        {
            XpsDocumentViewer.ShowDocument(this, documentName, true, new Action<Exception>(ShowExceptionMessage));
        }

        private void OpenLinkOne(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-194587451)));
        }

        private void OpenLinkTwo(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-194586862)));
        }

        private void OpenLinkThree(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-194586771)));
        }

        private void OpenLinkFour(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-194586705)));
        }

        #endregion

        #region Menu Open...

        /// <summary>
        /// Rebuilds the list every time the menu opens. Recent entries are added with no count
        /// limit. The separator and load item are added only when the sender is a MenuItem, and the
        /// separator only when recent entries exist.
        /// </summary>
        private void PopulateRecentFiles(object sender, RoutedEventArgs e)
        {
            ItemCollection items = ((ItemsControl)sender).Items;
            items.Clear();
            _privateMruList.AddMenuItems(items, new Action<MruListEntry>(OpenRecentFile), int.MaxValue);

            if (sender is MenuItem)
            {
                if (items.Count > 0)
                {
                    items.Add(new Separator());
                }

                var loadItem = new MenuItem
                {
                    Header = ResourceStrings4.GetString(-194584850),
                    Command = LoadCommand,
                };
                items.Add(loadItem);
            }
        }

        /// <summary>
        /// A missing file is reported and then removed from the recent list, so it will not appear
        /// the next time the menu opens.
        /// </summary>
        private void OpenRecentFile(MruListEntry entry)
        {
            if (entry.FileExists)
            {
                OpenPoseFile(entry.FilePath);
                return;
            }

            global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586651), ResourceStrings4.GetString(-194584845) + entry.FilePath);

            _privateMruList.Remove(entry.FilePath);
        }

        /// <summary>
        /// The result and file name are read before the dialog wrapper is disposed; the file opens
        /// only on a true result, so a cancelled or null result does nothing.
        /// </summary>
        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            bool? dialogResult;
            string fileName;
            using (var openFileDialog = FileOpenDialogWrapper.Create<FileType>(FileTypeRegistry2.AllFileTypes, ResourceStrings4.GetString(-194587121)))
            {
                dialogResult = openFileDialog.ShowDialog(this);
                fileName = openFileDialog.GetFileName();
            }

            if (dialogResult.GetValueOrDefault())
            {
                OpenPoseFile(fileName);
            }
        }

        #endregion
    }
}
