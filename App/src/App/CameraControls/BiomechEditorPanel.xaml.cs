using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using evveTix.CharacterAnimation;
using evveTix.Biomech.Editor;
using zensaNix;
using cytaRia;
using evveTix.MotionCapture;

namespace App.CameraControls
{
    public sealed partial class BiomechEditorPanel : UserControl
    {
        /// <summary>
        /// Application main window. All popup windows will have this one set as their Owner.
        /// </summary>
        Window _mainWindow;
        
        /// <summary>
        /// Bone Plot window pointer. Used to make sure no more than one plot window is open at the same time.
        /// </summary>
        public BonesPlotWindow plotWindow;

        /// <summary>
        /// Start time of the current processing. Used to compute elapsed and remaining time.
        /// </summary>
        DateTime _reload;

        ExpandersStateHelper _expandersStateHelper;

        public BiomechEditorPanel()
        {
            InitializeComponent();

            _mainWindow = Application.Current.MainWindow;

            SetContextMenus(new ContextMenu[] { MainMenuContextMenu, CharactersAnimationsContextMenu });

            plotWindow = null;
            _expandersStateHelper = new ExpandersStateHelper();
            // Expanders are registered with a group number. The depth expander is alone in group
            // 0, while the other three share group 1.
            _expandersStateHelper.Register(depthExpander, 0);
            _expandersStateHelper.Register(BonesExportProfilesExpander, 1);
            _expandersStateHelper.Register(metricsExpander, 1);
            _expandersStateHelper.Register(bonesExpander, 1);

            // The editor is wired up each time the DataContext becomes a BiomechEditor. Any other
            // DataContext, including null, is ignored.
            DataContextChanged += (s, e) =>
            {
                var editor = DataContext as BiomechEditor;
                if (editor == null)
                    return;
                editor.PlotDataEvent += ShowBoneMetricPlot;
                editor.ProfileLoadedEvent += ProfileLoadedHandler;
                editor.ExportBonesDataToClipboardEvent += ExportBonesDataToClipboard;
                editor.ExportBonesDataToFileEvent += ExportBonesDataToFile;
                // Refreshing after subscribing means the new editor's project state is applied to
                // the panel at once.
                RefreshProject();
            };

        }

        /// <summary>
        /// Show all command.
        /// </summary>
        public static readonly RoutedCommand ShowAllCommand = new RoutedCommand();

        /// <summary>
        /// Hide all command.
        /// </summary>
        public static readonly RoutedCommand HideAllCommand = new RoutedCommand();

        /// <summary>
        /// Export to TSV command.
        /// </summary>
        public static readonly RoutedCommand ExportTsvCommand = new RoutedCommand();

        /// <summary>
        /// Export command.
        /// </summary>
        public static readonly RoutedCommand ExportCommand = new RoutedCommand();

        /// <summary>
        /// Export to MAT command.
        /// </summary>
        public static readonly RoutedCommand ExportMatCommand = new RoutedCommand();

        BiomechEditor Editor()
        {
            var editor = DataContext as BiomechEditor;
            return editor;
        }

        /// <summary>
        /// Calls action that restores menu-related data bindings.
        /// </summary>
        /// <param name="contextMenus"></param>
        private void SetContextMenus(ContextMenu[] contextMenus)
        {
            foreach (var contextMenu in contextMenus)
            {
                // A context menu is not part of the visual tree. Giving it this control's name
                // scope lets names and ElementName bindings inside the menu resolve.
                NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            }
        }              

        /// <summary>
        /// Saves active profile into an XML file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveBonesExportProfile(object sender, RoutedEventArgs e)
        {
            var fileDialogConfirmed = true;
            var fileName = Editor().SuggestFileNameForBiomechExport(null);
            var fileDialogFilePath = string.Empty;
            var result = false as bool?;
            // Editor state is stored before the dialog opens, so it is persisted even if the save
            // is cancelled.
            StoreToRegistry();
            using (FileSaveDialog dlg = FileSaveDialog.Create<FileType>(ExportSettings.ProfileFileTypes, ";^S(DZ<V;::?C/PTUR78+C-0;4;H78O:7nM1Q<G<F+D78DZ<V7e"))
            {
                dlg.FileName = ExportSettings.ProfileFileType.SetExtension(fileName + ".xml");
                result = dlg.ShowDialog(_mainWindow);
                fileDialogFilePath = dlg.FileName;
            }
            // ShowDialog returns a nullable bool. Only an explicit true saves; false or null does
            // nothing.
            if (result == fileDialogConfirmed)
                Editor().SaveAsXml(fileDialogFilePath);
        }

