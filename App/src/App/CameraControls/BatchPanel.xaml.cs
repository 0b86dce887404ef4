/*
 * Code-behind for a WPF panel that edits a batch held in a BatchViewModel taken from the
 * DataContext. Button, menu and hyperlink handlers check their inputs, beep on anything missing
 * and otherwise forward to the view model: opening, saving and exporting files, starting
 * recording, and removing or refreshing items. Removal and refresh are shown as short collapse
 * animations, and the view model is changed only when an animation completes; a shared field lets
 * just one such animation run at a time. After most batch operations the batch and project paths
 * are written to per-user settings, and they are read back once the DataContext first yields a
 * view model.
 */
namespace App.CameraControls
{
    using cytaRia;
    using evveTix.Hint;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// BatchPanel.xaml 的交互逻辑
    /// </summary>
    public sealed partial class BatchPanel : UserControl
    {
        /// <summary>
        /// Collapse animation now running, or null when idle. SessionCollapseItem and
        /// onSessionItemRemove start a new one only while this is null and clear it in the
        /// Completed handler, so a second click during an animation just beeps.
        /// </summary>
        DoubleAnimation dashAnimation;

        /// <summary>
        /// The button whose hint popup was shown last; onHintItemPreviewMouseDown compares it with
        /// the clicked sender to decide whether a click should close the open popup.
        /// </summary>
        object hintForAnimation;

        /// <summary>
        /// Popup returned by HintPopup.Show in onHintItemUpdate; cleared when
        /// onHintItemPreviewMouseDown closes it.
        /// </summary>
        HintPopup hintInfo;

        /// <summary>
        /// Becomes true after sessionPositionRestore succeeds, so saved paths are applied to the
        /// view model only once.
        /// </summary>
        bool ifReadyToStore = false;

        public BatchPanel()
        {
            InitializeComponent();
            // The main window may not exist yet when the control is built; the Closing hook is
            // attached only if it does, and it saves the current paths when the window closes.
            MainWindow mv = MainWindow;
            if (mv != null)
            {
                mv.Closing += (window, args) => { sessionPositionSave(); };
            }
        }

        private void onInitializeProject(object sender, System.Windows.RoutedEventArgs e)
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            // Paths are saved after the project is initialized, so they reflect the new state.
            session.InitializeProject();
            sessionPositionSave();
        }

