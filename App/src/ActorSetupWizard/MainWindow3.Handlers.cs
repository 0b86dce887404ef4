/*
 * Nested helpers of MainWindow3 that drive importing, shortcuts and per-item actions.
 * VideoImportJob answers callbacks from document.Import: it prompts through dialogs when a video
 * file is missing, asks a yes/no question, and posts failures to the UI thread. ProjectLoader
 * starts that import, records the path as recent, then blocks on the job's completion handle,
 * which SignalCompletion is meant to release. The small context classes hold an editor and an id
 * so their methods can be passed as callbacks. KeyHandlers hooks the window's preview key-down and
 * dispatches through a table looked up first by modifiers, then by key.
 */
using System.Collections.Generic;

namespace ActorSetupWizard
{
    using System;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Linq;
    using System.Runtime;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using cytaRia;

    sealed partial class MainWindow3
    {
        sealed partial class VideoImportJob : ActorModel.IBackgroundJob
        {
            /// <summary>
            /// Loops until checker.VideoFilePath names a file that exists. Each pass shows a
            /// warning with three fixed buttons. If a file named VideoFileName sits in the
            /// project's folder, a fourth button is put first. So with a candidate, 0 takes it, 1
            /// browses, 2 skips. Without one, 0 browses and 1 skips. Any other result, including a
            /// null from closing the dialog, returns Cancelled.
            /// </summary>
            public ActorModel.ResultCode EnsureVideoFile(AnimationFileChecker checker)
            {
                string videoPath;

                // The assignment sits inside the condition so a path set by the candidate or
                // browse branch is re-read and checked on the next pass.
                while (!File.Exists(videoPath = checker.VideoFilePath))
                {
                    var options = new Dialogs.DialogOptions();
                    options.SetOwner(owner);
                    options.SetTitle(ResourceStrings4.GetString(-1721319712));
                    options.SetInstruction(ResourceStrings4.GetString(-1721319682));
                    options.SetContent(string.Format(ResourceStrings4.GetString(-1721319783), videoPath));
                    options.SetIcon(Dialogs.DialogIcon.Warning);
                    options.GetButtons().Add(Dialogs.DialogButton.CreateDefault(ResourceStrings4.GetString(-1721319817), ResourceStrings4.GetString(-1721319921)));
                    options.GetButtons().Add(new Dialogs.DialogButton(ResourceStrings4.GetString(-1721319484), ResourceStrings4.GetString(-1721319459)));
                    options.GetButtons().Add(new Dialogs.DialogButton(ResourceStrings4.GetString(-1721261605), ResourceStrings4.GetString(-1721264365)));

                    // The candidate is the project's directory joined with the bare video file
                    // name.
                    string candidatePath = Path.GetDirectoryName(checker.ProjectPath) + Path.DirectorySeparatorChar + checker.VideoFileName;
                    bool candidateExists = File.Exists(candidatePath);
                    if (candidateExists)
                    {
                        // Inserting at index 0 shifts the fixed buttons up by one, which is why
                        // browseIndex below becomes 1 in this case.
                        options.GetButtons().Insert(0, new Dialogs.DialogButton(ResourceStrings4.GetString(-1721319496), ResourceStrings4.GetString(-1721319577) + candidatePath));
                    }

                    int browseIndex = candidateExists ? 1 : 0;
                    int? choice = Dialogs.Show(options);

                    if (candidateExists && choice == 0)
                    {
                        checker.VideoFilePath = candidatePath;
                        // Going back to the loop test confirms the candidate still exists, and the
                        // method returns Success if it does.
                        continue;
                    }

                    if (choice == browseIndex)
                    {
                        using (var dialog = FileImportDialog.Create(ExecutablePaths.DataDirectory, ResourceStrings4.GetString(-1721319568)))
                        {
                            dialog.SetFileName(checker.VideoFileName);
                            // If the browse dialog is cancelled, VideoFilePath is unchanged and
                            // the warning is shown again on the next pass.
                            if (dialog.ShowDialog(owner) == true)
                                checker.VideoFilePath = Path.GetFullPath(dialog.GetFileName());
                        }
                    }
                    else if (choice == browseIndex + 1)
                    {
                        return ActorModel.ResultCode.Skipped;
                    }
                    else
                    {
                        return ActorModel.ResultCode.Cancelled;
                    }
                }

                return ActorModel.ResultCode.Success;
            }

