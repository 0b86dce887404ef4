/*
 * Handles part of the main window's menus and input: sorting recent poses into lists, hand-pose
 * context menus, undo and redo, saving the side column's width, resizing the window to a camera
 * resolution, and checkable option menus for skeleton and residual display. Recent poses go to one
 * of three MRU collections depending on two aor checks against the document's character, and each
 * add calls qyl on the path before qym on a new entry. Each preview mouse-down, mouse-up and
 * key-down, and each window activation, calls document.ebm through CommitPendingEdits. Checkable
 * menus come from one generic helper that marks the item matching a current value and writes the
 * chosen value back on click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using cytaRia;

using System.Windows.Controls;
using System.Windows;

using System.Windows.Threading;
using evveTix.Optics;
using evveTix.CharacterAnimation;
using ixmeDex.MruList;
using zensaNix;

namespace ActorSetupWizard {
    internal sealed partial class MainWindow3 : NotifyingWindow {

        /// <summary>
        /// The first check that passes decides the list: ptd sends the path to recentHandPoses, pte
        /// to recentHandPosesAlt, and a pose matching neither goes to the general recent-file list,
        /// so a pose matching both lands only in the first.
        /// </summary>
        private void AddRecentPose(string path, PoseData pose) {
            if (aor.ptd(pose, document.Character3D)) {
                AddRecentHandPose(recentHandPoses, path);
                return;
            }
            if (aor.pte(pose, document.Character3D)) {
                AddRecentHandPose(recentHandPosesAlt, path);
                return;
            }
            AddRecentFile(path);
        }

        private void AddRecentFile(string path) {
            MruListEntry entry = new MruListEntry { FilePath = path };
            // qyl is called with the path before qym receives the new entry; AddRecentHandPose
            // keeps the same order for the hand-pose lists.
            recentFiles2.qyl(path);
            recentFiles2.qym(entry);
        }

        private static void AddRecentHandPose(MruCollection<HandPoseMruListEntry> list, string path) {
            HandPoseMruListEntry entry = new HandPoseMruListEntry { FilePath = path };
            list.qyl(path);
            list.qym(entry);
        }

        private void BindHandPoseSources() {
            // Right-hand poses pair recentHandPoses with ApplyClipHandPose, while left-hand poses
            // pair recentHandPosesAlt with ClearClipHandPose.
            aird.RHandCustomPosesSource = new HandPoseMenuBuilder(recentHandPoses, ApplyClipHandPose);
            aird.LHandCustomPosesSource = new HandPoseMenuBuilder(recentHandPosesAlt, ClearClipHandPose);
        }

        private void OnRightHandMenuOpened(object sender, RoutedEventArgs e) {
            PopulateContextMenu((ContextMenu)sender, aird.MenuItemsForPredefinedRHand);
        }

        private void OnLeftHandMenuOpened(object sender, RoutedEventArgs e) {
            PopulateContextMenu((ContextMenu)sender, aird.MenuItemsForPredefinedLHand);
        }

        /// <summary>
        /// Clearing first lets the menu be rebuilt from the current items on every opening without
        /// keeping entries from an earlier opening.
        /// </summary>
        private static void PopulateContextMenu(ContextMenu menu, IEnumerable<FrameworkElement> items) {
            menu.Items.Clear();
            foreach (FrameworkElement item in items) {
                menu.Items.Add(item);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            // document.ebm runs before the base handler passes the event on, so controls react
            // only after it.
            CommitPendingEdits();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            CommitPendingEdits();
            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            CommitPendingEdits();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnActivated(EventArgs e) {
            // Queued at Input priority rather than called directly, so ebm runs after OnActivated
            // returns instead of inside it.
            Dispatcher.BeginInvoke(new Action(CommitPendingEdits), DispatcherPriority.Input);
            base.OnActivated(e);
        }

        private void OnUndoClick(object sender, RoutedEventArgs e) {
            // ebk returns a bool; on success the camera toolbar is re-synced, while a null
            // document or a false result gives a beep. Redo follows the same pattern with ebl.
            if (document != null && document.ebk()) {
                SyncCameraMenuChecks();
                return;
            }
            Console.Beep();
        }

        private void OnRedoClick(object sender, RoutedEventArgs e) {
            if (document != null && document.ebl()) {
                SyncCameraMenuChecks();
                return;
            }
            Console.Beep();
        }

        private void SyncCameraMenuChecks() {
            // Only RadioButton items advance the index, so with pkw equal to 1 the second
            // RadioButton is checked and all others cleared, whatever other controls sit between
            // them.
            if (document != null && document.Project != null && document.Project.plo() != null) {
                int index = 0;
                foreach (object item in CameraToolBar.Items) {
                    RadioButton button = item as RadioButton;
                    if (button == null) {
                        continue;
                    }
                    button.IsChecked = index++ == document.Project.pkw;
                }
            }
        }

        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e) {
            // Handled stops the routed query here; with no document both Undo and Redo report
            // disabled.
            e.CanExecute = document != null && document.IsUndoAvailable;
            e.Handled = true;
        }

        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = document != null && document.IsRedoAvailable;
            e.Handled = true;
        }

        private void CommitPendingEdits() {
            if (document != null) {
                document.ebm();
            }
        }

        private void OnEmptyClick(object sender, RoutedEventArgs e) {
        }

        private void RestoreColumnWidth() {
            int column = Grid.GetColumn(airk);
            Grid grid = (Grid)airk.Parent;
            // The width already on the column definition is the default passed to
            // RestoreInt32Value; the int cast drops any fraction.
            int defaultWidth = (int)grid.ColumnDefinitions[column].Width.Value;
            grid.ColumnDefinitions[column].Width = new GridLength(RegistryHelper.RestoreInt32Value(ResourceStrings4.GetString(-1721327032), defaultWidth));
        }

        private void SaveColumnWidth(object sender, EventArgs e) {
            if (airk != null) {
                int column = Grid.GetColumn(airk);
                Grid grid = airk.Parent as Grid;
                // Unlike RestoreColumnWidth, this checks for a null element, a non-Grid parent and
                // an out-of-range column, doing nothing instead of reading past them; ActualWidth
                // is truncated, so 312.6 is stored as 312.
                if (grid != null && grid.ColumnDefinitions != null && grid.ColumnDefinitions.Count > column) {
                    int width = (int)grid.ColumnDefinitions[column].ActualWidth;
                    RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-1721327032), width);
                }
            }
        }

        private void OnLayoutSizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.WidthChanged) {
                Grid grid = (Grid)sender;
                ColumnDefinition column = grid.ColumnDefinitions[1];
                // The second column may grow to half the grid's width but its limit never falls
                // below its MinWidth: a 900-pixel grid with MinWidth 200 gives MaxWidth 450, while
                // a 300-pixel grid gives 200.
                column.MaxWidth = Math.Max(grid.ColumnDefinitions[1].MinWidth, e.NewSize.Width / 2d);
            }
        }

        private void UpdateRecentFilesMenu() {
            // Reads recentFiles, a different collection from recentFiles2, which AddRecentFile
            // writes to.
            WindowsRecentFilesList.Sync(recentFiles.qys());
        }

        private void OnPlaceholderClick(object sender, RoutedEventArgs e) {
        }

        private void ApplyCameraResolution(object sender, RoutedEventArgs e) {
            // The first entry of plq is used when plq and that entry are non-null; otherwise the
            // first entry of plo.
            Camera camera = document.Project.plq() != null && document.Project.plq()[0] != null ? document.Project.plq()[0] : document.Project.plo()[0];
            ResizeToResolution(camera.ResolutionWidth, camera.ResolutionHeight);
        }

        private void Set720pClick(object sender, RoutedEventArgs e) {
            ResizeToResolution(1280, 720);
        }

        private void Set1080pClick(object sender, RoutedEventArgs e) {
            ResizeToResolution(1920, 1080);
        }

        private void ResizeToResolution(int width, int height) {
            ColumnDefinition column = LeftColumn;
            RowDefinition row = airi;
            // Leaving the maximized state first lets the Width and Height changes below take
            // effect.
            if (WindowState == WindowState.Maximized) {
                WindowState = WindowState.Normal;
            }
            // The correction is applied twice with a layout pass around each, so a second step
            // covers any change in the column or row size caused by the first: a target of 1280
            // with the column at 1000 adds 280, and if the column then measures 1270 another 10 is
            // added.
            UpdateLayout();
            Width += width - column.ActualWidth;
            Height += height - row.ActualHeight;
            ResizeMode = ResizeMode.CanResize;
            UpdateLayout();
            Width += width - column.ActualWidth;
            Height += height - row.ActualHeight;
            ResizeMode = ResizeMode.CanResize;
            UpdateLayout();
        }

        /// <summary>
        /// With append false the menu is emptied first; IsChecked is set from isChecked when each
        /// item is built.
        /// </summary>
        private void PopulateCheckableMenu<T>(MenuItem menu, IEnumerable<(T, string)> items, Func<T, bool> isChecked, Action<T> onSelect, bool append) {
            if (!append) {
                menu.Items.Clear();
            }
            foreach ((T value, string header) in items) {
                MenuItem item = new MenuItem { Header = header, IsCheckable = true, IsChecked = isChecked(value) };
                // value is a fresh variable on each iteration, so every handler passes its own
                // item's value to onSelect.
                item.Click += (s, e) => onSelect(value);
                menu.Items.Add(item);
            }
        }

        private void PopulateCheckableMenu<T>(MenuItem menu, IEnumerable<(T, string)> items, T current, Action<T> onSelect, bool append) {
            // An item is checked when it equals current under the default equality comparer, so
            // for these enums only the current member is marked.
            PopulateCheckableMenu<T>(menu, items, new Func<T, bool>(value => EqualityComparer<T>.Default.Equals(value, current)), onSelect, append);
        }

        private void BuildSkeletonMenu(object sender, RoutedEventArgs e) {
            MenuItem menu = (MenuItem)sender;
            // The menu is rebuilt from scratch here, which is why each PopulateCheckableMenu call
            // below appends; the disabled bold TextBlocks serve as section headings.
            menu.Items.Clear();
            menu.Items.Add(new TextBlock { Text = ResourceStrings4.GetString(-1721327015), FontWeight = FontWeight.FromOpenTypeWeight(600), IsEnabled = false });
            menu.Items.Add(new Separator());
            List<(SceneViewport.SkeletonNetwork, string)> networks = new List<(SceneViewport.SkeletonNetwork, string)> {
                (SceneViewport.SkeletonNetwork.None, ResourceStrings4.GetString(-1721326987)),
                (SceneViewport.SkeletonNetwork.Standard, ResourceStrings4.GetString(-1721326984)),
                (SceneViewport.SkeletonNetwork.Precise, ResourceStrings4.GetString(-1721327091)),
                (SceneViewport.SkeletonNetwork.Experimental, ResourceStrings4.GetString(-1721327075))
            };
            // Each insert at index 2 goes ahead of the previous one, so the order becomes None,
            // Standard, DepthColor, Depth, DepthPrecise, Precise, Experimental.
            if (document.Scene.IsDepthVideo) {
                networks.Insert(2, (SceneViewport.SkeletonNetwork.DepthPrecise, ResourceStrings4.GetString(-1721327071)));
                networks.Insert(2, (SceneViewport.SkeletonNetwork.Depth, ResourceStrings4.GetString(-1721327054)));
                networks.Insert(2, (SceneViewport.SkeletonNetwork.DepthColor, ResourceStrings4.GetString(-1721326643)));
            }
            PopulateCheckableMenu(menu, networks, document.DnnSkeleton, network => document.DnnSkeleton = network, true);
            menu.Items.Add(new Separator());
            menu.Items.Add(new TextBlock { Text = ResourceStrings4.GetString(-1721326622), FontWeight = FontWeight.FromOpenTypeWeight(600), IsEnabled = false });
            menu.Items.Add(new Separator());
            (Display.SkeletonDisplayMode, string)[] displayModes = new[] {
                (Display.SkeletonDisplayMode.None, ResourceStrings4.GetString(-1721326987)),
                (Display.SkeletonDisplayMode.Skeleton, ResourceStrings4.GetString(-1721326598)),
                (Display.SkeletonDisplayMode.Keypoints, ResourceStrings4.GetString(-1721326699))
            };
            // Display mode is set through SetSkeletonDisplay rather than by direct assignment as
            // in the network and color sections.
            PopulateCheckableMenu(menu, displayModes, document.ShowSkeletonData, new Action<Display.SkeletonDisplayMode>(SetSkeletonDisplay), true);
            menu.Items.Add(new Separator());
            (SceneViewport.SkeletonColorMode, string)[] colorModes = new[] {
                (SceneViewport.SkeletonColorMode.Default, ResourceStrings4.GetString(-1721326682)),
                (SceneViewport.SkeletonColorMode.ByConfidence, ResourceStrings4.GetString(-1721326658))
            };
            PopulateCheckableMenu(menu, colorModes, document.SkeletonColor, color => document.SkeletonColor = color, true);
        }

        private void BuildResidualsMenu(object sender, RoutedEventArgs e) {
            (SceneViewport.ResidualsMode, string)[] modes = new[] {
                (SceneViewport.ResidualsMode.None, ResourceStrings4.GetString(-1721326987)),
                (SceneViewport.ResidualsMode.Markers, ResourceStrings4.GetString(-1721326764)),
                (SceneViewport.ResidualsMode.All, ResourceStrings4.GetString(-1721339839))
            };
            // append is false here, so this menu's items are replaced on every call.
            PopulateCheckableMenu((MenuItem)sender, modes, document.Scene.ShowResiduals, mode => document.Scene.ShowResiduals = mode, false);
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e) {
            // Refresh reruns the open-template action.
            OnOpenTemplateClick();
        }
    }
}
