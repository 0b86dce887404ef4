/*
 * Code-behind for a WPF user control whose DataContext is a BiomechEditor model; it turns clicks
 * and routed commands into model calls and wraps them in file dialogs and message boxes. When the
 * DataContext changes, the view subscribes to the editor's plot, profile-loaded and bones-export
 * events and then runs RefreshForProject, which closes any open plot window, reloads the export
 * maps and restores settings from the registry. One PlotWindow is kept in m_plotWindow: it is
 * created on the first plot request, reused afterwards and cleared when it closes. Bone export,
 * export availability, the bones menu and bone visibility are handed to a script host with their
 * arguments rather than handled in this class.
 */
#region using
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using cytaRia;
using zensaNix;

using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
#endregion using

namespace ActorWardrobe
{
    public sealed partial class BiomechEditorView : UserControl
    {
        #region private fields
        /// <summary>
        /// Captured once in the constructor from Application.Current.MainWindow; it is the owner
        /// for the file dialogs, message boxes and the plot window.
        /// </summary>
        private Window _mainWindow;
        /// <summary>
        /// Null while no plot window is open; set in BiomechEditor_PlotData and cleared in
        /// PlotWindow_Closed and RefreshForProject.
        /// </summary>
        public PlotWindow m_plotWindow;
        private ExpandersStateHelper m_expandersState;
        /// <summary>
        /// Set in OnProcessingStarted; UpdateProcessingProgress measures elapsed and remaining time
        /// from it.
        /// </summary>
        private DateTime m_processingStartTime;
        /// <summary>
        /// Reentrancy guard for Expander_Click: it stays true while ToggleExpander runs, so clicks
        /// raised during that call return at once.
        /// </summary>
        private bool m_isExpanderStateChanging;
        #endregion private fields
        #region public RoutedCommands
        /// <summary>
        /// Static commands shared by all instances; each has an Executed handler of the matching
        /// name further down.
        /// </summary>
        public static readonly RoutedCommand ShowAllBonesCommand = new RoutedCommand();
        public static readonly RoutedCommand HideAllBonesCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportMatCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportTsvCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportBonesCommand = new RoutedCommand();
        #endregion public RoutedCommands
        #region public BiomechEditorView()
        public BiomechEditorView()
        {
            InitializeComponent();

            _mainWindow = Application.Current.MainWindow;
            // The context menus are given this control's name scope, so element names inside them
            // resolve against the control's own names.
            SetNameScopes(m_contextMenu, m_contextMenuAdditionaExpander);

            m_plotWindow = null;

            // Expanders must be registered here before ToggleExpander can act on them; the second
            // argument is stored by the helper, with three expanders given 1 and one given 0.
            m_expandersState = new ExpandersStateHelper();   //init expanders state handler
            m_expandersState.Register(biomech_export_expander, 0);
            m_expandersState.Register(expanding_bones_export_expander, 1);
            m_expandersState.Register(DepthExpander, 1);
            m_expandersState.Register(ProfileExpander, 1);

            // Hooked last, so the handler runs only on a fully built view; each later DataContext
            // change subscribes and refreshes again.
            DataContextChanged += BiomechEditorDataContextChanged;
        }
        #endregion BiomechEditorView
        #region private BiomechEditor Model

        /// <summary>
        /// Null whenever DataContext is not a BiomechEditor; of the methods that use Model, only
        /// RefreshForProject tests it for null first.
        /// </summary>
        BiomechEditor Model
        {
            get { return DataContext as BiomechEditor; }
        }
        #endregion private BiomechEditor Model
        #region private void SetNameScopes(params ContextMenu[] scopeObjects)
        private void SetNameScopes(params ContextMenu[] scopeObjects)
        {
            foreach(var scope in scopeObjects)
            {
                NameScope.SetNameScope(scope, NameScope.GetNameScope(this));
            }
        }


        #endregion private void SetNameScopes(params ContextMenu[] scopeObjects);

        #region private void LoadProfile_Click
        /// <summary>
        /// Only an explicit OK, a result of true, leads to LoadProfile2; cancel yields false or
        /// null and nothing is loaded. The dialog is disposed before loading starts.
        /// </summary>
        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;

            using (var dialog = FileOpenDialog.Create<FileType>(FileDialogSettings.ProfileFileTypes, StringLookup.Get(-2113631975)))
            {
                result = dialog.ShowDialog(_mainWindow);
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                LoadProfile2(fileName);
            }
        }