            /// <summary>
            /// Shows a question about path and returns true only when the first, default button is
            /// chosen; a null choice from closing the dialog gives false.
            /// </summary>
            public bool HasZeroExitCode(string path)
            {
                var options = new Dialogs.DialogOptions();
                options.SetOwner(owner);
                options.SetTitle(ResourceStrings4.GetString(-1721319642));
                options.SetInstruction(ResourceStrings4.GetString(-1721319617));
                options.SetContent(string.Format(ResourceStrings4.GetString(-1721321243), path));
                options.SetIcon(Dialogs.DialogIcon.Question);
                options.GetButtons().Add(Dialogs.DialogButton.CreateDefault(ResourceStrings4.GetString(-1721321360), ResourceStrings4.GetString(-1721321466)));
                options.GetButtons().Add(new Dialogs.DialogButton(ResourceStrings4.GetString(-1721261605), ResourceStrings4.GetString(-1721264365)));

                int? choice = Dialogs.Show(options);
                return choice == 0;
            }

            /// <summary>
            /// Shows an error-titled message built from ErrorMessages.GetMessage() and always
            /// returns true.
            /// </summary>
            public bool ReportStatus(string status)
            {
                Dialogs.ShowMessage(ResourceStrings4.GetString(-1721320140), ErrorMessages.GetMessage());
                return true;
            }

            /// <summary>
            /// Sets ajay whether or not the job succeeded.
            /// </summary>
            public void SignalCompletion(bool succeeded)
            {
                ajay.Set();
            }

            public void ReportFailure(Exception error)
            {
                // BeginInvoke queues the error dialog on the owner's dispatcher, so it is shown on
                // the UI thread without blocking the caller. The text joins filePath with the
                // message of error after UnwrapOne().
                owner.Dispatcher.BeginInvoke(new Action(delegate
                {
                    Dialogs.ShowError(owner, ResourceStrings4.GetString(-1721320140), ResourceStrings4.GetString(-1721319737) + filePath + ResourceStrings4.GetString(-1721300225) + Environment.NewLine + error.UnwrapOne().Message);
                }));
            }
        }

        /// <summary>
        /// Holds a Value so Matches can be passed as a predicate. Matches calls Equals on the
        /// candidate, so a null reference-type candidate throws NullReferenceException.
        /// </summary>
        sealed class EqualityCheck<T>
        {
            public T Value;

            internal bool Matches(T candidate)
            {
                return candidate.Equals(Value);
            }
        }

        /// <summary>
        /// Turns the MRU list of hand pose entries into menu items and passes each chosen entry,
        /// with the clip it belongs to, to the given handler.
        /// </summary>
        sealed class HandPoseMenuBuilder : CustomPoseSource
        {
            readonly MruCollection<ixmeDex.MruList.HandPoseMruListEntry> handPoseEntries;

            readonly Action<evveTix.CharacterAnimation.TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> onSelected;

            public HandPoseMenuBuilder(MruCollection<ixmeDex.MruList.HandPoseMruListEntry> entries, Action<evveTix.CharacterAnimation.TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> selectedHandler)
            {
                this.handPoseEntries = entries;
                this.onSelected = selectedHandler;
            }

            public IEnumerable<MenuItem> BuildMenuItems()
            {
                // PopulateMenu needs an item collection, so a throwaway ContextMenu hosts the
                // items. int.MaxValue is passed as the limit.
                var menu = new ContextMenu();
                handPoseEntries.PopulateMenu(menu.Items, HandleItemSelected, int.MaxValue);

                // The items are copied out before Clear so they lose their logical parent and can
                // be added to another menu. Cast<MenuItem> throws if PopulateMenu added any entry
                // that is not a MenuItem.
                var items = menu.Items.Cast<MenuItem>().ToArray();
                menu.Items.Clear();

                return items;
            }

            void HandleItemSelected(MenuItem item, ixmeDex.MruList.HandPoseMruListEntry entry)
            {
                // Finds the clip from the item's DataContext, then its Tag, then the parent's
                // DataContext and Tag. If none holds one, onSelected receives a null clip.
                var clip = item.DataContext as evveTix.CharacterAnimation.TimelineClip ?? item.Tag as evveTix.CharacterAnimation.TimelineClip;
                if (clip == null)
                {
                    var parent = item.Parent as FrameworkElement;
                    if (parent != null)
                        clip = parent.DataContext as evveTix.CharacterAnimation.TimelineClip ?? parent.Tag as evveTix.CharacterAnimation.TimelineClip;
                }

                onSelected(clip, entry);
            }
        }

