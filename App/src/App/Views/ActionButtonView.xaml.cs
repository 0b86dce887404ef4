using System.Windows;
using System.Windows.Controls;
namespace App.Views
{
	public sealed partial class ActionButtonView : UserControl
	{
		public ActionButtonView()
		{
			InitializeComponent();
		}

		private void OnDismissButtonClick(object sender, RoutedEventArgs e)
		{
			GpuViewModel viewModel = base.DataContext as GpuViewModel;
			if (viewModel != null)
			{
				viewModel.DismissGpuHint();
				return;
			}
			System.Console.Beep();
		}
	}
}
