/*
 * Window command handlers for the animation editor: they decide which commands are available,
 * drive playback and viewport settings, route dropped files to actions, and load, save and track
 * poses. Most handlers work on the shared `document` and return early or beep when it cannot act.
 * Dropped files are classified once by `GetActionForFile`; drag-over uses that result to show the
 * cursor, and drop confirms the discard, stops the document and then runs the action later on the
 * dispatcher. Poses move between files, the clipboard and three most-recent lists, split into
 * right-hand, left-hand and general poses.
 */
using System;
using System.Collections.Generic;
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

namespace App.CharacterEditor {
    internal sealed partial class AnimationEditorWindow : StudioWindowBase, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// The previous `hasPendingNameEdit` value is saved and put back in `finally`, so the flag
        /// is raised only while this key is handled and is restored even if a binding update
        /// throws. Keys other than Return and Escape leave the text alone.
        /// </summary>
        private void OnNameTextBoxKeyDown(object sender, KeyEventArgs e) {
            bool wasPending = hasPendingNameEdit;
            hasPendingNameEdit = true;
            try {
                switch (e.Key) {
                case Key.Return:
                    // Return commits the typed text to the bound source, while Escape reloads the
                    // text from the source and drops the edit. Both then move focus to the next
                    // element, so the box stops editing.
                    nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    nameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                case Key.Escape:
                    nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    nameTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                }
            } finally {
                hasPendingNameEdit = wasPending;
            }
        }

        /// <summary>
        /// Returns null when either the host or its update manager is missing. Otherwise it passes
        /// through the manager's command.
        /// </summary>
        public ICommand CheckForUpdateCommand {
            get {
                if (AppHost.GetInstance() == null || AppHost.GetInstance().GetUpdateManager() == null) {
                    return null;
                }
                return AppHost.GetInstance().GetUpdateManager().CheckForUpdateCommand;
            }
        }

        public ICommand ConfirmUpdateInstallationCommand {
            get {
                if (AppHost.GetInstance() == null || AppHost.GetInstance().GetUpdateManager() == null) {
                    return null;
                }
                return AppHost.GetInstance().GetUpdateManager().ConfirmUpdateInstallationCommand;
            }
        }

        /// <summary>
        /// The command carries only a single key gesture. Whether it can run and what it does come
        /// from the command bindings that handle it.
        /// </summary>
        private static RoutedCommand CreateShortcutCommand(Key key, ModifierKeys modifiers) {
            RoutedCommand command = new RoutedCommand();
            command.InputGestures.Add(new KeyGesture(key, modifiers));
            return command;
        }

        /// <summary>
        /// Each CanExecute handler sets `Handled`, so the routed query stops at this window and its
        /// answer stands.
        /// </summary>
        private void CanExecuteSaveProject(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = document != null && document.Project != null && document.Project.CanSave;
            e.Handled = true;
        }

        private void CanExecuteHasFrames(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = document != null && document.Project != null && document.Project.FramesCount > 0;
            e.Handled = true;
        }

        /// <summary>
        /// A live session turns the command off. Otherwise the decision falls to the
        /// descriptor-validity check.
        /// </summary>
        private void CanExecuteNotLiveSession(object sender, CanExecuteRoutedEventArgs e) {
            if (document != null && document.ProjectDescriptor?.IsLiveSession == true) {
                e.CanExecute = false;
                e.Handled = true;
                return;
            }
            CanExecuteWhenDescriptorValid(sender, e);
        }

        private void CanExecuteWhenDescriptorValid(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = document != null && document.ProjectDescriptor.IsValid();
            e.Handled = true;
        }

        private void CanExecuteHasCharacter(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = document != null && document.ProjectDescriptor.IsValid() && document.Character3D != null;
            e.Handled = true;
        }

        private void CanExecuteHasPose(object sender, CanExecuteRoutedEventArgs e) {
            // The clipboard is read on every requery, so paste-pose stays enabled only while a
            // pose is actually there.
            e.CanExecute = document != null && document.ProjectDescriptor.IsValid() && GetPoseFromClipboard() != null;
            e.Handled = true;
        }

        private void OnPlaybackPanelLoaded(object sender, RoutedEventArgs e) {
            posePanel.Refresh();
        }

        /// <summary>
        /// One call toggles playback. If playback or processing is running, it stops whatever the
        /// requested direction; otherwise playback starts forward or in reverse.
        /// </summary>
        private void SetPlaybackState(bool reverse) {
            if (document.IsPlayingOrProcessing) {
                document.Stop();
                return;
            }
            document.StartPlayback(reverse);
        }