        /// <summary>
        /// Captures an editor and an item id so that each method can run as a parameterless
        /// callback, each forwarding itemId to one editor call.
        /// </summary>
        sealed class DropContext
        {
            public MainWindow3 editor;
            public string itemId;

            internal void ShowItem()
            {
                editor.LoadProject(itemId);
            }

            internal void HideItem()
            {
                editor.ImportFile(itemId);
            }

            internal void ClearItemTrack()
            {
                // Passes null as the second argument to LoadMotionProfile.
                editor.motionTransferPanel.LoadMotionProfile(itemId, null);
            }

            internal void EnableItem()
            {
                editor.ExportToPathOne(itemId);
            }

            internal void DisableItem()
            {
                editor.OpenImportPath(itemId);
            }

            internal void LockItem()
            {
                editor.ExportToPathTwo(itemId);
            }

            internal void DeleteItemTrack()
            {
                editor.motionTransferPanel.LoadAnimationFile(itemId);
            }

            internal void UnlockItem()
            {
                editor.LoadSceneFile(itemId);
            }

            internal void RenameItem()
            {
                editor.LoadPoseFile(itemId);
            }
        }

        /// <summary>
        /// Captures editor and itemId for busy-state callbacks that end by showing the file context
        /// menu.
        /// </summary>
        sealed class DeferredRefresh
        {
            public MainWindow3 editor;
            public string itemId;
            public System.Action refreshAction;

            /// <summary>
            /// Updates the busy state on every call, but only on completion queues
            /// ShowFileContextMenu on the dispatcher. The delegate is built on first use and cached
            /// in refreshAction, so later completions reuse it.
            /// </summary>
            internal void OnBusyChanged(bool completed)
            {
                editor.UpdateBusyState();

                if (completed)
                    editor.Dispatcher.BeginInvoke(this.refreshAction ?? (this.refreshAction = delegate { editor.ShowFileContextMenu(itemId); }));
            }

            internal void RefreshItem()
            {
                editor.ShowFileContextMenu(itemId);
            }
        }

        sealed class ExtensionMatchContext
        {
            public string extension;