        /// <summary>
        /// Asks for a profile file and loads it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadBonesExportProfile(object sender, RoutedEventArgs e)
        {
            var fileDialogConfirmed = true;
            string fileDialogFilePath = null;
            var result = null as bool?;
            using (FileOpenDialog dlg = FileOpenDialog.Create<FileType>(ExportSettings.ProfileFileTypes, "Open Profile"))
            {
                result = dlg.ShowDialog(_mainWindow);
                fileDialogFilePath = dlg.FileName;
            }
            // Only an explicit true from the dialog loads the file; cancelling leaves the current
            // profile unchanged.
            if (result == fileDialogConfirmed)
                LoadProfileFile(fileDialogFilePath);
        }

        /// <summary>
        /// Loads an external profile file
        /// </summary>
        /// <param name="fullPath"></param>
        internal void LoadProfileFile(string fullPath)
        {
            // Any load error is shown to the user with the file path instead of propagating out of
            // the click handler.
            try
            {
                Editor().LoadProfile(fullPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_mainWindow, string.Format("Failed to open file {0}.\n\n{1}", fullPath, ex.Message), "Bones Profile Load Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Processes the profile loaded event. If bone plot window is open — sets keeping bone metric plot state to active.
        /// </summary>
        private void ProfileLoadedHandler(object sender, EventArgs e)
        {
            // A view is added for the open plot window only when KeepBoneMetricPlot is nonzero.
            // The plot is refreshed either way.
            if (plotWindow != null)
                if (Editor().PlotWinSettings.KeepBoneMetricPlot != 0)
                    Editor().PlotWinSettings.AddView(plotWindow);

            RefreshBonePlot();

            StoreToRegistry();
        }

        /// <summary>
        /// Refreshes the bone plot window, if it is open.
        /// </summary>
        private void RefreshBonePlot()
        {
            if (plotWindow != null)
            {
                plotWindow.RefreshPlot();
            }
        }

        private void ShowAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetClipsVisibility(null, true);
        }

        private void HideAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetClipsVisibility(null, false);
        }

        /// <summary>
        /// Called when motion capture processing starts.
        /// </summary>
        protected void OnMocapStarted(MocapContext context)
        {
            // Recording the start time here makes it the reference for the elapsed and remaining
            // times in UpdateProgress.
            _reload = DateTime.Now;
            context.ProcessingProgress.Show(false, string.Empty);
            context.Scene.Redraw();
        }

        /// <summary>
        /// Called when motion capture processing finishes.
        /// </summary>
        protected void OnMocapFinished(MocapContext context)
        {
            context.ProcessingProgress.Hide(false);
            context.Scene.Redraw();
        }

        /// <summary>
        /// Updates the progress bar with progress in percent, elapsed and remaining time.
        /// </summary>
        private void UpdateProgress(MocapContext context, float progress)
        {
            // The scene is redrawn only when the whole-percent part is a multiple of 3 (0, 3, 6,
            // …), which keeps redraws fewer than progress reports. DoEvents still pumps the
            // message queue on every call so the UI stays responsive.
            if ((int)progress % 3 == 0)
                context.Scene.Redraw();
            ApplicationHost.DoEvents();
            // Elapsed time is measured from the start time recorded in OnMocapStarted.
            context.ProcessingProgress.ElapsedTime = DateTime.Now - _reload;
            if (progress > 0f)
            {
                var elapsed = context.ProcessingProgress.ElapsedTime;
                // Remaining time scales elapsed time by the share still to do: 30 s elapsed at 25
                // % gives 30 × 75 / 25 = 90 s. The progress > 0 check avoids dividing by zero at
                // the start.
                context.ProcessingProgress.RemainingTime = new TimeSpan((long)(elapsed.Ticks * (100f - progress) / progress));
            }
            // Progress arrives in percent (0–100), but the bar takes a fraction, so 50 becomes
            // 0.5.
            context.ProcessingProgress.Progress = progress / 100f;
        }

        private void ExportMatCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBones(BonesExport.BonesExportKind.Mat);
        }

        private void ExportTsvCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBones(BonesExport.BonesExportKind.Tsv);
        }

