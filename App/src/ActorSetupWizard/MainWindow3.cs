using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.Video;
using zensaNix;
using evveTix.SharpDXIntegration;

namespace ActorSetupWizard
{
    internal sealed partial class MainWindow3 : NotifyingWindow
    {
        private void RefreshView()
        {
            RebuildCharacterButtons();

            //==========================================================
            // Camera buttons
            //==========================================================

            CameraToolBar.Items.Clear();

            Style radioStyle = (Style)Resources[StyleResourceKey];


            // Each button's DataContext holds its camera index as a boxed int, which
            // OnCameraSelected unboxes. Only the first button starts checked.
            for (int i = 0; i < document.Scene.Cameras.Count; i++)
            {
                var radio = new RadioButton
                {
                    Style = radioStyle,
                    DataContext = i,
                    ToolTip = string.Format("Display Camera {0}", i + 1),
                    IsChecked = (i == 0)
                };

                radio.Click += OnCameraSelected;

                CameraToolBar.Items.Add(radio);
            }


            // Camera 0 is selected here to match the button checked above, so the view and the
            // toolbar agree after every rebuild.
            document.dyn(0);

            //==========================================================
            // Update tabs
            //==========================================================

            airt.Viewport = document.Scene;
            CameraPanel.ajgr = document.Scene;
            LightPanel.ahut = document.Scene;
            MotionPanel.Scene = document.Scene;


            //==========================================================
            // Show video
            //==========================================================

            if (document.Scene.Cameras.Count >= 2)
            {
                CustomModeButton.Visibility = Visibility.Collapsed;
                ResetButton.Visibility = Visibility.Collapsed;
            }
            else if (document.VideoTexture != null && !document.Scene.IsDepthVideo)
            {
                CustomModeButton.Visibility = Visibility.Visible;
                ResetButton.Visibility = Visibility.Visible;
            }
            else
            {
                CustomModeButton.Visibility = Visibility.Collapsed;
                ResetButton.Visibility = Visibility.Collapsed;
            }

            document.AnimationEditor.__na51b5d621c895ad9f19c30db();

            TimelineEditor.UpdateDepthCheckBox();

            aisc.UpdateButtonStates();

            aise.aini();


            aism.RefreshProject();

        }

        private void OnCameraSelected(object sender, RoutedEventArgs e)
        {
            // The buttons are created in code and grouped by hand. Exactly one stays checked: the
            // one that raised Click, matched by reference.
            foreach (var radio in CameraToolBar.Items.OfType<RadioButton>())
                radio.IsChecked = (object)radio == (object)sender;

            // The unboxing throws unless DataContext is an int. The button builders always set it
            // that way.
            int cameraIndex = (int)((FrameworkElement)sender).DataContext;

            document.dyn(cameraIndex);

            document.AnimationEditor.__na51b5d621c895ad9f19c30db();
        }

        private void RebuildCharacterButtons()
        {
            //==========================================================
            // Character buttons
            //==========================================================
            aira.Items.Clear();

            Style radioStyle = (Style)Resources[StyleResourceKey];

            // The character buttons follow the same rule as the camera buttons: the index is kept
            // in DataContext and only the first button starts checked.
            for (int i = 0; i < document.CharacterCount; i++)
            {
                var radio = new RadioButton
                {
                    Style = radioStyle,
                    DataContext = i,
                    ToolTip = string.Format("Display Character {0}", i + 1),
                    IsChecked = (i == 0)
                };

                radio.Click += OnCharacterSelected;

                aira.Items.Add(radio);
            }
        }

        private void OnCharacterSelected(object sender, RoutedEventArgs e)
        {
            foreach (var radio in aira.Items.OfType<RadioButton>())
                radio.IsChecked = (object)radio == (object)sender;

            int characterIndex = (int)((FrameworkElement)sender).DataContext;

            // Setting the index is the whole selection step. No further refresh call follows here,
            // unlike the camera handler.
            document.SelectedCharacterIndex = characterIndex;
        }

