/*
 * Runs the main window's file, export and clipboard commands: loading target characters and
 * projects, exporting animation, video, project copies and actor appearance, and copying or
 * pasting poses and background images. Most handlers follow one pattern: set up a dialog with a
 * localized title, filter and default extension, show it modal to this window, read the chosen
 * path, dispose the dialog in a finally block, and act only when the result is exactly true.
 * Exceptions from the session are caught and shown as error dialogs built from the path and the
 * exception message. A successful character load or animation export writes the current target
 * character and its motion data to the recent list, and a failed load removes that path from it.
 * Clipboard handlers beep when there is nothing to copy or paste or the clipboard call fails.
 */
namespace App.Ui {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using dorvoVio.MruList;
    using evveTix.XnaIntegration;
    using evveTix.Video;
    using evveTix.CharacterAnimation;
    using Microsoft.Xna.Framework.Graphics;
    
    
    public sealed partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Reopens a recent-list entry and passes its stored motion profile text, so the motion
        /// settings saved with that character are applied again after the model loads.
        /// </summary>
        private void LoadRecentEntry(TargetCharacterMruListEntry entry) {
            LoadCharacter(entry.FilePath, entry.MotionProfileData);
        }
        
        private void OnOpenCharacterClicked(object sender, RoutedEventArgs e) {
            bool? result;
            string filepath;
            // Each SetFilter after the first appends a segment to the current filter string, so
            // the order of these calls is the order of the file types in the dialog.
            FileDialog dlg = new FileDialog();
            try {
                dlg.Title = LookupStrings.GetString(-1053682316);
                dlg.SetFilter(LookupStrings.GetString(-1053682342));
                dlg.SetFilter(dlg.GetFilter() + LookupStrings.GetString(-1053682180));
                dlg.SetFilter(dlg.GetFilter() + LookupStrings.GetString(-1053682471));
                dlg.SetFilter(dlg.GetFilter() + LookupStrings.GetString(-1053682494));
                dlg.SetFilter(dlg.GetFilter() + LookupStrings.GetString(-1053682521));
                dlg.SetFilter(dlg.GetFilter() + LookupStrings.GetString(-1053682240));
                dlg.SetDefaultExtension(LookupStrings.GetString(-1053645832));
                // The result and the path are both read inside the try, before the finally
                // disposes the dialog, so they can still be used after it is gone.
                result = dlg.ShowDialog(this);
                filepath = dlg.GetFileName();
            }
            finally {
                ((IDisposable)dlg).Dispose();
            }
            // Cancelling or closing the dialog gives false or null, and both skip the load; a null
            // motion profile means no saved motion data is applied.
            if (result == true) {
                LoadCharacter(filepath, null);
            }
        }
        
        /// <summary>
        /// Stops playback and switches tab before loading, and applies motion data only after the
        /// character itself has loaded. Null or empty motion text skips that step. On any exception
        /// the path is dropped from the recent list, an error is shown, and the early return skips
        /// SaveRecentEntry, so a file that fails to load is not added back.
        /// </summary>
        private void LoadCharacter(string filepath, string motionProfileData) {
            session.StopPlayback();
            SelectTabByName(LookupStrings.GetString(-1053623165));
            try {
                session.LoadTargetCharacter(filepath);
                if (string.IsNullOrEmpty(motionProfileData) == false) {
                    session.LoadTargetCharacterMotionData(new StringReader(motionProfileData));
                }
                // Redraws the view with the new character; playback starts on its own only when
                // the session does not suppress auto-play.
                Context.Invalidate();
                if (session.SupressAutoPlay == false) {
                   session.PlayAnimation();
                }
            }
            catch (Exception ex) {
                recentList.Remove(filepath);
                string msg = string.Format(LookupStrings.GetString(-1053681705), filepath, ex.Message);
                Dialogs.ShowError(this, LookupStrings.GetString(-1053681743), msg);
                return;
            }
            // Reached only when every step in the try succeeded.
            SaveRecentEntry();
        }
        
