/*
 * A WPF user control that drives bone export, profile files and metric plotting for a
 * BiomechEditor taken from its DataContext. When the DataContext changes, the control moves its
 * handlers for plot, profile-loaded and export events from the old editor to the new one, then
 * calls ResetEditorState to close any plot window, reload the editor's export maps and restore
 * stored settings. Profiles are saved and loaded through file dialogs and the editor's XML
 * methods, and settings are stored before saving. Several command and event handlers pack the
 * control and their own arguments into an object array and pass it to a DynamicInvoker along with
 * a code stream from AssemblyResources. One plot window at a time is kept in CurrentPlotWindow: it
 * is created on the first plot, reused after that, and cleared when it closes.
 */
using cytaRia;
using evveTix.Biomech.Editor;
using evveTix.Biomech.Editor.CharacterExport;
using evveTix.CharacterAnimation;
using evveTix.Common;
using zensaNix;
using zensaNix.IconsCustomFolder;
using zensaNix.ProcessingProgressBar;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace App.CharacterEditor
{
    public sealed partial class BonesExportPanel : UserControl
    {
        /// <summary>
        /// Owner for dialogs, message boxes and the plot window. It is captured once in the
        /// constructor, so it stays whatever Application.Current.MainWindow was at that moment.
        /// </summary>
        private Window _mainWindow;
        /// <summary>
        /// The single open plot window, or null. OnPlotData sets it, and OnPlotWindowClosed and
        /// ResetEditorState clear it. It is public, so other code can read or replace it.
        /// </summary>
        public BonesPlotWindow CurrentPlotWindow;
        /// <summary>
        /// Holds the four expanders registered in the constructor, each with the integer given at
        /// registration. OnExpanderToggled routes every toggle through this helper.
        /// </summary>
        private ExpandersStateHelper _expandersState;
        /// <summary>
        /// Set by OnProcessingStarted. OnProcessingProgress measures elapsed and estimated
        /// remaining time from this value.
        /// </summary>
        private DateTime _processingStartTime;
        /// <summary>
        /// Re-entrancy guard: a toggle event raised while the helper is still changing expanders
        /// returns at once instead of recursing.
        /// </summary>
        private bool _isTogglingExpander;

        public BonesExportPanel()
        {
            InitializeComponent();
            _mainWindow = Application.Current.MainWindow;
            // Context menus live in their own popup tree, so both bone selector menus are given
            // the control's name scope, letting named elements resolve from inside them.
            ShareNameScope(new ContextMenu[] { FirstBoneSelectorMenu, SecondBoneSelectorMenu });
            CurrentPlotWindow = null;
            _expandersState = new ExpandersStateHelper();
            // The depth camera expander is registered with 0 and the other three with 1.
            _expandersState.Register(DepthCameraExpander, 0);
            _expandersState.Register(BonesExportExpander, 1);
            _expandersState.Register(DepthOptionsExpander, 1);
            _expandersState.Register(ExportOptionsExpander, 1);
            // Subscribed last, so OnDataContextChanged only ever runs after the expander helper
            // and the named elements exist.
            DataContextChanged += OnDataContextChanged;
        }

        public static readonly RoutedCommand EnableBonesCommand = new RoutedCommand();

        public static readonly RoutedCommand DisableBonesCommand = new RoutedCommand();

        public static readonly RoutedCommand ExportTsvCommand = new RoutedCommand();

        public static readonly RoutedCommand SaveProfileCommand = new RoutedCommand();

        public static readonly RoutedCommand ExportMatCommand = new RoutedCommand();


        /// <summary>
        /// Returns null when DataContext is not a BiomechEditor. Most callers dereference the
        /// result without checking, so they need an editor to be set. ResetEditorState is the only
        /// method that checks.
        /// </summary>
        private BiomechEditor GetEditor()
        {
            return DataContext as BiomechEditor;
        }

        private void ShareNameScope(ContextMenu[] menus)
        {
            foreach (var contextMenu in menus)
            {
                // Every menu gets the control's own NameScope object, not a separate one.
                NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            }
        }

        /// <summary>
        /// Settings are stored before the dialog opens. The default file name is the editor's
        /// suggested name plus a fixed suffix, with the XML extension applied.
        /// </summary>
        private void OnSaveProfileClick(object sender, RoutedEventArgs e)
        {
            var flag = true;
            var suggestedName = GetEditor().SuggestFileNameForBiomechExport(null);
            var fileName = (string)null;
            var result = new bool?(false);
            StoreSettings();
            using (FileSaveDialog dialog = FileSaveDialog.Create<FileType>(FileDialogFilters.XmlFiles, StringTable.Get(-271345424)))
            {
                dialog.SetFileName(FileDialogFilters.XmlFile.SetExtension(suggestedName + StringTable.Get(-271428339)));
                result = dialog.ShowDialog(_mainWindow);
                // The file name is read before the using block disposes the dialog.
                fileName = dialog.GetFileName();
            }
            // A bool? compared with true passes only when the dialog returned true. False or null
            // means the dialog was cancelled, and nothing is saved.
            if (result == flag)
            {
                GetEditor().SaveAsXml(fileName);
            }
        }

        private void OnLoadProfileClick(object sender, RoutedEventArgs e)
        {
            bool? result = default(bool?);
            var fileName = (string)null;
            var accepted = true;
            using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(FileDialogFilters.XmlFiles, StringTable.Get(-271345493)))
            {
                result = dialog.ShowDialog(_mainWindow);
                fileName = dialog.GetFileName();
            }
            if (result == accepted)
            {
                // Loading goes through LoadProfile2, so failures are reported rather than thrown.
                LoadProfile2(fileName);
            }
        }

        /// <summary>
        /// Any exception from LoadProfile is caught and shown in a message box with the file name
        /// and the exception message. It is not rethrown.
        /// </summary>
        internal void LoadProfile2(string fileName)
        {
            try
            {
                GetEditor().LoadProfile(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_mainWindow, string.Format(StringTable.Get(-271344798), fileName, ex.Message), StringTable.Get(-271344802), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Runs after the editor loads a profile. Plot window settings are applied only when a plot
        /// window is open and GetWindowInit returns a non-zero value. The bone lists are always
        /// refreshed and the settings stored.
        /// </summary>
        private void OnProfileLoaded(object sender, EventArgs e)
        {
            if (CurrentPlotWindow != null && GetEditor().PlotWinSettings.GetWindowInit() != 0.0)
            {
                GetEditor().PlotWinSettings.SetPlotWindow(CurrentPlotWindow);
            }
            UpdatePlotBonesLists();
            StoreSettings();
        }

        private void UpdatePlotBonesLists()
        {
            if (CurrentPlotWindow != null)
            {
                CurrentPlotWindow.UpdateDepthCameraBonesLists();
            }
        }

        private void OnDisableBonesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Both enable and disable pass a null clip; only the disabled flag differs.
            ChangeBonesState(null, true);
        }

        private void OnEnableBonesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ChangeBonesState(null, false);
        }

        /// <summary>
        /// Records the start time used by the later elapsed and remaining estimates, then shows the
        /// document's progress bar.
        /// </summary>
        protected void OnProcessingStarted(EditorDocument document)
        {
            _processingStartTime = DateTime.Now;
            document.ProcessingProgress.Show(false, string.Empty);
            document.Scene.Refresh();
        }

        protected void OnProcessingCompleted(EditorDocument document)
        {
            document.ProcessingProgress.Hide(false);
            document.Scene.Refresh();
        }

        /// <summary>
        /// The scene refreshes only when the whole-number part of percent is divisible by 3. For
        /// example, 3.7 truncates to 3 and refreshes, while 4.2 does not. DoEvents and the time
        /// updates run on every report.
        /// </summary>
        private void OnProcessingProgress(EditorDocument document, float percent)
        {
            if ((int)percent % 3 == 0)
            {
                document.Scene.Refresh();
            }
            AppHost.DoEvents();
            document.ProcessingProgress.ElapsedTime = DateTime.Now - _processingStartTime;
            // Skipped at 0 percent to avoid dividing by zero. Remaining time is elapsed times (100
            // − percent) / percent; for example, 10 s elapsed at 25 percent gives 30 s remaining.
            if (percent > 0f)
            {
                var progress = document.ProcessingProgress;
                var elapsed = document.ProcessingProgress.ElapsedTime;

                progress.RemainingTime = new TimeSpan?(new TimeSpan((long)(elapsed.Ticks * (100f - percent) / percent)));
            }
            // Percent on a 0–100 scale becomes a 0–1 fraction; for example, 40 becomes 0.4.
            document.ProcessingProgress.Progress = percent / 100f;
        }

        private void OnExportMatExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBones(ExportFormat.MatlabFormat);
        }

        /// <summary>
        /// The control and the chosen format are handed to the invoker. TSV and MATLAB export
        /// differ only in this format value.
        /// </summary>
        private void ExportBones(ExportFormat format)
        {
            object[] args = new object[2];
            args[0] = this;
            args[1] = format;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, "ha[/+p@n4P", args);
        }

        /// <summary>
        /// Handles the editor's ExportBonesDataToFileEvent by forwarding the control, the sender
        /// and the event data to the invoker.
        /// </summary>
        private void OnExportBonesDataToFile(object sender, BonesDataEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, "CG>;Kp@n4P", args);
        }

        private void OnExportTsvExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBones(ExportFormat.TsvFormat);
        }

        private void OnSaveProfileExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, "CKp?!p@n4P", args);
        }

        /// <summary>
        /// Whether SaveProfileCommand can run is decided by the invoked code, which receives the
        /// CanExecute arguments.
        /// </summary>
        private void OnSaveProfileCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, "=!I2)p@n4P", args);
        }

        private void OnExportBonesDataToClipboard(object sender, EventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, "ms=Nop@n4P", args);
        }

        /// <summary>
        /// The clip may be null, and both callers here pass null. The disabled flag carries the
        /// enable or disable choice.
        /// </summary>
        private void ChangeBonesState(TimelineClip clip, bool disabled)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = clip;
            args[2] = disabled;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, "1)BEMp@n4P", args);
        }

        /// <summary>
        /// Any exception from the registry write is swallowed, so a failure to store settings is
        /// silent.
        /// </summary>
        private void StoreSettings()
        {
            try
            {
                GetEditor().StoreToRegistry();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The plot bone lists are refreshed only if restoring from the registry did not throw. Any
        /// exception is swallowed.
        /// </summary>
        private void RestoreSettings()
        {
            try
            {
                GetEditor().RestoreFromRegistry();
                UpdatePlotBonesLists();
            }
            catch (Exception)
            {
            }
        }

        private void OnBoneSelectorButtonClick(object sender, RoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            DynamicInvoker invoker = AssemblyResources.GetInvoker();
            Stream code = AssemblyResources.GetCodeStream();
            invoker.Invoke(code, ".Y[E_p@n4P", args);
        }

        private void OnPlotData(object sender, EventArgs e)
        {
            // If a debugger is attached, the process is killed at once, before any plotting
            // happens.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            // The tracker is fetched up front but used only when a new plot window is created.
            PlotWindowTracker tracker = GetEditor().PlotWinSettings.GetTracker();

            StoreSettings();
            // When the editor returns null metrics, the handler does nothing more.
            BoneMetricValue[] bonesMetricValues = GetEditor().GetBonesMetricValues(false);
            if (bonesMetricValues != null)
            {
                if (CurrentPlotWindow != null)
                {
                    if (CurrentPlotWindow.WindowState == WindowState.Minimized)
                    {
                        CurrentPlotWindow.WindowState = WindowState.Normal;
                    }
                    // A false result shows an information dialog, but the frame tracker below is
                    // still moved.
                    if (!CurrentPlotWindow.UpdateBonesMetrics(bonesMetricValues))
                    {
                        DialogHelper.ShowInformation(Application.Current.MainWindow, StringTable.Get(-271344749), StringTable.Get(-271345045));
                    }
                }
                else
                {
                    // Create can return null. In that case an information dialog is shown and the
                    // method returns before touching the frame tracker.
                    CurrentPlotWindow = BonesPlotWindow.Create(bonesMetricValues, GetEditor());
                    if (CurrentPlotWindow != null)
                    {
                        CurrentPlotWindow.Owner = _mainWindow;
                        // Subscribed so the field is cleared when the user closes the window.
                        CurrentPlotWindow.Closed += OnPlotWindowClosed;
                        tracker.SetPlotWindow(CurrentPlotWindow);
                        CurrentPlotWindow.Show();
                    }
                    else
                    {
                        DialogHelper.ShowInformation(Application.Current.MainWindow, StringTable.Get(-271344749), StringTable.Get(-271345045));
                        return;
                    }
                }
                // Puts the frame marker at the editor's current frame, for both a reused window
                // and a new one.
                CurrentPlotWindow.PlotView.ShowFrameTracker(GetEditor().MocapContext.CurrentFrame);
            }
        }

        private void OnPlotWindowClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= OnPlotWindowClosed;
            CurrentPlotWindow = null;
        }

        /// <summary>
        /// Does nothing without an editor. The plot window is closed first, so when RestoreSettings
        /// later refreshes plot lists, CurrentPlotWindow is null and no window is updated. The
        /// depth camera expander is shown only when the editor has depth data.
        /// </summary>
        public void ResetEditorState()
        {
            if (GetEditor() == null)
            {
                return;
            }
            if (CurrentPlotWindow != null)
            {
                CurrentPlotWindow.Close();
                // Close also fires Closed, which clears the field through OnPlotWindowClosed; this
                // line sets it to null as well.
                CurrentPlotWindow = null;
            }
            GetEditor().OnProjectChanged();
            DepthCameraExpander.Visibility = (GetEditor().DepthDataAvailable ? Visibility.Visible : Visibility.Collapsed);
            GetEditor().LoadBonesExportMap();
            GetEditor().ResetDepthCameraExportMap();
            RestoreSettings();
        }

        private void OnBonesExportSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes while the panel is hidden do not change the scene's selected bone.
            if (!IsVisible)
            {
                return;
            }
            var item = BonesExportList.SelectedItem as BonesExportProfileItem;
            if (item != null)
            {
                // Each item holds one bone per character, and the editor's character index picks
                // which one becomes the scene's selected bone.
                GetEditor().MocapContext.Scene.SelectedBone = item.Bones[GetEditor().GetCharacterIndex()];
            }
        }

        private void OnExpandBoneButtonClick(object sender, RoutedEventArgs e)
        {
            // The Tag must be a string, or this cast throws. It is trimmed before being passed on.
            var tag = (string)((ToggleButton)sender).Tag;
            GetEditor().ExpandBoneButtonStateChanged(tag.Trim());
        }

        private void OnCheckAllBonesClick(object sender, RoutedEventArgs e)
        {
            var isChecked = false;
            var checkBox = (CheckBox)sender;
            // An indeterminate checkbox (IsChecked null) counts as unchecked.
            GetEditor().ToggleCheckAllBones(checkBox.IsChecked ?? isChecked);
        }

        /// <summary>
        /// Selects and scrolls to the first item whose bones include the given bone. A null bone, a
        /// missing list or no match leaves the selection as it was.
        /// </summary>
        public void SelectBoneInProfiles(Bone3D bone)
        {
            if (BonesExportList == null || BonesExportList.Items == null || bone == null)
            {
                return;
            }
            foreach (BonesExportProfileItem item in BonesExportList.Items)
            {
                if (!item.Bones.Contains(bone))
                {
                    continue;
                }
                BonesExportList.SelectedItem = item;
                BonesExportList.ScrollIntoView(item);
                break;
            }
        }

        private void OnExpanderToggled(object sender, RoutedEventArgs e)
        {
            if (_isTogglingExpander)
            {
                return;
            }
            var expander = (Expander)sender;
            _isTogglingExpander = true;
            _expandersState.ToggleExpander(expander);
            _isTogglingExpander = false;
        }

        /// <summary>
        /// The old editor is unhooked before the new one is hooked, so no editor stays subscribed
        /// after it is replaced. ResetEditorState runs only when the new context is a
        /// BiomechEditor.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldEditor = e.OldValue as BiomechEditor;
            if (oldEditor != null)
            {
                oldEditor.PlotDataEvent -= OnPlotData;
                oldEditor.ProfileLoadedEvent -= OnProfileLoaded;
                oldEditor.ExportBonesDataToClipboardEvent -= OnExportBonesDataToClipboard;
                oldEditor.ExportBonesDataToFileEvent -= OnExportBonesDataToFile;
            }
            var editor = DataContext as BiomechEditor;
            if (editor == null)
            {
                return;
            }
            editor.PlotDataEvent += OnPlotData;
            editor.ProfileLoadedEvent += OnProfileLoaded;
            editor.ExportBonesDataToClipboardEvent += OnExportBonesDataToClipboard;
            editor.ExportBonesDataToFileEvent += OnExportBonesDataToFile;
            ResetEditorState();
        }

        /// <summary>
        /// Primary and secondary progress both report to the same display, using the editor's
        /// MocapContext as the document.
        /// </summary>
        private void OnProgressChanged(float value)
        {
            OnProcessingProgress(GetEditor().MocapContext, value);
        }

        private void OnSecondaryProgressChanged(float value)
        {
            OnProcessingProgress(GetEditor().MocapContext, value);
        }
    }
}
