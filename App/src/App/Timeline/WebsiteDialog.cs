/*
 * Opens a modal dialog owned by the given window. ShowDialog stores a website that the link
 * handler later passes to Launch, and ShowOverwriteDialog reports whether the dialog closed with a
 * true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Timeline
{
	internal sealed partial class WebsiteDialog : System.Windows.Window
	{
		private string website;

		public static void ShowDialog(System.Windows.Window owner, string website)
		{
			WebsiteDialog d = new WebsiteDialog();
			d.Owner = owner;
			d.website = website;

			d.ShowDialog();
		}

		public static bool ShowOverwriteDialog(Window owner, string path)
		{
			WebsiteDialog d = new WebsiteDialog();
			d.Owner = owner;

			// A false or unset result counts as false.
			return d.ShowDialog().GetValueOrDefault();
		}

		private void OpenLink(object sender, RoutedEventArgs e)
		{
			WebsiteDialog.Launch(website);
		}
	}
}
