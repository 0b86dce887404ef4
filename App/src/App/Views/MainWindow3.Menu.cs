using System.Collections.Generic;
using System.IO;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.Video;
using zensaNix;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Views
{
    internal sealed partial class MainWindow3 : ObservableDialog
    {
        #region Event Handlers (Project/Scene Level)
        private void ExportProjectClick(object sender, RoutedEventArgs e)
        {
            bool wasPlaying = editorSession.IsPlaying;
            editorSession.__n378b64dfbcbad5a40834f93f();
            var project = editorSession.Project.ubt();
            if (project is null)
            {
                System.Console.Beep();
                return;
            }
            if (editorSession.lkw())
            {
                var nameUpdater = new ItemNameUpdater();
                nameUpdater.Owner = this;
                bool? dialogResult;
                using (var exportDialog = ExportDialog.kph(project, StringTable.pxg(1110995528)))
                {
                    exportDialog.kpj(editorSession.Project.ude());
                    dialogResult = exportDialog.kpu(this);
                    nameUpdater.ItemName = exportDialog.kpi();
                }
                if (dialogResult == true)
                {
                    Action applyItemName = nameUpdater.ApplyItemName;
                    MainWindow2.TraceCall(applyItemName, StringTable.pxg(1110991105), true, true);
                    AddToRecentFiles(editorSession.Project.ProjectPath);
                }
            }
            if (wasPlaying)
                editorSession.lqe(false);
        }

        private void ConfirmAndStop(object sender, RoutedEventArgs e)
        {
            if (!ConfirmSaveChanges()) return;
            editorSession.lli(false);
        }

        private void OpenProjectFile(object sender, RoutedEventArgs e)
        {
            if (!ConfirmSaveChanges())
                return;
            System.Nullable<bool> dialogResult;
            string fileName;
            using (var openDialog = FileSelectionDialog.dqm<FileType>(ProfileFileTypes.isd, StringTable.pxg(1110995506)))
            {
                dialogResult = openDialog.dqt(this);
                fileName = openDialog.dqn();
            }
            if (dialogResult.GetValueOrDefault() && dialogResult != null)
                LoadSceneFile(fileName);
        }

        private void RelayToTimelineFirst(object sender, RoutedEventArgs e)
        {
            retargetPanel.OnLoadProfileClick(sender, e);
        }

        private void RelayToTimelineSecond(object sender, RoutedEventArgs e)
        {
            retargetPanel.OnMenuOpened(sender, e);
        }

        private void ForwardClipToTimeline(object sender, ExecutedRoutedEventArgs e)
        {
            retargetPanel.ExportMotion(e.Parameter as TimelineClip);
        }

        private void ExportClipCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ExportClipToAvi(e.Parameter as TimelineClip);
        }

        private void CanExecuteWhenVideoOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((this.editorSession != null) && this.editorSession.IsVideoOpen);
        }

        private void ExportClipToAvi(TimelineClip clip)
        {
            if ((editorSession == null) || (!editorSession.IsVideoOpen)) return;
            AviEncodingSettings encodingSettings = CodecSettingsWindow.Edit(this);
            if (encodingSettings == null)
                return;
            var exportContext = new ExportContext();
            exportContext.Owner = this;
            Nullable<bool> dialogResult;
            using (var saveDialog = ExportDialog.kph(FileFormatCatalog.eeb, StringTable.pxg(1110995481)))
            {
                string baseName = editorSession.lqm(clip);
                saveDialog.kpj(FileFormatCatalog.eeb.SetExtension(baseName + StringTable.pxg(1111049986)));
                dialogResult = saveDialog.kpu(this);
                exportContext.FilePath = saveDialog.kpi();
            }
            if (dialogResult == true)
            {
                DisableResizeOnModernOs();
                try
                {
                    Action<bool> onFinished = exportContext.OnExportFinished;
                    editorSession.lpf(exportContext.FilePath, clip, encodingSettings, onFinished);
                }
                catch (Exception ex)
                {
                    ReleaseResizeLock();
                    string message = string.Format(StringTable.pxg(1110991716), exportContext.FilePath, ex.UnwrapOne().Message);
                    DialogService.xxi(this, StringTable.pxg(1110971940), message);
                }
            }

        }

        private void ShowOpenFileOptions(string path)
        {
            string extension = System.IO.Path.GetExtension(path);
            bool hasOpenCommand = RegistryHelper.GetExtensionOpenCommand(extension) != null;
            var options = new DialogService.DialogOptions();
            options.xyn(StringTable.pxg(1110996417));
            options.xyr(StringTable.pxg(1110996436));
            options.xyp(string.Format(StringTable.pxg(1110996402), path));
            IList<DialogService.DialogButton> buttons = options.xza();
            DialogService.DialogButton openButton;
            if (!hasOpenCommand)
            {
                openButton = new DialogService.DialogButton();
                openButton.xzk(StringTable.pxg(1110993460));
                openButton.xzi(string.Format(StringTable.pxg(1110993471), extension));
                openButton.xzo(false);
            }
            else
            {
                openButton = new DialogService.DialogButton(StringTable.pxg(1110993460), StringTable.pxg(1110996336));
            }
            buttons.Add(openButton);
            options.xza().Add(new DialogService.DialogButton(StringTable.pxg(1110994346), StringTable.pxg(1110996259)));
            options.xza().Add(new DialogService.DialogButton(StringTable.pxg(1110994287), StringTable.pxg(1110996242)));
            options.xza().Add(DialogService.DialogButton.xzp(StringTable.pxg(1110994180), StringTable.pxg(1110994194)));
            int? choice = DialogService.xxm(options);
            if (!choice.HasValue)
                return;
            switch (choice.Value)
            {
                case 0:
                    FileUtils.OpenByOS(path);
                    break;
                case 1:
                    FileUtils.OpenContainingFolder(path);
                    break;
                case 2:
                    ClipboardHelper.TrySetText(path);
                    break;
            }
        }

        private void CloseWindowClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!ConfirmSaveChanges())
                e.Cancel = true;
            if (!e.Cancel)
            {
                AppHelper.qmc().qmh().OnAppExiting();
                SyncRecentFiles();
            }
            base.OnClosing(e);
        }
        #endregion

        #region Event Handlers (poselevel)
        void CopyPoseToClipboard(PoseData pose)
        {
            if (pose == null || !ClipboardHelper.TrySetCustomData(pose))
                System.Console.Beep();
        }
        private PoseData GetPoseFromClipboard()
        {
            PoseData pose;
            ClipboardHelper.TryGetCustomData<PoseData>(out pose);
            return pose;
        }


        void CopyCurrentPose(object sender, RoutedEventArgs e)
        {
            PoseData pose = editorSession.lpg();
            CopyPoseToClipboard(pose);
        }

        void CopyPoseFromTrack(object sender, RoutedEventArgs e)
        {
            PoseData pose = editorSession.lph(true, false);
            CopyPoseToClipboard(pose);
        }

        void CopyPoseWithKeys(object sender, RoutedEventArgs e)
        {
            PoseData pose = editorSession.lph(true, true);
            CopyPoseToClipboard(pose);
        }

        void CopyPoseLocal(object sender, RoutedEventArgs e)
        {
            PoseData pose = editorSession.lph(false, true);
            CopyPoseToClipboard(pose);
        }

        void PastePoseAtCurrent(object sender, RoutedEventArgs e)
        {
            PoseData pose = GetPoseFromClipboard();
            if (pose != null && editorSession.lpi(pose))
                return;
            System.Console.Beep();
        }
        void PastePoseAlternate(object sender, RoutedEventArgs e)
        {
            PoseData pose = GetPoseFromClipboard();
            if (pose != null && editorSession.lpj(pose))
                return;
            System.Console.Beep();
        }

        void UndoEditCommand(object sender, ExecutedRoutedEventArgs e)
        {
            editorSession.lpn();
        }

        void RedoEditCommand(object sender, ExecutedRoutedEventArgs e)
        {
            editorSession.lpo();
        }

        void PlayClick(object sender, RoutedEventArgs e)
        {
            editorSession.lpk();
        }

        void StopClick(object sender, RoutedEventArgs e)
        {
            editorSession.lpm();
        }

        public bool IsVideoOpen
        {
            get { return (bool)GetValue(IsActiveProperty); }
            private set { SetValue(IsActivePropertyKey, value); }
        }

        void CopyFrameToClipboard(object sender, RoutedEventArgs e)
        {
            BitmapSource image = editorSession.lpc();
            if (image == null || !ClipboardHelper.TrySetImage(image))
                System.Console.Beep();
        }

        void CopyBackgroundToClipboard(object sender, RoutedEventArgs e)
        {
            var image = editorSession != null && editorSession.Scene != null && editorSession.Scene.PrimaryBackground != null && editorSession.Scene.CurrentCameraIndex >= 0
                && editorSession.Scene.PrimaryBackground.Length > editorSession.Scene.CurrentCameraIndex
                ? evveTix.SharpDXIntegration.BitmapTextureConverter.Convert(editorSession.Scene.PrimaryBackground[editorSession.Scene.CurrentCameraIndex])
                : null;
            if (image == null || !ClipboardHelper.TrySetImage(image))
                System.Console.Beep();
        }

        void RunEmbeddedToolFirst(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "R772Z#6tJ=", new object[] { this, sender, e });
        }

        void RunEmbeddedToolSecond(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "W(R-n#6tJ=", new object[] { this, sender, e });
        }

        void RunEmbeddedToolThird(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "%o33.#6tJ=", new object[] { this, sender, e });
        }

        void RunEmbeddedToolFourth(object sender, RoutedEventArgs e)
        {
            ResourceLocator.oam().hsx(ResourceLocator.oan(), "-qs^E#6tJ=", new object[] { this, sender, e });
        }

        void ImportProjectClick(object sender, RoutedEventArgs e)
        {
            Nullable<bool> dialogResult;
            string fileName;
            using (var saveDialog = ExportDialog.kph(DialogFileTypes.uhd, StringTable.pxg(1110996179)))
            {
                string baseName = editorSession.lqm(null);
                saveDialog.kpj(DialogFileTypes.uhd.SetExtension(baseName));
                dialogResult = saveDialog.kpu(this);
                fileName = saveDialog.kpi();
            }
            if (dialogResult == true)
            {
                try
                {
                    editorSession.Project.udg(fileName, true);
                }
                catch (Exception ex)
                {
                    string message = string.Format(StringTable.pxg(1110986507), fileName, ex.UnwrapOne().Message);
                    DialogService.xxi(this, StringTable.pxg(1110996109), message);
                }
            }
        }

        void SaveCopyClick(object sender, RoutedEventArgs e)
        {
            Nullable<bool> dialogResult;
            string fileName;
            using (var saveDialog = ExportDialog.kph<FileType>(DialogFileTypes.uhb, StringTable.pxg(1110996065)))
            {
                string baseName = editorSession.lqm(null);
                saveDialog.kpj(DialogFileTypes.ugz.SetExtension(baseName));
                dialogResult = saveDialog.kpu(this);
                fileName = saveDialog.kpi();
            }
            if (dialogResult == true)
            {
                try
                {
                    editorSession.Project.udg(fileName, false);
                }
                catch (Exception ex)
                {
                    string message = string.Format(StringTable.pxg(1110986507), fileName, ex.UnwrapOne().Message);
                    DialogService.xxi(this, StringTable.pxg(1110996041), message);
                }
            }
        }

        void LoadFileFromPicker(object sender, RoutedEventArgs e)
        {
            Nullable<bool> dialogResult;
            string fileName;
            using (var openDialog = FileSelectionDialog.dqm<FileType>(DialogFileTypes.uhc, StringTable.pxg(1110996001)))
            {
                dialogResult = openDialog.dqt(this);
                fileName = openDialog.dqn();
            }
            if (dialogResult == true)
                LoadProjectFromPath(fileName);
        }

        void LoadProjectFromPath(string path)
        {
            if (!SelectTab(projectTab))
            {
                System.Console.Beep();
                return;
            }
            try
            {
                editorSession.lnz(path);
                RebuildViewsAndCameras();
            }
            catch (Exception ex)
            {
                string message = string.Format(StringTable.pxg(1110986507), path, ex.UnwrapOne().Message);
                DialogService.xxi(this, StringTable.pxg(1110986477), message);
            }
        }

        void OnZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            editorSession.Scene.stt();
            editorSession.AnimationEditor.__nbdeca9d7cd8300d04be79082();
        }
        void OnTimelineScrollChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (editorSession != null)
            {
                editorSession.Scene.ste();
                editorSession.Scene.__n2f9394c21fa786065b878103();
                editorSession.AnimationEditor.__nbdeca9d7cd8300d04be79082();
            }
        }
        void ShowInScenePanel(string path)
        {
            if (!SelectTab(clothingTab))
            {
                System.Console.Beep();
                return;
            }
            clothingEditor.LoadActor(path);
        }

        void WriteToOutputPanel(string path)
        {
            if (!SelectTab(markerTab))
            {
                System.Console.Beep();
                return;
            }
            analysisView.LoadBatchFile(path);
        }

        void WriteToLogPanel(string path)
        {
            if (!SelectTab(biomechTab))
            {
                System.Console.Beep();
                return;
            }
            boneChooser.LoadProfile2(path);
        }

        void OpenHelpLink(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StringTable.pxg(1110995991)));
        }

        void OpenWebsiteLink(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StringTable.pxg(1110996981)));
        }
        void ResetPanelLayout(object sender, RoutedEventArgs e)
        {
            ApplyDefaultPanelLayout();
        }
        void RestorePanelLayout(object sender, RoutedEventArgs e)
        {
            ApplySavedPanelLayout();
        }

        void CopyCameraMatrix(object sender, RoutedEventArgs e)
        {
            var cameraMatrix = editorSession.lmi();
            editorSession.AnimationEditor.__nea163e3377c64392b63968e0(cameraMatrix);
        }

        void SwitchViewMode(object sender, RoutedEventArgs e)
        {
            if (editorSession.AnimationEditor.__n7fce596feeaf2c61994a5626() != AnimationSlot._None)
            {
                lastViewMode = editorSession.AnimationEditor.__n7fce596feeaf2c61994a5626();
                editorSession.AnimationEditor.__n3dc439040c5d247dc893d345(AnimationSlot._None);
                GetRadioForMode(lastViewMode).IsChecked = false;
            }
            else
                GetRadioForMode(lastViewMode).IsChecked = true;
        }
        System.Windows.Controls.RadioButton GetRadioForMode(AnimationSlot mode)
        {
            switch (mode)
            {
                case AnimationSlot._Rotate: return firstModeRadio;
                case AnimationSlot._Translate: return secondModeRadio;
                case AnimationSlot._Scale: return thirdModeRadio;
                case AnimationSlot._ExplicitPoses: return fourthModeRadio;
                case AnimationSlot._IKArms: return fifthModeRadio;
                default: return firstModeRadio;
            }
        }
        #endregion Event Handlers

        #region Event Handlers (tools)
        void RunPrimaryJobClick(object sender, RoutedEventArgs e)
        {
            if (editorSession == null || editorSession.IsProcessing)
                return;

            editorSession.lps();
        }
        void RunSecondaryJobClick(object sender, RoutedEventArgs e)
        {
            if (editorSession == null || editorSession.IsProcessing)
                return;
            editorSession.lny();
        }
        void RunAlternateJobClick(object sender, RoutedEventArgs e)
        {
            if (editorSession == null || editorSession.IsProcessing)
                return;
            editorSession.lpt();
        }

        void RunVerificationClick(object sender, RoutedEventArgs e)
        {
            if (editorSession == null || editorSession.IsProcessing)
                return;
            try
            {
                editorSession.lpv();
            }
            catch (Exception ex)
            {
                DialogService.xxi(this, StringTable.pxg(1111070016), ex.UnwrapOne().Message);
            }
        }
        #endregion
    }
}
