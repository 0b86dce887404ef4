using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Xps.Packaging;

namespace App.Views;

public sealed class XpsDocumentViewer : Window, IComponentConnector {
    private Action<Exception> errorHandler;

    internal DocumentViewer Viewer;

    private bool contentLoaded;

    public XpsDocumentViewer() {
        InitializeComponent();
        Viewer.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(OnRequestNavigate));
    }

    public static void ShowDocument(Window owner, string title, bool fitToWidth, Action<Exception> onError) {
        try {
            var viewerWindow = new XpsDocumentViewer {
                Owner = owner,
                errorHandler = onError
            };
            if (!string.IsNullOrEmpty(title)) viewerWindow.Title = title;
            var xpsDocument = new XpsDocument(Path.Combine(Path.Combine(Path.GetDirectoryName(new Uri(typeof(XpsDocumentViewer).Assembly.CodeBase).LocalPath), ResourceStrings4.GetString(-194591982)), title + ResourceStrings4.GetString(-194591955)), FileAccess.Read);
            viewerWindow.Closed += (sender, args) => xpsDocument.Close();
            viewerWindow.Viewer.Document = xpsDocument.GetFixedDocumentSequence();

            viewerWindow.Width = Math.Max(viewerWindow.Width, owner.ActualWidth * 0.65);
            viewerWindow.Height = Math.Max(viewerWindow.Height, owner.ActualHeight * 0.8);
            viewerWindow.Show();
            viewerWindow.Viewer.Focus();
            viewerWindow.Viewer.Zoom = 100.0;
            if (fitToWidth) {
                viewerWindow.Viewer.Style = (Style)viewerWindow.FindResource(ResourceStrings4.GetString(-194591944));
                viewerWindow.Viewer.SizeChanged += OnViewerSizeChanged;
                return;
            }

            var actualWidth = viewerWindow.Viewer.ActualWidth;
            var pageSize = viewerWindow.Viewer.Document.DocumentPaginator.PageSize;
            var num = actualWidth - pageSize.Width;
            num -= 50.0;
            if (num > 0.0) {
                viewerWindow.Left += num / 2.0;
                viewerWindow.Width -= num;
            }
        } catch (Exception ex) {
            onError?.Invoke(ex);
        }
    }

    private static void OnViewerSizeChanged(object sender, SizeChangedEventArgs e) {
        ((DocumentViewer)sender).FitToWidth();
    }

    private void OnRequestNavigate(object sender, RequestNavigateEventArgs e) {
        try {
            Process.Start(e.Uri.ToString());
        } catch (Exception obj) {
            errorHandler?.Invoke(obj);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (!contentLoaded) {
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194591923), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target) {
        if (connectionId == 1) {
            Viewer = (DocumentViewer)target;
        } else {
            contentLoaded = true;
        }
    }
}
