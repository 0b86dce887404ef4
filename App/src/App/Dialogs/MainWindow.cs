/*
 * A wizard host window that shows one IValidityTracker page at a time in contentHost and drives
 * its two buttons from that page's state. A primary click asks the current page for its successor
 * and passes it to ShowPage. ShowPage moves the validity subscription from the old page to the new
 * one, copies the title and validity, lays out the buttons for the state, and calls OnShown last.
 * A Waiting page advances itself when it raises its validity event and reports valid. The static
 * helpers pass their arguments to Invoker calls, and the view field records whether the wizard
 * reached a Finished or Failed page.
 */
namespace App.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    internal sealed partial class MainWindow : Window, IComponentConnector
    {
		/// <summary>
		/// ShowPage must set this before the primary button is clicked, because the click handler
		/// reads the page's state directly.
		/// </summary>
		private IValidityTracker currentPage;

		internal TextBlock statusText;

		internal Grid rootGrid;

		internal Image iconImage;

		internal UserControl contentHost;

		internal Button primaryButton;

		internal Button secondaryButton;

        private bool contentLoaded;

        /// <summary>
        /// This keeps the enum's default value until ShowPage reaches a Finished or Failed page.
        /// </summary>
        private MainWindow.ItemView view;

		internal static bool IsOwnerValid(Window owner)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { owner };
			// The bool cast unboxes the invoked result, so a null or non-bool result throws. The
			// same holds for the two helpers below.
			return (bool)invoker.ioj(stream, "\\6BFR%hB0]", args, null, null);
		}

		internal static bool CanOpen(Window owner, OpenOptions options)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { owner, options };
			return (bool)invoker.ioj(stream, ",#\\s^%hB0]", args, null, null);
		}

		internal static bool IsReady(Window owner)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { owner };
			return (bool)invoker.ioj(stream, "6WO[-%hB0]", args, null, null);
		}

		internal static MainWindow.ItemView CreateView(Window owner)
		{
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { owner };
			return (MainWindow.ItemView)invoker.ioj(stream, "SPTe,%hB0]", args, null, null);
		}

		public MainWindow.ItemView GetView()
		{
            return this.view;
		}

		private void SetView(MainWindow.ItemView value)
        {
            this.view = value;
        }

		private void OnPrimaryButtonClick(object sender, RoutedEventArgs e)
        {
			// A terminal page closes the window instead of advancing. GetState is called once for
			// each comparison.
			if (this.GetCurrentPage().GetState() == ValidationResult.Finished || this.GetCurrentPage().GetState() == ValidationResult.Failed)
            {
                this.Close();
                return;
            }
            try
            {
                // The wait cursor covers both the successor lookup and the whole ShowPage call,
                // including the new page's OnShown.
                Mouse.OverrideCursor = Cursors.Wait;
                // If GetNext throws, currentPage is unchanged. If ShowPage throws on an unknown
                // state, the new page is already hosted and subscribed, but OnShown has not run.
                this.ShowPage(this.GetCurrentPage().GetNext());
                Mouse.OverrideCursor = null;
            }
            catch (Exception exception)
            {
                // This walks down to the innermost exception so the box shows its root message.
                // For example, an exception wrapping an IOException that has no inner exception
                // ends at the IOException.
                while (true)
                {
                    Exception inner = exception.InnerException;
                    if (inner == null)
                    {
                        break;
                    }
                    exception = inner;
                }
                // The cursor is reset here too, because the throw skipped the reset inside the try
                // block.
                Mouse.OverrideCursor = null;
                MessageBox.Show(exception.Message, StringTable.huq(-1649350648), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
		}

		private IValidityTracker GetCurrentPage()
        {
			return this.currentPage;
		}

		private void ShowPage(IValidityTracker page)
		{
			// A null successor leaves the current page, its subscription and the buttons
			// untouched, and only beeps.
			if (page == null)
			{
				Console.Beep();
				return;
			}
			if (this.currentPage != null)
			{
				// Removing with a new delegate works because delegate equality compares target and
				// method, so the old page no longer reaches this window.
				this.currentPage.RemoveValidityChanged(new EventHandler(this.OnPageValidityChanged));
			}
			this.currentPage = page;
			this.currentPage.AddValidityChanged(new EventHandler(this.OnPageValidityChanged));
			this.contentHost.Content = this.currentPage;
			this.statusText.Text = this.currentPage.GetTitle();
			// This sets the enabled state now, and OnPageValidityChanged refreshes it for
			// non-Waiting pages.
			this.primaryButton.IsEnabled = this.currentPage.IsValid();
			ValidationResult state = this.currentPage.GetState();
			// Next shows both buttons with the advance caption. Finished and Failed record the
			// view, show only the primary button with a closing caption, and make the next click
			// close the window.
			if (state == ValidationResult.Next)
			{
				this.primaryButton.Visibility = Visibility.Visible;
				this.primaryButton.Content = StringTable.huq(-1649350532);
                this.secondaryButton.Visibility = Visibility.Visible;
			}
			else if (state == ValidationResult.Finished)
			{
				this.SetView(MainWindow.ItemView.Finished);
				this.primaryButton.Visibility = Visibility.Visible;
				this.primaryButton.Content = StringTable.huq(-1649350545);
                this.secondaryButton.Visibility = Visibility.Collapsed;
			}
			else if (state == ValidationResult.Failed)
			{
				this.SetView(MainWindow.ItemView.Failed);
				this.primaryButton.Visibility = Visibility.Visible;
				this.primaryButton.Content = StringTable.huq(-1649350572);
                this.secondaryButton.Visibility = Visibility.Collapsed;
			}
			else if (state != ValidationResult.Waiting)
			{
				// Any state outside the four handled values aborts here, after the page is already
				// hosted.
				throw new NotSupportedException();
			}
			else
			{
				// A Waiting page hides the primary button and advances through
				// OnPageValidityChanged instead.
				this.primaryButton.Visibility = Visibility.Collapsed;
				this.secondaryButton.Visibility = Visibility.Visible;
			}
			// OnShown runs last, so the page is hosted and the buttons are set before its own
			// logic starts.
			this.currentPage.OnShown();
		}

		private void OnPageValidityChanged(object sender, EventArgs e)
        {
            // For a Waiting page, becoming valid takes the same path as a primary click and
            // advances automatically, while becoming invalid does nothing. For any other state,
            // only the primary button's enabled flag follows IsValid.
            if (this.GetCurrentPage().GetState() == ValidationResult.Waiting)
            {
                if (this.GetCurrentPage().IsValid())
                {
                    this.OnPrimaryButtonClick(this.primaryButton, new RoutedEventArgs());
                }
                return;
            }
            this.primaryButton.IsEnabled = this.GetCurrentPage().IsValid();
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
			{
				return;
            }
            this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.huq(-1649350568), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

		[EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
        {
			// Ids 1 to 6 bind the named elements. Only the primary button gets a click handler,
			// and any other id only marks the content as loaded.
			int num = connectionId;
			switch (num)
			{
				default:
				{
					this.contentLoaded = true;
					break;
				}

				case 1:
				{
					this.statusText = (TextBlock)target;
					break;
				}

				case 2:
				{
					this.rootGrid = (Grid)target;
					break;
				}

				case 3:
				{
					this.iconImage = (Image)target;
					break;
				}

				case 4:
				{
					this.contentHost = (UserControl)target;
					break;
				}

				case 5:
				{
					this.primaryButton = (Button)target;
					this.primaryButton.Click += new RoutedEventHandler(this.OnPrimaryButtonClick);
					break;
				}

				case 6:
				{
					this.secondaryButton = (Button)target;
					break;
				}
			}
		}
	}
}
