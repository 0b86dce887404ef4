using System.Windows.Controls;
namespace App.Views
{
	public sealed partial class PlaceholderView : UserControl
	{
		public PlaceholderView()
		{
			InitializeComponent();
		}
	}
}
