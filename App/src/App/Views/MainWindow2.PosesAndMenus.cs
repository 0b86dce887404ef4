namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.IO;

    using cytaRia;

    using MruList = ixmeDex.MruList;
    using PoseData = evveTix.CharacterAnimation.PoseData;
    using TimelineClip = evveTix.CharacterAnimation.TimelineClip;
    using Camera = evveTix.Optics.Camera;

    internal sealed partial class MainWindow2 : ExportWindow
    {
        #region Loading and Saving hand poses
        /// <summary>
        /// Loads a pose, copies it to the clipboard and records it in a recent list. On a load or
        /// copy failure, the error is shown and nothing is remembered.
        /// </summary>
        private void OpenPoseFile(string fileName)
        {
            PoseData poseData = new PoseData();
            
            try
            {
                poseData.LoadFromXml(fileName);
                CopyPoseToClipboard(poseData);
            }
            catch (Exception exc)
            {
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586651),
                    ResourceStrings4.GetString(-194587060) + fileName + ResourceStrings4.GetString(-194570251) + exc.UnwrapOne().Message);
                return;
            }

            RememberPose(fileName, poseData);

            global::MessageDialog.ShowInformation(this, ResourceStrings4.GetString(-194586651), ResourceStrings4.GetString(-194587027));
        }

        private void SavePoseAs(object sender, RoutedEventArgs e)
        {
            // There is nothing to save when the clipboard holds no pose, so the user only hears a
            // beep.
            PoseData poseData = GetPoseFromClipboard();
            if (poseData == null)
            {
                Console.Beep();
                return;
            }

            bool? result;
            string fileName;
            using (FileSaveDialogWrapper ty = FileSaveDialogWrapper.Create<FileType>(FileTypeRegistry2.AllFileTypes, ResourceStrings4.GetString(-194586968)))
            {
                result = ty.ShowDialog(this);
                // The file name is read before the dialog wrapper is disposed. It is only used
                // when the dialog returned true.
                fileName = ty.GetFileName();
            }

            // A null or false result means the dialog was cancelled.
            if (result != true)
                return;

            try
            {
                poseData.SaveAsXml(fileName);
            }
            catch (Exception exc)
            {
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586929), 
                    ResourceStrings4.GetString(-194586921) + fileName + Environment.NewLine + exc.UnwrapOne().Message);
                return;
            }

            RememberPose(fileName, poseData);
        }

        private void ApplyHandPose(TimelineClip clip, MruList.HandPoseMruListEntry entry, bool isRightHand)
        {
            if (!entry.FileExists)
            {
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586889), ResourceStrings4.GetString(-194584845) + entry.FilePath);
                (isRightHand ? recentHandPoses : _leftHandMruList).Remove(entry.FilePath);
                return;
            }

            PoseData poseData = new PoseData();
            try
            {
                poseData.LoadFromXml(entry.FilePath);
            }
            catch (Exception exc)
            {
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586889),
                    ResourceStrings4.GetString(-194587060) + entry.FilePath + Environment.NewLine + exc.UnwrapOne().Message);
                return;
            }

            // A right-hand pose is accepted only when it holds no bones outside the left-hand
            // test, and a left-hand pose only when the mirror test passes. Any other file is
            // rejected with an error below and is not added to a recent list.
            if (isRightHand && BoneHierarchyExtensions.AllBonesExceptLeftHand(poseData, session.Character3D)
                || !isRightHand && BoneHierarchyExtensions.AllBonesExceptRightHand(poseData, session.Character3D))
            {
                // With a clip, the pose is applied at the clip's last frame. Without one, it goes
                // to whatever frame is current.
                if (clip != null)
                {
                    session.CurrentFrame = clip.EndFrame;
                }
                session.ApplyPoseData(poseData);
                RememberHandPose(isRightHand ? recentHandPoses : _leftHandMruList, entry.FilePath);
                return;
            }

            global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194586889), ResourceStrings4.GetString(-194588398));
        }

        #region Add pose to MruList lists
        /// <summary>
        /// Sorts a loaded or saved pose into the right-hand list, the left-hand list, or the
        /// general recent-file list. The order of the checks decides which list wins when a pose
        /// satisfies both hand tests: the right-hand list comes first.
        /// </summary>
        private void RememberPose(string filePath, PoseData poseData)
        {
            if (BoneHierarchyExtensions.AllBonesExceptLeftHand(poseData, session.Character3D))
            {
                RememberHandPose(recentHandPoses, filePath);
            }
            else if (BoneHierarchyExtensions.AllBonesExceptRightHand(poseData, session.Character3D))
            {
                RememberHandPose(_leftHandMruList, filePath);
            }
            else
            {
                RememberRecentFile(filePath);
            }
        }

        private void RememberRecentFile(string filePath)
        {
            MruList.MruListEntry MruListEntry_ = new MruList.MruListEntry
                {
                    FilePath = filePath
                };

            // Remove and then Add moves an existing path to the front instead of listing it twice.
            _privateMruList.Remove(filePath);
            _privateMruList.Add(MruListEntry_);
        }

        private static void RememberHandPose(RecentFileList<MruList.HandPoseMruListEntry> handPosesList, string filePath)
        {
            MruList.HandPoseMruListEntry MruListEntry_ = new MruList.HandPoseMruListEntry
            {
                FilePath = filePath
            };

            // As with the general list, this de-duplicates by path so a reused pose appears once,
            // as the newest entry.
            handPosesList.Remove(filePath);
            handPosesList.Add(MruListEntry_);
        }
        #endregion

        #region Fill MruLists with predefined and last used hand poses
        private void BindHandPoseSources()
        {
            // Add recently used poses to timeline context menus
            PosePanel.RHandCustomPosesSource = new HandPoseDispatcher(recentHandPoses, ApplyHandPoseToClip);
            PosePanel.LHandCustomPosesSource = new HandPoseDispatcher(_leftHandMruList, RemoveHandPoseFromClip);
        }

        #region Create lists of predefined pose menu items
        private void ShowRightHandMenu(object sender, RoutedEventArgs e)
        {
            FillContextMenu((ContextMenu)sender, PosePanel.MenuItemsForPredefinedRHand);
        }

        private void ShowLeftHandMenu(object sender, RoutedEventArgs e)
        {
            FillContextMenu((ContextMenu)sender, PosePanel.MenuItemsForPredefinedLHand);
        }

        /// <summary>
        /// Replaces the menu's contents with the given items each time it opens.
        /// </summary>
        private static void FillContextMenu(ContextMenu menu, IEnumerable<FrameworkElement> handPosesMenuItems)
        {
            menu.Items.Clear();

            foreach (var menuItem in handPosesMenuItems)
            {
                menu.Items.Add(menuItem);
            }
        }
        #endregion
        #endregion
        #endregion

        #region Global Mouse and Keyboard events
        /// <summary>
        /// Every mouse button, key press and window activation calls ResetSelection before the
        /// normal handling runs.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            ResetSelection();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            ResetSelection();
            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            ResetSelection();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Deferred to Input priority so the reset runs after activation has finished, not in
            // the middle of it.
            Dispatcher.BeginInvoke(new Action(ResetSelection), DispatcherPriority.Input);
            base.OnActivated(e);
        }
        #endregion
        #region Shortcuts
        private void OnUndoClick(object sender, RoutedEventArgs e)
        {
            if (session != null && session.TryUndo())
            {
                UpdateViewChecks();
            }
            else
            {
                Console.Beep();
            }
        }

        private void OnRedoClick(object sender, RoutedEventArgs e)
        {
            if (session != null && session.TryRedo())
            {
                UpdateViewChecks();
            }
            else
            {
                Console.Beep();
            }
        }

        /// <summary>
        /// Re-checks the camera toolbar radio button whose position among the RadioButtons matches
        /// acrx. Non-radio items are skipped and do not advance the index.
        /// </summary>
        private void UpdateViewChecks()
        {
            if (session != null && session.Project != null && session.Project.GetCameras() != null)
            {
                int idx = 0;
                foreach (var item in cameraToolBar.Items)
                {
                    var radioButton_ = item as System.Windows.Controls.RadioButton;
                    if (radioButton_ == null)
                        continue;

                    // The counter only advances for radio buttons, so separators and other items
                    // do not shift the match.
                    radioButton_.IsChecked = (idx++ == session.Project.currentMarkerIndex);
                }
            }
        }

        private void CanUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            // A missing session disables the command instead of throwing.
            e.CanExecute = session != null ? session.IsUndoAvailable : false;
            e.Handled = true;
        }

        private void CanRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = session != null ? session.IsRedoAvailable : false;
            e.Handled = true;
        }

        private void ResetSelection()
        {
            if (session != null)
                session.ResetUndoHistory();
        }

        private void HandleNoOpClick(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Saving and Restoring of Layout
        private void RestoreColumnWidth()
        {
            var column = mainTabControl.Parent as Grid;
            int index = Grid.GetColumn(mainTabControl);
            // The current XAML width serves as the default when the registry holds no saved value.
            GridLength w = column.ColumnDefinitions[index].Width;

            int newWidth = cytaRia.RegistryHelper.RestoreInt32Value(
                ResourceStrings4.GetString(-194588347), (int)w.Value);
            column.ColumnDefinitions[index].Width = new GridLength(newWidth);
        }

        private void SaveColumnWidth(object sender, EventArgs e)
        {
            if (mainTabControl != null)
            {
                var col = Grid.GetColumn(mainTabControl);
                var column = mainTabControl.Parent as Grid;

                if (column != null)
                {
                    // Guards against the column index being out of range before the width is read.
                    if (column.ColumnDefinitions != null && column.ColumnDefinitions.Count > col)
                    {
                        // ActualWidth is a double and is truncated to whole pixels for storage.
                        int width = (int)column.ColumnDefinitions[col].ActualWidth;
                        cytaRia.RegistryHelper.StoreValueForCurrentUser(
                            ResourceStrings4.GetString(-194588347), width);
                    }
                }
            }
        }

        private void AdjustColumnMaxWidth(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                Grid grid = (Grid)sender;
                // The panel may take at most half the grid width, but never less than its own
                // MinWidth. For an 800-pixel grid with MinWidth 200, MaxWidth becomes 400. For a
                // 300-pixel grid, it stays at 200.
                grid.ColumnDefinitions[1].MaxWidth = Math.Max(grid.ColumnDefinitions[1].MinWidth, e.NewSize.Width / 2);
            }
        }

        private void ForwardEvent(object sender, RoutedEventArgs e)
        {
            ScriptEngine engine = ResourceLoader.GetInvoker();
            Stream script = ResourceLoader.GetResourceStream();
            engine.een(script, "*4E;bYd(Lu", new object[] { this, sender, e });
        }

        private void SyncRecentFiles()
        {
            zensaNix.WindowsRecentFilesList.Sync(_mruList.GetFileNames());
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region View resolution
        /// <summary>
        /// Takes the resolution from the first camera of acst() when that list exists and its first
        /// entry is non-null. Otherwise it falls back to the first camera of acsr(). Neither list
        /// is checked for being empty.
        /// </summary>
        private void ApplyCameraResolution(object sender, RoutedEventArgs e)
        {
            Camera camera = session.Project.GetCameraList() != null && session.Project.GetCameraList()[0] != null
                ? session.Project.GetCameraList()[0]
                : session.Project.GetCameras()[0];
            ResizeToResolution(camera.ResolutionWidth, camera.ResolutionHeight);
        }

        private void Set720pClick(object sender, RoutedEventArgs e)
        {
            ResizeToResolution(1280, 720);
        }

        private void Set1080pClick(object sender, RoutedEventArgs e)
        {
            ResizeToResolution(1920, 1080);
        }

        /// <summary>
        /// Sizes the window so that the view column and row end up at exactly width by height
        /// pixels. The window is first restored from the maximized state, because Width and Height
        /// have no effect while maximized. The delta pass runs twice because adding the difference
        /// once can reflow other parts of the layout and change the column or row size again. With
        /// a 1000-pixel column and a target of 1280, the first pass adds 280 to Width, and the
        /// second pass adds whatever difference is left after UpdateLayout.
        /// </summary>
        private void ResizeToResolution(int width, int height)
        {
            ColumnDefinition column = sideColumn;
            RowDefinition row = bottomRow;
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            // ActualWidth and ActualHeight are only current after a layout pass, so the deltas
            // below must be taken after this call.
            UpdateLayout();
            Width += width - column.ActualWidth;
            Height += height - row.ActualHeight;
            ResizeMode = ResizeMode.CanResize;
            UpdateLayout();
            // Second correction pass that absorbs any size change caused by the first resize.
            Width += width - column.ActualWidth;
            Height += height - row.ActualHeight;
            ResizeMode = ResizeMode.CanResize;
            UpdateLayout();
        }
        #endregion
        #region Display menus
        /// <summary>
        /// Adds one checkable item per value, checked where isChecked returns true. With inPlace
        /// set, the items are appended after whatever the menu already holds. Otherwise, the menu
        /// is cleared first.
        /// </summary>
        private void BuildChoiceMenu<T>(MenuItem menu, IEnumerable<(T Value, string Header)> items, Func<T, bool> isChecked, Action<T> handler, bool inPlace)
        {
            if (!inPlace)
            {
                menu.Items.Clear();
            }

            foreach (var (value, header) in items)
            {
                var item = new MenuItem
                {
                    Header = header,
                    IsCheckable = true,
                    IsChecked = isChecked(value)
                };
                // The lambda captures the deconstructed value of this iteration, so each item
                // passes its own value to the handler.
                item.Click += (_sender, _e) => handler(value);
                menu.Items.Add(item);
            }
        }

        private void BuildValueMenu<T>(MenuItem menu, IEnumerable<(T Value, string Header)> items, T current, Action<T> handler, bool inPlace)
        {
            // Marks the item equal to current, using the default equality for T.
            BuildChoiceMenu(menu, items, value => EqualityComparer<T>.Default.Equals(value, current), handler, inPlace);
        }

        /// <summary>
        /// The menu is rebuilt each time it is opened, so the check marks reflect the present
        /// skeleton, display and color settings.
        /// </summary>
        private void BuildDisplayMenu(object _sender, RoutedEventArgs _e)
        {
            var item = (MenuItem)_sender;
            item.Items.Clear();
            item.Items.Add(new TextBlock
                {
                    Text = ResourceStrings4.GetString(-194588330),
                    FontWeight = FontWeight.FromOpenTypeWeight(600),
                    IsEnabled = false
                });
            item.Items.Add(new Separator());

            var skeletonModes = new List<(CharacterViewport.DnnSkeletonMode Type, string Header)>
            {
                (CharacterViewport.DnnSkeletonMode.None, ResourceStrings4.GetString(-194588294)),
                (CharacterViewport.DnnSkeletonMode.Pose2D, ResourceStrings4.GetString(-194588299)),
                (CharacterViewport.DnnSkeletonMode.Pose3D, ResourceStrings4.GetString(-194588286)),
                (CharacterViewport.DnnSkeletonMode.Combined, ResourceStrings4.GetString(-194588270))
            };
            // The three depth modes are each inserted at index 2, so after the inserts they read
            // Depth3D, Depth2D, DepthFused. They sit between Pose2D and Pose3D.
            if (session.Scene.IsDepthVideo)
            {
                skeletonModes.Insert(2, (CharacterViewport.DnnSkeletonMode.DepthFused, ResourceStrings4.GetString(-194588242)));
                skeletonModes.Insert(2, (CharacterViewport.DnnSkeletonMode.Depth2D, ResourceStrings4.GetString(-194588225)));
                skeletonModes.Insert(2, (CharacterViewport.DnnSkeletonMode.Depth3D, ResourceStrings4.GetString(-194588222)));
            }
            // inPlace is true here so the headers and separators added above are kept.
            BuildValueMenu(item, skeletonModes, session.DnnSkeleton, SetSkeletonData, inPlace: true);

            item.Items.Add(new Separator());
            item.Items.Add(new TextBlock
                {
                    Text = ResourceStrings4.GetString(-194588177),
                    FontWeight = FontWeight.FromOpenTypeWeight(600),
                    IsEnabled = false
                });
            item.Items.Add(new Separator());

            var displayModes = new (CharacterViewport.SkeletonDisplayMode Type, string Header)[]
            {
                (CharacterViewport.SkeletonDisplayMode.None, ResourceStrings4.GetString(-194588294)),
                (CharacterViewport.SkeletonDisplayMode.Skeleton, ResourceStrings4.GetString(-194588169)),
                (CharacterViewport.SkeletonDisplayMode.SkeletonAndJoints, ResourceStrings4.GetString(-194588646))
            };
            BuildValueMenu(item, displayModes, session.ShowSkeletonData, SetShowSkeletonData, inPlace: true);

            item.Items.Add(new Separator());

            var colorSchemes = new (CharacterViewport.SkeletonColorScheme Type, string Header)[]
                {
                    (CharacterViewport.SkeletonColorScheme.Default, ResourceStrings4.GetString(-194588629)),
                    (CharacterViewport.SkeletonColorScheme.BySide, ResourceStrings4.GetString(-194588621))
                };
            BuildValueMenu(item, colorSchemes, session.SkeletonColor, SetSkeletonColor, inPlace: true);
        }

        private void BuildResidualsMenu(object sender, RoutedEventArgs e)
        {
            // inPlace is false, so this menu holds only the residual choices, and earlier items
            // are replaced.
            BuildValueMenu(
                (MenuItem)sender,
                new (CharacterViewport.ResidualsDisplayMode Type, string Header)[]
                {
                    (CharacterViewport.ResidualsDisplayMode.None, ResourceStrings4.GetString(-194588294)),
                    (CharacterViewport.ResidualsDisplayMode.Shown, ResourceStrings4.GetString(-194588583)),
                    (CharacterViewport.ResidualsDisplayMode.Colored, ResourceStrings4.GetString(-194639395))
                },
                session.Scene.ShowResiduals,
                SetShowResiduals,
                inPlace: false
            );
        }

        private void OnResetViewClick2(object sender, RoutedEventArgs e)
        {
            RunOperationAsync();
        }
        #endregion
        #region direction
        private void ClearMovementDirection(object sender, RoutedEventArgs e)
        {
            if (session != null)
            {
                session.MovementDirectionValue = null;
            }
        }
        #endregion
    }
}