        /// <summary>
        /// Builds the recent entry from the session's current character path rather than from a
        /// parameter, so both LoadCharacter and RunExport can call it. When
        /// SaveTargetCharacterMotionData returns false the entry stores null instead of the
        /// writer's text, and a later LoadCharacter then skips loading motion data.
        /// </summary>
        private void SaveRecentEntry() {
            var sw = new StringWriter();
            bool hasData = session.SaveTargetCharacterMotionData(sw);
            var entry = new TargetCharacterMruListEntry {
                FilePath = session.TargetCharacterFilePath,
                MotionProfileData = hasData ? sw.ToString() : (string) null
            };
            // A path equal to one fixed localized string, compared with the invariant culture and
            // ignoring case, is kept out of the recent list; all other paths are added.
            if (string.Compare(LookupStrings.GetString(-1053666980), entry.FilePath, StringComparison.InvariantCultureIgnoreCase) != 0) {
                recentList.Add(entry);
            }
        }
        
        /// <summary>
        /// Picks the base name from the project file name, then the video file name, then a
        /// localized fallback; for example a project saved as walk.proj gives walk. With a clip, a
        /// separator string and the clip description follow, and each character that is invalid in
        /// a file name is replaced by '_', so run/jump becomes run_jump. No extension is added
        /// here; callers append one.
        /// </summary>
        private string BuildExportFileName(TimelineClip clip) {
            string filename = Path.GetFileNameWithoutExtension(session.Project.ProjectFileName);
            if (string.IsNullOrEmpty(filename)) {
                filename = Path.GetFileNameWithoutExtension(session.Project.VideoFileName);
            }
            if (string.IsNullOrEmpty(filename)) {
                filename = LookupStrings.GetString(-1053682283);
            }
            if (clip != null) {
                string desc = clip.Description;
                foreach (char invalidCh in Path.GetInvalidFileNameChars()) {
                    desc = desc.Replace(invalidCh, '_');
                }
                filename = filename + LookupStrings.GetString(-1053634557) + desc;
            }
            return filename;
        }
        
        private string GetExportExtension() {
            string extension = session.GetExportExtension();
            return extension;
        }
        
        /// <summary>
        /// The filter is a '|'-separated list of description and pattern pairs, so patterns sit at
        /// odd indices. The loop walks the pairs and picks the first pattern that ends with the
        /// separator string plus the extension. SetFilterIndex takes a 1-based index, hence the +1.
        /// With four items, index 0 tests items[1] and index 1 tests items[3]; a match at index 1
        /// selects filter 2. If nothing matches, no index is set.
        /// </summary>
        private ExportDialog CreateExportDialog(TimelineClip clip, string extension, string filter) {
            ExportDialog dlg = new ExportDialog();
            dlg.Title = LookupStrings.GetString(-1053682304);
            dlg.SetFilter(filter);
            dlg.SetDefaultExtension(extension);
            dlg.SetFileName(BuildExportFileName(clip) + LookupStrings.GetString(-1053645927) + extension);
            int fileTypeIndex;
            string[] items = filter.Split(new char[] { '|' });
            for (fileTypeIndex = 0; fileTypeIndex * 2 + 1 < items.Length; fileTypeIndex++) {
                if (items[fileTypeIndex * 2 + 1].EndsWith(LookupStrings.GetString(-1053645927) + extension, StringComparison.InvariantCultureIgnoreCase)) {
                    dlg.SetFilterIndex(fileTypeIndex + 1);
                    break;
                }
            }
            return dlg;
        }
        
