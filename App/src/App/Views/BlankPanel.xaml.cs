/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;


namespace App.Views
{
	public sealed partial class BlankPanel : UserControl
    {
        public BlankPanel()
		{
			InitializeComponent();
		}
    }
}
