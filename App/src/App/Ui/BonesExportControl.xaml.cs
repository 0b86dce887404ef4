/*
 * A WPF control that configures bone exports for an editor taken from its DataContext and starts
 * those exports. Most handlers fetch that editor through GetEditor on every call, so the
 * DataContext must be set before any button, command or selection fires. Settings move between the
 * editor and its StoreToRegistry/RestoreFromRegistry pair. They are stored before a config save,
 * after a config load and after a splitter drag, and restored at the end of RefreshExportState.
 * Export commands forward the control and the chosen options to an invoker obtained from
 * ResourceAccess. A converter at the end maps booleans to two configurable objects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;


using evveTix.CharacterAnimation;

namespace App.Ui {
    public partial class BonesExportControl : UserControl {

        #region Custom commands

        /// <summary>
        /// Being static, each command instance is shared by every instance of the control; none has
        /// a name or input gestures.
        /// </summary>
        public static readonly RoutedCommand ShowPreviewCommand
            = new RoutedCommand();

        public static readonly RoutedCommand HidePreviewCommand
            = new RoutedCommand();

        public static readonly RoutedCommand ExportCurvesCommand
            = new RoutedCommand();

        public static readonly RoutedCommand ExportSkeletonCommand
            = new RoutedCommand();

        public static readonly RoutedCommand ExportMatteCommand
            = new RoutedCommand();

        public static readonly RoutedCommand ResetViewCommand
            = new RoutedCommand();

        public static readonly RoutedCommand SaveProfileCommand
            = new RoutedCommand();

        #endregion

        public BonesExportControl() {
            InitializeComponent();

            // May be null if the application has no main window; it is passed as the owner to the
            // file dialogs.
            this.mainWindow = Application.Current.MainWindow as Window;

            this.highlightedBone = null;

            // Context menus sit outside the control's visual tree, so ElementName bindings inside
            // them can only resolve the control's named elements once they share its name scope.
            this.EnableContextMenuBinding(new ContextMenu[] {
                this.depthMenu, this.exportMenu,
            });

            this.previewWindow = null;
            // leftExpander is alone in group 0, while the export options and settings expanders
            // share group 1; Expander_StateChanged reports every expand or collapse to this group.
            this.expanderGroup = new ExpanderGroup();
            this.expanderGroup.Add(leftExpander, 0);

            this.expanderGroup.Add(exportOptionsExpander, 1);

            this.expanderGroup.Add(settingsExpander, 1);
        }

        /// <summary>
        /// Returns null when the DataContext is not a BiomechEditor; only RefreshExportState checks
        /// for that, and the other callers dereference the result directly.
        /// </summary>
        private evveTix.Biomech.Editor.BiomechEditor GetEditor() {
            return this.DataContext as evveTix.Biomech.Editor.BiomechEditor;
        }

        /// <summary>
        /// Enables binding for context menu items
        /// </summary>
        private void EnableContextMenuBinding(ContextMenu[] menus) {
            foreach (var menu in menus) {
                NameScope.SetNameScope(menu, NameScope.GetNameScope(this));
            }
        }

        #region File operations

        /// <summary>
        /// Handles click on "Save Config" button
        /// </summary>
        private void SaveConfigButton_Click(object sender, RoutedEventArgs e) {
            String suggestedName = this.GetEditor().SuggestFileNameForBiomechExport(null);

            String fileName = null;

            bool? result = false;

            // Settings are stored before the dialog opens, so they are written even if the user
            // then cancels.
            this.StoreSettings();

            using (ExportDialog dialog = new ExportDialog()) {
                dialog.Title = LookupStrings.Get(-1053687317);
                dialog.Filter = LookupStrings.Get(-1053687355);
                dialog.DefaultExt = LookupStrings.Get(-1053687416);
                // The proposed file name is the suggested base name, then a looked-up string, then
                // the default extension.
                dialog.FileName = suggestedName + LookupStrings.Get(-1053632452) + dialog.DefaultExt;

                result = dialog.ShowDialog(this.mainWindow);
                fileName = dialog.FileName;
            }

            // ShowDialog yields a nullable bool; only an explicit true saves, and null or false do
            // nothing.
            if (result.GetValueOrDefault() == true) {
                this.GetEditor().SaveAsXml(fileName);
            }
        }

        /// <summary>
        /// Handles click on "Load Config" button
        /// </summary>
        private void LoadConfigButton_Click(object sender, RoutedEventArgs e) {
            String fileName = null;

            bool? result = false;
            using (var dialog = new FileDialog()) {
                dialog.Title = LookupStrings.Get(-1053684102);
                // The looked-up filter is appended to whatever the dialog's Filter already holds
                // rather than replacing it.
                dialog.Filter = dialog.Filter + LookupStrings.Get(-1053687355);
                dialog.DefaultExt = LookupStrings.Get(-1053684140);

                result = dialog.ShowDialog(this.mainWindow);
                fileName = dialog.FileName;
            }

            // After a load, the preview window gets the plot settings only when their scale is
            // nonzero; a zero scale leaves the window as it is. The row height is then applied and
            // the loaded values are stored.
            if (result.GetValueOrDefault() == true) {
                this.GetEditor().LoadFromXml(fileName);

                //Update plotter window if it exists

                if (this.previewWindow != null
                && this.GetEditor().PlotWinSettings.GetScale() != 0) {
                    this.GetEditor().PlotWinSettings.ApplyTo(this.previewWindow);
                }
                this.ApplyBonesViewHeight();

                this.StoreSettings();
            }
        }

        #endregion

        #region Custom commands

        /// <summary>
        /// GridLength(double) sets a pixel height; a negative or non-finite BonesViewHeight makes
        /// it throw, and inside RestoreSettings that exception is swallowed. An open preview is
        /// replotted after the resize.
        /// </summary>
        private void ApplyBonesViewHeight() {
            this.viewportRow.Height = new GridLength(this.GetEditor().BonesViewHeight);
            if (this.previewWindow != null) {
                this.previewWindow.RefreshPlot();
            }
        }

        /// <summary>
        /// Raw exports pass ClipKind.Off; the All variants pass true as the last argument, the
        /// others pass false.
        /// </summary>
        private void ExportRawAllExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.Export(null, ClipKind.Off, true);
        }

        private void ExportRawExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.Export(null, ClipKind.Off, false);
        }

        /// <summary>
        /// The TSV and MAT commands differ only in the ExportAction handed to the invoker along
        /// with this control and the method stream.
        /// </summary>
        private void ExportTo(ExportAction action) {
            Invoker invoker = ResourceAccess.GetInvoker();
            System.IO.Stream stream = ResourceAccess.GetMethodStream();
            invoker.Invoke(stream, "pp`mg9heDZ", new object[] { this, action }, null, null);
        }

        private void ExportTsvExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.ExportTo(ExportAction.Tsv);
        }

        private void ExportMatExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.ExportTo(ExportAction.Mat);
        }

        /// <summary>
        /// Unlike ExportTo, this forwards the raw command sender and arguments instead of a preset
        /// action.
        /// </summary>
        private void ExportCustomExecuted(object sender, ExecutedRoutedEventArgs e) {
            Invoker invoker = ResourceAccess.GetInvoker();
            System.IO.Stream stream = ResourceAccess.GetMethodStream();
            invoker.Invoke(stream, "!3\\se9heDZ", new object[] { this, sender, e }, null, null);
        }

        private void ExportSmoothedExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.Export(null, ClipKind.Smooth, false);
        }

        private void ExportSmoothedAllExecuted(object sender, ExecutedRoutedEventArgs e) {
            this.Export(null, ClipKind.Smooth, true);
        }

        /// <summary>
        /// Shared by the raw and smoothed handlers. Every shown caller passes a null clip; kind
        /// picks Off or Smooth, and all comes from the All handlers.
        /// </summary>
        private void Export(TimelineClip clip, ClipKind kind, bool all) {
            Invoker invoker = ResourceAccess.GetInvoker();
            System.IO.Stream stream = ResourceAccess.GetMethodStream();
            invoker.Invoke(stream, "Qa]OZ9heDZ", new object[] { this, clip, kind, all }, null, null);
        }

        /// <summary>
        /// Any exception from the registry write is swallowed, including the NullReferenceException
        /// raised when there is no editor, so the calling UI action always continues.
        /// </summary>
        private void StoreSettings() {
            try {
                this.GetEditor().StoreToRegistry();
            } catch (Exception) { }
        }

        /// <summary>
        /// Restoring and applying the height share one try block, so if the restore throws, the row
        /// height is left unchanged.
        /// </summary>
        private void RestoreSettings() {
            try {
                this.GetEditor().RestoreFromRegistry();
                this.ApplyBonesViewHeight();
            } catch (Exception) { }
        }

        #endregion

        #region Private members

        private void PlotButton_Click(object sender, RoutedEventArgs e) {
            Invoker invoker = ResourceAccess.GetInvoker();
            System.IO.Stream stream = ResourceAccess.GetMethodStream();
            invoker.Invoke(stream, ";4L3N9heDZ", new object[] { this, sender, e }, null, null);
        }

        /// <summary>
        /// The handler detaches itself before the field is cleared, so the closed window no longer
        /// holds a reference to this control through the event.
        /// </summary>
        private void PreviewWindow_Closed(object sender, EventArgs e) {
            ((Window)sender).Closed -= this.PreviewWindow_Closed;

            this.previewWindow = null;
        }

        #endregion

        /// <summary>
        /// Does nothing without an editor. Otherwise any open preview is closed and dropped before
        /// the availability flags and maps are refreshed.
        /// </summary>
        public void RefreshExportState() {
            if (this.GetEditor() == null) {
                return;
            }

            //Close the bone plot form if it was open
            if (this.previewWindow != null) {
                this.previewWindow.Close();
                this.previewWindow = null;
            }

            // The depth expander is collapsed when there is no depth data, and the RGB box is
            // disabled when there is no RGB.
            this.leftExpander.Visibility = this.GetEditor().DepthDataAvailable
                ? Visibility.Visible : Visibility.Collapsed;
            this.rgbAvailableBox.IsEnabled = this.GetEditor().RgbAvailable;

            // Both maps are reset before RestoreSettings runs, so the stored values are applied
            // after the reset and are not overwritten by it.
            this.GetEditor().LoadBonesExportMap();
            this.GetEditor().ResetDepthCameraExportMap();

            this.RestoreSettings();
        }

        #region Bone selection

        /// <summary>
        /// A null selection or a non-profile item is ignored and keeps the current highlight.
        /// Selecting a new bone unhighlights the old one, highlights the new one and redraws. If
        /// FindBone returns null, the old highlight is removed and the field becomes null.
        /// Reselecting the same bone skips the redraw.
        /// </summary>
        private void BonesList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            evveTix.Biomech.Editor.BonesExportProfileItem item =
                    this.bonesList.SelectedItem as evveTix.Biomech.Editor.BonesExportProfileItem;

            if (item != null) {
                AnimationDocument document = this.GetEditor().MocapContext;
                BoneHighlight bone = document.Scene.FindBone(item.Bone);

                if (bone != this.highlightedBone) {
                    if (this.highlightedBone != null) {
                        this.highlightedBone.SetHighlighted(false);
                    }
                    if (bone != null) {
                        bone.SetHighlighted(true);
                    }
                    this.highlightedBone = bone;

                    document.AnimationEditor.Invalidate();
                }
            }
        }

        /// <summary>
        /// Items are matched by reference on Bone. The first match is selected and scrolled into
        /// view; with no match, the selection stays as it was.
        /// </summary>
        public void SelectProfileForBone(evveTix.CharacterAnimation.Bone3D bone) {
            if (this.bonesList == null
            || this.bonesList.Items == null
            || bone == null) {
                return;
            }

            foreach (evveTix.Biomech.Editor.BonesExportProfileItem item
                in this.bonesList.Items) {
                if (item.Bone != bone) {
                    continue;
                }

                this.bonesList.SelectedItem = item;
                this.bonesList.ScrollIntoView(item);
                break;
            }
        }

        private void CheckAllBones_Click(object sender, RoutedEventArgs e) {
            CheckBox checkBox = (CheckBox)sender;
            // An indeterminate (null) IsChecked counts as unchecked.
            this.GetEditor().ToggleCheckAllBones(checkBox.IsChecked ?? false);
        }

        private void BoneExpandButton_Click(object sender, RoutedEventArgs e) {
            ToggleButton button = (ToggleButton)sender;
            // The button's Tag must hold a Bone3D; its name is trimmed of surrounding whitespace
            // before it is passed on.
            string boneName = ((Bone3D)button.Tag).Name;
            this.GetEditor().ExpandBoneButtonStateChanged(boneName.Trim());
        }

        private void Expander_StateChanged(object sender, RoutedEventArgs e) {
            Expander expander = sender as Expander;

            this.expanderGroup.Update(expander);

            // UpdateLayout forces a layout pass right away, so the scroller measures the
            // expander's new size now rather than on a later pass.
            this.contentScroller.UpdateLayout();
        }

        #endregion

        #region Grid splitter event

        private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e) {
            // This is the reverse of ApplyBonesViewHeight: the height the user dragged to goes
            // back into the editor and is stored.
            this.GetEditor().BonesViewHeight = this.viewportRow.ActualHeight;

            this.StoreSettings();
        }

        #endregion

        private Window mainWindow;
        /// <summary>
        /// The one bone this control has marked as highlighted, kept so that it can be
        /// unhighlighted when the selection moves.
        /// </summary>
        private BoneHighlight highlightedBone;
        /// <summary>
        /// Null while no preview is open; the field is public, so code outside this class can
        /// assign it.
        /// </summary>
        public PlotWindow previewWindow;
        private ExpanderGroup expanderGroup;
    }

    /// <summary>
    /// Converts a boolean into one of two configurable values
    /// </summary>
    [ValueConversion(typeof(bool), typeof(object))]
    public sealed class BoolObjectConverter : IValueConverter {
        #region Auxiliary members

        /// <summary>
        /// Both values default to null until set, typically in XAML.
        /// </summary>
        private object trueValue;
        public object TrueValue {
            get { return this.trueValue; }
            set { this.trueValue = value; }
        }

        private object falseValue;
        public object FalseValue {
            get { return this.falseValue; }
            set { this.falseValue = value; }
        }

        #endregion

        #region IValueConverter methods

        /// <summary>
        /// A null input gives null, and a non-bool input throws InvalidCastException. With
        /// TrueValue Visible and FalseValue Collapsed, true gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) {
                return null;
            }

            return (bool)value
                ? this.TrueValue
                : this.FalseValue;
        }

        /// <summary>
        /// The value is compared with object.Equals, and TrueValue is checked first, so if both
        /// configured values are equal the result is true. Any other value gives null; with the
        /// values above, Hidden maps to null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return object.Equals(value, this.TrueValue)
                ? true as bool?
                : object.Equals(value, this.FalseValue)
                    ? false as bool?
                    : null;
        }

        #endregion
    }
}
