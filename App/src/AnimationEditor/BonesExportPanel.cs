/*
 * Provides the WPF panel where bone and depth data of a BiomechEditor are picked, exported,
 * imported and saved, plus a color-swatch menu item and a small option view. BonesExportPanel
 * reads every value through its DataContext, expected to be a BiomechEditor; import, save and
 * splitter drags write state back into that editor and persist it with StoreToRegistry, while
 * ReloadBoneData rebuilds the export maps and restores stored settings. Export, reset and some
 * host operations are passed to a ScriptRunner from ResourceLoader with a key string and an
 * argument array led by the calling object. Bone selection flows both ways between the list and
 * the scene overlays, and the panel tracks one highlighted overlay at a time.
 */
namespace AnimationEditor {
    public sealed partial class BonesExportPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        #region Filelds

        /// <summary>
        /// Main window taken at construction; it is passed as owner to the open and save dialogs.
        /// </summary>
        private System.Windows.Window _window;
        /// <summary>
        /// Overlay highlighted because of the list selection, or null; compared by reference so
        /// picking the same bone again does nothing.
        /// </summary>
        private BoneOverlay _selectedBone;
        /// <summary>
        /// Plot window, or null when none is open; PlotWindow_Closed and ReloadBoneData set it back
        /// to null, and callers check it before use.
        /// </summary>
        public BonesPlotWindow plotWindow;
        private ExpanderGroup _expanderGroup;

        #endregion
        #region Routed Commands

        /// <summary>
        /// Static, so every panel instance shares the same command identifiers for bindings.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand ExportBonesAllCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ExportDepthAllCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ExportMatCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ExportTsvCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ExportBonesCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ExportDepthCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ResetBonesCommand = new System.Windows.Input.RoutedCommand();

        #endregion
        #region Ctors

        public BonesExportPanel() {
            InitializeComponent();

            _window = System.Windows.Application.Current.MainWindow;
            _selectedBone = null;
            // Context menus sit outside the visual tree, so they get the panel's name scope to let
            // names inside them resolve against the panel.
            System.Windows.Controls.ContextMenu[] contextMenus = new System.Windows.Controls.ContextMenu[] { depthContextMenu, bonesContextMenu };
            SetNameScope(contextMenus);

            plotWindow = null;
            _expanderGroup = new ExpanderGroup();
            // The depth section is registered with 0 and both expanders with 1.
            _expanderGroup.gul(depthSection, 0);
            _expanderGroup.gul(depthExpander, 1);
            _expanderGroup.gul(bonesExpander, 1);
        }

        void SetNameScope(System.Windows.Controls.ContextMenu[] menus) {
            foreach (System.Windows.Controls.ContextMenu menu in menus) {
                // Each menu receives the panel's own NameScope object, so all menus and the panel
                // resolve names in one scope.
                System.Windows.NameScope.SetNameScope(menu, System.Windows.NameScope.GetNameScope(this));
            }
        }


        #endregion
        #region Private methods

        /// <summary>
        /// Null whenever DataContext is not a BiomechEditor; only ReloadBoneData checks for that,
        /// the other handlers assume an editor is set.
        /// </summary>
        private evveTix.Biomech.Editor.BiomechEditor DataContext_Editor {
            get { return this.DataContext as evveTix.Biomech.Editor.BiomechEditor; }
        }


