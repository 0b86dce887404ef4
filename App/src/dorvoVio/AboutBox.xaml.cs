/*
 * Shows an about window whose bindings read the version and license name from the window itself.
 * The loaded handler copies App.Version and then makes the window its own DataContext. Hyperlinks
 * open through the shell, and the EULA link opens a file next to the assembly.
 */
using System.Windows;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Navigation;
using System;
using System.IO;

namespace dorvoVio
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox() {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the version field, which is filled only in Window_Loaded, so bindings must not
        /// read this before the DataContext is set.
        /// </summary>
        public string Version { get { return version.ToString(); } }
        public string LicenseName { get; set; }
        System.Version version;

        private void Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            Hyperlink link = (Hyperlink)sender;
            string navigateUri = link.NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(navigateUri));
            e.Handled = true;
        }

        void OK_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            version = App.Version;
            // This runs after version is assigned, so when the bindings first read Version the
            // field is already set.
            this.DataContext = this;
        }

        private void EULA_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // CodeBase is a URI, and LocalPath turns it into a file path, so the link's
            // OriginalString is resolved as a path relative to the assembly's folder.
            string AssemblyPath = new Uri(this.GetType().Assembly.CodeBase).LocalPath;
            string AssemblyFolder = Path.GetDirectoryName(AssemblyPath);
            Process.Start(Path.Combine(AssemblyFolder , e.Uri.OriginalString));
        }
   }
}
