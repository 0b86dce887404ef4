/*
 * Helper types nested in MainWindow3. TimelineCommands forwards open requests to abaz, passing
 * abba. ExportContext carries an export's file path and window into its completion callback.
 * HandPoseSource turns hand-pose MRU entries into menu items whose clicks report the clicked
 * timeline clip. ExtensionMatcher tests a file name's suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using evveTix.CharacterAnimation;
using dorvoVio.MruList;

namespace App.Views {
    internal sealed partial class MainWindow3 {
        private sealed partial class TimelineCommands {
            public void OpenProfile() {
                abaz.aary.OpenProfileFile(abba);
            }

            public void OpenProject() {
                abaz.LoadProjectFromPath(abba);
            }

            public void OpenPose() {
                abaz.LoadPose(abba);
            }
        }

        private sealed class ExportContext {
            public string FilePath;
            public MainWindow3 Owner;

            /// <summary>
            /// The resize lock is released whether or not the export succeeded. The options prompt
            /// is queued with BeginInvoke, so it runs later on the window's dispatcher rather than
            /// inside this callback.
            /// </summary>
            public void OnFinished(bool succeeded) {
                Owner.ReleaseResizeLock();
                if (succeeded) {
                    Owner.Dispatcher.BeginInvoke(new Action(ShowOptions), new object[0]);
                }
            }

            public void ShowOptions() {
                Owner.ShowOpenFileOptions(FilePath);
            }
        }

        private sealed class HandPoseSource : IMenuItemSource {
            private readonly MruListStore<HandPoseMruListEntry> mruList;
            private readonly Action<TimelineClip, HandPoseMruListEntry> onSelected;

            public HandPoseSource(MruListStore<HandPoseMruListEntry> mruList, Action<TimelineClip, HandPoseMruListEntry> onSelected) {
                this.mruList = mruList;
                this.onSelected = onSelected;
            }

            public IEnumerable<MenuItem> GetMenuItems() {
                // The temporary ContextMenu only supplies an ItemCollection for fde to fill.
                var menu = new ContextMenu();
                mruList.fde(menu.Items, (item, entry) => {
                    // The clip is looked up on the item's DataContext, then its Tag, then the same
                    // two on its parent. It can still be null when passed to onSelected.
                    TimelineClip clip = item.DataContext as TimelineClip ?? item.Tag as TimelineClip;
                    if (clip == null) {
                        var parent = item.Parent as FrameworkElement;
                        if (parent != null) {
                            clip = parent.DataContext as TimelineClip ?? parent.Tag as TimelineClip;
                        }
                    }
                    onSelected(clip, entry);
                }, int.MaxValue);
                MenuItem[] items = menu.Items.Cast<MenuItem>().ToArray();
                // Clearing the collection detaches the items from the temporary menu, so the
                // caller can add them to another menu.
                menu.Items.Clear();
                return items;
            }
        }

        private sealed class ExtensionMatcher {
            public string FileName;

            /// <summary>
            /// The comparison ignores case and culture, so "Pose.VPD" matches ".vpd". Any suffix
            /// counts, even one without a dot.
            /// </summary>
            public bool Matches(string extension) {
                return FileName.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