        private void ResetAnimationEditor(object sender, RoutedEventArgs e) {
            document.ResetView();
            document.AnimationEditor.Redraw();
        }

        /// <summary>
        /// Changing scene settings does not repaint the viewport by itself, so each viewport
        /// handler calls `Redraw` afterwards.
        /// </summary>
        private void OnBackgroundToggled(object sender, EventArgs e) {
            CharacterScene scene = document.Scene;
            scene.ShowBackground = agan.IsPressed;
            document.AnimationEditor.Redraw();
        }

        private void OnBackgroundColorChanged(object sender, RoutedEventArgs e) {
            System.Windows.Media.Color color = ((ColorPickerControl)sender).Color;
            // Copies the four channels one by one from the WPF colour into a SharpDX colour,
            // keeping alpha.
            document.Scene.ViewportBackgroundColor = new SharpDX.Color(color.R, color.G, color.B, color.A);
            document.AnimationEditor.Redraw();
        }

        private void OnReservedClickA(object sender, RoutedEventArgs e) {
        }

        private void OnReservedClickB(object sender, RoutedEventArgs e) {
        }

        private void OnReservedClickC(object sender, RoutedEventArgs e) {
        }

        private void OnAttachToDocument(object sender, RoutedEventArgs e) {
            document.AttachWindow(this);
        }

        /// <summary>
        /// The drop is marked handled at once. A drop with no usable action only beeps. When the
        /// action replaces the document, the user must first agree to discard changes, and refusing
        /// leaves everything as it was.
        /// </summary>
        private void OnFileDrop(object sender, DragEventArgs e) {
            e.Handled = true;
            string filePath = GetDroppedFilePath(e);
            bool replacesDocument;
            Action action = GetActionForFile(filePath, out replacesDocument);
            if (action == null) {
                Console.Beep();
                return;
            }
            if (replacesDocument && !ConfirmDiscardChanges()) {
                return;
            }
            // Playback is stopped before the action is queued. `BeginInvoke` runs the action only
            // after this drop handler has returned.
            document.Stop();
            Dispatcher.BeginInvoke(action);
        }

        private void OnFileDragOver(object sender, DragEventArgs e) {
            string filePath = GetDroppedFilePath(e);
            Action action = GetActionForFile(filePath);
            // The cursor shows Copy only when the file maps to an action and the source allows
            // copying. For example, allowed Copy|Move gives Copy, while Move alone gives None.
            e.Effects = action == null ? DragDropEffects.None : e.AllowedEffects & DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// Returns a path only when exactly one file is dropped. Several files, non-file data, or
        /// an exception while reading the data all give null.
        /// </summary>
        private static string GetDroppedFilePath(DragEventArgs e) {
            try {
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                    string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                    if (files != null && files.Length == 1) {
                        return files[0];
                    }
                }
            } catch (Exception) {
            }
            return null;
        }

        private Action GetActionForFile(string filePath) {
            bool replacesDocument;
            return GetActionForFile(filePath, out replacesDocument);
        }

        /// <summary>
        /// The checks run in order and the first match wins, so a file that passes two tests gets
        /// only the earlier action. Only the video and project branches set `replacesDocument`.
        /// Each returned delegate is bound to a fresh handlers object that carries this window and
        /// the path.
        /// </summary>
        private Action GetActionForFile(string filePath, out bool replacesDocument) {
            ClipCommandHandlers handlers = new ClipCommandHandlers();
            handlers.Owner = this;
            handlers.FilePath = filePath;
            replacesDocument = false;
            // A null or empty path, as from a rejected drop, yields no action.
            if (string.IsNullOrEmpty(handlers.FilePath)) {
                return null;
            }
            if (MediaFileHelper.IsVideoFile(handlers.FilePath, true)) {
                replacesDocument = true;
                return new Action(handlers.Delete);
            }
            if (ProjectFileHelper.IsProjectFile(handlers.FilePath)) {
                replacesDocument = true;
                return new Action(handlers.Duplicate);
            }
            if (IsDocumentFileName(handlers.FilePath)) {
                return new Action(handlers.MoveToTop);
            }
            if (MotionFileHelper.IsMotionFile(handlers.FilePath)) {
                return new Action(handlers.Pin);
            }
            if (ActorAppearance.IsFileNameOfActorAppearance(handlers.FilePath)) {
                return new Action(handlers.Unpin);
            }
            if (BiomechEditor.IsFileNameOfProfile(handlers.FilePath)) {
                return new Action(handlers.Lock);
            }
            if (ImportFileTypes.All.IsMatchExtension(handlers.FilePath)) {
                return new Action(handlers.MoveDown);
            }
            if (ExportFileTypes.All.IsMatchExtension(handlers.FilePath)) {
                return new Action(handlers.Hide);
            }
            if (PoseFileTypes.All.IsMatchExtension(handlers.FilePath)) {
                return new Action(handlers.Export);
            }
            return null;
        }

