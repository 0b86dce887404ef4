/*
 * Opens a help topic stored as an XPS file under the assembly's folder in a modeless window owned
 * by the caller. Errors while opening the document or following a link in it go to a
 * caller-supplied callback instead of propagating.
 */
namespace ClipEditor.Views
{
    
    
    /// <summary>
    /// XpsViewerWindow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class XpsViewerWindow : System.Windows.Window
    {
        /// <summary>
        /// Kept from ShowXpsDocument so that link failures raised later, after the call has
        /// returned, still reach the caller's callback.
        /// </summary>
        private System.Action<System.Exception> errorHandler;
        
        /// <summary>
        /// Shows the documentation window.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="topic">The topic.</param>
        public static void ShowXpsDocument(System.Windows.Window owner, string topic, System.Action<System.Exception> onError)
        {
            try
            {
                XpsViewerWindow window = new XpsViewerWindow();
                window.Owner = owner;
                window.errorHandler = onError;
                if (!(string.IsNullOrEmpty(topic)))
                {
                    window.Title = topic;
                }
                // The path is built from the assembly's directory, a subfolder name from a
                // resource string, and the topic plus a file suffix from a second resource string.
                string localPath = new System.Uri(typeof(XpsViewerWindow).Assembly.CodeBase).LocalPath;
                localPath = System.IO.Path.GetDirectoryName(localPath);
                localPath = System.IO.Path.Combine(System.IO.Path.Combine(localPath, ResourceStrings4.GetString(885958050)), (topic + ResourceStrings4.GetString(885958079)));
                System.Windows.Xps.Packaging.XpsDocument doc = new System.Windows.Xps.Packaging.XpsDocument(localPath, System.IO.FileAccess.Read);
                // The package stays open while the viewer shows its pages and is closed only when
                // the window closes.
                window.Closed += delegate { doc.Close(); };
                window.DocumentViewer.Document = doc.GetFixedDocumentSequence();
                // Makes the window at least 90 percent of the owner's current size, keeping any
                // larger size already set.
                window.Width = System.Math.Max(window.Width, (owner.ActualWidth * 0.9));
                window.Height = System.Math.Max(window.Height, (owner.ActualHeight * 0.9));
                window.Show();
                window.DocumentViewer.Focus();
                window.DocumentViewer.FitToWidth();
            }
            catch (System.Exception exc)
            {
                onError(exc);
            }
        }
        
        private void OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Hands the link's URI to Process.Start, so it opens outside this window.
                System.Diagnostics.Process.Start(e.Uri.ToString());
            }
            catch (System.Exception exc)
            {
                this.errorHandler(exc);
            }
        }
    }
}
