/*
 * Clicking the button runs Execute on the DataContext when it is an ActionViewModel. Otherwise it
 * only calls Console.Beep, so a missing or mistyped DataContext makes a sound but raises no error.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActorSetupWizard
{
    public sealed partial class ActionLauncher : System.Windows.Controls.UserControl
    {
        public ActionLauncher()
        {
            this.InitializeComponent();
        }

        private void OnButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ActionViewModel viewModel = this.DataContext as ActionViewModel;
            if (viewModel != null)
            {
                viewModel.Execute();
                return;
            }
            Console.Beep();
        }
    }
}
