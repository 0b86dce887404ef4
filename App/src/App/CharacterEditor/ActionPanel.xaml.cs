/*
 * Code-behind for a control whose click handler calls ovi on the data context when it is an amq,
 * and beeps otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.CharacterEditor
{
    /// <summary>
    /// ActionPanel.xaml 的互動邏輯
    /// </summary>
    public sealed partial class ActionPanel : UserControl
    {
        public ActionPanel()
        {
            InitializeComponent();
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is amq mw)
                mw.ovi();
            else
                System.Console.Beep();
        }
    }
}