        private void OnSaveScene(object sender, RoutedEventArgs e)
        {
            // When plm() returns false, nothing is written here and the request goes to
            // SaveSceneAs, which asks the user for a file name.
            if (document.Project.plm())
            {
                bool isPlaying = document.IsPlaying;

                document.__n672ddba8e25f9c2f44caff3d();
                bool result = document.dsx();

                if (result)
                {
                    Action action = new Action(ajak);
                    string status = "Saving ...";
                    bool useDelay = true;
                    bool force = true;

                    ActionRunner.ahzp(action, status, useDelay, force);
                }



                // The playing state is read before the call on the line above and checked only
                // after the save has been handed to ActionRunner, so ear(false) runs only when
                // playback was on at the moment the user asked to save.
                if (isPlaying)
                    document.ear(false);

            }
            else
            {
                SaveSceneAs(sender, e);
            }

        }


        private void SaveSceneAs(object sender, RoutedEventArgs e)
        {
            bool isPlaying = document.IsPlaying;

            document.__n672ddba8e25f9c2f44caff3d();

            var outputFileType = document.Project.plh();

            // With no output file type the method beeps and returns before dsx() and before the
            // isPlaying check below, so ear(false) is not reached on this path.
            if (outputFileType is null)
            {
                Console.Beep();
                return;
            }

            if (document.dsx())
            {
                string fileName = document.Project.pnk();

                bool? result;


                using (FileExportDialog saveAsDlg = FileExportDialog.xpx(outputFileType, "Select File"))
                {
                    // The dialog starts from the project's current name, and the chosen name is
                    // read back inside the using block, before the dialog is disposed.
                    saveAsDlg.xpz(fileName);
                    result = saveAsDlg.xqk(this);
                    fileName = saveAsDlg.xpy();
                }



                if (result == true)
                {
                    // The lambda captures the name the dialog returned. The recent-projects list
                    // is fed from Project.ProjectPath, not from this local.
                    Action action = () => document.Save(fileName);
                    ActionRunner.ahzp(action, "Saving ...", true, true);

                    AddRecentProject(document.Project.ProjectPath);
                }

            }

            if (isPlaying)
                document.ear(false);
        }
        private void ConfirmAndStopPlayback(object sender, RoutedEventArgs e)
        {
            if (!ConfirmUnsavedChanges())
                return;

            document.dtm(false);
        }
        private void OnOpenSceneClicked(object sender, RoutedEventArgs e)
        {
            if (!ConfirmUnsavedChanges())
                return;

            bool? result;
            string fileName;

            using (var openFileDlg = FileImportDialog.ols(FileTypeCatalog.aeht, "Import Project"))
            {
                result = openFileDlg.olz(this);
                fileName = openFileDlg.olt();
            }


            if (result == true)
                OpenProjectFile(fileName);
        }


        private void OnUndoClicked(object sender, RoutedEventArgs e)
        {
            aisi.OnRecentProfileClick(sender, e);
        }

        private void OnRedoClicked(object sender, RoutedEventArgs e)
        {
            aisi.OnMenuOpened(sender, e);
        }


        private void OnExecuteDeleteClip(object sender, ExecutedRoutedEventArgs e)
        {
            aisi.ExportMotion(e.Parameter as TimelineClip);
        }
        private void OnExecuteExportClip(object sender, ExecutedRoutedEventArgs e)
        {
            ExportVideoClip(e.Parameter as TimelineClip, false);
        }

        private void OnCanExecuteVideoExport(object sender, CanExecuteRoutedEventArgs e)
        {
            // The export commands are enabled only while a document exists and its video is open.
            e.CanExecute = document != null && document.IsVideoOpen;
        }

