/*
 * An error dialog window. Its three public static entry points (show with an owner, show alone,
 * and confirm with an owner) and its private message builder each put their arguments into an
 * object array and pass it to Invoker.ioj with a stream from ResourceLoader. Each casts the result
 * where one is returned. The instance loads its markup once, and Connect binds five named
 * elements. Only the copy button gets a handler, which passes the stored details text to
 * ShowMessage.
 */
namespace App.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    internal sealed class ErrorDialog : Window, IComponentConnector
    {
		/// <summary>
		/// This is the text the copy button handler hands to ShowMessage.
		/// </summary>
		private string detailsText;

		internal TextBlock titleText;

		internal StackPanel detailsPanel;

		internal TextBlock messageText;

		internal Button copyButton;

		internal Button closeButton;

        private bool contentLoaded;

		/// <summary>
		/// The owner goes first in the argument array, so the invoked routine receives it before
		/// the message.
		/// </summary>
		public static void ShowOwned(Window owner, string message)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { owner, message };
            invoker.ioj(stream, "nkou/%hB0]", args, null, null);
			return;
		}

		public static void ShowMessage(string message)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { message };
            invoker.ioj(stream, "WFl_P%hB0]", args, null, null);
			return;
		}

		public static bool ConfirmOwned(Window owner, string message)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { owner, message };
			// The bool cast unboxes the invoked result, so a null or non-bool result throws
			// instead of returning false.
			return (bool)invoker.ioj(stream, "Q=CF9%hB0]", args, null, null);
		}

		private static string BuildMessage(string message)
        {
			Invoker invoker = ResourceLoader.flz();
			Stream stream = ResourceLoader.fma();
			object[] args = new object[] { message };
			// Unlike the three public entry points, this is private, and its result is cast to
			// string.
			return (string)invoker.ioj(stream, "E+'7f%hB0]", args, null, null);
		}

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
			{
				return;
            }
            this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.huq(-1649352358), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

		/// <summary>
		/// This routes detailsText through the static ShowMessage path, so a further dialog is
		/// opened for it.
		/// </summary>
		private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            ErrorDialog.ShowMessage(this.detailsText);
		}

		[EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
        {
			// Connection ids 1 to 5 map markup elements onto the fields below. Any other id only
			// marks the content as loaded.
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
					this.titleText = (TextBlock)target;
					break;
				}

				case 2:
				{
					this.detailsPanel = (StackPanel)target;
					break;
				}

				case 3:
				{
					this.messageText = (TextBlock)target;
					break;
				}

				case 4:
				{
					this.copyButton = (Button)target;
					// Button 4 is the only element wired to a handler in this method. closeButton
					// is stored without one.
					this.copyButton.Click += new RoutedEventHandler(this.OnCopyButtonClick);
					break;
				}

				case 5:
				{
					this.closeButton = (Button)target;
					break;
				}
			}
		}
	}
}
