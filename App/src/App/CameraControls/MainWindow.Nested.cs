/*
 * Nested helpers of MainWindow that carry captured values into callbacks and answer a
 * motion-capture project load. WaitHandleProvider serves as the load's VideoContext: it prompts on
 * the owner window until the project's video file exists or the user skips or cancels, asks for
 * confirmation, reports errors, and calls Set on ackb when loading completes. ProjectLoadContext
 * creates one provider per load, passes it to mocapContext.LoadProject, records the path in
 * FileHistory and then blocks on the provider's wait handle. Each remaining class holds a value or
 * delegate and exposes one method used as an event handler, predicate or dispatcher callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Resources;
using evveTix.MotionCapture;

using System.IO;
using Ionic.Zlib;
using cytaRia;

namespace App.CameraControls
{
    internal sealed partial class MainWindow : MainWindowBase
    {
        private sealed partial class WaitHandleProvider : MocapContext.VideoContext
        {
            public MocapContext.LoadResult ResolveVideoFile(MocapProject project)
            {
                string videoFilePath;
                // The path is re-read on every pass, so each branch that changes
                // project.VideoFilePath and continues is checked again. The loop returns Resolved
                // only once the file exists; otherwise it exits only through the return at the
                // bottom.
                while (!File.Exists(videoFilePath = project.VideoFilePath))
                {
                    var dialog = new DialogService.ConfirmDialogBuilder();
                    dialog.SetOwner(owner);
                    dialog.SetTitle(StringTable.Get(563284043));
                    dialog.SetCaption(StringTable.Get(563284049));
                    dialog.SetMessage(string.Format(StringTable.Get(563284018), videoFilePath));
                    dialog.SetIcon(DialogService.DialogIconKind.Warning);
                    dialog.GetCommands().Add(DialogService.DialogButton.CreateDefault(StringTable.Get(563284184), StringTable.Get(563284128)));
                    dialog.GetCommands().Add(new DialogService.DialogButton(StringTable.Get(563284119), StringTable.Get(563284350)));
                    dialog.GetCommands().Add(new DialogService.DialogButton(StringTable.Get(563222356), StringTable.Get(563241383)));

                    // This path points to a file with the same name in the project file's
                    // directory. When that file exists, an extra button is inserted at index 0 and
                    // every other button moves down by one.
                    var localName = Path.GetDirectoryName(project.ProjectPath) + Path.DirectorySeparatorChar + project.VideoFileName;
                    var flag = File.Exists(localName);
                    if (flag)
                        dialog.GetCommands().Insert(0, new DialogService.DialogButton(StringTable.Get(563284243), StringTable.Get(563284424) + localName));
                    // Without a local copy, index 0 opens the file dialog, 1 yields Skipped and 2
                    // yields Cancelled. With a local copy, 0 adopts it, 1 opens the file dialog, 2
                    // yields Skipped and 3 yields Cancelled.
                    int browseIndex = flag ? 1 : 0;
                    int? listViewIndex = DialogService.Show(dialog);
                    if (flag && listViewIndex == 0)
                    {
                        project.VideoFilePath = localName;
                        continue;
                    }
                    if (listViewIndex == browseIndex)
                    {
                        using (var openFileDialog = FileOpenDialog.Create(DialogFilters.VideoFiles, StringTable.Get(563284443)))
                        {
                            openFileDialog.SetFileName(project.VideoFileName);
                            // If the file dialog is dismissed, the path stays unchanged and the
                            // loop shows the prompt again.
                            if (openFileDialog.ShowDialog(owner) == true)
                                project.VideoFilePath = Path.GetFullPath(openFileDialog.GetFileName());
                        }
                        continue;
                    }
                    // A null result equals neither index, so it yields Cancelled.
                    return listViewIndex == browseIndex + 1 ? MocapContext.LoadResult.Skipped : MocapContext.LoadResult.Cancelled;
                }
                return MocapContext.LoadResult.Resolved;
            }

            public bool ConfirmContinue(string name)
            {
                DialogService.ConfirmDialogBuilder builder = new DialogService.ConfirmDialogBuilder();
                builder.SetOwner(owner);
                builder.SetTitle(StringTable.Get(563284361));
                builder.SetCaption(StringTable.Get(563284368));
                string localMessage = string.Format(StringTable.Get(563285622), (object)name);
                builder.SetMessage(localMessage);
                builder.SetIcon(DialogService.DialogIconKind.Question);
                builder.GetCommands().Add(DialogService.DialogButton.CreateDefault(StringTable.Get(563285723), StringTable.Get(563285673)));
                builder.GetCommands().Add(new DialogService.DialogButton(StringTable.Get(563222356), StringTable.Get(563241383)));
                int? localNullable = DialogService.Show(builder);
                Nullable<int> nullable = localNullable;
                int confirmIndex = 0;
                // True only when index 0, the default button, is returned. A null result gives
                // GetValueOrDefault 0 but HasValue false, so it returns false; index 1 also
                // returns false.
                return nullable.GetValueOrDefault() == confirmIndex & nullable.HasValue;
            }

            public bool ReportMissingVideo(string title)
            {
                DialogService.ShowErrorReport(StringTable.Get(563284871), ErrorDetails.Collect());
                // title is not used, and the method returns true regardless of what the report
                // does.
                return true;
            }

            public void SignalLoadCompleted(bool success)
            {
                // Calls Set on ackb whether success is true or false.
                this.ackb.Set();
            }
            public void ShowLoadError(Exception exception)
            {
                Dispatcher dispatcher = owner.Dispatcher;
                Action method = delegate
                {
                    DialogService.ShowError(owner, StringTable.Get(563284871), StringTable.Get(563284072) + projectPath + StringTable.Get(563266533) + Environment.NewLine + exception.UnwrapOne().Message);
                };
                // BeginInvoke queues the dialog on the owner's UI thread and returns at once, so
                // this method can be called from another thread.
                dispatcher.BeginInvoke(method);
            }
        }

        private sealed class ActionInvoker<T0>
        {
            public T0 value;
            public MainWindow.ActionHolder<T0> holder;
            internal void HandleRoutedEvent(object sender, RoutedEventArgs e)
            {
                // sender and e are ignored. The action is read from the shared holder each time
                // the event fires, so replacing holder.action changes what later events run.
                this.holder.action(this.value);
            }
        }

        private sealed class ProjectLoadContext
        {
            public MainWindow owner;
            public string path;
            internal void OpenProject()
            {
                MainWindow.WaitHandleProvider provider = new MainWindow.WaitHandleProvider(this.owner, this.path);
                this.owner.mocapContext.LoadProject(this.path, provider);
                // The path enters FileHistory as soon as LoadProject returns, before the wait.
                // WaitOne then blocks the calling thread with no timeout.
                FileHistory.Add(this.path);
                provider.GetWaitHandle().WaitOne();
            }
        }

        private sealed class ExportRequest
        {
            public MainWindow owner;
            public string path;
            internal void RegisterFile()
            {
                this.owner.mocapContext.AddFile(this.path);
            }
        }

        private sealed class ValueMatcher<T0>
        {
            public T0 value;
            internal bool Matches(T0 candidate)
            {
                // Uses candidate's own Equals, so for a reference type a null candidate throws
                // NullReferenceException instead of comparing.
                return candidate.Equals(this.value);
            }
        }

        private sealed class ExtensionMatcher
        {
            public string text;
            internal bool EndsWithSuffix(string suffix)
            {
                // The comparison is case-insensitive under the invariant culture, so the text
                // "take.MOV" matches the suffix ".mov".
                return this.text.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private sealed class ClipExportRequest
        {
            public MainWindow owner;
            public string path;
            public Action reloadAction;
            internal void HandleResult(bool success)
            {
                // Runs for both outcomes; only a successful result goes on to reopen the file
                // menu.
                this.owner.RefreshResizeMode();
                if (!success)
                    return;
                // The reload delegate is created on the first success and cached in reloadAction,
                // so later calls queue the same instance. It runs asynchronously on the owner's
                // dispatcher.
                this.owner.Dispatcher.BeginInvoke(this.reloadAction ?? (this.reloadAction = () => this.owner.ShowFileContextMenu(this.path)));
            }

            internal void Reload() => this.owner.ShowFileContextMenu(this.path);
        }

        private sealed class ActionHolder<T0>
        {
            /// <summary>
            /// Kept in its own object so that several ActionInvoker instances can share one action
            /// and all see a replacement.
            /// </summary>
            public Action<T0> action;
        }
    }
}
