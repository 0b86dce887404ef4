/*
 * Shows a modal window placed exactly over its owner and returns the text of whichever button the
 * user pressed, with one looked-up substring removed. It returns null when the window closes
 * without a button choice.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
namespace App.Timeline
{
	internal sealed partial class TextInputDialog : System.Windows.Window
	{
		private string answer;

		public static string ShowDialog(System.Windows.Window owner)
		{
			TextInputDialog d = new TextInputDialog();
			d.Owner = owner;

			// The four assignments make the dialog cover the owner's current bounds.
			d.Left   = owner.Left;
			d.Width  = owner.ActualWidth;

			d.Top    = owner.Top;
			d.Height = owner.ActualHeight;

			bool? result = d.ShowDialog();
			// A false or unset result, for example from closing the window, returns null.
			if (!result.GetValueOrDefault() || !result.HasValue)
				return null;

			return d.answer;
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			this.defaultButton.Focus();
		}

		private void OnButtonCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Button button = e.OriginalSource as Button;
			if (button != null)
			{
				// Setting DialogResult to true is what lets ShowDialog return the answer.
				this.answer = button.Content.ToString().Replace(TextLookup.ijl(2146527361), string.Empty);
				this.DialogResult = true;
				this.Close();
			}
		}
	}
}