        #endregion private void LoadProfile_Click;
        #region internal void LoadProfile2(String fileName)
        /// <summary>
        /// Internal and callable with a file name without the dialog. Any exception from
        /// Model.LoadProfile becomes a message box built from the file name and the exception
        /// message and is not rethrown.
        /// </summary>
        internal void LoadProfile2(String fileName)
        {
            try
            {
                Model.LoadProfile(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(_mainWindow,
                    string.Format(
                        StringLookup.Get(-2113631920),
                        fileName,
                        ex.Message),
                    StringLookup.Get(-2113632124),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                    );
            }
        }

        #endregion internal void LoadProfile2(String fileName)
        #region private void SaveProfile_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// Settings are written to the registry before the dialog opens, so they are stored even
        /// when the user cancels. The suggested name comes from the model given null, gets a lookup
        /// string appended and then the profile extension; only a true result writes the XML.
        /// </summary>
        private void SaveProfile_Click(object sender, RoutedEventArgs e)
        {
            string suggestedName = Model.SuggestFileNameForBiomechExport(null);
            string fileName = null;
            bool? result = false;

            StoreToRegistry();

            using (var dialog = FileSaveDialog.Create<FileType>(FileDialogSettings.ProfileFileTypes, StringLookup.Get(-2113631778)))
            {
                dialog.SetFileName(FileDialogSettings.ProfileFileType.SetExtension(suggestedName + StringLookup.Get(-2113580099)));
                result = dialog.ShowDialog(_mainWindow);
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                Model.SaveAsXml(fileName);
            }
        }
        #endregion private void SaveProfile_Click(object sender, RoutedEventArgs e);
        #region private void BiomechEditorView_ProfileLoaded(object sender, EventArgs e)
        /// <summary>
        /// Runs after the model loads a profile. Saved window placement is applied only when a plot
        /// window is open and the stored left coordinate is not 0.0, so a zero left leaves the
        /// window where it is; the plot is then refreshed and settings stored.
        /// </summary>
        private void BiomechEditorView_ProfileLoaded(object sender, EventArgs e)
        {
            if (m_plotWindow != null)
            {
                if (Model.PlotWinSettings.GetLeft() != 0.0)
                {
                    Model.PlotWinSettings.ApplyTo(m_plotWindow);
                }
            }

            RefreshPlotWindow();
            StoreToRegistry();
        }

        #endregion private void BiomechEditorView_ProfileLoaded(object sender, EventArgs e);
        #region private void RefreshPlotWindow()
        /// <summary>
        /// Does nothing when no plot window is open.
        /// </summary>
        private void RefreshPlotWindow()
        {
            if (m_plotWindow != null)
            {
                m_plotWindow.UpdatePlots();
            }
        }
        #endregion private void RefreshPlotWindow();
        #region bones visibility commands
        /// <summary>
        /// Both visibility commands pass a null clip and differ only in the visibility flag.
        /// </summary>
        private void ShowAllBones_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetBonesVisibility(null, true);
        }

