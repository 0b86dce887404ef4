/*
 * A dialog with five per-limb sliders. OK closes it with a true result, and Reset puts every
 * slider back to 1 without closing.
 */
using System.Windows;



namespace dorvoVio
{
    public partial class JitterRemovalOptionsDialog : Window
    {
        public JitterRemovalOptionsDialog()
        {
            InitializeComponent();
        }



        void OK_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        void Reset_Click(object sender, RoutedEventArgs e)
        {
            TorsoSlider.Value = 1;
            LeftArmSlider.Value = 1;
            RightArmSlider.Value = 1;
            LeftLegSlider.Value = 1;
            RightLegSlider.Value = 1;
        }

    }
}
