/*
 * Window whose OK handler closes it with a true dialog result.
 */
using System.Windows;

namespace App.Views
{
	public sealed partial class DialogWindow : Window
	{
		public DialogWindow()
		{
			InitializeComponent();
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
