/*
 * Opens a modeless preview window that shows an XPS document read from disk, found by the given
 * title in a folder next to the program's assembly. Show builds and sizes the window and ties the
 * document's lifetime to the window's Closed event. It routes every exception to the caller's
 * error callback, including those raised by hyperlink navigation in OnRequestNavigate.
 */
namespace App.Ui {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Navigation;
    using System.Windows.Xps.Packaging;


    public sealed partial class DocumentPreviewWindow : Window, IComponentConnector {
        /// <summary>
        /// Callback kept from Show so OnRequestNavigate can report failures; it may be null, and
        /// then exceptions are dropped.
        /// </summary>
        Action<Exception> errorHandler;

        public DocumentPreviewWindow() {
            InitializeComponent();
        }

        public static void Show(Window owner, string title, bool supportDpiSizes, Action<Exception> error) {
            try {
                DocumentPreviewWindow window = new DocumentPreviewWindow();

                window.Owner = owner;
                window.errorHandler = error;

                if (!string.IsNullOrEmpty(title))
                    window.Title = title;

                // The root is the folder holding the assembly, taken from its CodeBase URI; the
                // title doubles as the file name, so an empty title still yields a path made of
                // the second resource string alone.
                string path = new Uri(typeof(DocumentPreviewWindow).Assembly.CodeBase).LocalPath;
                path = Path.GetDirectoryName(path);
                path = Path.Combine(Path.Combine(path, ResourceStrings4.GetString(-1053684904)), title + ResourceStrings4.GetString(-1053684909));

                XpsDocument document = new XpsDocument(path, FileAccess.Read);
                // The document is opened read-only and stays open while the viewer pages through
                // it; closing it on Closed releases the file.
                window.Closed += delegate { document.Close(); };
                window.Viewer.Document = document.GetFixedDocumentSequence();

                // Grows the window to at least 90% of the owner's current size and never shrinks
                // it.
                window.Width = Math.Max(window.Width, owner.ActualWidth * 0.9);
                window.Height = Math.Max(window.Height, owner.ActualHeight * 0.9);
                window.Show();
                window.Viewer.Focus();
                window.Viewer.Zoom = 100;

                if (supportDpiSizes) {
                    window.Viewer.Style = (Style)window.FindResource(ResourceStrings4.GetString(-1053684922));
                    // With DPI support the viewer refits the page to its width on every resize,
                    // and the window keeps its size.
                    window.Viewer.SizeChanged += new SizeChangedEventHandler(DocumentPreviewWindow.OnViewerSizeChanged);
                } else {
                    // Without DPI support the window is narrowed around one page: viewer width
                    // minus page width minus a 50-unit margin. For example, viewer 1000 and page
                    // 816 give 134, so Left moves 67 and Width drops 134, keeping the window
                    // centred.
                    double extra = window.Viewer.ActualWidth - window.Viewer.Document.DocumentPaginator.PageSize.Width;
                    extra -= 50;

                    if (extra > 0) {
                        window.Left += extra / 2;
                        window.Width -= extra;
                    }
                }
            } catch (Exception ex) {
                // Any failure ends here, from a missing file to a null owner; with no callback it
                // is swallowed.
                if (error != null)
                    error(ex);
            }
        }

        static void OnViewerSizeChanged(object sender, SizeChangedEventArgs e) {
            ((DocumentViewer)sender).FitToWidth();
        }

        void OnRequestNavigate(object sender, RequestNavigateEventArgs e) {
            try {
                // Hands the link's URI to the shell; failures go to the callback saved by Show.
                Process.Start(e.Uri.ToString());
            } catch (Exception ex) {
                if (this.errorHandler != null)
                    this.errorHandler(ex);
            }
        }
    }
}
