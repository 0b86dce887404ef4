/*
 * Minimal confirmation window whose OK button sets DialogResult to true, closing it when shown
 * through ShowDialog.
 */
using System.Windows;

namespace App.CameraControls
{
	public sealed partial class ConfirmDialog : Window
	{
		public ConfirmDialog()
		{
			InitializeComponent();
		}

		private void OkBtn_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