        private void HideAllBones_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetBonesVisibility(null, false);
        }
        #endregion bones visibility commands
        #region processing progress
        /// <summary>
        /// Records the start time that UpdateProcessingProgress measures from, shows the progress
        /// display and redraws the scene.
        /// </summary>
        protected void OnProcessingStarted(MocapContext context)
        {
            m_processingStartTime = DateTime.Now;
            context.ProcessingProgress.Show(false, string.Empty);
            context.Scene.Invalidate();
        }

        protected void OnProcessingFinished(MocapContext context)
        {
            context.ProcessingProgress.Hide(false);
            context.Scene.Invalidate();
        }

        /// <summary>
        /// The scene is redrawn only when the whole part of percent is divisible by 3, for example
        /// at 0, 3 or 45.9, which casts to 45, so not on every update. Progress is stored as a
        /// fraction: 25 becomes 0.25.
        /// </summary>
        private void UpdateProcessingProgress(MocapContext context, float percent)
        {
            if ((int)percent % 3 == 0)
            {
                context.Scene.Invalidate();
            }

            ConsoleLog.Update();
            context.ProcessingProgress.ElapsedTime = DateTime.Now - m_processingStartTime;

            // The test avoids dividing by zero; at 0 percent the previous remaining time is left
            // unchanged.
            if (percent > 0f)
            {
                var progress = context.ProcessingProgress;
                TimeSpan elapsed = context.ProcessingProgress.ElapsedTime;
                // Remaining time scales elapsed time by the unfinished share: after 20 s at 25
                // percent, 20 × 75 / 25 gives 60 s left.
                progress.RemainingTime = new TimeSpan((long)(elapsed.Ticks * (100f - percent) / percent));
            }

            context.ProcessingProgress.Progress = percent / 100f;
        }

        /// <summary>
        /// Processing and export progress both feed the same display through the model's
        /// MocapContext.
        /// </summary>
        private void OnProcessingProgress(float percent)
        {
            UpdateProcessingProgress(Model.MocapContext, percent);
        }

        private void OnExportProgress(float percent)
        {
            UpdateProcessingProgress(Model.MocapContext, percent);
        }
        #endregion processing progress
        #region export commands
        private void ExportMat_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBones(BonesExporter.ExportFormat.Mat);
        }

        private void ExportTsv_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBones(BonesExporter.ExportFormat.Tsv);
        }

        /// <summary>
        /// Mat and Tsv exports share this path; the format is passed to the script host together
        /// with this view.
        /// </summary>
        private void ExportBones(BonesExporter.ExportFormat format)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "Y9p$>Unsrd", new object[] { this, format });
        }

        /// <summary>
        /// This and the following handlers pass their sender and event arguments to the script host
        /// under a fixed entry key each; no export logic runs in this class.
        /// </summary>
        private void BiomechEditor_ExportBonesDataToFile(object sender, BonesExportEventArgs e)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "`@@XXUnsrd", new object[] { this, sender, e });
        }

        private void ExportBones_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "]cs5HUnsrd", new object[] { this, sender, e });
        }

        /// <summary>
        /// The event arguments go to the script host as well; this method sets nothing on them
        /// itself.
        /// </summary>
        private void ExportBones_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "AhKjRUnsrd", new object[] { this, sender, e });
        }

        private void BiomechEditor_ExportBonesDataToClipboard(object sender, EventArgs e)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "KANAuUnsrd", new object[] { this, sender, e });
        }

        private void SetBonesVisibility(TimelineClip clip, bool visible)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "_D%a[Unsrd", new object[] { this, clip, visible });
        }
        #endregion export commands
        #region registry
        /// <summary>
        /// Any exception from the model is swallowed, so a failed registry write never interrupts
        /// the save, load or plot action that calls this.
        /// </summary>
        private void StoreToRegistry()
        {
            try
            {
                Model.StoreToRegistry();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// RefreshPlotWindow runs only when the restore succeeds; an exception skips it and is
        /// swallowed.
        /// </summary>
        private void RestoreFromRegistry()
        {
            try
            {
                Model.RestoreFromRegistry();
                RefreshPlotWindow();
            }
            catch (Exception)
            {
            }
        }
        #endregion registry
        #region private void BonesMenuButton_Click(object sender, RoutedEventArgs e)
        private void BonesMenuButton_Click(object sender, RoutedEventArgs e)
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "HdeabUnsrd", new object[] { this, sender, e });
        }
        #endregion private void BonesMenuButton_Click(object sender, RoutedEventArgs e);
        #region plot window
        /// <summary>
        /// The plot settings are cloned before StoreToRegistry, and the clone is what gets applied
        /// to a newly created window. A null metric array ends the handler with nothing shown. An
        /// open window is restored from minimized and given the new values; a false result, like a
        /// failed Create, shows an error dialog. The frame tracker moves to the current frame on
        /// every path except a failed Create, which returns early.
        /// </summary>
        private void BiomechEditor_PlotData(object sender, EventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Process.GetCurrentProcess().Kill();
            }

            PlotWindowState plotState = Model.PlotWinSettings.Clone();
            StoreToRegistry();

            BoneMetricValue[] values = Model.GetBonesMetricValues(false);
            if (values == null) return;

            if (m_plotWindow != null)
            {
                if (m_plotWindow.WindowState == WindowState.Minimized)
                {
                    m_plotWindow.WindowState = WindowState.Normal;
                }

                if (!m_plotWindow.SetMetricValues(values))
                {
                    MessageDialogs.Show(Application.Current.MainWindow, StringLookup.Get(-2113632191), StringLookup.Get(-2113632167));
                }
            }
            else
            {
                m_plotWindow = PlotWindow.Create(values, Model);
                if (m_plotWindow != null)
                {
                    m_plotWindow.Owner = _mainWindow;
                    // Hooked so that PlotWindow_Closed clears m_plotWindow and the next plot
                    // request creates a new window.
                    m_plotWindow.Closed += PlotWindow_Closed;
                    plotState.ApplyTo(m_plotWindow);
                    m_plotWindow.Show();
                }
                else
                {
                    MessageDialogs.Show(Application.Current.MainWindow, StringLookup.Get(-2113632191), StringLookup.Get(-2113632167));
                    return;
                }
            }

            m_plotWindow.PlotView.ShowFrameTracker(Model.MocapContext.CurrentFrame);
        }

        /// <summary>
        /// Unhooks itself and clears the field, so a closed window is never reused.
        /// </summary>
        private void PlotWindow_Closed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= PlotWindow_Closed;
            m_plotWindow = null;
        }
        #endregion plot window
        #region public void RefreshForProject()
        /// <summary>
        /// Public and also run on every DataContext change. An open plot window is closed and
        /// dropped first. The biomech export expander is collapsed when the model reports no depth
        /// data. RestoreFromRegistry comes last; with m_plotWindow cleared above, its plot refresh
        /// finds no window.
        /// </summary>
        public void RefreshForProject()
        {
            if (Model == null) return;

            if (m_plotWindow != null)
            {
                m_plotWindow.Close();
                m_plotWindow = null;
            }

            Model.OnProjectChanged();

            biomech_export_expander.Visibility = Model.DepthDataAvailable
                ? Visibility.Visible
                : Visibility.Collapsed;

            Model.LoadBonesExportMap();
            Model.ResetDepthCameraExportMap();
            RestoreFromRegistry();
        }
        #endregion RefreshForProject
        #region private void ExpandBoneButton_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// The bone name comes from the toggle button's Tag with surrounding whitespace trimmed; a
        /// non-string Tag throws on the cast and a null Tag throws on Trim.
        /// </summary>
        private void ExpandBoneButton_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = (ToggleButton)sender;
            var boneName = (string)toggleButton.Tag;
            Model.ExpandBoneButtonStateChanged(boneName.Trim());
        }
        #endregion private void ExpandBoneButton_Click(object sender, RoutedEventArgs e);
        #region public void SelectProfileForBone(Bone3D bone)
        /// <summary>
        /// Selects and scrolls to the first export profile item whose Bones contain the bone.
        /// Nothing happens for a null bone, a missing control or when no item matches. Every item
        /// must be a BonesExportProfileItem, or the foreach cast throws.
        /// </summary>
        public void SelectProfileForBone(Bone3D bone)
        {
            if (m_exportProfilesItemsControl != null && m_exportProfilesItemsControl.Items != null && bone != null)
                foreach (BonesExportProfileItem bep in m_exportProfilesItemsControl.Items)
                    if (bep.Bones.Contains(bone))
                    {
                        m_exportProfilesItemsControl.SelectedItem = bep;
                        m_exportProfilesItemsControl.ScrollIntoView(bep);
                        break;
                    }
        }
        #endregion public void SelectProfileForBone(Bone3D bone)
        #region private void ExportProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        /// <summary>
        /// Ignored while the view is hidden. The scene's selected bone is taken from the item's
        /// Bones at the model's character index, so that index must lie within Bones.
        /// </summary>
        private void ExportProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsVisible) return;

            var item = m_exportProfilesItemsControl.SelectedItem as BonesExportProfileItem;
            if (item != null)
            {
                Model.MocapContext.Scene.SelectedBone = item.Bones[Model.GetCharacterIndex()];
            }
        }
        #endregion private void ExportProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e);
        #region private void CheckAllBones_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// An indeterminate check box, with IsChecked null, counts as false.
        /// </summary>
        private void CheckAllBones_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            Model.ToggleCheckAllBones(checkBox.IsChecked.GetValueOrDefault());
        }
        #endregion private void CheckAllBones_Click(object sender, RoutedEventArgs e);
        #region private void Expander_Click(object sender, RoutedEventArgs e)
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            if (m_isExpanderStateChanging) return;
            var expander = (Expander)sender;

            m_isExpanderStateChanging = true;
            m_expandersState.ToggleExpander(expander);
            m_isExpanderStateChanging = false;
        }

        #endregion private void Expander_Click(object sender, RoutedEventArgs e);
        #region private void BiomechEditorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        /// <summary>
        /// Subscribes the new editor to four events. A DataContext that is not a BiomechEditor
        /// skips the subscription but still calls RefreshForProject, which then returns at once.
        /// </summary>
        private void BiomechEditorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var editor = DataContext as BiomechEditor;
            if (editor != null)
            {
                editor.PlotDataEvent += BiomechEditor_PlotData;
                editor.ProfileLoadedEvent += BiomechEditorView_ProfileLoaded;
                editor.ExportBonesDataToClipboardEvent += BiomechEditor_ExportBonesDataToClipboard;
                editor.ExportBonesDataToFileEvent += BiomechEditor_ExportBonesDataToFile;
            }

            RefreshForProject();
        }
        #endregion private void BiomechEditorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e);
    }
}