        private void onStartRecordingFromNew(object sender, System.Windows.RoutedEventArgs e)
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            bool? retVal;
            string pathname;
            // Choosing a batch file only hands the path to OpenBatchFile; Cancel or a closed
            // dialog returns without doing anything.
            using (FileOpenDialog dlg = FileOpenDialog.Create(AppConstants.BatchFileType, ResourceStrings.GetString(563291456)))
            {
                retVal = dlg.ShowDialog(MainWindow);
                pathname = dlg.GetFileName();
            }
            if (retVal != true)
            {
                return;
            }
            OpenBatchFile(pathname);
        }

        /// <summary>
        /// 从文件打开批处理
        /// </summary>
        /// <param name="pathName"></param>
        internal void OpenBatchFile(string pathName)
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            try
            {
                // BusyCursorScope shows the wait cursor during the load and restores the previous
                // cursor even if LoadBatch throws.
                using (new BusyCursorScope())
                {
                    session.LoadBatch(pathName);
                    // Runs only when the load succeeds, because an exception skips straight to the
                    // catch block.
                    sessionPositionSave();
                }
            }
            catch (Exception e)
            {
                // A load failure is shown to the user with the path and the exception message
                // rather than being passed up to the caller.
                DialogService.ShowMessage(ResourceStrings.GetString(563254513), ResourceStrings.GetString(563291448) + pathName + ResourceStrings.GetString(563261960) + e.Message);
            }
        }

        private void onStartRecordingFromBatch(object sender, System.Windows.RoutedEventArgs e)
        {
            const bool flag = true;
            BatchViewModel session = Session;
            // Writes the current batch to a file of the user's choice; an empty batch beeps
            // instead of opening the dialog.
            if (null == session || !session.IsNotEmpty)
            {
                System.Console.Beep();
                return;
            }
            bool? retVal;
            string pathname;
            using (FileSaveDialog dlg = FileSaveDialog.Create(AppConstants.BatchFileType, ResourceStrings.GetString(563291402)))
            {
                // The dialog opens at the batch's current path.
                dlg.SetInitialPath(session.BatchPathname);
                retVal = dlg.ShowDialog(MainWindow);
                pathname = dlg.GetFileName();
            }
            // flag is the constant true, so anything other than confirmation, including a null
            // result, returns here.
            if (retVal != flag)
            {
                return;
            }
            try
            {
                using (new BusyCursorScope())
                {
                    session.SaveBatchAs(pathname);
                    sessionPositionSave();
                }
            }
            catch (Exception err)
            {
                DialogService.ShowMessage(ResourceStrings.GetString(563254513), ResourceStrings.GetString(563291618) + pathname + ResourceStrings.GetString(563261960) + err.Message);
            }
        }

        /// <summary>
        /// 转到录制现场
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onGotoMocapSite(object sender, System.Windows.RoutedEventArgs e)
        {
            StartRecording();
        }

        /// <summary>
        /// 转到录制现场
        /// </summary>
        internal void StartRecording()
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            // The view model is asked to go to the recording site first; the confirmation callback
            // is installed only when the view model reports that it is recording.
            session.GotoMocapSite();
            if (session.IsInRecording)
            {
                // Callback the view model calls with a file name before a recording. It maps the
                // dialog choice to true for the first button, false for the second, and null for
                // the third button or a dismissed dialog. Session is read again inside because the
                // DataContext may have changed since this was installed.
                session.RequestUserRecord = (filename) =>
                {
                    BatchViewModel session1 = Session;
                    if (null == session1)
                    {
                        return false;
                    }
                    bool showingOutputEditor = null != session1.Studio.Project && session1.Studio.Project.IsShowingOutput();
                    DialogService.ConfirmDialogBuilder inParams = new DialogService.ConfirmDialogBuilder();
                    inParams.SetOwner(MainWindow);
                    inParams.SetCaption(ResourceStrings.GetString(563291593));
                    inParams.SetText(string.Format(ResourceStrings.GetString(563291615), filename));
                    inParams.SetInstruction(ResourceStrings.GetString(563291567));
                    inParams.GetButtons().Add(DialogService.DialogButton.CreateDefault(ResourceStrings.GetString(563296842), ResourceStrings.GetString(563296863)));
                    inParams.GetButtons().Add(new DialogService.DialogButton(ResourceStrings.GetString(563297001), ResourceStrings.GetString(563296999)));
                    inParams.GetButtons().Add(new DialogService.DialogButton(ResourceStrings.GetString(563222356), ResourceStrings.GetString(563222307)));
                    // With no project or no output shown, the first button is disabled and a
                    // warning footer is added, so only the second or third choice can be made.
                    if (!showingOutputEditor)
                    {
                        inParams.GetButtons()[0].IsEnabled = false;
                        inParams.SetFooterText(ResourceStrings.GetString(563296957));
                        inParams.SetFooterIcon(DialogService.DialogIconKind.Warning);
                    }
                    int? choice = DialogService.ShowDialog(inParams);
                    bool? retVal2;
                    if (choice == 0)
                    {
                        retVal2 = true;
                    }
                    else if (choice == 1)
                    {
                        retVal2 = false;
                    }
                    else
                    {
                        retVal2 = null;
                    }
                    if (retVal2 == true)
                    {
                        // The panel's tab is brought forward, and the recording is posted at
                        // SystemIdle priority so it runs only after the dispatcher has done its
                        // higher-priority work, such as handling the tab change.
                        MainWindow.SelectTabForElement(this);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BatchViewModel session2 = Session;
                            if (null != session2)
                            {
                                using (new BusyCursorScope())
                                {
                                    BusyActionRunner.Run(session2.Studio.Record, ResourceStrings.GetString(563297028), true, false);
                                }
                            }
                            // Runs even when the session has gone, and scrolls and animates the
                            // newest item.
                            SessionFocusIntoView();
                        }), DispatcherPriority.SystemIdle);
                    }
                    return retVal2;
                };
            }
            sessionPositionSave();
        }

        /// <summary>
        /// 让选中条目滚动到视野
        /// </summary>
        private void SessionFocusIntoView()
        {
            // Scrolls to the bottom and fades in the last item, which is treated as the selected
            // one. An empty list stops after the scroll.
            scrHint.Focus();
            scrHint.ScrollToBottom();
            BatchViewModel session = Session;
            if (null == session)
            {
                return;
            }
            int iSelIndex = session.Items.Count - 1;
            if (iSelIndex < 0)
            {
                return;
            }

            var border = SessionGetItemBorder(iSelIndex);

            if (null != border)
            {
                var toggleButton = SessionFindVisualChild<ToggleCheckBox>(border);
                DoubleAnimation FadeIn = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                    AccelerationRatio = 0.5
                };
                if (null != toggleButton)
                {
                    // The item's toggle is checked at the end of the fade only if the item has
                    // more than one detail entry, so a single entry stays collapsed.
                    if (session.GetItemDetails(session.Items[iSelIndex]).Length > 1)
                    {
                        FadeIn.Completed += (object o, System.EventArgs e2) => { toggleButton.IsChecked = true; };
                    }
                }
                border.BeginAnimation(UIElement.OpacityProperty, FadeIn);
            }
        }

        /// <summary>
        /// 获取会话中指定元素的包围边框
        /// </summary>
        /// <param name="iSelIndex"></param>
        /// <returns></returns>
        private Border SessionGetItemBorder(int iSelIndex)
        {
            // Returns the first visual child of the item's container when that child is a Border.
            // Gives null for an index outside the list, for a container not generated yet, or for
            // a container with no children.
            if (iSelIndex < 0 || iSelIndex >= viewBoxJobItems.Items.Count)
            {
                return null;
            }
            DependencyObject parent = viewBoxJobItems.ItemContainerGenerator.ContainerFromIndex(iSelIndex);
            if (null == parent)
            {
                return null;
            }
            if (VisualTreeHelper.GetChildrenCount(parent) <= 0)
            {
                return null;
            }
            return VisualTreeHelper.GetChild(parent, 0) as Border;
        }

        /// <summary>
        /// 泛型辅助，寻找符合条件的子控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        private static T SessionFindVisualChild<T>(DependencyObject parent)
        where T : DependencyObject
        {
            // Depth-first search that checks the node itself before its children, in child order,
            // and returns the first match or null.
            if (null == parent)
            {
                return null;
            }
            if (parent is T)
            {
                return (T)parent;
            }
            int coint = VisualTreeHelper.GetChildrenCount(parent);
            for (int index = 0; index < coint; ++index)
            {
                T retVal = SessionFindVisualChild<T>(VisualTreeHelper.GetChild(parent, index));
                if (null != retVal)
                {
                    return retVal;
                }
            }
            return null;
        }

        private static BatchItem SessionGetItemHintInfo(object sender)
        {
            // Each item control holds its BatchItem in Tag; any other sender or tag gives null.
            FrameworkElement element = sender as FrameworkElement;
            if (null == element)
            {
                return null;
            }
            return element.Tag as BatchItem;
        }

        private void onSessionItemRefresh(object sender, System.Windows.RoutedEventArgs e)
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            // Refresh animates the border one place before the item, and it runs only once the
            // item's output project has been exported. For example, sequence number 3 collapses
            // the border at index 2, while sequence number 0 gives index -1 and only beeps. When
            // the animation ends, AddHintOutput receives the item.
            SessionCollapseItem(sender, -1, (item) => (null != item) && item.OutputProjectFileExported, session.AddHintOutput);
        }

        private void onSessionItemDelete(object sender, System.Windows.RoutedEventArgs e)
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            // Delete animates the item's own border (offset 0), only once its output project file
            // has been removed, and then passes the item to ResetHintOutput.
            SessionCollapseItem(sender,
                                0,
                                (item) => (null != item) && item.OutputProjectFileRemoved,
                                session.ResetHintOutput);
        }

        /// <summary>
        /// Collapses the border at the item's sequence number plus offset, from its current height
        /// to 0 over 0.3 s, and calls onCollapsed when the animation finishes. Any failed check
        /// (animation already running, no item, canCollapse false, negative index, no border) falls
        /// through to a single beep.
        /// </summary>
        private void SessionCollapseItem(object sender, int offset, Func<BatchItem, bool> canCollapse, Action<BatchItem> onCollapsed)
        {
            if (null == dashAnimation)
            {
                BatchItem item = SessionGetItemHintInfo(sender);
                if (null != item && canCollapse(item))
                {
                    int index = item.GetSequenceNumber();
                    if (index >= 0 && index + offset >= 0)
                    {
                        Border border = SessionGetItemBorder(index + offset);
                        if (null != border)
                        {
                            dashAnimation = new DoubleAnimation
                            {
                                From = border.ActualHeight,
                                To = 0,
                                AccelerationRatio = 0.5,
                                Duration = new Duration(TimeSpan.FromSeconds(0.3))
                            };
                            dashAnimation.Completed += (object s, System.EventArgs a) =>
                            {
                                // The callback runs before the field is cleared, so another
                                // collapse cannot start while the callback is still running.
                                onCollapsed(item);
                                dashAnimation = null;
                            };
                            border.BeginAnimation(FrameworkElement.HeightProperty, dashAnimation);
                            return;
                        }
                    }
                }
            }
            System.Console.Beep();
        }

        private void onSessionItemRemove(object sender, RoutedEventArgs e)
        {
            BatchViewModel session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            if (null == dashAnimation)
            {
                BatchItem hintInfo = SessionGetItemHintInfo(sender);
                if (null != hintInfo)
                {
                    Border border = SessionGetItemBorder(hintInfo.GetSequenceNumber());
                    if (null != border)
                    {
                        // Fades and shrinks the item together and deletes it from the view model
                        // only when the fade completes. The height animation copies the fade's
                        // acceleration and duration so that both end together, but only the fade's
                        // Completed handler deletes the item and clears the field.
                        dashAnimation = new DoubleAnimation
                        {
                            From = 1,
                            To = 0,
                            AccelerationRatio = 0.5,
                            Duration = new Duration(TimeSpan.FromSeconds(0.3))
                        };
                        dashAnimation.Completed += (object s, System.EventArgs a) =>
                        {
                            session.DeleteItem(hintInfo);
                            dashAnimation = null;
                        };
                        border.BeginAnimation(UIElement.OpacityProperty, dashAnimation);
                        border.BeginAnimation(FrameworkElement.HeightProperty, new DoubleAnimation
                        {
                            From = border.ActualHeight,
                            To = 0,
                            AccelerationRatio = dashAnimation.AccelerationRatio,
                            Duration = dashAnimation.Duration
                        });
                        return;
                    }
                }
            }
            System.Console.Beep();
        }

        private void onSessionItemExport(object sender, RoutedEventArgs e)
        {
            bool flag = true;
            BatchItem hintInfo = SessionGetItemHintInfo(sender);
            BatchViewModel session = Session;
            if (null == hintInfo || null == session)
            {
                System.Console.Beep();
                return;
            }
            bool? retVal;
            string outFilename;
            // The save dialog's file type comes from the extension of the item's output project
            // path, and it opens at that path. The overwrite prompt is turned off, so the choice
            // of an existing file goes straight to ExportItem without a question.
            using (var fd = FileSaveDialog.Create((FileType)FileTypeRegistry.Instance.MatchExtension(hintInfo.OutputProjectPathname), ResourceStrings.GetString(563297259)))
            {
                fd.SetOverwritePrompt(false);
                fd.SetInitialPath(hintInfo.OutputProjectPathname);
                retVal = fd.ShowDialog(MainWindow);
                outFilename = fd.GetFileName();
            }
            if (retVal == flag)
            {
                session.ExportItem(hintInfo, outFilename);
            }
        }

        private void onSessionItemPopupOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            ContextMenu contxMenu = sender as ContextMenu;
            if (null == contxMenu)
            {
                System.Console.Beep();
                return;
            }
            // The menu is rebuilt on every open; clearing first stops entries from piling up over
            // repeated opens.
            contxMenu.Items.Clear();
            ToggleCheckBox btn = contxMenu.PlacementTarget as ToggleCheckBox;
            if (null == btn)
            {
                System.Console.Beep();
                return;
            }
            BatchItem hintInfo = SessionGetItemHintInfo(btn);
            if (null == hintInfo)
            {
                System.Console.Beep();
                return;
            }
            BatchViewModel sessCtrl = Session;
            if (null == sessCtrl)
            {
                System.Console.Beep();
                return;
            }
            var batches = sessCtrl.GetItemDetails(hintInfo);
            for (int iBatch = 0; iBatch < batches.Length; ++iBatch)
            {
                var input = batches[iBatch];
                // Each detail entry becomes a menu item: Value is the visible text, Key is kept in
                // ToolTip, and Tag holds the BatchItem so that onSessionItemGoThis can read both
                // back.
                var submenu = new System.Windows.Controls.MenuItem
                {
                    Header = input.Value,
                    ToolTip = input.Key,
                    Tag = hintInfo,
                };
                submenu.Click += onSessionItemGoThis;
                contxMenu.Items.Add(submenu);
            }
        }

        private void onSessionItemGoThis(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (null == item)
            {
                System.Console.Beep();
                return;
            }
            var hint = SessionGetItemHintInfo(item);
            if (null == hint)
            {
                System.Console.Beep();
                return;
            }
            // The file name is read from the ToolTip that onSessionItemPopupOpened set from the
            // entry's Key; an empty one beeps.
            string filename = item.ToolTip as string;
            if (string.IsNullOrEmpty(filename))
            {
                System.Console.Beep();
                return;
            }
            var session = Session;
            if (null == session)
            {
                System.Console.Beep();
                return;
            }
            session.Go(hint, filename);
        }

        private void onHintItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            onHintItemUpdate(sender, (item) => item.Tips);
        }

        private void onHintMessageClick(object sender, System.Windows.RoutedEventArgs e)
        {
            onHintItemUpdate(sender, (item) => item.Message);
        }

        private void onHintItemPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pressing the same button whose popup is still the current one closes that popup.
            // Marking the press handled keeps the button from going on to its click handler and
            // showing the popup again.
            if (sender == hintForAnimation
                && hintInfo == HintPopup.GetCurrent()
                && null != hintInfo)
            {
                hintInfo.Close();
                this.hintInfo = null;
                this.hintForAnimation = null;
                e.Handled = true;
            }
        }

        private void onHintItemUpdate(object sender, Func<BatchItem, string> fun)
        {
            Button btn;
            BatchItem hintInfo;
            btn = sender as Button;
            hintInfo = SessionGetItemHintInfo(sender);
            if (null == btn || null == hintInfo)
            {
                System.Console.Beep();
                return;
            }
            // The selector chooses which text the popup shows: Tips for onHintItemClick, Message
            // for onHintItemMessageClick.
            string text = fun(hintInfo);
            this.hintForAnimation = sender;
            TextBlock tb = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap
            };
            // The popup is anchored to the button and sized using scrHint's current width; sender
            // and popup are both stored so that a second press can close it.
            this.hintInfo = HintPopup.Show(btn, tb, HintPosition.Auto, this.scrHint.ActualWidth, false);
        }

        private void onHintItemHyperlink(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string path = e.Uri.LocalPath;
            MainWindow tc = MainWindow;
            // Only an existing local file is opened; a missing file, an empty path or no main
            // window beeps.
            if (string.IsNullOrEmpty(path) || null == tc || (!new FileInfo(path).Exists))
            {
                System.Console.Beep();
                return;
            }

            tc.OpenFile(path);
        }

        private BatchViewModel Session
        {
            get
            {
                // Null whenever the DataContext is not a BatchViewModel, which is why every
                // handler checks it.
                return DataContext as BatchViewModel;
            }
        }

        /// <summary>
        /// 我们的窗口实例
        /// </summary>
        private MainWindow MainWindow
        {
            get
            {
                // Null when no WPF Application exists or its main window is not of type
                // MainWindow.
                MainWindow main = null == System.Windows.Application.Current ? null : Application.Current.MainWindow as MainWindow;
                return main;
            }
        }

        /// <summary>
        /// 保存当前批处理与项目路径
        /// </summary>
        private void sessionPositionSave()
        {
            // Stores the batch path and project path from the view model's state under two
            // per-user setting names. A null path is stored as an empty string, and any exception
            // while writing is ignored so that saving never breaks the operation that called it.
            BatchViewModel session = Session;
            if (null == session)
            {
                return;
            }
            SessionState reg = session.GetRegisteredState();
            try
            {
                RegistryHelper.StoreValueForCurrentUser(ResourceStrings.GetString(563297232), reg.BatchPathname ?? string.Empty);
                RegistryHelper.StoreValueForCurrentUser(ResourceStrings.GetString(563297208), reg.GetProjectPathname() ?? string.Empty);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when a view model was present and both values were read and applied
        /// without an exception; otherwise the next DataContext change tries again. Missing values
        /// are read as empty strings.
        /// </summary>
        private bool sessionPositionRestore()
        {
            BatchViewModel session = Session;
            if (null != session)
            {
                try
                {
                    SessionState reg = new SessionState()
                    {
                        BatchPathname = RegistryHelper.RestoreStringValue(ResourceStrings.GetString(563297232), string.Empty),
                    };
                    reg.SetProjectPathname(RegistryHelper.RestoreStringValue(ResourceStrings.GetString(563297208), string.Empty));
                    session.SetRegisteredState(reg);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        private void onDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Restoring is tried on each DataContext change until one succeeds, and is not tried
            // again after that.
            if (!ifReadyToStore)
            {
                ifReadyToStore = sessionPositionRestore();
            }
        }

        /// <summary>
        /// Sets the wait cursor for the length of a using block and then puts back whatever
        /// override was set before it. Nested scopes therefore restore in order: the inner one
        /// restores Wait and the outer one restores the original.
        /// </summary>
        private sealed class BusyCursorScope : IDisposable
        {
            private Cursor previousCursor;

            public BusyCursorScope()
            {
                previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }
    }
}