        private void ExportVideoClip(TimelineClip clip, bool render)
        {
            // refresh.itemId later holds the chosen output path. It is shared with the failure
            // message and, on the non-render path, with the OnBusyChanged callback.
            var refresh = new DeferredRefresh();
            refresh.editor = this;

            // The check is repeated because ExportVideoClip can also be reached without the
            // command's CanExecute gate.
            if (document == null || !document.IsVideoOpen)
                return;

            // Display 'Avi Encoding Settings' dialog box
            var encodingSettings = ExportSettingsProvider.ajop(this);
            if (encodingSettings != null)
            {


                bool? result;


                using (FileExportDialog saveAsDlg = FileExportDialog.xpx(ProjectFormat.lpm, "Export AVI File"))
                {
                    string suggestedFileName = document.eba(clip);


                    // ".avi" is appended to the suggested name before SetExtension, so the dialog
                    // opens with that extension already in place.
                    saveAsDlg.xpz(ProjectFormat.lpm.SetExtension(suggestedFileName + ".avi"));


                    result = saveAsDlg.xqk(this);
                    refresh.itemId = saveAsDlg.xpy();
                }





                if (result == true)
                {
                    // aiss() runs before the export starts. aist() is called here only when dzn or
                    // dzo throws.
                    aiss();

                    try
                    {
                        if (!render)
                            document.dzn(refresh.itemId, clip, encodingSettings, new Action<bool>(refresh.OnBusyChanged));
                        else
                            document.dzo(refresh.itemId, clip, encodingSettings);
                    }
                    catch (Exception ex)
                    {
                        aist();

                        // UnwrapOne strips one wrapper layer, so the message shown is the inner
                        // cause when the exception was wrapped.
                        string reason = string.Format("Failed to create {0}, {1}", refresh.itemId, ex.UnwrapOne().Message);

                        Dialogs.fzd(this, "Saving Avi File", reason);
                    }
                }
            }
        }
        private void OnExecuteRenderClip(object sender, ExecutedRoutedEventArgs e)
        {
            ExportVideoClip(e.Parameter as TimelineClip, true);
        }
        private void ShowFileContextMenu(string filePath)
        {
            string extx = Path.GetExtension(filePath);

            // An extension with no registered open command leaves the first button present but
            // disabled, with text built from that extension.
            bool canOpen = RegistryHelper.GetExtensionOpenCommand(extx) != null;

            var taskDlg = new Dialogs.DialogOptions();
            taskDlg.gaq("Export AVI File");
            taskDlg.gau("OK");
            taskDlg.gas(string.Format("File {0} was created successfully", filePath));

            IList<Dialogs.DialogButton> buttons = taskDlg.gbd();
            Dialogs.DialogButton openButton;
            if (!canOpen)
            {
                openButton = new Dialogs.DialogButton();
                openButton.gbq("Open AVI file");
                openButton.gbo(string.Format(ResourceStrings4.GetString(-1721322896), extx));
                openButton.IsEnabled = false;
            }
            else
            {
                openButton = new Dialogs.DialogButton("Open AVI file", "Open AVI file with associated application");
            }
            buttons.Add(openButton);
            taskDlg.gbd().Add(new Dialogs.DialogButton("Open containing folder", "Open containing folder"));
            taskDlg.gbd().Add(new Dialogs.DialogButton("Copy file path", "Copy file path"));
            taskDlg.gbd().Add(Dialogs.DialogButton.gbt(ResourceStrings4.GetString(-1721322627), ResourceStrings4.GetString(-1721322749)));

            // The returned index follows the order the buttons were added: 0 opens the file, 1 its
            // folder, 2 copies the path. The fourth button and any other result do nothing.
            switch (Dialogs.fzj(taskDlg))
            {
                case 0: FileUtils.OpenByOS(filePath);//打开文件
                    break;
                case 1: FileUtils.OpenContainingFolder(filePath);//打开文件夹
                    break;
                case 2: ClipboardHelper.TrySetText(filePath);//复制路径
                    break;
            }
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Declining the unsaved-changes prompt cancels the close. The exit steps below also
            // run only when no earlier handler has set Cancel.
            if (!ConfirmUnsavedChanges())
                e.Cancel = true;

            if (!e.Cancel)
            {
                // App-exit work runs only once the close is certain, so a cancelled close leaves
                // the timer and state untouched.
                ProcessingTimer.aeng().aenl().OnAppExiting();

                aizx();
            }

            base.OnClosing(e);
        }

        private void CopyPoseToClipboard(PoseData pose)
        {
            // A null pose and a failed clipboard write are both signalled only by a beep. Nothing
            // is thrown to the caller.
            if (pose == null || !ClipboardHelper.TrySetCustomData(pose))
                Console.Beep();
        }

        private PoseData ReadPoseFromClipboard()
        {
            PoseData poseData;
            ClipboardHelper.TryGetCustomData(out poseData);
            return poseData;
        }



        private void OnCopyPose(object sender, RoutedEventArgs e)
        {
            PoseData poseData = document.dzq();
            CopyPoseToClipboard(poseData);
        }

