using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Views
{
	public sealed partial class SliderPopupControl : UserControl
	{
		public SliderPopupControl()
		{
			InitializeComponent();
		}

		private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.toggleButton.IsChecked = false;
		}

		private void OnSliderDragCompleted(object sender, DragCompletedEventArgs e)
		{
			this.sliderMenu.IsOpen = false;
		}
	}
}
