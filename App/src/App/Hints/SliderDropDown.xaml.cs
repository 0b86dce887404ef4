/*
 * Drop-down handlers: the menu closes when a thumb drag finishes, and the toggle is unchecked on
 * every slider value change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Hints
{
    public sealed partial class SliderDropDown : UserControl
    {
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _menu.IsOpen = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _toggle.IsChecked = false;
        }
    }
}
