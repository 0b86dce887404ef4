/*
 * Code-behind for a user control that drives the BiomechEditor found in its DataContext. Buttons,
 * list selection and routed commands forward to that editor for profile load and save, bone
 * selection and exports, while a separate plot window is created, reused and dropped here. When
 * the DataContext becomes a BiomechEditor, the control subscribes to its plot, profile-loaded and
 * bone-export events, so much of the work starts on the editor side. Refresh closes any plot
 * window and reloads export maps and stored settings, and SaveSettings and RestoreSettings wrap
 * the editor's StoreToRegistry and RestoreFromRegistry, ignoring their failures. Progress
 * callbacks turn a percentage into scene redraws and elapsed and remaining times.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;
using cytaRia;
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;

namespace App.Views
{
    public sealed partial class MainWindow : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken once in the constructor from Application.Current.MainWindow and used as the owner
        /// of dialogs, message boxes and the plot window.
        /// </summary>
        Window mainWindow;
        /// <summary>
        /// Null whenever no plot window is open; OnPlotData, Refresh and PlotWindow_Closed keep it
        /// in step with the window's lifetime.
        /// </summary>
        public PlotWindow PlotWindow;

        zensaNix.ExpandersStateHelper expandersState;
        /// <summary>
        /// Start time of the current processing run, set by OnProcessingStarted;
        /// OnProcessingProgress measures elapsed time from it.
        /// </summary>
        DateTime lastUpdate;
        /// <summary>
        /// True only while ExpandersStateHelper.ToggleExpander runs, so expand or collapse events
        /// raised during that call are ignored instead of toggling again.
        /// </summary>
        bool togglingExpander;

        /// <summary>
        /// Static, so every instance of the control shares the same command objects.
        /// </summary>
        public static readonly RoutedCommand ExportPointCloudCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportPointCloudWithNormalsCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportBonesToFileCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportBonesToClipboardCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportMaterialCommand = new RoutedCommand();

        public MainWindow()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow;
            // Context menus are not part of the visual tree, so they do not inherit this control's
            // name scope; sharing it lets names inside the menus resolve against this control.
            SetContextMenusNameScope(new ContextMenu[] { exportMenu, profileMenu });
            PlotWindow = null;
            expandersState = new zensaNix.ExpandersStateHelper();
            // DepthExpander is registered with 0 and the next three expanders with 1, so the
            // helper can treat them differently.
            expandersState.Register(DepthExpander, 0);
            expandersState.Register(expanderExportPlots, 1);
            expandersState.Register(ViewExpander, 1);
            expandersState.Register(MetricsExpander, 1);
            // Event hookup to the editor happens in OnDataContextChanged, because the DataContext
            // is not known yet at construction time.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        #region Event Handlers

        private void Expander_ExpandedChanged(object sender, RoutedEventArgs e)
        {
            // Without this guard, the re-entrant call would toggle the expander state again while
            // the first toggle is still running.
            if (togglingExpander) return;
            Expander expander = (Expander)sender;
            togglingExpander = true;
            expandersState.ToggleExpander(expander);
            togglingExpander = false;
        }

        #endregion
        #region Helpers


        /// <summary>
        /// Returns null when the DataContext is not a BiomechEditor. Refresh checks for that, but
        /// the other callers shown here use the result directly.
        /// </summary>
        BiomechEditor Editor()
        {
            return DataContext as BiomechEditor;
        }

        private void SetContextMenusNameScope(ContextMenu[] menus)
        {
            foreach (ContextMenu menu in menus)
            {
                NameScope.SetNameScope(menu, NameScope.GetNameScope(this));
            }
        }

        /// <summary>
        /// Any exception from LoadProfile is caught and shown in an error box with the file path
        /// and the exception message; the caller never sees it.
        /// </summary>
        internal void LoadProfileFile(string filePath)
        {
            try
            {
                Editor().LoadProfile(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(mainWindow, string.Format(StringTable.GetString(1110990875), filePath, ex.Message), StringTable.GetString(1110991823), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Does nothing while no plot window is open.
        /// </summary>
        void RefreshExportStats()
        {
            if(PlotWindow != null)
            {
                PlotWindow.Refresh();
            }
        }

        #endregion

        #region Helpers

        protected void OnProcessingStarted(EditorSession mocapContext)
        {
            lastUpdate = DateTime.Now;
            // The ElapsedTime and RemainingTime that OnProcessingProgress later reports are
            // counted from the lastUpdate value set just above.
            mocapContext.ProcessingProgress.Show(false, string.Empty);
            mocapContext.Scene.OnForceRedrawing();
        }

        protected void OnProcessingFinished(EditorSession mocapContext)
        {
            mocapContext.ProcessingProgress.Hide(false);
            mocapContext.Scene.OnForceRedrawing();
        }

        private void OnProcessingProgress(EditorSession mocapContext, float percent)
        {
            // Redraws only when the whole-number part of the percentage is a multiple of 3, to
            // limit redraw cost. For example, 3.7 truncates to 3 and redraws, while 4.2 truncates
            // to 4 and does not.
            if ((int)percent % 3 == 0)
            {
                mocapContext.Scene.OnForceRedrawing();
            }
            // Lets queued UI messages run so the window keeps updating during a long operation on
            // this thread.
            AppHelper.DoEvents();

            mocapContext.ProcessingProgress.ElapsedTime = (DateTime.Now - lastUpdate);
            // Skipped at 0 percent, which would divide by zero.
            if (percent > 0)
            {
                TimeSpan elapsedTime = mocapContext.ProcessingProgress.ElapsedTime;
                // Projects the remaining time linearly from the speed so far. For example, 30
                // seconds elapsed at 25 percent gives 30 × 75 / 25 = 90 seconds left.
                mocapContext.ProcessingProgress.RemainingTime = new TimeSpan((long)(elapsedTime.Ticks * (100 - percent) / percent));
            }
            // Converts the 0–100 percentage to a 0–1 fraction, so 25 becomes 0.25.
            mocapContext.ProcessingProgress.Progress = percent / 100f;
        }

        /// <summary>
        /// Scan and export progress both feed the same routine with the editor's MocapContext.
        /// </summary>
        private void OnScanProgress(float percent)
        {
            OnProcessingProgress(Editor().MocapContext, percent);
        }

        private void OnExportProgress(float percent)
        {
            OnProcessingProgress(Editor().MocapContext, percent);
        }

        private void OnExportBonesDataToClipboardCommand_Executed(object sender, EventArgs e)
        {
            OnExportBones_Executed(BonesExportKind.ToClipboard);
        }

        /// <summary>
        /// Two overloads share this name. This one handles the editor's file-export event and
        /// passes Csv, while the routed-command overload below passes Tsv.
        /// </summary>
        private void OnExportBonesDataToFileCommand_Executed(object sender, BonesFileExportArgs e)
        {
            OnExportBones_Executed(BonesExportKind.Csv);
        }

        private void OnExportBonesDataToFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExportBones_Executed(BonesExportKind.Tsv);
        }

        private void ExportPointCloudCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportPointCloud(null, Editor().PointCloudExportFormat, false);
        }

        private void ExportPointCloudWithNormalsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportPointCloud(null, Editor().PointCloudExportFormat, true);
        }

        private void ExportBonesToFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExportBones_Executed(BonesExportKind.Tsv);
        }

        /// <summary>
        /// The material command reuses the bone export path with the Mat kind.
        /// </summary>
        private void ExportMaterialCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExportBones_Executed(BonesExportKind.Mat);
        }

        private void OnPlotData(object sender, EventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Process.GetCurrentProcess().Kill();
            }
            // The settings are cloned before SaveSettings runs, and the copy is what gets bound to
            // a newly created plot window.
            PlotWindowSettings plotWinSettings = Editor().PlotWinSettings.Clone();
            SaveSettings();

            // A null result means nothing is plotted and no message is shown.
            MetricsSource[] values = Editor().GetBonesMetricValues(false);
            if (values != null)
            {
                if (PlotWindow != null)
                {
                    if (PlotWindow.WindowState == System.Windows.WindowState.Minimized)
                        PlotWindow.WindowState = System.Windows.WindowState.Normal;
                    // A failed reload shows a message, but execution continues and the frame
                    // tracker is still moved.
                    if (!PlotWindow.Reload(values))
                        DialogService.ShowMessageBox(Application.Current.MainWindow, StringTable.GetString(1110991665), StringTable.GetString(1110991625));
                }
                else
                {
                    // Returns null when the window cannot be created; the early return below then
                    // avoids using a null window.
                    PlotWindow = PlotWindow.TryCreate(values, Editor());
                    if (PlotWindow != null)
                    {
                        PlotWindow.Owner = mainWindow;
                        PlotWindow.Closed += new EventHandler(PlotWindow_Closed);
                        plotWinSettings.Bind(PlotWindow);
                        PlotWindow.Show();
                    }
                    else
                    {
                        DialogService.ShowMessageBox(Application.Current.MainWindow, StringTable.GetString(1110991665), StringTable.GetString(1110991625));
                        return;
                    }
                }

                // Moves the plot's frame marker to the scene's current frame, both for a reused
                // window and a new one.
                PlotWindow.ViewModel.ShowFrameTracker(Editor().MocapContext.CurrentFrame);
            }
        }

        private void PlotWindow_Closed(object sender, EventArgs e)
        {
            ((System.Windows.Window)sender).Closed -= new System.EventHandler(PlotWindow_Closed);
            PlotWindow = null;
        }

        public void Refresh()
        {
            if (Editor() == null) return;

            #region Update by the model changes

            // Any open plot window is closed, because its data may no longer match the changed
            // model.
            if (PlotWindow != null)
            {
                PlotWindow.Close();
                PlotWindow = null;
            }

            DepthExpander.Visibility = (Editor().DepthDataAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);

            // Rebuilds the export maps from the current editor before RestoreSettings applies the
            // stored settings on top of them.
            Editor().LoadBonesExportMap();
            Editor().ResetDepthCameraExportMap();
            RestoreSettings();

            #endregion
        }

        private void listViewExportedBones_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes while the control is hidden are not passed on to the scene.
            if (!this.IsVisible) return;

            BonesExportProfileItem item = listViewExportedBones.SelectedItem as BonesExportProfileItem;
            if (item != null)
            {
                EditorSession infoContext = Editor().MocapContext;
                infoContext.Scene.SelectedBone = item.Bone;
            }
        }

        private void checkBoxListBonesViewAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (System.Windows.Controls.CheckBox)sender;
            // An indeterminate check box, whose IsChecked is null, is treated as unchecked.
            Editor().ToggleCheckAllBones(checkBox.IsChecked ?? false);
        }

        /// <summary>
        /// Selects and scrolls to the first list item whose Bone equals ibone. If no item matches,
        /// the selection stays as it was; null inputs return at once.
        /// </summary>
        public void SelectBoneInList(Bone3D ibone)
        {
            if (listViewExportedBones == null || listViewExportedBones.Items == null || ibone == null) return;
            foreach (BonesExportProfileItem item in listViewExportedBones.Items)
            {
                if (item.Bone == ibone)
                {
                    listViewExportedBones.SelectedItem = item;
                    listViewExportedBones.ScrollIntoView(item);
                    break;
                }
            }
        }

        #endregion

        private void ExpanderToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold a Bone3D, or this cast throws; the name is trimmed before
            // it goes to the editor.
            string Name = ((Bone3D)((ToggleButton)sender).Tag).Name;
            Editor().ExpandBoneButtonStateChanged(Name.Trim());
        }

        private void LoadProfileButton_Click(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (FileSelectionDialog dlg = FileSelectionDialog.Create<FileType>(FileDialogDefaults2.BonesExportProfileTypes, StringTable.GetString(1110990882)))
            {
                result = dlg.ShowDialog(mainWindow);
                // The file name is read before the dialog is disposed, and the profile is loaded
                // only if the dialog returned true.
                fileName = dlg.GetFileName();
            }

            if (result == true)
            {
                LoadProfileFile(fileName);
            }
        }

        private void SaveProfileButton_Click(object sender, RoutedEventArgs e)
        {
            string suggestedFileName = Editor().SuggestFileNameForBiomechExport(null);
            string fileName = null;
            bool? result = false;
            // Stores the current settings first, so the registry holds them whether or not the
            // profile is saved.
            SaveSettings();

            using (ExportDialog dlg = ExportDialog.Create<FileType>(FileDialogDefaults2.BonesExportProfileTypes, StringTable.GetString(1110990953)))
            {
                // The suggested name gets a suffix from the string table and then the profile file
                // extension.
                dlg.SetFileName(FileDialogDefaults2.BonesExportProfileType.SetExtension(suggestedFileName + StringTable.GetString(1111049986)));

                // Show save file dialog box
                result = dlg.ShowDialog(mainWindow);
                fileName = dlg.GetFileName();
            }

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                Editor().SaveAsXml(fileName);
            }
        }

        /// <summary>
        /// Subscribes to the editor's plot, profile-loaded and bone-export events. Nothing is
        /// subscribed when the new DataContext is not a BiomechEditor.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BiomechEditor newValue = DataContext as BiomechEditor;

            if (newValue != null)
            {
                newValue.PlotDataEvent += new EventHandler(OnPlotData);

                newValue.ProfileLoadedEvent += new EventHandler(delegate (object s, EventArgs p) {
                    // The plot settings are rebound to an open window only when their scale is not
                    // zero.
                    if (PlotWindow != null && Editor().PlotWinSettings.GetScale() != 0)
                    {
                        Editor().PlotWinSettings.Bind(PlotWindow);
                    }
                    RefreshExportStats();
                    SaveSettings();
                });
                newValue.ExportBonesDataToClipboardEvent += new System.EventHandler(OnExportBonesDataToClipboardCommand_Executed);
                newValue.ExportBonesDataToFileEvent += new System.EventHandler<BonesFileExportArgs>(OnExportBonesDataToFileCommand_Executed);
            }
        }

        /// <summary>
        /// Every exception is swallowed, including one raised when Editor() returns null.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                Editor().StoreToRegistry();
            }
            catch (Exception)
            {
            }
        }

        private void RestoreSettings()
        {
            try
            {
                // If RestoreFromRegistry throws, the RefreshExportStats call after it is skipped
                // as well.
                Editor().RestoreFromRegistry();
                RefreshExportStats();
            }
            catch (Exception)
            {
                // not good, but we probably do not want to crash at this point
            }
        }

        /// <summary>
        /// Opens the help page at a fixed address using the system's default handler.
        /// </summary>
        private void OnHelpCommand_Executed(object sender, RoutedEventArgs e)
        {
            // Navigate to a URL.
            System.Diagnostics.Process.Start("http://docs.vendor.example/doc/#kinematicproblems");
        }
    }
}
