using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.Biomech.Editor;
using ixmeDex.MruList;
using Color = System.Windows.Media.Color;
using MenuItem = System.Windows.Controls.MenuItem;
using Path = System.IO.Path;

namespace ActorSetupWizard;

internal sealed partial class MainWindow3 : NotifyingWindow
{
    static RoutedCommand CreateShortcutCommand(Key key, ModifierKeys modifiers)
    {
        return new RoutedCommand {InputGestures = {new KeyGesture(key, modifiers)}};
    }

    /// <summary>
    /// The run handlers do nothing with no document or while processing is already under way, so
    /// repeated clicks cannot start a second run.
    /// </summary>
    void OnRunClick(object sender, RoutedEventArgs e)
    {
        if (document == null || document.IsProcessing)
        {
            return;
        }

        document.eac();
    }

    void OnPrimaryActionClick(object sender, RoutedEventArgs e)
    {
        if (document == null || document.IsProcessing)
        {
            return;
        }

        document.dye();
    }

    void OnSecondaryActionClick(object sender, RoutedEventArgs e)
    {
        if (document == null || document.IsProcessing)
        {
            return;
        }

        document.ead();
    }

    /// <summary>
    /// Errors from this run are shown in a dialog with the innermost exception message instead of
    /// propagating to the dispatcher.
    /// </summary>
    void OnRunSafeClick(object sender, RoutedEventArgs e)
    {
        if (document == null || document.IsProcessing)
        {
            return;
        }

        try
        {
            document.eag();
        }
        catch (Exception ex)
        {
            DialogService.fzd(this, StringLookup.ggi(-1721293295), ex.UnwrapOne().Message);
        }
    }

    void OnRunAltClick(object sender, RoutedEventArgs e)
    {
        if (document == null || document.IsProcessing)
        {
            return;
        }

        try
        {
            document.eaf();
        }
        catch (Exception ex)
        {
            DialogService.fzd(this, StringLookup.ggi(-1721293295), ex.UnwrapOne().Message);
        }
    }

