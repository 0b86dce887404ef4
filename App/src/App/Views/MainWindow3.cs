/*
 * Part of a window class. It asks the OS to keep the system and display awake while the editor
 * session plays or processes, and it has small helpers for resizing, resetting the player, showing
 * errors and applying hand poses. It also holds a nested conversion task, derived from
 * EditorSession.ConversionTaskBase, that talks to the user through dialogs owned by the window.
 * That task keeps asking the user to locate a missing video, asks before overwriting, and sets a
 * ManualResetEvent that anyone holding its wait handle can wait on. Failures are posted to the
 * window's dispatcher so the error dialog is shown there.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using cytaRia;
using evveTix.CharacterAnimation;
using dorvoVio.MruList;
using zensaNix.PowerManagement;

namespace App.Views
{
    internal sealed partial class MainWindow3 : ObservableDialog
    {
        /// <summary>
        /// Denies both system and display sleep only while a session exists and is playing or
        /// processing. It returns None when editorSession is null.
        /// </summary>
        private Denies GetDenial()
        {
            if (editorSession != null && editorSession.IsPlayingOrProcessing)
                return Denies.SystemSleep | Denies.DisplaySleep;
            return Denies.None;
        }

        private void EnableResize()
        {
            ResizeMode = ResizeMode.CanResize;
        }

        private void ResetPlayer()
        {
            editorSession.ResetPlayer();
        }

        private void ShowError(Exception exception)
        {
            DialogService.ShowError(this, StringTable.Get(1111070016), ExceptionExtensions.UnwrapOne(exception).Message);
        }

        private void LoadHandPose(TimelineClip clip, HandPoseMruListEntry entry)
        {
            ApplyHandPose(clip, entry, true);
        }

        private sealed class ConversionTask : EditorSession.ConversionTaskBase
        {
            private readonly MainWindow3 owner;
            private readonly string fileName;
            /// <summary>
            /// The event starts unsignaled and nothing here resets it. Once Signal is called, every
            /// later wait on the handle returns at once.
            /// </summary>
            private readonly ManualResetEvent completionEvent = new ManualResetEvent(false);

            public ConversionTask(MainWindow3 owner, string fileName)
            {
                this.owner = owner;
                this.fileName = fileName;
            }

            public WaitHandle GetWaitHandle()
            {
                return completionEvent;
            }

            public EditorSession.ConversionResult ResolveMissingFile(FileValidator item)
            {
                string path;
                // The path is read again on each pass, so a file picked in the open dialog is
                // checked before the loop can exit with Ok. If the picked file is also missing,
                // the warning is shown again.
                while (!File.Exists(path = item.VideoFilePath))
                {
                    var options = new DialogService.DialogOptions();
                    options.Owner = owner;
                    options.Title = StringTable.Get(1110994761);
                    options.Instruction = StringTable.Get(1110994783);
                    options.Content = string.Format(StringTable.Get(1110994690), path);
                    options.Icon = DialogService.DialogIcon.Warning;
                    options.Buttons.Add(DialogService.DialogButton.CreateDefault(StringTable.Get(1110994648), StringTable.Get(1110994608)));
                    options.Buttons.Add(new DialogService.DialogButton(StringTable.Get(1110994533), StringTable.Get(1110994558)));
                    options.Buttons.Add(new DialogService.DialogButton(StringTable.Get(1111078002), StringTable.Get(1111082368)));

                    // The choice is the index of the button in the order added: 0 opens the file
                    // picker and 1 skips this item. Any other index, or no value (dialog
                    // dismissed), falls through to Cancel.
                    int? choice = DialogService.Show(options);
                    if (choice.HasValue)
                    {
                        switch (choice.Value)
                        {
                            case 0:
                                using (var dialog = FileSelectionDialog.CreateOpen(FileFilters.Video, StringTable.Get(1110995425)))
                                {
                                    dialog.SetFileName(item.VideoFileName);
                                    // If the picker is cancelled, VideoFilePath stays the same and
                                    // the loop shows the warning again.
                                    if (dialog.ShowDialog(owner) == true)
                                        item.VideoFilePath = Path.GetFullPath(dialog.FileName);
                                }
                                continue;
                            case 1:
                                return EditorSession.ConversionResult.Skip;
                        }
                    }
                    return EditorSession.ConversionResult.Cancel;
                }
                return EditorSession.ConversionResult.Ok;
            }

            public bool ConfirmOverwrite(string path)
            {
                var options = new DialogService.DialogOptions();
                options.Owner = owner;
                options.Title = StringTable.Get(1110995407);
                options.Instruction = StringTable.Get(1110995368);
                options.Content = string.Format(StringTable.Get(1110995342), path);
                options.Icon = DialogService.DialogIcon.Question;
                options.Buttons.Add(DialogService.DialogButton.CreateDefault(StringTable.Get(1110995169), StringTable.Get(1110995183)));
                options.Buttons.Add(new DialogService.DialogButton(StringTable.Get(1111078002), StringTable.Get(1111082368)));

                int? choice = DialogService.Show(options);
                // Only the first (default) button returns true. The second button or a dismissed
                // dialog returns false.
                return choice == 0;
            }

            public bool ShowNotice(string message)
            {
                // The text comes from ErrorMessages.GetMessage(), and the method reports true
                // whatever is shown.
                DialogService.ShowMessage(StringTable.Get(1110994837), ErrorMessages.GetMessage());
                return true;
            }

            public void Signal(bool success)
            {
                // Sets the event whatever the success value is.
                completionEvent.Set();
            }

            public void HandleFailure(Exception exception)
            {
                // BeginInvoke queues the dialog on the thread that owns the window, so the thread
                // reporting the failure does not wait for the user.
                owner.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Message layout: the prefix text, the file name, the suffix text, a newline,
                    // then the unwrapped exception message.
                    string message = string.Concat(
                        StringTable.Get(1110994792),
                        fileName,
                        StringTable.Get(1111058668),
                        Environment.NewLine,
                        ExceptionExtensions.UnwrapOne(exception).Message);
                    DialogService.ShowError(owner, StringTable.Get(1110994837), message);
                }));
            }
        }

        private sealed partial class ItemNameUpdater
        {
            public string ItemName;
            public MainWindow3 Owner;
        }
    }
}
