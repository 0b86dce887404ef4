/*
 * Code-behind for a WPF control that shows a batch log bound to a BatchViewModel and turns button,
 * menu and hyperlink events into calls on that view model. Every handler reads the view model from
 * DataContext and beeps when it or the clicked item is missing. Row removals run a short animation
 * and call the view model only when it completes; one shared field blocks a second removal while
 * one is running. Recording installs a callback that asks the user through a dialog. The batch
 * path and one other value are saved to the current user's registry after changes and on window
 * close, and restored once when a DataContext first arrives.
 */
namespace App.Ui
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using cytaRia;
    using evveTix.Hint;

    public sealed partial class MainView : UserControl
    {
        /// <summary>
        /// Dialog filter description, built once from a looked-up format string and
        /// BatchViewModel.bqs; the choose and export dialogs both use it.
        /// </summary>
        private static readonly string saveDescription = string.Format(LookupStrings.fys(-1053687261), BatchViewModel.bqs);

        /// <summary>
        /// Non-null while a row-removal animation is running; the removal methods beep instead of
        /// starting a second one, and each Completed handler sets it back to null.
        /// </summary>
        private DoubleAnimation removeAnimation;
        /// <summary>
        /// The button that opened the current hint popup, compared against the sender in
        /// HintButton_PreviewMouseDown so that pressing the same button again closes the popup.
        /// </summary>
        private object hintSource;
        private HintPopup hintPopup;
        /// <summary>
        /// Becomes true only after TryLoadLastBatchSourceInfo succeeds, so the saved settings are
        /// restored at most once.
        /// </summary>
        private bool useLastBatchSourceInfoSrcAssigned;

        /// <summary>
        /// Subscribes to Closing only if a MainWindow2 is already the application's main window
        /// when the control is constructed; otherwise nothing saves settings on close.
        /// </summary>
        public MainView()
        {
            this.InitializeComponent();
            MainWindow2 window = GetMainWindow();
            if (window != null)
            {
                window.Closing += new CancelEventHandler(this.WindowClosing);
            }
        }

        /// <summary>
        /// Asks for a batch file and passes it to RunBatch. The dialog's result and file name are
        /// read inside the using block and used after it.
        /// </summary>
        private void btnBatchChoose_Click(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            bool? result;
            string fileName;
            using (FileDialog dialog = new FileDialog())
            {
                dialog.Title = LookupStrings.fys(-1053687043);
                dialog.kwi(saveDescription);
                dialog.kwk(BatchViewModel.bqs);
                result = dialog.kwl(GetMainWindow());
                fileName = dialog.kwf();
            }
            // Both a false result and no result skip running the batch.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                RunBatch(fileName);
            }
        }

        /// <summary>
        /// Passes the path to viewModel.brc under a wait cursor. Settings are saved only if brc
        /// returns without throwing. Any exception is reported in a dialog that shows the path and
        /// the exception message.
        /// </summary>
        internal void RunBatch(string batchPathname)
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            try
            {
                // The scope is disposed before the catch block runs, so the normal cursor is back
                // before the error dialog appears.
                using (new WaitCursorScope())
                {
                    viewModel.brc(batchPathname);
                    SaveToRegistrySettings();
                }
            }
            catch (Exception exception)
            {
                Dialogs.dmx(LookupStrings.fys(-1053668264), LookupStrings.fys(-1053687075) + batchPathname + LookupStrings.fys(-1053687089) + exception.Message);
            }
        }

        /// <summary>
        /// Calls viewModel.brb and then saves the settings so the registry matches the view model's
        /// new state.
        /// </summary>
        private void btnClearClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            viewModel.brb();
            SaveToRegistrySettings();
        }

        /// <summary>
        /// Export is refused with a beep when there is no view model or IsNotEmpty is false. The
        /// dialog starts at the current BatchPathname, and the chosen name goes to viewModel.brd.
        /// </summary>
        private void btnExportClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = ViewModel;
            if ((viewModel == null) || !viewModel.IsNotEmpty)
            {
                Console.Beep();
                return;
            }
            bool? result;
            string fileName;
            using (ExportDialog dialog = new ExportDialog())
            {
                dialog.Title = LookupStrings.fys(-1053687103);
                dialog.kke(saveDescription);
                dialog.kki(BatchViewModel.bqs);
                dialog.kkk(true);
                dialog.kkm(false);
                dialog.kkc(viewModel.BatchPathname);
                result = dialog.kkn(GetMainWindow());
                fileName = dialog.kkb();
            }
            // Leaves without exporting unless the dialog returned true.
            if (!result.GetValueOrDefault() || !result.HasValue)
            {
                return;
            }
            try
            {
                using (new WaitCursorScope())
                {
                    viewModel.brd(fileName);
                    SaveToRegistrySettings();
                }
            }
            catch (Exception exception)
            {
                Dialogs.dmx(LookupStrings.fys(-1053668264), LookupStrings.fys(-1053687135) + fileName + LookupStrings.fys(-1053687089) + exception.Message);
            }
        }

        /// <summary>
        /// Hands this control, the sender and the event args as an argument array to invoker.ckv,
        /// together with a stream from ResourceAccess.fot and a fixed key string.
        /// </summary>
        private void btnHelpClick(object sender, RoutedEventArgs e)
        {
            Invoker invoker = ResourceAccess.fos();
            Stream stream = ResourceAccess.fot();
            object[] arguments = new object[] { this, sender, e };
            invoker.ckv(stream, "dXt+a9heDZ", arguments, null, null);
        }

        private void btnRecord_Checked(object sender, RoutedEventArgs e)
        {
            StartRecording();
        }

        /// <summary>
        /// Calls viewModel.brg. If the view model then reports IsInRecording, it installs bqt, a
        /// callback that takes a message and returns true, false or null from the user's choice.
        /// Settings are saved whether or not recording started.
        /// </summary>
        internal void StartRecording()
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            viewModel.brg();
            if (viewModel.IsInRecording)
            {
                viewModel.bqt = new Func<string, bool?>((string message) =>
                {
                    // Reads the view model again when the callback runs, because DataContext may
                    // have changed since it was installed.
                    BatchViewModel current = ViewModel;
                    if (current == null)
                    {
                        return false;
                    }
                    // A project destination counts only if bqo.Project exists and its ProjectPath
                    // is non-empty.
                    bool hasProjectDestination = (current.bqo.Project != null) && !string.IsNullOrEmpty(current.bqo.Project.ProjectPath);
                    Dialogs.DialogOptions options = new Dialogs.DialogOptions();
                    options.dob(GetMainWindow());
                    options.doe(LookupStrings.fys(-1053686915));
                    options.doi(string.Format(LookupStrings.fys(-1053686933), message));
                    options.dog(LookupStrings.fys(-1053686949));
                    options.dor().Add(Dialogs.DialogButton.dph(LookupStrings.fys(-1053686792), LookupStrings.fys(-1053686805)));
                    options.dor().Add(new Dialogs.DialogButton(LookupStrings.fys(-1053686883), LookupStrings.fys(-1053686893)));
                    options.dor().Add(new Dialogs.DialogButton(LookupStrings.fys(-1053660786), LookupStrings.fys(-1053660797)));
                    // With no project destination, the first button (the one mapped to true below)
                    // gets dpf(false), and the dialog gets extra text and the Warning kind.
                    if (!hasProjectDestination)
                    {
                        options.dor()[0].dpf(false);
                        options.dom(LookupStrings.fys(-1053687735));
                        options.doo(Dialogs.DialogResultKind.Warning);
                    }
                    // The returned value is the index of the chosen button, or null.
                    int? choice = Dialogs.dne(options);
                    bool? result = null;
                    if (choice.HasValue)
                    {
                        // Index 0 maps to true and index 1 to false. The third button (index 2),
                        // any other index and a null choice all leave result null.
                        switch (choice.Value)
                        {
                            case 0:
                                result = true;
                                break;

                            case 1:
                                result = false;
                                break;
                        }
                    }
                    if (result.GetValueOrDefault() && result.HasValue)
                    {
                        // Switches tabs first. The follow-up work is queued at SystemIdle, the
                        // lowest priority, so it runs only after the dispatcher has handled its
                        // other pending work.
                        GetMainWindow().SelectTabByName(LookupStrings.fys(-1053687154));
                        this.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            // The view model is read again because DataContext may have changed
                            // before this queued action runs.
                            BatchViewModel model = ViewModel;
                            if (model != null)
                            {
                                using (new WaitCursorScope())
                                {
                                    // Runs model.bqo.cwf through the main window's progress window
                                    // under a wait cursor.
                                    GetMainWindow().GetProgressWindow().mse(LookupStrings.fys(-1053687630), new Action(model.bqo.cwf));
                                }
                            }
                            // Runs even when the model was null, so the log still scrolls to its
                            // end.
                            this.EnsureSelectLastItemIndex();
                        }), DispatcherPriority.SystemIdle, new object[0]);
                    }
                    return result;
                });
            }
            SaveToRegistrySettings();
        }

        /// <summary>
        /// Focuses the log and scrolls it to the bottom, then fades the last row's border from 0 to
        /// 1 opacity over 0.5 s. With three items the index is 2. With no items the index is -1 and
        /// the method stops after scrolling.
        /// </summary>
        private void EnsureSelectLastItemIndex()
        {
            this.scrollLog.Focus();
            this.scrollLog.ScrollToBottom();
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }
            int itemIndex = viewModel.Items.Count - 1;
            if (itemIndex < 0)
            {
                return;
            }
            Border border = this.GetListBoxLogItemContainerBorder(itemIndex);
            if (border != null)
            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = 0.0;
                animation.To = 1.0;
                animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                animation.AccelerationRatio = 0.5;
                // Finds the first element of the toggle-button type inside the row's border by a
                // depth-first search.
                dje_qASFPBK5PMKEWBYNP2SWEG5JCKMFB5Z82ME6L4XQS3SKZ4GMKPP2A_ejd itemToggleButton = GetListBoxLogItemToggleButton<dje_qASFPBK5PMKEWBYNP2SWEG5JCKMFB5Z82ME6L4XQS3SKZ4GMKPP2A_ejd>(border);
                // The toggle is checked after the fade only when brm returns more than one pair
                // for that item, the same pairs that ItemContextMenu_Opened turns into menu
                // entries.
                if ((itemToggleButton != null) && (viewModel.brm(viewModel.Items[itemIndex]).Length > 1))
                {
                    animation.Completed += delegate (object _, EventArgs __)
                    {
                        itemToggleButton.IsChecked = true;
                    };
                }
                border.BeginAnimation(UIElement.OpacityProperty, animation);
            }
        }

        /// <summary>
        /// Returns null when the index is out of range, when no container has been generated for
        /// that index, or when the container has no visual children. Otherwise it returns the
        /// container's first visual child if that child is a Border, and null if it is not.
        /// </summary>
        private Border GetListBoxLogItemContainerBorder(int itemIndex)
        {
            if ((itemIndex >= 0) && (itemIndex < this.listBoxLog.Items.Count))
            {
                DependencyObject container = this.listBoxLog.ItemContainerGenerator.ContainerFromIndex(itemIndex);
                if ((container != null) && (VisualTreeHelper.GetChildrenCount(container) > 0))
                {
                    return (VisualTreeHelper.GetChild(container, 0) as Border);
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search over the visual tree. The start element itself counts as a match,
        /// children are visited in index order and the first match is returned. It returns
        /// default(T) for a null start or when nothing matches.
        /// </summary>
        private static T GetListBoxLogItemToggleButton<T>(DependencyObject borderFromItemContainer) where T : DependencyObject
        {
            if (borderFromItemContainer == null)
            {
                return default(T);
            }
            if (borderFromItemContainer is T)
            {
                return (T) borderFromItemContainer;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(borderFromItemContainer);
            for (int index = 0; index < childrenCount; index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(borderFromItemContainer, index);
                T listBoxLogItemToggleButton = GetListBoxLogItemToggleButton<T>(child);
                if (listBoxLogItemToggleButton != null)
                {
                    return listBoxLogItemToggleButton;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Rows and menu items carry their BatchItem in Tag. Any sender that is not a
        /// FrameworkElement, or whose Tag is not a BatchItem, yields null.
        /// </summary>
        private static BatchItem GetPlayerLogEntryBase(object item)
        {
            FrameworkElement visual = item as FrameworkElement;
            if (visual == null)
            {
                return null;
            }
            return (visual.Tag as BatchItem);
        }

        private void mniPlayerListItem_Preview(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            // An offset of -1 makes the previous row's container collapse, not the item's own. An
            // item at index 3 animates row 2, while an item at index 0 gives -1, fails the index
            // check and beeps. Only items whose flag is set get viewModel.brj.
            this.ItemDeleteWithConfirmationAndWithPendingUndo(sender, -1, item => (item != null) && item.dje_qJYZ499MJF2RVFNQRTVJJ4E76UA_ejd, new Action<BatchItem>(viewModel.brj));
        }

        private void btnItemDateTimeEditClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            // An offset of 0 collapses the item's own row before viewModel.brk is called, and only
            // for items whose flag is set.
            this.ItemDeleteWithConfirmationAndWithPendingUndo(sender, 0, item => (item != null) && item.dje_qXG2KSTLD73AF6QAZ2VZ9KY984A_ejd, new Action<BatchItem>(viewModel.brk));
        }

        /// <summary>
        /// Fades the row's opacity from 1 to 0 and shrinks its height from ActualHeight to 0 over
        /// the same 0.3 s. Only the fade's Completed handler calls viewModel.bri and clears
        /// removeAnimation. It beeps if an animation is already running, or if there is no item or
        /// no row border.
        /// </summary>
        private void mniPlayerListItemDelete_Preview(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            if (this.removeAnimation == null)
            {
                BatchItem item = GetPlayerLogEntryBase(sender);
                if (item != null)
                {
                    Border border = this.GetListBoxLogItemContainerBorder(item.dii());
                    if (border != null)
                    {
                        DoubleAnimation fadeAnimation = new DoubleAnimation();
                        fadeAnimation.From = 1.0;
                        fadeAnimation.To = 0.0;
                        fadeAnimation.AccelerationRatio = 0.5;
                        fadeAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
                        this.removeAnimation = fadeAnimation;
                        this.removeAnimation.Completed += delegate (object _, EventArgs __)
                        {
                            viewModel.bri(item);
                            this.removeAnimation = null;
                        };
                        border.BeginAnimation(UIElement.OpacityProperty, this.removeAnimation);
                        DoubleAnimation heightAnimation = new DoubleAnimation();
                        heightAnimation.From = border.ActualHeight;
                        heightAnimation.To = 0.0;
                        heightAnimation.AccelerationRatio = this.removeAnimation.AccelerationRatio;
                        heightAnimation.Duration = this.removeAnimation.Duration;
                        border.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
                        return;
                    }
                }
            }
            Console.Beep();
        }

        /// <summary>
        /// Shrinks the row at itemIndex + prependCount to zero height over 0.3 s and then calls
        /// action on the item. Every check must pass: no animation running, item found, predicate
        /// true, both indices non-negative and the row border present. Otherwise it beeps.
        /// </summary>
        private void ItemDeleteWithConfirmationAndWithPendingUndo(object sender, int prependCount, Func<BatchItem, bool> predicate, Action<BatchItem> action)
        {
            if (this.removeAnimation == null)
            {
                BatchItem item = GetPlayerLogEntryBase(sender);
                if ((item != null) && predicate(item))
                {
                    int itemIndex = item.dii();
                    if ((itemIndex >= 0) && (itemIndex + prependCount >= 0))
                    {
                        Border border = this.GetListBoxLogItemContainerBorder(itemIndex + prependCount);
                        if (border != null)
                        {
                            DoubleAnimation animation = new DoubleAnimation();
                            animation.From = border.ActualHeight;
                            animation.To = 0.0;
                            animation.AccelerationRatio = 0.5;
                            animation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
                            this.removeAnimation = animation;
                            this.removeAnimation.Completed += delegate (object _, EventArgs __)
                            {
                                action(item);
                                this.removeAnimation = null;
                            };
                            border.BeginAnimation(FrameworkElement.HeightProperty, this.removeAnimation);
                            return;
                        }
                    }
                }
            }
            Console.Beep();
        }

        /// <summary>
        /// Offers to save one item. The filter and extension come from the extension of
        /// InputProjectPathname, including its leading dot, and the dialog starts at
        /// OutputProjectPathname. viewModel.brp gets the item and the chosen name only if the
        /// dialog returned true.
        /// </summary>
        private void mnuItemSave_Click(object sender, RoutedEventArgs e)
        {
            BatchItem item = GetPlayerLogEntryBase(sender);
            BatchViewModel viewModel = ViewModel;
            if ((item == null) || (viewModel == null))
            {
                Console.Beep();
                return;
            }
            string fileExtension = Path.GetExtension(item.InputProjectPathname);
            bool? result;
            string fileName;
            using (ExportDialog dialog = new ExportDialog())
            {
                dialog.Title = LookupStrings.fys(-1053687649);
                dialog.kke(string.Format(LookupStrings.fys(-1053687442), fileExtension));
                dialog.kki(fileExtension);
                dialog.kkk(true);
                dialog.kkm(false);
                dialog.kkc(item.OutputProjectPathname);
                result = dialog.kkn(GetMainWindow());
                fileName = dialog.kkb();
            }
            if (result.GetValueOrDefault() && result.HasValue)
            {
                viewModel.brp(item, fileName);
            }
        }

        private void HintButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the popup only when this same button opened it and it is still the popup that
            // HintPopup.nti returns. Marking the event handled stops the press from going further.
            if ((sender == this.hintSource) && (this.hintPopup == HintPopup.nti()) && (this.hintPopup != null))
            {
                this.hintPopup.Close();
                this.hintPopup = null;
                this.hintSource = null;
                e.Handled = true;
            }
        }

        private void mnuItemCopyFilePath_Click(object sender, RoutedEventArgs e)
        {
            // Shows the item's path text in a hint popup.
            this.ShowItemHint(sender, item => item.dje_q59U7537AZHQMRBRV6NWKQYKQLS_ejd);
        }

        private void mnuItemCopyMessage_Click(object sender, RoutedEventArgs e)
        {
            // Shows the item's Message in a hint popup.
            this.ShowItemHint(sender, item => item.Message);
        }

        /// <summary>
        /// Needs a Button sender whose Tag holds a BatchItem. The wrapped text is shown in a popup
        /// as wide as the log's scroll viewer, and the sender and popup are kept so a second press
        /// can close it.
        /// </summary>
        private void ShowItemHint(object sender, Func<BatchItem, string> getText)
        {
            Button button = sender as Button;
            BatchItem item = GetPlayerLogEntryBase(sender);
            if ((button == null) || (item == null))
            {
                Console.Beep();
                return;
            }
            string text = getText(item);
            this.hintSource = sender;
            TextBlock content = new TextBlock();
            content.Text = text;
            content.TextWrapping = TextWrapping.Wrap;
            this.hintPopup = HintPopup.ntl(button, default(HintPosition), this.scrollLog.ActualWidth, content);
        }

        /// <summary>
        /// Rebuilds the menu each time it opens, so its entries always reflect the current brm
        /// result. Each pair becomes one entry whose Header is the pair's Value and whose ToolTip
        /// is its Key. An empty array leaves the menu empty.
        /// </summary>
        private void ItemContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            if (menu == null)
            {
                Console.Beep();
                return;
            }
            menu.Items.Clear();
            dje_qASFPBK5PMKEWBYNP2SWEG5JCKMFB5Z82ME6L4XQS3SKZ4GMKPP2A_ejd placementTarget = menu.PlacementTarget as dje_qASFPBK5PMKEWBYNP2SWEG5JCKMFB5Z82ME6L4XQS3SKZ4GMKPP2A_ejd;
            if (placementTarget == null)
            {
                Console.Beep();
                return;
            }
            BatchItem item = GetPlayerLogEntryBase(placementTarget);
            if (item == null)
            {
                Console.Beep();
                return;
            }
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            KeyValuePair<string, string>[] values = viewModel.brm(item);
            for (int index = 0; index < values.Length; index++)
            {
                KeyValuePair<string, string> pair = values[index];
                MenuItem menuItem = new MenuItem();
                menuItem.Header = pair.Value;
                menuItem.ToolTip = pair.Key;
                // Tag and ToolTip carry the item and the key to ItemContextMenuItem_Click, which
                // reads them back from the menu item.
                menuItem.Tag = item;
                menuItem.Click += new RoutedEventHandler(this.ItemContextMenuItem_Click);
                menu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Passes the item and key stored on the clicked entry to viewModel.brq. It beeps if the
        /// sender, item, key or view model is missing, or if the key is empty.
        /// </summary>
        private void ItemContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                BatchItem item = GetPlayerLogEntryBase(menuItem);
                if (item != null)
                {
                    string key = menuItem.ToolTip as string;
                    if (!string.IsNullOrEmpty(key))
                    {
                        BatchViewModel viewModel = ViewModel;
                        if (viewModel != null)
                        {
                            viewModel.brq(item, key);
                            return;
                        }
                    }
                }
            }
            Console.Beep();
        }

        /// <summary>
        /// Opens the link target as a project only when a main window exists and the local path
        /// names an existing file. In every other case it beeps.
        /// </summary>
        private void OnPlayItemEndpointFilePathname_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string localPath = e.Uri.LocalPath;
            MainWindow2 mainWindow = GetMainWindow();
            if (!string.IsNullOrEmpty(localPath))
            {
                if (mainWindow != null)
                {
                    FileInfo info = new FileInfo(localPath);
                    if (info.Exists)
                    {
                        mainWindow.OpenProjectFile(localPath);
                        return;
                    }
                }
            }
            Console.Beep();
        }

        /// <summary>
        /// Null whenever DataContext is not a BatchViewModel, which is why each handler checks it.
        /// </summary>
        private BatchViewModel ViewModel
        {
            get
            {
                return (this.DataContext as BatchViewModel);
            }
        }

        /// <summary>
        /// Null when there is no current Application or its main window is not a MainWindow2.
        /// </summary>
        private MainWindow2 GetMainWindow()
        {
            Application current = Application.Current;
            if (current == null)
            {
                return null;
            }
            return (Application.Current.MainWindow as MainWindow2);
        }

        /// <summary>
        /// Takes a snapshot from viewModel.brs and stores its BatchPathname and apd value under two
        /// looked-up names, writing null values as empty strings. Exceptions from the writes are
        /// caught and ignored.
        /// </summary>
        private void SaveToRegistrySettings()
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }
            BatchState state = viewModel.brs();
            try
            {
                RegistryHelper.StoreValueForCurrentUser(LookupStrings.fys(-1053687481), state.BatchPathname ?? string.Empty);
                RegistryHelper.StoreValueForCurrentUser(LookupStrings.fys(-1053687505), state.apd() ?? string.Empty);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads both stored values, using an empty string for a missing value, and passes them to
        /// viewModel.brt as a new BatchState. It returns false when there is no view model or any
        /// step throws, so the next DataContext change tries again.
        /// </summary>
        private bool TryLoadLastBatchSourceInfo()
        {
            BatchViewModel viewModel = ViewModel;
            if (viewModel != null)
            {
                try
                {
                    BatchState info = new BatchState();
                    info.BatchPathname = RegistryHelper.RestoreStringValue(LookupStrings.fys(-1053687481), string.Empty);
                    info.ape(RegistryHelper.RestoreStringValue(LookupStrings.fys(-1053687505), string.Empty));
                    viewModel.brt(info);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Retries on each DataContext change until one load succeeds.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.useLastBatchSourceInfoSrcAssigned)
            {
                this.useLastBatchSourceInfoSrcAssigned = this.TryLoadLastBatchSourceInfo();
            }
        }

        /// <summary>
        /// Saves settings when the main window closes, covering state changes that no button
        /// handler saved.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            this.SaveToRegistrySettings();
        }

        /// <summary>
        /// Shows the wait cursor for the lifetime of a using block and then puts back the override
        /// cursor that was active before. Nested scopes restore correctly when disposed in reverse
        /// order.
        /// </summary>
        private sealed class WaitCursorScope : IDisposable
        {
            private Cursor previousCursor;

            public WaitCursorScope()
            {
                this.previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = this.previousCursor;
            }
        }
    }
}
