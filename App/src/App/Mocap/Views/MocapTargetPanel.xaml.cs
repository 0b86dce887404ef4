/*
 * Connects a project view model's target character to this panel's bone mapping control, scene
 * selection, file dialogs, options menu and recent-files history. The constructor hooks the
 * mapping control's property changes, while model and scene notifications are subscribed on Loaded
 * and dropped on Unloaded, with UpdateTargetControls re-syncing the widgets. Load paths go through
 * the model and then call UpdateMruList, which records the current descriptor with the serialized
 * motion profile so a recent entry can later restore both. Exporting builds a save dialog, lets
 * the model run the export through file-name and settings callbacks, then offers follow-up
 * actions. ActivateOwnerTab gates each file-driven load.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using ixmeDex.MruList;
using zensaNix;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace App.Mocap.Views
{
    /// <summary>
    /// Interaction logic for TargetCharacterPanel.xaml
    /// </summary>
    public sealed partial class MocapTargetPanel : UserControl
    {
        /// <summary>
        /// Backing field for MenuItemStyle; FillOptionsMenu applies it to the two header items that
        /// carry no command.
        /// </summary>
        private Style menuItemStyle;
        /// <summary>
        /// Recent target characters, each entry a file path plus optional motion profile text;
        /// UpdateMruList adds entries, failed or missing loads remove them, and FillOptionsMenu
        /// renders them.
        /// </summary>
        private readonly MruHistory<TargetCharacterMruListEntry> targetCharacterMru = new MruHistory<TargetCharacterMruListEntry>("TargetCharacter3D_MruList", 10);

        public MocapTargetPanel()
        {
            InitializeComponent();
            // Hooked here rather than on Loaded because these handlers only need the boneMapping
            // control, which exists once InitializeComponent has run.
            HookBoneMappingEvents();

            // Model subscriptions wait for Loaded, where DataContext is read, and are paired with
            // Unloaded so repeated load/unload cycles don't stack handlers.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        #region Event Handlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // In the designer there is no ProjectViewModel, so Model() would not yield a usable
            // object.
            if (!this.IsInDesignMode())
            {
                this.Model().PropertyChanged += OnModelPropertyChanged;
                this.Model().Scene.PropertyChanged += OnScenePropertyChanged;
                // Changes raised before the panel was loaded were not observed, so the controls
                // are brought in line with the current scene once here.
                this.UpdateTargetControls();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!this.IsInDesignMode())
            {
                this.Model().PropertyChanged -= OnModelPropertyChanged;
                this.Model().Scene.PropertyChanged -= OnScenePropertyChanged;
            }
        }

        private void HookBoneMappingEvents()
        {
            ControlHelper.AddPropertyValueChangedHandler(this.boneMapping, BoneMappingControl.SelectedSourceBoneNameProperty, OnSelectedSourceBoneChanged);
            ControlHelper.AddPropertyValueChangedHandler(this.boneMapping, BoneMappingControl.HighlightedTargetBoneNameProperty, OnHighlightedTargetBoneChanged);
            // A target bone pick is forwarded only while the mapping control allows target
            // changes, and only when the owning window is a HostWindow; otherwise nothing happens.
            ControlHelper.AddPropertyValueChangedHandler(this.boneMapping, BoneMappingControl.SelectedTargetBoneNameProperty, (sender, e) =>
                {
                    if (this.boneMapping.CanChangeTargetBone)
                        (System.Windows.Window.GetWindow(this) as HostWindow)?.OnTargetBoneChanged();
                });
        }

        public Style MenuItemStyle
        {
            get { return this.menuItemStyle; }
            set { menuItemStyle = value; }
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// Casts DataContext directly, so a DataContext of another type throws and a null
        /// DataContext yields null.
        /// </summary>
        private ProjectViewModel Model()
        {
            return (ProjectViewModel)this.DataContext;
        }

        private Window OwnerWindow()
        {
            return System.Windows.Window.GetWindow(this);
        }

        /// <summary>
        /// Applies the mapping only when a project exists, then refreshes the recent entry so its
        /// stored profile text reflects the new mapping.
        /// </summary>
        private void OnBoneMappingChanged(object sender, EventArgs e)
        {
            if (this.Model().Project != null)
            {
                this.Model().ApplyBoneMapping();
                this.UpdateMruList();
            }
        }

        /// <summary>
        /// Mirrors the mapping control's source-bone pick into the scene selection on the source
        /// character.
        /// </summary>
        private void OnSelectedSourceBoneChanged(object sender, EventArgs e)
        {
            string boneName = boneMapping.SelectedSourceBoneName;
            Character3D sc = Model().Scene.Character3D;
            SelectBone(sc, boneName);
        }

        /// <summary>
        /// A null name or a missing target character leaves the bone null, so HighlightBone is
        /// called with null, which the scene receives as no highlighted bone.
        /// </summary>
        private void OnHighlightedTargetBoneChanged(object sender, EventArgs e)
        {
            ImportedBone o = null;
            string bn = boneMapping.HighlightedTargetBoneName;
            if (bn != null)
            {
                if (Model().Scene.TargetCharacter3D != null)
                {
                    o = Model().Scene.TargetCharacter3D[bn];
                }
            }

            Model().Scene.HighlightBone(o, false);
        }

        /// <summary>
        /// Does nothing while the panel is hidden or there is no character; a null name clears the
        /// scene selection, otherwise the bone is looked up by name through the character indexer.
        /// </summary>
        private void SelectBone(Character3D ch, string bn)
        {
            if (!this.IsVisible)
                return;

            if (ch != null)
            {
                if (bn != null)
                {
                    Bone3D bone = ch[bn];
                    Model().Scene.SelectedBone = bone;
                }
                else
                {
                    Model().Scene.SelectedBone = null;
                }
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Descriptor and view-mode changes only affect check states; IsInited refreshes the
            // recent entry for the now-initialized model.
            switch (e.PropertyName)
            {
                case "TargetCharacterDescriptor":
                case "SideBySideEnabled":
                    this.UpdateCheckStates();
                    break;
                case "IsInited":
                    this.UpdateMruList();
                    break;
            }
        }

        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedBone":
                    Bone3D bn = this.Model().Scene.SelectedBone;
                    // Only bones of the source character are copied into the mapping control, so
                    // selecting a bone on another character leaves the source name unchanged.
                    if (bn != null && bn.Character == Model().Scene.Character3D)
                    {
                        this.boneMapping.SelectedSourceBoneName = bn.Name;
                    }

                    break;
                case "TargetCharacter3D":
                    UpdateTargetControls();
                    break;
                default:
                    // Compares against a property name fetched from the string table; when it
                    // matches and an imported bone is selected, that bone's name becomes the
                    // mapping control's target pick, provided target changes are allowed.
                    if (e.PropertyName == StringTable.Get(-1943338820) && Model().Scene.SelectedImportedBone != null && boneMapping.CanChangeTargetBone)
                    {
                        boneMapping.SelectedTargetBoneName = Model().Scene.SelectedImportedBone.Name;
                    }

                    break;
            }
        }

        private void OnSaveProfileClick(object sender, RoutedEventArgs e)
        {
            // The default save name derives from the descriptor's name without its extension,
            // falling back to "Untitled", and is then given the motion profile extension; for
            // example "walk.sbvh" becomes "walk" before SetExtension.
            string fpd = Model().TargetCharacterDescriptor.Name;

            string fpdFilename;
            if (fpd != null)
                fpdFilename = System.IO.Path.GetFileNameWithoutExtension(fpd);
            else
                fpdFilename = "Untitled";

            using (var d = SaveFileDialogWrapper.Create<FileType>(FileTypesExtendedGroup.MotionProfile, "saveFileDialog-MotionProfile-3D"))
            {
                d.SetDefaultFilename(FileTypesExtendedGroup.MotionProfileFileType.SetExtension(fpdFilename));

                bool? res = d.ShowDialog(this.OwnerWindow());
                // The file name is read whether or not the dialog was confirmed, but it is used
                // only when the result is true.
                string fpdNewPath = d.GetFileName();
                if (res == true)
                {
                    try
                    {
                        Model().SaveMotionProfile(fpdNewPath);
                        // Refreshes the recent entry so it captures the profile just saved.
                        UpdateMruList();
                    }
                    catch (Exception ex)
                    {
                        // UnwrapOne is used so the message shows the inner error rather than a
                        // wrapper exception's text.
                        string msg = string.Format("Can't save MotionProfile: \n{0}\n\n{1}", fpdNewPath, ex.UnwrapOne().Message);
                        MessageDialogs.ShowMessage(this.OwnerWindow(), "Error", msg);
                    }
                }
            }
        }

        private void OnImportMotionClick(object sender, RoutedEventArgs e)
        {
            using (var d = OpenFileDialogWrapper.Create<FileType>(FileTypesExtendedGroup.MotionProfile, StringTable.Get(-1943365666)))
            {
                bool? res = d.ShowDialog(this.OwnerWindow());
                string path = d.GetFileName();
                if (res == true)
                {
                    // The actual load is shared with external callers through ImportMotionFile.
                    this.ImportMotionFile(path);
                }
            }
        }

        /// <summary>
        /// Public entry for importing a motion profile; it refuses when the owning tab is not
        /// visible, and on failure shows the error and skips the recent-list update.
        /// </summary>
        public void ImportMotionFile(string path)
        {
            if (!this.ActivateOwnerTab())
                return;

            try
            {
                this.Model().LoadMotionProfile(path);
            }
            catch (Exception err)
            {
                string msg = string.Format("Can't load the file: \n{0}\n\n{1}", path, err.UnwrapOne().Message);
                MessageDialogs.ShowMessage(OwnerWindow(), "Opening...", msg);
                return;
            }

            UpdateMruList();
        }

        private void OnViewModeChecked(object sender, RoutedEventArgs e)
        {
            // With the radio disabled nothing is written, so check states set while it is disabled
            // don't reach the model; a null IsChecked is also ignored.
            if (this.Model() != null && this.sideBySideRadio.IsEnabled && this.sideBySideRadio.IsChecked != null)
                this.Model().SideBySideEnabled = this.sideBySideRadio.IsChecked.Value;
        }

        private void OnAdvancedTransferChanged(object sender, RoutedEventArgs e)
        {
            // Same guard as OnViewModeChecked, applied to the advanced transfer flag.
            if (this.Model() != null && this.advancedTransferCheckBox.IsEnabled && this.advancedTransferCheckBox.IsChecked != null)
                this.Model().AdvancedMotionTransferEnabled = this.advancedTransferCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Rebuilds the whole menu each time. With two recent entries the order is: six load items,
        /// "Recently Used Profiles", entry 1, entry 2, a separator, then "Re-import character
        /// proportions", twelve items in all.
        /// </summary>
        private void FillOptionsMenu(ItemCollection mruList)
        {
            mruList.Clear();
            // A chosen entry whose file still exists is reloaded together with its stored profile
            // text; a missing file is reported and removed from the history.
            targetCharacterMru.FillMenu(mruList, h =>
                {
                    if (h.FileExists)
                    {
                        LoadTargetCharacter(h.FilePath, h.MotionProfileData);
                    }
                    else
                    {
                        MessageDialogs.ShowMessage(OwnerWindow(), "File Not Found", string.Format("The file was not found: {0}", h.FilePath));
                        targetCharacterMru.Remove(h.FilePath);
                    }
                }, int.MaxValue);

            // The recent section gets its header and trailing separator only when FillMenu added
            // at least one entry, so an empty history adds neither.
            if (mruList.Count > 0)
            {
                mruList.Insert(0, new MenuItem { Header = "Recently Used Profiles", Style = this.MenuItemStyle });
                mruList.Add(new Separator());
            }

            // One command serves every load item; its CommandParameter selects the kind of target
            // to load.
            var c = new DelegateCommand(ExecuteLoadTarget);
            mruList.Insert(0, new MenuItem { Header = "Load Motion Profile...", Command = c, CommandParameter = LoadTargetCharacterArgs.MotionProfile });
            mruList.Insert(1, new MenuItem { Header = "Load Character File...", Style = this.MenuItemStyle });
            mruList.Insert(2, new MenuItem { Header = "Target BVH", Command = c, CommandParameter = LoadTargetCharacterArgs.Bvh });
            mruList.Insert(3, new MenuItem { Header = "Target ASF/AMC", Command = c, CommandParameter = LoadTargetCharacterArgs.Asf });
            mruList.Insert(4, new MenuItem { Header = "Target FBX (TakeName: CHARACTERS) [experimental]", Command = c, CommandParameter = LoadTargetCharacterArgs.CharactersFbx });
            mruList.Insert(5, new MenuItem { Header = "Target FBX (TakeName: Take001) [experimental]", Command = c, CommandParameter = LoadTargetCharacterArgs.Take001Fbx });


            var mr = new MenuItem { Header = "Re-import character proportions", Command = HostWindow.ReimportProportionsCommand };
            mruList.Add(mr);
        }

        private void ExecuteLoadTarget(object parameter)
        {
            // Passes the menu parameter straight to the model, without the tab check, playback
            // stop or recent-list update done by LoadTargetCharacter.
            var lpr = (LoadTargetCharacterArgs)parameter;
            this.Model().LoadTarget(lpr);
        }

        public void OnOptionsMenuOpened(object sender, RoutedEventArgs e)
        {
            // The sender must be an ItemsControl; the menu is rebuilt on every opening so the
            // recent section is current.
            var ctx = (ItemsControl)sender;
            this.FillOptionsMenu(ctx.Items);
        }

        public void OnOpenMotionClick(object sender, RoutedEventArgs e)
        {
            using (var d = OpenFileDialogWrapper.Create<FileType>(TargetFileTypes.MotionProfile2, "openFileDialog-MotionProfile2-3D"))
            {
                bool? res = d.ShowDialog(this.OwnerWindow());
                string path = d.GetFileName();
                if (res == true)
                {
                    // Opening from this dialog passes no profile text, so only the file itself is
                    // loaded.
                    this.LoadTargetCharacter(path, null);
                    return;
                }
            }

            return;
        }

        /// <summary>
        /// Stops playback, loads the target from the file, optionally restores stored profile text,
        /// and restarts playback unless the model suppresses auto play.
        /// </summary>
        public void LoadTargetCharacter(string sensorMotionProfilePath, string profileData)
        {
            if (!this.ActivateOwnerTab())
                return;

            this.Model().StopPlayback();
            try
            {
                var args = LoadTargetCharacterArgs.FromFile(sensorMotionProfilePath);

                Model().LoadTarget(args);
                if (!string.IsNullOrEmpty(profileData))
                {
                    // The suffix test has no dot, so any path ending in those letters qualifies,
                    // compared case-insensitively.
                    if (args.GetFilePath() != null && args.GetFilePath().EndsWith("sbvh", StringComparison.CurrentCultureIgnoreCase))
                    {
                        int version = MotionProfile.ReadVersion(new StringReader(profileData));
                        var current = Model().GetMotionProfile(Model().SelectedCharacterIndex);
                        // For these files stored profile text is applied only if its version is at
                        // least the current profile's ReleaseType; for example stored version 2
                        // against ReleaseType 3 is skipped, keeping the profile produced by
                        // LoadTarget.
                        if (version >= current.ReleaseType)
                        {
                            Model().LoadMotionProfile(new StringReader(profileData));
                        }
                    }
                    else
                    {
                        // For other file types stored profile text is always applied.
                        Model().LoadMotionProfile(new StringReader(profileData));
                    }
                }

                if (!Model().SupressAutoPlay)
                {
                    Model().StartPlayback(false);
                }
            }
            catch (Exception err)
            {
                // Any failure during load removes the path from the history so a broken entry is
                // not offered again, and returns before UpdateMruList.
                targetCharacterMru.Remove(sensorMotionProfilePath);

                string msg = string.Format("Can't load the file: \n{0}\n\n{1}", sensorMotionProfilePath, err.UnwrapOne().Message);
                MessageDialogs.ShowMessage(OwnerWindow(), "Opening...", msg);
                return;
            }

            UpdateMruList();
        }

        private void UpdateMruList()
        {
            var mp = this.Model().TargetCharacterDescriptor;
            // Only descriptors that pass Is3DMPCFile are recorded; anything else leaves the
            // history unchanged.
            if (mp == null || !mp.Is3DMPCFile())
                return;

            var sw = new StringWriter();
            // When the model reports nothing written, the entry stores null profile text, so
            // reopening it later loads the file without restoring a profile.
            var written = this.Model().WriteMotionProfile(sw);

            var mruItem = new TargetCharacterMruListEntry
            {
                FilePath = mp.GetFilePath(),
                MotionProfileData = (written) ? sw.ToString() : null
            };
            this.targetCharacterMru.Add(mruItem);
        }

        private void UpdateTargetControls()
        {
            // Every target-dependent control follows one flag: enabled and expanded when a target
            // character exists, disabled and collapsed otherwise.
            bool hasTarget = this.Model().Scene.TargetCharacter3D != null;
            this.targetOptionsPanel.IsEnabled = hasTarget;
            this.advancedTransferCheckBox.IsEnabled = hasTarget;
            this.mappingExpander.IsExpanded = hasTarget;
            this.UpdateCheckStates();
        }

        private void UpdateCheckStates()
        {
            // With a target, the two radios always hold opposite values taken from
            // SideBySideEnabled; without one, all three boxes are cleared.
            if (this.Model().Scene.TargetCharacter3D != null)
            {
                this.sideBySideRadio.IsChecked = this.Model().SideBySideEnabled;
                this.overlayRadio.IsChecked = !this.Model().SideBySideEnabled;
                this.advancedTransferCheckBox.IsChecked = this.Model().AdvancedMotionTransferEnabled;
            }
            else
            {
                this.sideBySideRadio.IsChecked = false;
                this.overlayRadio.IsChecked = false;
                this.advancedTransferCheckBox.IsChecked = false;
            }
        }

        public void ExportTimelineClip(TimelineClip tc)
        {
            // Export needs a model with a valid project descriptor; otherwise it only beeps.
            if (Model() == null || !this.Model().ProjectDescriptor.IsValid())
            {
                System.Console.Beep();
                return;
            }

            var dlg = CreateExportDialog(tc);
            try
            {
                // The model drives the export: the first callback returns the chosen path, or null
                // if the dialog was cancelled, and ShowExportSettings supplies the options step.
                bool exported = this.Model().ExportClip(tc, () =>
                    {
                        return dlg.ShowDialog(this.OwnerWindow()) == true ? dlg.GetFileName() : null;
                    }, this.ShowExportSettings, false);

                // A false result ends here, with no recent-list update and no result dialog.
                if (!exported)
                    return;
            }
            catch (Exception err)
            {
                // The dialog's file name is reported even if the failure happened before a file
                // was chosen.
                var m = string.Format("Can't save: {0}\n\n{1}", dlg.GetFileName(), err.UnwrapOne().Message);
                MessageDialogs.ShowMessage(this.OwnerWindow(), "Opening...", m);
                return;
            }

            this.UpdateMruList();

            this.ShowExportResult(dlg.GetFileName());
        }

        /// <summary>
        /// Builds the export save dialog and preselects the filter whose pattern ends with the
        /// model's export extension.
        /// </summary>
        private SaveFileDialogWrapper CreateExportDialog(TimelineClip tc)
        {
            string txt = FileTypesExtendedGroup.CommaSeparatedValuesFiles;
            string ext = Model().GetExportExtension();

            var d = new SaveFileDialogWrapper { Title = "saveFileDialog-NamedAndExtensions-3D" };
            d.SetFilter(txt);
            d.SetDefaultExt(ext);
            d.SetDefaultFilename(Model().GetExportFileName(tc) + "." + ext);

            var dlg = d;

            // The filter string alternates description and pattern, so patterns sit at odd
            // indices; with "CSV|*.csv|Text|*.txt" and ext "txt", i=0 checks "*.csv", i=1 matches
            // "*.txt", giving filter index 2. With no match the index is left unchanged.
            var txts = txt.Split('|');
            for (var i = 0; i * 2 + 1 < txts.Length; ++i)
            {
                if (txts[i * 2 + 1].EndsWith("." + ext, StringComparison.InvariantCultureIgnoreCase))
                {
                    dlg.SetFilterIndex(i + 1/*1-based as WPF/Win*/);
                    break;
                }
            }
            return dlg;
        }

        private bool ShowExportSettings(ExportPreviewHost sk, bool selChanged)
        {
            const bool kOK = true;

            // The preview element is taken from the host for the options dialog and handed back
            // through RestorePreviewElement.
            var v = sk == null ? null : sk.GetPreviewElement();

            var frameRate = (float)Model().Project.FrameRate;
            var exportFps = Model().Project.GetExportSettings().ExportFramesPerSecond;
            // A stored rate of zero or less falls back to the project rate; for example a stored 0
            // with a 30 fps project shows 30 in the dialog.
            if (exportFps <= 0f)
                exportFps = frameRate;

            var w = new ExportOptionsDialog
            {
                RecenterCoordinates = Model().Project.GetExportSettings().RecenterOnExportEnabled,
                TPoseInFirstFrame = Model().Project.GetExportSettings().ExportTPoseEnabled,
                ExportCameras = Model().Project.GetExportSettings().ExportCamerasEnabled,
            };

            w.SetSelectionChanged(selChanged);
            w.ExportFramesPerSecond = exportFps;
            w.SetProjectFrameRate(frameRate);
            w.SetPreview(v);

            w.Owner = OwnerWindow();
            // Export settings are written back only on OK, and the return value tells the export
            // whether to continue.
            if (w.ShowDialog() == kOK)
            {
                Model().Project.GetExportSettings().RecenterOnExportEnabled = w.RecenterCoordinates;
                Model().Project.GetExportSettings().ExportTPoseEnabled = w.TPoseInFirstFrame;
                Model().Project.GetExportSettings().ExportCamerasEnabled = w.ExportCameras;
                Model().Project.GetExportSettings().ExportFramesPerSecond = w.ExportFramesPerSecond;

                if (sk != null)
                {
                    // The preview element is handed back here on OK, and after the dialog on
                    // cancel.
                    sk.RestorePreviewElement(v);
                }

                return true;
            }
            // On cancel the preview element is still returned to the host before reporting false.
            if (sk != null)
                sk.RestorePreviewElement(v);
            return false;
        }

        private void ShowExportResult(string fp)
        {
            string ext = System.IO.Path.GetExtension(fp);

            // The "Open File" command is enabled only when the registry maps the saved file's
            // extension to an open command.
            bool mapped = RegistryHelper.GetExtensionOpenCommand(ext) != null;

            var w = new MessageDialogs.TaskDialog();
            w.SetWindowTitle("Application Message");
            w.SetMainInstruction("Export result");
            w.SetContent(string.Format("Saved file to\n{0}\n\nWhat do you want to do next?", fp));

            var cmds = w.GetCommands();
            MessageDialogs.TaskDialogCommand open;
            if (!mapped)
            {
                open = new MessageDialogs.TaskDialogCommand();
                open.SetText("Open File");
                open.SetNote(string.Format("Open FIle (extension {0} is not mapped to an application)", ext));
                open.IsEnabled = false;
            }
            else
            {
                open = new MessageDialogs.TaskDialogCommand("Open File", StringTable.Get(-1943369227));
            }
            cmds.Add(open);
            cmds.Add(new MessageDialogs.TaskDialogCommand("Open Containing Folder", StringTable.Get(-1943369652)));
            cmds.Add(new MessageDialogs.TaskDialogCommand("&Copy File Path to the Clipboard", StringTable.Get(-1943369591)));
            cmds.Add(MessageDialogs.TaskDialogCommand.CreateCancel("Do Nothing &Else", StringTable.Get(-1943369514)));

            int? cmdNo = MessageDialogs.ShowTaskDialog(w);
            // Command indices follow the order of the Add calls above: 0 open, 1 folder, 2
            // clipboard; the cancel command, any other index and null do nothing.
            if (cmdNo != null)
                switch (cmdNo)
                {
                    case 0://open file
                        FileUtils.OpenByOS(fp);
                        break;
                    case 1://open folder
                        FileUtils.OpenContainingFolder(fp);
                        break;
                    case 2://copy path to clipboard
                        ClipboardHelper.TrySetText(fp);
                        break;
                    default: break;
                }
        }

        /// <summary>
        /// returns true and selects the containing tab if it is visible,
        /// false otherwise
        /// </summary>
        private bool ActivateOwnerTab()
        {
            // Walks logical parents until it reaches a TabItem or runs out of parents.
            DependencyObject d = this;
            TabItem ti = null;
            while (ti == null && d != null)
            {
                d = LogicalTreeHelper.GetParent(d);
                ti = d as TabItem;
            }

            // With no enclosing tab, or a tab that is not Visible, the caller's load is refused
            // with a beep.
            if (ti == null || ti.Visibility != Visibility.Visible)
            {
                System.Console.Beep();
                return false;
            }

            // Selecting the tab brings the panel forward before the load continues.
            ti.IsSelected = true;
            return true;
        }
        #endregion
    }
}