        private void OnCopyPoseRelative(object sender, RoutedEventArgs e)
        {
            // The two flags select the copy variant. The relative, relative-full and absolute
            // handlers differ only in these values.
            PoseData poseData = document.dzr(true, false);

            CopyPoseToClipboard(poseData);
        }

        private void OnCopyPoseRelativeFull(object sender, RoutedEventArgs e)
        {
            PoseData poseData = document.dzr(true, true);

            CopyPoseToClipboard(poseData);
        }

        private void OnCopyPoseAbsolute(object sender, RoutedEventArgs e)
        {
            PoseData poseData = document.dzr(false, true);

            CopyPoseToClipboard(poseData);
        }

        private void OnPastePose(object sender, RoutedEventArgs e)
        {
            PoseData poseData = ReadPoseFromClipboard();

            // A beep covers both an empty or foreign clipboard and a paste that dzs rejects.
            if (poseData != null && document.dzs(poseData))
                return;

            Console.Beep();
        }

        private void OnPastePoseMirrored(object sender, RoutedEventArgs e)
        {
            PoseData poseData = ReadPoseFromClipboard();

            if (poseData != null && document.dzt(poseData))
                return;

            Console.Beep();
        }


        private void OnExecuteResetTimeline(object sender, ExecutedRoutedEventArgs e)
        {
            document.dzx();
        }

        private void OnExecuteClearSelection(object sender, ExecutedRoutedEventArgs e)
        {
            document.dzy();
        }


        private void OnTrimClicked(object sender, RoutedEventArgs e)
        {
            document.dzu();
        }


        private void OnSelectAllClicked(object sender, RoutedEventArgs e)
        {
            document.dzw();
        }




        public bool IsVideoOpen
        {
            get { return (bool)GetValue(IsVideoOpenProperty); }
            private set { SetValue(IsVideoOpenPropertyKey, value); }
        }

        private void OnCopyImageClicked(object sender, RoutedEventArgs e)
        {
            BitmapSource image = document.dzk();

            if (image == null || !ClipboardHelper.TrySetImage(image))
                Console.Beep();
        }
        private void OnCopyBackgroundImageClicked(object sender, RoutedEventArgs e)
        {
            // The camera index is range-checked against PrimaryBackground before indexing. Any
            // missing piece yields null and ends in a beep.
            BitmapSource image =
                document != null && document.Scene != null && document.Scene.PrimaryBackground != null &&
                document.Scene.CurrentCameraIndex >= 0 &&
                document.Scene.PrimaryBackground.Length > document.Scene.CurrentCameraIndex
                    ? BitmapTextureConverter.Convert(document.Scene.PrimaryBackground[document.Scene.CurrentCameraIndex])
                    : null;

            if (image == null || !ClipboardHelper.TrySetImage(image))
                Console.Beep();
        }


        private void OnSaveProjectPackage(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (var saveFileDlg = FileExportDialog.xpx(ProjectFileFormats.abrz, "Export Ik Project"))
            {
                string suggestedFileName = document.eba(null);


                saveFileDlg.xpz(ProjectFileFormats.abrz.SetExtension(suggestedFileName));


                result = saveFileDlg.xqk(this);
                fileName = saveFileDlg.xpy();
            }


            if (result == true)
            {
                try
                {
                    // The true flag is the only difference from OnSaveProjectCopy, which calls pnm
                    // with false.
                    document.Project.pnm(fileName, true);
                }
                catch (Exception ex)
                {
                    string reason = string.Format("Failed to create {0}, {1}", fileName, ex.UnwrapOne().Message);

                    Dialogs.fzd(this, "Exporting Unity File", reason);
                }
            }




        }

        private void OnSaveProjectCopy(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (var saveFileDlg = FileExportDialog.xpx(ProjectFileFormats.abrx, "Export landmark video"))
            {
                string suggestedFileName = document.eba(null);


                saveFileDlg.xpz(ProjectFileFormats.abrv.SetExtension(suggestedFileName));


                result = saveFileDlg.xqk(this);
                fileName = saveFileDlg.xpy();
            }


            if (result == true)
            {
                try
                {
                    document.Project.pnm(fileName, false);
                }
                catch (Exception ex)
                {
                    string reason = string.Format("Failed to create {0}, {1}", fileName, ex.UnwrapOne().Message);

                    Dialogs.fzd(this, "Exporting Landmark Video", reason);
                }
            }
        }

