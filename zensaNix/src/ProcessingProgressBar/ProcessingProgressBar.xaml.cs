/*
 * Code-behind for the progress bar view; InitializeComponent loads its XAML layout.
 */
namespace zensaNix.ProcessingProgressBar
{
    using System.Windows.Controls;

    public partial class ProcessingProgressBar : UserControl
    {
        public ProcessingProgressBar()
        {
            InitializeComponent();
        }
    }
}