            /// <summary>
            /// Suffix test is case-insensitive under the invariant culture; a null extension
            /// throws.
            /// </summary>
            internal bool HasExtension(string suffix)
            {
                return this.extension.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        sealed class ProjectLoader
        {
            public MainWindow3 editor;
            public string sourcePath;

            /// <summary>
            /// Runs the import with a VideoImportJob as its callback target and adds the path to
            /// the recent list once Import returns. It then blocks the calling thread until the
            /// job's completion handle is signalled.
            /// </summary>
            internal void RunImport()
            {
                var job = new VideoImportJob(editor, sourcePath);
                editor.document.Import(sourcePath, job);
                RecentFilesList.Add(sourcePath);

                var handle = job.GetCompletionHandle();
                handle.WaitOne();
            }
        }

        sealed class ProjectSaver
        {
            public MainWindow3 editor;
            public string projectPath;

            internal void SaveProject()
            {
                editor.document.Save(projectPath);
            }
        }

        sealed partial class KeyHandlers
        {
            /// <summary>
            /// The outer key is the exact Keyboard.Modifiers value, so combinations such as
            /// Control+Shift find no table and are ignored.
            /// </summary>
            readonly Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> shortcutMap;
            readonly MainWindow3 window;

            public KeyHandlers(MainWindow3 owner)
            {
                // A null owner throws before any handler is attached.
                if (null == owner) throw new ArgumentNullException(ResourceStrings4.GetString(-1721320159));
                this.window = owner;

                this.shortcutMap = BuildShortcutMap();

                // Using the preview event lets shortcuts run before the focused control handles
                // the key.
                Keyboard.AddPreviewKeyDownHandler(owner, OnPreviewKeyDown);
            }

            Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> BuildShortcutMap()
            {
                var map = new Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>>();
                map.Add(ModifierKeys.None, BuildNoModifierMap());
                // The Shift entry uses BuildControlMap, so Shift+Oem4 plays and Shift+Oem6 resets.
                // The Control entry uses BuildAltMap, so Control+Space calls PressKeyState. There
                // is no Alt entry.
                map.Add(ModifierKeys.Shift, BuildControlMap());
                map.Add(ModifierKeys.Control, BuildAltMap());

                return map;
            }

            Dictionary<Key, Action<KeyEventArgs>> BuildNoModifierMap()
            {
                var map = new Dictionary<Key, Action<KeyEventArgs>>();
                map.Add(Key.Space, ReleaseKeyState);
                map.Add(Key.OemPeriod, RaiseFourthAction);
                map.Add(Key.OemQuestion, RaiseThirdAction);
                map.Add(Key.OemComma, RaiseSecondAction);

                map.Add(Key.M, RaiseFirstAction);
                map.Add(Key.S, ResetKeyOptions);
                map.Add(Key.Q, CheckThirdOption);
                map.Add(Key.W, CheckSecondOption);
                map.Add(Key.E, CheckFirstOption);
                map.Add(Key.I, SetRegionStart);
                map.Add(Key.O, SetRegionEnd);
                map.Add(Key.Oem4, StopScene);
                map.Add(Key.Oem6, PauseScene);

                map.Add(Key.D1, SelectRadioOne);
                map.Add(Key.D2, SelectRadioTwo);
                map.Add(Key.D3, SelectRadioThree);
                // D4 and D6 go through SelectRadioByIndex with their digit, while the other digits
                // call dedicated methods.
                map.Add(Key.D4, delegate (KeyEventArgs args) { SelectRadioByIndex(args, 4); });
                map.Add(Key.D5, SelectRadioFive);
                map.Add(Key.D6, delegate (KeyEventArgs args) { SelectRadioByIndex(args, 6); });
                map.Add(Key.D7, SelectRadioSeven);
                map.Add(Key.D8, SelectRadioEight);
                map.Add(Key.D9, SelectRadioNine);

                return map;
            }

            Dictionary<Key, Action<KeyEventArgs>> BuildControlMap()
            {
                var map = new Dictionary<Key, Action<KeyEventArgs>>();
                map.Add(Key.Oem4, PlayScene);
                map.Add(Key.Oem6, ResetScene);
                return map;
            }

            Dictionary<Key, Action<KeyEventArgs>> BuildAltMap()
            {
                var map = new Dictionary<Key, Action<KeyEventArgs>>();
                map.Add(Key.Space, PressKeyState);
                return map;
            }

            void OnPreviewKeyDown(object sender, KeyEventArgs e)
            {
                // Shortcuts are skipped when no document exists, or when an enabled TextBox or an
                // enabled editable ComboBox has focus, so typed text is not taken as a command.
                if (null == window.document) return;

                if (Keyboard.FocusedElement is TextBox && ((TextBox)Keyboard.FocusedElement).IsEnabled)
                    return;

                if (Keyboard.FocusedElement is ComboBox)
                {
                    var comboBox = (ComboBox)Keyboard.FocusedElement;
                    if (comboBox.IsEnabled && comboBox.IsEditable)
                        return;
                }

                Dictionary<Key, Action<KeyEventArgs>> keyMap;
                Action<KeyEventArgs> handler;
                // Unmatched keys are left unhandled; each handler decides whether to set Handled.
                if (shortcutMap.TryGetValue(Keyboard.Modifiers, out keyMap) && keyMap.TryGetValue(e.Key, out handler))
                {
                    handler(e);
                }
            }

            void ResetScene(KeyEventArgs e)
            {
                // When no project is loaded the key is not marked handled, so it keeps routing to
                // other controls; the three scene handlers below follow the same rule.
                if (!window.document.ProjectDescriptor.IsLoaded()) return;

                window.document.Scene.Reset();
                e.Handled = true;
            }

            void PlayScene(KeyEventArgs e)
            {
                if (!window.document.ProjectDescriptor.IsLoaded()) return;

                window.document.Scene.Play();
                e.Handled = true;
            }

            void PauseScene(KeyEventArgs e)
            {
                if (!window.document.ProjectDescriptor.IsLoaded()) return;

                window.document.Scene.Pause();
                e.Handled = true;
            }

            void StopScene(KeyEventArgs e)
            {
                if (!window.document.ProjectDescriptor.IsLoaded()) return;

                window.document.Scene.Stop();
                e.Handled = true;
            }

            void SetRegionEnd(KeyEventArgs e)
            {
                // Unlike the scene handlers, the region handlers do not check IsLoaded. This one
                // sets the region's end to the current frame and always marks the key handled.
                window.document.Project.RegionOfInterest.SetEndFrame(window.document.CurrentFrame);
                e.Handled = true;
            }

            void SetRegionStart(KeyEventArgs e)
            {
                // Sets the region's start frame to the current frame, the counterpart of
                // SetRegionEnd bound to I.
                window.document.Project.RegionOfInterest.SetBeginFrame(window.document.CurrentFrame);
                e.Handled = true;
            }
        }
    }
}
