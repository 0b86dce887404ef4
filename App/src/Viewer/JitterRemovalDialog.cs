/*
 * Edits JitterRemovalOptions. Callers pass the options in through SetOptions, which also makes
 * them the binding source, and read them back with GetOptions after OK.
 */
using System.Windows;
using evveTix.MotionCapture;

namespace Viewer
{
    public sealed partial class JitterRemovalDialog : Window
    {
        JitterRemovalOptions options;

        public JitterRemovalOptions GetOptions()
        {
            return this.options;
        }

        public void SetOptions(JitterRemovalOptions a)
        {
            this.options = a;
            this.DataContext = a;
        }

        void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the object instead of clearing it, so the instance a caller passed in is
            // left unchanged by the reset.
            this.SetOptions(new JitterRemovalOptions());
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
