/*
 * Hosts the batch list UI. Toolbar buttons create, open, save and record a batch through a
 * BatchViewModel taken from DataContext, and per-item template buttons move, remove, rename,
 * describe or show hints for single items. Every action first fetches the model and beeps instead
 * of acting when it is missing or the request does not fit. After new, load, save and
 * record-toggle, SaveState writes the batch path and name to per-user registry values; LoadState
 * reads them back on DataContext changes until it first succeeds, and the main window's Closing
 * event saves again. Item moves and removals run a short animation and change the model only when
 * it completes.
 */
using cytaRia;
using evveTix.Hint;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace App.Views
{
    public sealed partial class BatchPanel : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// The animation whose Completed handler will apply a pending move or removal. Non-null
        /// means one is running, so further move and remove clicks beep until the handler resets it
        /// to null.
        /// </summary>
        DoubleAnimation currentAnimation;
        /// <summary>
        /// The sender that opened the current hint popup, also passed by ref to PanelMenuHelper so
        /// it can update it; compared against the sender in OnHintButtonPreviewMouseDown to toggle
        /// a hint closed.
        /// </summary>
        object hintOwner;

        HintPopup hintPopup;
        /// <summary>
        /// Set once LoadState succeeds, so later DataContext changes do not reload registry state
        /// over the model; it stays false when there was no model or restoring threw, so the next
        /// change retries.
        /// </summary>
        bool stateRestored;

        /// <summary>
        /// Assigned by IComponentConnector.Connect (ids 8 and 9) during InitializeComponent; used
        /// for scrolling, hint width and locating item containers.
        /// </summary>
        ScrollViewer scrollViewer;
        ItemsControl itemsControl;

        private bool contentLoaded;

        /// <summary>
        /// Subscribes to the main window's Closing so the batch state is saved on exit; if
        /// GetMainWindow returns null here, no save-on-close is hooked up.
        /// </summary>
        public BatchPanel()
        {
            this.InitializeComponent();

            var mainWindow = GetMainWindow();
            if (mainWindow is not null)
            {
                mainWindow.Closing += OnMainWindowClosing;
            }
        }
        /// <summary>
        /// Clears the model's document, then stores the reset path and name in the registry.
        /// </summary>
        void OnNewClick(object sender, RoutedEventArgs e)
        {
            var model = GetModel();
            if (model is null)
            {
                System.Console.Beep();
                return;
            }
            model.ResetDocument();

            SaveState();
        }
        /// <summary>
        /// The open dialog is owned by the main window; a cancelled or closed dialog (false or null
        /// result) returns without loading anything.
        /// </summary>
        void OnOpenClick(object sender, RoutedEventArgs e)
        {
            if (GetModel() is null)
            {
				System.Console.Beep();
				return;
			}

            string directory;

            using (var dialog = FileOpenDialogWrapper.Create(FileTypeDefaults.DefaultFileType, ResourceStrings4.GetString(-194594927)))
            {
                if (!dialog.ShowDialog(GetMainWindow()).GetValueOrDefault())
                {
                    return;
                }
                directory = dialog.GetFileName();
            }

            ProcessPath(directory);
        }

        /// <summary>
        /// Loads a batch from the given path under a wait cursor and can be called without the
        /// dialog. An exception from LoadBatch skips SaveState, so the registry keeps the previous
        /// values, and the error dialog combines resource strings, the path and the exception
        /// message.
        /// </summary>
        internal void ProcessPath(string directory)
        {
            var model = GetModel();
            if (model is null)
            {
                System.Console.Beep();
                return;
            }

            try
            {
                // The scope restores the previous override cursor on dispose, including when
                // LoadBatch throws.
                using (new WaitCursorScope())
                {
                    model.LoadBatch(directory);

                    SaveState();
                }
            }
            catch (Exception exc)
            {
                global::MessageDialog.ShowError(ResourceStrings4.GetString(-194552319), ResourceStrings4.GetString(-194594871) + directory + ResourceStrings4.GetString(-194570738) + exc.Message);
            }
        }

        /// <summary>
        /// Saving needs a non-empty model; an empty batch beeps without opening the dialog.
        /// </summary>
        void OnSaveClick(object sender, RoutedEventArgs e)
        {
            var model = GetModel();
            if (model is null || !model.IsNotEmpty)
            {
                System.Console.Beep();
                return;
            }

            string directory;

            using (var dialog = FileSaveDialogWrapper.Create(FileTypeDefaults.DefaultFileType, ResourceStrings4.GetString(-194594853)))
            {
                // Starts the dialog at the batch's current path.
                dialog.SetInitialDirectory(model.BatchPathname);
                if (!dialog.ShowDialog(GetMainWindow()).GetValueOrDefault())
                {
                    return;
                }
                directory = dialog.GetFileName();
            }

            try
            {
                using (new WaitCursorScope())
                {
                    model.SaveBatch(directory);

                    SaveState();
                }
            }
            catch (Exception exc)
            {
                global::MessageDialog.ShowError(ResourceStrings4.GetString(-194552319), ResourceStrings4.GetString(-194594829) + directory + ResourceStrings4.GetString(-194570738) + exc.Message);
            }
        }

        /// <summary>
        /// Opens the menu button's ContextMenu through PanelMenuHelper, passing hintOwner by ref so
        /// the helper can update it.
        /// </summary>
        void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            PanelMenuHelper.OpenMenu(this, ((Button)sender).ContextMenu, ref hintOwner);
        }

        void OnRecordClick(object sender, RoutedEventArgs e)
        {
            ResetBatch();
        }

        /// <summary>
        /// Toggles recording on the model. Only when recording is now on is ConfirmRecording
        /// installed as the model's recordingFilter, so the model consults it for each recorded
        /// project.
        /// </summary>
        internal void ResetBatch()
        {
            var model = GetModel();
            if (model is null)
            {
                System.Console.Beep();
                return;
            }

            model.ToggleRecording();

            if (model.IsInRecording)
            {
                model.recordingFilter = ConfirmRecording;
            }
            
            SaveState();
        }

        /// <summary>
        /// Shows a three-button task dialog for the project name and maps the pressed button. Index
        /// 0, the command button, returns true after scheduling SolveAndContinue; index 1 returns
        /// false; any other result returns null. Without a model it returns false without asking.
        /// </summary>
        bool? ConfirmRecording(string projectName)
        {
            var model = GetModel();
            if (model is null)
            {
                return false;
            }

            // The first button needs a loaded project that has a path; without one it is disabled
            // and a warning footer is shown.
            bool canSolve = model.Project.Project != null && model.Project.Project.HasProjectPath();

            global::MessageDialog.DialogOptions options = new();
            options.SetOwner(GetMainWindow());
            options.SetTitle(ResourceStrings4.GetString(-194595304));
            options.SetMainInstruction(string.Format(ResourceStrings4.GetString(-194595282), projectName));
            options.SetContent(ResourceStrings4.GetString(-194595266));
            options.GetButtons().Add(global::MessageDialog.DialogButton.CreateCommandButton(ResourceStrings4.GetString(-194595173), ResourceStrings4.GetString(-194595154)));
            options.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194595080), ResourceStrings4.GetString(-194595082)));
            options.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194520981), ResourceStrings4.GetString(-194520968)));
            if (!canSolve)
            {
                // Index 0 is the command button added first above.
                options.GetButtons()[0].IsEnabled = false;
                options.SetFooterText(ResourceStrings4.GetString(-194596532));
                options.SetFooterIcon(global::MessageDialog.MessageIcon.Warning);
            }
            switch (global::MessageDialog.ShowTaskDialog(options))
            {
                case 0:
                    {
                        var mainWindow = GetMainWindow();
                        // Brings the tab holding this panel to the front before the deferred work
                        // runs.
                        mainWindow.SelectTabForElement(this);

                        // BeginInvoke queues SolveAndContinue at SystemIdle priority, so it runs
                        // only after this filter has returned true and pending dispatcher work is
                        // done.
                        Dispatcher.BeginInvoke(new Action(SolveAndContinue), DispatcherPriority.SystemIdle);

                        return true;
                    }

                case 1:
                    {
                        return false;
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs the project's AutoSaveProject through StatusWindow.ShowAndInvoke under a wait
        /// cursor, then scrolls and fades in the newest item. With no model, only the scroll step
        /// of ContinueRecording takes effect.
        /// </summary>
        void SolveAndContinue()
        {
            var model = GetModel();
            if (model is null)
            {
				ContinueRecording();
                return;
			}

            using (new WaitCursorScope())
            {
                StatusWindow.ShowAndInvoke(new Action(model.Project.AutoSaveProject), ResourceStrings4.GetString(-194596395), true, false);
            }

            ContinueRecording();
        }

        /// <summary>
        /// Runs after a recorded item was added (or with no model): the list scrolls to its end and
        /// the newest item fades in, as the session assistant of the other version does after
        /// recording.
        /// </summary>
        void ContinueRecording()
        {
            scrollViewer.ScrollToBottom();
            var model = GetModel();
            if (model is null)
            {
                return;
            }

            // The newest item is taken as the last one: with 5 items, container 4 fades in. An
            // empty list gives -1, which GetItemBorder rejects.
            Border border = GetItemBorder(model.Items.Count - 1);
            if (border != null)
            {
                // Fades from 0 to 1 over 0.5 s, accelerating during the first half of that time.
                border.BeginAnimation(OpacityProperty, new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                    AccelerationRatio = 0.5
                });
            }
        }

        /// <summary>
        /// Maps an item index to the Border that is the first visual child of its generated
        /// container. It returns null when the index is out of range, the container is not
        /// generated, the container has no children, or the child is not a Border.
        /// </summary>
        Border GetItemBorder(int index)
        {
            if (index >= 0 && index < itemsControl.Items.Count)
            {
                DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromIndex(index);
                if (container != null)
                {
                    if (VisualTreeHelper.GetChildrenCount(container) > 0)
                    {
                        return VisualTreeHelper.GetChild(container, 0) as Border;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Item buttons and menu items carry their BatchItemView in Tag; any other sender yields
        /// null.
        /// </summary>
        static BatchItemView GetItem(object source)
        {
			var element = source as FrameworkElement;

            return element?.Tag as BatchItemView;
		}
        /// <summary>
        /// Moving up collapses the item above (offset -1) before MoveItemUp runs; an item without a
        /// previous one beeps.
        /// </summary>
        void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
			var model = GetModel();
			if (model is null)
			{
                System.Console.Beep();
                return;
            }

			AnimateItemMove(sender, -1, x => x is not null && x.HasPrevious, model.MoveItemUp);
        }
        /// <summary>
        /// Fades the item out and collapses its height over 300 ms, and removes it from the model
        /// only in the Completed handler. A missing model, a running animation, no item or no
        /// generated border all end in a beep.
        /// </summary>
        void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            var model = GetModel();
            if (model is null)
            {
				System.Console.Beep();
                return;
            }

			if(currentAnimation is null)
            {
                var item = GetItem(sender);
                if(item is not null)
                {
                    // CurrentFrame's result is used as the container index for this item.
                    var border = GetItemBorder(item.CurrentFrame());
                    if(border is not null)
                    {
                        currentAnimation = new()
                        {
                            From = 1,
                            To = 0,
                            AccelerationRatio = 0.5,
                            Duration = new TimeSpan(0, 0, 0, 0, 300)
                        };
                        // Only the opacity animation is tracked; the height animation reuses its
                        // Duration, so both end together.
                        currentAnimation.Completed += (s, k) =>
                        {
                            model.RemoveItem(item);
                            currentAnimation = null;
                        };

                        border.BeginAnimation(OpacityProperty, currentAnimation);
                        border.BeginAnimation(HeightProperty, new DoubleAnimation()
                        {
                            From = border.ActualHeight,
                            To = 0,
                            AccelerationRatio = 0.5,
                            Duration = currentAnimation.Duration
                        });

                        return;
                    }
                }
            }

            System.Console.Beep();
        }

        /// <summary>
        /// Shared by move up and move down. It shrinks the border at index + offset from its
        /// current height to 0 over 300 ms, then applies move. Moving item 3 up uses offset -1 and
        /// collapses border 2; moving down uses offset 0 and collapses item 3 itself.
        /// </summary>
        private void AnimateItemMove(object sender, int offset, Func<BatchItemView, bool> canMove, Action<BatchItemView> move)
        {
            if(currentAnimation is null)
            {
                var item = GetItem(sender);
                if(item is not null && canMove(item))
                {
                    var index = item.CurrentFrame();
                    // Rejects an index of -1 and a target before the start; for example, item 0
                    // moving up gives -1 and beeps.
                    if(index >= 0 && index + offset >= 0)
                    {
                        var border = GetItemBorder(index + offset);
                        if(border is not null)
                        {
                            var height = border.ActualHeight;
                            currentAnimation = new()
                            {
                                From = height,
                                To = 0,
                                AccelerationRatio = 0.5,
                                Duration = new TimeSpan(0, 0, 0, 0, 300)
                            };
                            currentAnimation.Completed += (s, k) =>
                            {
                                move(item);
                                currentAnimation = null;
                            };

                            border.BeginAnimation(HeightProperty, currentAnimation);
                            return;
                        }
                    }
                }
            }

            System.Console.Beep();
        }

        /// <summary>
        /// Rebuilds the item's description menu on each opening, with one entry per pair from
        /// GetItemPairs. Each entry shows Value as header and keeps Key in ToolTip, which
        /// OnDescriptionClick reads back.
        /// </summary>
        void OnItemMenuOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            if (menu is not null)
            {
                // Cleared first so entries from earlier openings do not pile up; if a later check
                // fails, the menu stays empty and a beep sounds.
                menu.Items.Clear();
                ContextMenuToggleButton button;
                if ((button = menu.PlacementTarget as ContextMenuToggleButton) is not null)
                {
                    var item = GetItem(button);
                    if(item is not null)
                    {
                        var model = GetModel();
                        if(model is not null)
                        {
                            var pairs = model.GetItemPairs(item);
                            for (int i = 0; i < pairs.Length; i++)
                            {
                                var pair = pairs[i];
                                var menuItem = new MenuItem()
                                {
                                    Header = pair.Value,
                                    ToolTip = pair.Key,
                                    Tag = item
                                };
                                menuItem.Click += OnDescriptionClick;
                                menu.Items.Add(menuItem);
                            }

                            return;
                        }
                    }
                }
            }

            System.Console.Beep();
        }

        /// <summary>
        /// Sets the chosen pair's Key, read back from the ToolTip, as the item's description. A
        /// missing item, a non-string or empty ToolTip, or no model beeps.
        /// </summary>
        void OnDescriptionClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem;
            BatchItemView item;
            string description;
            BatchViewModel model;
            if((menuItem = sender as MenuItem) is not null && (item = GetItem(menuItem)) is not null && !string.IsNullOrEmpty(description=menuItem.ToolTip as string) && (model=GetModel())is not null)
            {
                model.SetItemDescription(item, description);
				return;
			}

			System.Console.Beep();
		}

		/// <summary>
		/// Picks a new output path with a save dialog whose file type matches the item's current
		/// extension. The overwrite prompt is off, and cancelling leaves the item unchanged.
		/// </summary>
		void OnRenameClick(object sender, RoutedEventArgs e)
        {
			var item = GetItem(sender);
			var model = GetModel();
            if (item is null || model is null)
            {
                System.Console.Beep();
				return;
            }

            using var dialog = FileSaveDialogWrapper.Create(ProjectFileTypes2.AllProjectTypes.MatchExtension(item.OutputProjectPathname), ResourceStrings4.GetString(-194596358));
            dialog.SetOverwritePrompt(false);
            dialog.SetInitialDirectory(item.OutputProjectPathname);
            if (dialog.ShowDialog(GetMainWindow()).GetValueOrDefault())
            {
                model.RenameItem(item, dialog.GetFileName());
            }
        }

        void OnHistoryClick(object sender, RoutedEventArgs e)
        {
			ShowHint(sender, x => x?.HistoryText);
		}

        void OnMessageClick(object sender, RoutedEventArgs e)
        {
			ShowHint(sender, x => x?.Message);
		}

        /// <summary>
        /// Pressing the button that owns the open hint closes it and marks the event handled, so
        /// that press does not go on to show the hint again. The popup must still be the current
        /// one; otherwise the press passes through and ShowHint opens a fresh hint.
        /// </summary>
        void OnHintButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(sender == hintOwner && hintPopup == HintPopup.GetCurrent() && hintPopup is not null)
            {
                hintPopup.Close();
                hintPopup = null;
                hintOwner = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the selected text in a wrapping TextBlock popup anchored to the button, passing
        /// the scroll viewer's current width, and records the button as hintOwner for the toggle
        /// check.
        /// </summary>
        void ShowHint(object sender, Func<BatchItemView, string> textSelector)
        {
            BatchItemView item;
            Button button = sender as Button;
			if (button is null || (item = GetItem(sender)) is null)
			{
				System.Console.Beep();
				return;
			}

			string text = textSelector(item);
			hintOwner = sender;
            hintPopup = HintPopup.Show(button, new TextBlock() { Text = text, TextWrapping = TextWrapping.Wrap }, HintPosition.Auto, scrollViewer.ActualWidth, false);
		}

        /// <summary>
        /// Opens a hyperlinked file in the main window only when the URI's local path names an
        /// existing file; otherwise it beeps.
        /// </summary>
        void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            var path = e.Uri.LocalPath;
			var mainWindow = GetMainWindow();

			if (string.IsNullOrEmpty(path) || mainWindow is null || !new FileInfo(path).Exists)
			{
				System.Console.Beep();
                return;
            }

            mainWindow.OpenFile(path);
        }

		/// <summary>
		/// Every handler gets the model through this; a DataContext of any other type counts as no
		/// model.
		/// </summary>
		BatchViewModel GetModel()
		{
			return DataContext as BatchViewModel;
		}
		/// <summary>
		/// Null when there is no application or its main window is not a MainWindow2.
		/// </summary>
		MainWindow2 GetMainWindow()
		{
			if(Application.Current is null)
			{
				return null;
			}

			return Application.Current.MainWindow as MainWindow2;
		}

		/// <summary>
		/// Writes the model's exported path and name to two per-user registry values, storing empty
		/// strings for nulls. Registry exceptions are swallowed, so the triggering action still
		/// completes.
		/// </summary>
		void SaveState()
        {
            var model = GetModel();
            if (model is null)
            {
                return;
            }

            var info = model.ExportState();

			try
            {
				RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-194596831), info.BatchPathname ?? string.Empty);
				RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-194596791), info.GetBatchName() ?? string.Empty);
			}
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Reads both registry values, with empty strings passed as defaults, into a BatchInfo and
		/// hands it to RestoreState. It returns true only when a model exists and nothing threw.
		/// </summary>
		bool LoadState()
		{
            var model = GetModel();
			if (model is not null)
			{
				try
				{
					var info = new BatchInfo()
					{
						BatchPathname = RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-194596831), string.Empty)
					};
					info.SetBatchName(RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-194596791), string.Empty));

					model.RestoreState(info);
					return true;
				}
				catch (Exception)
				{
				}
			}

			return false;
		}

        void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            SaveState();
        }

        /// <summary>
        /// Sets the wait cursor application-wide through Mouse.OverrideCursor and restores whatever
        /// override was active before, so nested scopes unwind when disposed in reverse order.
        /// </summary>
        sealed class WaitCursorScope : IDisposable
        {
            readonly Cursor previousCursor;

            public WaitCursorScope()
            {
                previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        /// <summary>
        /// contentLoaded stops the markup from being loaded twice; LoadComponent triggers the
        /// Connect methods below, which hook handlers and fill scrollViewer and itemsControl.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-194596775), System.UriKind.Relative);

            Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids 1 to 9 come from the panel's own markup: 1 hooks the state restore, 2 to 7 the
            // toolbar buttons (5 and 6 both toggle recording), and 8 and 9 assign the named parts.
            switch (connectionId)
            {
                case 1:
                    ((BatchPanel)(target)).DataContextChanged += delegate (object s, DependencyPropertyChangedEventArgs k)
                    {
                        // LoadState runs on each DataContext change until it succeeds once, so a
                        // change that leaves no model lets a later change try again.
                        if (!stateRestored)
                        {
                            stateRestored = LoadState();
                        }
                    };
                    break;
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(OnNewClick);
                    break;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOpenClick);
                    break;
                case 4:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSaveClick);
                    break;
                case 5:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRecordClick);
                    break;
                case 6:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRecordClick);
                    break;
                case 7:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnMenuButtonClick);
                    break;
                case 8:
                    this.scrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
                    return;
                case 9:
                    this.itemsControl = ((System.Windows.Controls.ItemsControl)(target));
                    return;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            // Called for each element generated from item templates, attaching move, remove,
            // navigation, menu, rename and hint handlers to that element.
            switch (connectionId)
            {
                case 10:
                    ((System.Windows.Controls.Button)(target)).Click += OnMoveUpClick;
                    break;
                case 11:
                    ((System.Windows.Controls.Button)(target)).Click += OnRemoveClick;
                    break;
                case 12:
                    ((System.Windows.Controls.Button)(target)).Click += delegate (object s, RoutedEventArgs k)
                    {
						var model = GetModel();
						if (model is null)
						{
							System.Console.Beep();
							return;
						}

						// Move down uses offset 0, so the moving item itself collapses before
						// MoveItemDown runs; the last item beeps.
						AnimateItemMove(s, 0, x => x is not null && !x.IsLast, model.MoveItemDown);
					};
                    break;
                case 13:
                    ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += OnNavigate;
                    break;
                case 14:
                    ((System.Windows.Controls.ContextMenu)(target)).Opened += OnItemMenuOpened;
                    break;
                case 15:
                    ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += OnNavigate;
                    break;
                case 16:
                    ((System.Windows.Controls.Button)(target)).Click += OnRenameClick;
                    break;
                // The preview handler runs before Click, letting a second press on the same button
                // close its open hint.
                case 17:
                    ((System.Windows.Controls.Button)(target)).PreviewMouseDown += OnHintButtonPreviewMouseDown;
                    ((System.Windows.Controls.Button)(target)).Click += OnHistoryClick;
                    break;
                case 18:
                    ((System.Windows.Controls.Button)(target)).PreviewMouseDown += OnHintButtonPreviewMouseDown;
                    ((System.Windows.Controls.Button)(target)).Click += OnMessageClick;
                    break;
            }
        }
    }
}
