/*
 * Turns a button click into a call to Execute on the panel's data context when that context is an
 * ActionTarget, and beeps when it is null or any other type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.CharacterEditor
{
    public sealed partial class ActionButtonPanel : UserControl
    {
        public ActionButtonPanel()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var target = DataContext as ActionTarget;
            if (target == null)
            {
                Console.Beep();
                return;
            }
            target.Execute();
        }
    }
}