        private void ImportBones_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Nullable<bool> result;
            string fileName;
            FilePicker dlg = new FilePicker();
            // Title, filter and other settings are applied, the dialog is shown, and its result
            // and file name are read before the finally block disposes it, even if showing throws.
            try {
                dlg.Title = ResourceStrings4.GetString(1718367270);
                dlg.eua(dlg.etz() + ResourceStrings4.GetString(1718369177));
                dlg.euc(ResourceStrings4.GetString(1718367240));
                result = dlg.eud(_window);
                fileName = dlg.etx();
            } finally {
                (dlg as System.IDisposable).Dispose();
            }
            // Only an explicit true loads the file; false and null both count as cancel.
            if (result == true) {
                DataContext_Editor.LoadFromXml(fileName);
                // Plot settings are pushed into an open plot window only when bqp() returns
                // nonzero.
                if (plotWindow != null && DataContext_Editor.PlotWinSettings.bqp() != 0d) { DataContext_Editor.PlotWinSettings.bra(plotWindow); }
                // The loaded file can change BonesViewHeight, so the row is resized before the new
                // state is stored.
                UpdateFullBodyView();
                SaveSettings();
            }
        }

        private void UpdateFullBodyView() {
            // GridLength from a double is a fixed pixel height, so a stored 250 gives a 250-pixel
            // bones row.
            bonesRow.Height = new System.Windows.GridLength(DataContext_Editor.BonesViewHeight);
            if (plotWindow != null) {
                plotWindow.oha();
            }
        }


        private void UpdateHighlightedBoneColor(float value) {
            AppSession.lek();
        }

        void ExportCsvSi1_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            bvh_ToSi(ExportFormat.Mat);
        }

        /// <summary>
        /// Shared by both CSV handlers: ExportCsvSi1 passes Mat and ExportCsvSi2 passes Tsv; the
        /// runner gets this panel and the format.
        /// </summary>
        void bvh_ToSi(ExportFormat volume) {
            ScriptRunner runner = ResourceLoader.gdb();
            System.IO.Stream stream = ResourceLoader.gdc();
            runner.loi(stream, "/B,-2]Y2%o", new object[] { this, volume }, null, null);
        }

        void ExportCsvSi2_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            bvh_ToSi(ExportFormat.Tsv);
        }

        void ResetBones_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ScriptRunner runner = ResourceLoader.gdb();
            System.IO.Stream stream = ResourceLoader.gdc();
            runner.loi(stream, "9$FfW]Y2%o", new object[] { this, sender, e }, null, null);
        }

        /// <summary>
        /// The four bone and depth handlers below all pass a null clip; batch is true only for the
        /// ...All variants.
        /// </summary>
        void ExportClip(evveTix.CharacterAnimation.TimelineClip clip, ExportTarget target, bool batch) {
            ScriptRunner runner = ResourceLoader.gdb();
            System.IO.Stream stream = ResourceLoader.gdc();
            runner.loi(stream, "ShR[d]Y2%o", new object[] { this, clip, target, batch }, null, null);
        }

        void ExportBones_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ExportClip(null, ExportTarget.Bones, false);
        }

        void ExportBonesAll_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ExportClip(null, ExportTarget.Bones, true);
        }

        void ExportDepth_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ExportClip(null, ExportTarget.Depth, false);
        }

        void ExportDepthAll_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            ExportClip(null, ExportTarget.Depth, true);
        }

        /// <summary>
        /// Any exception from storing is swallowed, so import, save and splitter drags continue
        /// even when storing fails.
        /// </summary>
        private void SaveSettings() {
            try {
                DataContext_Editor.StoreToRegistry();
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// If restoring throws, UpdateFullBodyView is skipped and the row keeps its current height.
        /// </summary>
        private void RestoreSettings() {
            try {
                DataContext_Editor.RestoreFromRegistry();
                UpdateFullBodyView();
            } catch (System.Exception) {
            }
        }

        private void ExportButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            ScriptRunner runner = ResourceLoader.gdb();
            System.IO.Stream stream = ResourceLoader.gdc();
            runner.loi(stream, "j3bBK]Y2%o", new object[] { this, sender, e }, null, null);
        }

        /// <summary>
        /// Unsubscribing drops the closed window's delegate back to this panel, and clearing the
        /// field makes later null checks treat the plot as gone.
        /// </summary>
        private void PlotWindow_Closed(object sender, System.EventArgs e) {
            ((System.Windows.Window)sender).Closed -= new System.EventHandler(PlotWindow_Closed);
            plotWindow = null;
        }

        /// <summary>
        /// Order matters: any plot window is closed first, visibility and the RGB checkbox follow
        /// the editor's availability flags, both export maps are rebuilt, and only then are stored
        /// settings restored, which may resize the bones row.
        /// </summary>
        public void ReloadBoneData() {
            if (DataContext_Editor == null) {
                return;
            }
            if (plotWindow != null) {
                plotWindow.Close();
                plotWindow = null;
            }
            depthSection.Visibility = DataContext_Editor.DepthDataAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            rgbCheck.IsEnabled = DataContext_Editor.RgbAvailable;
            DataContext_Editor.LoadBonesExportMap();
            DataContext_Editor.ResetDepthCameraExportMap();
            RestoreSettings();
        }

        private void BonesList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            evveTix.Biomech.Editor.BonesExportProfileItem item = bonesList.SelectedItem as evveTix.Biomech.Editor.BonesExportProfileItem;
            // An empty selection returns here and leaves the current highlight in place.
            if (item == null) {
                return;
            }
            TimelineSession session = DataContext_Editor.MocapContext;
            // overlay may be null when the scene finds none for the bone; then the old highlight
            // is still cleared and _selectedBone becomes null, while null against null returns
            // early.
            BoneOverlay overlay = session.Scene.beh(item.Bone);
            if (object.ReferenceEquals(overlay, _selectedBone)) {
                return;
            }
            if (_selectedBone != null) {
                _selectedBone.lch(false);
            }
            if (overlay != null) {
                overlay.lch(true);
            }
            _selectedBone = overlay;
            // Called only after a real change in the highlight, so the animation editor is
            // invalidated once per change.
            session.AnimationEditor.Invalidate();
        }

        private void CheckAllBones_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.CheckBox checkBox = (System.Windows.Controls.CheckBox)sender;
            // An indeterminate checkbox (IsChecked null) is treated as false.
            DataContext_Editor.ToggleCheckAllBones(checkBox.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Matches by reference and stops at the first hit; setting SelectedItem raises
        /// BonesList_SelectionChanged, which then moves the overlay highlight.
        /// </summary>
        public void SelectBoneInList(evveTix.CharacterAnimation.Bone3D bone) {
            if (bonesList == null || bonesList.Items == null || bone == null) {
                return;
            }
            // The typed foreach casts each item, so an item of another type throws
            // InvalidCastException.
            foreach (evveTix.Biomech.Editor.BonesExportProfileItem item in bonesList.Items) {
                if (!object.ReferenceEquals(item.Bone, bone)) {
                    continue;
                }
                bonesList.SelectedItem = item;
                bonesList.ScrollIntoView(item);
                break;
            }
        }

        private void Expander_StateChanged(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.Expander expander = sender as System.Windows.Controls.Expander;
            // expander is null when sender is not an Expander and is passed on unchanged.
            _expanderGroup.gum(expander);
            // Forces a layout pass so the scroller reflects the new expander size at once.
            bonesScroller.UpdateLayout();
        }

        private void SaveXml_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The suggestion is later joined with a resource string and the dialog's blh() value
            // to form the initial file name.
            string fileNameSuggestion = DataContext_Editor.SuggestFileNameForBiomechExport(null);
            string filename = null;
            System.Nullable<bool> result = false;
            // Settings are stored before the dialog opens, so they persist even when the user
            // cancels.
            SaveSettings();
            XmlSaveDialog saveDlg = new XmlSaveDialog();
            try {
                saveDlg.Title = ResourceStrings4.GetString(1718369207);
                saveDlg.ble(ResourceStrings4.GetString(1718369177));
                saveDlg.bli(ResourceStrings4.GetString(1718369236));
                saveDlg.blc(fileNameSuggestion + ResourceStrings4.GetString(1718411872) + saveDlg.blh());
                result = saveDlg.bln(_window);
                filename = saveDlg.blb();
            } finally {
                (saveDlg as System.IDisposable).Dispose();
            }
            if (result == true) {
                DataContext_Editor.SaveAsXml(filename);
            }
        }

        private void BonesSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            // The height after the drag becomes the stored value that UpdateFullBodyView reapplies
            // after an import or restore.
            DataContext_Editor.BonesViewHeight = bonesRow.ActualHeight;
            SaveSettings();
        }

        private void BoneExpandButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.Primitives.ToggleButton button = (System.Windows.Controls.Primitives.ToggleButton)sender;
            // Tag must hold a Bone3D; the name is trimmed, so " Hip " and "Hip" both arrive as
            // "Hip".
            string boneName = ((evveTix.CharacterAnimation.Bone3D)button.Tag).Name;
            DataContext_Editor.ExpandBoneButtonStateChanged(boneName.Trim());
        }

        #endregion
    }

    /// <summary>
    /// Menu item whose header is a color swatch followed by access text, both redrawn by
    /// UpdateContent.
    /// </summary>
    public sealed class ColorMenuItem : System.Windows.Controls.MenuItem {
        public static readonly System.Windows.DependencyProperty ColorProperty;
        public static readonly System.Windows.DependencyProperty TextProperty;
        private readonly System.Windows.Shapes.Rectangle _colorRectangle;
        private readonly System.Windows.Controls.AccessText _accessText;

        static ColorMenuItem() {
            // Each property's changed callback runs UpdateContent, so values from bindings and
            // styles also refresh the header.
            ColorProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(1718395527), typeof(System.Windows.Media.Color), typeof(ColorMenuItem), new System.Windows.PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateContent()));
            TextProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(1718368215), typeof(string), typeof(ColorMenuItem), new System.Windows.PropertyMetadata((d, e) => ((ColorMenuItem)d).UpdateContent()));
        }

        public ColorMenuItem() {
            // Fixed 40-pixel width; no height is set, so the swatch stretches to the header row
            // height.
            _colorRectangle = new System.Windows.Shapes.Rectangle { Width = 40, Margin = new System.Windows.Thickness(4, 1, 6, 1) };
            _accessText = new System.Windows.Controls.AccessText();
            Header = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Children = { _colorRectangle, _accessText } };
            Loaded += ColorMenuItem_Loaded;
        }

        public System.Windows.Media.Color Color {
            get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
            set {
                // The changed callback already runs UpdateContent when the value differs; this
                // call also runs it when the same value is set again.
                SetValue(ColorProperty, value);
                UpdateContent();
            }
        }

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set {
                SetValue(TextProperty, value);
                UpdateContent();
            }
        }

        private void UpdateContent() {
            // A new brush is created on every call rather than recoloring the old one.
            _colorRectangle.Fill = new System.Windows.Media.SolidColorBrush(Color);
            _accessText.Text = Text;
        }

        /// <summary>
        /// Bindings, styles and direct SetValue calls bypass the CLR setters and reach
        /// UpdateContent through the properties' changed callback; the swatch and text are also
        /// resynced on load.
        /// </summary>
        private void ColorMenuItem_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            UpdateContent();
        }
    }

    internal sealed partial class OptionChoiceView : ViewBase, System.Windows.Markup.IComponentConnector, IPanelHost {
        private readonly int _option;

        /// <summary>
        /// Chains to the parameterless constructor first, so the generated components, including
        /// titleText, exist before the title is set.
        /// </summary>
        internal OptionChoiceView(string title, int option) : this() {
            _option = option;
            titleText.Text = title;
        }

        /// <summary>
        /// Returns the default LoadPriority value.
        /// </summary>
        LoadPriority IPanelHost.__n6f5c5f681d3b9104c90f48a7() {
            return default(LoadPriority);
        }

        string IPanelHost.__n6e334a393156c3414ac7c97c() {
            return ResourceStrings4.GetString(1718384132);
        }

        void IPanelHost.__nf98e85e3d037c88c2b421ae4() {
            ScriptRunner runner = ResourceLoader.gdb();
            System.IO.Stream stream = ResourceLoader.gdc();
            // Passed to the ScriptRunner with this view as the only argument.
            runner.loi(stream, "7hWDF]Y2%o", new object[] { this }, null, null);
        }

        IPanelHost IPanelHost.__n58964fe3b649bde9776e00b0() {
            ScriptRunner runner = ResourceLoader.gdb();
            System.IO.Stream stream = ResourceLoader.gdc();
            // Runs the ScriptRunner with this view and casts its result to IPanelHost.
            return (IPanelHost)runner.loi(stream, "b6Y\\k]Y2%o", new object[] { this }, null, null);
        }

        bool IPanelHost.__n7c13b20688c709481aa638b7() {
            return true;
        }

        void IPanelHost.__na7b25c87fdc481e50f4a4c09(System.EventHandler handler) {
        }

        void IPanelHost.__nf58ba1c40b052c7fcbbfeddd(System.EventHandler handler) {
        }
    }
}
