/*
 * Routes the main window's menu, button, radio, mouse and drag-and-drop events into the shared
 * session document, usually followed by Context.Invalidate so the viewport redraws with the new
 * state. Loading paths first select a tab by its looked-up name, then call session or FilePanel,
 * and turn any exception into a dialog whose message is formatted from the file name and the
 * exception text. The CanExecute handlers enable commands only when session and the project data
 * they read are present. A drop goes through GetDroppedFilePath and then GetActionForPath, which
 * picks one ItemActions method by testing the name against a fixed order of checks; the chosen
 * action is queued on the Dispatcher.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WColor = System.Windows.Media.Color;
using evveTix.CharacterAnimation;
using evveTix.SceneGraph;

namespace App.Ui
{
    public sealed partial class MainWindow2
    {
        /// <summary>
        /// Selects the target tab before loading, so it is shown whether the load succeeds or
        /// fails. On failure the format string receives the file name as argument 0 and the
        /// exception message as argument 1.
        /// </summary>
        private void LoadActorFromFile(string fileName)
        {
            SelectTabByName(LookupStrings.fys(-1053683244));
            try
            {
                session.ActorProperties.Load(fileName);
                // Load can change ClothingModel and Gender, so the radio buttons are set again
                // from the loaded values.
                SyncClothingAndGenderChecks();
            }
            catch (Exception ex)
            {
                string dialogMessage = String.Format(LookupStrings.fys(-1053681705), fileName, ex.Message);
                Dialogs.dmy(this, LookupStrings.fys(-1053681743), dialogMessage);
            }
        }
        private void LoadFileIntoPanel(string fileName)
        {
            SelectTabByName(LookupStrings.fys(-1053687154));
            FilePanel.RunBatch(fileName);
        }
        /// <summary>
        /// Copies the actor's clothing and gender into the radio buttons. A ClothingModel value
        /// other than the three listed cases leaves the clothing radios as they were. Gender always
        /// checks one radio: any value other than Female shows Male.
        /// </summary>
        private void SyncClothingAndGenderChecks()
        {
            switch (session.ActorProperties.ClothingModel)
            {
                case ClothingModel.LongSleeveShirt:
                    LongSleeveRadio.IsChecked = true;
                    break;
                case ClothingModel.TShirt:
                    MotionRadioD.IsChecked = true;
                    break;
                case ClothingModel.TShirtOverLongSleeveShirt:
                    MotionRadioE.IsChecked = true;
                    break;
            }

            if (session.ActorProperties.Gender == Gender.Female)
                FemaleRadio.IsChecked = true;
            else
                MaleRadio.IsChecked = true;
        }
        /// <summary>
        /// Starts a process from a ProcessStartInfo built only from the looked-up string.
        /// </summary>
        private void OpenFirstHelpLink(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(LookupStrings.fys(-1053683253)));
        }
        private void OpenSecondHelpLink(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(LookupStrings.fys(-1053683287)));
        }
        private void OnFirstPanelClick(object sender, RoutedEventArgs e)
        {
            ShowFirstPanel();
        }
        /// <summary>
        /// Despite its name, this handler opens the load-pose menu rather than a panel.
        /// </summary>
        private void OnSecondPanelClick(object sender, RoutedEventArgs e)
        {
            ShowLoadPoseMenu();
        }
        /// <summary>
        /// The checks run in a fixed order: the D radio, then the E radio. Any other state,
        /// including the long-sleeve radio, falls through to LongSleeveShirt. The redraw at the end
        /// shows the new model.
        /// </summary>
        private void OnClothingChanged(object sender, RoutedEventArgs e)
        {
            if (MotionRadioD.IsChecked.Value)
                session.ActorProperties.ClothingModel = ClothingModel.TShirt;
            else if (MotionRadioE.IsChecked.Value)
                session.ActorProperties.ClothingModel = ClothingModel.TShirtOverLongSleeveShirt;
            else
                session.ActorProperties.ClothingModel = ClothingModel.LongSleeveShirt;

            Context.Invalidate();
        }
        private void ApplyCameraMatrixClick(object sender, RoutedEventArgs e)
        {
            // The matrix from session.czh is passed as is to OrbitButton.dep, and the viewport is
            // then redrawn.
            Microsoft.Xna.Framework.Matrix matrix = session.czh();
            Context.OrbitButton.dep(matrix);
            Context.Invalidate();
        }
        private void OnResetSceneClick(object sender, RoutedEventArgs e)
        {
            session.cys();
        }
        private void OnStartTrackingClick(object sender, RoutedEventArgs e)
        {
            session.cyt();
        }
        private void OnValidateCharacterClick(object sender, RoutedEventArgs e)
        {
            try
            {
                session.czm();
            }
            catch (Exception ex)
            {
                Dialogs.dmy(this, LookupStrings.fys(-1053668264), ex.Message);
            }
        }
        private void OnCameraZoomOutClick(object sender, RoutedEventArgs e)
        {
            // Each click moves the scale by a fixed 0.0003. For example, 1.0 becomes 0.9997, and
            // OnCameraZoomInClick would bring it back to 1.0.
            session.CameraSystemScale -= 0.0003f;
        }
        private void OnCameraZoomInClick(object sender, RoutedEventArgs e)
        {
            session.CameraSystemScale += 0.0003f;
        }
        private void OnStopClick2(object sender, RoutedEventArgs e)
        {
            session.cyd();
        }
        private void OnSaveAsClick2(object sender, RoutedEventArgs e)
        {
            // The dialog is disposed in the finally block, even if setup throws. The result and
            // the chosen name are copied into locals first, because they are used after disposal.
            ExportDialog saveFileDialog = new ExportDialog();
            bool? saveFileDialogResult;
            string savedProjectFileName;
            try
            {
                saveFileDialog.Title = LookupStrings.fys(-1053683320);
                saveFileDialog.kke(LookupStrings.fys(-1053680021));
                saveFileDialog.kki(LookupStrings.fys(-1053680081));
                // The suggested name is the target character's file name without folder or
                // extension, or a looked-up fallback when there is none. A looked-up separator and
                // the dialog's kkh() value are then appended. For example, C:\work\Bob.x gives
                // "Bob" + separator + kkh().
                string sourceFileName = session.TargetCharacterFileName;
                if (sourceFileName != null)
                    sourceFileName = Path.GetFileNameWithoutExtension(sourceFileName);
                else
                    sourceFileName = LookupStrings.fys(-1053680103);
                saveFileDialog.kkc(sourceFileName + LookupStrings.fys(-1053645927) + saveFileDialog.kkh());
                saveFileDialogResult = saveFileDialog.kkn(this);
                savedProjectFileName = saveFileDialog.kkb();
            }
            finally
            {
                ((IDisposable)saveFileDialog).Dispose();
            }
            // A null result and false both count as cancel. The recent-file entry is written only
            // after czo returns without throwing.
            if (saveFileDialogResult != null && saveFileDialogResult.Value)
            {
                try
                {
                    session.czo(savedProjectFileName);
                    SaveRecentEntry();
                }
                catch (Exception ex)
                {
                    string dialogMessage = String.Format(LookupStrings.fys(-1053680124), savedProjectFileName, ex.Message);
                    Dialogs.dmy(this, LookupStrings.fys(-1053668264), dialogMessage);
                }
            }
        }
        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            // Uses the same dispose-before-use pattern as the save dialog. The filter string is
            // the dialog's own kwh() value with a looked-up string appended.
            FileDialog openFileDialog = new FileDialog();
            bool? openFileDialogResult;
            string selectedFileName;
            try
            {
                openFileDialog.Title = LookupStrings.fys(-1053679895);
                openFileDialog.kwi(openFileDialog.kwh() + LookupStrings.fys(-1053680021));
                openFileDialog.kwk(LookupStrings.fys(-1053679932));
                openFileDialogResult = openFileDialog.kwl(this);
                selectedFileName = openFileDialog.kwf();
            }
            finally
            {
                ((IDisposable)openFileDialog).Dispose();
            }
            if (openFileDialogResult != null && openFileDialogResult.Value)
                LoadFileWithErrorHandling(selectedFileName);
        }
        /// <summary>
        /// Loads a file through session.czq, reporting any failure in the same way as
        /// LoadActorFromFile.
        /// </summary>
        private void LoadFileWithErrorHandling(string fileName)
        {
            SelectTabByName(LookupStrings.fys(-1053623165));
            try
            {
                session.czq(fileName);
            }
            catch (Exception ex)
            {
                string dialogMessage = String.Format(LookupStrings.fys(-1053681705), fileName, ex.Message);
                Dialogs.dmy(this, LookupStrings.fys(-1053681743), dialogMessage);
                // Returning here means a failed load neither adds a recent-file entry nor redraws
                // the viewport.
                return;
            }
            SaveRecentEntry();
            Context.Invalidate();
        }
        /// <summary>
        /// Builds a RoutedCommand with exactly one key gesture. For example, Key.S with
        /// ModifierKeys.Control gives a command triggered by Ctrl+S.
        /// </summary>
        private static RoutedCommand CreateKeyCommand(Key key, ModifierKeys modifiers)
        {
            RoutedCommand routedCommand = new RoutedCommand();
            routedCommand.InputGestures.Add(new KeyGesture(key, modifiers));
            return routedCommand;
        }
        /// <summary>
        /// Save is enabled only when a project exists and reports CanSave. Setting Handled stops
        /// the CanExecute query from routing further up the tree.
        /// </summary>
        private void OnCanSaveProject(object sender, CanExecuteRoutedEventArgs e)
        {
            var cereEventArgs = e;
            bool canExecute;
            if (session != null && session.Project != null)
                canExecute = session.Project.CanSave;
            else
                canExecute = false;
            cereEventArgs.CanExecute = canExecute;
            e.Handled = true;
        }
        /// <summary>
        /// Export is enabled only when the project's fqu() count is above zero, so a count of 0
        /// disables it.
        /// </summary>
        private void OnCanExportProject(object sender, CanExecuteRoutedEventArgs e)
        {
            var cereEventArgs = e;
            bool canExecute;
            if (session != null && session.Project != null)
                canExecute = session.Project.fqu() > 0;
            else
                canExecute = false;
            cereEventArgs.CanExecute = canExecute;
            e.Handled = true;
        }
        /// <summary>
        /// Only session is checked for null here; ProjectDescriptor is used directly. The result of
        /// its check is the command's state.
        /// </summary>
        private void OnCanExecuteDescriptorCheck(object sender, CanExecuteRoutedEventArgs e)
        {
            var cereEventArgs = e;
            bool canExecute;
            if (session != null)
                canExecute = session.ProjectDescriptor.__n487413c9b5206b606bfae8af();
            else
                canExecute = false;
            cereEventArgs.CanExecute = canExecute;
            e.Handled = true;
        }
        /// <summary>
        /// Requires the same descriptor check as above and also a loaded Character3D.
        /// </summary>
        private void OnCanExecuteCharacterCheck(object sender, CanExecuteRoutedEventArgs e)
        {
            var cereEventArgs = e;
            bool canExecute;
            if (session != null && session.ProjectDescriptor.__n487413c9b5206b606bfae8af())
                canExecute = session.Character3D != null;
            else
                canExecute = false;
            cereEventArgs.CanExecute = canExecute;
            e.Handled = true;
        }
        /// <summary>
        /// Requires the descriptor check and a non-null pose from GetClipboardPose.
        /// </summary>
        private void OnCanExecuteSelectionCheck(object sender, CanExecuteRoutedEventArgs e)
        {
            var cereEventArgs = e;
            bool canExecute;
            if (session != null && session.ProjectDescriptor.__n487413c9b5206b606bfae8af())
                canExecute = GetClipboardPose() != null;
            else
                canExecute = false;
            cereEventArgs.CanExecute = canExecute;
            e.Handled = true;
        }
        private void OnPanelRefreshClick(object sender, RoutedEventArgs e)
        {
            FilePanel.StartRecording();
        }
        /// <summary>
        /// When playback or tracking is running, cyd is called, which is the same call the stop
        /// button and a file drop use. Otherwise czw is called.
        /// </summary>
        private void TogglePlayback()
        {
            if (session.IsPlayingOrTracking)
                session.cyd();
            else
                session.czw();
        }
        private void OnResetCameraPositionsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a boxed ResetCameraPositionsMode; any other type makes
            // this cast throw.
            ResetCameraPositionsMode mode = (ResetCameraPositionsMode)e.Parameter;
            session.czf(mode);
            Context.Invalidate();
        }
        private void OnSideBySideChanged(object sender, RoutedEventArgs e)
        {
            // When session is not set, the checkbox state is ignored. An IsChecked of null is
            // treated as false.
            if (session != null)
            {
                AnimationDocument document = session;
                bool? isChecked = HandRadio.IsChecked;
                bool flag;
                if (isChecked.HasValue)
                    flag = HandRadio.IsChecked.Value;
                else
                    flag = false;
                document.SideBySideEnabled = flag;
                Context.Invalidate();
            }
        }
        private void OnJitterRemovalClick(object sender, RoutedEventArgs e)
        {
            JitterRemovalDialog jitterRemovalDialog = new JitterRemovalDialog();
            // The options are cloned on the way in, so cancelling the dialog leaves the project's
            // options untouched. They are cloned again on the way out, so the project does not
            // share the dialog's instance.
            jitterRemovalDialog.SetOptions(session.Project.Options.JitterRemovalOptions.Clone());
            jitterRemovalDialog.Owner = this;
            bool? dialogResult = jitterRemovalDialog.ShowDialog();
            if (dialogResult != null && dialogResult.Value)
                session.Project.Options.JitterRemovalOptions = jitterRemovalDialog.GetOptions().Clone();
        }
        private void OnRefreshSceneClick(object sender, RoutedEventArgs e)
        {
            session.cyl();
            Context.Invalidate();
        }
        /// <summary>
        /// Capturing the mouse on StatusLabel keeps the matching mouse-up routed here, even if the
        /// pointer leaves the viewport. The background stays visible while the button is held.
        /// </summary>
        private void OnViewportMouseDown(object sender, MouseButtonEventArgs e)
        {
            session.Scene.ShowBackground = true;
            Context.Invalidate();
            StatusLabel.Background = Brushes.DarkGray;
            Mouse.Capture(StatusLabel);
        }
        private void OnViewportMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The state is reverted only while StatusLabel still holds capture. A mouse-up without
            // the earlier capture changes nothing.
            if (Mouse.Captured == StatusLabel)
            {
                Mouse.Capture(null);
                session.Scene.ShowBackground = false;
                Context.Invalidate();
                StatusLabel.Background = Brushes.Transparent;
            }
        }
        private void OnDecreaseHeightClick(object sender, RoutedEventArgs e)
        {
            // Steps the height down by 0.01 and snaps it to two decimals. For example, 1.754 -
            // 0.01 = 1.744, times 100 is 174.4, which rounds to 174 and gives 1.74. From an
            // off-grid value, the step can therefore differ from exactly 0.01.
            double num = (float)Math.Round((session.ActorProperties.Height - 0.01f) * 100f);
            float height = (float)(0.01 * num);
            session.ActorProperties.Height = height;
            Context.Invalidate();
        }
        private void OnIncreaseHeightClick(object sender, RoutedEventArgs e)
        {
            // Mirror of the decrease step. For example, 1.754 + 0.01 = 1.764, times 100 is 176.4,
            // which rounds to 176 and gives 1.76.
            double num = (float)Math.Round((session.ActorProperties.Height + 0.01f) * 100f);
            float height = (float)(0.01 * num);
            session.ActorProperties.Height = height;
            Context.Invalidate();
        }
        private void OnBackgroundColorChanged(object sender, RoutedEventArgs e)
        {
            // The sender must be a ColorMenuItem. All four channels, alpha included, are copied
            // into the XNA colour.
            ColorMenuItem colorMenuItem = (ColorMenuItem)sender;
            WColor color = colorMenuItem.Color;
            session.Scene.ViewportBackgroundColor = new Microsoft.Xna.Framework.Graphics.Color(color.R, color.G, color.B, color.A);
        }
        private void OnRefreshSceneAfterLoad(object sender, RoutedEventArgs e)
        {
            session.dat(this);
        }
        /// <summary>
        /// When no action matches the path, the handler beeps and does nothing else.
        /// </summary>
        private void OnFileDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            string fileName = GetDroppedFilePath(e);
            bool willAskUser;
            Action dropAction = GetActionForPath(fileName, out willAskUser);
            if (dropAction == null)
            {
                Console.Beep();
                return;
            }
            // Only the two action kinds that set willAskUser ask ConfirmDiscardChanges; declining
            // stops the drop before anything changes.
            if (willAskUser && !ConfirmDiscardChanges())
                return;
            // Playback is stopped and focus moved to the viewport before the action runs.
            // BeginInvoke queues the action, so it runs after this drop event returns.
            session.cyd();
            Context.Focus();
            Dispatcher.BeginInvoke(dropAction, new object[0]);
        }
        /// <summary>
        /// The Copy effect is set only when some action matches the path; otherwise Effect is left
        /// as it came in.
        /// </summary>
        private void OnFileDragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            string fileName = GetDroppedFilePath(e);
            if (GetActionForDroppedPath(fileName) != null)
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Copy;
            }
        }
        /// <summary>
        /// Returns a path only when exactly one file is dropped. Several files, non-file data, or
        /// an exception from the data object all give null.
        /// </summary>
        private static string GetDroppedFilePath(System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                    if (files != null && files.Length == 1)
                        return files[0];
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        private Action GetActionForDroppedPath(string fileName)
        {
            bool willAskUser;
            return GetActionForPath(fileName, out willAskUser);
        }
        /// <summary>
        /// The checks run in order and the first match wins; a name accepted by both frg and kdh,
        /// for example, gets RunFirstAction. Only those first two matches set willAskUser.
        /// ItemActions carries the name and this window for the chosen method.
        /// </summary>
        private Action GetActionForPath(string fileName, out bool willAskUser)
        {
            ItemActions itemActions = new ItemActions();
            itemActions.itemName = fileName;
            itemActions.owner = this;
            willAskUser = false;
            if (string.IsNullOrEmpty(itemActions.itemName))
            {
                return null;
            }
            if (ModelFiles.frg(itemActions.itemName))
            {
                willAskUser = true;
                return new Action(itemActions.RunFirstAction);
            }
            if (ProjectNames.kdh(itemActions.itemName))
            {
                willAskUser = true;
                return new Action(itemActions.RunSecondAction);
            }
            if (IsKnownCharacterFormat(itemActions.itemName))
            {
                return new Action(itemActions.RunThirdAction);
            }
            if (BatchViewModel.bre(itemActions.itemName))
            {
                return new Action(itemActions.RunFourthAction);
            }
            if (ActorAppearance.IsFileNameOfActorAppearance(itemActions.itemName))
            {
                return new Action(itemActions.RunFifthAction);
            }
            // The fallback path applies only when the lower-cased extension equals one looked-up
            // value. A name with no extension returns null here.
            string text = Path.GetExtension(itemActions.itemName);
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            text = text.ToLowerInvariant();
            if (text == LookupStrings.fys(-1053683216))
            {
                // These suffix tests ignore case. They are tried in order against two looked-up
                // suffixes and then PoseData.FileNameExtension.
                if (itemActions.itemName.EndsWith(LookupStrings.fys(-1053679932), true, CultureInfo.InvariantCulture))
                {
                    return new Action(itemActions.RunSixthAction);
                }
                if (itemActions.itemName.EndsWith(LookupStrings.fys(-1053679202), true, CultureInfo.InvariantCulture))
                {
                    return new Action(itemActions.RunSeventhAction);
                }
                if (itemActions.itemName.EndsWith(PoseData.FileNameExtension, true, CultureInfo.InvariantCulture))
                {
                    return new Action(itemActions.RunEighthAction);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true when the name ends with any of five looked-up suffixes, tested through
        /// ExtensionMatcher.TextEndsWith. Any stops at the first match.
        /// </summary>
        private static bool IsKnownCharacterFormat(string fileName)
        {
            ExtensionMatcher extensionMatcher = new ExtensionMatcher();
            extensionMatcher.text = fileName;
            string[] extensions = new string[5];
            extensions[0] = LookupStrings.fys(-1053645850);
            extensions[1] = LookupStrings.fys(-1053645837);
            extensions[2] = LookupStrings.fys(-1053645863);
            extensions[3] = LookupStrings.fys(-1053645832);
            extensions[4] = LookupStrings.fys(-1053645876);
            return extensions.Any(new Func<string, bool>(extensionMatcher.TextEndsWith));
        }
        /// <summary>
        /// Any state other than the female radio being checked sets Male, and the viewport is then
        /// redrawn.
        /// </summary>
        private void OnGenderChanged(object sender, RoutedEventArgs e)
        {
            if (FemaleRadio.IsChecked.Value)
                session.ActorProperties.Gender = Gender.Female;
            else
                session.ActorProperties.Gender = Gender.Male;
            Context.Invalidate();
        }
        /// <summary>
        /// Each preset handler passes a different looked-up pose name to RequestLoadPose.
        /// </summary>
        private void OnPresetOneClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679945));
        }
        private void OnPresetTwoClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679746));
        }
        private void OnPresetThreeClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679797));
        }
        private void OnPresetFourClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679858));
        }
        private void OnPresetFiveClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679647));
        }
        private void OnPresetSixClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679689));
        }
        private void OnPresetSevenClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053679734));
        }
        private void OnPresetEightClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053680522));
        }
        private void OnPresetNineClick(object sender, RoutedEventArgs e)
        {
            RequestLoadPose(LookupStrings.fys(-1053680547));
        }
        /// <summary>
        /// Reached from OnFirstPanelClick, this loads one more looked-up pose name through
        /// RequestLoadPose rather than showing a panel.
        /// </summary>
        private void ShowFirstPanel()
        {
            RequestLoadPose(LookupStrings.fys(-1053680574));
        }
    }
}