        /// <summary>
        /// The parameter is cast with as, so a missing or non-clip parameter becomes null and the
        /// suggested file name carries no clip description.
        /// </summary>
        private void OnExportAnimationExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportAnimation(e.Parameter as TimelineClip);
        }
        
        private void ExportAnimation(TimelineClip clip) {
            // Beeps and stops before any dialog is created when there is no session or the project
            // has no animation.
            if (session == null || !session.ProjectDescriptor.HasAnimation()) {
                System.Console.Beep();
                return;
            }
            ExportDialog dlg = CreateExportDialog(clip, GetExportExtension(), LookupStrings.GetString(-1053683089));
            RunExport(clip, dlg, session.ExportAnimationCommand);
        }
        
        /// <summary>
        /// The dialog is not shown here. It is stored with this window in an ExportCallbackState,
        /// and the command is given that state's ResolveTitle as a callback. SaveRecentEntry runs
        /// only when Execute returns without throwing. The error text uses whatever file name the
        /// dialog holds at that point.
        /// </summary>
        private void RunExport(TimelineClip clip, ExportDialog dlg, ExportCommand command) {
            ExportCallbackState state = new ExportCallbackState();
            state.Dialog = dlg;
            state.Owner = this;
            try {
                command.Execute(clip, new Func<string>(state.ResolveTitle));
                SaveRecentEntry();
            }
            catch (Exception ex) {
                string msg = string.Format(LookupStrings.GetString(-1053683973), state.Dialog.GetFileName(), ex.Message);
                Dialogs.ShowError(this, LookupStrings.GetString(-1053682957), msg);
            }
        }
        
        private void OnExportBipedExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportBipedMax(e.Parameter as TimelineClip);
        }
        
        /// <summary>
        /// This method and the four export methods that follow pass the same localized extension
        /// string and differ only in their filter text and the session command they run.
        /// </summary>
        private void ExportBipedMax(TimelineClip clip) {
            var dlg = CreateExportDialog(clip, LookupStrings.GetString(-1053647670), LookupStrings.GetString(-1053682978));
            RunExport(clip, dlg, session.Export3dMaxBipedCommand);
        }
        
        private void OnExportICloneExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportICloneAnimation(e.Parameter as TimelineClip);
        }
        
        private void ExportICloneAnimation(TimelineClip clip) {
            var dlg = CreateExportDialog(clip, LookupStrings.GetString(-1053647670), LookupStrings.GetString(-1053683017));
            RunExport(clip, dlg, session.ExportICloneCommand);
        }
        
        private void OnExportMotionBuilderExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportMotionBuilderAnimation(e.Parameter as TimelineClip);
        }
        
        private void ExportMotionBuilderAnimation(TimelineClip clip) {
            var dlg = CreateExportDialog(clip, LookupStrings.GetString(-1053647670), LookupStrings.GetString(-1053683055));
            RunExport(clip, dlg, session.ExportMotionBuilderCommand);
        }
        
        private void OnExportEndorphinExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportEndorphinAnimation(e.Parameter as TimelineClip);
        }
        
        private void ExportEndorphinAnimation(TimelineClip clip) {
            var dlg = CreateExportDialog(clip, LookupStrings.GetString(-1053647670), LookupStrings.GetString(-1053682877));
            RunExport(clip, dlg, session.ExportEndorphinCommand);
        }
        
        private void OnExportBlenderExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportBlenderAnimation(e.Parameter as TimelineClip);
        }
        
        private void ExportBlenderAnimation(TimelineClip clip) {
            var dlg = CreateExportDialog(clip, LookupStrings.GetString(-1053647670), LookupStrings.GetString(-1053682700));
            RunExport(clip, dlg, session.ExportBlenderCommand);
        }
        
        private void OnExportVideoExecuted(object sender, ExecutedRoutedEventArgs e) {
            ExportVideo(e.Parameter as TimelineClip);
        }
        
        /// <summary>
        /// The encoding settings dialog comes first, and a null result (no settings chosen) ends
        /// the export without showing the file dialog. The suggested name is the export base name,
        /// a separator string and the dialog's own default extension. Export failures are shown
        /// with the chosen path; cancelling the file dialog does nothing.
        /// </summary>
        private void ExportVideo(TimelineClip clip) {
            AviEncodingSettings settings = EncodingSettingsDialog.ShowSettingsDialog(this);
            if (settings != null) {
                ExportDialog dlg = new ExportDialog();
                string filepath;
                bool? okay;
                try {
                    dlg.Title = LookupStrings.GetString(-1053682729);
                    dlg.SetFilter(LookupStrings.GetString(-1053682750));
                    dlg.SetDefaultExtension(LookupStrings.GetString(-1053682786));
                    dlg.SetFileName(BuildExportFileName(clip) + LookupStrings.GetString(-1053632452) + dlg.GetDefaultExtension());
                    okay = dlg.ShowDialog(this);
                    filepath = dlg.GetFileName();
                }
                finally {
                    ((IDisposable)dlg).Dispose();
                }
                if (okay == true) {
                    try {
                        session.ExportVideo(filepath, clip, settings);
                    }
                    catch (Exception ex) {
                        string msg = string.Format(LookupStrings.GetString(-1053683973), filepath, ex.Message);
                        Dialogs.ShowError(this, LookupStrings.GetString(-1053676126), msg);
                    }
                }
            }
        }
        
        private void OnExitClicked(object sender, RoutedEventArgs e) {
            System.Windows.Application.Current.Shutdown();
        }
        
        /// <summary>
        /// When ConfirmDiscardChanges returns false the close is cancelled. The base method is
        /// called in both cases, so other Closing handlers still run and see the Cancel flag.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            if (ConfirmDiscardChanges() == false) {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
        
        /// <summary>
        /// Copies the given pose to the clipboard as PoseData; a null pose or a failed SetData
        /// gives a beep instead.
        /// </summary>
        private void ApplyPose(PoseData a) {
            if ((a == null) || (ClipboardHelper.SetData<PoseData>(a) == false)) {
                System.Console.Beep();
            }
        }
        
        /// <summary>
        /// Ignores the result of TryGetData and returns whatever it writes to the out value;
        /// callers treat null as no pose on the clipboard.
        /// </summary>
        private PoseData GetClipboardPose() {
            PoseData saved;
            ClipboardHelper.TryGetData<PoseData>(out saved);
            return saved;
        }
        
        private void OnCurrentPoseClicked(object sender, RoutedEventArgs e) {
            PoseData data = session.GetCurrentPose();
            ApplyPose(data);
        }
        
        private void OnMirroredPoseClicked(object sender, RoutedEventArgs e) {
            // The mirrored, flipped and reversed handlers differ only in the pair of flags passed
            // to GetPose.
            PoseData data = session.GetPose(true, false);
            ApplyPose(data);
        }
        
        private void OnFlippedPoseClicked(object sender, RoutedEventArgs e) {
            PoseData data = session.GetPose(true, true);
            ApplyPose(data);
        }
        
        private void OnReversedPoseClicked(object sender, RoutedEventArgs e) {
            PoseData data = session.GetPose(false, true);
            ApplyPose(data);
        }
        
        /// <summary>
        /// Beeps when the clipboard holds no pose or the session rejects the paste; a successful
        /// paste returns without a sound.
        /// </summary>
        private void OnPastePoseClicked(object sender, RoutedEventArgs e) {
            PoseData data = GetClipboardPose();
            if (data != null) {
                if (session.PastePose(data)) {
                    return;
                }
            }
            System.Console.Beep();
        }
        
        private void OnPasteMirroredPoseClicked(object sender, RoutedEventArgs e) {
            PoseData data = GetClipboardPose();
            if (data != null) {
                if (session.PasteMirroredPose(data)) {
                    return;
                }
            }
            System.Console.Beep();
        }
        
        private void OnUndoExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.session.Undo();
        }
        
        private void OnRedoExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.session.Redo();
        }
        
        private void OnZoomInClicked(object sender, RoutedEventArgs e) {
            this.session.ZoomIn();
        }
        
        private void OnZoomOutClicked(object sender, RoutedEventArgs e) {
            this.session.ZoomOut();
        }
        
        private void OnCopyBackgroundClicked(object sender, RoutedEventArgs e) {
            BitmapSource picture = session.GetBackgroundPicture();
            if ((picture == null) || (ClipboardHelper.SetImage(picture) == false)) {
                System.Console.Beep();
            }
        }
        
        private void OnCopyCameraBackgroundClicked(object sender, RoutedEventArgs e) {
            // Copies nothing, and beeps, unless the session, scene and background array all exist
            // and the camera index lies in 0 to Length-1; with two backgrounds and index 2, Length
            // <= index holds and the result is null. A valid entry is cast to Texture2D and
            // converted to a BitmapSource.
            BitmapSource picture = ((session == null) || (session.Scene == null) || (session.Scene.PrimaryBackground == null) || (session.Scene.CurrentCameraIndex < 0) || (session.Scene.PrimaryBackground.Length <= session.Scene.CurrentCameraIndex)) ? null : XnaBitmapConverter.Convert((Texture2D)session.Scene.PrimaryBackground[session.Scene.CurrentCameraIndex]);
            if ((picture == null) || (ClipboardHelper.SetImage(picture) == false)) {
                System.Console.Beep();
            }
        }
        
        /// <summary>
        /// Checking one of these two toolbar buttons selects the matching view mode in the context.
        /// </summary>
        private void CheckFirstViewOption(object sender, RoutedEventArgs e) {
            this.Context.SelectButton.IsChecked = true;
        }
        
        private void CheckSecondViewOption(object sender, RoutedEventArgs e) {
            this.Context.MeasureButton.IsChecked = true;
        }
        
        /// <summary>
        /// This handler and the two after it fetch an invoker and a resource stream from
        /// ResourceAccess and pass this window, the sender and the event args; only the string
        /// argument differs between them.
        /// </summary>
        private void OnHelpTopicClicked(object sender, RoutedEventArgs e) {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream stream = ResourceAccess.GetStream();
            invoker.Invoke(stream, "JltW;9heDZ", new object[] { this, sender, e }, null, null);
        }
        
        private void OnLicenseClicked(object sender, RoutedEventArgs e) {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream stream = ResourceAccess.GetStream();
            invoker.Invoke(stream, "NF#.K9heDZ", new object[] { this, sender, e }, null, null);
        }
        
        private void OnCreditsClicked(object sender, RoutedEventArgs e) {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream stream = ResourceAccess.GetStream();
            invoker.Invoke(stream, "#Z=2d9heDZ", new object[] { this, sender, e }, null, null);
        }
        
        private void OnUpdateClicked(object sender, RoutedEventArgs e) {
            // For a network-deployed (ClickOnce) install a modal update window owned by this
            // window is shown; otherwise UpdateWindow.OpenLink is called.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed) {
                UpdateWindow dlg = new UpdateWindow();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            else {
                UpdateWindow.OpenLink();
            }
        }
        
        private void SaveProjectIfChanged(object sender, RoutedEventArgs e) {
            // An error is shown only when TrySaveProject returns false; nothing is shown on
            // success.
            if ((session.TrySaveProject() == false)) {
                Dialogs.ShowError(this, LookupStrings.GetString(-1053622575), LookupStrings.GetString(-1053682799));
            }
        }
        
        /// <summary>
        /// Saves a copy under a new path by calling SaveProject with true, while Save As below
        /// calls it with false. The filter is built by formatting a localized template with the
        /// extension string that is also used as the default extension.
        /// </summary>
        private void OnSaveProjectCopyClicked(object sender, RoutedEventArgs e) {
            string filepath;
            bool? okay;
            ExportDialog dlg = new ExportDialog();
            try {
                dlg.Title = LookupStrings.GetString(-1053683538);
                dlg.SetFilter(string.Format(LookupStrings.GetString(-1053683573), LookupStrings.GetString(-1053683371)));
                dlg.SetDefaultExtension(LookupStrings.GetString(-1053683371));
                dlg.SetFileName(BuildExportFileName(null) + LookupStrings.GetString(-1053645927) + dlg.GetDefaultExtension());
                okay = dlg.ShowDialog(this);
                filepath = dlg.GetFileName();
            }
            finally {
                ((IDisposable)dlg).Dispose();
            }
            if (okay == true) {
                try {
                    session.Project.SaveProject(filepath, true);
                }
                catch (Exception ex) {
                    string msg = string.Format(LookupStrings.GetString(-1053681705), filepath, ex.Message);
                    Dialogs.ShowError(this, LookupStrings.GetString(-1053683396), msg);
                }
            }
        }
        
        private void OnSaveProjectAsClicked(object sender, RoutedEventArgs e) {
            string filepath;
            bool? okay;
            var dlg = new ExportDialog();
            try {
                dlg.Title = LookupStrings.GetString(-1053683416);
                dlg.SetFilter(string.Format(LookupStrings.GetString(-1053679176), LookupStrings.GetString(-1053679202)));
                dlg.SetDefaultExtension(LookupStrings.GetString(-1053679202));
                dlg.SetFileName(BuildExportFileName(null) + LookupStrings.GetString(-1053645927) + dlg.GetDefaultExtension());
                okay = dlg.ShowDialog(this);
                filepath = dlg.GetFileName();
            }
            finally {
                ((IDisposable)dlg).Dispose();
            }
            if (okay == true) {
                try {
                    session.Project.SaveProject(filepath, false);
                }
                catch (Exception ex) {
                    string msg = string.Format(LookupStrings.GetString(-1053681705), filepath, ex.Message);
                    Dialogs.ShowError(this, LookupStrings.GetString(-1053683431), msg);
                }
            }
        }
        
        /// <summary>
        /// The project filter is appended to whatever filter the new dialog already returns from
        /// GetFilter.
        /// </summary>
        private void OnOpenProjectClicked(object sender, RoutedEventArgs e)  {
            bool? okay;
            string filepath;
            var dlg = new FileDialog();
            try {
                dlg.Title = LookupStrings.GetString(-1053679153);
                dlg.SetFilter(dlg.GetFilter() + string.Format(LookupStrings.GetString(-1053679176), LookupStrings.GetString(-1053679202)));
                dlg.SetDefaultExtension(LookupStrings.GetString(-1053679202));
                okay = dlg.ShowDialog(this);
                filepath = dlg.GetFileName();
            }
            finally {
                ((IDisposable)dlg).Dispose();
            }
            if (okay == true) {
                OpenProjectFile2(filepath);
            }
        }
        
        /// <summary>
        /// A path ending with the project extension string, compared with the invariant culture and
        /// ignoring case, opens as a project; any other path is opened as a video. The camera list
        /// is rebuilt only after either open succeeds.
        /// </summary>
        private void OpenProjectFile2(string filepath) {
            SelectTabByName(LookupStrings.GetString(-1053683455));
            try {
                if (filepath.EndsWith(LookupStrings.GetString(-1053683216), true, CultureInfo.InvariantCulture)) {
                    session.OpenProject(filepath);
                }
                else {
                    session.OpenVideo(filepath);
                }
                RebuildCameraList();
            }
            catch (Exception ex) {
                string msg = string.Format(LookupStrings.GetString(-1053681705), filepath, ex.Message);
                Dialogs.ShowError(this, LookupStrings.GetString(-1053681743), msg);
                return;
            }
        }
        
        /// <summary>
        /// Each view toggle changes the session setting and then invalidates the context so the
        /// view redraws with it.
        /// </summary>
        private void OnToggleGridClicked(object sender, RoutedEventArgs e) {
            session.ToggleGrid();
            Context.Invalidate();
        }
        
        private void OnToggleSkeletonClicked(object sender, RoutedEventArgs e) {
            session.ToggleSkeleton();
            Context.Invalidate();
        }
        
        private void OnToggleBonesClicked(object sender, RoutedEventArgs e) {
            session.ToggleBones();
            Context.Invalidate();
        }
        
        private void OnToggleLightingClicked(object sender, RoutedEventArgs e) {
            session.ToggleLighting();
            Context.Invalidate();
        }
        
        private void OnViewZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            Context.Invalidate();
        }
        
        /// <summary>
        /// Copies the default camera's projection into the scene, redraws, then calls
        /// UpdateProjection; nothing happens before a session exists.
        /// </summary>
        private void OnCameraProjectionChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (session != null) {
                session.Scene.ViewProjection = session.Scene.DefaultCamera.Projection;
                Context.Invalidate();
                session.Scene.UpdateProjection();
            }
        }
        
        /// <summary>
        /// Unlike the other export dialogs, the suggested name joins the base name and
        /// ActorAppearance.FileExtension directly, with no separator string between them.
        /// </summary>
        private void OnSaveActorAppearanceClicked(object sender, RoutedEventArgs e) {
            string filepath;
            bool? okay;
            var dlg = new ExportDialog();
            try {
                dlg.Title = LookupStrings.GetString(-1053683221);
                dlg.SetFilter(string.Format(LookupStrings.GetString(-1053679371), ActorAppearance.FileExtension));
                dlg.SetDefaultExtension(ActorAppearance.FileExtension);
                dlg.SetFileName(BuildExportFileName(null) + ActorAppearance.FileExtension);
                okay = dlg.ShowDialog(this);
                filepath = dlg.GetFileName();
            }
            finally {
                ((IDisposable)dlg).Dispose();
            }
            if (okay == true) {
                this.session.ActorProperties.Save(filepath);
            }
        }
        
        /// <summary>
        /// The chosen file is handed to LoadActorFromFile only when the dialog result is exactly
        /// true.
        /// </summary>
        private void OnLoadActorAppearanceClicked(object sender, RoutedEventArgs e) {
            bool? okay;
            string filepath;
            var dlg = new FileDialog();
            try {
                dlg.Title = LookupStrings.GetString(-1053679612);
                dlg.SetFilter(string.Format(LookupStrings.GetString(-1053679371), ActorAppearance.FileExtension));
                dlg.SetDefaultExtension(ActorAppearance.FileExtension);
                okay = dlg.ShowDialog(this);
                filepath = dlg.GetFileName();
            }
            finally {
                ((IDisposable)dlg).Dispose();
            }
            if (okay == true) {
                LoadActorFromFile(filepath);
            }
        }
    }
}
