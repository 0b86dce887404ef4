using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Xps.Packaging;

namespace App.Views
{
	public sealed class XpsDocumentViewerWindow : Window, IComponentConnector
	{
		private Action<Exception> errorHandler;

		internal DocumentViewer documentViewer;

		private bool contentLoaded;

		public XpsDocumentViewerWindow()
		{
			this.InitializeComponent();
			this.documentViewer.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(delegate(object sender, RequestNavigateEventArgs e)
			{
				try
				{
					Process.Start(e.Uri.ToString());
				}
				catch (Exception ex)
				{
					bool flag = this.errorHandler != null;

					if (flag)
					{
						this.errorHandler(ex);
					}
				}
			}));
		}

		public static void ShowDocument(Window owner, string documentName, bool fitToWidth, Action<Exception> errorHandler)
		{
			try
			{
				XpsDocumentViewerWindow viewerWindow = new XpsDocumentViewerWindow();
				viewerWindow.Owner = owner;
				viewerWindow.errorHandler = errorHandler;
				if (!string.IsNullOrEmpty(documentName))
				{
					viewerWindow.Title = documentName;
				}
				string text = new Uri(typeof(XpsDocumentViewerWindow).Assembly.CodeBase).LocalPath;
				text = System.IO.Path.GetDirectoryName(text);
				text = System.IO.Path.Combine(System.IO.Path.Combine(text, ResourceStrings4.GetString(1110994020)), documentName + ResourceStrings4.GetString(1110994031));
				XpsDocument xpsDocument = new XpsDocument(text, System.IO.FileAccess.Read);
				viewerWindow.Closed += delegate(object sender, EventArgs e)
				{
					xpsDocument.Close();
				};
				viewerWindow.documentViewer.Document = xpsDocument.GetFixedDocumentSequence();
				viewerWindow.Width = Math.Max(viewerWindow.Width, owner.ActualWidth * 0.65);
				viewerWindow.Height = Math.Max(viewerWindow.Height, owner.ActualHeight * 0.8);
				viewerWindow.Show();
				viewerWindow.documentViewer.Focus();
				viewerWindow.documentViewer.Zoom = 100.0;
				bool flag2 = fitToWidth;
				if (flag2)
				{
					viewerWindow.documentViewer.Style = (Style)viewerWindow.FindResource(ResourceStrings4.GetString(1110994042));
					viewerWindow.documentViewer.SizeChanged += new SizeChangedEventHandler(XpsDocumentViewerWindow.OnViewerSizeChanged);
				}
				else
				{
					double num = viewerWindow.documentViewer.ActualWidth - viewerWindow.documentViewer.Document.DocumentPaginator.PageSize.Width;
					num -= 50.0;
					bool flag3 = num > 0.0;
					if (flag3)
					{
						viewerWindow.Left += num / 2.0;
						viewerWindow.Width -= num;
					}
				}
			}
			catch (Exception obj)
			{
				if (errorHandler != null)
				{
					errorHandler(obj);
				}
			}
		}

		private static void OnViewerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			DocumentViewer documentViewer = (DocumentViewer)sender;
			documentViewer.FitToWidth();
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings4.GetString(1110993999), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			bool flag = connectionId == 1;
			if (flag)
			{
				this.documentViewer = (DocumentViewer)target;
				return;
			}
			this.contentLoaded = true;
		}
	}
}
