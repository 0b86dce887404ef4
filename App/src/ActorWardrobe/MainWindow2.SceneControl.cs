/*
 * Routes window commands to the motion-capture context in mocapContext: opening, saving and
 * loading project files, exporting timeline clips to video, copying and pasting pose data and
 * images through the clipboard, and switching editor modes and tracking steps. File handlers show
 * a dialog, read its result and path inside a using block, and act only when the dialog returned
 * true. Load, save, export and tracking failures are caught and shown through MessageService,
 * using the message of the exception after UnwrapOne. Clipboard and panel actions that cannot
 * proceed signal it with Console.Beep. HandleInputKey and CommitTextBoxValue share the
 * isHandlingKey flag for the text box adlg.
 */
using cytaRia;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.SharpDXIntegration;
using evveTix.Video;
using zensaNix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActorWardrobe
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	internal sealed partial class MainWindow2
    {
        /// <summary>
        /// Reads the dependency property but writes through isVideoOpenPropertyKey, so only this
        /// class can change the value.
        /// </summary>
        public bool IsVideoOpen
        {
            get { return (bool)GetValue(IsVideoOpenProperty); }
            private set { SetValue(isVideoOpenPropertyKey, value); }
        }

        private void BrowseAndOpenFile(object a, RoutedEventArgs c)
        {
            // When ador returns false the open is abandoned before any dialog appears; OnClosing
            // uses the same check to cancel closing.
            if (!ador())
            {
                return;
            }
            bool? result;
            string filePath;
            using (FileOpenDialog dialog = FileOpenDialog.mso<FileType>(FileTypeGroups.wrw, StringLookup.cpr(-2113621094)))
            {
                // The result and the chosen path are both read before the using block disposes the
                // dialog.
                result = dialog.msv(this);
                filePath = dialog.msp();
            }
            // The result is a nullable bool, so both false and null count as a cancelled dialog.
            if (result == true)
            {
                adot(filePath);
            }
        }

        private void ForwardFirstTimelineCommand(object a, RoutedEventArgs c)
        {
            TimelinePanel.BrowseAndLoadMotion(a, c);
        }

        private void ForwardSecondTimelineCommand(object a, RoutedEventArgs c)
        {
            TimelinePanel.HandleContextMenuOpened(a, c);
        }

        private void ForwardClipCommand(object a, ExecutedRoutedEventArgs c)
        {
            TimelinePanel.ExportTimelineClip(c.Parameter as TimelineClip);
        }

        private void ExportClipWithCallback(object a, ExecutedRoutedEventArgs c)
        {
            // Passing false makes ExportClip use ExportVideo with a completion callback, while
            // ExportClipDirect passes true to get ExportCleanVideo.
            ExportClip(c.Parameter as TimelineClip, false);
        }

        private void CanExecuteIfVideoOpen(object a, CanExecuteRoutedEventArgs c)
        {
            c.CanExecute = mocapContext != null && mocapContext.IsVideoOpen;
        }

        /// <summary>
        /// Exports clip a to an AVI file; c selects ExportCleanVideo when true and the
        /// callback-based ExportVideo when false. The ExportContext carries the window (adwo) and
        /// the chosen path (adwp), and its adwr method is handed to ExportVideo as an
        /// Action&lt;bool&gt;.
        /// </summary>
        private void ExportClip(TimelineClip a, bool c)
        {
            ExportContext context = new ExportContext();
            context.adwo = this;
            // Without a context or an open video there is nothing to export, so it returns before
            // asking for encoding settings.
            if (mocapContext == null || !mocapContext.IsVideoOpen)
            {
                return;
            }
            AviEncodingSettings settings = dje_z8TZN75DV97ETSRY9ZX9XKESGFD52YRZ38Q_ejd.acaa(this);
            // A null settings object from acaa ends the export without showing the save dialog.
            if (settings == null)
            {
                return;
            }
            bool? result;
            using (FileSaveDialog dialog = FileSaveDialog.rar(DefaultFileTypes.vqm, StringLookup.cpr(-2113621053)))
            {
                string description = mocapContext.GetClipDescription(a);
                // The suggested file name is the clip description from GetClipDescription with a
                // looked-up suffix appended, and the extension set through DefaultFileTypes.vqm.
                dialog.rat(DefaultFileTypes.vqm.SetExtension(description + StringLookup.cpr(-2113580099)));
                result = dialog.rbe(this);
                context.adwp = dialog.ras();
            }
            if (result == true)
            {
                // admq runs before either export call. If that call throws, admr runs before the
                // error message, which names the target path.
                admq();
                try
                {
                    if (!c)
                    {
                        mocapContext.ExportVideo(context.adwp, a, settings, new Action<bool>(context.adwr));
                    }
                    else
                    {
                        mocapContext.ExportCleanVideo(context.adwp, a, settings);
                    }
                }
                catch (Exception e)
                {
                    admr();
                    var msg = string.Format(StringLookup.cpr(-2113632037), context.adwp, e.UnwrapOne().Message);
                    MessageService.eny(this, StringLookup.cpr(-2113658053), msg);
                }
            }
        }

        private void ExportClipDirect(object a, ExecutedRoutedEventArgs c)
        {
            ExportClip(c.Parameter as TimelineClip, true);
        }

        /// <summary>
        /// Shows a menu for file path a. Choice 0 opens the file through the OS, 1 opens its
        /// containing folder and 2 copies the path as text. A dismissed menu or any other index
        /// does nothing.
        /// </summary>
        private void ShowOpenWithMenu(string a)
        {
            string extension = Path.GetExtension(a);
            // An extension with no open command from RegistryHelper still gets an open option,
            // only disabled.
            bool hasOpenCommand = RegistryHelper.GetExtensionOpenCommand(extension) != null;
            MessageService.ContextMenuBuilder builder = new MessageService.ContextMenuBuilder();
            builder.epi(StringLookup.cpr(-2113621205));
            builder.epm(StringLookup.cpr(-2113621188));
            builder.epk(string.Format(StringLookup.cpr(-2113621222), a));
            IList<MessageService.DialogOption> options = builder.epv();
            MessageService.DialogOption openOption;
            // Both branches add an open option at the same position, so the indices handled in the
            // switch stay the same whether or not opening is possible.
            if (!hasOpenCommand)
            {
                openOption = new MessageService.DialogOption();
                openOption.eos(StringLookup.cpr(-2113633104));
                // The disabled option's text is formatted with the extension, so the menu says
                // which extension has no handler.
                openOption.eoq(string.Format(StringLookup.cpr(-2113633091), extension));
                openOption.IsEnabled = false;
            }
            else
            {
                openOption = new MessageService.DialogOption(StringLookup.cpr(-2113633104), StringLookup.cpr(-2113621160));
            }
            options.Add(openOption);
            builder.epv().Add(new MessageService.DialogOption(StringLookup.cpr(-2113633242), StringLookup.cpr(-2113621363)));
            builder.epv().Add(new MessageService.DialogOption(StringLookup.cpr(-2113633171), StringLookup.cpr(-2113621254)));
            builder.epv().Add(MessageService.DialogOption.eov(StringLookup.cpr(-2113619072), StringLookup.cpr(-2113619058)));
            int? choice = MessageService.eoe(builder);
            // A null choice means the menu closed with nothing picked.
            if (!choice.HasValue)
            {
                return;
            }
            switch (choice.Value)
            {
                case 0:
                    FileUtils.OpenByOS(a);
                    break;
                case 1:
                    FileUtils.OpenContainingFolder(a);
                    break;
                case 2:
                    ClipboardHelper.TrySetText(a);
                    break;
            }
        }

        private void CloseWindow(object a, RoutedEventArgs c)
        {
            Close();
        }

        /// <summary>
        /// Closing is cancelled when ador returns false. The exit work (OnAppExiting, then adtm)
        /// runs only if Cancel is still false at that point, which also covers a cancel set before
        /// this override ran. The base call is made in every case.
        /// </summary>
        protected override void OnClosing(CancelEventArgs a)
        {
            if (!ador())
            {
                a.Cancel = true;
            }
            if (!a.Cancel)
            {
                AppHost.wks().wkx().OnAppExiting();
                adtm();
            }
            base.OnClosing(a);
        }

        /// <summary>
        /// A null pose and a failed TrySetCustomData both end in a beep, so the user hears about
        /// either.
        /// </summary>
        private void CopyPoseToClipboard(PoseData a)
        {
            if (a == null || !ClipboardHelper.TrySetCustomData<PoseData>(a))
            {
                Console.Beep();
            }
        }

        /// <summary>
        /// Returns whatever TryGetCustomData leaves in the out value; callers test for null before
        /// using it.
        /// </summary>
        private PoseData GetPoseFromClipboard()
        {
            PoseData pose;
            ClipboardHelper.TryGetCustomData<PoseData>(out pose);
            return pose;
        }

        private void CopyCurrentPose(object a, RoutedEventArgs c)
        {
            CopyPoseToClipboard(mocapContext.GetPoseData());
        }

        private void CopyPoseJoints(object a, RoutedEventArgs c)
        {
            // The three selected-bone copies differ only in the flag pair passed: (true, false)
            // here, (true, true) and (false, true) below.
            CopyPoseToClipboard(mocapContext.GetSelectedBonePoseData(true, false));
        }

        private void CopyPoseJointsFull(object a, RoutedEventArgs c)
        {
            CopyPoseToClipboard(mocapContext.GetSelectedBonePoseData(true, true));
        }

        private void CopyPoseTransform(object a, RoutedEventArgs c)
        {
            CopyPoseToClipboard(mocapContext.GetSelectedBonePoseData(false, true));
        }

        private void PastePoseToScene(object a, RoutedEventArgs c)
        {
            PoseData pose = GetPoseFromClipboard();
            // Beeps when there is no pose on the clipboard or ApplyPoseData returns false; the
            // region variant below follows the same pattern with ApplyPoseDataToRegion.
            if (pose != null && mocapContext.ApplyPoseData(pose))
            {
                return;
            }
            Console.Beep();
        }

        private void PastePoseToSelection(object a, RoutedEventArgs c)
        {
            PoseData pose = GetPoseFromClipboard();
            if (pose != null && mocapContext.ApplyPoseDataToRegion(pose))
            {
                return;
            }
            Console.Beep();
        }

        private void InvokeEditorActionOne(object a, ExecutedRoutedEventArgs c)
        {
            mocapContext.CopyRightHandToLeft();
        }

        private void InvokeEditorActionTwo(object a, ExecutedRoutedEventArgs c)
        {
            mocapContext.CopyLeftHandToRight();
        }

        private void InvokeEditorActionThree(object a, RoutedEventArgs c)
        {
            mocapContext.ResetCurrentFrame();
        }

        private void InvokeEditorActionFour(object a, RoutedEventArgs c)
        {
            mocapContext.ReflectPose();
        }

		void CopyFrameImage(object a, System.Windows.RoutedEventArgs c)
        {
            // A null bitmap and a failed TrySetImage both end in a beep.
            var bitmap = mocapContext.GetVideoFrameBitmap();
            if (bitmap != null && ClipboardHelper.TrySetImage(bitmap))
            {
                return;
            }
            Console.Beep();
        }
		
		void CopyBackgroundImage(object a, System.Windows.RoutedEventArgs c)
        {
            // Each link of the chain is checked before it is used, and the camera index must
            // satisfy 0 <= index < Length. For example, index 2 with two backgrounds yields null
            // and a beep instead of an out-of-range access.
            var bitmap = mocapContext != null && mocapContext.Scene != null &&
                mocapContext.Scene.PrimaryBackground != null &&
                mocapContext.Scene.CurrentCameraIndex >= 0 &&
                mocapContext.Scene.PrimaryBackground.Length > mocapContext.Scene.CurrentCameraIndex ?
                BitmapTextureConverter.Convert(mocapContext.Scene.PrimaryBackground[mocapContext.Scene.CurrentCameraIndex]) : null;
            if (bitmap != null && ClipboardHelper.TrySetImage(bitmap))
            {
                return;
            }
            Console.Beep();
        }

		void RunStoredActionA(object a, System.Windows.RoutedEventArgs c)
        {
            // Hands this window, the sender and the event args to dcs on the ActivityLogger from
            // ResourceLoader.kke, together with kkf; the four RunStoredAction handlers differ only
            // in the string argument.
            ActivityLogger host = ResourceLoader.kke();
            host.dcs(ResourceLoader.kkf(), "?U(<\\Unsrd", new object[] { this, a, c });
        }

		void RunStoredActionB(object a, System.Windows.RoutedEventArgs c)
        {
            ActivityLogger host = ResourceLoader.kke();
            host.dcs(ResourceLoader.kkf(), "%0<6!Unsrd", new object[] { this, a, c });
        }

		void RunStoredActionC(object a, System.Windows.RoutedEventArgs c)
        {
            ActivityLogger host = ResourceLoader.kke();
            host.dcs(ResourceLoader.kkf(), "(BC5*Unsrd", new object[] { this, a, c });
        }

		void RunStoredActionD(object a, System.Windows.RoutedEventArgs c)
        {
            ActivityLogger host = ResourceLoader.kke();
            host.dcs(ResourceLoader.kkf(), "=TbFoUnsrd", new object[] { this, a, c });
        }
		
		private void SaveProjectFile(object a, System.Windows.RoutedEventArgs c)
        {
            bool? result;
            string filePath;
            // The default name comes from GetClipDescription(null), meaning no clip is passed. The
            // file is saved with mwg(path, true), while SaveProjectCopy passes false.
            using (FileSaveDialog dialog = FileSaveDialog.rar(FileTypeRegistry.hxj, StringLookup.cpr(-2113621443)))
            {
                string description = mocapContext.GetClipDescription(null);
                dialog.rat(FileTypeRegistry.hxj.SetExtension(description));
                result = dialog.rbe(this);
                filePath = dialog.ras();
            }
            // Anything but a true result, including null, leaves the project unsaved.
            if (result != true)
            {
                return;
            }
            try
            {
                mocapContext.Project.mwg(filePath, true);
            }
            catch (Exception e)
            {
                var msg = string.Format(StringLookup.cpr(-2113641961), filePath, e.UnwrapOne().Message);
                MessageService.eny(this, StringLookup.cpr(-2113621385), msg);
            }
        }

		void SaveProjectCopy(object a, System.Windows.RoutedEventArgs c)
        {
            bool? result;
            string filePath;
            // Same flow as SaveProjectFile, but the dialog is built from hxh, the extension comes
            // from hxf, and mwg gets false.
            using (FileSaveDialog dialog = FileSaveDialog.rar<FileType>(FileTypeRegistry.hxh, StringLookup.cpr(-2113621429)))
            {
                string description = mocapContext.GetClipDescription(null);
                dialog.rat(FileTypeRegistry.hxf.SetExtension(description));
                result = dialog.rbe(this);
                filePath = dialog.ras();
            }
            if (result != true)
            {
                return;
            }
            try
            {
                mocapContext.Project.mwg(filePath, false);
            }
            catch (Exception e)
            {
                var msg = string.Format(StringLookup.cpr(-2113641961), filePath, e.UnwrapOne().Message);
                MessageService.eny(this, StringLookup.cpr(-2113621581), msg);
            }
        }
		
		void BrowseAndLoadProject(object a, System.Windows.RoutedEventArgs c)
        {
            bool? result;
            string filePath;
            using (FileOpenDialog dialog = FileOpenDialog.mso<FileType>(FileTypeRegistry.hxi, StringLookup.cpr(-2113621621)))
            {
                result = dialog.msv(this);
                filePath = dialog.msp();
            }
            if (result == true)
            {
                this.LoadProjectFile(filePath);
            }
        }
        //Open file, name of file is path
        private void LoadProjectFile(string a)
        {
            // When adoj(adls) returns false the load is refused with a beep; the import and export
            // helpers below use the same gate with their own targets.
            if (!adoj(adls))
            {
                Console.Beep();
                return;
            }
            try
            {
                mocapContext.LoadProjectFile(a);
                // adou runs only after LoadProjectFile returns, so a failed load skips it and goes
                // straight to the error message.
                adou();
            }
            catch (Exception e)
            {
                var msg = string.Format(StringLookup.cpr(-2113641961), a, e.UnwrapOne().Message);
                MessageService.eny(this, StringLookup.cpr(-2113641863), msg);
            }

        }

		void OnTimelineScaleChanged(object a, System.Windows.RoutedPropertyChangedEventArgs<double> c)
        {
            // Unlike OnPlaybackPositionChanged, this handler does not test mocapContext for null
            // before use.
            mocapContext.Scene.ymk();
            mocapContext.AnimationEditor.RefreshModelScale();
        }
		
		void OnPlaybackPositionChanged(object a, System.Windows.RoutedPropertyChangedEventArgs<double> c)
        {
            // Skips the scene refresh while no context exists. Otherwise it runs ylv, resets the
            // camera offset and refreshes the model scale, in that order.
            if (mocapContext != null)
            {
                mocapContext.Scene.ylv();
                mocapContext.Scene.ResetCameraOffset();
                mocapContext.AnimationEditor.RefreshModelScale();
            }

        }

        private void ImportToSourcePanel(string a)
        {
            if (!adoj(adma))
            {
                Console.Beep();
                return;
            }
            admb.LoadActorFile(a);
        }

        private void ExportToFirstPanel(string a)
        {
            if (!adoj(admi))
            {
                Console.Beep();
                return;
            }
            ExportPanel.adcq(a);
        }

        private void ExportToSecondPanel(string a)
        {
            if (!adoj(SecondExportTab))
            {
                Console.Beep();
                return;
            }
            biomechEditor.LoadProfile2(a);
        }

		void OpenHelpLink(object a, System.Windows.RoutedEventArgs c)
        {
            // Starts a process from a ProcessStartInfo whose only argument is a looked-up string;
            // OpenSupportLink does the same with another string.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StringLookup.cpr(-2113621567)));
        }

		void OpenSupportLink(object a, System.Windows.RoutedEventArgs c)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StringLookup.cpr(-2113621537)));
        }

		void ShowSettingsPanel(object a, System.Windows.RoutedEventArgs c)
        {
            this.RunActionTen();
        }

		void ShowDiagnosticsPanel(object a, System.Windows.RoutedEventArgs c)
        {
            this.RunActionEleven();
        }
		
		void ExecuteProjectAction(object a, System.Windows.RoutedEventArgs c)
        {
            mocapContext.AlignToTPose();
        }

		/// <summary>
		/// Toggles pose editing. When a mode is active it is saved in previousMode, PoseEditMode
		/// becomes None and that mode's radio button is unchecked. When no mode is active it does
		/// not set PoseEditMode itself and only checks the radio button for previousMode.
		/// </summary>
		void SwitchEditorMode(object a, System.Windows.RoutedEventArgs c)
        {
            if (mocapContext.AnimationEditor.PoseEditMode != EditorMode.None)
            {
                previousMode = mocapContext.AnimationEditor.PoseEditMode;
                mocapContext.AnimationEditor.PoseEditMode = EditorMode.None;
                GetModeRadioButton(previousMode).IsChecked = false;
                return;
            }
            GetModeRadioButton(previousMode).IsChecked = true;
        }

		/// <summary>
		/// Maps an editor mode to its radio button. None and any unlisted value fall to
		/// ModeRadioButton0, the same button as Rotation.
		/// </summary>
		RadioButton GetModeRadioButton(EditorMode a)
        {
            switch(a)
            {
                case EditorMode.Rotation:
                    return ModeRadioButton0;
                case EditorMode.Position:
                    return ModeRadioButton1;
                case EditorMode.IkHipAttach:
                    return ModeRadioButton2;
                case EditorMode.IkLimbAttach:
                    return adky;
                case EditorMode.IkLimbAxis:
                    return ModeRadioButton4;
                default:
                    return ModeRadioButton0;
            }
        }

		void StartProcessing(object a, System.Windows.RoutedEventArgs c)
        {
            // These handlers do nothing without a context or while IsProcessing is true, so a
            // running process is never sent another call.
            if (mocapContext == null || mocapContext.IsProcessing)
            {
                return;
            }
            mocapContext.IncreaseTrajectoryFilter();
        }
		
		void CancelProcessing(object a, System.Windows.RoutedEventArgs c)
        {
            if (mocapContext == null || mocapContext.IsProcessing)
            {
                return;
            }
            mocapContext.CenterLight();
        }

		void PauseProcessing(object a, System.Windows.RoutedEventArgs c)
        {
            if (mocapContext == null || mocapContext.IsProcessing)
            {
                return;
            }
            mocapContext.DecreaseTrajectoryFilter();
        }
		
		void RunProcessingTask(object a, System.Windows.RoutedEventArgs c)
        {
            if (mocapContext == null || mocapContext.IsProcessing)
            {
                return;
            }
            try
            {
                mocapContext.StartTracking();
            }
            catch (Exception e)
            {
                // Tracking failures are shown with only the exception message as the body, without
                // a file path.
                MessageService.eny(this, StringLookup.cpr(-2113592007), e.UnwrapOne().Message);
            }
        }

		void FocusInputTextBox(object a, System.Windows.Input.ExecutedRoutedEventArgs c)
        {
            adlg.Focus();
        }
		
		void SelectAllInput(object a, System.Windows.RoutedEventArgs c)
        {
            // StopAllTracking runs before the text is selected.
            mocapContext.StopAllTracking();
            adlg.SelectAll();
        }
		
		void CommitTextBoxValue(object a, System.Windows.RoutedEventArgs c)
        {
            // While HandleInputKey has the flag set this returns early, so no second UpdateSource
            // happens during its focus move.
            if (isHandlingKey)
            {
                return;
            }
            adlg.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

		private void HandleInputKey(object a, KeyEventArgs c)
        {
            // The previous flag value is restored in finally rather than cleared, so a nested call
            // keeps the outer call's value and an exception cannot leave the flag stuck at true.
            bool isReturn = isHandlingKey;

            isHandlingKey = true;
            try
            {
                switch(c.Key)
                {
                    case Key.Return:
                        // Return writes the typed text to the bound source, then moves focus to
                        // the next element.
                        adlg.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                        adlg.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        break;
                    case Key.Escape:
                        // Escape reloads the text from the source, discarding the edit, then moves
                        // focus. Other keys leave the text box unchanged.
                        adlg.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                        adlg.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        break;
                }
            }
            finally
            {
                isHandlingKey = isReturn;
            }

        }
    }
}
