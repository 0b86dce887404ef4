/*
 * Loads its XAML-defined content and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class ResourceView : UserControl
    {
        public ResourceView()
        {
            InitializeComponent();
        }
    }
}