        private void OnImportFileClicked(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (var openFileDlg = FileImportDialog.ols(ProjectFileFormats.abry, "Import landmark video"))
            {
                result = openFileDlg.olz(this);
                fileName = openFileDlg.olt();
            }

            if (result == true)
            {
                LoadSceneFile(fileName);
            }
        }
        private void LoadSceneFile(string path)
        {
            // The import only proceeds if its tab can be selected. Otherwise the user gets a beep
            // and nothing is loaded.
            if (!SelectTab(airr))
            {
                Console.Beep();
                return;
            }

            try
            {
                document.dyf(path);

                // The view is rebuilt only after dyf returns without throwing. Camera and
                // character counts may have changed, so every button is recreated.
                RefreshView();
            }
            catch (Exception ex)
            {
                string reason = string.Format("Failed to read {0}, {1}", path, ex.UnwrapOne().Message);

                Dialogs.fzd(this, "Import landmark video", reason);
            }
        }

        private void OnSceneScaleChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            document.Scene.zry();

            document.AnimationEditor.__nc01fda9bd0a1d7e669809fc0();
        }

        private void OnSceneAnimationChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (document == null)
                return;

            // The two scene updates run before the editor call, so the editor works from the
            // updated scene.
            document.Scene.zrj();

            document.Scene.__n0866cee45a3e4371fbc8fab9();

            document.AnimationEditor.__nc01fda9bd0a1d7e669809fc0();
        }




        private void OpenImportPath(string path)
        {
            // The import and export-by-path helpers share one rule: select the owning tab first,
            // and if that fails, beep and do no work.
            if (!SelectTab(ImportTab))
            {
                Console.Beep();
                return;
            }

            aisa.LoadActor(path);
        }
        private void ExportToPathOne(string path)
        {
            if (!SelectTab(ExportTab))
            {
                Console.Beep();
                return;
            }

            aisk.RunWithPath(path);
        }
        private void ExportToPathTwo(string path)
        {
            if (!SelectTab(aisl))
            {
                Console.Beep();
                return;
            }

            BiomechEditor.LoadProfileSafely(path);
        }



        private void OnOpenHelpClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-1721325851)));
        }

        private void OnOpenSupportClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(ResourceStrings4.GetString(-1721325829)));
        }

        private void OnOpenSettingsClicked(object sender, RoutedEventArgs e)
        {
            OnOpenTutorialAClick();
        }

        private void OnOpenAboutClicked(object sender, RoutedEventArgs e)
        {
            OnOpenTutorialBClick();
        }

        private void OnResetPoseClicked(object sender, RoutedEventArgs e)
        {
            document.duq();
        }

        private void OnInterpolationToggled(object sender, RoutedEventArgs e)
        {
            // Leaving a normal mode stores it in lastInterpolationMode, switches the editor to
            // WindowMode and unchecks that mode's button. A second toggle only re-checks the
            // stored button and does not reset the editor's mode here.
            if (document.AnimationEditor.__n21ce945578e89d1cc1e947a7() != AnimationPreset.WindowMode)
            {
                lastInterpolationMode = document.AnimationEditor.__n21ce945578e89d1cc1e947a7();
                document.AnimationEditor.__n28403c928f74d84b951e565c(AnimationPreset.WindowMode);
                GetModeRadioButton(lastInterpolationMode).IsChecked = false;
            }
            else
            {
                GetModeRadioButton(lastInterpolationMode).IsChecked = true;
            }
        }
        /// <summary>
        /// Any mode without its own case maps to aiqu, the same button as ImportZoneMode, so the
        /// method never returns null.
        /// </summary>
        private RadioButton GetModeRadioButton(AnimationPreset mode)
        {
            switch (mode)
            {
                case AnimationPreset.ImportZoneMode:
                    return aiqu;
                case AnimationPreset.Overlay:
                    return StepModeButton;
                case AnimationPreset.SplitCamera:
                    return SmoothModeButton;
                case AnimationPreset.SplitZaxis:
                    return HoldModeButton;
                case AnimationPreset.DepthAndOverlay:
                    return CustomModeButton;
                default:
                    return aiqu;
            }
        }
    }
}
