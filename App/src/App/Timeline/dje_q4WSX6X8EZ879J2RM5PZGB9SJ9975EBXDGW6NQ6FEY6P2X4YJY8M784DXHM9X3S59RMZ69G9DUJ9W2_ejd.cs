using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Timeline
{
	internal sealed partial class dje_q4WSX6X8EZ879J2RM5PZGB9SJ9975EBXDGW6NQ6FEY6P2X4YJY8M784DXHM9X3S59RMZ69G9DUJ9W2_ejd : System.Windows.Window
	{
		private string website;

		public static void ShowDialog(System.Windows.Window owner, string website)
		{
			dje_q4WSX6X8EZ879J2RM5PZGB9SJ9975EBXDGW6NQ6FEY6P2X4YJY8M784DXHM9X3S59RMZ69G9DUJ9W2_ejd d = new dje_q4WSX6X8EZ879J2RM5PZGB9SJ9975EBXDGW6NQ6FEY6P2X4YJY8M784DXHM9X3S59RMZ69G9DUJ9W2_ejd();
			d.Owner = owner;
			// Must be set before the modal ShowDialog call, because OpenLink reads it while the
			// dialog is open.
			d.website = website;

			d.ShowDialog();
		}

		public static bool ShowOverwriteDialog(Window owner, string path)
		{
			dje_q4WSX6X8EZ879J2RM5PZGB9SJ9975EBXDGW6NQ6FEY6P2X4YJY8M784DXHM9X3S59RMZ69G9DUJ9W2_ejd d = new dje_q4WSX6X8EZ879J2RM5PZGB9SJ9975EBXDGW6NQ6FEY6P2X4YJY8M784DXHM9X3S59RMZ69G9DUJ9W2_ejd();
			d.Owner = owner;

			// True only when the dialog closes with a true DialogResult; any other close gives
			// false.
			return d.ShowDialog().GetValueOrDefault();
		}

		private void OpenLink(object sender, RoutedEventArgs e)
		{
			dje_q4WSX6X8EZ879J2RM5PZGB9SJ9975EBXDGW6NQ6FEY6P2X4YJY8M784DXHM9X3S59RMZ69G9DUJ9W2_ejd.Launch(website);
		}
	}
}
