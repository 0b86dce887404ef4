using System;
using System.Windows;
using System.Windows.Controls;


namespace App.Views
{
    public sealed partial class ConfirmPanel : UserControl
    {
        public ConfirmPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the action when the data context is an ActionViewModel and beeps otherwise.
        /// </summary>
        private void OnButtonClick(object a, RoutedEventArgs b)
        {
            var action = this.DataContext as ActionViewModel;
            if (action != null)
            {
                action.ovk();
                return;
            }
            System.Console.Beep();
        }
    }
}
