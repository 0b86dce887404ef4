/*
 * Code-behind for a user control that turns its two button click handlers into the public
 * SecondaryClicked and PrimaryClicked events, each raised through DelegateHelper.RaiseEvent with
 * the control itself passed in.
 */
using System; using cytaRia;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
	public sealed partial class ActionBar : UserControl
	{
        public ActionBar()
		{
			InitializeComponent();
		}

		public event EventHandler SecondaryClicked;

		public event EventHandler PrimaryClicked;

		private void OnSecondaryClick(object sender, RoutedEventArgs e)
		{
			DelegateHelper.RaiseEvent(this, SecondaryClicked);
		}

		private void OnPrimaryClick(object sender, RoutedEventArgs e)
		{
			DelegateHelper.RaiseEvent(this, PrimaryClicked);
		}
	}
}