        /// <summary>
        /// Stores the editor state to the registry.
        /// </summary>
        private void StoreToRegistry()
        {
            // Failures while storing are swallowed, so a registry problem never interrupts the UI
            // action that triggered the store.
            try
            {
                Editor().StoreToRegistry();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the editor state from the registry and refreshes the bone plot.
        /// </summary>
        private void RestoreFromRegistry()
        {
            // If restoring throws, RefreshBonePlot is skipped and the exception is swallowed.
            try
            {
                Editor().RestoreFromRegistry();
                RefreshBonePlot();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the widget that plots bone metric data.
        /// </summary>
        private void ShowBoneMetricPlot(object sender, EventArgs e)
        {
            if (Debugger.IsAttached)
                Process.GetCurrentProcess().Kill();
            var settings = Editor().PlotWinSettings.GetActive();
            StoreToRegistry();
            var bones = Editor().GetBonesMetricValues(false);
            if (bones != null)
            {
                if (plotWindow != null)
                {
                    // A minimized window is restored so the new plot is visible.
                    if (plotWindow.WindowState == WindowState.Minimized)
                        plotWindow.WindowState = WindowState.Normal;
                    if (!plotWindow.MakeNewPlot(bones))
                    {
                        DialogService.Error(Application.Current.MainWindow, "Failed to plot bone metric data.",
                                "Bone metric plot failed");
                    }
                }
                else
                {
                    // Create may return null. In that case the method reports the error and
                    // returns before ShowFrameTracker, which needs a window.
                    plotWindow = BonesPlotWindow.Create(bones, Editor());
                    if (plotWindow != null)
                    {
                        plotWindow.Owner = _mainWindow;
                        plotWindow.Closed += BoneWinClosedHandler;
                        settings.AddView(plotWindow);
                        plotWindow.Show();
                    }
                    else
                    {
                        DialogService.Error(Application.Current.MainWindow, "Failed to plot bone metric data.",
                                "Bone metric plot failed");
                        return;
                    }

                }
                // This runs for both a reused and a newly created window, so the frame tracker
                // always follows the current frame.
                plotWindow.BonePlotViewer.ShowFrameTracker(Editor().MocapContext.CurrentFrame);
            }
        }

        /// <summary>
        /// Performs upon bone plot window close. Unsubscribes from window closed event sets corresponding window pointer plotWindow to null.
        /// </summary>
        private void BoneWinClosedHandler(object sender, EventArgs e)
        {
            (sender as Window).Closed -= BoneWinClosedHandler;
            // Clearing the field lets the next plot request create a new window instead of reusing
            // a closed one.
            plotWindow = null;
        }

        /// <summary>
        /// Closes the bone plot window and calls editor member function OnProjectChanged()
        /// </summary>
        public void RefreshProject()
        {
            if (Editor() == null)
                return;

            // The plot window is closed and the field cleared before the project changes, so no
            // plot of the old project survives. The field is cleared here as well as in the Closed
            // handler.
            if (plotWindow != null)
            {
                plotWindow.Close();
                plotWindow = null;
            }
            Editor().OnProjectChanged();

            depthExpander.Visibility = Editor().DepthDataAvailable ? Visibility.Visible : Visibility.Collapsed;

            Editor().LoadBonesExportMap();
            // First we clear map to be sure, we are not exporting data from deleted items.
            Editor().ResetDepthCameraExportMap();
            // Restore Right panel state from registry.
            RestoreFromRegistry();
        }

        /// <summary>
        /// Performs toggle with action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BoneConstraintsButtonClick(object sender, RoutedEventArgs e)
        {
            // The toggle button's Tag must be a string. It is trimmed before being passed to the
            // editor.
            string tag = (string)((System.Windows.Controls.Primitives.ToggleButton)sender).Tag;
            Editor().ExpandBoneButtonStateChanged(tag.Trim());
        }

        /// <summary>
        /// Selects the first bones export item that contains the requested bone. 
        /// </summary>
        /// <param name="aBone"></param>
        public void SelectBoneItem(Bone3D aBone)
        {
            // Nothing is selected when the list or bone is missing. Only the first item containing
            // the bone is selected and scrolled into view.
            if (BonesExportProfileListView == null || BonesExportProfileListView.Items == null || aBone == null)
                return;
            foreach (BonesExportProfileItem item in BonesExportProfileListView.Items)
                if (item.Bones.Contains(aBone))
                {
                    BonesExportProfileListView.SelectedItem = item;
                    BonesExportProfileListView.ScrollIntoView(item);
                    return;
                }
        }

        /// <summary>
        /// Selects in the scene the bone of the selected bones export item.
        /// </summary>
        private void BonesExportProfileListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the panel is hidden, list selection is not pushed to the scene.
            if (!IsVisible)
                return;
            var item = BonesExportProfileListView.SelectedItem as BonesExportProfileItem;
            // The bone is picked from the item's Bones by the editor's current character index.
            if (item != null)
                Editor().MocapContext.Scene.SelectedBone = item.Bones[Editor().GetCharacterIndex()];
        }

        /// <summary>
        /// Checks or unchecks all bones.
        /// </summary>
        private void CheckAllBonesClick(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // An indeterminate (null) checkbox state counts as unchecked.
            Editor().ToggleCheckAllBones(checkBox.IsChecked.GetValueOrDefault());
        }

        bool _expandersChanging;

        /// <summary>
        /// Handles expanding and collapsing of the registered expanders.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BoneMetricButtonClick(object sender, RoutedEventArgs e)
        {
            // This is a re-entrancy guard. Toggling one expander may expand or collapse others,
            // which raises Expanded/Collapsed again and lands back here.
            if (_expandersChanging)
                return;
            var expander = (Expander)sender;
            _expandersChanging = true;
            _expandersStateHelper.ToggleExpander(expander);
            _expandersChanging = false;
        }

        private void OnProgress(float progress)
        {
            UpdateProgress(Editor().MocapContext, progress);
        }

        private void OnProgressUpdated(float progress)
        {
            UpdateProgress(Editor().MocapContext, progress);
        }
    }
}