        /// <summary>
        /// True when the file name ends with any of five looked-up suffixes.
        /// </summary>
        private static bool IsDocumentFileName(string fileName) {
            SuffixMatcher matcher = new SuffixMatcher();
            matcher.FileName = fileName;
            return new string[] { StringLookup.Get(-271419454), StringLookup.Get(-271419399), StringLookup.Get(-271419433), StringLookup.Get(-271419404), StringLookup.Get(-271419432) }.Any(new Func<string, bool>(matcher.EndsWithSuffix));
        }

        /// <summary>
        /// Each of these handlers passes its own fixed looked-up command string to the shared
        /// runner.
        /// </summary>
        private void OnExecuteCommand1(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271338774));
        }

        private void OnExecuteCommand2(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271338845));
        }

        private void OnExecuteCommand3(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271338850));
        }

        private void OnExecuteCommand4(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271336109));
        }

        private void OnExecuteCommand5(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271336188));
        }

        private void OnExecuteCommand6(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271335958));
        }

        private void OnExecuteCommand7(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271335969));
        }

        private void OnExecuteCommand8(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271336021));
        }

        private void OnExecuteCommand9(object sender, RoutedEventArgs e) {
            ExecuteCommand(StringLookup.Get(-271336064));
        }

        private void ExecuteCommandRequestA() {
            ExecuteCommand(StringLookup.Get(-271336345));
        }

        private void ExecuteCommandRequestB() {
            ExecuteCommand(StringLookup.Get(-271336333));
        }

        private void ExecuteAsyncCommandRequest() {
            ExecuteCommandAsync(StringLookup.Get(-271336374));
        }

        /// <summary>
        /// Runs with the flag set to false and reports failures through `ShowErrorMessage`. The
        /// async variant below passes true and `ShowExceptionMessage` instead.
        /// </summary>
        private void ExecuteCommand(string command) {
            AsyncCommandRunner.Run(this, command, false, new Action<Exception>(ShowErrorMessage));
        }

        private void ExecuteCommandAsync(string command) {
            AsyncCommandRunner.Run(this, command, true, new Action<Exception>(ShowExceptionMessage));
        }

        private void OnOpenLink1(object sender, RoutedEventArgs e) {
            // Starts a process for a fixed looked-up target.
            Process.Start(new ProcessStartInfo(StringLookup.Get(-271336360)));
        }

        private void OnOpenLink2(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo(StringLookup.Get(-271336209)));
        }

        private void OnOpenLink3(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo(StringLookup.Get(-271336272)));
        }

        private void OnOpenLink4(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo(StringLookup.Get(-271335566)));
        }

        /// <summary>
        /// The list is rebuilt on every opening so it matches the current recent poses, and
        /// `int.MaxValue` puts no limit on how many entries are shown.
        /// </summary>
        private void OnRecentFilesMenuOpening(object sender, RoutedEventArgs e) {
            ItemCollection items = ((ItemsControl)sender).Items;
            items.Clear();
            recentPoses.PopulateMenu(items, new Action<MruListEntry>(OpenRecentFile), int.MaxValue);
            // Only a `MenuItem` sender gets the extra command entry. The separator is added only
            // when recent entries come before it.
            if (sender is MenuItem) {
                if (items.Count > 0) {
                    items.Add(new Separator());
                }
                MenuItem menuItem = new MenuItem() { Header = StringLookup.Get(-271337933), Command = LockCommand };
                items.Add(menuItem);
            }
        }

        /// <summary>
        /// A file that no longer exists is reported and then dropped from the list, so it does not
        /// show up again.
        /// </summary>
        private void OpenRecentFile(MruListEntry entry) {
            if (entry.FileExists) {
                LoadPose(entry.FilePath);
                return;
            }
            DialogHelper.ShowError(this, StringLookup.Get(-271335624), StringLookup.Get(-271337970) + entry.FilePath);
            recentPoses.Remove(entry.FilePath);
        }

        private void OnOpenPoseClick(object sender, RoutedEventArgs e) {
            bool? result;
            string fileName;
            // The file name is read before the dialog is disposed, and loading happens only after
            // a confirmed result.
            using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(PoseFileTypes.All, StringLookup.Get(-271335662))) {
                result = dialog.ShowDialog(this);
                fileName = dialog.GetFileName();
            }
            if (result == true) {
                LoadPose(fileName);
            }
        }

        /// <summary>
        /// A loaded pose goes to the clipboard rather than straight onto the character. If loading
        /// or copying fails, an error is shown with the message of the exception one level in, and
        /// the file is not added to the recent lists.
        /// </summary>
        private void LoadPose(string filePath) {
            PoseData pose = new PoseData();
            try {
                pose.LoadFromXml(filePath);
                CopyPoseToClipboard(pose);
            } catch (Exception ex) {
                DialogHelper.ShowError(this, StringLookup.Get(-271335624), string.Concat(StringLookup.Get(-271335471), filePath, StringLookup.Get(-271442627), ExceptionExtensions.UnwrapOne(ex).Message));
                return;
            }
            AddRecentPose(filePath, pose);
            DialogHelper.ShowInfo(this, StringLookup.Get(-271335624), StringLookup.Get(-271335504));
        }

        private void OnSavePoseClick(object sender, RoutedEventArgs e) {
            // With no pose on the clipboard there is nothing to save, so the user hears a beep and
            // no dialog opens.
            PoseData pose = GetPoseFromClipboard();
            if (pose == null) {
                Console.Beep();
                return;
            }
            bool? result;
            string fileName;
            using (FileSaveDialog dialog = FileSaveDialog.Create<FileType>(PoseFileTypes.All, StringLookup.Get(-271335819))) {
                result = dialog.ShowDialog(this);
                fileName = dialog.GetFileName();
            }
            if (result == true) {
                try {
                    pose.SaveAsXml(fileName);
                } catch (Exception ex) {
                    // A failed save is reported and returns early, so the file name is recorded as
                    // recent only after a successful write.
                    DialogHelper.ShowError(this, StringLookup.Get(-271335854), StringLookup.Get(-271335894) + fileName + Environment.NewLine + ExceptionExtensions.UnwrapOne(ex).Message);
                    return;
                }
                AddRecentPose(fileName, pose);
            }
        }

        /// <summary>
        /// Applies a hand pose from a recent entry. The file must exist, load, and fit the
        /// requested hand on the current character. When a clip is given, the current frame moves
        /// to the clip's end frame before the pose is applied, and the entry then moves to the
        /// front of that hand's list.
        /// </summary>
        private void ApplyHandPose(TimelineClip clip, HandPoseMruListEntry entry, bool rightHand) {
            if (entry.FileExists) {
                PoseData pose = new PoseData();
                try {
                    pose.LoadFromXml(entry.FilePath);
                } catch (Exception ex) {
                    DialogHelper.ShowError(this, StringLookup.Get(-271335926), StringLookup.Get(-271335471) + entry.FilePath + Environment.NewLine + ExceptionExtensions.UnwrapOne(ex).Message);
                    return;
                }
                if ((rightHand && PoseCompatibility.IsRightHandPose(pose, document.Character3D)) || (!rightHand && PoseCompatibility.IsLeftHandPose(pose, document.Character3D))) {
                    if (clip != null) {
                        document.CurrentFrame = clip.EndFrame;
                    }
                    document.ApplyPose(pose);
                    AddRecentHandPose(rightHand ? recentHandPoses : recentHandPoseFiles, entry.FilePath);
                    return;
                }
                // An incompatible pose is reported but its entry stays in the list.
                DialogHelper.ShowError(this, StringLookup.Get(-271335926), StringLookup.Get(-271335697));
                return;
            }
            // A missing file is reported and then removed from the list of the hand it was used
            // for.
            DialogHelper.ShowError(this, StringLookup.Get(-271335926), StringLookup.Get(-271337970) + entry.FilePath);
            (rightHand ? recentHandPoses : recentHandPoseFiles).Remove(entry.FilePath);
        }

        /// <summary>
        /// Sorts a pose into a recent list by compatibility. Right hand is tested first, so a pose
        /// passing both hand tests goes to `recentHandPoses`. Left-hand poses go to
        /// `recentHandPoseFiles`, and anything else goes to the general list.
        /// </summary>
        private void AddRecentPose(string filePath, PoseData pose) {
            if (PoseCompatibility.IsRightHandPose(pose, document.Character3D)) {
                AddRecentHandPose(recentHandPoses, filePath);
                return;
            }
            if (PoseCompatibility.IsLeftHandPose(pose, document.Character3D)) {
                AddRecentHandPose(recentHandPoseFiles, filePath);
                return;
            }
            AddRecentPose(filePath);
        }

        /// <summary>
        /// Removing before adding leaves a single entry per path and moves a path that is already
        /// listed to the newest position.
        /// </summary>
        private void AddRecentPose(string filePath) {
            MruListEntry entry = new MruListEntry() { FilePath = filePath };
            recentPoses.Remove(filePath);
            recentPoses.Add(entry);
        }

        private static void AddRecentHandPose(MruQueue<HandPoseMruListEntry> recentList, string filePath) {
            HandPoseMruListEntry entry = new HandPoseMruListEntry() { FilePath = filePath };
            recentList.Remove(filePath);
            recentList.Add(entry);
        }

        /// <summary>
        /// Right-hand custom poses come from `recentHandPoses` and use the snapping apply.
        /// Left-hand poses come from `recentHandPoseFiles` and use the non-snapping apply.
        /// </summary>
        private void InitializeHandPoseSources() {
            handPoseEditor.RHandCustomPosesSource = new HandPoseMenuBuilder(recentHandPoses, new Action<TimelineClip, HandPoseMruListEntry>(ApplyHandPoseWithSnap));
            handPoseEditor.LHandCustomPosesSource = new HandPoseMenuBuilder(recentHandPoseFiles, new Action<TimelineClip, HandPoseMruListEntry>(ApplyHandPoseWithoutSnap));
        }

        private void OnRightHandMenuOpening(object sender, RoutedEventArgs e) {
            PopulateContextMenu((ContextMenu)sender, handPoseEditor.MenuItemsForPredefinedRHand);
        }

        private void OnLeftHandMenuOpening(object sender, RoutedEventArgs e) {
            PopulateContextMenu((ContextMenu)sender, handPoseEditor.MenuItemsForPredefinedLHand);
        }

        /// <summary>
        /// The menu is cleared before it is filled, so opening it again does not add duplicate
        /// items.
        /// </summary>
        private static void PopulateContextMenu(ContextMenu menu, IEnumerable<FrameworkElement> items) {
            menu.Items.Clear();
            foreach (FrameworkElement item in items) {
                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// `ExecuteRedo` runs before base handling on every preview mouse press and release and on
        /// every preview key down.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            ExecuteRedo();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            ExecuteRedo();
            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            ExecuteRedo();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnActivated(EventArgs e) {
            // On activation the call is queued at Input priority rather than run inline, so it
            // happens after activation has finished.
            Dispatcher.BeginInvoke(new Action(ExecuteRedo), DispatcherPriority.Input);
            base.OnActivated(e);
        }

        /// <summary>
        /// Beeps when there is no document or the switch is refused. The radio buttons are resynced
        /// only after a successful switch.
        /// </summary>
        private void OnModeAClick(object sender, RoutedEventArgs e) {
            if (document != null && document.SwitchToModeA()) {
                UpdateModeRadioButtons();
                return;
            }
            Console.Beep();
        }

        private void OnModeBClick(object sender, RoutedEventArgs e) {
            if (document != null && document.SwitchToModeB()) {
                UpdateModeRadioButtons();
                return;
            }
            Console.Beep();
        }

        /// <summary>
        /// Only `RadioButton` items advance the counter, so other items do not shift the mapping.
        /// For example, with items [radio, separator, radio] and `ModeIndex` 1, the second radio
        /// button is checked and the first is cleared. Nothing changes when there is no current
        /// mode.
        /// </summary>
        private void UpdateModeRadioButtons() {
            if (document != null && document.Project != null && document.Project.GetCurrentMode() != null) {
                int index = 0;
                foreach (object item in agam.Items) {
                    RadioButton radioButton = item as RadioButton;
                    if (radioButton == null) {
                        continue;
                    }
                    radioButton.IsChecked = index++ == document.Project.ModeIndex;
                }
            }
        }

        /// <summary>
        /// Undo is available only when a document exists and reports something to undo.
        /// </summary>
        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = document != null && document.IsUndoAvailable;
            e.Handled = true;
        }
    }
}
