using System.Windows.Controls;

namespace App.Views
{
	public sealed partial class BlankView : UserControl
	{
		public BlankView()
		{
			InitializeComponent();
		}
	}
}