    void OnFocusInputExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        bool result = airf.Focus();
    }

    /// <summary>
    /// Stops playback or processing before selecting all text in the input box.
    /// </summary>
    void OnSelectAllClick(object sender, RoutedEventArgs e)
    {
        document.dzm();
        airf.SelectAll();
    }

    /// <summary>
    /// Commits typed text when the box loses focus, except while OnInputKeyDown is already
    /// committing or reverting it.
    /// </summary>
    void CommitInputText(object sender, RoutedEventArgs e)
    {
        if (isHandlingKey == false)
        {
            airf.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }

    /// <summary>
    /// Raises isHandlingKey around Return/Escape so the LostFocus commit in CommitInputText does
    /// not push the value a second time while focus moves away; the previous value is restored in
    /// finally so nested key handling keeps its own state.
    /// </summary>
    void OnInputKeyDown(object sender, KeyEventArgs e)
    {
        var wasHandlingKey = isHandlingKey;
        isHandlingKey = true;
        try
        {
            switch (e.Key)
            {
                case Key.Return:
                    airf.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    airf.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                // Escape reloads the text box from the bound source, discarding the typed text,
                // before focus leaves.
                case Key.Escape:
                    airf.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    airf.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                default:
                    break;
            }
        }
        finally
        {
            isHandlingKey = wasHandlingKey;
        }
    }

    public ICommand CheckForUpdateCommand => AppHost.aeng()?.aenl()?.CheckForUpdateCommand;
    public ICommand ConfirmUpdateInstallationCommand => AppHost.aeng()?.aenl()?.ConfirmUpdateInstallationCommand;

    void OnCanSaveQuery(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = document != null && document.Project != null && document.Project.CanSave;
        e.Handled = true;
    }

    void OnHasFramesQuery(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = document != null && document.Project != null && document.Project.FramesCount > 0;
        e.Handled = true;
    }

    /// <summary>
    /// A live session disables the command outright; otherwise the result follows
    /// OnHasDescriptorQuery.
    /// </summary>
    void OnNotLiveSessionQuery(object sender, CanExecuteRoutedEventArgs e)
    {
        if (document is {ProjectDescriptor.IsLiveSession: true})
        {
            e.CanExecute = false;
            e.Handled = true;
        }
        else
        {
            OnHasDescriptorQuery(sender, e);
        }
    }

    void OnHasDescriptorQuery(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = document != null && document.ProjectDescriptor.__nf7d998387a7ad3a3b020367f();
        e.Handled = true;
    }

    void OnHasCharacterQuery(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = document != null && document.ProjectDescriptor.__nf7d998387a7ad3a3b020367f() && document.Character3D != null;
        e.Handled = true;
    }

    /// <summary>
    /// Enabled only when the clipboard currently holds a readable pose.
    /// </summary>
    void OnHasPoseQuery(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = document != null && document.ProjectDescriptor.__nf7d998387a7ad3a3b020367f() && ReadPoseFromClipboard() != null;
        e.Handled = true;
    }

    void OnPosePanelRefresh(object sender, RoutedEventArgs e)
    {
        aisk.Refresh();
    }

    /// <summary>
    /// Acts as a toggle: while playing or processing it stops, otherwise it starts playback,
    /// restarting when bForceRestart is set.
    /// </summary>
    void SetPlaybackEnabled(bool bForceRestart)
    {
        if (document.IsPlayingOrProcessing)
        {
            document.dzm();
        }
        else
        {
            document.ear(bForceRestart);
        }
    }

    void OnRefreshEditorClick(object sender, RoutedEventArgs e)
    {
        document.dzv();

        document.AnimationEditor.__nc01fda9bd0a1d7e669809fc0();
    }

    /// <summary>
    /// The viewport setting follows the toggle's pressed state, then the editor is refreshed to
    /// redraw.
    /// </summary>
    void OnBackgroundToggled(object sender, EventArgs e)
    {
        document.Scene.ShowBackground = airc.IsPressed;
        document.AnimationEditor.__nc01fda9bd0a1d7e669809fc0();
    }

    void OnBackgroundColorChanged(object sender, RoutedEventArgs e)
    {
        Color color = ((ColorMenuItem) sender).Color;
        // Converts the WPF colour to the SharpDX colour channel by channel, alpha included.
        document.Scene.ViewportBackgroundColor = new SharpDX.Color(color.R, color.G, color.B, color.A);
        document.AnimationEditor.__nc01fda9bd0a1d7e669809fc0();
    }

    void OnPlaceholderAClick(object sender, RoutedEventArgs e)
    {
    }

    void OnPlaceholderBClick(object sender, RoutedEventArgs e)
    {
    }

    void OnPlaceholderCClick(object sender, RoutedEventArgs e)
    {
    }

    void OnAttachPoseDialogClick(object sender, RoutedEventArgs e)
    {
        document.ebw(this);
    }

    /// <summary>
    /// Accepts a drop of exactly one file; anything else, or a file no handler claims, only beeps.
    /// </summary>
    void OnFileDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;

        var fileName = GetDroppedFilePath(e);
        var actionWillModifyFiles = false;
        var action = GetDropAction(fileName, out actionWillModifyFiles);
        if (action == null)
        {
            Console.Beep();
            return;
        }

        // Only drops that replace the model ask about unsaved changes; answering no cancels the
        // drop before anything is stopped.
        if (actionWillModifyFiles && ConfirmUnsavedChanges() == false)
        {
            return;
        }

        // Processing or playback is stopped first, and the load is queued on the dispatcher so it
        // runs after the drag-and-drop operation has returned to the source.
        document.dzm();
        Dispatcher.BeginInvoke(action);
    }

    /// <summary>
    /// Shows the copy cursor only for files GetDropAction would accept, using the same rules as
    /// OnFileDrop.
    /// </summary>
    void OnFileDragOver(object sender, DragEventArgs e)
    {
        var fileName = GetDroppedFilePath(e);
        var action = GetDropAction(fileName);

        e.Effects = action != null ? e.AllowedEffects & DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    /// <summary>
    /// Returns null unless the data holds a single file name; a failure while reading the drag data
    /// also yields null.
    /// </summary>
    static string GetDroppedFilePath(DragEventArgs e)
    {
        try
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] names && names.Length == 1)
            {
                return names[0];
            }
        }
        catch (Exception ex)
        {
            // ignored
        }

        return null;
    }

    Action GetDropAction(string s)
    {
        bool ignored;
        return GetDropAction(s, out ignored);
    }

    /// <summary>
    /// Checks are tried in order and the first match wins, so a file matching several types takes
    /// the earlier action. changesModel is true only for the first two kinds, which replace the
    /// loaded model and need the unsaved-changes prompt.
    /// </summary>
    Action GetDropAction(string s, out bool changesModel)
    {
        var context = new DropContext {editor = this, itemId = s};
        changesModel = false;
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }

        if (AnimationFileChecker.pni(s, true))
        {
            changesModel = true;
            return context.ShowItem;
        }

        if (MotionFileChecker.abhe(s))
        {
            changesModel = true;
            return context.HideItem;
        }

        if (HasKnownExtension(s))
        {
            return context.ClearItemTrack;
        }

        if (MotionFileHelper.jfv(s))
        {
            return context.EnableItem;
        }

        if (ActorAppearance.IsFileNameOfActorAppearance(s))
        {
            return context.DisableItem;
        }

        if (BiomechEditor.IsFileNameOfProfile(s))
        {
            return context.LockItem;
        }

        if (MotionFileTypes.mmq.IsMatchExtension(s))
        {
            return context.DeleteItemTrack;
        }

        if (ProjectFileFormats.abrx.IsMatchExtension(s))
        {
            return context.UnlockItem;
        }

        if (PoseFileTypes.xkp.IsMatchExtension(s))
        {
            return context.RenameItem;
        }

        return null;
    }

    static bool HasKnownExtension(string y)
    {
        var context = new ExtensionMatchContext {extension = y};
        return new[] {StringLookup.ggi(-1721300009), StringLookup.ggi(-1721300020), StringLookup.ggi(-1721300006), StringLookup.ggi(-1721300423), StringLookup.ggi(-1721299987)}.Any(context.HasExtension);
    }

    void OnOpenSample1Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325926));
    }

    void OnOpenSample2Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325999));
    }

    void OnOpenSample3Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721326066));
    }

    void OnOpenSample4Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325631));
    }

    void OnOpenSample5Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325580));
    }

    void OnOpenSample6Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325670));
    }

    void OnOpenSample7Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325747));
    }

    void OnOpenSample8Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325735));
    }

    void OnOpenSample9Click(object sender, RoutedEventArgs e)
    {
        OpenResource(StringLookup.ggi(-1721325712));
    }

    void OnOpenTutorialAClick()
    {
        OpenResource(StringLookup.ggi(-1721325803));
    }

    void OnOpenTutorialBClick()
    {
        OpenResource(StringLookup.ggi(-1721325791));
    }

    void OnOpenTemplateClick()
    {
        OpenResourceAsNew(StringLookup.ggi(-1721325766));
    }

    /// <summary>
    /// Opens a resource in place; OpenResourceAsNew passes true instead to open it as a new
    /// document.
    /// </summary>
    void OpenResource(string s)
    {
        dje_z42BD6TASVEX7D6QQZPQYAK93HH6Q_ejd.ShowDocument(this, s, false, ajal);
    }

    void OpenResourceAsNew(string s)
    {
        dje_z42BD6TASVEX7D6QQZPQYAK93HH6Q_ejd.ShowDocument(this, s, true, ajam);
    }

    /// <summary>
    /// UseShellExecute lets the shell choose the handler for the target, such as the default
    /// browser for a link.
    /// </summary>
    void OnOpenLink1Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo(StringLookup.ggi(-1721327416)) {UseShellExecute = true});
    }

    void OnOpenLink2Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo(StringLookup.ggi(-1721327459)) {UseShellExecute = true});
    }

    void OnOpenLink3Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo(StringLookup.ggi(-1721327520)) {UseShellExecute = true});
    }

    void OnOpenLink4Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo(StringLookup.ggi(-1721327582)) {UseShellExecute = true});
    }

    /// <summary>
    /// The menu is rebuilt on each opening so it reflects the current list. Choosing a missing file
    /// reports it and removes it from the list; a present file is loaded as a pose.
    /// </summary>
    void OnRecentFilesMenuOpening(object sender, RoutedEventArgs e)
    {
        var items = ((ItemsControl) sender).Items;
        items.Clear();

        recentFiles2.qyu(items, m =>
        {
            if (m.FileExists)
            {
                LoadPoseFile(m.FilePath);
            }
            else
            {
                DialogService.fzd(this, StringLookup.ggi(-1721327128), StringLookup.ggi(-1721320706) + m.FilePath);
                recentFiles2.qyl(m.FilePath);
            }
        }, int.MaxValue);

        // Only a MenuItem sender gets the extra command entry, preceded by a separator when recent
        // entries exist.
        if (sender is MenuItem {
            })
        {
            if (items.Count > 0)
            {
                items.Add(new Separator());
            }

            MenuItem item = new MenuItem {Header = StringLookup.ggi(-1721320735), Command = OpenRecentCommand};
            items.Add(item);
        }
    }

    /// <summary>
    /// The file name is read before the dialog is disposed, and it is used only when the user
    /// confirmed.
    /// </summary>
    void OnOpenPoseFileClick(object sender, RoutedEventArgs e)
    {
        bool? result;
        string fileName;

        using (var dlg = FileOpenDialog.ols<FileType>(PoseFileTypes.xkp, StringLookup.ggi(-1721327230)))
        {
            result = dlg.olz(this);
            fileName = dlg.olt();
        }

        if (result == true)
        {
            LoadPoseFile(fileName);
        }
    }

    /// <summary>
    /// A pose loaded from file is placed on the clipboard; on a read failure nothing is recorded
    /// and the error is shown. On success it is recorded in the recent list and a confirmation is
    /// shown.
    /// </summary>
    void LoadPoseFile(string fileName)
    {
        var poseData = new PoseData();
        try
        {
            poseData.LoadFromXml(fileName);
            CopyPoseToClipboard(poseData);
        }
        catch (Exception ex)
        {
            DialogService.fzd(this, StringLookup.ggi(-1721327128), StringLookup.ggi(-1721327289) + fileName + StringLookup.ggi(-1721274429) + ex.UnwrapOne().Message);
            return;
        }

        aizg(fileName, poseData);

        DialogService.fzf(this, StringLookup.ggi(-1721327128), StringLookup.ggi(-1721327264));
    }

    /// <summary>
    /// Saves the clipboard pose; with none present it only beeps and opens no dialog.
    /// </summary>
    void OnSavePoseFileClick(object sender, RoutedEventArgs e)
    {
        var current = ReadPoseFromClipboard();
        if (current == null)
        {
            Console.Beep();
            return;
        }

        bool? result;
        string fileName;

        using (var dlg = FileSaveDialog.xpx<FileType>(PoseFileTypes.xkp, StringLookup.ggi(-1721327333)))
        {
            result = dlg.xqk(this);
            fileName = dlg.xpy();
        }

        if (result == true)
        {
            try
            {
                current.SaveAsXml(fileName);
            }
            catch (Exception ex)
            {
                DialogService.fzd(this, StringLookup.ggi(-1721326910), StringLookup.ggi(-1721326886) + fileName + Environment.NewLine + ex.UnwrapOne().Message);
                return;
            }

            // Recorded in the recent list only after a successful save.
            aizg(fileName, current);
        }
    }

    /// <summary>
    /// Loads a hand pose from a recent-list entry and applies it to the character. A missing file
    /// is reported and removed from the list for that hand.
    /// </summary>
    void LoadHandPoseEntry(TimelineClip clip, HandPoseMruListEntry entry, bool lefthand)
    {
        if (entry.FileExists)
        {
            PoseData poseData = new PoseData();
            try
            {
                poseData.LoadFromXml(entry.FilePath);
            }
            catch (Exception ex)
            {
                DialogService.fzd(this, StringLookup.ggi(-1721326854), StringLookup.ggi(-1721327289) + entry.FilePath + Environment.NewLine + ex.UnwrapOne().Message);
                return;
            }

            // The pose must fit the chosen hand of the current character; otherwise nothing is
            // changed.
            if (lefthand == true && aor.ptd(poseData, document.Character3D) == false || lefthand == false && aor.pte(poseData, document.Character3D) == false)
            {
                DialogService.fzd(this, StringLookup.ggi(-1721326854), StringLookup.ggi(-1721326947));
                return;
            }

            // With a clip given, the current frame is moved to its end frame first, so the pose is
            // applied there.
            if (clip != null)
            {
                document.CurrentFrame = clip.EndFrame;
            }

            document.dzs(poseData);

            // Records the path in the recent list for the hand that was used.
            aizh(lefthand ? recentHandPoses : recentHandPosesAlt, entry.FilePath);
        }
        else
        {
            DialogService.fzd(this, StringLookup.ggi(-1721326854), StringLookup.ggi(-1721320706) + entry.FilePath);
            (lefthand ? recentHandPoses : recentHandPosesAlt).qyl(entry.FilePath);
        }
    }
}
