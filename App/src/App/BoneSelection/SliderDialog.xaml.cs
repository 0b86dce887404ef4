/*
 * Handles the buttons of a dialog with five sliders: Reset puts each slider back to 1 and OK
 * accepts the dialog.
 */
using System.Windows;

namespace App.BoneSelection
{
    public sealed partial class SliderDialog : Window
    {
        void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            firstSlider.Value = 1d;
            secondSlider.Value = 1d;
            thirdSlider.Value = 1d;
            fourthSlider.Value = 1d;
            fifthSlider.Value = 1d;
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
