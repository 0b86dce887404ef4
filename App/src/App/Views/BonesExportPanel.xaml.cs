/*
 * Code-behind for a WPF panel that works on the BiomechEditor held in its DataContext. It saves
 * and loads bone export profiles through file dialogs, shows bone metric values in a single plot
 * window, drives a processing progress display, and keeps the bone list selection and the scene
 * selection in step. When the DataContext changes, the panel subscribes to the editor's events and
 * calls RefreshProjectState, which closes any plot window and reloads maps and registry settings.
 * OpenPlotWindow is shared by the plot, refresh and close handlers. mProcessingStartTime is set by
 * BeginProcessing and read by UpdateProcessingProgress, so BeginProcessing must run first.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;
using cytaRia;
using zensaNix.ProcessingProgressBar;
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;

#pragma warning disable 618

namespace App.Views
{
    public sealed partial class BonesExportPanel : UserControl
    {
        //--- construction
        public BonesExportPanel()
        {
            // This runs first so that the named menus and expanders used below already exist.
            InitializeComponent();

            // Both context menus are given this control's own name scope, so names used inside
            // them resolve against this panel.
            ApplyNameScopesToMenus(HuiButtonsPanelMetricsMenu, BiomechSettingsTabItemMetricsMenu);

            OpenPlotWindow = null;

            StatesHelper = new zensaNix.ExpandersStateHelper();
            // MainExpander is registered with 0 and the other three expanders with 1; the helper
            // is later driven through ToggleExpander in Expander_Tab_Changed.
            StatesHelper.Register(MainExpander, 0);
            StatesHelper.Register(ExpanderTab, 1);
            StatesHelper.Register(OptionsExpander, 1);
            StatesHelper.Register(AdvancedExpander, 1);

            // Editor events are wired only once the DataContext holds a BiomechEditor.
            this.DataContextChanged += Biomech_DataContextChanged;
        }

        //--- types
        public static readonly RoutedCommand ExportMatCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportTsvCommand = new RoutedCommand();
        public static readonly RoutedCommand RecalculateCommand = new RoutedCommand();
        public static readonly RoutedCommand HideBonesCommand = new RoutedCommand();
        public static readonly RoutedCommand RefreshCommand = new RoutedCommand();

        //--- properties
        private BiomechEditor Editor => this.DataContext as BiomechEditor;

        //--- methods
        private void ApplyNameScopesToMenus(params ContextMenu[] menus)
        {
            foreach (ContextMenu menu in menus)
            {
                NameScope.SetNameScope(menu, NameScope.GetNameScope(this));
            }
        }

        void SaveProfileButton_Click(object sender, RoutedEventArgs e)
        {
            string fileName = Editor.SuggestFileNameForBiomechExport(null);
            string path = null;
            bool? result = false;
            // Settings are written to the registry before the dialog opens, so they are stored
            // even if the user cancels.
            SaveSettings();

            using (var dlg = FileSaveDialogWrapper.Create<FileType>(FileDialogDefaults.AllBiomechProjects, ResourceStrings4.GetString(-194596723)))
            {
                // The initial path is the suggested name plus an extension taken from a resource
                // string.
                dlg.SetInitialDirectory(FileDialogDefaults.BiomechProfile.SetExtension(fileName + ResourceStrings4.GetString(-194555507)));
                result = dlg.ShowDialog(mWindow);
                path = dlg.GetFileName();
            }

            // Only an explicit true result saves; false or null does nothing.
            if (result == true)
            {
                Editor.SaveAsXml(path);
            }
        }

        void LoadProfileButton_Click(object sender, RoutedEventArgs e)
        {
            bool? result = null;
            string path = null;

            using (var dlg = FileOpenDialogWrapper.Create<FileType>(FileDialogDefaults.AllBiomechProjects, ResourceStrings4.GetString(-194596682)))
            {
                result = dlg.ShowDialog(mWindow);
                path = dlg.GetFileName();
            }

            if (result == true)
            {
                // Loading goes through LoadProfile2 so that a failure is reported in a message
                // box.
                this.LoadProfile2(path);
            }
        }

        internal void LoadProfile2(string path)
        { 
            // Any exception from the load is caught and shown with the path and its message; it
            // does not propagate.
            try
            {
                Editor.LoadProfile(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(mWindow, String.Format(ResourceStrings4.GetString(-194596609), path, ex.Message), ResourceStrings4.GetString(-194596061), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void Biomech_ProfileLoaded(object sender, EventArgs e)
        {
            // The stored placement is applied only when a plot window is open and the stored width
            // is not zero.
            if (OpenPlotWindow != null && Editor.PlotWinSettings.GetWidth() != 0)
            {
                Editor.PlotWinSettings.ApplyToWindow(OpenPlotWindow);
            }

            // Plots are then refreshed and the settings written back to the registry.
            RefreshPlotWindow();
            SaveSettings();
        }

        private void RefreshPlotWindow()
        {
            if (OpenPlotWindow != null)
            {
                OpenPlotWindow.RefreshPlots();
            }
        }

        private void RecalculateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Recalculate passes force as true and Refresh passes false; both pass a null clip.
            ProcessClip(null, true);
        }

        private void RefreshCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ProcessClip(null, false);
        }

        protected void BeginProcessing(MotionCaptureSession document)
        {
            // UpdateProcessingProgress measures elapsed time from this stamp.
            mProcessingStartTime = DateTime.Now;
            document.ProcessingProgress.Show(false, string.Empty);
            document.Scene.DrawAndPresent();
        }

        protected void EndProcessing(MotionCaptureSession document)
        {
            document.ProcessingProgress.Hide(false);
            document.Scene.DrawAndPresent();
        }

        private void UpdateProcessingProgress(MotionCaptureSession document, float progress)
        {
            // The scene is redrawn only when the integer part of the percentage is a multiple of
            // 3. For example, 30.7 truncates to 30 and redraws, while 31.2 does not; 0 also
            // redraws.
            if ((int)progress % 3 == 0)
            {
                document.Scene.DrawAndPresent();
            }

            // Messages are pumped on every call, whether or not the scene was redrawn.
            MainApplication.PumpMessages();
            document.ProcessingProgress.ElapsedTime = DateTime.Now - mProcessingStartTime;

            // Progress is a percentage, and remaining time is a linear estimate, elapsed × (100 −
            // p) / p. For example, 20 s at 25 gives 20 × 75 / 25 = 60 s. The check skips the
            // division when progress is zero.
            if (progress > 0f)
            {
                TimeSpan elapsed = document.ProcessingProgress.ElapsedTime;
                document.ProcessingProgress.RemainingTime = new TimeSpan((long)(elapsed.Ticks * (100f - progress) / progress));
            }

            // The display takes a fraction, so 25 becomes 0.25.
            document.ProcessingProgress.Progress = progress / 100f;
        }

        private void ExportMatCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The MAT and TSV exports differ only in the source kind passed here.
            ExportBonesData(MotionSettings.SourceKind.Mat);
        }

        private void ExportBonesData(MotionSettings.SourceKind kind)
        {
            // The panel and the kind are handed to the invoker from ResourceLoader together with
            // its resource stream.
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "Vma%CYd(Kq", new object[] { this, kind });
        }

        private void Editor_ExportBonesDataToFile(object sender, MessageEventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "EjiEcYd(L\"", new object[] { this, sender, e });
        }

        private void ExportTsvCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBonesData(MotionSettings.SourceKind.Tsv);
        }

        private void HideBonesCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "GIFrhYd(Kt", new object[] { this, sender, e });
        }

        private void HideBonesCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "$F[CPYd(L&", new object[] { this, sender, e });
        }

        private void Editor_ExportBonesDataToClipboard(object sender, EventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "rjK8EYd(L:", new object[] { this, sender, e });
        }

        private void ProcessClip(TimelineClip clip, bool force)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "B=>7XYd(L*", new object[] { this, clip, force });
        }

        private void SaveSettings()
        {
            // Registry write failures are swallowed, so storing settings never interrupts the
            // caller.
            try
            {
                Editor.StoreToRegistry();
            }
            catch (Exception)
            {
            }
        }

        private void LoadSettings()
        {
            try
            {
                // The refresh is inside the try, so plots are not refreshed if the restore throws.
                Editor.RestoreFromRegistry();
                RefreshPlotWindow();
            }
            catch (Exception)
            {
            }
        }

        private void MetricsButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "*4E;bYd(L.", new object[] { this, sender, e });
        }

        void Editor_PlotData(object sender, EventArgs e)
        {
            // When a debugger is attached, the process is ended before anything is plotted.
            if (Debugger.IsAttached)
            {
                Process.GetCurrentProcess().Kill();
            }

            // This copy is taken before settings are stored, and it is the placement applied to a
            // newly created window.
            WindowPlacement placement = Editor.PlotWinSettings.Clone();
            SaveSettings();
            var functions = Editor.GetBonesMetricValues(false);

            // Null metric values leave both the existing window and the panel untouched.
            if (functions != null)
            {
                //--- plot
                if (OpenPlotWindow != null)
                {
                    // A minimized window is restored before reloading. A failed reload shows a
                    // warning, but the frame tracker is still moved.
                    if (OpenPlotWindow.WindowState == WindowState.Minimized)
                    {
                        OpenPlotWindow.WindowState = WindowState.Normal;
                    }

                    if (!OpenPlotWindow.Reload(functions))
                    {
                        global::MessageDialog.ShowWarning(Application.Current.MainWindow, ResourceStrings4.GetString(-194595858), ResourceStrings4.GetString(-194595850));
                    }
                }
                else
                {
                    // Create may return null; that path warns and returns before the frame tracker
                    // line below.
                    OpenPlotWindow = PlotWindow.Create(functions, Editor);

                    if (OpenPlotWindow != null)
                    {
                        OpenPlotWindow.Owner = mWindow;
                        // The Closed handler clears OpenPlotWindow, so the next plot request
                        // creates a new window.
                        OpenPlotWindow.Closed += PlotWin_Closed;

                        placement.ApplyToWindow(OpenPlotWindow);

                        OpenPlotWindow.Show();
                    }
                    else
                    {
                        global::MessageDialog.ShowWarning(Application.Current.MainWindow, ResourceStrings4.GetString(-194595858), ResourceStrings4.GetString(-194595850));
                        return;
                    }
                }

                // The tracker is set to the editor's current frame for both a reused and a new
                // window.
                OpenPlotWindow.viewModel.ShowFrameTracker(Editor.MocapContext.CurrentFrame);
            }
        }

        void PlotWin_Closed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= PlotWin_Closed;
            // With the field cleared, RefreshPlotWindow and Editor_PlotData behave as if no window
            // exists.
            OpenPlotWindow = null;
        }

        public void RefreshProjectState()
        {
            // This returns early when the DataContext is not a BiomechEditor, so nothing is reset.
            if (Editor == null)
            {
                return;
            }

            if (OpenPlotWindow != null)
            {
                // The plot window is closed on every project refresh. Close raises Closed, whose
                // handler also clears the field for windows created here.
                OpenPlotWindow.Close();
                OpenPlotWindow = null;
            }

            Editor.OnProjectChanged();
            
            // MainExpander is shown only when the editor reports depth data.
            MainExpander.Visibility = Editor.DepthDataAvailable ? Visibility.Visible : Visibility.Collapsed;
            Editor.LoadBonesExportMap();
            Editor.ResetDepthCameraExportMap();
            // Registry settings are restored last, after the export maps have been reloaded and
            // reset.
            LoadSettings();
        }

        void HuiBoneExportList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made while the panel is hidden are ignored, so the scene selection
            // is left alone.
            if (!IsVisible)
            {
                return;
            }

            var selection = HuiBoneExportList.SelectedItem as BonesExportProfileItem;

            if (selection != null)
            {
                // An item holds one bone per character, and the current character index picks
                // which one becomes selected.
                Editor.MocapContext.Scene.SelectedBone = selection.Bones[Editor.GetCharacterIndex()];
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            string tag = (string)((ToggleButton)sender).Tag;
            // Whitespace around the button's tag is trimmed before it reaches the editor.
            Editor.ExpandBoneButtonStateChanged(tag.Trim());
        }

        public void SelectBoneInProfiles(Bone3D selection)
        {
            // The method returns quietly when the list, its items or the bone is missing.
            if ((HuiBoneExportList == null) || (HuiBoneExportList.Items == null) || (selection == null))
            {
                return;
            }

            // Only the first item containing the bone is selected and scrolled into view; later
            // matches are ignored.
            foreach (BonesExportProfileItem item in HuiBoneExportList.Items)
            {
                if (item.Bones.Contains(selection))
                {
                    HuiBoneExportList.SelectedItem = item;
                    HuiBoneExportList.ScrollIntoView(item);
                    break;
                }
            }
        }

        private void Expander_Tab_Changed(object sender, RoutedEventArgs e)
        {
            // If toggling raises this event again for another expander, the nested call returns
            // here at once.
            if (mExpandersChangeLock)
            {
                return;
            }

            Expander ex = (Expander)sender;

            mExpandersChangeLock = true;
            StatesHelper.ToggleExpander(ex);
            mExpandersChangeLock = false;
        }

        private void CheckAllBones_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // An indeterminate (null) check state is treated as false.
            Editor.ToggleCheckAllBones(checkBox.IsChecked.GetValueOrDefault());
        }

        private void Biomech_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BiomechEditor editor = this.DataContext as BiomechEditor;

            if (editor != null)
            {
                // Handlers are added each time the context becomes a BiomechEditor.
                editor.PlotDataEvent += Editor_PlotData;
                editor.ProfileLoadedEvent += Biomech_ProfileLoaded;
                editor.ExportBonesDataToClipboardEvent += Editor_ExportBonesDataToClipboard;
                editor.ExportBonesDataToFileEvent += Editor_ExportBonesDataToFile;
            }

            // This runs for any context change; it returns early when there is no editor.
            RefreshProjectState();
        }

        private void ReportProgress(float progress)
        {
            // Both progress reporters feed the same update on the editor's MocapContext.
            UpdateProcessingProgress(Editor.MocapContext, progress);
        }

        private void ReportExportProgress(float progress)
        {
            UpdateProcessingProgress(Editor.MocapContext, progress);
        }

        //--- members
        private Window mWindow = Application.Current.MainWindow;
        /// <summary>
        /// This holds the single plot window shared by the plot, refresh and project-reset code; it
        /// is null when no window is open.
        /// </summary>
        public PlotWindow OpenPlotWindow = null;
        zensaNix.ExpandersStateHelper StatesHelper;
        /// <summary>
        /// This is set by BeginProcessing and is the base for the elapsed and remaining times.
        /// </summary>
        DateTime mProcessingStartTime;
        /// <summary>
        /// This is true only while StatesHelper.ToggleExpander runs, and it guards
        /// Expander_Tab_Changed against re-entry.
        /// </summary>
        bool mExpandersChangeLock;
    }
}
