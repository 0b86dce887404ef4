/*
 * Hosts the bones export panel, whose handlers work on the BiomechEditor found in DataContext.
 * Settings move through file dialogs to XML and back, and are mirrored to the registry with every
 * registry exception swallowed. Reload closes any preview window, sets feature availability from
 * the editor, reloads export maps and then restores the saved settings. Selecting a row in the
 * bones list moves the scene highlight to the matching bone node. Export, reset-view and
 * clip-replace commands pass the panel and their arguments to ResourceBinder.Invoke.
 */
namespace App.Hints
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using evveTix.Biomech.Editor;
    using evveTix.CharacterAnimation;

    /// <summary>
    /// Interaction logic for BonesExportPanel.xaml
    /// </summary>
    public sealed partial class BonesExportPanel : UserControl
    {
        /// <summary>
        /// Taken from the application at construction and used as the owner of the save and load
        /// dialogs.
        /// </summary>
        private Window mainWindow;

        /// <summary>
        /// Null while no preview window is open; PreviewWindowClosed and Reload set it back to
        /// null, and loading settings applies plot settings only when it is set.
        /// </summary>
        public BonesPreviewWindow bonesPreviewWindow;

        /// <summary>
        /// Scene node highlighted by this panel; BonesListSelectionChanged clears it before
        /// highlighting another, so at most one node is highlighted through this field.
        /// </summary>
        private BoneNode highlightedBone;

        private ExpanderLayout expanderLayout;

        /// <summary>
        /// Static command objects, so every instance of the panel and its XAML bindings share the
        /// same command identity.
        /// </summary>
        public static readonly RoutedCommand SaveBonesCommand = new RoutedCommand();
        public static readonly RoutedCommand LoadBonesCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportSelectionCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportMatCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportTsvCommand = new RoutedCommand();
        public static readonly RoutedCommand RunScriptCommand = new RoutedCommand();
        public static readonly RoutedCommand ResetViewCommand = new RoutedCommand();

        public BonesExportPanel()
        {
            this.InitializeComponent();
            this.mainWindow = Application.Current.MainWindow;
            
            this.highlightedBone = null;            //  No bone highlighted yet
            // Context menus sit outside the panel's visual tree, so named elements of the panel
            // can be found from the menus only when they share its name scope.
            this.SyncContextMenus(new ContextMenu[] { this.bonesListMenu, this.exportMenu });

            this.bonesPreviewWindow = null;
            // Registers the three expanders with group values 0, 1 and 1, and ExpanderToggled
            // passes each toggle to this layout.
            this.expanderLayout = new ExpanderLayout();
            this.expanderLayout.Add(this.bonesListExpander, 0);
            this.expanderLayout.Add(this.exportOptionsExpander, 1);
            this.expanderLayout.Add(this.bonesExpander, 1);
        }

        private evveTix.Biomech.Editor.BiomechEditor GetEditor()
        {
            // The "as" cast yields null when DataContext is not a BiomechEditor.
            return this.DataContext as evveTix.Biomech.Editor.BiomechEditor;
        }

        /// <summary>
        /// Shares this panel's name scope with the given context menus.
        /// </summary>
        /// <param name="contextMenus">Context menus to syncronize.</param>
        private void SyncContextMenus(ContextMenu[] contextMenus)
        {
            foreach (var variable in contextMenus)
            {
                NameScope.SetNameScope(
                    variable,
                    NameScope.GetNameScope(this));
            }
        }

        private void SaveSettingsClick(object sender, RoutedEventArgs e)
        {
            var suggestedName = this.GetEditor().SuggestFileNameForBiomechExport(null);
            string path = null;
            bool? kk = false;

            // Settings go to the registry before the dialog opens, so they are stored even if the
            // user cancels.
            this.StoreSettings();

            using (var owl = new SaveSettingsDialog())
            {
                owl.Title = LookupStrings.Get(-912015186);
                owl.SetFilter(LookupStrings.Get(-912015232));
                owl.SetDefaultExt(LookupStrings.Get(-912015155));
                // Suggested name, a looked-up separator and the dialog's default extension make up
                // the initial file name.
                owl.SetFileName(suggestedName + LookupStrings.Get(-912057991) + owl.GetDefaultExt());
                kk = owl.ShowDialog(this.mainWindow);
                // The path is read before the using block disposes the dialog.
                path = owl.GetFileName();
            }

            // ShowDialog returns a nullable bool, and both false and null are treated as cancel,
            // so nothing is saved.
            if (kk.GetValueOrDefault(false))
            {
                this.GetEditor().SaveAsXml(path);
            }
        }

        private void LoadSettingsClick(object sender, RoutedEventArgs e)
        {
            bool? kk;
            string path;

            using (var owl = new LoadSettingsDialog())
            {
                owl.Title = LookupStrings.Get(-912011457);
                // The looked-up filter is appended to the dialog's existing filter rather than
                // replacing it.
                owl.SetFilter(owl.GetFilter() + LookupStrings.Get(-912015232));
                owl.SetDefaultExt(LookupStrings.Get(-912011503));
                kk = owl.ShowDialog(this.mainWindow);
                path = owl.GetFileName();
            }

            if (kk.GetValueOrDefault(false))
            {
                this.GetEditor().LoadFromXml(path);

                // Plot settings reach the preview only if one is open and the loaded scale is
                // non-zero; with a scale of 0 the window keeps its current view.
                if (this.bonesPreviewWindow != null && this.GetEditor().PlotWinSettings.GetScale() != 0)
                {
                    this.GetEditor().PlotWinSettings.ApplyTo(this.bonesPreviewWindow);
                }

                // The loaded height is applied to the grid row, then the loaded settings are
                // written to the registry so a later restore returns them.
                this.ApplyBonesViewHeight();
                this.StoreSettings();
            }
        }

        private void ApplyBonesViewHeight()
        {
            // The editor's height becomes a fixed-pixel grid row height, and an open preview is
            // refreshed to match.
            this.bonesRow.Height = new GridLength(this.GetEditor().BonesViewHeight);

            if (this.bonesPreviewWindow != null)
            {
                this.bonesPreviewWindow.Refresh();
            }
        }

        private void ReplaceAtStartExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The four replace handlers differ only in clip edge (Start or End) and the
            // suggest-as-source flag, and all pass a null clip.
            this.ReplaceClip(null, Timeline.ClipEdge.Start, false);
        }

        private void ReplaceAtStartAsSourceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ReplaceClip(null, Timeline.ClipEdge.Start, true);
        }

        private void ReplaceAtEndAsSourceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ReplaceClip(null, Timeline.ClipEdge.End, true);
        }

        private void CheckExpiration(float time)
        {
            ExpirationCheck.Run();
        }

        private void ExportMatExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunExport(Export.ExportFormat.Mat);
        }

        /// <summary>
        /// MAT and TSV exports share this path, which passes the panel and the chosen format to the
        /// binder together with the loader's stream.
        /// </summary>
        private void RunExport(Export.ExportFormat format)
        {
            ResourceBinder binder = ResourceLoader.GetBinder();
            Stream stream = ResourceLoader.GetStream();
            binder.Invoke(stream, "1+G.?2)R<O", new object[] { this, format }, null, null);
        }

        private void ExportTsvExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunExport(Export.ExportFormat.Tsv);
        }

        private void ResetViewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ResourceBinder binder = ResourceLoader.GetBinder();
            Stream stream = ResourceLoader.GetStream();
            binder.Invoke(stream, "f.Aj=2)R<O", new object[] { this, sender, e }, null, null);
        }

        private void ReplaceAtEndExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ReplaceClip(null, Timeline.ClipEdge.End, false);
        }

        /// <summary>
        /// The panel, clip, edge and flag are handed to the binder in this order.
        /// </summary>
        private void ReplaceClip(TimelineClip timelineClip, Timeline.ClipEdge timescaleMode, bool suggestAsSource)
        {
            ResourceBinder binder = ResourceLoader.GetBinder();
            Stream stream = ResourceLoader.GetStream();
            binder.Invoke(stream, "h]F^72)R<O", new object[] { this, timelineClip, timescaleMode, suggestAsSource }, null, null);
        }

        private void StoreSettings()
        {
            // Any exception is swallowed here, including a NullReferenceException when there is no
            // editor, so callers such as the splitter handler never fail on a store.
            try
            {
                this.GetEditor().StoreToRegistry();
            }
            catch (Exception)
            {
                // Ignore all registry exceptions during Store.
            }
        }

        private void RestoreSettings()
        {
            try
            {
                // If the restore throws, the height step is skipped and the row keeps its current
                // height.
                this.GetEditor().RestoreFromRegistry();

                this.ApplyBonesViewHeight();
            }
            catch (Exception)
            {
                // Ignore all registry exceptions during Restore.
            }
        }

        /// <summary>
        /// Opens bones exchange folder.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void OpenExchangeFolderClick(object sender, RoutedEventArgs e)
        {
            // Resolve full path.
            var path =
                Path.Combine(
                    Environment.CurrentDirectory,
                    evveTix.Biomech.Editor.BiomechExchange.DefaultDirName);

            // Create full path and its parent folder if they don't exist yet.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Sanity check for the path and that it is a directory.
            if (!Directory.Exists(path))
            {
                return;
            }

            // Open Explorer to selected path.
            Process.Start("explorer.exe", path);
        }

        /// <summary>
        /// Unsubscribing lets the closed window drop its reference to this panel, and clearing the
        /// field makes later code treat the preview as absent.
        /// </summary>
        private void PreviewWindowClosed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= this.PreviewWindowClosed;
            this.bonesPreviewWindow = null;
        }

        public void Reload()
        {
            //  Context verification
            if (this.GetEditor() == null)
            {
                return;
            }

            //  Object verification
            if (this.bonesPreviewWindow != null)
            {
                // Any open preview is closed before the editor state is reloaded.
                this.bonesPreviewWindow.Close();
                this.bonesPreviewWindow = null;
            }

            //  Set visibility
            this.bonesListExpander.Visibility = this.GetEditor().DepthDataAvailable ? Visibility.Visible : Visibility.Collapsed;

            //  Set Disabled Features
            this.bonesEnabledCheck.IsEnabled = this.GetEditor().RgbAvailable;

            //  Perform work
            this.GetEditor().LoadBonesExportMap();            //  Load bones export mapping.
            this.GetEditor().ResetDepthCameraExportMap();     //  Reset depth camera export mapping.

            //  Maintain app state
            this.RestoreSettings();     //  Restore bones view height.
        }

        private void ExpandBoneToggleClick(object sender, RoutedEventArgs e)
        {
            var togg = (ToggleButton)sender;
            var bone = (Bone3D)togg.Tag;
            // The trimmed bone name, not the bone object, is passed to the editor.
            var bname = bone.Name.Trim();
            this.GetEditor().ExpandBoneButtonStateChanged(bname);
        }

        private void SelectAllBonesClick(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;
            // An indeterminate checkbox (IsChecked null) counts as unchecked.
            this.GetEditor().ToggleCheckAllBones(checkbox.IsChecked.GetValueOrDefault(false));
        }

        /// <summary>
        /// Selects bone from mapping by given bone. Updates 3D bone
        /// selection accordingly. Does nothing when args null.
        /// </summary>
        /// <param name="bone">Bone to bind to selection.</param>
        public void SelectBoneItem(Bone3D bone)
        {
            // Returns silently if the list, its items or the bone is missing.
            if(this.bonesList == null ||
               this.bonesList.Items == null ||
               bone == null)
            {
                return;
            }

            foreach (BonesExportProfileItem item in this.bonesList.Items)
            {
                // Casting to object forces a reference comparison, so the row must hold this exact
                // bone instance; the first match is selected and scrolled into view.
                if ((object)item.Bone != (object)bone)
                {
                    continue;
                }

                this.bonesList.SelectedItem = item;
                this.bonesList.ScrollIntoView(item);
                break;
            }
        }

        private void ExpanderToggled(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            // The scroll viewer is laid out again right away, so it reflects the new expander
            // state at once.
            this.expanderLayout.Toggle(expander);
            this.bonesScrollViewer.UpdateLayout();
        }

        private void SplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The row's actual height after the drag becomes the editor's bones view height and is
            // persisted at once.
            this.GetEditor().BonesViewHeight = this.bonesRow.ActualHeight;
            this.StoreSettings();
        }

        private void BonesListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var bep = this.bonesList.SelectedItem as BonesExportProfileItem;

            var listItem = bep == null ? null : bep;
            if (listItem == null)
            {
                return;
            }

            var bvr = this.GetEditor().MocapContext;
            var item = bvr.Scene.FindBoneNode(listItem.Bone);
            // Selecting the already highlighted node needs no redraw, so the method returns early.
            if ((object)item == (object)this.highlightedBone)
            {
                return;
            }

            if (this.highlightedBone != null)
            {
                this.highlightedBone.SetHighlighted(false);
            }

            // FindBoneNode may return null; then the old highlight is still cleared and
            // highlightedBone becomes null, so nothing stays highlighted.
            if (item != null)
            {
                item.SetHighlighted(true);
            }

            this.highlightedBone = item;
            // The animation editor is invalidated so it redraws with the new highlight.
            bvr.AnimationEditor.Invalidate();
        }
    }
}
