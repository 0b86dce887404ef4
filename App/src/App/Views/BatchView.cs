/*
 * A WPF user control lets the user manage a batch list through the BatchController it finds in its
 * DataContext. The user can clear the list, load or save it with file dialogs, run it, and remove,
 * inspect or save single items. Each handler fetches that view model again and beeps and returns
 * when it is missing or the input does not fit. The batch path and state are saved for the current
 * user after most actions and when the main window closes, and are read back once on the first
 * DataContext change. Item removal goes through one shared animation field, so only one removal
 * can run at a time, and the view model changes only when that animation completes.
 */
namespace App.Views
{
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Markup;
	using System.Windows.Automation;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Navigation;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	public sealed partial class BatchView: UserControl
	{
		/// <summary>
		/// Non-null while a removal animation runs; HandleClose and RemoveAnimated beep instead of
		/// starting another until its Completed handler sets it back to null.
		/// </summary>
		DoubleAnimation m_removeAnimation;
		/// <summary>
		/// The button that opened the current hint; HandleHintMouseDown compares it and m_hint with
		/// the sender and the current hint to decide whether to close.
		/// </summary>
		object m_hintSource;
		HintWindow m_hint;
		/// <summary>
		/// Becomes true only when RestoreSettings succeeds, so later DataContext changes don't
		/// overwrite the view model with stored settings again, while a failed restore is retried
		/// on the next change.
		/// </summary>
		bool m_settingsRestored;

		public BatchView()
		{
			this.InitializeComponent();

			// When there is no application or the main window is not a MainWindow3, no Closing
			// hook is added and settings are saved only after user actions.
			var wnd = GetProgram();
			if (wnd != null)
			{
				wnd.Closing += (a, b) =>
				{
					SaveSettings();
				};
			}
		}

		/// <summary>
		/// If the new DataContext is not a BatchController, RestoreSettings returns false and the
		/// flag stays false.
		/// </summary>
		void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (m_settingsRestored == false)
			{
				m_settingsRestored = RestoreSettings();
			}
		}

