/*
 * A window that shows an XPS document from the Data folder beside the assembly, named after the
 * suggested title. ShowDocument builds the window, opens the file, sizes the window relative to
 * its owner and then shows it. Either the viewer refits to its width on every resize, or the
 * window is narrowed once to the page width. The XPS package stays open until the window closes.
 * Failures, including those from hyperlinks, go to the caller's callback.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using evveTix.MotionCapture;

namespace ActorSetupWizard
{
    /// <summary>
    /// Interaction logic for LicenseDeactivationMessageBox.xaml
    /// </summary>
    public sealed partial class LicenseDeactivationMessageBox : Window
    {
        /// <summary>
        /// Both ShowDocument and link navigation use this; when it is null, errors are swallowed.
        /// </summary>
        Action<Exception> reportExceptionCallback;

        public LicenseDeactivationMessageBox()
        {
            this.InitializeComponent();
            documentViewer.AddHandler(Hyperlink.RequestNavigateEvent, new System.Windows.Navigation.RequestNavigateEventHandler(Hyperlink_RequestNavigate));
        }

        // Shows the specified message box with given params, using the supplied title if exists
        public static void ShowDocument(System.Windows.Window owner, string suggestedTitle, bool autoScale, Action<Exception> reportExceptionCallback)
        {
            try
            {
                LicenseDeactivationMessageBox w = new LicenseDeactivationMessageBox() { Owner = owner };
                w.reportExceptionCallback = reportExceptionCallback;
                if (!string.IsNullOrEmpty(suggestedTitle))
                {
                    w.Title = suggestedTitle;
                }
                // The file name uses suggestedTitle even when it is empty or null, giving just
                // ".xps".
                var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(LicenseDeactivationMessageBox).Assembly.CodeBase).LocalPath), "Data"), suggestedTitle + ".xps"), System.IO.FileAccess.Read);
                // Closing the package only when the window closes keeps the fixed document
                // readable for as long as it is shown.
                w.Closed += delegate { xpsDocument.Close(); };
                w.documentViewer.Document = xpsDocument.GetFixedDocumentSequence();
                // Enforces a minimum of 65% of the owner's width and 80% of its height; a null
                // owner throws here and reaches the callback.
                w.Width = Math.Max(w.Width, owner.ActualWidth * 0.65);
                w.Height = Math.Max(w.Height, owner.ActualHeight * 0.8);
                w.Show();
                w.documentViewer.Focus();
                // Set after Show so the viewer has been laid out.
                w.documentViewer.Zoom = 100;
                if (autoScale)
                {
                    w.documentViewer.Style = (System.Windows.Style)w.FindResource("DocumentViewerStyleAutoScale");
                    w.documentViewer.SizeChanged += documentViewer_SizeChanged;
                }
                else
                {
                    // Extra space is the viewer width beyond the page width, less a 50-unit
                    // margin; a 1000-wide viewer with an 816-wide page gives 134.
                    double pageWidth = (w.documentViewer.ActualWidth - w.documentViewer.Document.DocumentPaginator.PageSize.Width) - 50;
                    if (pageWidth > 0)
                    {
                        // Shifting Left by half the excess keeps the window centred while it
                        // shrinks; with 134, Left moves by 67 and Width drops by 134.
                        w.Left = w.Left + pageWidth / 2;
                        w.Width = w.Width - pageWidth;
                    }
                }
            }
            catch (Exception ex)
            {
                if (reportExceptionCallback != null)
                {
                    reportExceptionCallback(ex);
                }
            }
        }

        static void documentViewer_SizeChanged(object sender, SizeChangedEventArgs e) { ((System.Windows.Controls.DocumentViewer)sender).FitToWidth(); }

        void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Hands the link to the shell, so it opens in the system's default handler.
                System.Diagnostics.Process.Start(e.Uri.ToString());
            }
            catch (Exception exc)
            {
                if (reportExceptionCallback != null)
                {
                    reportExceptionCallback(exc);
                }
            }
        }
    }
}
