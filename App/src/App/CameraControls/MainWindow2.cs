/*
 * Window whose constructor only builds its markup-defined content and adds no behaviour of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.CameraControls
{
    /// 
    /// Interaction logic for MainWindow2.xaml
    /// 
    public sealed partial class MainWindow2 : Window, global::System.Windows.Markup.IComponentConnector
    {

        public MainWindow2()
        {
            // Named elements from the XAML stay null until this call has run.
            InitializeComponent();
        }
    }
}