		void Clear(object a, RoutedEventArgs b)
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			vm.Clear();
			// Saves at once rather than waiting for the main window's Closing hook.
			SaveSettings();
		}

		void Load(object a, RoutedEventArgs b)
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			bool? v;
			string pathname;
			using (var dialog = FileOpenDialog.Create(FileTypes.Batch, "dje_q8GU5PKXU508YXQAE50W4DKYA797BA4BXUS7JFT9TZCEGRE2JK8UA_iml5.loadProject-Messages"))
			{
				v = dialog.ShowDialog(GetProgram());
				pathname = dialog.GetFileName();
			}

			// A null result counts as a cancel, the same as false.
			if (v != true)
			{
				return;
			}

			LoadBatchFile(pathname);
		}

		/// <summary>
		/// Runs the load under a wait cursor. An exception from LoadBatch skips SaveSettings and is
		/// shown with the path and its message, so the stored settings keep the previous batch.
		/// </summary>
		internal void LoadBatchFile(string a)
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			try
			{
				using (new WaitCursorScope())
				{
					vm.LoadBatch(a);
					SaveSettings();
				}
			}
			catch (Exception exc)
			{
				DialogHelper.ShowError("Failed to Open", "Failed to open '" + a + "'" + Environment.NewLine + exc.Message);
			}
		}

		void SaveProject(object a, RoutedEventArgs b)
		{
			var vm = GetViewModel();
			// Saving needs a view model whose batch is not empty.
			if (vm == null || vm.IsNotEmpty == false)
			{
				System.Console.Beep();
				return;
			}

			bool? v;
			string pathname;
			using (var dialog = ExportDialog.Create(FileTypes.Batch, "dje_q1RJ8RXKTJBC0UBHN16KR9Y15HPF4BHMYR6E4MC64DJ7S1H748HFA_iml5"))
			{
				// Preselects the current batch path so a plain OK overwrites the same file.
				dialog.SetFileName(vm.BatchPathname);
				v = dialog.ShowDialog(GetProgram());
				pathname = dialog.GetFileName();
			}

			if (v != true)
			{
				return;
			}

			try
			{
				using (new WaitCursorScope())
				{
					vm.SaveBatch(pathname);
					SaveSettings();
				}
			}
			catch (Exception exc)
			{
				DialogHelper.ShowError("Failed to Save", "Failed to save to '" + pathname + "'" + Environment.NewLine + exc.Message);
			}
		}

		void ExportAnimationFbx(object a, RoutedEventArgs b)
		{
			// Passes this control, the sender and the event args to the script host; nothing else
			// happens here.
			var args = new object[] { this, a, b };
			ResourceLoader.GetScriptHost().Invoke(ResourceLoader.GetScriptStream(), ":^d@,#6tJ=", args);
		}

		void ShowAllMessages(object a, RoutedEventArgs b)
		{
			RunRecordedBatch();
		}

		/// <summary>
		/// Starts the batch and, only when the view model reports it is recording, installs a
		/// prompt callback; settings are saved in both cases.
		/// </summary>
		internal void RunRecordedBatch()
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			vm.Start();
			if (vm.IsInRecording == true)
			{
				// Returns false at once if the view model is gone; otherwise it puts the reason
				// text into the dialog instruction.
				vm.RecordingPrompt = (reason) =>
				{
					var vm2 = GetViewModel();
					if (vm2 == null)
					{
						return false;
					}

					var canSave = vm2.Session.Project != null && vm2.Session.Project.CanSave();
					var dialog = new DialogOptions();
					dialog.SetOwner(GetProgram());
					dialog.SetCaption("You were Recording");
					dialog.SetInstruction("Your project '" + reason + "'." + Environment.NewLine + "What would you like to do?");
					dialog.SetContent(string.Empty);
					dialog.GetButtons().Add(DialogButton.CreateDefault("dje_qY9V38E20G945V0ASDAVWY2PV6B90R4KNW0PKVYN3BH7E1CP6XQA_iml5", "dje_qANDFQ61GJQJBK698A6JA3JP66JNBSB3TXT7F4CQ8H3FATJMC9VQ_iml5"));
					dialog.GetButtons().Add(new DialogButton("dje_qFQ5TV65HRAAZWXZ02THC51LCDE3Z9C9RNAWN1QFNVVJCQC83XQA_iml5", "dje_q57K251XTZH4SQV15B0YJ33F55TVC5SVDM2G10A4VPR0HEHS5SQA_iml5"));
					dialog.GetButtons().Add(new DialogButton("dje_qMPV0J52ZDX7N17K0DWK6HP5TEYYN1EXBG7500TNR3N2EHMKH8KA_iml5", "dje_qP16WJAR2XPSSBZ7U0TM2JC82BC7BB4CHWYMNF8D78Z9W1HFBQ6Q_iml5"));
					// The first button is disabled and a warning footer is shown when there is no
					// project or it cannot be saved.
					if (canSave == false)
					{
						dialog.GetButtons()[0].SetEnabled(false);
						dialog.SetFooter("dje_qHDRV157W7GJK1WNV034RW8QCT528SJCCCYGV7C6F034ZB5CQ2RA_iml5");
						dialog.SetFooterIcon(DialogIcon.Warning);
					}

					var choice = DialogHelper.Show(dialog);
					bool? result;
					// Button 0 maps to true, button 1 to false, and any other index, such as the
					// third button, to null.
					switch (choice)
					{
						case 0: result = true; break;
						case 1: result = false; break;
						default: result = null; break;
					}

					// On true, selects the tab holding this view and queues the finish at
					// SystemIdle priority, so the callback returns true before the recording is
					// finished.
					if (result == true)
					{
						GetProgram().SelectTabContaining(this);
						this.Dispatcher.BeginInvoke((Action)(() =>
						{
							var vm3 = GetViewModel();
							if (vm3 != null)
							{
								using (new WaitCursorScope())
								{
									MainWindow2.TraceCall(vm3.Session.FinishRecording, "dje_qHGK5FSMV4DPZZ3GHQGSK2QC6FHGH991NDZSCXANBXAH34RJ793Q_iml5", true, false);
								}
							}

							// Runs even when the view model is gone, scrolling to and fading in
							// the last item if there is one.
							ScrollToLastItem();

						}), System.Windows.Threading.DispatcherPriority.SystemIdle);
					}

					return result;
				};
			}

			SaveSettings();
		}

		void ScrollToLastItem()
		{
			m_textScroller.Focus();
			m_textScroller.ScrollToBottom();

			var vm = GetViewModel();
			if (vm == null)
			{
				return;
			}

			// An empty list gives n = -1 and stops here, after the scroll.
			var n = vm.Items.Count - 1;
			if (n < 0)
			{
				return;
			}

			var item = GetItemBorder(n);
			if (item != null)
			{
				var anim = new DoubleAnimation()
				{
					From = 0.0,
					To = 1.0,
					Duration = new Duration(TimeSpan.FromSeconds(0.5)),
					AccelerationRatio = 0.5,
				};

				var toggle = FindChild<ContextMenuToggleButton>(item);
				// For an item with more than one link, its link menu opens by checking the toggle
				// once the 0.5 s fade-in completes.
				if (toggle != null && vm.GetLinks(vm.Items[n]).Length > 1)
				{
					anim.Completed += (a, b) =>
					{
						toggle.IsChecked = true;
					};
				}

				item.BeginAnimation(UIElement.OpacityProperty, anim);
			}
		}

		/// <summary>
		/// Returns null when the index is out of range, the container has not been generated, or
		/// its first visual child is not a Border.
		/// </summary>
		Border GetItemBorder(int index)
		{
			if (index >= 0 && index < m_messages.Items.Count)
			{
				// Get container
				var container = m_messages.ItemContainerGenerator.ContainerFromIndex(index);
				if (container != null)
				{
					var childCount = VisualTreeHelper.GetChildrenCount(container);
					if (childCount > 0)
					{
						return VisualTreeHelper.GetChild(container, 0) as Border;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Depth-first search in child order that returns the node itself if it matches, otherwise
		/// the first matching descendant.
		/// </summary>
		static T FindChild<T>(DependencyObject o) where T : DependencyObject
		{
			if (o == null)
			{
				return null;
			}

			if (o is T)
			{
				return (T)o;
			}

			int childrenCount = VisualTreeHelper.GetChildrenCount(o);
			for (int i = 0; i < childrenCount; ++i)
			{
				var child = VisualTreeHelper.GetChild(o, i);
				var item = FindChild<T>(child);
				if (item != null)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Items are carried in the element's Tag; the menu items built in HandleMessageRightClick
		/// set Tag the same way, so this works for them too.
		/// </summary>
		static BatchItem GetItem(object o)
		{
			var fe = o as FrameworkElement;
			if (fe == null)
			{
				return null;
			}

			return fe.Tag as BatchItem;
		}

		/// <summary>
		/// Fades the item's opacity and shrinks its height to 0 together over 0.3 s; only the
		/// opacity animation's Completed removes the item and clears the shared field.
		/// </summary>
		void HandleClose(object sender, RoutedEventArgs e)
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			if (m_removeAnimation == null)
			{
				var item = GetItem(sender);
				if (item != null)
				{
					var border = GetItemBorder(item.GetIndex());
					if (border != null)
					{
						m_removeAnimation = new DoubleAnimation()
						{
							From = 1.0,
							To = 0.0,
							AccelerationRatio = 0.5,
							Duration = new Duration(TimeSpan.FromSeconds(0.3)),
						};

						m_removeAnimation.Completed += (x, y) =>
						{
							vm.Remove(item);
							m_removeAnimation = null;
						};

						border.BeginAnimation(UIElement.OpacityProperty, m_removeAnimation);
						border.BeginAnimation(FrameworkElement.HeightProperty, new DoubleAnimation()
						{
							From = border.ActualHeight,
							To = 0.0,
							AccelerationRatio = m_removeAnimation.AccelerationRatio,
							Duration = m_removeAnimation.Duration,
						});
						return;
					}
				}
			}

			// Reached when a removal is already running, the sender has no item, or no border
			// exists for it.
			System.Console.Beep();
		}

		/// <summary>
		/// The offset picks which row shrinks relative to the clicked item. For example, a click on
		/// index 3 with offset -1 shrinks row 2, and a click on index 0 with -1 fails the n +
		/// offset check and beeps. func is then called with the clicked item, not the shrunk one.
		/// </summary>
		void RemoveAnimated(object a, int offset, Func<BatchItem, bool> canRemove, Action<BatchItem> func)
		{
			if (m_removeAnimation == null)
			{
				var item = GetItem(a);
				if (item != null && canRemove(item))
				{
					var n = item.GetIndex();
					if (n >= 0 && n + offset >= 0)
					{
						var border = GetItemBorder(n + offset);
						if (border != null)
						{
							m_removeAnimation = new DoubleAnimation()
							{
								From = border.ActualHeight,
								To = 0.0,
								AccelerationRatio = 0.5,
								Duration = new Duration(TimeSpan.FromSeconds(0.3)),
							};

							m_removeAnimation.Completed += (x, y) =>
							{
								func(item);
								m_removeAnimation = null;
							};

							border.BeginAnimation(FrameworkElement.HeightProperty, m_removeAnimation);
							return;
						}
					}
				}
			}

			System.Console.Beep();
		}

		void HandleCloseMessagesBefore(object sender, RoutedEventArgs e)
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			// The row above the clicked item shrinks before RemovePrevious is called for the
			// clicked item.
			RemoveAnimated(sender, -1, (item) => item != null && item.CanRemovePrevious, vm.RemovePrevious);
		}

		void HandleCloseMessagesBeforeIfSelected(object sender, RoutedEventArgs e)
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			// Offset 0 shrinks the clicked row itself before RemoveFollowing runs.
			RemoveAnimated(sender, 0, (item) => item != null && item.CanRemoveFollowing, vm.RemoveFollowing);
		}

		void HandleSaveOutputAs(object sender, RoutedEventArgs e)
		{
			var cc = GetItem(sender);
			var vm = GetViewModel();
			if (cc == null || vm == null)
			{
				System.Console.Beep();
				return;
			}

			// The dialog's file type comes from the extension of the item's output path, and the
			// dialog starts with that path.
			var fileType = FileKindMatcher.Default.MatchExtension(cc.OutputProjectPathname);
			bool? v;
			string pathname;
			using (var dialog = ExportDialog.Create((cytaRia.FileType)fileType, "dje_q7USHD5J9SZZ7RD7KH2EBH0Q9GY115838MCCD3X9FRBAQ77H31XQ"))
			{
				dialog.SetOverwritePrompt(false);
				dialog.SetFileName(cc.OutputProjectPathname);
				v = dialog.ShowDialog(GetProgram());
				pathname = dialog.GetFileName();
			}

			if (v == true)
			{
				vm.SaveItemAs(cc, pathname);
			}
		}

		void HandleMessageRightClick(object sender, RoutedEventArgs e)
		{
			var contextMenu = sender as ContextMenu;
			if (contextMenu == null)
			{
				System.Console.Beep();
				return;
			}

			// The menu is rebuilt each time: cleared, then one entry per link with the link value
			// as header and its key as tooltip.
			contextMenu.Items.Clear();
			var region = contextMenu.PlacementTarget as ContextMenuToggleButton;
			if (region == null)
			{
				System.Console.Beep();
				return;
			}

			var cc = GetItem(region);
			if (cc == null)
			{
				System.Console.Beep();
				return;
			}

			var vm = GetViewModel();
			if (vm == null)
			{
				System.Console.Beep();
				return;
			}

			var urls = vm.GetLinks(cc);
			foreach (var url in urls)
			{
				var item = new MenuItem()
				{
					Header = url.Value,
					ToolTip = url.Key,
					Tag = cc,
				};

				item.Click += (a, b) =>
				{
					var mi = a as MenuItem;
					var z = mi == null ? null : GetItem(mi);
					// The handler reads the item back from Tag and the link from ToolTip, so an
					// entry without either beeps.
					var url0 = z == null ? null : mi.ToolTip as string;
					if (z == null || string.IsNullOrEmpty(url0) == true)
					{
						System.Console.Beep();
						return;
					}
					var vm2 = GetViewModel();
					if (vm2 == null)
					{
						System.Console.Beep();
						return;
					}

					vm2.OpenLink(z, url0);
				};

				contextMenu.Items.Add(item);
			}
		}

		/// <summary>
		/// Both show the same hint and differ only in which text of the item they display.
		/// </summary>
		void HandleShowOutput(object sender, RoutedEventArgs e) => ShowMessageHint(sender, a => a.OutputMessage);
		void HandleShowMessage(object sender, RoutedEventArgs e) => ShowMessageHint(sender, a => a.Message);

		void HandleHintMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Closes only when the click comes from the button that opened the hint and that hint
			// is still the current one; the event is then marked handled.
			if (sender == m_hintSource && m_hint == HintWindow.GetCurrent() && m_hint != null)
			{
				m_hint.Close();
				m_hint = null;
				m_hintSource = null;
				e.Handled = true;
			}
		}

		void ShowMessageHint(object a, Func<BatchItem, string> func)
		{
			var btn = a as Button;
			var z = GetItem(a);
			if (btn == null || z == null)
			{
				System.Console.Beep();
				return;
			}

			var message = func(z);
			m_hintSource = a;
			var textBlock = new TextBlock()
			{
				Text = message,
				TextWrapping = TextWrapping.Wrap,
			};

			// Limits the hint's wrap width to the scroller's current width.
			m_hint = HintWindow.ShowAt(btn, textBlock, evveTix.Hint.HintPosition.Auto, m_textScroller.ActualWidth, false);
		}

		void HandleHyperlinkClick(object a, RequestNavigateEventArgs b)
		{
			var pathname = b.Uri.LocalPath;
			var project = GetProgram();
			// The link's local path is opened as a project only when it names an existing file;
			// anything else beeps.
			if (string.IsNullOrEmpty(pathname) == false && project != null && new FileInfo(pathname).Exists == true)
			{
				project.OpenProject(pathname);
				return;
			}

			System.Console.Beep();
		}

		BatchController GetViewModel() => DataContext as BatchController;
		/// <summary>
		/// Returns null when there is no application or the main window is not a MainWindow3.
		/// </summary>
		MainWindow3 GetProgram()
		{
			var app = Application.Current;
			var b0 = app != null;
			var b1 = b0 == false ? null : Application.Current.MainWindow as MainWindow3;

			return b1;
		}

		void SaveSettings()
		{
			var vm = GetViewModel();
			if (vm == null)
			{
				return;
			}

			var config = vm.GetSettings();
			try
			{
				// Null values are stored as empty strings, and any exception from either write is
				// ignored.
				cytaRia.RegistryHelper.StoreValueForCurrentUser("dje_qRQRBGFGR4DDADKM4CS1QF86AM1QJ32GKXYHRGW1GC0CWXPWZ2Tw7_Cyr3", config.BatchPathname ?? string.Empty);
				cytaRia.RegistryHelper.StoreValueForCurrentUser("dje_qJPAKZJC2AWYCCC73MG3HCA20KGE69DS4YXWMCPCNG8X942UN24Q_iml5", config.GetState() ?? string.Empty);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Missing values read back as empty strings. Returns true only when both reads and
		/// ApplySettings succeed; any exception yields false.
		/// </summary>
		bool RestoreSettings()
		{
			var vm = GetViewModel();
			if (vm != null)
			{
				try
				{
					var local0 = new BatchSettings();

					local0.BatchPathname = cytaRia.RegistryHelper.RestoreStringValue("dje_qRQRBGFGR4DDADKM4CS1QF86AM1QJ32GKXYHRGW1GC0CWXPWZ2Tw7_Cyr3", string.Empty);
					local0.SetState(cytaRia.RegistryHelper.RestoreStringValue("dje_qJPAKZJC2AWYCCC73MG3HCA20KGE69DS4YXWMCPCNG8X942UN24Q_iml5", string.Empty));

					var config = local0;
					vm.ApplySettings(config);
					return true;
				}
				catch (Exception)
				{
				}
			}

			return false;
		}

		/// <summary>
		/// Restores the cursor that was set before, so nesting works. For example, an outer scope
		/// saves null and an inner one saves Wait; disposing the inner keeps Wait and disposing the
		/// outer restores null.
		/// </summary>
		sealed class WaitCursorScope : IDisposable
		{
			readonly Cursor m_previousCursor;

			public WaitCursorScope()
			{
				m_previousCursor = Mouse.OverrideCursor;
				Mouse.OverrideCursor = Cursors.Wait;
			}

			public void Dispose()
			{
				Mouse.OverrideCursor = m_previousCursor;
			}
		}
	}
}
