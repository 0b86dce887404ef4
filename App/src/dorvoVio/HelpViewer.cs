/*
 * Opens a non-modal window showing an XPS help file named after the title, read from a Help folder
 * beside the executing assembly. Hyperlinks clicked in the document are passed to Process.Start.
 * Load and link failures go to a caller-supplied callback rather than propagating. The callback is
 * stored on the window so that link clicks made later can still report errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Xps.Packaging;
using Microsoft.Win32;


namespace dorvoVio
{
    public partial class HelpViewer : Window
    {
        private Action<Exception> onErrorCallback;

        static public void ShowHelp(Window ownerWindow, string title, Action<Exception> onErrorCallback)
        {
            try
            {
                var window = new HelpViewer() { Owner = ownerWindow, onErrorCallback = onErrorCallback };
                if (!string.IsNullOrEmpty(title))
                {
                    window.Title = title;
                }

                string assemblyPath = new Uri(typeof(HelpViewer).Assembly.CodeBase).LocalPath;
                assemblyPath = Path.GetDirectoryName(assemblyPath);
                // For a title "Intro", this reads Help\Intro.xps under the assembly's folder.
                var documentFilename = Path.Combine(Path.Combine(assemblyPath, "Help"), title + ".xps");
                var xpsDocument = new XpsDocument(documentFilename, FileAccess.Read);
                // The package stays open while the viewer shows its pages and is closed only when
                // the window closes.
                window.Closed += delegate { xpsDocument.Close(); };
                window.docViewer.Document = xpsDocument.GetFixedDocumentSequence();

                // Grows the window to at least 90% of the owner's current size, but never below
                // its designed size.
                window.Width = Math.Max(window.Width, ownerWindow.ActualWidth * 0.9);
                window.Height = Math.Max(window.Height, ownerWindow.ActualHeight * 0.9);
                window.Show();
                window.docViewer.Focus();
                window.docViewer.FitToWidth();
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, goes to the callback. A failure before Show
                // leaves the window unshown.
                onErrorCallback(e);
            }
        }



        public HelpViewer()
        {
            InitializeComponent();

            // click event handler is defined on root element, but it will handle all, incl. child elements
            docViewer.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(link_RequestNavigate));
        }



        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.ToString());
            }
            catch (Exception exc)
            {
                this.onErrorCallback(exc);
            }
        }
    }
}
